/*
 * Xamarin.Forms page whose constructor only builds its XAML-compiled layout, with no further
 * logic.
 */
using System.Text.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace MELVOTIX
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewOnlineMajma3 : ContentPage
	{
		public ViewOnlineMajma3 ()
		{
			// Named XAML elements stay null until this call builds them.
			InitializeComponent ();
		}
	}
}

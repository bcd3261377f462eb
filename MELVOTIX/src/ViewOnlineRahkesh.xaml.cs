/*
 * Builds the page from compiled XAML, refreshes its contents, then gives clv1 its item template.
 */
using System.Threading;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Timer = System.Timers.Timer;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineRahkesh : ContentPage
    {
        public ViewOnlineRahkesh()
        {
            // Runs first, since clv1 stays null until this assigns it.
            InitializeComponent();
            UpdateScreen();
            clv1.ItemTemplate = CreateItemTemplate();
        }
    }
}

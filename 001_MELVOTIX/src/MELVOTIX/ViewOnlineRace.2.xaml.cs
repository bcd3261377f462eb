using Plugin.SimpleAudioPlayer;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineRace : ContentPage
    {
    }
}

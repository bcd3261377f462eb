using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubRaceList : ContentPage
    {
        public ClubRaceList()
        {
            InitializeComponent();
        }
    }
}

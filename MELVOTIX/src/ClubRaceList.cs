using Xamarin.Forms;

namespace MELVOTIX {
	public partial class ClubRaceList : ContentPage {
	}
}

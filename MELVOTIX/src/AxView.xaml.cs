/*
 * Builds a page showing a title and image taken from static App values, sizing fonts, corners and
 * margins through Models.MyClass helpers. The retry button re-arms isfirsttime and calls
 * OnAppearing directly, which hides ai1 and part_retry and shows part_view.
 */
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AxView : ContentPage
    {
        /// <summary>
        /// Limits the visibility reset in OnAppearing to the first appearance and to each retry
        /// click, rather than every time the page reappears.
        /// </summary>
        bool isfirsttime = true;
        public AxView()
        {
            InitializeComponent();

            lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);
            btnretry.FontSize = Models.MyClass.DSFont(2.5);
            btnretry.CornerRadius = Models.MyClass.DSW(2);
            lblTitle.FontSize = Models.MyClass.DSFont(2.8);
            int LblTitleSideWh = Models.MyClass.DSW(1);
            // The negative bottom margin shrinks the gap below the title by the same unit used for
            // its side margins.
            lblTitle.Margin = new Thickness { Bottom = -LblTitleSideWh, Left = LblTitleSideWh, Right = LblTitleSideWh };
            lblTitle.WidthRequest = Models.MyClass.DSW(100);
            lblTitle.Text = App.ImgAxTitle;

            imgAX.Margin = new Thickness { Bottom = LblTitleSideWh, Left = LblTitleSideWh, Right = LblTitleSideWh, Top = LblTitleSideWh };
            imgAX.Source = App.ImgAxSource;
        }
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Re-arming the flag before the direct call is required; otherwise OnAppearing would
            // return early and change nothing.
            isfirsttime = true;
            OnAppearing();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!isfirsttime)
                return;
            isfirsttime = false;
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
        }
    }
}

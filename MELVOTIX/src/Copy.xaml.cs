/*
 * A Xamarin.Forms page that scales its text and button sizes through MyClass helpers when built,
 * then hides ai1 and part_retry and shows part_view on its first appearance, or again after a
 * retry.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Copy : ContentPage
    {
        /// <summary>
        /// Gates the setup in OnAppearing to one run; btnretry_Clicked sets it back to true.
        /// </summary>
        bool isfirsttime = true;
        public Copy()
        {
            InitializeComponent();
            lblretrymsg.FontSize = MELVOTIX.Models.MyClass.DSFont(3.13);
            btnretry.FontSize = MELVOTIX.Models.MyClass.DSFont(2.5);
            btnretry.CornerRadius = MELVOTIX.Models.MyClass.DSW(2);

            lblTitle.FontSize = MELVOTIX.Models.MyClass.DSFont(2.8);
            int helflineheight = MELVOTIX.Models.MyClass.DSW(1);
            // The negative bottom margin pulls whatever follows lblTitle up by DSW(1).
            lblTitle.Margin = new Xamarin.Forms.Thickness() { Bottom = -helflineheight, Left = helflineheight, Right = helflineheight };
            lblTitle.WidthRequest = MELVOTIX.Models.MyClass.DSW(100);
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Without this reset, the direct OnAppearing call below would hit the early return and
            // do nothing.
            isfirsttime = true;
            OnAppearing();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Later appearances, such as returning to this page, leave the visibility as it is.
            if (!isfirsttime)
                return;
            isfirsttime = false;

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
        }
    }
}

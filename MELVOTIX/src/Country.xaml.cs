/*
 * Sets up a page where the user picks a country, sizing its controls from MyClass.DSFont and
 * MyClass.DSW in the constructor. On the first appearance it hides the ai1 indicator and the retry
 * panel and shows the main view. Choosing Iran stores "IR" in App.selectedcountry and opens the
 * next page modally, while choosing Iraq only shows an alert.
 */
using System;
using MELVOTIX.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Country : ContentPage
    {
        /// <summary>
        /// Lets OnAppearing run its setup once; it starts true and is set back to true by the retry
        /// button.
        /// </summary>
        bool isfirsttime = true;

        public Country()
		{
            InitializeComponent();
            
            // Must follow InitializeComponent, because the named controls are only assigned there
            // and would be null before it.
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            lblTitle.Margin = new Thickness(MyClass.DSW(1), 0, MyClass.DSW(1), -1 * MyClass.DSW(1));
            lblTitle.WidthRequest = MyClass.DSW(100);

            btnIRANimg.CornerRadius = MyClass.DSW(5);
            btnIRANimg.WidthRequest = MyClass.DSW(20);
            btnIRANimg.HeightRequest = MyClass.DSW(15.7);
            btnIRANtxt.FontSize = MyClass.DSFont(3);
            btnIRANtxt.WidthRequest = MyClass.DSW(24);
            slIRAN.Margin = new Thickness(MyClass.DSW(2), 0, MyClass.DSW(2), 0);
            btnIRANimg.Margin = new Thickness(MyClass.DSW(2), 0, MyClass.DSW(2), 0);

            // Iraq and Jordan copy Iran's values, so the three rows stay the same size and
            // changing Iran's sizing changes all of them.
            btnIRAQimg.CornerRadius = btnIRANimg.CornerRadius;
            btnIRAQimg.WidthRequest = btnIRANimg.WidthRequest;
            btnIRAQimg.HeightRequest = btnIRANimg.HeightRequest;
            btnIRAQtxt.FontSize = btnIRANtxt.FontSize;
            btnIRAQtxt.WidthRequest = btnIRANtxt.WidthRequest;
            slIRAQ.Margin = slIRAN.Margin;
            btnIRAQimg.Margin = btnIRANimg.Margin;

            btnJORDANimg.CornerRadius = btnIRANimg.CornerRadius;
            btnJORDANimg.WidthRequest = btnIRANimg.WidthRequest;
            btnJORDANimg.HeightRequest = btnIRANimg.HeightRequest;
            btnJORDANtxt.FontSize = btnIRANtxt.FontSize;
            btnJORDANtxt.WidthRequest = btnIRANtxt.WidthRequest;
            slJORDAN.Margin = slIRAN.Margin;
            btnJORDANimg.Margin = btnIRANimg.Margin;

        }

        private async void btnretry_Clicked(System.Object sender, System.EventArgs e)
        {
            // Calls OnAppearing directly with the flag reset, so the setup runs again without the
            // page having to reappear.
            isfirsttime = true;
            OnAppearing();

        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Later appearances, such as coming back from a pushed page, return here and keep the
            // current view state.
            if (!isfirsttime)
                return;

            isfirsttime = false;

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

        }

        private async void btnIRANimg_Clicked(System.Object sender, System.EventArgs e)
        {
            // Both Iran buttons share this path, so the stored code is the same whichever one is
            // tapped.
            App.selectedcountry = "IR";
            GotoPageForCountry();
        }
        private async void btnIRANtxt_Clicked(System.Object sender, System.EventArgs e)
        {
            App.selectedcountry = "IR";
            GotoPageForCountry();
        }

        private async void btnIRAQimg_Clicked(System.Object sender, System.EventArgs e)
        {
            // Leaves App.selectedcountry unchanged and opens no page.
            await DisplayAlert(Localization.Instance["iraq"], Localization.Instance["dismis"], Localization.Instance["ok"]);
        }
        private async void btnIRAQtxt_Clicked(System.Object sender, System.EventArgs e)
        {
            await DisplayAlert(Localization.Instance["iraq"], Localization.Instance["dismis"], Localization.Instance["ok"]);
        }

        private async void GotoPageForCountry()
        {
            // The target depends on App.countryto: "club" opens StateList, "majma" opens Majma,
            // and any other value, including null, opens StateRaceList.
            if (App.countryto == "club")
                await Navigation.PushModalAsync(new StateList(), App.animationTF);
            else if (App.countryto == "majma")
                await Navigation.PushModalAsync(new Majma(), App.animationTF);
            else
                await Navigation.PushModalAsync(new StateRaceList(), App.animationTF);
        }

        private void btnJORDANimg_Clicked(System.Object sender, System.EventArgs e)
        {

        }

        private void btnJORDANtxt_Clicked(System.Object sender, System.EventArgs e)
        {

        }
    }
}

/*
 * Footer bar whose back button sends a back press to its hosting page and whose home button
 * replaces the app's main page with a new MainPage.
 */
using MELVOTIX.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FooterMenu : ContentView
    {
        public FooterMenu()
        {
            InitializeComponent();

            btnBack.WidthRequest = MyClass.DSW(8);
            btnHome.WidthRequest = MyClass.DSW(8);
            btnRenletix.WidthRequest = MyClass.DSW(48);
        }

        private void btnBack_Clicked(object sender, EventArgs e)
        {
            GetParentPage()?.SendBackButtonPressed();
        }
        private Page GetParentPage()
        {
            Element parentElement = this.Parent;

            // Climbs parents to the nearest Page; yields null when the view is not attached, so
            // the back click does nothing.
            while (parentElement != null && !(parentElement is Page))
            {
                parentElement = parentElement.Parent;
            }

            return parentElement as Page;
        }

        private void btnHome_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new MainPage();
        }
    }
}

/*
 * Loads the page at App.WebViewFormUrl under a title and switches between three states: ai1 shown
 * while loading, the part_retry panel with a localized message, or the part_view content.
 * OnAppearing checks connectivity and starts the load, WebView1_Navigated picks the retry or
 * content state from the result, and the retry button reruns the whole check and load.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewForm : ContentPage
    {
        /// <summary>
        /// Limits the check and load in OnAppearing to the first appearance; btnretry_Clicked sets
        /// it back to true so a retry can run them again.
        /// </summary>
        bool isfirsttime = true;
        public WebViewForm()
        {
            InitializeComponent();
            UpdateScreen();
            lblTitle.Text = App.WebViewFormTitle;
        }

        void UpdateScreen()
        {
            lblretrymsg.FontSize = MyClass.DSFont(2.5);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            // The title gets m on each side and a width of DSW(100) - 2m, so margins plus width
            // add up to exactly DSW(100).
            int m = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Left = m, Right = m, Bottom = -m };
            lblTitle.WidthRequest = MyClass.DSW(100) - (m * 2);

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = MyClass.DSW(100);
            btnretry.FontSize = MyClass.DSFont(2.5);
            ai1.Margin = new Thickness() { Top = m, Bottom = (m * 2) };

        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!isfirsttime) return;
            isfirsttime = false;

            // With no connection, no Source is set, so no navigation events follow and the retry
            // panel stays up.
            if (!MyClass.INTERNET())
            {
                lblretrymsg.Text = Localization.Instance["no_internet"] + Environment.NewLine + Localization.Instance["check_plz"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                return;
            }
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            // Assigning Source starts the load; its outcome arrives in WebView1_Navigated.
            WebView1.Source = App.WebViewFormUrl;

        }

        void btnretry_Clicked(System.Object sender, System.EventArgs e)
        {
            isfirsttime = true;
            // Calling OnAppearing directly also calls base.OnAppearing again.
            OnAppearing();
        }

        void WebView1_Navigated(System.Object sender, WebNavigatedEventArgs e)
        {
            ai1.IsVisible = false;
            if(e.Result == WebNavigationResult.Failure)
            {
                lblretrymsg.Text = Localization.Instance["page_load_err"] + Environment.NewLine + Localization.Instance["check_internet"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                return;
            }
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
        }

        void WebView1_Navigating(System.Object sender, WebNavigatingEventArgs e)
        {
            // The content panel is shown as soon as navigation begins, and Navigated then keeps it
            // or swaps in the retry panel.
            part_view.IsVisible = true;
        }
    }
}

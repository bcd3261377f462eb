/*
 * Runs a form page that collects a name, a distance value and a date, then posts them to a server
 * as a newrahkesh request. The constructor scales fonts, widths and corner radii through the
 * helpers in Models.MyClass. OnAppearing checks the login and picks which date text to show. The
 * first appearance, and each retry, wipes the shared App.MiladiDate and App.ShamsiDate. Tapping
 * the date opens a Miladi or Shamsi picker as a modal, and OnAppearing runs again when this page
 * reappears, re-reading those App dates. Saving validates the fields, sends the Miladi date held
 * in SelectedDate, and branches on the start of the reply.
 */
using Plugin.SimpleAudioPlayer;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewRahkesh : ContentPage
    {
        /// <summary>
        /// True until the first OnAppearing that gets past the login check; while true, that pass
        /// clears any date carried in from App so the form starts empty, and btnretry_Clicked sets
        /// it back to true.
        /// </summary>
        bool isfirsttime = true;
        string SelectedDate = "";
        /// <summary>
        /// These sizes are computed once per page instance from the scaling helpers in
        /// Models.MyClass.
        /// </summary>
        int fontsize = Models.MyClass.DSFont(2.19);
        int framewidth = Models.MyClass.DSW(20);
        int frameheigth = Models.MyClass.DSW(20);
        int frameedge = Models.MyClass.DSW(3);
        Thickness framemargin = new Thickness() { Left = Models.MyClass.DSW(1), Right = Models.MyClass.DSW(1), Top = Models.MyClass.DSW(1), Bottom = Models.MyClass.DSW(1) };
        Thickness textmargin = new Thickness() { Left = Models.MyClass.DSW(1), Right = Models.MyClass.DSW(1), Top = Models.MyClass.DSW(1), Bottom = Models.MyClass.DSW(1) };
        public NewRahkesh()
        {
            InitializeComponent();
            lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);
            btnretry.FontSize = Models.MyClass.DSFont(2.50);btnretry.CornerRadius = Models.MyClass.DSW(2);
            // A negative bottom margin of one DSW unit pulls the content below closer to the
            // title.
            lblTitle.FontSize = Models.MyClass.DSFont(2.8);var wlbl = Models.MyClass.DSW(1);lblTitle.Margin = new Thickness() { Bottom = -wlbl, Left = wlbl, Right = wlbl };lblTitle.WidthRequest = Models.MyClass.DSW(100);
            slFrame.Margin = new Thickness() { Top = Models.MyClass.DSW(1), Bottom = Models.MyClass.DSW(1), Left = Models.MyClass.DSW(1), Right = Models.MyClass.DSW(1) };
            buttonSave.CornerRadius = Models.MyClass.DSW(2);buttonSave.FontSize = Models.MyClass.DSFont(2.50);buttonSave.Margin = new Thickness() { Top = Models.MyClass.DSW(2), Bottom = Models.MyClass.DSW(1) };
            lblName.FontSize = Models.MyClass.DSFont(2.50);lblName.WidthRequest = Models.MyClass.DSW(35);
            txtName.FontSize = Models.MyClass.DSFont(2.50);txtName.WidthRequest = Models.MyClass.DSW(65);
            lblMasafat.FontSize = Models.MyClass.DSFont(2.50); lblMasafat.WidthRequest = Models.MyClass.DSW(35);
            txtMasafat.FontSize = Models.MyClass.DSFont(2.50); txtMasafat.WidthRequest = Models.MyClass.DSW(65);
            lblDate.FontSize = Models.MyClass.DSFont(2.50); lblDate.WidthRequest = Models.MyClass.DSW(35);
            txtDate.FontSize = Models.MyClass.DSFont(2.50); txtDate.WidthRequest = Models.MyClass.DSW(65);
        }
        protected override async void OnAppearing()
        {
            // Without a login the page pushes the Login modal and returns before base.OnAppearing,
            // leaving the form as it was.
            if (!App.LogedIn) { await Navigation.PushModalAsync(new Login(), App.animationTF); return; }
            base.OnAppearing();
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            // SelectedDate always holds the Miladi form, which is what gets sent; only the
            // displayed text switches to Shamsi, for the fa language, unless the mobile number
            // starts with 07.
            SelectedDate = App.MiladiDate;
            if (Preferences.Get("language", "fa") != "fa" || Models.MyClass.vbStartsWith(App.Mobile, "07")) { txtDate.Text = App.MiladiDate; }
            else { txtDate.Text = App.ShamsiDate; }
            // A date under 8 characters counts as no date: an empty string has length 0, so both
            // dates are cleared and the prompt is shown.
            if (Models.MyClass.vbLength(App.MiladiDate) < 8 || Models.MyClass.vbLength(App.ShamsiDate) < 8) { App.MiladiDate = ""; App.ShamsiDate = ""; SelectedDate = ""; txtDate.Text = Localization.Instance["select_date"]; }
            if (isfirsttime)
            {
                isfirsttime = false;
                // Clearing the shared App dates here keeps a date chosen on an earlier visit from
                // being reused.
                App.MiladiDate = ""; App.ShamsiDate = ""; SelectedDate = "";
                txtDate.Text = Localization.Instance["select_date"];
            }
        }


        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Calling OnAppearing directly with the flag set re-runs the login check and resets
            // the dates.
            isfirsttime = true; OnAppearing();
        }
        private async void buttonSave_Clicked(object sender, EventArgs e)
        {
            // Checks run in order and stop at the first failure with a toast: the name needs at
            // least 3 characters, the distance any text, and a date must have been picked.
            if (!Models.MyClass.INTERNET()) { Models.MyClass.ShowToast(Localization.Instance["no_internet"]); return; }
            if (Models.MyClass.vbLength(txtName.Text) < 3) { Models.MyClass.ShowToast(Localization.Instance["rks_mst_3"]); return; }
            if (Models.MyClass.vbLength(txtMasafat.Text) == 0) { Models.MyClass.ShowToast(Localization.Instance["in_masafat_err"]); return; }
            if (Models.MyClass.vbLength(txtMasafat.Text) == 0) { Models.MyClass.ShowToast(Localization.Instance["in_masafat_err"]); return; }
            if (Models.MyClass.vbLength(SelectedDate) == 0) { Models.MyClass.ShowToast(Localization.Instance["sel_rks_dat"]); return; }
            ai1.IsVisible = true;
            part_view.IsVisible = false;

            // The distance is sent as typed, with no numeric parsing.
            string _NRK_receivedText = await Models.MyClass.SendRequestPostAsync
            (new Models.Req()
            { req = "newrahkesh",
                v0 = txtName.Text,
                v1 = txtMasafat.Text,
                v2 = SelectedDate
            });
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            // The reply is matched by prefix, so any text after true,add or false,exist is
            // ignored; any other reply falls to the generic error.
            if (Models.MyClass.vbStartsWith(_NRK_receivedText, "true,add"))
            {
                Models.MyClass.ShowToast(Localization.Instance["crt_new_rks"] + Environment.NewLine + Localization.Instance["complete"]);
                // On success the page closes itself as a modal.
                await Navigation.PopModalAsync(App.animationTF);
            }
            else if (Models.MyClass.vbStartsWith(_NRK_receivedText, "false,exist"))
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["a_act_rks_ext"] + Environment.NewLine + Localization.Instance["can_not_crt_new_rks"], Localization.Instance["ok"]);
            }
            else {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["crt_new_rks_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }

        }
        private async void TapDatePicker_Tapped(object sender, EventArgs e)
        {
            // The spinner stays up until this page's OnAppearing runs again after the picker
            // closes, which restores the form.
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            // The same language and mobile prefix rule as OnAppearing decides which picker opens.
            if (Preferences.Get("language", "fa") != "fa" || Models.MyClass.vbStartsWith(App.Mobile, "07")) { await Navigation.PushModalAsync(new MiladiDatePicker(), App.animationTF); }
            else { await Navigation.PushModalAsync(new ShamsiDatePicker2(), App.animationTF); }
        }
    }
}

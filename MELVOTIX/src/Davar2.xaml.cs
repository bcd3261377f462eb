/*
 * Shows the details of the race record held in App.selecteddavari, sizes every control through the
 * MyClass scaling helpers, and shows only the action buttons whose flags on that record equal 1.
 * Most button handlers branch on the record's vaziat field: 0 opens a further modal page, while 1
 * and any other value each show their own localized error. OnAppearing first sends a logged-out
 * user to Login, then closes this modal page when App.davarmapresult has been left true. The
 * end-race handler posts an "endrace" request and closes the page only when the reply starts with
 * "true,end".
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Davar2 : ContentPage
    {
        List<DavarType> davars;
        /// <summary>
        /// Guards the one-time view setup at the end of OnAppearing; the retry handler sets it back
        /// to true so that setup runs again.
        /// </summary>
        private bool isfirsttime = true;
        private int fontsize = MyClass.DSFont(2.19), height1 = MyClass.DSW(10F), width1 = MyClass.DSW(10F), width2 = MyClass.DSW(89F);
        private Thickness margin1 = new Thickness() { Top = -(MyClass.DSW(2F)) }, padding1 = new Thickness() { Top = MyClass.DSW(0.5F), Left = MyClass.DSW(1F), Bottom = MyClass.DSW(0.5F), Right = MyClass.DSW(1F) };
        public Davar2()
        {
            // Must run before the lines below, because the named controls come from the XAML and
            // are only assigned by this call.
            InitializeComponent();
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5F);
            btnretry.CornerRadius = MyClass.DSW(2F);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            // One scaled unit is used for the title's left and right margins and, negated, for its
            // bottom margin, which pulls the next row up slightly.
            int tbpm = MyClass.DSW(1F);
            lblTitle.Margin = new Thickness() { Bottom = -tbpm, Left = tbpm, Right = tbpm };
            lblTitle.WidthRequest = MyClass.DSW(100F);
            lblClub.FontSize = MyClass.DSFont(2.5F);
            lblClub2.FontSize = lblClub.FontSize;
            lblClub2.WidthRequest = MyClass.DSW(25F);
            lblVaziat.FontSize = MyClass.DSFont(2.5F);
            // The negative top margin tightens each detail row against the one above it. Thickness
            // is a value type, so later lines that copy lblVaziat.Margin take this value as it
            // stands and do not follow later changes to it.
            lblVaziat.Margin = new Thickness() { Top = -(MyClass.DSW(2F)) };
            lblVaziat2.FontSize = lblClub.FontSize;
            lblVaziat2.Margin = lblVaziat.Margin;
            lblVaziat2.WidthRequest = MyClass.DSW(25F);
            lblMosabeghe.FontSize = MyClass.DSFont(2.5F);
            lblMosabeghe.Margin = lblVaziat.Margin;
            lblMosabeghe2.FontSize = lblMosabeghe.FontSize;
            lblMosabeghe2.Margin = lblVaziat.Margin;
            lblMosabeghe2.WidthRequest = MyClass.DSW(25F);
            // These rows copy lblMosabeghe's font size, so changing that one size resizes them
            // all.
            lblMabda.FontSize = lblMosabeghe.FontSize;
            lblMabda.Margin = lblVaziat.Margin;
            lblMabda2.Margin = lblVaziat.Margin;
            lblMabda2.FontSize = lblMosabeghe.FontSize;
            lblMabda2.WidthRequest = lblMosabeghe2.WidthRequest;
            lblMaghsad.FontSize = lblMosabeghe.FontSize;
            lblMaghsad.Margin = lblVaziat.Margin;
            lblMaghsad2.Margin = lblVaziat.Margin;
            lblMaghsad2.FontSize = lblMosabeghe.FontSize;
            lblMaghsad2.WidthRequest = lblMosabeghe2.WidthRequest;
            lblMasafat.FontSize = lblMosabeghe.FontSize;
            lblMasafat.Margin = lblVaziat.Margin;
            lblMasafat2.Margin = lblVaziat.Margin;
            lblMasafat2.FontSize = lblMosabeghe.FontSize;
            lblMasafat2.WidthRequest = lblMosabeghe2.WidthRequest;
            buttonList.FontSize = MyClass.DSFont(2.5F);
            buttonList.CornerRadius = MyClass.DSW(2F);
            buttonSerial.FontSize = MyClass.DSFont(2.5F);
            buttonSerial.CornerRadius = MyClass.DSW(2F);
            buttonSerial2.FontSize = MyClass.DSFont(2.5F);
            buttonSerial2.CornerRadius = MyClass.DSW(2F);
            buttonSerial3.FontSize = MyClass.DSFont(2.5F);
            buttonSerial3.CornerRadius = MyClass.DSW(2F);
            buttonStart.FontSize = MyClass.DSFont(2.5F);
            buttonStart.CornerRadius = MyClass.DSW(2F);
            buttonEnd.FontSize = MyClass.DSFont(2.5F);
            buttonEnd.CornerRadius = MyClass.DSW(2F);
            buttonNazer.FontSize = MyClass.DSFont(2.5F);
            buttonNazer.CornerRadius = MyClass.DSW(2F);
            buttonHamrah.FontSize = MyClass.DSFont(2.5F);
            buttonHamrah.CornerRadius = MyClass.DSW(2F);
            // A button is shown only when its flag is exactly 1, and any other value hides it. All
            // three serial buttons depend on the same f_davarserial flag.
            if (App.selecteddavari.f_davarserial == 1) buttonSerial.IsVisible = true; else buttonSerial.IsVisible = false;
            if (App.selecteddavari.f_davarserial == 1) buttonSerial2.IsVisible = true; else buttonSerial2.IsVisible = false;
            if (App.selecteddavari.f_davarserial == 1) buttonSerial3.IsVisible = true; else buttonSerial3.IsVisible = false;
            if (App.selecteddavari.f_startrace == 1) buttonStart.IsVisible = true; else buttonStart.IsVisible = false;
            if (App.selecteddavari.f_endrace == 1) buttonEnd.IsVisible = true; else buttonEnd.IsVisible = false;
            if (App.selecteddavari.f_davarnazer == 1) buttonNazer.IsVisible = true; else buttonNazer.IsVisible = false;
            if (App.selecteddavari.f_davarhamrah == 1) buttonHamrah.IsVisible = true; else buttonHamrah.IsVisible = false;
            lblClub.Text = App.selecteddavari.clubname;
            lblMosabeghe.Text = App.selecteddavari.onvanmosabeghe;
            lblMabda.Text = App.selecteddavari.mabda;
            lblMaghsad.Text = App.selecteddavari.maghsad;
            // For example, a kilometr of 120 gives "120", a space character, then the localized
            // "km" text.
            lblMasafat.Text = App.selecteddavari.kilometr.ToString() + ' ' + Localization.Instance["km"];
            lblVaziat.Text = App.selecteddavari.strvaziat;
        }

        /// <summary>
        /// Resetting the flag and calling OnAppearing directly repeats the login and map-result
        /// checks as well as the one-time setup.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            OnAppearing();
        }



        protected async override void OnAppearing()
        {
            // Returning here skips base.OnAppearing and the setup, leaving this page under the
            // Login page.
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            if (App.davarmapresult)
            {
                // The flag is cleared before popping, so the next appearance of a page does not
                // close it again.
                App.davarmapresult = false;
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }

            base.OnAppearing();
            // Cleared on every appearance that passes both checks, even when the one-time setup
            // below is skipped.
            App.StrDavariSelectedDevice = "";

            if (!isfirsttime) return;
            isfirsttime = false;
            // Hides the loading indicator and the retry panel, and shows the main content.
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;


        }


        private async void buttonSerial_Clicked(object sender, EventArgs e)
        {
            // Only vaziat 0 opens Madar. A value of 1 shows "rac_is_str", and any other value
            // shows "rac_is_end".
            if (App.selecteddavari.vaziat == 0)
                await Navigation.PushModalAsync(new Madar(), App.animationTF);
            else if (App.selecteddavari.vaziat == 1)
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_is_str"], Localization.Instance["ok"]);
            else
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_is_end"], Localization.Instance["ok"]);
        }

        private async void buttonStart_Clicked(object sender, EventArgs e)
        {
            if (App.selecteddavari.vaziat == 0)
            {
                // Clearing the flag before opening DavarMap means only a result left by that map
                // page makes OnAppearing close this page when it shows again.
                App.davarmapresult = false;
                await Navigation.PushModalAsync(new DavarMap(), App.animationTF);
            }
            else if (App.selecteddavari.vaziat == 1)
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_is_str_bef"], Localization.Instance["return"]);
            else
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_is_end_bef"], Localization.Instance["return"]);
        }

        private async void buttonEnd_Clicked(object sender, EventArgs e)
        {
            // The connection is checked before the race status, so an offline user sees only the
            // toast.
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            // Only vaziat 1 reaches the request. A value of 0 gets the "not started" message, and
            // any other value gets the "already ended" message.
            if (App.selecteddavari.vaziat == 0)
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_isnt_str"], Localization.Instance["return"]);
                return;
            }
            else if (App.selecteddavari.vaziat != 1)
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_is_end_bef"], Localization.Instance["return"]);
                return;
            }

            try
            {
                // If the user answers no, the method returns without a request and without the
                // error alert.
                var answer1 = await DisplayAlert(Localization.Instance["end_race"], Localization.Instance["q_end_rac_q"], Localization.Instance["yes"], Localization.Instance["no"]);
                if (!answer1) return;
                // The content stays hidden behind the indicator while the request is pending.
                ai1.IsVisible = true;
                part_view.IsVisible = false;
                // The racing id is sent as a string in v0, with "endrace" as the request name.
                string cp = await MyClass.SendRequestPostAsync(new Req() { req = "endrace", v0 = App.selecteddavari.f_racingid.ToString() });
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                // A reply that does not start with "true,end" leaves the try block and falls
                // through to the error alert below.
                if (MyClass.vbStartsWith(cp, "true,end"))
                {
                    MyClass.ShowToast(Localization.Instance["do_end_rac"] + Environment.NewLine + Localization.Instance["complete"]);
                    // Popping closes this page. The visibility reset after it only matters if the
                    // page is shown again.
                    await Navigation.PopModalAsync(App.animationTF);
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    return;
                }
            }
            catch
            {

            }
            // Reached after a reply that does not match and after any exception swallowed by the
            // empty catch. An exception during the request would leave the indicator showing until
            // the two lines after this alert restore the view.
            await DisplayAlert(Localization.Instance["error"], Localization.Instance["end_rac_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }

        private async void buttonHamrah_Clicked(object sender, EventArgs e)
        {
            // Both this handler and the Nazer handler only show a fixed localized message, with no
            // status check.
            await DisplayAlert(Localization.Instance["davar_hamrah"], Localization.Instance["no_duty"], Localization.Instance["ok"]);
        }

        private async void buttonNazer_Clicked(object sender, EventArgs e)
        {
            await DisplayAlert(Localization.Instance["davar_nazer"], Localization.Instance["no_duty"], Localization.Instance["ok"]);
        }

        private async void buttonList_Clicked(object sender, EventArgs e)
        {
            // The pigeon list opens whatever the race status is.
            await Navigation.PushModalAsync(new RacePigeonList(), App.animationTF);
        }

        private async void buttonSerial2_Clicked(object sender, EventArgs e)
        {
            // Uses the same status rule as buttonSerial_Clicked but opens Serial.
            if (App.selecteddavari.vaziat == 0)
                await Navigation.PushModalAsync(new Serial(), App.animationTF);
            else
                if (App.selecteddavari.vaziat == 1)
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_is_str"], Localization.Instance["ok"]);
            else
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_is_end"], Localization.Instance["ok"]);
        }

        private async void buttonSerial3_Clicked(object sender, EventArgs e)
        {
            // Uses the same status rule again, this time opening SerialByDevice.
            if (App.selecteddavari.vaziat == 0)
                await Navigation.PushModalAsync(new SerialByDevice(), App.animationTF);
            else
                if (App.selecteddavari.vaziat == 1)
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_is_str"], Localization.Instance["ok"]);
            else
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_is_end"], Localization.Instance["ok"]);
        }
    }
}

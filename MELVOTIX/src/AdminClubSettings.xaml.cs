/*
 * Admin settings page that loads the club's name, logo and four on/off permissions from the
 * server, shows them as checkboxes, and sends the checkbox states back on save. OnAppearing lets
 * only logged-in users with roleid "2" reach the first load, and runs it once. GetClubSettings and
 * SetClubSettings switch between three panels: the ai1 spinner, the part_retry message with its
 * retry button, and the part_view content. Tapping a label beside a checkbox flips that box, and
 * Save sends all four states as "1" or "0" strings.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminClubSettings : ContentPage
    {
        /// <summary>
        /// Holds the parsed server reply, of which only the first element is read; it stays null
        /// until a fetch returns a readable array.
        /// </summary>
        List<ClubSettingsType> settings;
        /// <summary>
        /// Stops the settings from being fetched again each time the page reappears. It is cleared
        /// before the fetch is awaited, so a failed first load is repeated only through the retry
        /// button.
        /// </summary>
        bool isfirsttime = true;
        public AdminClubSettings()
        {
            InitializeComponent();
            // Sizes come from the MyClass DSFont, DSW and DSH helpers rather than fixed values, so
            // they follow those helpers' scaling.
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            lblTitle.Margin = new Thickness(MyClass.DSW(1), 0, MyClass.DSW(1), -MyClass.DSW(1));
            lblTitle.WidthRequest = MyClass.DSW(100);
            buttonSave.FontSize = MyClass.DSFont(2.5);
            buttonSave.CornerRadius = MyClass.DSW(2);
            lblLogin.FontSize = MyClass.DSFont(2.5);
            lblProfile.FontSize = lblLogin.FontSize;
            lblProfile.Margin = new Thickness(0, -MyClass.DSW(1), 0, 0);
            lblPigeon.FontSize = lblLogin.FontSize;
            lblPigeon.Margin = lblProfile.Margin;
            lblSearch.FontSize = lblLogin.FontSize;
            lblSearch.Margin = lblProfile.Margin;
            imgClubLogo.WidthRequest = MyClass.DSW(75);
            lblClubName.FontSize = lblLogin.FontSize;
            // These four assignments replace any margins set above, so all four labels end with
            // only a top margin of DSH(1).
            lblLogin.Margin = new Thickness(0, MyClass.DSH(1), 0, 0);
            lblProfile.Margin = new Thickness(0, MyClass.DSH(1), 0, 0);
            lblPigeon.Margin = new Thickness(0, MyClass.DSH(1), 0, 0);
            lblSearch.Margin = new Thickness(0, MyClass.DSH(1), 0, 0);
        }

        /// <summary>
        /// Reruns the whole fetch, which sets the spinner, retry and content panels itself.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            await GetClubSettings();
        }

        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                // A user who is not logged in gets the Login page pushed modally, and this check
                // runs again the next time this page appears.
                await Navigation.PushModalAsync(new Login(), App.animationTF);
            }
            else if (App.UserData.roleid != "2")
            {
                // Any logged-in user whose roleid is not the string "2" has the top modal page
                // popped, and no settings are loaded.
                await Navigation.PopModalAsync(App.animationTF);
            }
            else
            {
                base.OnAppearing();
                // Only the first appearance of an admin triggers a load.
                if (!isfirsttime)
                {
                    return;
                }
                isfirsttime = false;
                await GetClubSettings();
            }
        }

        private async void buttonSave_Clicked(object sender, EventArgs e)
        {
            await SetClubSettings();
        }

        /// <summary>
        /// Each tap handler simply inverts its checkbox, so the state read on save includes these
        /// taps.
        /// </summary>
        private void cbxLoginClick_Tapped(object sender, EventArgs e)
        {
            cbxLogin.IsChecked = !cbxLogin.IsChecked;
        }

        private void cbxPigeonClick_Tapped(object sender, EventArgs e)
        {
            cbxPigeon.IsChecked = !cbxPigeon.IsChecked;
        }

        private void cbxProfileClick_Tapped(object sender, EventArgs e)
        {
            cbxProfile.IsChecked = !cbxProfile.IsChecked;
        }
        /// <summary>
        /// Returns 1 only when the reply parsed into at least one record and the content panel is
        /// shown. Every other path returns 0 with the retry panel visible.
        /// </summary>
        async Task<int> GetClubSettings()
        {
            // The offline case returns before the spinner is shown.
            if (!MyClass.INTERNET())
            {
                lblretrymsg.Text = Localization.Instance["no_internet"] + Environment.NewLine + Localization.Instance["chk_net_and_try_again"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                return 0;
            }
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            Req req = new Req();
            req.req = "admingetclubsettings";
            string response = await MyClass.SendRequestPostAsync(req);
            // SendRequestPostAsync reports transport failure through a reply that begins with
            // App.ErrorOfSendRequest.
            if (!MyClass.vbStartsWith(response, App.ErrorOfSendRequest))
            {
                try
                {
                    // The reply must be a JSON array of ClubSettingsType. Malformed JSON throws
                    // here and is caught below.
                    settings = JsonSerializer.Deserialize<List<ClubSettingsType>>(response);
                    // If the array is empty, the code falls through to the retry panel, keeping
                    // whatever text lblretrymsg already holds.
                    if (settings.Count > 0)
                    {
                        lblClubName.Text = settings[0].clubname;
                        imgClubLogo.Source = settings[0].clublogo;
                        // The flags are numeric, and only exactly 1 checks a box. For example,
                        // loginuser 0 or 2 leaves cbxLogin unchecked.
                        if (settings[0].loginuser == 1)
                        {
                            cbxLogin.IsChecked = true;
                        }
                        else
                        {
                            cbxLogin.IsChecked = false;
                        }
                        if (settings[0].editprofile == 1)
                        {
                            cbxProfile.IsChecked = true;
                        }
                        else
                        {
                            cbxProfile.IsChecked = false;
                        }
                        if (settings[0].addpigeon == 1)
                        {
                            cbxPigeon.IsChecked = true;
                        }
                        else
                        {
                            cbxPigeon.IsChecked = false;
                        }
                        if (settings[0].searchpigeon == 1)
                        {
                            cbxSearch.IsChecked = true;
                        }
                        else
                        {
                            cbxSearch.IsChecked = false;
                        }
                        ai1.IsVisible = false;
                        part_retry.IsVisible = false;
                        part_view.IsVisible = true;
                        return 1;
                    }
                }
                catch
                {
                    lblretrymsg.Text = Localization.Instance["get_club_dat_err"] + Environment.NewLine + Localization.Instance["try_again"];
                }
            }
            else
            {
                lblretrymsg.Text = Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["chk_net_and_try_again"];
            }
            // This is the shared failure exit for the parse, empty-reply and server-error cases.
            ai1.IsVisible = false;
            part_retry.IsVisible = true;
            part_view.IsVisible = false;
            return 0;
        }
        /// <summary>
        /// Always returns 0, and the outcome is reported only through an alert or a toast.
        /// </summary>
        async Task<int> SetClubSettings()
        {
            // Offline, it alerts and returns without touching the panels.
            if (!MyClass.INTERNET())
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["no_internet"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                return 0;
            }
            try
            {
                ai1.IsVisible = true;
                part_retry.IsVisible = false;
                part_view.IsVisible = false;
                Req req = new Req();
                req.req = "adminsetclubsettings";
                // Slots v0 to v3 carry the boxes filled on load from loginuser, editprofile,
                // addpigeon and searchpigeon, in that order.
                if (cbxLogin.IsChecked)
                {
                    req.v0 = "1";
                }
                else
                {
                    req.v0 = "0";
                }
                if (cbxProfile.IsChecked)
                {
                    req.v1 = "1";
                }
                else
                {
                    req.v1 = "0";
                }
                if (cbxPigeon.IsChecked)
                {
                    req.v2 = "1";
                }
                else
                {
                    req.v2 = "0";
                }
                if (cbxSearch.IsChecked)
                {
                    req.v3 = "1";
                }
                else
                {
                    req.v3 = "0";
                }
                string response = await MyClass.SendRequestPostAsync(req);
                // Once a reply arrives, the content is shown again whatever the outcome, so the
                // user can edit and save again.
                ai1.IsVisible = false;
                part_retry.IsVisible = false;
                part_view.IsVisible = true;
                if (MyClass.vbStartsWith(response, App.ErrorOfSendRequest))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(response, "edit,true"))
                {
                    // A save counts as successful only when the reply begins with "edit,true". Any
                    // other reply gets the save-error alert below.
                    MyClass.ShowToast(Localization.Instance["comp_sav_set"]);
                }
                else
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["err_sav_set"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                }
            }
            catch
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["err_sav_set"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }

            return 0;
        }

        /// <summary>
        /// Flips the search checkbox in the same way as the other tap handlers.
        /// </summary>
        private void cbxSearchClick_Tapped(object sender, EventArgs e)
        {
            cbxSearch.IsChecked = !cbxSearch.IsChecked;
        }
    }
}

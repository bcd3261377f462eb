using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profile : ContentPage
    {
        bool isfirsttime = true;
        /// <summary>
        /// Set while a page is being pushed, so a second tap cannot open another page on top.
        /// </summary>
        bool opening;
        List<ClubRacesType> races;

        public Profile()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int m = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -m, Left = m, Right = m };
            lblTitle.WidthRequest = MyClass.DSW(100);

            slFrame.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left = MyClass.DSW(2), Right = MyClass.DSW(2) };
            slFrame.Spacing = MyClass.DSW(1.5);
            slManager.Spacing = MyClass.DSW(1.5);
            slManager.Margin = new Thickness() { Top = MyClass.DSW(2) };

            frmUser.CornerRadius = MyClass.DSW(3);
            frmUser.Margin = new Thickness() { Bottom = MyClass.DSW(1) };
            imgUser.WidthRequest = MyClass.DSW(24);
            imgUser.HeightRequest = MyClass.DSW(24);
            lblName.FontSize = MyClass.DSFont(3.13);
            lblClub.FontSize = MyClass.DSFont(2.5);
            lblTell.FontSize = MyClass.DSFont(2.5);

            foreach (var b in new Button[] { buttonEditProfile, buttonImageUser, buttonPigeonUser, buttonInbox, buttonSearchedPigeons, buttonSendRaceCode, buttonDavar, buttonRegisterRenletix,
                buttonAdminRace, buttonAdminUsers, buttonAdminClubSettings, buttonAdminEditDavar, buttonChipringModir, buttonSms, buttonDeviceSentChipring })
            {
                b.FontSize = MyClass.DSFont(2.5);
                b.CornerRadius = MyClass.DSW(2);
            }
            buttonDeviceSentChipring.WidthRequest = MyClass.DSW(40);
            pikRace.FontSize = MyClass.DSFont(2.5);
            pikRace.WidthRequest = MyClass.DSW(54);

            lblLimited.FontSize = MyClass.DSFont(2.19);
            lblSound.FontSize = MyClass.DSFont(2.5);
            lblManager.FontSize = MyClass.DSFont(2.8);
        }

        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            base.OnAppearing();

            // Runs on every appearance, so changes made in EditProfile or ImageUser show on
            // return.
            ShowProfile();

            // Races load only for role "2", and only until a successful reply sets races.
            if (App.UserData.roleid == "2" && races == null)
                await LoadRaces();

            if (!isfirsttime) return;
            isfirsttime = false;
        }

        private void ShowProfile()
        {
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

            // Falls back to the mobile number when no name is set.
            lblName.Text = string.IsNullOrEmpty(App.UserData.name) ? App.Mobile : App.UserData.name;
            lblClub.Text = Localization.Instance["x_club"] + " " + App.UserData.clubname;
            lblTell.Text = Localization.Instance["x_tell"] + " " + App.Mobile;
            // Only a file name containing ".jpg" is used; otherwise the placeholder is shown.
            if (MyClass.vbContain(App.UserData.imagefilename, ".jpg"))
                imgUser.Source = App.UserData.imagefilename;
            else
                imgUser.Source = "xprofile.png";

            buttonEditProfile.IsVisible = App.AccessProfile;
            buttonImageUser.IsVisible = App.AccessProfile;
            buttonPigeonUser.IsVisible = App.AccessPigeon;
            // Shown when either access flag is off.
            lblLimited.IsVisible = !App.AccessProfile || !App.AccessPigeon;

            // Setting this raises CheckedChanged, which writes the same value back to
            // App.PigeonSound.
            cbxSound.IsChecked = App.PigeonSound;

            slManager.IsVisible = App.UserData.roleid == "2";
        }

        /// <summary>
        /// On failure races stays as it was, so a later appearance or the device button tries
        /// again. A reply with an empty list sets races to an empty list, which stops further
        /// automatic loads.
        /// </summary>
        private async Task<int> LoadRaces()
        {
            if (!MyClass.INTERNET())
                return 0;
            try
            {
                string res = await MyClass.SendRequestPostAsync(new Req { req = "clubracelist", v0 = App.UserData.clubid });
                if (!MyClass.vbStartsWith(res, App.ErrorOfSendRequest) && MyClass.vbLength(res) > 10)
                {
                    races = JsonSerializer.Deserialize<List<ClubRacesType>>(res);
                    // The picker is cleared first so a reload does not duplicate entries. Its
                    // order matches races, which the device button relies on.
                    pikRace.Items.Clear();
                    string lang = Preferences.Get("language", "fa");
                    foreach (var r in races)
                    {
                        string date = r.startdate;
                        // The raw start date is shown only for the Persian UI when the mobile
                        // number does not start with "07". Every other case goes through
                        // ConvertToGregorianDate.
                        if (lang != "fa" || MyClass.vbStartsWith(App.Mobile, "07"))
                            date = MyClass.ConvertToGregorianDate(r.startdate);
                        pikRace.Items.Add(r.onvanmosabeghe + " " + date);
                    }
                    if (races.Count > 0)
                        pikRace.SelectedIndex = 0;
                    return 1;
                }
            }
            catch
            {
            }
            return 0;
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Resets the flag and reruns the whole appearing sequence, including the login check.
            isfirsttime = true;
            OnAppearing();
        }

        private async Task Open(Page page)
        {
            if (opening) return;
            opening = true;
            try
            {
                // finally clears the flag even if the push throws. The guard lasts until
                // PushModalAsync completes.
                await Navigation.PushModalAsync(page, App.animationTF);
            }
            finally
            {
                opening = false;
            }
        }

        private async void buttonEditProfile_Clicked(object sender, EventArgs e)
        {
            if (!App.AccessProfile) return;
            await Open(new EditProfile());
        }

        private async void buttonImageUser_Clicked(object sender, EventArgs e)
        {
            if (!App.AccessProfile) return;
            await Open(new ImageUser());
        }

        private async void buttonPigeonUser_Clicked(object sender, EventArgs e)
        {
            if (!App.AccessPigeon) return;
            await Open(new PigeonUser());
        }

        private async void buttonInbox_Clicked(object sender, EventArgs e)
        {
            await Open(new Inbox());
        }

        private async void buttonSearchedPigeons_Clicked(object sender, EventArgs e)
        {
            await Open(new SearchedPigeons());
        }

        private async void buttonSendRaceCode_Clicked(object sender, EventArgs e)
        {
            await Open(new SendRaceCode());
        }

        private async void buttonDavar_Clicked(object sender, EventArgs e)
        {
            await Open(new Davar());
        }

        private async void buttonRegisterRenletix_Clicked(object sender, EventArgs e)
        {
            await Open(new RegisterRenletix());
        }

        private async void buttonAdminRace_Clicked(object sender, EventArgs e)
        {
            await Open(new AdminRace());
        }

        private async void buttonAdminUsers_Clicked(object sender, EventArgs e)
        {
            await Open(new AdminUsers());
        }

        private async void buttonAdminClubSettings_Clicked(object sender, EventArgs e)
        {
            await Open(new AdminClubSettings());
        }

        private async void buttonAdminEditDavar_Clicked(object sender, EventArgs e)
        {
            await Open(new AdminEditDavar());
        }

        private async void buttonChipringModir_Clicked(object sender, EventArgs e)
        {
            await Open(new ChipringModir());
        }

        private async void buttonSms_Clicked(object sender, EventArgs e)
        {
            await Open(new Sms());
        }

        private async void buttonDeviceSentChipring_Clicked(object sender, EventArgs e)
        {
            // Loads races on demand when they were not loaded on appearing.
            if (races == null)
                await LoadRaces();
            if (races == null || races.Count == 0)
            {
                await DisplayAlert(Localization.Instance["dev_snt_chp"], Localization.Instance["rac_not_fnd"], Localization.Instance["ok"]);
                return;
            }
            int i = pikRace.SelectedIndex;
            // This also covers no selection (-1).
            if (i < 0 || i >= races.Count)
            {
                MyClass.ShowToast(Localization.Instance["sel_race_first"]);
                return;
            }
            // Copies the selected race into a RaceType for DeviceSentChipring. The club name comes
            // from the signed-in user, not from the race.
            App.selectedrace4online = new RaceType
            {
                id = races[i].id,
                clubid = races[i].clubid,
                onvanmosabeghe = races[i].onvanmosabeghe,
                noemosabeghe = races[i].noemosabeghe,
                startdate = races[i].startdate,
                starttime = races[i].starttime,
                enddate = races[i].enddate,
                endtime = races[i].endtime,
                kilometr = races[i].kilometr,
                vaziat = races[i].vaziat,
                namebashga = App.UserData.clubname,
            };
            await Open(new DeviceSentChipring());
        }

        private void cbxSound_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            App.PigeonSound = cbxSound.IsChecked;
        }

        private void cbxSoundClick_Tapped(object sender, EventArgs e)
        {
            // Lets a tap on the surrounding area toggle the box; CheckedChanged then saves the
            // setting.
            cbxSound.IsChecked = !cbxSound.IsChecked;
        }
    }
}

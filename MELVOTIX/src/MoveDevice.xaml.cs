/*
 * Lets a logged-in user look up another account by mobile number, show that account's profile, and
 * transfer the device in App.selected_device to that number after a confirmation dialog. A
 * separate add action posts the typed number as a request of its own. The lookup handler fills
 * SendTo and enables buttonSend only when a user comes back, and the send handler then posts
 * SendTo as the target. Every request handler hides part_view behind the ai1 indicator while it
 * waits, and on every path, exceptions included, jumps to its order label to restore them.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveDevice : ContentPage
    {

        /// <summary>
        /// Lets OnAppearing reset the panels only once, and btnretry_Clicked sets it back to true
        /// so that reset runs again.
        /// </summary>
        bool isfirsttime = true;
        int fontsize = MyClass.DSFont(2.19);
        int height1 = MyClass.DSW(12);
        int width1 = MyClass.DSW(12);
        int width2 = MyClass.DSW(87);
        Thickness margin1 = new Thickness() { Top = (-MyClass.DSW(2)) };
        Thickness padding1 = new Thickness() { Top = MyClass.DSW(0.5), Left = MyClass.DSW(1), Bottom = MyClass.DSW(0.5), Right = MyClass.DSW(1) };
        /// <summary>
        /// Holds the number that passed validation in buttonGetInfo_Clicked. buttonSend_Clicked
        /// posts it as v1, and each new lookup clears it first.
        /// </summary>
        string SendTo = "";
        /// <summary>
        /// Keeps the list from the last successful lookup, of which only the first entry is
        /// displayed.
        /// </summary>
        List<UserDataType> users;

        public MoveDevice()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int d1 = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -d1, Left = d1, Right = d1 };
            lblTitle.WidthRequest = MyClass.DSW(100);

            lblMobile.FontSize = MyClass.DSFont(2.5);
            lblMobile.WidthRequest = MyClass.DSW(43);
            txtMobile.FontSize = MyClass.DSFont(2.5);
            txtMobile.WidthRequest = MyClass.DSW(55);
            buttonGetInfo.CornerRadius = MyClass.DSW(2);
            buttonGetInfo.FontSize = MyClass.DSFont(2.5);

            buttonSend.CornerRadius = MyClass.DSW(2);
            buttonSend.FontSize = MyClass.DSFont(2.5);
            buttonSend.Text = Localization.Instance["chg_dev_owner"] + Environment.NewLine + App.selected_device;
            // Starts disabled so a send can only follow a lookup that returned at least one user.
            buttonSend.IsEnabled = false;

            txtProfile0.FontSize = MyClass.DSFont(2.5);
            txtProfile1.FontSize = MyClass.DSFont(2.5);
            txtProfile1.Margin = new Thickness() { Top = -MyClass.DSH(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1) };
            txtProfile2.FontSize = MyClass.DSFont(2.5);
            txtProfile2.Margin = new Thickness() { Top = -MyClass.DSH(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1) };
            FrameProfileImage0.Margin = new Thickness() { Top = MyClass.DSH(5), Left = MyClass.DSW(33), Right = MyClass.DSW(33) };
            FrameProfileImage0.CornerRadius = MyClass.DSW(5);
            FrameProfileImage0.WidthRequest = MyClass.DSW(34);
            int d = MyClass.DSW(0.25);
            FrameProfileImage1.Margin = new Thickness() { Top = d, Bottom = d, Left = d, Right = d };
            FrameProfileImage1.CornerRadius = FrameProfileImage0.CornerRadius;
            FrameProfileImage1.WidthRequest = MyClass.DSW(33);
            ProfileImage.WidthRequest = MyClass.DSW(33);
            ProfileImage.HeightRequest = MyClass.DSW(25);
        }

        /// <summary>
        /// Shows the main panel again, hides the retry panel and clears the flag so that the
        /// OnAppearing call repeats its first-time reset.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            isfirsttime = true;
            this.OnAppearing();
        }

        /// <summary>
        /// When not logged in, the Login page is pushed modally and the method returns before
        /// base.OnAppearing runs. Otherwise the spinner and retry panel are hidden only on the
        /// first appearance.
        /// </summary>
        protected async override void OnAppearing()
        {
            if (!App.LogedIn) { await Navigation.PushModalAsync(new Login(), App.animationTF); return; }
            base.OnAppearing();
            if (!isfirsttime) { return; }
            isfirsttime = false;
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
        }

        private async void buttonAdd_Clicked(object sender, EventArgs e)
        {
            // Checks run in order: internet, non-empty text, length 10 or 11, then the "09"
            // prefix. For example "0912345678" (10 characters) passes, while "9123456789" fails
            // the prefix check.
            if (!MyClass.INTERNET()) { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }
            if (MyClass.vbLength(txtMobile.Text) == 0) { MyClass.ShowToast(Localization.Instance["input_tell"]); return; }
            if (MyClass.vbLength(txtMobile.Text) != 11 & MyClass.vbLength(txtMobile.Text) != 10) { MyClass.ShowToast(Localization.Instance["tell_11_dig"]); return; }
            if (!MyClass.vbStartsWith(txtMobile.Text, "09")) { MyClass.ShowToast(Localization.Instance["bad_tell"]); return; }

            ai1.IsVisible = true;
            part_view.IsVisible = false;
            try
            {
                // The reply is matched by prefix. "add,true" clears the box, "add,exist" and
                // "add,notfound" show alerts, and any other reply gets the generic error toast.
                var response = await MyClass.SendRequestPostAsync(new Req() { req = "adminclubdavaradd", v0 = txtMobile.Text });
                if (MyClass.vbStartsWith(response, App.ErrorOfSendRequest)) { MyClass.ShowToast(Localization.Instance["server_con_err"]); goto order; }
                if (MyClass.vbStartsWith(response, "add,true")) { txtMobile.Text = ""; MyClass.ShowToast(Localization.Instance["add_ref_ok"]); goto order; }
                if (MyClass.vbStartsWith(response, "add,exist")) { await DisplayAlert(Localization.Instance["error"], Localization.Instance["exist_ref_tel"], Localization.Instance["ok"]); goto order; }
                if (MyClass.vbStartsWith(response, "add,notfound")) { await DisplayAlert(Localization.Instance["error"], Localization.Instance["not_ext_ref_by_tel"], Localization.Instance["ok"]); goto order; }
                MyClass.ShowToast(Localization.Instance["add_ref_err"]);

            }
            catch { MyClass.ShowToast(Localization.Instance["add_ref_err"]); }

            // Every branch, including the catch, ends here to hide ai1 and show the form again.
            order:
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }

        private async void buttonGetInfo_Clicked(object sender, EventArgs e)
        {
            // Clears the shown profile and disables sending before validation, so a rejected or
            // failed lookup leaves no earlier user selected as the target.
            SendTo = "";
            txtProfile0.Text = Localization.Instance["nul_tel"];
            txtProfile1.Text = Localization.Instance["nul_nam"];
            txtProfile2.Text = Localization.Instance["nul_clb"];
            buttonSend.IsEnabled = false;
            if (!MyClass.INTERNET()) { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }
            if (MyClass.vbLength(txtMobile.Text) == 0) { MyClass.ShowToast(Localization.Instance["input_tell"]); return; }
            if (MyClass.vbLength(txtMobile.Text) != 11 & MyClass.vbLength(txtMobile.Text) != 10) { MyClass.ShowToast(Localization.Instance["tell_11_dig"]); return; }
            if (!MyClass.vbStartsWith(txtMobile.Text, "09")) { MyClass.ShowToast(Localization.Instance["bad_tell"]); return; }
            // Assigned before the request, so it can hold a number whose lookup then failed, but
            // buttonSend stays disabled in that case.
            SendTo = txtMobile.Text;

            ai1.IsVisible = true;
            part_view.IsVisible = false;
            try
            {
                var response = await MyClass.SendRequestPostAsync(new Req() { req = "getuserdata", v0 = SendTo });
                if (MyClass.vbStartsWith(response, App.ErrorOfSendRequest)) { MyClass.ShowToast(Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"]); goto order; }
                // Replies of 10 characters or fewer count as no user and skip parsing. Longer
                // replies are parsed as a JSON list of UserDataType, and a parse failure lands in
                // the catch toast.
                if (MyClass.vbLength(response) > 10)
                {
                    users = JsonSerializer.Deserialize<List<UserDataType>>(response);
                    part_view.IsVisible = true;
                    if (users.Count > 0)
                    {
                        buttonSend.IsEnabled = true;
                        txtProfile0.Text = Localization.Instance["x_mobile"] + " " + users[0].tell;
                        txtProfile1.Text = Localization.Instance["x_name"] + " " + users[0].name;
                        txtProfile2.Text = Localization.Instance["x_club"] + " " + users[0].clubname;
                        // Keeps the image name only if it contains ".jpg" in any case. An empty
                        // name or, for example, "photo.png" becomes "xprofile.png".
                        if (string.IsNullOrEmpty(users[0].imagefilename)) { users[0].imagefilename = "xprofile.png"; } else if (!users[0].imagefilename.ToLower().Contains(".jpg")) { users[0].imagefilename = "xprofile.png"; }
                        ProfileImage.Source = users[0].imagefilename;

                    }
                    else { MyClass.ShowToast(Localization.Instance["usr_tel_not_fnd"]); }
                }else { MyClass.ShowToast(Localization.Instance["usr_not_fnd"]); }


            }
            catch { MyClass.ShowToast(Localization.Instance["usr_tel_not_fnd_err"]); }
            // The server-error branch jumps here, and the success and not-found paths fall through
            // to it.
            order:

            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }

        /// <summary>
        /// Returns quietly on no internet or when the user answers no in the confirmation, which
        /// lists the device and SendTo. The spinner only appears after a yes.
        /// </summary>
        private async void buttonSend_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET()) { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }
            try {
                if (!(await DisplayAlert(Localization.Instance["move_device"], Localization.Instance["q_move_device_sur"] + Environment.NewLine + App.selected_device + Environment.NewLine + " به " + Environment.NewLine + SendTo, Localization.Instance["yes"], Localization.Instance["no"]))) return;
                ai1.IsVisible = true;
                part_view.IsVisible = false;

                // Sends the current device as v0 and the looked-up number as v1.
                var response = await MyClass.SendRequestPostAsync(new Req() { req = "senddevice", v0 = App.selected_device, v1 = SendTo });
                if (MyClass.vbStartsWith(response, App.ErrorOfSendRequest)) { MyClass.ShowToast(Localization.Instance["server_con_err"]); goto order; }
                // On "send,true" a completion alert is shown and this modal page is popped.
                // Control still reaches order afterwards, and any other reply gets the error
                // toast.
                if (MyClass.vbStartsWith(response, "send,true")) { await DisplayAlert(Localization.Instance["chg_dev_owner"], Localization.Instance["complete"], Localization.Instance["return"]); await Navigation.PopModalAsync(App.animationTF); goto order; }
                MyClass.ShowToast(Localization.Instance["move_device_err"]);

            }
            catch { MyClass.ShowToast(Localization.Instance["move_device_err"]); }
            // Restores the form after a connection error, an unknown reply, an exception or a
            // completed transfer.
            order:

            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
    }
}

/*
 * Lets a logged-in user view and edit their profile. The constructor sizes the controls through
 * MyClass.DSW and MyClass.DSFont, and OnAppearing fills the fields once from App.Mobile and
 * App.UserData. The save handler posts the name and comment to the server. On success it writes
 * both back into App.UserData and closes the modal page; on failure it restores the form and shows
 * an alert. The map tap copies the stored coordinates, phone and name into the App.ViewMap fields
 * and opens ViewMap.
 */
using MELVOTIX.Models;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProfile : ContentPage
    {
        FileResult _fileResult;

        public EditProfile()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int r = MyClass.DSW(1);
            // The negative bottom margin of r pulls whatever follows the title up by the same
            // amount as its side margins.
            lblTitle.Margin = new Thickness() { Bottom = (-r), Left = r, Right = r };
            lblTitle.WidthRequest = MyClass.DSW(100);
            slFrame.Margin = new Thickness() { Top = MyClass.DSW(1),Bottom = MyClass.DSW(1),Left = MyClass.DSW(1),Right= MyClass.DSW(1) };
            buttonSave.CornerRadius = MyClass.DSW(2);
            buttonSave.FontSize = MyClass.DSFont(2.5);
            lblMobile.FontSize = MyClass.DSFont(2.5);
            lblMobile.WidthRequest = MyClass.DSW(30);
            txtMobile.FontSize = MyClass.DSFont(2.5);
            txtMobile.WidthRequest = MyClass.DSW(70);
            lblClub.FontSize = MyClass.DSFont(2.5);
            lblClub.WidthRequest = MyClass.DSW(30);
            txtClub.FontSize = MyClass.DSFont(2.5);
            txtClub.WidthRequest = MyClass.DSW(70);
            lblName.FontSize = MyClass.DSFont(2.5);
            lblName.WidthRequest = MyClass.DSW(30);
            txtName.FontSize = MyClass.DSFont(2.5);
            txtName.WidthRequest = MyClass.DSW(70);
            lblText.FontSize = MyClass.DSFont(2.5);
            lblText.WidthRequest = MyClass.DSW(30);
            txtText.FontSize = MyClass.DSFont(2.5);
            txtText.WidthRequest = MyClass.DSW(70);
            txtText.HeightRequest = MyClass.DSW(50);
            lblGPS.FontSize = MyClass.DSFont(2.5);
            lblGPS.WidthRequest = MyClass.DSW(30);
            txtGPS.FontSize = MyClass.DSFont(2.5);
            txtGPS.WidthRequest = MyClass.DSW(70);
            lblViewMap.FontSize = MyClass.DSFont(3.13);
        }
        /// <summary>
        /// Makes OnAppearing fill the fields only once, so later appearances of the page do not
        /// overwrite unsaved edits with App.UserData values.
        /// </summary>
        bool isfirsttime = true;
        protected override async void OnAppearing()
        {
            // When the user is not logged in, Login is pushed and isfirsttime stays true, so the
            // fields are filled on a later appearance once login has completed.
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            base.OnAppearing();

            if (!isfirsttime)
                return;
            isfirsttime = false;


            txtMobile.Text = App.Mobile;
            txtClub.Text = App.UserData.clubname;
            // The coordinates are shown joined by a comma, e.g. userlat "35.7" and userlng "51.4"
            // give "35.7,51.4".
            txtGPS.Text = App.UserData.userlat + "," + App.UserData.userlng;
            txtText.Text = App.UserData.f_usercomment;
            txtName.Text = App.UserData.name;
        }
        private void btnretry_Clicked(object sender, EventArgs e)
        {
            // Resetting the flag before calling OnAppearing directly reloads every field from App
            // data, which discards anything typed since.
            isfirsttime = true;

            OnAppearing();
        }
        private async void buttonSave_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET() ) { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }
            // A name whose vbLength is under 3 is rejected before any request is made.
            if (MyClass.vbLength(txtName.Text) < 3) { MyClass.ShowToast(Localization.Instance["nam_3_err"]); return; }

            // ai1 is shown and part_view hidden while the request runs, and both branches below
            // reverse this.
            ai1.IsVisible = true;
            part_view.IsVisible = false;

            // Only the name (v0) and comment (v1) are sent; mobile, club and GPS are displayed but
            // are not part of the update.
            string res = await MyClass.SendRequestPostAsync(new Req { req = "userupdate", v0 = txtName.Text, v1 = txtText.Text });
            // Success is recognised only by a response beginning with "true,update"; any other
            // reply, including an empty one, takes the error branch.
            if (MyClass.vbStartsWith(res, "true,update"))
            {
                // Updating the cached App.UserData keeps it matching what was just saved, without
                // fetching it again.
                App.UserData.name = txtName.Text;
                App.UserData.f_usercomment = txtText.Text;
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                MyClass.ShowToast(Localization.Instance["complete"]);
                await Navigation.PopModalAsync(App.animationTF);
            }
            else
            {
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                await DisplayAlert(Localization.Instance["error"]
               , Localization.Instance["update_err"] + Environment.NewLine + Localization.Instance["try_again"]
               , Localization.Instance["ok"]);
            }
        }

        private async void ViewMapTap_Tapped(object sender, EventArgs e)
        {
            // Each coordinate string must be longer than 3 characters, so a short value such as
            // "0" shows the alert instead of the map.
            if (App.UserData.userlat.Length > 3 && App.UserData.userlng.Length > 3)
            {
                App.ViewMapLat = App.UserData.userlat;
                App.ViewMapLng = App.UserData.userlng;
                App.ViewMapTell = App.UserData.tell;
                App.ViewMapName = App.UserData.name;
                await Navigation.PushModalAsync(new ViewMap(), App.animationTF);
            }
            else
            {
                await DisplayAlert(Localization.Instance["no_gps"]
               , Localization.Instance["bad_usr_gps"]
               , Localization.Instance["ok"]);
            }
        }
    }
}

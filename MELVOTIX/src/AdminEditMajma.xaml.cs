/*
 * Lets an administrator edit the name and info text of the item held in App.selectedmajma4admin
 * and send the changes to the server. The constructor sizes every control through the MyClass
 * scaling helpers and builds the title from the item's current name. OnAppearing admits only a
 * logged-in user whose role id is "2", and fills the two fields from the selected item only on the
 * first visit. The save handler checks connectivity and input length, posts the edit, then reads
 * the reply by its prefix.
 */
using System;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminEditMajma : ContentPage
    {
        /// <summary>
        /// Stays true until the fields are first filled, so later appearances leave the user's
        /// typing in place.
        /// </summary>
        bool isfirsttime = true;
        public AdminEditMajma()
        {
            InitializeComponent();
            lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);
            btnretry.FontSize = Models.MyClass.DSFont(2.5);
            btnretry.CornerRadius = Models.MyClass.DSW(2);

            lblTitle.FontSize = Models.MyClass.DSFont(2.8);
            var vbthick = Models.MyClass.DSW(1);
            // The negative bottom margin pulls whatever follows the title up by the same amount as
            // the side margins.
            lblTitle.Margin = new Thickness(left: vbthick, right: vbthick, top: 0, bottom: -vbthick);
            lblTitle.WidthRequest = Models.MyClass.DSW(100);

            slFrame.Margin = new Thickness(left: Models.MyClass.DSW(1), right: Models.MyClass.DSW(1)
                , top: Models.MyClass.DSW(1), bottom: Models.MyClass.DSW(1));

            buttonSave.CornerRadius = Models.MyClass.DSW(2);
            buttonSave.FontSize = Models.MyClass.DSFont(2.5);
            lblName.FontSize = Models.MyClass.DSFont(2.5);
            lblName.WidthRequest = Models.MyClass.DSW(35);
            txtName.FontSize = Models.MyClass.DSFont(2.5);
            txtName.WidthRequest = Models.MyClass.DSW(65);

            lblInfo.FontSize = lblName.FontSize;
            lblInfo.WidthRequest = lblName.WidthRequest;
            txtInfo.FontSize = txtName.FontSize;
            txtInfo.WidthRequest = txtName.WidthRequest;
            // Taking the width request as the height makes the info box as tall as it is wide.
            txtInfo.HeightRequest = txtInfo.WidthRequest;

            lblTitle.Text = Localization.Instance["edit"] + " " + App.selectedmajma4admin.name;
        }

        protected async override void OnAppearing()
        {
            // A user who is not logged in gets the login page pushed on top, and this page's setup
            // is skipped.
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            else
            if (App.UserData.roleid != "2")
            {
                // Any role other than "2" closes this page, so base.OnAppearing and field loading
                // run only for that role.
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }
            base.OnAppearing();

            if (!isfirsttime)
                return;
            isfirsttime = false;

            txtName.Text = App.selectedmajma4admin.name;
            txtInfo.Text = App.selectedmajma4admin.info;
        }


        async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Resetting the flag makes the next OnAppearing reload both fields from the selected
            // item, which replaces any unsaved edits.
            isfirsttime = true;
            OnAppearing();
        }

        async void buttonSave_Clicked(object sender, EventArgs e)
        {
            if (!Models.MyClass.INTERNET())
            {
                Models.MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            // Both fields need a length of at least 3 before anything is sent.
            if (Models.MyClass.vbLength(txtName.Text) < 3)
            {
                Models.MyClass.ShowToast(Localization.Instance["majma_title_3"]);
                return;
            }

            if (Models.MyClass.vbLength(txtInfo.Text) < 3)
            {
                Models.MyClass.ShowToast(Localization.Instance["majma_info_3"]);
                return;
            }


            // Swapping in the activity indicator hides the form while the request is in flight.
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            var res = await Models.MyClass.SendRequestPostAsync(new Models.Req
            {
                req = "admineditmajma",
                v0 = App.selectedmajma4admin.id.ToString(),
                v1 = txtName.Text,
                v2 = txtInfo.Text
            });
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            // The transport error prefix is checked before the server's edit replies.
            if (Models.MyClass.vbStartsWith(res, App.ErrorOfSendRequest))
            {
                Models.MyClass.ShowToast(Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                return;
            }
            else if (Models.MyClass.vbStartsWith(res, "edit,true"))
            {
                Models.MyClass.ShowToast(Localization.Instance["edit_majma"] + Environment.NewLine + Localization.Instance["complete"]);
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }
            else if (Models.MyClass.vbStartsWith(res, "edit,false,"))
            {
                // Every "edit,false," becomes a single space, so the reply "edit,false,Bad name"
                // is shown as " Bad name".
                var errmsg = res.Replace("edit,false,", " ");
                await this.DisplayAlert(Localization.Instance["error"], errmsg, Localization.Instance["ok"]);
                return;
            }

            // This point is reached only when the reply matches none of the three prefixes.
            await this.DisplayAlert(Localization.Instance["error"], Localization.Instance["majma_edit_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
        }
    }
}

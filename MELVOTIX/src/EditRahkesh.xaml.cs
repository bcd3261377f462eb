/*
 * Edits the txtName, txtMabda and txtMaghsad values of the shared App.selectedrahkesh4online item
 * and sends them to the server. The constructor sizes the controls through DSFont and DSW.
 * OnAppearing sends a user who is not logged in to Login, and otherwise fills the entries from the
 * shared item once. Save posts an "editrahkesh" request, and only a confirming reply writes the
 * entries back into the shared item and closes the modal page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using MELVOTIX.Models;
using Plugin.SimpleAudioPlayer;
using static MELVOTIX.Models.MyClass;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditRahkesh : ContentPage
    {
        /// <summary>
        /// Makes the entries fill from the shared item only once, so later appearances don't
        /// overwrite the user's unsaved typing.
        /// </summary>
        bool isfirsttime = true;
        string SelectedDate = "";
        public EditRahkesh()
        {
            InitializeComponent();

            lblretrymsg.FontSize = DSFont(3.13);
            btnretry.FontSize = DSFont(2.5);
            btnretry.CornerRadius = DSW(2);

            lblTitle.FontSize = DSFont(2.8);
            int margin= DSW(1);
            // The negative bottom margin pulls the content below the title up by the same amount.
            lblTitle.Margin = new Thickness(margin, 0, margin, (-margin));
            lblTitle.WidthRequest = DSW(100);

            slFrame.Margin = new Thickness(DSW(1), DSW(1), DSW(1), DSW(1));

            buttonSave.CornerRadius = DSW(2);
            buttonSave.FontSize = DSFont(2.5);
            buttonSave.Margin = new Thickness(0, DSW(2), 0, DSW(1));

            lblName.FontSize = DSFont(2.5);
            lblName.WidthRequest = DSW(35);
            txtName.FontSize = DSFont(2.5);
            txtName.WidthRequest = DSW(65);

            lblMabda.FontSize = DSFont(2.5);
            lblMabda.WidthRequest = DSW(35);
            txtMabda.FontSize = DSFont(2.5);
            txtMabda.WidthRequest = DSW(65);

            lblMaghsad.FontSize = DSFont(2.5);
            lblMaghsad.WidthRequest = DSW(35);
            txtMaghsad.FontSize = DSFont(2.5);
            txtMaghsad.WidthRequest = DSW(65);

        }
        protected override async void OnAppearing()
        {
            // This check runs before isfirsttime is cleared, so the entries are still filled on
            // the first appearance after Login closes.
            if (App.LogedIn == false)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            base.OnAppearing();
            if (isfirsttime == false) return;
            isfirsttime = false;
            txtName.Text = App.selectedrahkesh4online.onvanrahkesh;
            txtMabda.Text = App.selectedrahkesh4online.mabda;
            txtMaghsad.Text = App.selectedrahkesh4online.maghsad;
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Resetting the flag and calling OnAppearing directly refills the entries from the
            // shared item and discards any edits.
            isfirsttime = true;
            OnAppearing();
        }

        private async void buttonSave_Clicked(object sender, EventArgs e)
        {

            if (INTERNET() == false)
            {
                ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            if (vbLength(txtName.Text) < 3)
            {
                ShowToast(Localization.Instance["rks_mst_3"]);
                return;
            }
            // The form stays hidden behind ai1 while the request is pending, which blocks repeated
            // taps on Save, and it comes back whatever the reply is.
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            string res = await SendRequestPostAsync(new Req
            {
                req = "editrahkesh",
                v0 = App.selectedrahkesh4online.id + "",
                v1 = txtName.Text,
                v2 = txtMabda.Text,
                v3 = txtMaghsad.Text
            });
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            // Only a reply that starts with "true,edit" counts as success; any other reply shows
            // the alert and leaves the shared item unchanged.
            if (vbStartsWith(res,"true,edit"))
            {
                ShowToast(Localization.Instance["edt_rks"] + Environment.NewLine +
                    Localization.Instance["complete"]);
                // The shared item is updated only after the server confirms, so the page that
                // opened this one sees the new values.
                App.selectedrahkesh4online.onvanrahkesh = txtName.Text;
                App.selectedrahkesh4online.mabda = txtMabda.Text;
                App.selectedrahkesh4online.maghsad = txtMaghsad.Text;
                await Navigation.PopModalAsync(App.animationTF);
            }
            else
            {
                await DisplayAlert(
                    Localization.Instance["error"],
                    Localization.Instance["rks_edt_err"] + Environment.NewLine +
                    Localization.Instance["try_again"],
                    Localization.Instance["ok"]);
            }
        }
    }
}

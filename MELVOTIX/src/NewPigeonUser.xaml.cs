using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPigeonUser : ContentPage
    {
        bool isfirsttime = true;

        public NewPigeonUser()
        {
            InitializeComponent();

            PigeonForm.SizePage(lblretrymsg, btnretry, lblTitle, slFrame, buttonSave);

            PigeonForm.Size(new Label[] { lblName, lblPelak, lblSal, lblCountry, lblRangPelak, lblRang, lblGender, lblComment },
                new Entry[] { txtName, txtPelak, txtSal, txtCountry }, new Picker[] { pikRangPelak, pikRang, pikGender }, txtComment);

            PigeonForm.FillPickers(pikRangPelak, pikRang, pikGender);
        }

        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            // The access check comes after the login check and before base.OnAppearing, and the
            // page removes itself.
            if (!App.AccessPigeon)
            {
                await DisplayAlert(Localization.Instance["limited_access"], Localization.Instance["prf_pgn_limited"], Localization.Instance["ok"]);
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }

            base.OnAppearing();

            if (!isfirsttime)
                return;
            // The fields are cleared only on the first appearance, so input typed before a modal
            // survives the return.
            isfirsttime = false;

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

            txtName.Text = string.Empty;
            txtPelak.Text = string.Empty;
            txtSal.Text = string.Empty;
            txtCountry.Text = string.Empty;
            txtComment.Text = string.Empty;
            pikRangPelak.SelectedIndex = 0;
            pikRang.SelectedIndex = 0;
            // The gender picker defaults to index 3 when the list has more than three entries,
            // otherwise to 0.
            pikGender.SelectedIndex = App.ListGenderFA.Count > 3 ? 3 : 0;
        }

        /// <summary>
        /// Only swaps visibility and sends nothing again.
        /// </summary>
        private void btnretry_Clicked(object sender, EventArgs e)
        {
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
        }

        private async void buttonSave_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET()) { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }

            // Name, ring, year and country are trimmed, while the comment is sent as typed.
            string name = (txtName.Text ?? "").Trim();
            string pelak = (txtPelak.Text ?? "").Trim();
            string sal = (txtSal.Text ?? "").Trim();
            string country = (txtCountry.Text ?? "").Trim();
            string comment = txtComment.Text ?? "";

            // When this returns false no request is sent.
            if (!PigeonForm.RingIsValid(pelak, sal)) return;

            string rangpelak = PigeonForm.SelectedFA(pikRangPelak, App.ListRangePelakFA, "");
            string rang = PigeonForm.SelectedFA(pikRang, App.ListRangFA, "");
            string jensiat = PigeonForm.SelectedFA(pikGender, App.ListGenderFA, "");

            ai1.IsVisible = true;
            part_view.IsVisible = false;

            string res = await MyClass.SendRequestPostAsync(new Req
            {
                req = "userpigeonadd",
                v0 = name,
                v1 = pelak,
                v2 = sal,
                v3 = country,
                v4 = rangpelak,
                v5 = rang,
                v6 = jensiat,
                v7 = comment,
            });

            ai1.IsVisible = false;
            part_view.IsVisible = true;

            // PigeonForm.Saved decides success from the reply; the page closes only when it
            // returns true.
            if (await PigeonForm.Saved(this, res, "add"))
            {
                MyClass.ShowToast(Localization.Instance["complete"]);
                await Navigation.PopModalAsync(App.animationTF);
            }
        }
    }
}

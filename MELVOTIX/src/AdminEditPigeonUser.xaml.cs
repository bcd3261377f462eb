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
    public partial class AdminEditPigeonUser : ContentPage
    {
        bool isfirsttime = true;

        public AdminEditPigeonUser()
        {
            InitializeComponent();

            PigeonForm.SizePage(lblretrymsg, btnretry, lblTitle, slFrame, buttonSave);
            PigeonForm.SizePicture(framePigeon, imgPigeon, buttonImages);

            PigeonForm.Size(new Label[] { lblName, lblPelak, lblSal, lblCountry, lblRangPelak, lblRang, lblGender, lblComment },
                new Entry[] { txtName, txtPelak, txtSal, txtCountry }, new Picker[] { pikRangPelak, pikRang, pikGender }, txtComment);

            PigeonForm.FillPickers(pikRangPelak, pikRang, pikGender);
        }

        /// <summary>
        /// Login is checked before role. A logged-in non-admin (roleid other than "2") has this
        /// modal popped instead of seeing the form.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            if (App.UserData.roleid != "2")
            {
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }

            base.OnAppearing();

            // Fields are filled only on the first appearance. Returning from the image page must
            // not overwrite edits the admin has already typed.
            if (!isfirsttime)
                return;
            isfirsttime = false;

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

            var p = App.pigeon_user_data;
            txtName.Text = p.namekabotar;
            txtPelak.Text = p.shomarpelak;
            txtSal.Text = p.salpelak;
            txtCountry.Text = p.keshvarpelak;
            txtComment.Text = p.f_comment;
            // IndexOf gives -1 when the stored value is not in the list, which leaves the picker
            // with no selection. The ?? "" keeps a null field from reaching IndexOf.
            pikRangPelak.SelectedIndex = App.ListRangePelakFA.IndexOf(p.rangpelak ?? "");
            pikRang.SelectedIndex = App.ListRangFA.IndexOf(p.rangkabotar ?? "");
            pikGender.SelectedIndex = App.ListGenderFA.IndexOf(p.jensiat ?? "");
            // Only paths containing ".jpg" (case-insensitive) are shown as the pigeon picture.
            // Anything else, including null, shows the bundled placeholder.
            if (MyClass.vbContain(p.ff_image?.ToLower(), ".jpg"))
                imgPigeon.Source = p.ff_image;
            else
                imgPigeon.Source = "xpigeon.png";
            lblTitle.Text = Localization.Instance["edit_pgn"] + " " + App.selecteduser4admingps.tell;
        }

        private void btnretry_Clicked(object sender, EventArgs e)
        {
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
        }

        private async void buttonSave_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET()) { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }

            string name = (txtName.Text ?? "").Trim();
            string pelak = (txtPelak.Text ?? "").Trim();
            string sal = (txtSal.Text ?? "").Trim();
            string country = (txtCountry.Text ?? "").Trim();
            // The comment is sent untrimmed, unlike the other text fields.
            string comment = txtComment.Text ?? "";

            if (!PigeonForm.RingIsValid(pelak, sal)) return;

            // The currently stored value is passed as the third argument, where the add page
            // passes "".
            string rangpelak = PigeonForm.SelectedFA(pikRangPelak, App.ListRangePelakFA, App.pigeon_user_data.rangpelak);
            string rang = PigeonForm.SelectedFA(pikRang, App.ListRangFA, App.pigeon_user_data.rangkabotar);
            string jensiat = PigeonForm.SelectedFA(pikGender, App.ListGenderFA, App.pigeon_user_data.jensiat);

            ai1.IsVisible = true;
            part_view.IsVisible = false;

            // The server reads fields by position. v0 is the pigeon id and v9 the owner's phone.
            // The add request has no id, so its fields start one slot earlier.
            string res = await MyClass.SendRequestPostAsync(new Req
            {
                req = "adminuserpigeonedit",
                v0 = App.pigeon_user_data.id.ToString(),
                v1 = name,
                v2 = pelak,
                v3 = sal,
                v4 = country,
                v5 = rangpelak,
                v6 = rang,
                v7 = jensiat,
                v8 = comment,
                v9 = App.selecteduser4admingps.tell,
            });

            ai1.IsVisible = false;
            part_view.IsVisible = true;

            // The cached record is updated only after Saved reports success. A failed save leaves
            // App.pigeon_user_data as it was before the edit.
            if (await PigeonForm.Saved(this, res, "edit"))
            {
                App.pigeon_user_data.namekabotar = name;
                App.pigeon_user_data.shomarpelak = pelak;
                App.pigeon_user_data.salpelak = sal;
                App.pigeon_user_data.keshvarpelak = country;
                App.pigeon_user_data.rangpelak = rangpelak;
                App.pigeon_user_data.rangkabotar = rang;
                App.pigeon_user_data.jensiat = jensiat;
                App.pigeon_user_data.f_comment = comment;
                MyClass.ShowToast(Localization.Instance["complete"]);
                await Navigation.PopModalAsync(App.animationTF);
            }
        }

        private async void buttonImages_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new AdminImageUserPigeon(), App.animationTF);
        }

        private async void imgPigeon_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new AdminImageUserPigeon(), App.animationTF);
        }
    }
}

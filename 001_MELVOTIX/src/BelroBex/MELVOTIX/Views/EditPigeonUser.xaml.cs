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
    public partial class EditPigeonUser : ContentPage
    {
        bool isfirsttime = true;

        public EditPigeonUser()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int r = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -r, Left = r, Right = r };
            lblTitle.WidthRequest = MyClass.DSW(100);
            slFrame.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1) };
            buttonSave.CornerRadius = MyClass.DSW(2);
            buttonSave.FontSize = MyClass.DSFont(2.5);

            framePigeon.CornerRadius = MyClass.DSW(3);
            framePigeon.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1) };
            imgPigeon.WidthRequest = MyClass.DSW(40);
            imgPigeon.HeightRequest = MyClass.DSW(30);
            buttonImages.FontSize = MyClass.DSFont(2.5);
            buttonImages.CornerRadius = MyClass.DSW(2);
            buttonImages.Margin = new Thickness() { Left = MyClass.DSW(2), Right = MyClass.DSW(2) };

            foreach (var l in new Label[] { lblName, lblPelak, lblSal, lblCountry, lblRangPelak, lblRang, lblGender, lblComment })
            {
                l.FontSize = MyClass.DSFont(2.5);
                l.WidthRequest = MyClass.DSW(30);
            }
            foreach (var t in new Entry[] { txtName, txtPelak, txtSal, txtCountry })
            {
                t.FontSize = MyClass.DSFont(2.5);
                t.WidthRequest = MyClass.DSW(68);
            }
            foreach (var k in new Picker[] { pikRangPelak, pikRang, pikGender })
            {
                k.FontSize = MyClass.DSFont(2.5);
                k.WidthRequest = MyClass.DSW(68);
            }
            txtComment.FontSize = MyClass.DSFont(2.5);
            txtComment.WidthRequest = MyClass.DSW(68);
            txtComment.HeightRequest = MyClass.DSW(30);

            string lang = Preferences.Get("language", "fa");
            List<string> rangpelak = App.ListRangePelakFA, rang = App.ListRangFA, gender = App.ListGenderFA;
            if (lang == "ar")
            {
                rangpelak = App.ListRangePelakAR;
                rang = App.ListRangAR;
                gender = App.ListGenderAR;
            }
            else if (lang == "en")
            {
                rangpelak = App.ListRangePelakEN;
                rang = App.ListRangEN;
                gender = App.ListGenderEN;
            }
            foreach (var s in rangpelak) pikRangPelak.Items.Add(s);
            foreach (var s in rang) pikRang.Items.Add(s);
            foreach (var s in gender) pikGender.Items.Add(s);
        }

        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            if (!App.AccessPigeon)
            {
                await DisplayAlert(Localization.Instance["limited_access"], Localization.Instance["prf_pgn_limited"], Localization.Instance["ok"]);
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }

            base.OnAppearing();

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
            pikRangPelak.SelectedIndex = App.ListRangePelakFA.IndexOf(p.rangpelak ?? "");
            pikRang.SelectedIndex = App.ListRangFA.IndexOf(p.rangkabotar ?? "");
            pikGender.SelectedIndex = App.ListGenderFA.IndexOf(p.jensiat ?? "");
            if (MyClass.vbContain(p.ff_image?.ToLower(), ".jpg"))
                imgPigeon.Source = p.ff_image;
            else
                imgPigeon.Source = "xpigeon.png";
        }

        private void btnretry_Clicked(object sender, EventArgs e)
        {
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
        }

        private static string SelectedFA(Picker picker, List<string> listFA, string old)
        {
            int i = picker.SelectedIndex;
            if (i >= 0 && i < listFA.Count)
                return listFA[i];
            return old ?? "";
        }

        private async void buttonSave_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET()) { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }

            string name = (txtName.Text ?? "").Trim();
            string pelak = (txtPelak.Text ?? "").Trim();
            string sal = (txtSal.Text ?? "").Trim();
            string country = (txtCountry.Text ?? "").Trim();
            string comment = txtComment.Text ?? "";

            if (MyClass.vbLength(pelak) < 3 || !pelak.All(char.IsDigit)) { MyClass.ShowToast(Localization.Instance["inp_plk_err"]); return; }
            if ((sal.Length != 2 && sal.Length != 4) || !sal.All(char.IsDigit)) { MyClass.ShowToast(Localization.Instance["plk_sal_err"]); return; }

            string rangpelak = SelectedFA(pikRangPelak, App.ListRangePelakFA, App.pigeon_user_data.rangpelak);
            string rang = SelectedFA(pikRang, App.ListRangFA, App.pigeon_user_data.rangkabotar);
            string jensiat = SelectedFA(pikGender, App.ListGenderFA, App.pigeon_user_data.jensiat);

            ai1.IsVisible = true;
            part_view.IsVisible = false;

            string res = await MyClass.SendRequestPostAsync(new Req
            {
                req = "userpigeonedit",
                v0 = App.pigeon_user_data.id.ToString(),
                v1 = name,
                v2 = pelak,
                v3 = sal,
                v4 = country,
                v5 = rangpelak,
                v6 = rang,
                v7 = jensiat,
                v8 = comment,
            });

            ai1.IsVisible = false;
            part_view.IsVisible = true;

            if (MyClass.vbStartsWith(res, "edit,true"))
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
            else if (MyClass.vbStartsWith(res, "edit,exist"))
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["pgn_plk_exist"], Localization.Instance["ok"]);
            }
            else if (MyClass.vbStartsWith(res, "edit,false,"))
            {
                await DisplayAlert(Localization.Instance["error"], res.Substring("edit,false,".Length), Localization.Instance["ok"]);
            }
            else if (MyClass.vbStartsWith(res, App.ErrorOfSendRequest))
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
            else
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["sav_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
        }

        private async void buttonImages_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ImageUserPigeon(), App.animationTF);
        }

        private async void imgPigeon_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ImageUserPigeon(), App.animationTF);
        }
    }
}

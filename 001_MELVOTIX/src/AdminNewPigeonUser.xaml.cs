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
    public partial class AdminNewPigeonUser : ContentPage
    {
        bool isfirsttime = true;

        public AdminNewPigeonUser()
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
            if (App.UserData.roleid != "2")
            {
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

            txtName.Text = string.Empty;
            txtPelak.Text = string.Empty;
            txtSal.Text = string.Empty;
            txtCountry.Text = string.Empty;
            txtComment.Text = string.Empty;
            pikRangPelak.SelectedIndex = 0;
            pikRang.SelectedIndex = 0;
            pikGender.SelectedIndex = App.ListGenderFA.Count > 3 ? 3 : 0;
            lblTitle.Text = Localization.Instance["new_pgn"] + " " + App.selecteduser4admingps.tell;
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

            string rangpelak = SelectedFA(pikRangPelak, App.ListRangePelakFA, "");
            string rang = SelectedFA(pikRang, App.ListRangFA, "");
            string jensiat = SelectedFA(pikGender, App.ListGenderFA, "");

            ai1.IsVisible = true;
            part_view.IsVisible = false;

            string res = await MyClass.SendRequestPostAsync(new Req
            {
                req = "adminuserpigeonadd",
                v0 = name,
                v1 = pelak,
                v2 = sal,
                v3 = country,
                v4 = rangpelak,
                v5 = rang,
                v6 = jensiat,
                v7 = comment,
                v8 = App.selecteduser4admingps.tell,
            });

            ai1.IsVisible = false;
            part_view.IsVisible = true;

            if (MyClass.vbStartsWith(res, "add,true"))
            {
                MyClass.ShowToast(Localization.Instance["complete"]);
                await Navigation.PopModalAsync(App.animationTF);
            }
            else if (MyClass.vbStartsWith(res, "add,exist"))
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["pgn_plk_exist"], Localization.Instance["ok"]);
            }
            else if (MyClass.vbStartsWith(res, "add,false,"))
            {
                await DisplayAlert(Localization.Instance["error"], res.Substring("add,false,".Length), Localization.Instance["ok"]);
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
    }
}

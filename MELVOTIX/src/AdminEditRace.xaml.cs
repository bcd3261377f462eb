/*
 * Edits the race held in App.selectedrace4admin from a modal page. The constructor sizes the
 * controls and sets the title. Each time the page appears, OnAppearing checks login and role,
 * shows the shared picker date, and fills the fields from the race only on the first appearance.
 * Tapping the date field seeds App.ShamsiDate and App.MiladiDate from SelectedDate and pushes a
 * date picker; when the page appears again, OnAppearing copies App.ShamsiDate back into
 * SelectedDate. Save validates the fields, posts an "admineditrace" request and acts on the
 * reply's prefix.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;
using Xamarin.Essentials;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminEditRace : ContentPage
    {
        /// <summary>
        /// Stops repeated taps from pushing more than one picker; it is cleared once the picker's
        /// push has finished.
        /// </summary>
        bool DatePicking = false;
        /// <summary>
        /// When true, the next OnAppearing reloads every field from the selected race and
        /// overwrites any edits; btnretry sets it back to true.
        /// </summary>
        bool isfirsttime = true;
        /// <summary>
        /// Holds the date in the form that is passed to ConvertToGregorianDate, which is also the
        /// form sent to the server; the text shown in txtTarikh may be the converted form instead.
        /// </summary>
        string SelectedDate = "";

        public AdminEditRace()
        {
            InitializeComponent();
            this.lblretrymsg.FontSize = MyClass.DSFont(3.13);
            this.btnretry.FontSize = MyClass.DSFont(2.5);
            this.btnretry.CornerRadius = MyClass.DSW(2);
            this.lblTitle.FontSize = MyClass.DSFont(2.8);
            int m = MyClass.DSW(1);
            this.lblTitle.Margin = new Thickness() { Left= m,Right=m,Bottom=-m };
            this.lblTitle.WidthRequest = MyClass.DSW(100);

            this.slFrame.Margin = new Thickness()
            {
                Left = MyClass.DSW(1),
                Right = MyClass.DSW(1),
                Top = MyClass.DSW(1),
                Bottom = MyClass.DSW(1)
            };
            this.buttonSave.CornerRadius = MyClass.DSW(2);
            this.buttonSave.FontSize = MyClass.DSFont(2.5);

            this.lblName.FontSize = MyClass.DSFont(2.5);
            this.lblName.WidthRequest = MyClass.DSW(35);
            this.txtName.FontSize = MyClass.DSFont(2.5);
            this.txtName.WidthRequest = MyClass.DSW(65);

            // Every later label and entry copies its size from lblName and txtName, so all rows
            // line up and a change to that pair resizes them all.
            this.lblMabda.FontSize = this.lblName.FontSize;
            this.lblMabda.WidthRequest = this.lblName.WidthRequest;
            this.txtMabda.FontSize = this.txtName.FontSize;
            this.txtMabda.WidthRequest = this.txtName.WidthRequest;

            this.lblMaghsad.FontSize = this.lblName.FontSize;
            this.lblMaghsad.WidthRequest = this.lblName.WidthRequest;
            this.txtMaghsad.FontSize = this.txtName.FontSize;
            this.txtMaghsad.WidthRequest = this.txtName.WidthRequest;

            this.lblTarikh.FontSize = this.lblName.FontSize;
            this.lblTarikh.WidthRequest = this.lblName.WidthRequest;
            this.txtTarikh.FontSize = this.txtName.FontSize;
            this.txtTarikh.WidthRequest = this.txtName.WidthRequest;

            this.lblMasafat.FontSize = this.lblName.FontSize;
            this.lblMasafat.WidthRequest = this.lblName.WidthRequest;
            this.txtMasafat.FontSize = this.txtName.FontSize;
            this.txtMasafat.WidthRequest = this.txtName.WidthRequest;

            this.lblDoor.FontSize = this.lblName.FontSize;
            this.lblDoor.WidthRequest = this.lblName.WidthRequest;
            this.txtDoor.FontSize = this.txtName.FontSize;
            this.txtDoor.WidthRequest = this.txtName.WidthRequest;

            this.lblNou.FontSize = this.lblName.FontSize;
            this.lblNou.WidthRequest = this.lblName.WidthRequest;
            this.txtNou.FontSize = this.txtName.FontSize;
            this.txtNou.WidthRequest = this.txtName.WidthRequest;



            this.lblTitle.Text = Localization.Instance["edit"] + " " + App.selectedrace4admin.onvanmosabeghe;
        }

        protected override async void OnAppearing()
        {
            // Both checks return before base.OnAppearing, so nothing below them runs for a user
            // who is not logged in or whose roleid is not "2".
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
           
            // A date longer than 7 characters in App.ShamsiDate is taken as picked and becomes
            // SelectedDate; shorter values, such as the empty string set when no date was seeded,
            // keep the current one.
            if (MyClass.vbLength(App.ShamsiDate) > 7)
            {
                SelectedDate = App.ShamsiDate;
            }

            string lang = Preferences.Get("language", "fa");
            // The Gregorian form is shown when the language is not "fa" or the mobile number
            // starts with "07"; the same test picks the picker in TapDatePicker_Tapped.
            if (lang != "fa" || MyClass.vbStartsWith(App.Mobile, "07"))
            {
                txtTarikh.Text = App.MiladiDate;
            }
            else
            {
                txtTarikh.Text = App.ShamsiDate;
            }

            if (!isfirsttime) return;

            isfirsttime = false;

            // On the first appearance this block overwrites the date set just above with the
            // race's own startdate.
            txtName.Text = App.selectedrace4admin.onvanmosabeghe;
            txtMabda.Text = App.selectedrace4admin.mabda;
            txtMaghsad.Text = App.selectedrace4admin.maghsad;
            SelectedDate = App.selectedrace4admin.startdate;
            if (lang != "fa" || MyClass.vbStartsWith(App.Mobile, "07"))
            {
                txtTarikh.Text = MyClass.ConvertToGregorianDate(App.selectedrace4admin.startdate);
            }
            else
            {
                txtTarikh.Text = App.selectedrace4admin.startdate;
            }
            txtMasafat.Text = App.selectedrace4admin.kilometr;
            txtDoor.Text = App.selectedrace4admin.doresalane;
            txtNou.Text = App.selectedrace4admin.noemosabeghe;
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            // OnAppearing runs again from the top, login and role checks included.
            OnAppearing();
        }

        private async void buttonSave_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            if (MyClass.vbLength(txtName.Text) < 3)
            {
                MyClass.ShowToast(Localization.Instance["title_3_err"]);
                return;
            }
            if (MyClass.vbLength(txtMabda.Text) < 3)
            {
                MyClass.ShowToast(Localization.Instance["mabda_3_err"]);
                return;
            }
            if (MyClass.vbLength(txtMaghsad.Text) < 3)
            {
                MyClass.ShowToast(Localization.Instance["maghsad_3_err"]);
                return;
            }
            // SelectedDate must be 8 to 10 characters long; a length of 7 or 11 is rejected.
            if (MyClass.vbLength(SelectedDate) < 8 || MyClass.vbLength(SelectedDate) > 10)
            {
                MyClass.ShowToast(Localization.Instance["sel_date_err"]);
                return;
            }
            if (MyClass.vbLength(txtMasafat.Text) == 0)
            {
                MyClass.ShowToast(Localization.Instance["in_masafat_err"]);
                return;
            }
            try
            {
                // Input that is not a whole number, such as "12.5", or that is too large for an
                // int, such as "99999999999", throws and falls to the catch; parsed values must be
                // from 1 to 5000.
                int s = int.Parse(txtMasafat.Text);
                if (s < 1)
                {
                    MyClass.ShowToast(Localization.Instance["min_mas_1_km_err"]);
                    return;
                }
                if (s > 5000)
                {
                    MyClass.ShowToast(Localization.Instance["max_mas_5000_km_err"]);
                    return;
                }
            }
            catch 
            {
                MyClass.ShowToast(Localization.Instance["in_masafat_err"]);
                return;
            }

            if (MyClass.vbLength(txtDoor.Text) < 3)
            {
                MyClass.ShowToast(Localization.Instance["dor_sal_3_err"]);
                return;
            }
            if (MyClass.vbLength(txtNou.Text) < 3)
            {
                MyClass.ShowToast(Localization.Instance["rac_typ_3_err"]);
                return;
            }


            // ai1 is shown and part_view hidden while the request runs, and both are switched back
            // before the reply is checked.
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            // The server reads fields by position: v0 is the race id, v4 the date in
            // SelectedDate's form, and v5 the distance text as typed rather than the parsed
            // number.
            string rs = await MyClass.SendRequestPostAsync(new Req()
            {
                req = "admineditrace",
                v0 = App.selectedrace4admin.id.ToString(),
                v1 = txtName.Text,
                v2 = txtMabda.Text,
                v3 = txtMaghsad.Text,
                v4 = SelectedDate,
                v5 = txtMasafat.Text,
                v6 = txtDoor.Text,
                v7 = txtNou.Text,
            });
            ai1.IsVisible = false;
            part_view.IsVisible = true;

            // Prefixes are tested in order: transport error, then success, then a server-side
            // refusal; any other reply gets the generic edit error.
            if (MyClass.vbStartsWith(rs, App.ErrorOfSendRequest))
            {
                MyClass.ShowToast(Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                return;
            }

            if (MyClass.vbStartsWith(rs, "edit,true"))
            {
                MyClass.ShowToast(Localization.Instance["edit_majma"] + Environment.NewLine + Localization.Instance["complete"]);
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }
            if (MyClass.vbStartsWith(rs, "edit,false,"))
            {
                // Replace swaps every occurrence of the prefix for a space, so "edit,false,name
                // taken" is shown as " name taken".
                string n = rs.Replace("edit,false,", " ");
                await DisplayAlert(Localization.Instance["error"], n, Localization.Instance["ok"]);
                return;
            }

            await DisplayAlert(Localization.Instance["error"], Localization.Instance["edt_rac_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);


        }

        private async void TapDatePicker_Tapped(object sender, EventArgs e)
        {
            if (DatePicking) return;

            DatePicking = true;

            // The picker reads its starting value from App.ShamsiDate and App.MiladiDate, so both
            // are seeded from SelectedDate, or cleared when no date of at least 8 characters is
            // held.
            if (MyClass.vbLength(SelectedDate) > 7)
            {
                App.ShamsiDate = SelectedDate;
                App.MiladiDate = MyClass.ConvertToGregorianDate(SelectedDate);
            }
            else
            {
                App.ShamsiDate = "";
                App.MiladiDate = "";
            }

            string lang = Preferences.Get("language", "fa");
            if (lang != "fa" || MyClass.vbStartsWith(App.Mobile, "07"))
            {
                await Navigation.PushModalAsync(new MiladiDatePicker(), App.animationTF);
            }
            else
            {
                await Navigation.PushModalAsync(new ShamsiDatePicker2(), App.animationTF);
            }

            // PushModalAsync completes once the picker is shown, not when it closes, so the guard
            // only covers taps made while the push is in progress.
            DatePicking = false;
        }


    }
}

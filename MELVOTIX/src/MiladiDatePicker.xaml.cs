/*
 * Lets the user pick a Gregorian date and stores it in App.MiladiDate and App.ShamsiDate as text
 * in both Gregorian and Persian calendar form. The constructor clears both values and sizes the
 * controls. The first OnAppearing shows the picker and focuses it. Picking a date fills both
 * values. The select button closes the modal page only once App.ShamsiDate is set.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;
using System;
using Xamarin.Essentials;
using System.Text.Json;
using System.Net.Http;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MiladiDatePicker : ContentPage
    {
        /// <summary>
        /// Makes OnAppearing do its setup once; it is set back to true only by the retry button.
        /// </summary>
        bool isfirsttime = true;

        public MiladiDatePicker()
        {
            InitializeComponent();

            App.MiladiDate = "";
            App.ShamsiDate = "";

            lblretrymsg.FontSize = MyClass.DSFont(3.13);

            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int margin = MyClass.DSW(1);
            lblTitle.Margin = new Thickness(left: margin, top: 0, right: margin, bottom: -margin);
            lblTitle.WidthRequest = MyClass.DSW(100);

            buttonSelect.CornerRadius = MyClass.DSW(2);
            buttonSelect.FontSize = MyClass.DSFont(2.5);
            buttonSelect.Margin = new Thickness(left: 0, top: MyClass.DSW(2), right: 0, bottom: MyClass.DSW(1));

            buttonSelect.IsEnabled = true;

            lblSelectedDate.FontSize = MyClass.DSFont(3.75);

            // آیا قبلا تاریخی انتخاب کرده
            if (!string.IsNullOrEmpty(App.MiladiDate) && !string.IsNullOrEmpty(App.ShamsiDate))
            {
                lblSelectedDate.Text = App.MiladiDate;
            }
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Without resetting the flag, the OnAppearing call below would return at once.
            isfirsttime = true;
            OnAppearing();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (!isfirsttime) return;

            isfirsttime = false;

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

            // Focusing raises the Focused handler, which fills both date values even if the user
            // never changes the date.
            MiladiDatePickerControl.Focus();
        }

        private async void buttonSelect_Clicked(object sender, EventArgs e)
        {
            // If no date has been selected yet, this shows a toast instead of closing the page.
            if (string.IsNullOrEmpty(App.ShamsiDate))
                MyClass.ShowToast(Localization.Instance["do_sel_dat"]);
            else
            {
                await Navigation.PopModalAsync(App.animationTF);
            }
        }

        private void MiladiDatePickerControl_DateSelected(object sender, DateChangedEventArgs e)
        {
            System.Globalization.PersianCalendar pc = new System.Globalization.PersianCalendar();

            // The parts are not zero-padded, so 20 March 2024 becomes "2024/3/20", and its Persian
            // form below becomes "1403/1/1".
            App.MiladiDate = e.NewDate.Year.ToString() + "/" + e.NewDate.Month.ToString() + "/" + e.NewDate.Day.ToString();
            App.ShamsiDate = pc.GetYear(e.NewDate).ToString() + "/" + pc.GetMonth(e.NewDate).ToString() + "/" + pc.GetDayOfMonth(e.NewDate).ToString();

            lblSelectedDate.Text = App.MiladiDate;

            buttonSelect.IsEnabled = true;
        }

        private void MiladiDatePickerControl_Focused(object sender, FocusEventArgs e)
        {
            // Changing Date and then changing it back leaves the date where it was. Each change
            // raises DateSelected, so the current date gets stored.
            MiladiDatePickerControl.Date = MiladiDatePickerControl.Date.AddDays(1);
            MiladiDatePickerControl.Date = MiladiDatePickerControl.Date.AddDays(-1);
        }
    }
}

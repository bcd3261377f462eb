/*
 * Refreshes the online race page from shared page state: it toggles a status label's colour,
 * writes the time elapsed since the selected race started into a localized label, and rebinds the
 * result list with its pigeon counter. RefreshResultList reads pigeonCounter, raceonline and
 * LocalTab to decide what text to show and whether the run tab and up/down control are visible.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SimpleAudioPlayer;
using System.Threading.Tasks;
using Xamarin.Essentials;
using MELVOTIX.Models;
using FFImageLoading.Forms;


namespace MELVOTIX
{
    public partial class ViewOnlineRace3 : ContentPage
    {
        #region "EXTRA"
        /// <summary>
        /// Any colour other than green becomes green, so repeated calls alternate green and dark
        /// blue.
        /// </summary>
        void ToggleStateColor()
        {
            if (lblVaziatR.TextColor == Xamarin.Forms.Color.Green)
            {
                lblVaziatR.TextColor = Xamarin.Forms.Color.DarkBlue;
            }
            else
            {
                lblVaziatR.TextColor = Xamarin.Forms.Color.Green;
            }
        }
        #endregion

        async void ShowElapsedTime()
        {
            String s;
            DateTime startdate;
            TimeSpan stspan;
            s = Localization.Instance["usd_time"] + " ";
            try
            {
                // Date and time strings are joined and parsed with the current culture; if parsing
                // fails, the start becomes now and the elapsed time is about zero.
                startdate = DateTime.Parse(App.selectedrace4online.startdate + " " + App.selectedrace4online.starttime);
            }
            catch
            {
                startdate = DateTime.Now;
            }
            stspan = DateTime.Now.Subtract(startdate);
            // For a mobile number starting with "07", App.defiqtime minutes are added to the
            // current time before subtracting.
            if (MyClass.vbStartsWith(App.Mobile, "07")) stspan = DateTime.Now.AddMinutes(App.defiqtime).Subtract(startdate);
            // Only units from the largest nonzero one down are shown, each padded to two digits;
            // for example 1h 5m 3s gives hours "01", minutes "05" and seconds "03", while 7s gives
            // only "07".
            if (stspan.Days > 0)
            {
                s += stspan.Days.ToString() + Localization.Instance["day"] + " " + stspan.Hours.ToString("D2") + Localization.Instance["hour"] + " " + stspan.Minutes.ToString("D2") + Localization.Instance["min"] + " " + stspan.Seconds.ToString("D2") + Localization.Instance["sec"];
            }
            else if (stspan.Days < 1 && stspan.Hours > 0)
            {
                s += stspan.Hours.ToString("D2") + Localization.Instance["hour"] + " " + stspan.Minutes.ToString("D2") + Localization.Instance["min"] + " " + stspan.Seconds.ToString("D2") + Localization.Instance["sec"];
            }
            else if (stspan.Days < 1 && stspan.Hours < 1 && stspan.Minutes > 0)
            {
                s += stspan.Minutes.ToString("D2") + Localization.Instance["min"] + " " + stspan.Seconds.ToString("D2") + Localization.Instance["sec"];
            }
            else
            {
                s += stspan.Seconds.ToString("D2") + Localization.Instance["sec"];
            }
            if (MyClass.vbLength(s) > 0 && s != Localization.Instance["usd_time"] + " ") this.lblZaman.Text = s;
        }

        async Task RefreshResultList()
        {
            int ssLocalTab = LocalTab;
            if (pigeonCounter == 0) sttab1.IsVisible = true;
            lblPBack.Text = Localization.Instance["count"] + " " + pigeonCounter + " " + Localization.Instance["pigeon_of"] + " " + App.selectedrace4online.pigeoncount + " " + Localization.Instance["n_of_png"];

            if (ssLocalTab == LocalTab)
            {
                // ToList hands the view a new list built from raceonline's current items.
                clv1.ItemsSource = raceonline.ToList();
            }
            try
            {
                // Scrolls back to the top without animation, and any exception thrown here is
                // ignored.
                xpart_view.ScrollToAsync(0, 0, false);
            }
            catch { }

            if (pigeonCounter == 0) lblPBack.Text = Localization.Instance["pig_rec_0"];

            // The up/down control appears only on tab 0, for a race whose vaziat is above zero,
            // with more than 100 pigeons counted.
            if (LocalTab == 0 && App.selectedrace4online.vaziat > 0)
            {
                if (pigeonCounter > 100) slUpDown.IsVisible = true;
                else slUpDown.IsVisible = false;
            }
            else
            {
                slUpDown.IsVisible = false;
            }
        }

        void HideUpDown()
        {
            slUpDown.IsVisible = false;
        }

        void HideRunTab()
        {
            sttab1.IsVisible = false;
        }
    }
}

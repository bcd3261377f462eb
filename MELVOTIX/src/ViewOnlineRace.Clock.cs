/*
 * Shows how long the selected online race has been running and flips a status label's color. Zaman
 * builds the elapsed-time text off the UI thread, then writes it to lblZaman on the main thread.
 * ToggleStateColor flips lblVaziatR between green and dark blue.
 */
using MELVOTIX.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MELVOTIX
{
    public partial class ViewOnlineRace : ContentPage
    {
        private async void Zaman()
        {
            if (App.selectedrace4online != null)
            {
                var s = "";
                await Task.Run(() =>
                {
                    s = Localization.Instance["usd_time"] + " ";
                    var time = new DateTime();
                    // If the start date and time cannot be parsed, the start counts as now, so the
                    // elapsed time is close to zero.
                    try { time = DateTime.Parse(App.selectedrace4online.startdate + " " + App.selectedrace4online.starttime); }
                    catch { time = DateTime.Now; }
                    TimeSpan x = DateTime.Now - time;
                    // When App.Mobile starts with "07", the current time is moved forward by
                    // App.defiqtime minutes before subtracting.
                    if (MyClass.vbStartsWith(App.Mobile, "07")) { x = DateTime.Now.AddMinutes(App.defiqtime) - time; }
                    // The largest nonzero unit picks the format, e.g. 1 day 2h 3m 4s gives "1day
                    // 02hour 03min 04sec" with localized unit text.
                    if (x.Days > 0) s += string.Format("{0}{1} {2:D2}{3} {4:D2}{5} {6:D2}{7}", x.Days, Localization.Instance["day"], x.Hours, Localization.Instance["hour"], x.Minutes, Localization.Instance["min"], x.Seconds, Localization.Instance["sec"]);
                    else if (x.Days < 1 && x.Hours > 0) s += string.Format("{0:D2}{1} {2:D2}{3} {4:D2}{5}", x.Hours, Localization.Instance["hour"], x.Minutes, Localization.Instance["min"], x.Seconds, Localization.Instance["sec"]);
                    else if (x.Days < 1 && x.Hours < 1 && x.Minutes > 0) s += string.Format("{0:D2}{1} {2:D2}{3}", x.Minutes, Localization.Instance["min"], x.Seconds, Localization.Instance["sec"]);
                    else s += string.Format("{0:D2}{1}", x.Seconds, Localization.Instance["sec"]);
                });
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The label only changes when s holds more than the prefix.
                    if (MyClass.vbLength(s) > 0 && s != Localization.Instance["usd_time"] + " ") { lblZaman.Text = s; }
                });
            }        
        }
        /// <summary>
        /// Any color other than green becomes green.
        /// </summary>
        private void ToggleStateColor()
        {
            if (lblVaziatR.TextColor == Color.Green)
            {
                lblVaziatR.TextColor = Color.DarkBlue;
            }
            else
            {
                lblVaziatR.TextColor = Color.Green;
            }
        }
    }
}

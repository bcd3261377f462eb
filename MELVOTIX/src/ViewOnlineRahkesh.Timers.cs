/*
 * Sizes this page's controls through MyClass.DSW and MyClass.DSFont, fills the race details from
 * App.selectedrahkesh4online each time the page appears, and drives two System.Timers timers.
 * TimeTimer ticks every second to rewrite the elapsed-time label, and RefreshTimer ticks every two
 * seconds to reload results while cbxRefresh is checked. The first appearance, or one after the
 * retry button, checks the connection, creates the timers through StartTimers and awaits
 * LoadResult. OnDisappearing and OnBackButtonPressed switch the timers off, and the shared
 * disappeared flag stops refresh ticks that arrive after the page has left. Both timer handlers
 * marshal their work onto the main thread, because their Elapsed events fire off the UI thread.
 */
#pragma warning disable
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using MELVOTIX.Models;
using System.Timers;
using System.Runtime.InteropServices.ComTypes;
using Xamarin.Forms.Shapes;
using FFImageLoading;
using Environment = System.Environment;

namespace MELVOTIX
{
    public partial class ViewOnlineRahkesh : ContentPage
    {
        private void UpdateScreen()
        {

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            var padding = MyClass.DSW(1);
            // The negative bottom margin pulls whatever follows the title up by the same DSW(1)
            // used on the sides.
            lblTitle.Margin = new Thickness(padding, 0, padding, -padding);
            // Subtracting both side margins keeps the label plus its margins at DSW(100) in total.
            lblTitle.WidthRequest = MyClass.DSW(100) - padding * 2;

            // The three tab widths add up to 33.33 + 33.34 + 33.33 = 100. The middle tab takes the
            // extra 0.01 so the total matches DSW(100).
            tabtitlerun.WidthRequest = MyClass.DSW(33.33);
            tabtitlenext.WidthRequest = MyClass.DSW(33.34);
            tabtitleend.WidthRequest = MyClass.DSW(33.33);

            btnResult.FontSize = MyClass.DSFont(2.19);
            btnInfo.FontSize = MyClass.DSFont(2.19);
            btnSamane.FontSize = MyClass.DSFont(2.19);

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = MyClass.DSW(100);

            btnretry.FontSize = MyClass.DSFont(2.5);

            // These lines read the tab widths set above, so they must run after them. The heights
            // copy whatever HeightRequest the tabs already carry, since this method never sets it.
            btnResult.WidthRequest = tabtitlerun.WidthRequest;
            btnResult.HeightRequest = tabtitlerun.HeightRequest;

            btnInfo.WidthRequest = tabtitlenext.WidthRequest;
            btnInfo.HeightRequest = tabtitlenext.HeightRequest;

            btnSamane.WidthRequest = tabtitleend.WidthRequest;
            btnSamane.HeightRequest = tabtitleend.HeightRequest;

            lblPBack.FontSize = MyClass.DSFont(2.5);
            lblPBack.Margin = new Thickness(0, MyClass.DSW(1), 0, 0);

            lblZaman.FontSize = MyClass.DSFont(2.5);
            lblZaman.Margin = new Thickness(0, -MyClass.DSW(2.5), 0, 0);

            lblRefresh.FontSize = MyClass.DSFont(2.5);
            slRefresh.Margin = new Thickness(0, -MyClass.DSW(2.5), 0, -MyClass.DSW(1));

            // Each popup frame is 30 by 22.5, a 4:3 box, and its image gets the same size so it
            // fills the frame.
            frmPigeonPop.CornerRadius = MyClass.DSW(3);
            frmPigeonPop.WidthRequest = MyClass.DSW(30);
            frmPigeonPop.HeightRequest = MyClass.DSW(22.5);
            imgPigeonPop.HeightRequest = frmPigeonPop.HeightRequest;
            imgPigeonPop.WidthRequest = frmPigeonPop.WidthRequest;

            frmUserPop.CornerRadius = MyClass.DSW(3);
            frmUserPop.WidthRequest = MyClass.DSW(30);
            frmUserPop.HeightRequest = MyClass.DSW(22.5);
            imgUserPop.HeightRequest = frmUserPop.HeightRequest;
            imgUserPop.WidthRequest = frmUserPop.WidthRequest;

            axFrame.Margin = new Thickness(0, -MyClass.DSW(7), 0, 0);
            popFrame.Margin = new Thickness(0, 0, 0, -MyClass.DSW(4));
            popFrame.Padding = new Thickness(MyClass.DSW(1), 0, MyClass.DSW(1), 0);
            popFrame.CornerRadius = MyClass.DSW(5);
            btnPopClose.Margin = new Thickness(0, MyClass.DSW(1), MyClass.DSW(1), 0);

            // lblPopPigeonName acts as the template for the popup rows. Most labels below copy its
            // FontSize and Margin, so it must be set first, and changing it restyles all of them.
            lblPopPigeonName.FontSize = MyClass.DSFont(2.19);
            lblPopPigeonName.Margin = new Thickness(0, -MyClass.DSW(1.5), 0, 0);
            lblPopPigeonName2.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonName2.Margin = lblPopPigeonName.Margin;
            // DSW(25) becomes the value-column width that every later popup value label copies
            // from lblPopPigeonName2.
            lblPopPigeonName2.WidthRequest = MyClass.DSW(25);

            lblPopRotbe.FontSize = lblPopPigeonName.FontSize;
            // The rank row gets its own positive top margin, unlike the shared negative margin of
            // the other rows, and lblPopRotbe2 copies it.
            lblPopRotbe.Margin = new Thickness(0, MyClass.DSW(2), 0, 0);
            lblPopRotbe2.Margin = lblPopRotbe.Margin;
            lblPopRotbe2.FontSize = lblPopPigeonName.FontSize;
            lblPopRotbe2.WidthRequest = lblPopPigeonName2.WidthRequest;

            lblPopMorabi.FontSize = lblPopPigeonName.FontSize;
            lblPopMorabi.Margin = lblPopPigeonName.Margin;
            lblPopMorabi2.FontSize = lblPopPigeonName.FontSize;
            lblPopMorabi2.Margin = lblPopPigeonName.Margin;
            lblPopMorabi2.WidthRequest = lblPopPigeonName2.WidthRequest;

            lblPopPigeonColor.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonColor.Margin = lblPopPigeonName.Margin;
            lblPopPigeonColor2.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonColor2.Margin = lblPopPigeonName.Margin;
            lblPopPigeonColor2.WidthRequest = lblPopPigeonName2.WidthRequest;

            lblPopPigeonGender.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonGender.Margin = lblPopPigeonName.Margin;
            lblPopPigeonGender2.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonGender2.Margin = lblPopPigeonName.Margin;
            lblPopPigeonGender2.WidthRequest = lblPopPigeonName2.WidthRequest;

            // The four label parts of the pelak row take only font and margin. Only the combined
            // lblPopPigeonPelak2 gets the value-column width.
            lblPopPigeonPelakA.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonPelakA.Margin = lblPopPigeonName.Margin;
            lblPopPigeonPelakB.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonPelakB.Margin = lblPopPigeonName.Margin;
            lblPopPigeonPelakC.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonPelakC.Margin = lblPopPigeonName.Margin;
            lblPopPigeonPelakD.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonPelakD.Margin = lblPopPigeonName.Margin;
            lblPopPigeonPelak2.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonPelak2.Margin = lblPopPigeonName.Margin;
            lblPopPigeonPelak2.WidthRequest = lblPopPigeonName2.WidthRequest;

            lblPopMasafat.FontSize = lblPopPigeonName.FontSize;
            lblPopMasafat.Margin = lblPopPigeonName.Margin;
            lblPopMasafat2.FontSize = lblPopPigeonName.FontSize;
            lblPopMasafat2.Margin = lblPopPigeonName.Margin;
            lblPopMasafat2.WidthRequest = lblPopPigeonName2.WidthRequest;

            lblPopSpeedA.FontSize = lblPopPigeonName.FontSize;
            lblPopSpeedA.Margin = lblPopPigeonName.Margin;
            lblPopSpeedA2.FontSize = lblPopPigeonName.FontSize;
            lblPopSpeedA2.Margin = lblPopPigeonName.Margin;
            lblPopSpeedA2.WidthRequest = lblPopPigeonName2.WidthRequest;

            lblPopSpeedB.FontSize = lblPopPigeonName.FontSize;
            lblPopSpeedB.Margin = lblPopPigeonName.Margin;
            lblPopSpeedB2.FontSize = lblPopPigeonName.FontSize;
            lblPopSpeedB2.Margin = lblPopPigeonName.Margin;
            lblPopSpeedB2.WidthRequest = lblPopPigeonName2.WidthRequest;

            lblPopDatetime.FontSize = lblPopPigeonName.FontSize;
            lblPopDatetime.Margin = lblPopPigeonName.Margin;
            lblPopDatetime2.FontSize = lblPopPigeonName.FontSize;
            lblPopDatetime2.Margin = lblPopPigeonName.Margin;
            lblPopDatetime2.WidthRequest = lblPopPigeonName2.WidthRequest;

            // buttonBegin is the template for the eight action buttons. Each one below copies its
            // corner radius, font size and DSW(48.75) width.
            buttonBegin.CornerRadius = MyClass.DSW(2);
            buttonBegin.FontSize = MyClass.DSFont(2.5);
            buttonBegin.WidthRequest = MyClass.DSW(48.75);
            buttonEnd.CornerRadius = buttonBegin.CornerRadius;
            buttonEnd.FontSize = buttonBegin.FontSize;
            buttonEnd.WidthRequest = buttonBegin.WidthRequest;
            buttonDelete.CornerRadius = buttonBegin.CornerRadius;
            buttonDelete.FontSize = buttonBegin.FontSize;
            buttonDelete.WidthRequest = buttonBegin.WidthRequest;
            buttonEdit.CornerRadius = buttonBegin.CornerRadius;
            buttonEdit.FontSize = buttonBegin.FontSize;
            buttonEdit.WidthRequest = buttonBegin.WidthRequest;
            buttonPigeons.CornerRadius = buttonBegin.CornerRadius;
            buttonPigeons.FontSize = buttonBegin.FontSize;
            buttonPigeons.WidthRequest = buttonBegin.WidthRequest;
            buttonLocationA.CornerRadius = buttonBegin.CornerRadius;
            buttonLocationA.FontSize = buttonBegin.FontSize;
            buttonLocationA.WidthRequest = buttonBegin.WidthRequest;
            buttonLocationB.CornerRadius = buttonBegin.CornerRadius;
            buttonLocationB.FontSize = buttonBegin.FontSize;
            buttonLocationB.WidthRequest = buttonBegin.WidthRequest;
            buttonMasir.CornerRadius = buttonBegin.CornerRadius;
            buttonMasir.FontSize = buttonBegin.FontSize;
            buttonMasir.WidthRequest = buttonBegin.WidthRequest;

            // All four rows share the DSW(1) side margins. Only the first row gets a top margin
            // and only the last a bottom one, so the block has spacing outside it but none between
            // rows.
            slRow1.Margin = new Thickness(MyClass.DSW(1), MyClass.DSW(1), MyClass.DSW(1), 0);
            slRow2.Margin = new Thickness(MyClass.DSW(1), 0, MyClass.DSW(1), 0);
            slRow3.Margin = new Thickness(MyClass.DSW(1), 0, MyClass.DSW(1), 0);
            slRow4.Margin = new Thickness(MyClass.DSW(1), 0, MyClass.DSW(1), MyClass.DSW(1));

            // lblId0 sets the caption style. Every caption label ending in 0 copies its font and
            // DSW(35) width, while value labels ending in 1 copy only the font.
            lblId0.FontSize = MyClass.DSFont(2.5);
            lblId0.WidthRequest = MyClass.DSW(35);
            lblId1.FontSize = lblId0.FontSize;
            lblName0.FontSize = lblId0.FontSize;
            lblName0.WidthRequest = lblId0.WidthRequest;
            lblName1.FontSize = lblId0.FontSize;
            // The negative top margin tightens the gap between detail rows. Each later row
            // container copies slName.Margin.
            slName.Margin = new Thickness(0, -MyClass.DSW(2.5), 0, 0);

            lblStatus0.FontSize = lblId0.FontSize;
            lblStatus0.WidthRequest = lblId0.WidthRequest;
            lblStatus1.FontSize = lblId0.FontSize;
            slStatus.Margin = slName.Margin;

            lblBegin0.FontSize = lblId0.FontSize;
            lblBegin0.WidthRequest = lblId0.WidthRequest;
            lblBegin1.FontSize = lblId0.FontSize;
            slBegin.Margin = slName.Margin;

            lblEnd0.FontSize = lblId0.FontSize;
            lblEnd0.WidthRequest = lblId0.WidthRequest;
            lblEnd1.FontSize = lblId0.FontSize;
            slEnd.Margin = slName.Margin;

            lblALocationName0.FontSize = lblId0.FontSize;
            lblALocationName0.WidthRequest = lblId0.WidthRequest;
            lblALocationName1.FontSize = lblId0.FontSize;
            slALocationName.Margin = slName.Margin;

            lblALocation0.FontSize = lblId0.FontSize;
            lblALocation0.WidthRequest = lblId0.WidthRequest;
            lblALocation1.FontSize = lblId0.FontSize;
            slALocation.Margin = slName.Margin;

            lblBLocationName0.FontSize = lblId0.FontSize;
            lblBLocationName0.WidthRequest = lblId0.WidthRequest;
            lblBLocationName1.FontSize = lblId0.FontSize;
            slBLocationName.Margin = slName.Margin;

            lblBLocation0.FontSize = lblId0.FontSize;
            lblBLocation0.WidthRequest = lblId0.WidthRequest;
            lblBLocation1.FontSize = lblId0.FontSize;
            slBLocation.Margin = slName.Margin;

            lblMasfat0.FontSize = lblId0.FontSize;
            lblMasfat0.WidthRequest = lblId0.WidthRequest;
            lblMasfat1.FontSize = lblId0.FontSize;
            lblMasfat11.FontSize = lblId0.FontSize;
            slMasfat.Margin = slName.Margin;
        }
        /// <summary>
        /// Stops both timers before the default back handling. Each Stop sits in its own try, so a
        /// failure on one still lets the other stop and navigation continue.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Console.WriteLine("████ BACK ████");
            try { TimeTimer?.Stop(); } catch { };
            // Unlike TimeTimer, RefreshTimer has no null check here. Any exception from a missing
            // timer is swallowed by the empty catch.
            try { RefreshTimer.Stop(); } catch { };
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Runs on a thread-pool thread each time the 2000 ms RefreshTimer fires. It does nothing
        /// once the page has disappeared or while the refresh checkbox is unchecked.
        /// </summary>
        private void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (disappeared)
            {
                return;
            }
            if (cbxRefresh.IsChecked == false)
            {
                return;
            }

            // Disabling the timer blocks further ticks while a load is being queued. It is
            // re-enabled right after LoadResult is queued, not after the load finishes.
            RefreshTimer.Enabled = false;
            Console.WriteLine("###############");
            // LoadResult updates controls, so it is posted to the main thread. The task it returns
            // is not awaited here.
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadResult();
                });
            });
            // When vaziat is no longer 1, the timer stays off and refreshing stops. It stays off
            // until OnAppearing enables it again.
            if (!disappeared && App.selectedrahkesh4online.vaziat == 1)
            {
                RefreshTimer.Enabled = true;
            }
        }
        /// <summary>
        /// Runs every 1000 ms. All work is posted to the main thread and wrapped in a try with an
        /// empty catch, so a failing tick just leaves the label as it was.
        /// </summary>
        private void OnTimeTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Elapsed time is only shown while vaziat is 1. In any other state the
                        // label keeps the text OnAppearing gave it.
                        if (App.selectedrahkesh4online.vaziat != 1)
                        {
                            return;
                        }
                        lblZaman.Text = Localization.Instance["usd_time"] + " ";
                        DateTime st = DateTime.Now;
                        try
                        {
                            // Start date and time are joined with a space and parsed with
                            // DateTime.Parse. If parsing fails, st becomes now, the elapsed span
                            // is zero, and the label falls through to the seconds-only branch.
                            st = DateTime.Parse(App.selectedrahkesh4online.startdate + " " + App.selectedrahkesh4online.starttime);
                        }
                        catch
                        {
                            st = DateTime.Now;
                        }
                        TimeSpan sp = DateTime.Now - st;
                        // For App.Mobile values starting with "07", the current time is moved
                        // forward by App.defiqtime minutes first. For example, defiqtime 30 and a
                        // start 10 minutes ago give an elapsed span of 40 minutes.
                        if (MyClass.vbStartsWith(App.Mobile, "07"))
                        {
                            sp = DateTime.Now.AddMinutes(App.defiqtime) - st;
                        }
                        // The format starts at the largest non-zero unit and pads the smaller ones
                        // to two digits. 1 day 2:03:04 gives "1day 02hour 03min 04sec" with
                        // localized units, and 0:05:07 gives "05min 07sec". A start in the future
                        // makes the parts negative, so it lands in the seconds-only branch.
                        if (sp.Days > 0)
                        {
                            lblZaman.Text += string.Format("{0}{1} {2:D2}{3} {4:D2}{5} {6:D2}{7}", sp.Days, Localization.Instance["day"], sp.Hours, Localization.Instance["hour"], sp.Minutes, Localization.Instance["min"], sp.Seconds, Localization.Instance["sec"]);
                        }
                        else if (sp.Days < 1 && sp.Hours > 0)
                        {
                            lblZaman.Text += string.Format("{0:D2}{1} {2:D2}{3} {4:D2}{5}", sp.Hours, Localization.Instance["hour"], sp.Minutes, Localization.Instance["min"], sp.Seconds, Localization.Instance["sec"]);
                        }
                        else if (sp.Days < 1 && sp.Hours < 1 && sp.Minutes > 0)
                        {
                            lblZaman.Text += string.Format("{0:D2}{1} {2:D2}{3}", sp.Minutes, Localization.Instance["min"], sp.Seconds, Localization.Instance["sec"]);
                        }
                        else
                        {
                            lblZaman.Text += string.Format("{0:D2}{1}", sp.Seconds, Localization.Instance["sec"]);
                        }


                    }
                    catch { }
                });
            });
        }
        /// <summary>
        /// disappeared is set so refresh ticks already queued return early. The timers are only
        /// disabled, not disposed, so OnAppearing can switch them back on.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            disappeared = true;
            if (TimeTimer != null)
            {
                TimeTimer.Enabled = false;
            };
            if (RefreshTimer != null)
            {
                RefreshTimer.Enabled = false;
            }
        }
        /// <summary>
        /// Runs on every appearance and on retry. It always refills the detail labels, but only the
        /// first run, or a run after isfirsttime is reset, checks the connection, creates the
        /// timers and loads results.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            disappeared = false;
            string dt, tm;

            lblId1.Text = App.selectedrahkesh4online.id.ToString();
            lblName1.Text = App.selectedrahkesh4online.onvanrahkesh;

            // All eight buttons are re-enabled first so that buttons disabled for an earlier
            // status don't stay disabled. The status branches below then turn some of them off.
            buttonBegin.IsEnabled = true;
            buttonEnd.IsEnabled = true;
            buttonDelete.IsEnabled = true;
            buttonEdit.IsEnabled = true;
            buttonPigeons.IsEnabled = true;
            buttonLocationA.IsEnabled = true;
            buttonLocationB.IsEnabled = true;
            buttonMasir.IsEnabled = true;

            lblZaman.Text = Localization.Instance["rahkesh_not_started"];
            // vaziat 0 to 3 select the new, running, finished and deleted texts, and any other
            // value selects "other". For example, vaziat 1 disables Begin, Delete and both
            // location buttons, while End, Edit, Pigeons and route stay enabled.
            if (App.selectedrahkesh4online.vaziat == 0)
            {
                lblStatus1.Text = Localization.Instance["new_rahkesh"];
                buttonEnd.IsEnabled = false;
            }
            else if (App.selectedrahkesh4online.vaziat == 1)
            {
                lblStatus1.Text = Localization.Instance["running"];
                buttonBegin.IsEnabled = false;
                buttonDelete.IsEnabled = false;
                buttonLocationA.IsEnabled = false;
                buttonLocationB.IsEnabled = false;
                lblZaman.Text = Localization.Instance["rahkesh_is_runing"];
            }
            else if (App.selectedrahkesh4online.vaziat == 2)
            {
                lblStatus1.Text = Localization.Instance["finished"];
                buttonBegin.IsEnabled = false;
                buttonEnd.IsEnabled = false;
                buttonLocationA.IsEnabled = false;
                buttonLocationB.IsEnabled = false;
                lblZaman.Text = Localization.Instance["rahkesh_is_finished"];
            }
            else if (App.selectedrahkesh4online.vaziat == 3)
            {
                lblStatus1.Text = Localization.Instance["deleted"];
            }
            else
            {
                lblStatus1.Text = Localization.Instance["other"];
            }

            string lang = Preferences.Get("language", "fa");
            // Gregorian display applies when the stored language isn't "fa" (the default is "fa")
            // or when App.Mobile starts with "07".
            bool gregorian = lang != "fa" || MyClass.vbStartsWith(App.Mobile, "07");
            if (gregorian)
            {
                dt = MyClass.ConvertToGregorianDate(App.selectedrahkesh4online.startdate);
            }
            else
            {
                dt = App.selectedrahkesh4online.startdate;
            }

            if (App.selectedrahkesh4online.vaziat != 0)
            {
                // If the conversion returned the stored text unchanged while Gregorian output was
                // wanted, the date is shown as unknown. For vaziat 0, dt keeps the bare date and
                // no time is added.
                if (dt == App.selectedrahkesh4online.startdate && gregorian)
                {
                    dt = Localization.Instance["unknow"];
                }
                else
                {
                    tm = App.selectedrahkesh4online.starttime;
                    dt = dt + " " + tm;
                    if (MyClass.vbStartsWith(App.Mobile, "07"))
                    {
                        // For "07" numbers the joined date and time string is moved by
                        // App.defiqtime minutes through MyClass.SubtractMinutes.
                        dt = MyClass.SubtractMinutes(dt, App.defiqtime);
                    }
                }

            }
            lblBegin1.Text = dt;

            if (gregorian)
            {
                dt = MyClass.ConvertToGregorianDate(App.selectedrahkesh4online.enddate);
            }
            else
            {
                dt = App.selectedrahkesh4online.enddate;
            }

            // An end time is shown only for vaziat 2. Every other state shows unknown, and the
            // unchanged-conversion check works as it does for the start.
            if (App.selectedrahkesh4online.vaziat != 2)
            {
                dt = Localization.Instance["unknow"];
            }
            else if (dt == App.selectedrahkesh4online.enddate && gregorian)
            {
                dt = Localization.Instance["unknow"];
            }
            else
            {
                tm = App.selectedrahkesh4online.endtime;
                dt = dt + " " + tm;
                if (MyClass.vbStartsWith(App.Mobile, "07"))
                {
                    dt = MyClass.SubtractMinutes(dt, App.defiqtime);
                }
            }
            lblEnd1.Text = dt;
            lblALocationName1.Text = App.selectedrahkesh4online.mabda;
            if (MyClass.vbLength(lblALocationName1.Text) == 0)
            {
                lblALocationName1.Text = Localization.Instance["unknow"];
            }

            lblALocation1.Text = App.selectedrahkesh4online.startlat + "," + App.selectedrahkesh4online.startlng;
            // The joined "lat,lng" text counts as unknown when MyClass.vbLength reports fewer than
            // 8.
            if (MyClass.vbLength(lblALocation1.Text) < 8)
            {
                lblALocation1.Text = Localization.Instance["unknow"];
            }
            lblBLocationName1.Text = App.selectedrahkesh4online.maghsad;
            if (MyClass.vbLength(lblBLocationName1.Text) == 0)
            {
                lblBLocationName1.Text = Localization.Instance["unknow"];
            }

            lblBLocation1.Text = App.selectedrahkesh4online.f_endlat + "," + App.selectedrahkesh4online.f_endlng;
            if (MyClass.vbLength(lblBLocation1.Text) < 8)
            {
                lblBLocation1.Text = Localization.Instance["unknow"];
            }

            // Distance is shown as stored, with no unknown fallback, unlike the fields above.
            lblMasfat1.Text = App.selectedrahkesh4online.kilometr;


            // On the first appearance both timers are still null until StartTimers creates them.
            // Later appearances re-enable the timers that OnDisappearing turned off.
            if (TimeTimer != null)
            {
                TimeTimer.Enabled = true;
            }
            if (RefreshTimer != null)
            {
                RefreshTimer.Enabled = true;
            }

            // Later appearances stop here, so loading and timer creation happen only once unless
            // the retry button resets isfirsttime.
            if (!isfirsttime)
            {
                return;

            }
            // The flag is cleared before the connection check, so after a failed check only
            // btnretry_Clicked can start the load path again.
            isfirsttime = false;

            // The spinner, retry panel and content panel are shown one at a time. The spinner
            // stays up until the load below finishes or the connection check fails.
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;

            if (!MyClass.INTERNET())
            {
                lblretrymsg.Text = Localization.Instance["no_internet"] + Environment.NewLine + Localization.Instance["check_plz"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                return;
            }

            // The timers are created and started, then RefreshTimer is paused so no tick races the
            // initial load. It resumes only when the race is running, which is vaziat 1.
            await StartTimers();
            RefreshTimer.Enabled = false;
            // The first load is awaited here, unlike the loads the refresh timer queues, so the
            // content panel appears only after it completes.
            await LoadResult();
            if (App.selectedrahkesh4online.vaziat == 1)
            {
                RefreshTimer.Enabled = true;
            }

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
        }
        /// <summary>
        /// Each call creates new 1000 ms and 2000 ms timers, wires them to their handlers and
        /// overwrites both fields. It contains no await, so it completes synchronously and returns
        /// 0.
        /// </summary>
        private async Task<int> StartTimers()
        {
            TimeTimer = new System.Timers.Timer(1000);
            TimeTimer.Elapsed += new ElapsedEventHandler(OnTimeTimerElapsed);
            TimeTimer.Start();

            RefreshTimer = new System.Timers.Timer(2000);
            RefreshTimer.Elapsed += new ElapsedEventHandler(OnRefreshTimerElapsed);
            RefreshTimer.Start();

            return 0;
        }

        /// <summary>
        /// Setting isfirsttime makes the direct OnAppearing call run the connection check and load
        /// path again, including base.OnAppearing.
        /// </summary>
        private void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            OnAppearing();
        }
    }
}

/*
 * Sizes the page's controls, drives two timers and fills the page picker for this page.
 * RefreshTimer ticks reload results through LoadResult, and TimeTimer ticks blink the status label
 * and rewrite the elapsed-time label. Both handlers read App.selectedmajma4online.vaziat to decide
 * whether to act. They also share the disappeared flag with OnDisappearing, which sets it and
 * disables both timers, so ticks that arrive after the page leaves do nothing. The back button
 * stops both timers, and the retry button re-runs OnAppearing with isfirsttime set.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO.IsolatedStorage;
using Xamarin.Essentials;
using System.Timers;

namespace MELVOTIX
{
    public partial class ViewOnlineMajma3 : ContentPage
    {
        /// <summary>
        /// Sets fonts, widths, heights, margins and corner radii from the Models.MyClass helpers.
        /// Many controls copy a value from a reference control, such as lblState2, lblPopPigeonName
        /// or tabtitlerun. Each copy is taken once, at assignment, so a reference must be set
        /// before the lines that read it. Changing a reference later does not reach the copies
        /// unless this method runs again.
        /// </summary>
        void UpdateScreen()
        {
            lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);
            btnretry.FontSize = Models.MyClass.DSFont(2.50);
            btnretry.CornerRadius = Models.MyClass.DSW(2);
            lblTitle.FontSize = Models.MyClass.DSFont(2.8);
            int widthFixer = Models.MyClass.DSW(1);
            // The left and right margins both use widthFixer, so the width on the next line
            // subtracts it twice. For example, if DSW(1) returns 4 and DSW(100) returns 400, the
            // title gets a width of 400 - 8 = 392 plus 4 on each side.
            lblTitle.Margin = new Thickness() { Right = widthFixer, Left = widthFixer, Bottom = -widthFixer };
            lblTitle.WidthRequest = (Models.MyClass.DSW(100) - (widthFixer * 2));
            // The four tab titles share one width taken from tabtitlerun. At 24.25 each, the four
            // together request 97 of the 100 units that DSW(100) uses for the full title width.
            tabtitlerun.WidthRequest = Models.MyClass.DSW(24.25);
            tabtitlenext.WidthRequest = tabtitlerun.WidthRequest;
            tabtitleend.WidthRequest = tabtitlerun.WidthRequest;
            tabtitlesamane.WidthRequest = tabtitlerun.WidthRequest;
            btnResult.FontSize = Models.MyClass.DSFont(2);
            btnInfo.FontSize = btnResult.FontSize;
            btnMorabian.FontSize = btnResult.FontSize;
            btnSamane.FontSize = btnResult.FontSize;
            lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = Models.MyClass.DSW(100);
            btnretry.FontSize = Models.MyClass.DSFont(2.50);
            // Each tab button takes its width from a tab title and its height from btnResult, so
            // the buttons line up with the titles above them.
            btnResult.WidthRequest = tabtitlerun.WidthRequest;
            btnResult.HeightRequest = Models.MyClass.DSH(5.5);
            btnInfo.WidthRequest = tabtitlenext.WidthRequest;
            btnInfo.HeightRequest = btnResult.HeightRequest;
            btnMorabian.WidthRequest = tabtitleend.WidthRequest;
            btnMorabian.HeightRequest = btnResult.HeightRequest;
            btnSamane.WidthRequest = tabtitleend.WidthRequest;
            btnSamane.HeightRequest = btnResult.HeightRequest;





            // lblState2 sets the width and font size reused by every info row below (club, race,
            // from, to, count, distance, status, map, user, davar). slClubInfo's margin plays the
            // same role for the row containers.
            lblState2.WidthRequest = Models.MyClass.DSW(20);
            lblState2.FontSize = Models.MyClass.DSFont(2.5);
            lblState.FontSize = lblState2.FontSize;
            lblState.Margin = new Thickness() { Top = Models.MyClass.DSW(7) };
            lblState2.Margin = lblState.Margin;
            clvax.Margin = new Thickness() { Top = Models.MyClass.DSW(7) };
            lblClub2.WidthRequest = lblState2.WidthRequest;
            lblClub2.FontSize = lblState2.FontSize;
            lblClub.FontSize = lblState2.FontSize;
            slClubInfo.Margin = new Thickness() { Top = Models.MyClass.DSW(-2) };
            lblRace2.WidthRequest = lblState2.WidthRequest;
            lblRace2.FontSize = lblState2.FontSize;
            lblRace.FontSize = lblState2.FontSize;
            slRaceInfo.Margin = slClubInfo.Margin;
            lblFrom2.WidthRequest = lblState2.WidthRequest;
            lblFrom2.FontSize = lblState2.FontSize;
            lblFrom.FontSize = lblState2.FontSize;
            slFromInfo.Margin = slClubInfo.Margin;
            lblTo2.WidthRequest = lblState2.WidthRequest;
            lblTo2.FontSize = lblState2.FontSize;
            lblTo.FontSize = lblState2.FontSize;
            slToInfo.Margin = slClubInfo.Margin;
            lblCount2.WidthRequest = lblState2.WidthRequest;
            lblCount2.FontSize = lblState2.FontSize;
            lblCount.FontSize = lblState2.FontSize;
            slCountInfo.Margin = slClubInfo.Margin;
            lblDistance2.WidthRequest = lblState2.WidthRequest;
            lblDistance2.FontSize = lblState2.FontSize;
            lblDistance.FontSize = lblState2.FontSize;
            slDistanceInfo.Margin = slClubInfo.Margin;
            lblVaziatR2.WidthRequest = lblState2.WidthRequest;
            lblVaziatR2.FontSize = lblState2.FontSize;
            lblVaziatR.FontSize = lblState2.FontSize;
            slVaziatR.Margin = slClubInfo.Margin;
            sl_imgMap.WidthRequest = lblState2.WidthRequest;
            sl_imgMap2.WidthRequest = lblState2.WidthRequest;
            lblMap.FontSize = lblState2.FontSize;
            lblMap2.FontSize = lblState2.FontSize;
            // The map icon is square because its height copies its width. The user and davar icons
            // copy its width, height and margin.
            imgMap.WidthRequest = Models.MyClass.DSW(5);
            imgMap.HeightRequest = imgMap.WidthRequest;
            imgMap.Margin = new Thickness() { Right = Models.MyClass.DSW(15) };
            imgMap2.WidthRequest = Models.MyClass.DSW(5);
            imgMap2.HeightRequest = imgMap2.WidthRequest;
            imgMap2.Margin = new Thickness() { Right = Models.MyClass.DSW(15) };
            sl_imgUser.WidthRequest = sl_imgMap.WidthRequest;
            lblUser.FontSize = lblMap.FontSize;
            imgUser.WidthRequest = imgMap.WidthRequest;
            imgUser.HeightRequest = imgMap.HeightRequest;
            imgUser.Margin = imgMap.Margin;
            sl_imgDavar.WidthRequest = sl_imgMap.WidthRequest;
            lblDavar.FontSize = lblMap.FontSize;
            imgDavar.WidthRequest = imgMap.WidthRequest;
            imgDavar.HeightRequest = imgMap.HeightRequest;
            imgDavar.Margin = imgMap.Margin;
            lblPBack.FontSize = Models.MyClass.DSFont(2.5);
            lblPBack.Margin = new Thickness() { Top = Models.MyClass.DSW(1) };
            lblZaman.FontSize = Models.MyClass.DSFont(2.5);
            // The negative top margin pulls lblZaman up toward the element above it.
            lblZaman.Margin = new Thickness() { Top = -Models.MyClass.DSW(2.5) };
            LabelDown.FontSize = Models.MyClass.DSFont(3.75);
            LabelDown.WidthRequest = Models.MyClass.DSW(20);
            LabelUp.FontSize = LabelDown.FontSize;
            LabelUp.WidthRequest = Models.MyClass.DSW(20);
            LabelSpace1.FontSize = LabelDown.FontSize;
            LabelSpace1.WidthRequest = Models.MyClass.DSW(15);
            LabelSpace2.FontSize = LabelDown.FontSize;
            LabelSpace2.WidthRequest = Models.MyClass.DSW(15);
            pikPage.FontSize = Models.MyClass.DSFont(3.00);
            pikPage.WidthRequest = Models.MyClass.DSW(30);
            lblRefresh.FontSize = Models.MyClass.DSFont(2.50);
            slRefresh.Margin = new Thickness() { Top = -Models.MyClass.DSW(2.50), Bottom = -Models.MyClass.DSW(1) };
            // The pigeon and user popups get identical frame sizes, and each image is sized to
            // exactly fill its frame.
            frmPigeonPop.CornerRadius = Models.MyClass.DSW(3);
            frmPigeonPop.WidthRequest = Models.MyClass.DSW(30);
            frmPigeonPop.HeightRequest = Models.MyClass.DSW(22.5);
            imgPigeonPop.HeightRequest = frmPigeonPop.HeightRequest;
            imgPigeonPop.WidthRequest = frmPigeonPop.WidthRequest;
            frmUserPop.CornerRadius = Models.MyClass.DSW(3);
            frmUserPop.WidthRequest = Models.MyClass.DSW(30);
            frmUserPop.HeightRequest = Models.MyClass.DSW(22.5);
            imgUserPop.HeightRequest = frmUserPop.HeightRequest;
            imgUserPop.WidthRequest = frmUserPop.WidthRequest;
            axFrame.Margin = new Thickness() { Top = -Models.MyClass.DSW(7) };
            popFrame.Margin = new Thickness() { Bottom = -Models.MyClass.DSW(4) };
            popFrame.Padding = new Thickness() { Right = Models.MyClass.DSW(1), Left = Models.MyClass.DSW(1) };
            popFrame.CornerRadius = Models.MyClass.DSW(5);
            btnPopClose.Margin = new Thickness() { Right = Models.MyClass.DSW(1), Top = Models.MyClass.DSW(1) };
            // lblPopPigeonName holds the font size and margin that the popup detail rows copy, and
            // lblPopPigeonName2's width is shared by the value labels. lblPopMorabi is the one row
            // whose top margin comes from DSH instead.
            lblPopPigeonName.FontSize = Models.MyClass.DSFont(2.5);
            lblPopPigeonName.Margin = new Thickness() { Top = -Models.MyClass.DSW(2) };
            lblPopPigeonName2.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonName2.Margin = lblPopPigeonName.Margin;
            lblPopPigeonName2.WidthRequest = Models.MyClass.DSW(25);
            lblPopMorabi.FontSize = lblPopPigeonName.FontSize;
            lblPopMorabi.Margin = new Thickness() { Top = Models.MyClass.DSH(1) };
            lblPopMorabi2.FontSize = lblPopPigeonName.FontSize;
            lblPopMorabi2.Margin = lblPopMorabi.Margin;
            lblPopMorabi2.WidthRequest = lblPopPigeonName2.WidthRequest;
            lblPopBashgah.FontSize = lblPopPigeonName.FontSize;
            lblPopBashgah.Margin = lblPopPigeonName.Margin;
            lblPopBashgah2.Margin = lblPopPigeonName.Margin;
            lblPopBashgah2.FontSize = lblPopPigeonName.FontSize;
            lblPopBashgah2.WidthRequest = lblPopPigeonName2.WidthRequest;
            lblPopRotbe.FontSize = lblPopPigeonName.FontSize;
            lblPopRotbe.Margin = lblPopPigeonName.Margin;
            lblPopRotbe2.Margin = lblPopPigeonName.Margin;
            lblPopRotbe2.FontSize = lblPopPigeonName.FontSize;
            lblPopRotbe2.WidthRequest = lblPopPigeonName2.WidthRequest;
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
            lblPopParvaz.FontSize = lblPopPigeonName.FontSize;
            lblPopParvaz.Margin = lblPopPigeonName.Margin;
            lblPopParvaz2.FontSize = lblPopPigeonName.FontSize;
            lblPopParvaz2.Margin = lblPopPigeonName.Margin;
            lblPopParvaz2.WidthRequest = lblPopPigeonName2.WidthRequest;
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
            lblPopSabt.FontSize = lblPopPigeonName.FontSize;
            lblPopSabt.Margin = lblPopPigeonName.Margin;
            lblPopSabt2.FontSize = lblPopPigeonName.FontSize;
            lblPopSabt2.Margin = lblPopPigeonName.Margin;
            lblPopSabt2.WidthRequest = lblPopPigeonName2.WidthRequest;
            sttab1.Margin = new Thickness() { Top = Models.MyClass.DSW(2) };
            sttab2.Margin = sttab1.Margin;
            sttab3.Margin = sttab1.Margin;
        }
        /// <summary>
        /// Stops both timers before the default back handling runs. The null-conditional calls skip
        /// a timer that was never created, and the empty catches let navigation go ahead even if
        /// stopping one throws.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            System.Console.WriteLine("████ BACK ████");
            try
            {
                TimeTimer?.Stop();
            }
            catch { }
            try
            {
                RefreshTimer?.Stop();
            }
            catch { }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Reloads results on each refresh tick, unless the page has gone, auto-refresh is off
        /// without a pending RefreshAgain, or vaziat is 0. A vaziat of 2 reloads only when
        /// RefreshAgain is set. For example, with vaziat 2, the checkbox unchecked and RefreshAgain
        /// true, both guards pass and LoadResult runs.
        /// </summary>
        async void OnRefreshTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (disappeared)
                return;
            if (!cbxRefresh.IsChecked && !RefreshAgain)
            {
                System.Console.WriteLine("!cbxRefresh.IsChecked");
                return;
            }
            if (App.selectedmajma4online.vaziat == 0)
            {
                System.Console.WriteLine("App.selectedmajma4online.vaziat == 0");
                return;
            }

            if (App.selectedmajma4online.vaziat == 2 && !RefreshAgain)
            {
                System.Console.WriteLine("App.selectedmajma4online.vaziat == 2 And !RefreshAgain");
                return;
            }
            TimerTicked = true;
            // The timer is disabled while LoadResult is awaited so a slow load cannot overlap with
            // the next tick. It is turned back on only if the page did not disappear during the
            // load, so OnDisappearing's shutdown is not undone.
            if (RefreshTimer != null)
                RefreshTimer.Enabled = false;
            await LoadResult();
            if (RefreshTimer != null && !disappeared)
                RefreshTimer.Enabled = true;
        }

        /// <summary>
        /// For vaziat 0 or 2 the tick does nothing. Vaziat 1 blinks lblVaziatR and updates the
        /// elapsed time. Any other value skips the blink but still updates the time.
        /// </summary>
        void OnTimeTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (App.selectedmajma4online.vaziat == 0)
                return;
            if (App.selectedmajma4online.vaziat == 2)
                return;
            if (App.selectedmajma4online.vaziat == 1)
            {

                Device.BeginInvokeOnMainThread(() =>
                {

                    // Toggles between green and dark blue on every tick. Any other starting color
                    // becomes green first.
                    if (lblVaziatR.TextColor == Color.Green)
                        lblVaziatR.TextColor = Color.DarkBlue;
                    else
                        lblVaziatR.TextColor = Color.Green;
                });
            }
            try
            {
                string sTimeFarceTitr = "";
                // The elapsed-time text is built in a task that is waited on, so sTimeFarceTitr is
                // complete before the main-thread update below reads it. An exception inside the
                // task surfaces from Wait and is swallowed by the outer catch, which skips the
                // label update for that tick.
                Task.Run(() =>
                {
                    sTimeFarceTitr = Localization.Instance["usd_time"] + " ";
                    DateTime dtDT1 = DateTime.Now;
                    try
                    {
                        // If the start date and time fail to parse, the start falls back to now,
                        // so the elapsed time is about zero and only a seconds part is shown.
                        dtDT1 = DateTime.Parse(App.selectedmajma4online.startdate + " " + App.selectedmajma4online.starttime);
                    }
                    catch
                    {
                        dtDT1 = DateTime.Now;
                    }
                    TimeSpan tsTS = DateTime.Now - dtDT1;




                    // For numbers starting with "07", App.defiqtime minutes are added to the
                    // current time before subtracting the start.
                    if (Models.MyClass.vbStartsWith(App.Mobile, "07"))
                        tsTS = DateTime.Now.AddMinutes(App.defiqtime) - dtDT1;

                    // Shows the largest nonzero unit and every smaller one, each padded to two
                    // digits. For example, 1 hour 5 minutes 9 seconds gives the prefix plus "01",
                    // "05" and "09" with their localized unit words. A start in the future makes
                    // every part zero or negative, which falls through to the seconds-only branch.
                    if (tsTS.Days > 0)
                        sTimeFarceTitr += tsTS.Days + Localization.Instance["day"] + " " + string.Format("{0:D2}", tsTS.Hours) + Localization.Instance["hour"] + " " + string.Format("{0:D2}", tsTS.Minutes) + Localization.Instance["min"] + " " + string.Format("{0:D2}", tsTS.Seconds) + Localization.Instance["sec"];
                    else if (tsTS.Days < 1 && tsTS.Hours > 0)
                        sTimeFarceTitr += string.Format("{0:D2}", tsTS.Hours) + Localization.Instance["hour"] + " " + string.Format("{0:D2}", tsTS.Minutes) + Localization.Instance["min"] + " " + string.Format("{0:D2}", tsTS.Seconds) + Localization.Instance["sec"];
                    else if (tsTS.Days < 1 && tsTS.Hours < 1 && tsTS.Minutes > 0)
                        sTimeFarceTitr += string.Format("{0:D2}", tsTS.Minutes) + Localization.Instance["min"] + " " + string.Format("{0:D2}", tsTS.Seconds) + Localization.Instance["sec"];
                    else
                        sTimeFarceTitr += string.Format("{0:D2}", tsTS.Seconds) + Localization.Instance["sec"];
                }).Wait();
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Skips the update when the text is empty or holds only the title prefix.
                    if (Models.MyClass.vbLength(sTimeFarceTitr) > 0 && sTimeFarceTitr != Localization.Instance["usd_time"] + " ")
                        lblZaman.Text = sTimeFarceTitr;
                });
            }
            catch { }

            return;
        }

        /// <summary>
        /// Sets disappeared before disabling the timers. A tick already running, or a LoadResult
        /// already awaited, then sees the flag and does not re-enable the refresh timer.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            disappeared = true;
            TimerTicked = false;
            if (TimeTimer != null)
                TimeTimer.Enabled = false;
            if (RefreshTimer != null)
                RefreshTimer.Enabled = false;
        }
        
        private void btnretry_Clicked(object sender, EventArgs e)
        {
            // isfirsttime is set before the direct OnAppearing call so the flag is already in
            // place when that method runs again.
            isfirsttime = true;
            OnAppearing();
        }

        /// <summary>
        /// Adds one "page N" entry per block of 100 items, stopping once the next block would start
        /// beyond iiCount. Tracing 250 gives pages 1 to 3, and 0 gives page 1. Exactly 200 also
        /// gives 3, because the loop breaks only when iiIndex * 100 + 100 exceeds the count.
        /// Existing entries are kept and never removed, so calling again with a smaller count
        /// leaves the extra pages in place.
        /// </summary>
        void MakeIndex(int iiCount)
        {
            try
            {
                int iiIndex = 0;
                while (true)
                {
                    string sItem = Localization.Instance["page"]+" " + (iiIndex + 1).ToString();
                    // The Contains check stops repeated calls from adding the same page label
                    // twice.
                    if(!pikPage.Items.Contains(sItem))
                        pikPage.Items.Add(sItem);

                    if (iiIndex * 100 + 100 > iiCount) break;

                    iiIndex++;
                }
            }
            catch { }
        }

    }
}

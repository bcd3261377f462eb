/*
 * Runs the online race results page: it sizes its controls, loads results, and keeps them current
 * with two timers. OnAppearing resets the page state, calls UpdateScreen, and prepares the shared
 * lockers through LoadCacheResult. It then fetches results with LoadResult and starts a one-second
 * TimeTimer and a one-shot RefreshTimer. TimeTimer updates the elapsed-time label and makes the
 * status label blink. Each RefreshTimer tick sets TimerTicked, which makes LoadResult start the
 * bwTimer worker and reload when that worker completes. OnDisappearing and the back button stop
 * both timers, and the disappeared flag makes any pending callback return without doing work.
 */
using FFImageLoading;
using MELVOTIX.Models;
using MELVOTIX.Views.RaceOnlineView3;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineRace3 : ContentPage
    {
        /// <summary>
        /// Sizes, spaces and sets fonts on every control from the MyClass.DSW, DSH and DSFont
        /// helpers, so the layout scales with whatever those helpers return. OnAppearing calls it
        /// each time, before any data is loaded. Many controls copy a size from one reference
        /// control (tabtitlerun, lblState2, imgMap, lblPopPigeonName), so changing that one control
        /// changes the whole group.
        /// </summary>
        private void UpdateScreen()
        {
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            // iWidthw is reused as a scratch value: here it is a one-unit side margin, and later
            // it is recomputed as the logo's centering margin.
            int iWidthw = MyClass.DSW(1);
            lblTitle.Margin = new Thickness(iWidthw, 0, iWidthw, -iWidthw);
            // The width takes off both side margins, so width plus margins add up to DSW(100).
            lblTitle.WidthRequest = MyClass.DSW(100) - (iWidthw * 2);
            // Four tab titles at DSW(24.25) each use DSW(97) in total, which leaves a small gap in
            // the row.
            tabtitlerun.WidthRequest = MyClass.DSW(24.25);
            tabtitlenext.WidthRequest = tabtitlerun.WidthRequest;
            tabtitleend.WidthRequest = tabtitlerun.WidthRequest;
            tabtitlesamane.WidthRequest = tabtitlerun.WidthRequest;

            btnResult.FontSize = MyClass.DSFont(2);
            btnInfo.FontSize = btnResult.FontSize;
            btnMorabian.FontSize = btnResult.FontSize;
            btnSamane.FontSize = btnResult.FontSize;

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = MyClass.DSW(100);
            btnretry.FontSize = MyClass.DSFont(2.5);

            // Each tab button copies its tab title's width, so buttons and titles line up. All
            // four titles share one width, so btnSamane taking tabtitleend's width gives the same
            // value.
            btnResult.WidthRequest = tabtitlerun.WidthRequest;
            btnResult.HeightRequest = MyClass.DSH(5.5);

            btnInfo.WidthRequest = tabtitlenext.WidthRequest;
            btnInfo.HeightRequest = btnResult.HeightRequest;

            btnMorabian.WidthRequest = tabtitleend.WidthRequest;
            btnMorabian.HeightRequest = btnResult.HeightRequest;

            btnSamane.WidthRequest = tabtitleend.WidthRequest;
            btnSamane.HeightRequest = btnResult.HeightRequest;

            // The logo frame is square: its height and width both come from DSW(30), and the image
            // fills the frame exactly.
            frmLogo.CornerRadius = (float)MyClass.DSW(3);
            frmLogo.HeightRequest = MyClass.DSW(30);
            frmLogo.WidthRequest = frmLogo.HeightRequest;
            imgLogo.HeightRequest = frmLogo.HeightRequest;
            imgLogo.WidthRequest = frmLogo.WidthRequest;
            // Centers the logo by splitting the space that DSW(100) leaves after the logo evenly
            // between the two sides. For example, if DSW(100) is 400 and the logo is 120 wide,
            // each side margin is (400 - 120) / 2 = 140.
            iWidthw = (int)((MyClass.DSW(100) - frmLogo.WidthRequest) / 2);
            frmLogo.Margin = new Thickness(iWidthw, MyClass.DSW(5), iWidthw, MyClass.DSW(1));

            // lblState2 sets the width and font size for every caption label in the info rows
            // below, and each row copies them.
            lblState2.WidthRequest = MyClass.DSW(20);
            lblState2.FontSize = MyClass.DSFont(2.5);
            lblState.FontSize = lblState2.FontSize;
            lblClub2.WidthRequest = lblState2.WidthRequest;
            lblClub2.FontSize = lblState2.FontSize;
            lblClub.FontSize = lblState2.FontSize;
            // A negative top margin pulls each info row up toward the one above it. The later rows
            // copy this margin, so all rows are tightened by the same amount.
            slClubInfo.Margin = new Thickness(0, MyClass.DSW(-2), 0, 0);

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
            // The map, user, Davar and Samane icons are all square DSW(5) images with a DSW(15)
            // right margin; the later icons copy imgMap's values.
            imgMap.WidthRequest = MyClass.DSW(5);
            imgMap.HeightRequest = imgMap.WidthRequest;
            imgMap.Margin = new Thickness(0, 0, MyClass.DSW(15), 0);
            imgMap2.WidthRequest = MyClass.DSW(5);
            imgMap2.HeightRequest = imgMap.WidthRequest;
            imgMap2.Margin = new Thickness(0, 0, MyClass.DSW(15), 0);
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

            sl_imgSamane.WidthRequest = sl_imgMap.WidthRequest;
            lblSamane.FontSize = lblMap.FontSize;
            imgSamane.WidthRequest = imgMap.WidthRequest;
            imgSamane.HeightRequest = imgMap.HeightRequest;
            imgSamane.Margin = imgMap.Margin;

            lblPBack.FontSize = MyClass.DSFont(2.5);
            lblPBack.Margin = new Thickness(0, MyClass.DSW(1), 0, 0);

            lblZaman.FontSize = MyClass.DSFont(2.5);
            lblZaman.Margin = new Thickness(0, -MyClass.DSW(2.5), 0, 0);

            LabelDown.FontSize = MyClass.DSFont(3.75);
            LabelDown.WidthRequest = MyClass.DSW(20);
            LabelUp.FontSize = LabelDown.FontSize;
            LabelUp.WidthRequest = MyClass.DSW(20);
            LabelSpace1.FontSize = LabelDown.FontSize;
            LabelSpace1.WidthRequest = MyClass.DSW(15);
            LabelSpace2.FontSize = LabelDown.FontSize;
            LabelSpace2.WidthRequest = MyClass.DSW(15);
            pikPage.FontSize = MyClass.DSFont(3);
            pikPage.WidthRequest = MyClass.DSW(30);

            lblRefresh.FontSize = MyClass.DSFont(2.5);
            slRefresh.Margin = new Thickness(0, -MyClass.DSW(2.5), 0, -MyClass.DSW(1));

            // The pigeon and user popup images fill frames of DSW(30) by DSW(22.5), which is a 4:3
            // shape.
            frmPigeonPop.CornerRadius = (float)MyClass.DSW(3);
            frmPigeonPop.WidthRequest = MyClass.DSW(30);
            frmPigeonPop.HeightRequest = MyClass.DSW(22.5);
            imgPigeonPop.HeightRequest = frmPigeonPop.HeightRequest;
            imgPigeonPop.WidthRequest = frmPigeonPop.WidthRequest;

            frmUserPop.CornerRadius = (float)MyClass.DSW(3);
            frmUserPop.WidthRequest = MyClass.DSW(30);
            frmUserPop.HeightRequest = MyClass.DSW(22.5);
            imgUserPop.HeightRequest = frmUserPop.HeightRequest;
            imgUserPop.WidthRequest = frmUserPop.WidthRequest;

            // Negative margins on axFrame and popFrame let them overlap the content next to them.
            axFrame.Margin = new Thickness(0, -MyClass.DSW(7), 0, 0);
            popFrame.Margin = new Thickness(0, 0, 0, -MyClass.DSW(4));
            popFrame.Padding = new Thickness(MyClass.DSW(1), 0, MyClass.DSW(1), 0);
            popFrame.CornerRadius = (float)MyClass.DSW(5);
            btnPopClose.Margin = new Thickness(0, MyClass.DSW(1), MyClass.DSW(1), 0);
            // Every popup label copies lblPopPigeonName's font size and its negative top margin.
            // The value-column labels (the ones ending in 2) also share the DSW(25) width set on
            // lblPopPigeonName2.
            lblPopPigeonName.FontSize = MyClass.DSFont(2.5);
            lblPopPigeonName.Margin = new Thickness(0, -MyClass.DSW(2), 0, 0);
            lblPopPigeonName2.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonName2.Margin = lblPopPigeonName.Margin;
            lblPopPigeonName2.WidthRequest = MyClass.DSW(25);
            lblPopMorabi.FontSize = lblPopPigeonName.FontSize;
            // lblPopMorabi takes its top margin from DSH (a height helper) and not from DSW;
            // lblPopMorabi2 copies that margin.
            lblPopMorabi.Margin = new Thickness(0, MyClass.DSH(1), 0, 0);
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

            // The three tab stacks share one top margin, taken from sttab1.
            sttab1.Margin = new Thickness(0, MyClass.DSW(2), 0, 0);
            sttab2.Margin = sttab1.Margin;
            sttab3.Margin = sttab1.Margin;
        }

        /// <summary>
        /// Handles a RefreshTimer tick. RefreshTimer is created with AutoReset false, so it fires
        /// once each time it is enabled. Any early return below therefore leaves it stopped until
        /// some other code sets Enabled to true again.
        /// </summary>
        private async void OnRefreshTimerElapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // Set by OnDisappearing; it stops ticks that were already queued from working on a
            // page that is no longer shown.
            if (disappeared)
            {
                return;
            }

            // Refreshing needs either the checkbox to be ticked or RefreshAgain to be set.
            if (cbxRefresh.IsChecked == false && !RefreshAgain)
            {
                Console.WriteLine("!cbxRefresh.IsChecked");
                return;
            }
            // A vaziat of 0 always skips refreshing. A vaziat of 2 skips it unless RefreshAgain is
            // set.
            if (App.selectedrace4online.vaziat == 0)
            {
                Console.WriteLine("App.selectedrace4online.vaziat == 0");
                return;
            }
            if (App.selectedrace4online.vaziat == 2 && !RefreshAgain)
            {
                Console.WriteLine("App.selectedrace4online.vaziat == 2 And !RefreshAgain");
                return;
            }

            // TimerTicked routes the LoadResult call below through the bwTimer worker path, not a
            // direct fetch.
            TimerTicked = true;

            // The timer is disabled while loading and re-enabled only if the page is still shown;
            // this re-enabling is what schedules the next one-shot tick.
            if (RefreshTimer != null)
                RefreshTimer.Enabled = false;

            // On the TimerTicked path, LoadResult returns as soon as the worker has started. The
            // timer is therefore re-enabled almost at once, and the worker's completion handler
            // later disables and re-enables it around the actual reload.
            await LoadResult();
            if (RefreshTimer != null)
                if (!disappeared)
                    RefreshTimer.Enabled = true;
        }

        /// <summary>
        /// Runs every second from TimeTimer. It makes the status label blink while vaziat is 1 and
        /// rebuilds the elapsed-time text shown in lblZaman.
        /// </summary>
        private void OnTimeTimerElapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // A vaziat of 0 or 2 leaves both the label colors and the clock unchanged.
            if (App.selectedrace4online.vaziat == 0)
            {
                return;
            }
            if (App.selectedrace4online.vaziat == 2)
            {
                return;
            }

            // Each tick flips lblVaziatR between Green and DarkBlue, so the label blinks at
            // one-second steps. LoadResult resets it to DarkBlue.
            if (App.selectedrace4online.vaziat == 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (lblVaziatR.TextColor == Xamarin.Forms.Color.Green)
                    {
                        lblVaziatR.TextColor = Xamarin.Forms.Color.DarkBlue;
                    }
                    else
                    {
                        lblVaziatR.TextColor = Xamarin.Forms.Color.Green;
                    }
                });

            }

            // Any exception from building or posting the clock text is swallowed, so one bad tick
            // does not stop the timer.
            try
            {
                String timer = "";
                // The text is built on a worker task that is not awaited. When the posted lambda
                // below runs, timer may still be empty or hold only the prefix.
                Task.Run(() =>
                {
                    timer = Localization.Instance["usd_time"] + " ";
                    DateTime mabda = DateTime.Now;
                    try
                    {
                        // The start moment comes from the race's startdate and starttime. If they
                        // do not parse, now is used instead, so the span is about zero and the
                        // label shows 00 seconds.
                        mabda = DateTime.Parse(App.selectedrace4online.startdate + " " + App.selectedrace4online.starttime);
                    }
                    catch
                    {
                        mabda = DateTime.Now;
                    }
                    TimeSpan span = DateTime.Now - mabda;

                    // For mobile numbers starting with "07", App.defiqtime minutes are added to
                    // the current time before subtracting the start.
                    if (MyClass.vbStartsWith(App.Mobile, "07"))
                        span = DateTime.Now.AddMinutes(App.defiqtime) - mabda;

                    // Shows the largest non-zero unit and every smaller unit, each zero-padded. A
                    // span of 1 day, 2 h, 3 min and 4 s shows days, 02, 03 and 04. A span of 5 min
                    // 7 s shows only 05 and 07. A start in the future gives negative fields that
                    // fail every > 0 test, so only seconds are shown.
                    if (span.Days > 0)
                        timer += span.Days + Localization.Instance["day"] + " " + string.Format(@"{0:D2}", span.Hours) + Localization.Instance["hour"] + " " + string.Format(@"{0:D2}", span.Minutes) + Localization.Instance["min"] + " " + string.Format(@"{0:D2}", span.Seconds) + Localization.Instance["sec"];
                    else if (span.Days < 1 && span.Hours > 0)
                        timer += string.Format(@"{0:D2}", span.Hours) + Localization.Instance["hour"] + " " + string.Format(@"{0:D2}", span.Minutes) + Localization.Instance["min"] + " " + string.Format(@"{0:D2}", span.Seconds) + Localization.Instance["sec"];
                    else if (span.Days < 1 && span.Hours < 1 && span.Minutes > 0)
                        timer += string.Format(@"{0:D2}", span.Minutes) + Localization.Instance["min"] + " " + string.Format(@"{0:D2}", span.Seconds) + Localization.Instance["sec"];
                    else
                        timer += string.Format(@"{0:D2}", span.Seconds) + Localization.Instance["sec"];

                });

                // The guard keeps the previous label text when the worker task has not yet
                // finished writing more than the prefix.
                Device.BeginInvokeOnMainThread(() =>
            {
                if (MyClass.vbLength(timer) > 0 && timer != (Localization.Instance["usd_time"] + " "))
                {
                    lblZaman.Text = timer;
                }
            });
            }
            catch { }
        }

        /// <summary>
        /// Marks the page as gone and stops both timers. Queued timer callbacks and LoadResult
        /// check disappeared and then return without work. Clearing TimerTicked means the next load
        /// fetches directly instead of through bwTimer.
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

            Console.WriteLine("*****************OnDisappearing");
        }

        /// <summary>
        /// Stops both timers before the base back-button handling runs. Any exception from stopping
        /// is ignored, and the base result is returned unchanged.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Console.WriteLine("████ BACK ████");
            try { TimeTimer?.Stop(); } catch { }
            try { RefreshTimer?.Stop(); } catch { }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Resets the page to a fresh state on every appearance and on a retry. It shows the
        /// loading panel, loads results once, and only then starts the timers. The method is async
        /// void, so callers such as btnretry_Clicked continue before it finishes.
        /// </summary>
        protected async override void OnAppearing()
        {
            Console.WriteLine("RaceOnlineViewQ OnAppearing");
            base.OnAppearing();
            try
            {
                // Clears the per-visit flags and logs the start before any state is rebuilt.
                CancelMap = false;
                ShortLog(true);
                ShortLog(false, "RaceOnlineViewQ OnAppearing");

                disappeared = false;

                // Clears the images and sets ViewHelper.Draw to false. LoadResult only scrolls to
                // the selected pigeon while Draw is true.
                imgTeam.Source = null;
                imgPigeon.Source = null;

                ViewHelper.Draw = false;

                // The disk cache invalidation is started but not awaited, and it runs alongside
                // the rest of the setup.
                FFImageLoading.ImageService.Instance.InvalidateCacheAsync(FFImageLoading.Cache.CacheType.Disk);
                CrossMemory.Current.CollectGarbage();

                // Resets the team and pigeon image colors to "transparent" both on the controls
                // and in MyClass's static copies, so the two stay in step.
                ImgTeam.ImageColor = MyClass.imgTeamColorOnline = "transparent";
                ImgPigeon.ImageColor = MyClass.imgPigeonColorOnline = "transparent";
                MyClass.ImageMorabiThread = 1;
                MyClass.ImagePigeonThread = 1;

                // Layout is applied before the loading panel is shown, so the first visible frame
                // already has its final sizes.
                UpdateScreen();

                disappeared = false;
                TimerTicked = false;

                // Both timers are stopped while the page reloads. If they already exist from an
                // earlier appearance, they are restarted only after LoadResult completes below.
                if (TimeTimer != null)
                    TimeTimer.Enabled = false;

                if (RefreshTimer != null)
                    RefreshTimer.Enabled = false;

                ObjItemRefresh = null;
                ObjItemTime = null;

                // isfirsttime allows the one-time pigeon popup in LoadResult, and iRetry is reset
                // to 5.
                isfirsttime = true;
                iRetry = 5;
                Kill();
                BackPushed = false;
                InitServerOffset();

                sl_image.IsVisible = false;
                sl_info.IsVisible = true;
                btnLogout.IsVisible = false;

                // The loading panel hides the grid until bwTimer completes. This handler is added
                // on every call to OnAppearing and is not removed in this method.
                sl_loading.IsVisible = true;
                Console.WriteLine("LOADING TRUE");
                pnlGrid1.IsVisible = false;
                bwTimer.RunWorkerCompleted += delegate
                {
                    sl_loading.IsVisible = false;
                    Console.WriteLine("LOADING FALSE");
                    pnlGrid1.IsVisible = true;
                };

                // LoadCacheResult only makes sure the shared locker dictionaries exist, so the
                // later locker lookups in LoadResult find a dictionary.
                await LoadCacheResult();
                sl_info.IsVisible = false;
                sl_image.IsVisible = true;

                // The timers are created only once and then reused across appearances; their
                // handlers are attached only at creation.
                if (RefreshTimer == null)
                {
                    Console.WriteLine("RefreshTimer == null");
                    RefreshTimer = new System.Timers.Timer();
                    RefreshTimer.Elapsed += async (sender, e) => await Task.Run(() => OnRefreshTimerElapsed(sender, e));
                    // serverrefreshtime is in seconds, so 30 gives a 30000 ms interval.
                    RefreshTimer.Interval = (App.serverrefreshtime * 1000);
                    // One-shot: each refresh re-enables the timer when it finishes, so two reloads
                    // cannot overlap from this timer.
                    RefreshTimer.AutoReset = false;
                }

                // The clock timer repeats every second on its own. Each Elapsed event hands
                // OnTimeTimerElapsed to a new task.
                if (TimeTimer == null)
                {
                    Console.WriteLine("TimeTimer == null");
                    TimeTimer = new System.Timers.Timer();
                    TimeTimer.Elapsed += (sender, e) => Task.Run(() => OnTimeTimerElapsed(sender, e));
                    TimeTimer.Interval = 1000;
                    TimeTimer.AutoReset = true;
                }

                // The first load runs with TimerTicked false, so it fetches directly instead of
                // going through bwTimer.
                await LoadResult();

                // If the page disappeared during the load, the timers stay off.
                if (!disappeared)
                {
                    RefreshTimer.Enabled = true;
                    TimeTimer.Enabled = true;
                    Console.WriteLine("RefreshTimer.Enabled = TimeTimer.Enabled = True");
                }

                Console.WriteLine("RaceOnlineViewQ OnAppearing End");
            }
            catch (Exception exx)
            {
                ViewHelper.log("ViewOnlineRace3:OnAppearing:" + exx.Message);
            }

            // Runs even after an exception above, because it is outside the try. The ad view is
            // hidden only for serverid 16 and 27.
            if (App.serverid != 16 && App.serverid != 27)
            {
                AdSwipView.IsVisible = true;
            }
            else
            {
                AdSwipView.IsVisible = false;
            }
        }

        /// <summary>
        /// Sets isfirsttime and reruns the whole OnAppearing setup. That setup also sets
        /// isfirsttime, and the call is not awaited.
        /// </summary>
        void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            OnAppearing();
        }

        /// <summary>
        /// Loads race results and refreshes the page from them. When called after a timer tick, it
        /// instead starts bwTimer and reloads when the worker completes. A direct load fetches
        /// through MyClass.USP.GetRaceResultOnline3, resets the status label and scroll position,
        /// and restores the selected pigeon. It plays a sound after a fetch and reports the elapsed
        /// race time to the server in the background. Exceptions are logged, not thrown.
        /// </summary>
        private async Task LoadResult()
        {
            try
            {
                // Stops a load started before the page went away.
                if (disappeared)
                {
                    Console.WriteLine("LoadResult → disappeared");
                    return;
                }

                // This is the timer path: it attaches a completion handler, starts bwTimer, and
                // returns at once without fetching.
                if (TimerTicked == true)
                {
                    System.ComponentModel.RunWorkerCompletedEventHandler onCompleted = null;
                    // The handler removes itself first, so it runs once per worker run. It does
                    // nothing if the page has disappeared by then. Otherwise it shows the
                    // half-opaque, input-blocking overlay, reloads with RefreshTimer disabled, and
                    // then hides the overlay again. The nested LoadResult takes this branch again
                    // unless TimerTicked has been cleared by then.
                    onCompleted = async delegate
                    {
                        bwTimer.RunWorkerCompleted -= onCompleted;
                        if (disappeared)
                        {
                            return;
                        }
                        // bwtimerend is false while the worker runs and true once its completion
                        // handler continues.
                        bwtimerend = true;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (pnlLoading.Opacity == 0.0)
                            {
                                pnlLoading.Opacity = 0.5;
                                pnlLoading.InputTransparent = false;
                            }
                        });
                        // RefreshTimer is disabled during the nested reload and re-enabled only if
                        // the page is still shown.
                        if (RefreshTimer != null)
                            RefreshTimer.Enabled = false;

                        await LoadResult();

                        if (RefreshTimer != null)
                            if (!disappeared)
                                RefreshTimer.Enabled = true;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            pnlLoading.Opacity = 0.0;
                            pnlLoading.InputTransparent = true;
                        });
                    };
                    bwTimer.RunWorkerCompleted += onCompleted;
                    bwtimerend = false;
                    bwTimer.RunWorkerAsync();
                    return;
                }

                Console.WriteLine("PigeonListQ - LoadResult START");
                sl_phelp.IsVisible = false;
                bwItemLock.RunWorkerCompleted += delegate
                {

                };
                // iRefreshCount ends at 1 when the fetch runs in the ShoutPosition1 < 2 branch or
                // with no ObjItemRefresh, and at 0 otherwise. Only a value of 1 plays the update
                // sound below.
                MyClass.iMorghChecked5 = 0;
                Int32 iRefreshCount = 0;
                // Only this branch catches fetch errors locally. In the other branches a fetch
                // error goes to the outer catch, which skips the rest of the method.
                if (ShoutPosition1 < 2)
                {
                    iRefreshCount = iRefreshCount + 1;
                    try
                    {
                        MyClass.SP.TimeInit();
                        await MyClass.USP.GetRaceResultOnline3();
                        MyClass.SP.TimeLapse("LoadResult GetRaceResultOnlineQ");
                    }
                    catch (Exception ex)
                    {
                        ViewHelper.log("ViewOnlineRace3:OnAppearing:109:" + ex.Message);
                    }
                }
                else
                {
                    iRefreshCount = iRefreshCount + 0;

                    // ObjItemRefresh is already null here, so the check after the await scrolls
                    // only if ObjItemRefresh was assigned while the fetch ran.
                    if (ObjItemRefresh == null)
                    {
                        iRefreshCount = 1;
                        ObjItemRefresh = null;
                        MyClass.SP.TimeInit();
                        await MyClass.USP.GetRaceResultOnline3();

                        MyClass.SP.TimeLapse("LoadResult GetRaceResultOnlineQ");
                        if (ObjItemRefresh != null)
                            YarangehList5.ScrollTo(ObjItemRefresh, position: ScrollToPosition.Center, animated: false);
                    }
                    else
                    {
                        // With an item already remembered, the page refetches and scrolls back to
                        // that item. This branch leaves iRefreshCount at 0, so no sound plays.
                        MyClass.SP.TimeInit();
                        await MyClass.USP.GetRaceResultOnline3();

                        MyClass.SP.TimeLapse("LoadResult GetRaceResultOnlineQ");
                        InMorghnama = true;

                        if (ObjItemRefresh != null)
                            YarangehList5.ScrollTo(ObjItemRefresh, position: ScrollToPosition.Center, animated: false);
                    }
                }

                // isRace records whether the selected race's date matches MyClass.Mobile3.
                isRace = (MyClass.blnStrComp(App.selectedrace3online.racedate, MyClass.Mobile3));
                NoTimeout = false;


                cmdMorghSort1.Text = Localization.Instance["getpigeon"] + " " + MyClass.SP.clsPassedTime.Elapsed.ToString();
                // Not awaited: the team image and the map refresh are queued on the main thread
                // while this method continues. The cache validity comes from the "cachedays"
                // localization entry, read as a whole number of days.
                Device.InvokeOnMainThreadAsync(() =>
                {
                    imgTeam.Source = new UriImageSource { Uri = new Uri(App.ServerImageFolder + "/team/" + MyClass.imgTeamColorOnline + ".jpg"), CachingEnabled = true, CacheValidity = TimeSpan.FromDays(int.Parse(Localization.Instance["cachedays"])) };
                    imgMap_Tapped();
                });
                // Runs once after each appearance, and only when serverid is 27 and yarangistatus
                // is "1". It opens the pigeon popup, then waits 2.5 s before continuing.
                if (isfirsttime && App.serverid != 16 && App.serverid == 27 && App.selectedrace4online.yarangistatus == "1")
                {
                    isfirsttime = false;
                    Device.InvokeOnMainThreadAsync(() =>
                    {
                        try
                        {
                            imgPigeon_Tapped();
                        }
                        catch { }
                    });
                    await Task.Delay(2500);
                }

                // Not awaited, so this task's write to iMorghChecked5 can happen before or after
                // the assignment further down in this method.
                Task.Run(() =>
                {
                    MyClass.PCount = html_onlinerace.pcount;
                    MyClass.LCount = html_onlinerace.lcount;
                    // Rounds the pigeon count up to a multiple of 100. For example, 250 gives 2,
                    // the remainder 50 adds 1, and the result is 300. A count of 200 stays at 200,
                    // and 0 stays at 0.
                    MyClass.Counter = (int)System.Math.Floor((double)(html_onlinerace.pcount / 100));
                    if (MyClass.PCount % 100 > 0)
                    {
                        MyClass.Counter += 1;
                    }
                    MyClass.Counter = MyClass.Counter * 100;
                    MyClass.TCount = html_onlinerace.teamcount;

                    MyClass.SortType = 1;
                    // If the remembered locker item (id Sortinglocker, key SortinglockerKey) is in
                    // list4locker, the list scrolls to it on the main thread. Its index is then
                    // stored in iMorghChecked5.
                    if (PigeonList.GetItemIndexInList(MyClass.list4locker, new PigeonListOnlineItem() { id = MyClass.Sortinglocker, morghnomreferadi = MyClass.SortinglockerKey }) != -1)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            YarangehList5.Unfocus();
                            sl_unfocuser.Unfocus();
                            PigeonList.ScrollOnlineViewItemPositionTo(MyClass.list4locker, new PigeonListOnlineItem() { id = MyClass.Sortinglocker, morghnomreferadi = MyClass.SortinglockerKey }, YarangehList5);
                        });
                        MyClass.iMorghChecked5 = PigeonList.GetItemIndexInList(MyClass.list4locker, new PigeonListOnlineItem() { id = MyClass.Sortinglocker, morghnomreferadi = MyClass.SortinglockerKey });

                    }
                });

                Console.WriteLine("YarangehList5.SelectedItem = null");
                try
                {
                    // InMorghnama is set before the selection is cleared. A failure to clear the
                    // selection is ignored.
                    InMorghnama = true;
                    YarangehList5.SelectedItem = null;
                }
                catch
                { }
                Console.WriteLine("YarangehList5.SelectedItem = null END");

                // Restores the status label's green background and DarkBlue text. This DarkBlue is
                // the starting color that OnTimeTimerElapsed blinks from.
                lblVaziatR.BackgroundColor = Xamarin.Forms.Color.FromHex("#44FF44");
                lblVaziatR.TextColor = Xamarin.Forms.Color.DarkBlue;
                if (MyClass.selectedRaceRecord != null)
                    lblVaziatR.Text = MyClass.selectedRaceRecord.chakavi;
                else
                    lblVaziatR.Text = "";

                Console.WriteLine("imgMap:" + ViewHelper.Draw);

                // Looks up the popup's pigeon again in the fresh list, matching on racedate, user
                // and palan. A palan of "0" skips the lookup.
                PigeonListByte pigeonList = MyClass.PigeonList5;
                int iPLi = -1;
                if (App.selectedpigeonpop.palan != "0")
                {
                    iPLi = pigeonList.GetItemIndexInList(App.selectedpigeonpop.racedate, App.selectedpigeonpop.user, App.selectedpigeonpop.palan);
                    if (iPLi != -1)
                    {
                        MyClass.save_old_moragh_regional = App.selectedpigeonpop.moragh_regional;
                        // The popup item is replaced by the fresh list entry, but moragh_regional
                        // is carried over from the old item.
                        App.selectedpigeonpop = (PigeonListOnlineItem)pigeonList.Item[iPLi];
                        App.selectedpigeonpop.moragh_regional = MyClass.save_old_moragh_regional;
                    }
                }
                // A pigeon found in the list gives a 1-based position: overallplace if it is not
                // "0", else plate, else its list index plus 1. For example, with both set to "0"
                // and index 4, the position is 5. A value that is not a number makes
                // Convert.ToInt32 throw, and the outer catch then skips the rest of the method.
                if (iPLi != -1)
                {
                    int iplc = -1;
                    if (App.selectedpigeonpop.overallplace != "0")
                        iplc = Convert.ToInt32(App.selectedpigeonpop.overallplace);
                    else if (App.selectedpigeonpop.plate != "0")
                        iplc = Convert.ToInt32(App.selectedpigeonpop.plate);
                    else
                        iplc = iPLi + 1;
                    // SelectedTKey is added to the position, and the list is scrolled to the
                    // result.
                    MyClass.iMorghChecked5 = iplc + SelectedTKey;

                    // This rounds down, unlike the round-up above. For example, a position of 257
                    // gives a Counter of 200.
                    MyClass.Counter = (int)((iplc / 100));
                    MyClass.Counter = (MyClass.Counter * 100);
                    // Scrolls only while ViewHelper.Draw is true. If scrolling to the item fails,
                    // the list scrolls to the top instead.
                    if (ViewHelper.Draw)
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                InMorghnama = true;
                                YarangehList5.ScrollTo(MyClass.iMorghChecked5, position: ScrollToPosition.Center, animated: false);
                                Console.WriteLine("ScrollTo: " + MyClass.iMorghChecked5);
                            }
                            catch (Exception exx)
                            {
                                Console.WriteLine("ScrollTo: (" + MyClass.iMorghChecked5 + ") " + exx.Message);
                                YarangehList5.ScrollTo(0, position: ScrollToPosition.Center);
                            }
                        });
                }
                else
                {
                    // With no pigeon found and nothing remembered to refresh, the list scrolls to
                    // the top.
                    if (ObjItemRefresh == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                InMorghnama = true;
                                YarangehList5.ScrollTo(0, position: ScrollToPosition.Center);
                                Console.WriteLine("ScrollTo: 0");
                            }
                            catch { }
                        });
                    }
                }

                GoToFirst = true;
                NoTimeout = true;
                m_autoevent = null;
                // With DoThread1Online set, both record thread flags are cleared and Record_Read
                // runs here. Otherwise only Record_Read_ThreadStart is set.
                if (MyClass.DoThread1Online == true)
                {
                    MyClass.Record_Read_ThreadStart = false;
                    MyClass.Record_WriteThreadStart = false;
                    MyClass.Record_Read();
                }
                else
                {
                    MyClass.Record_Read_ThreadStart = true;

                }
                // The update sound plays only when this call fetched through a path that set
                // iRefreshCount to 1.
                if (iRefreshCount > 0)
                {
                    Plugin.SimpleAudioPlayer.ISimpleAudioPlayer player = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Current;
                    player.Stop();
                    player.Load("update.ogg");
                    player.Play();
                }
                LastRaceTime = DateTime.Now;
                ShortLogEnd();
                ShortLog(false, "****************** RaceOnlineViewQ LOADED ******************");

                // Reports the elapsed race time to the server on a worker task. All errors are
                // swallowed, and it is skipped once the selected record has an o_chip_start above
                // 0.
                Task.Run(() =>
                {

                    try
                    {
                        if (MyClass.selectedRaceRecord != null)
                            if (MyClass.selectedRaceRecord.o_chip_start > 0)
                                return;

                        String StartTime = String.Format("{0:HH:mm:ss}", DateTime.Now);
                        Console.WriteLine("četňņšîŕðňaŕŕŕŕ " + StartTime);
                        // An empty startdate is replaced with today's date on the shared race
                        // object, so the clock in OnTimeTimerElapsed reads the same value from
                        // then on.
                        if (App.selectedrace4online.startdate == "")
                        {
                            App.selectedrace4online.startdate = String.Format("{0:yyyy/MM/dd}", DateTime.Now);
                        }


                        // The span uses the same start moment and "07" adjustment as
                        // OnTimeTimerElapsed. Here a parse failure is not replaced with now; it
                        // ends this task quietly.
                        TimeSpan span = DateTime.Now - DateTime.Parse(App.selectedrace4online.startdate + " " + App.selectedrace4online.starttime);
                        if (MyClass.vbStartsWith(App.Mobile, "07"))
                            span = DateTime.Now.AddMinutes(App.defiqtime) - DateTime.Parse(App.selectedrace4online.startdate + " " + App.selectedrace4online.starttime);

                        HttpClient hc = new HttpClient();
                        // Blocks this worker thread on the request. The current time and the
                        // encoded BaresiganId, Mobile and total seconds are sent as query values
                        // to the server's clock page.
                        HttpResponseMessage hrm = MyClass.RetryGetAsync(hc, App.StartServerWebSite + "/Chip/pchip/clock.php?t=" + StartTime + "&u=" + System.Net.WebUtility.UrlEncode(MyClass.BaresiganId + "%" + MyClass.Mobile + "%" + span.TotalSeconds), 1, 1000).Result;
                        // The response is not used beyond its status code, and both outcomes end
                        // the task.
                        if (hrm.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            return;
                        }
                    }
                    catch
                    {

                    }
                });

                Console.WriteLine("RaceOnlineViewQ LoadResult END");
            }
            catch (Exception ex)
            {
                ViewHelper.log("ViewOnlineRace3:OnAppearing:110:" + ex.Message);
            }
        }

        /// <summary>
        /// Has no await, so it runs synchronously. It creates any of the three shared locker
        /// dictionaries that are still null and leaves existing ones, with their contents,
        /// unchanged.
        /// </summary>
        private async Task LoadCacheResult()
        {
            try
            {
                if (MyClass.list2locker == null)
                {
                    MyClass.list2locker = new OrderedDictionary();
                }
                if (MyClass.list3locker == null)
                {
                    MyClass.list3locker = new OrderedDictionary();
                }
                if (MyClass.list4locker == null)
                {
                    MyClass.list4locker = new OrderedDictionary();
                }
            }
            catch (Exception ex)
            {
                ViewHelper.log("ViewOnlineRace3:OnAppearing:112:" + ex.Message);
            }
        }
    }
}

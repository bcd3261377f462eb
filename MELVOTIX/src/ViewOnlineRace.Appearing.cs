/*
 * Runs one-time setup when the page first appears and, on every appearance, resumes any timers
 * created earlier. Setup branches on the selected race's vaziat value. At 0 it shows the
 * not-started text, loads info and opens tab 1, and creates no timers. Otherwise it loads the
 * cached result, cached maghammorabian and cached info in sequence, then starts a one-second time
 * timer and a two-second refresh timer. changeTAB switches among three tabs by resetting every
 * header and panel, highlighting the chosen one and scrolling the view back to the top.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class ViewOnlineRace : ContentPage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Timers already created by an earlier appearance are re-enabled here rather than
            // recreated.
            disappeared = false;
            if (TimeTimer != null)
            {
                TimeTimer.Enabled = true;
            }
            if (RefreshTimer != null)
            {
                RefreshTimer.Enabled = true;
            }
            // After the first appearance, nothing below runs again.
            if (!isfirsttime)
            {
                return;
            }
            isfirsttime = false;
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
            if (App.selectedrace4online.vaziat == 0)
            {
                lblZaman.Text = Localization.Instance["race_is_not_started"];
                slRefresh.IsVisible = false;
                lblZaman.TextColor = Color.DarkRed;
                // If LoadCachedInfo returns 1, tab 1 is shown first with the cached content and
                // fresh info loads one second later. Otherwise info loads before the tab is shown.
                // changeTAB is not awaited.
                if (await LoadCachedInfo() == 1)
                {
                    changeTAB(1);
                    await Task.Delay(1000);
                    await LoadInfo();
                }
                else
                {
                    await LoadInfo();
                    changeTAB(1);
                }
                // No timers exist on this path, so later appearances have nothing to resume.
                return;
            }

            if (App.selectedrace4online.vaziat == 1)
            {
                lblZaman.Text = Localization.Instance["race_is_runing"];
            }
            else if (App.selectedrace4online.vaziat == 2)
            {
                // Only status 2 sets RefreshAgain and hides the refresh area. A status other than
                // 1 or 2 leaves the label text unchanged.
                RefreshAgain = true;
                lblZaman.Text = Localization.Instance["rac_is_end"];
                slRefresh.IsVisible = false;
                lblZaman.TextColor = Color.DarkRed;
            }

            await LoadCacheResult();
            await LoadCachedMaghamMorabian();
            await LoadCachedInfo();
            try
            {
                // Any exception from creating or starting either timer is swallowed.
                TimeTimer = new System.Timers.Timer(1000.0);
                TimeTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimeTimerElapsed);
                TimeTimer.Start();
            }
            catch
            {
            }

            // When ItsCached is true, the refresh timer starts two seconds later.
            if (ItsCached)
            {
                await Task.Delay(2000);
            }
            try
            {
                RefreshTimer = new System.Timers.Timer(2000.0);
                RefreshTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnRefreshTimerElapsed);
                RefreshTimer.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns 0 on every path. For example, changeTAB(1) while LocalTab is already 1 returns
        /// at once without scrolling.
        /// </summary>
        private async Task<int> changeTAB(int iiTab)
        {
            try
            {
                if (iiTab == LocalTab)
                {
                    return 0;
                }
                // Only indices 0, 1 and 2 are accepted; others leave the current tab unchanged.
                if (iiTab < 0 || iiTab > 2)
                {
                    return 0;
                }

                // Resetting all three headers and panels first ensures that exactly one tab ends
                // up highlighted and visible.
                LocalTab = iiTab;
                btnResult.TextColor = Color.Black;
                tabtitlerun.BackgroundColor = Color.LightGray;
                tabResult.IsVisible = false;
                btnInfo.TextColor = Color.Black;
                tabtitlenext.BackgroundColor = Color.LightGray;
                tabInfo.IsVisible = false;
                btnMorabian.TextColor = Color.Black;
                tabtitleend.BackgroundColor = Color.LightGray;
                tabMorabian.IsVisible = false;

                if (LocalTab == 0)
                {
                    lblTitle.MaxLines = 1;
                    lblTitle.Text = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe;
                    // On the results tab the up/down controls appear only when pigeonCounter
                    // exceeds 100. A count of 101 shows them; a count of 100 hides them.
                    if (pigeonCounter > 100)
                    {
                        slUpDown.IsVisible = true;
                    }
                    else
                    {
                        slUpDown.IsVisible = false;
                    }
                    btnResult.TextColor = Color.White;
                    tabtitlerun.BackgroundColor = Color.DarkBlue;
                    tabResult.IsVisible = true;
                }
                else if (LocalTab == 1)
                {
                    lblTitle.MaxLines = 1;
                    lblTitle.Text = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe;
                    slUpDown.IsVisible = false;
                    btnInfo.TextColor = Color.White;
                    tabtitlenext.BackgroundColor = Color.DarkBlue;
                    tabInfo.IsVisible = true;
                }
                else if (LocalTab == 2)
                {
                    // Tab 2 allows two title lines, because it appends namebashga on a new line.
                    lblTitle.MaxLines = 2;
                    lblTitle.Text = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe + Environment.NewLine + Localization.Instance["bashgah"] + " " + App.selectedrace4online.namebashga;
                    slUpDown.IsVisible = false;
                    btnMorabian.TextColor = Color.White;
                    tabtitleend.BackgroundColor = Color.DarkBlue;
                    tabMorabian.IsVisible = true;
                }

                try
                {
                    // Jumps to the top without animation, and scroll failures are ignored.
                    await xpart_view.ScrollToAsync(0.0, 0.0, false);
                }
                catch
                {
                }
            }
            catch
            {
            }
            return 0;
        }
    }
}

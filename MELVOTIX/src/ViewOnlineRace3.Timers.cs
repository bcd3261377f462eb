using System;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;

namespace MELVOTIX
{
    public partial class ViewOnlineRace3 : ContentPage
    {
        /// <summary>
        /// Loading runs only on the first appearance. Later appearances just re-enable the timers.
        /// </summary>
        bool isfirsttime = true;
        bool disappeared = false;
        System.Timers.Timer TimeTimer;
        System.Timers.Timer RefreshTimer;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            disappeared = false;
            // Resumes timers that OnDisappearing paused without disposing them.
            if (TimeTimer != null)
            {
                TimeTimer.Enabled = true;
            }
            if (RefreshTimer != null)
            {
                RefreshTimer.Enabled = true;
            }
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
                // With a cache hit, the info tab shows at once and is refreshed after 1 s. Without
                // one, the tab switch waits for LoadInfo.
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
                // For vaziat 0 this returns before any timer is created.
                return;
            }

            if (App.selectedrace4online.vaziat == 1)
            {
                lblZaman.Text = Localization.Instance["race_is_runing"];
            }
            else if (App.selectedrace4online.vaziat == 2)
            {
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
                TimeTimer = new System.Timers.Timer(1000.0);
                TimeTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimeTimerElapsed);
                TimeTimer.Start();
            }
            catch
            {
            }

            // When cached data was loaded, the refresh timer starts 2 s later.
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
        /// The timer is disabled while LoadResult runs, so ticks cannot overlap. It is re-enabled
        /// only if the page is still shown.
        /// </summary>
        private async void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (disappeared) return;
            // Skips the tick unless the checkbox is ticked or RefreshAgain is set.
            if (!(bool)cbxRefresh.IsChecked && RefreshAgain == false)
            {
                return;
            }
            if (App.selectedrace4online.vaziat == 0)
            {
                return;
            }
            // For vaziat 2, ticks refresh only while RefreshAgain is set.
            if (App.selectedrace4online.vaziat == 2 && RefreshAgain == false)
            {
                return;
            }
            TimerTicked = true;
            if (RefreshTimer != null) RefreshTimer.Enabled = false;
            await LoadResult();
            if (RefreshTimer != null) if (!disappeared) RefreshTimer.Enabled = true;
        }

        private void OnTimeTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Only vaziat 1 updates the clock. The update is marshalled to the main thread because
            // System.Timers raises Elapsed on a pool thread.
            if (App.selectedrace4online.vaziat == 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ToggleStateColor();
                    ShowElapsedTime();
                });
            }
        }

        /// <summary>
        /// The timers are disabled, not disposed, so OnAppearing can resume them.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            disappeared = true;
            TimerTicked = false;
            if (TimeTimer != null) TimeTimer.Enabled = false;
            if (RefreshTimer != null) RefreshTimer.Enabled = false;
        }

        /// <summary>
        /// The back button stops both timers before the page leaves.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try { TimeTimer?.Stop(); } catch { }
            try { RefreshTimer?.Stop(); } catch { }
            return base.OnBackButtonPressed();
        }
    }
}

using System;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class ViewOnlineMajma3 : ContentPage
    {
        /// <summary>
        /// Runs on every appearance. The loads and the timer creation happen only on the first one.
        /// </summary>
        private async void ViewOnlineMajma3_Appearing(object sender, EventArgs e)
        {
            LoadSession();
            disappeared = false;
            // Timers exist only after a first appearance with vaziat other than 0. Until then
            // these are null and nothing is resumed.
            if (TimeTimer != null) TimeTimer.Enabled = true;
            if (RefreshTimer != null) RefreshTimer.Enabled = true;

            if (isfirsttime)
            {
                // Cleared before the first await, so an Appearing raised again while the loads
                // below are still running skips this setup instead of repeating it.
                isfirsttime = false;
                ai1.IsVisible = false;
                part_retry.IsVisible = false;
                part_view.IsVisible = true;

                if (App.selectedmajma4online.vaziat == 0)
                {
                    lblZaman.Text = Localization.Instance["maj_not_str_ed"];
                    slRefresh.IsVisible = false;
                    lblZaman.TextColor = Color.DarkRed;

                    // A cache hit (1) shows the info tab at once and fetches fresh data a second
                    // later. With no cache, the tab is switched only after the server load
                    // finishes.
                    var onload = await LoadCachedInfo();
                    if (onload == 1)
                    {
                        // Not awaited. changeTAB runs synchronously up to its scroll call, and the
                        // rest finishes after this line moves on.
                        changeTAB(1);
                        await Task.Delay(1000);
                        var onload1 = await LoadInfo();
                    }
                    else
                    {
                        var onload1 = await LoadInfo();
                        changeTAB(1);
                    }
                }
                else
                {
                    if (App.selectedmajma4online.vaziat == 1)
                    {
                        lblZaman.Text = Localization.Instance["maj_is_run_ing"];
                    }
                    else if (App.selectedmajma4online.vaziat == 2)
                    {
                        RefreshAgain = true;
                        lblZaman.Text = Localization.Instance["maj_is_fin_ed"];
                        slRefresh.IsVisible = false;
                        lblZaman.TextColor = Color.DarkRed;
                    }

                    await LoadResultAsync();
                    var onload2 = await LoadCachedMaghamMorabian();
                    var onload1 = await LoadCachedInfo();

                    try
                    {
                        // System.Timers.Timer raises Elapsed on a thread-pool thread, so the
                        // handlers must move any UI work to the main thread themselves.
                        TimeTimer = new System.Timers.Timer(1000);
                        TimeTimer.Elapsed += OnTimeTimerElapsed;
                        TimeTimer.Start();
                    }
                    catch { }

                    if (ItsCached)
                    {
                        await Task.Delay(2000);
                    }

                    try
                    {
                        RefreshTimer = new System.Timers.Timer(2000);
                        RefreshTimer.Elapsed += OnRefreshTimerElapsed;
                        RefreshTimer.Start();
                    }
                    catch { }
                }
            }
        }

        private async Task<int> changeTAB(int iiTab = 0)
        {
            try
            {
                // Reselecting the current tab, or passing a value outside 0 to 2, changes nothing,
                // including the scroll position.
                if (LocalTab == iiTab) return 0;
                if (iiTab < 0 || iiTab > 2) return 0;
                LocalTab = iiTab;

                // Every tab is reset to the inactive look before the selected one is highlighted.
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
                    lblTitle.Text = Localization.Instance["majma"] + " " + App.selectedmajma4online.name;
                    // The up/down controls appear only on the results tab, and only when
                    // pigeonCounter is above 100.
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
                    lblTitle.Text = Localization.Instance["majma"] + " " + App.selectedmajma4online.name;
                    slUpDown.IsVisible = false;

                    btnInfo.TextColor = Color.White;
                    tabtitlenext.BackgroundColor = Color.DarkBlue;
                    tabInfo.IsVisible = true;
                }
                else if (LocalTab == 2)
                {
                    lblTitle.MaxLines = 1;
                    lblTitle.Text = Localization.Instance["majma"] + " " + App.selectedmajma4online.name;
                    slUpDown.IsVisible = false;

                    btnMorabian.TextColor = Color.White;
                    tabtitleend.BackgroundColor = Color.DarkBlue;
                    tabMorabian.IsVisible = true;
                }

                try { await xpart_view.ScrollToAsync(0, 0, false); } catch { }
            }
            catch { }

            return 0;
        }
    }
}

/*
 * Switches the page among three tabs (run, next, end). Outside the first load, it rejects a
 * repeated, out-of-range or too-quick selection, then resets all three headers and panels,
 * highlights and shows the chosen one, and reloads the list data.
 */
using Plugin.SimpleAudioPlayer;
using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class ClubRaceList : ContentPage
    {
        public async Task<int> changeTAB(int iiTab, Boolean iiIsFirstLoad = false)
        {
            // The first load skips every guard, so the initial tab is drawn even when it equals
            // LocalTab.
            if (!iiIsFirstLoad)
            {
                // Cleared before the guards, so even a rejected selection leaves the page unbound.
                this.BindingContext = null;
                if (iiTab == this.LocalTab) return 0;
                if (iiTab < 0 || iiTab > 2) return 0;
                // The timestamp updates on each call that reaches here, so with taps 600 ms apart
                // the second is dropped and restarts the one-second window.
                TimeSpan ts1 = System.DateTime.Now - this.LastTabSelectDatetime;
                this.LastTabSelectDatetime = System.DateTime.Now;
                if (ts1.TotalMilliseconds < 1000) return 0;
            }
            this.LocalTab = iiTab;
            // Every tab is reset to unselected first, so no earlier highlight survives.
            this.btnrun.TextColor = Color.Black;
            this.tabtitlerun.BackgroundColor = Color.LightGray;
            this.tabrun.IsVisible = false;
            this.btnnext.TextColor = Color.Black;
            this.tabtitlenext.BackgroundColor = Color.LightGray;
            this.tabnext.IsVisible = false;
            this.btnend.TextColor = Color.Black;
            this.tabtitleend.BackgroundColor = Color.LightGray;
            this.tabend.IsVisible = false;
            if (this.LocalTab == 0)
            {
                this.btnrun.TextColor = Color.White;
                this.tabtitlerun.BackgroundColor = Color.DarkBlue;
                this.tabrun.IsVisible = true;
            }
            else if (this.LocalTab == 1)
            {
                this.btnnext.TextColor = Color.White;
                this.tabtitlenext.BackgroundColor = Color.DarkBlue;
                this.tabnext.IsVisible = true;
            }
            else if (this.LocalTab == 2)
            {
                this.btnend.TextColor = Color.White;
                this.tabtitleend.BackgroundColor = Color.DarkBlue;
                this.tabend.IsVisible = true;
            }
            if (await LoadCachedList()) await Task.Delay(2000); //ローディングスピードよりもLoadListが速completeする為、タイミングを狂わさない小細工
            await LoadList();
            // The result is 0 on every path.
            return 0;
        }
    }
}

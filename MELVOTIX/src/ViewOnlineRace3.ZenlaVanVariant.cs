/*
 * Part of a race page that loads race data from a local offline cache and from a web service,
 * fills the result and trainer lists, and polls for updates with two System.Timers timers.
 * OnAppearing does one-time setup on the first appearance: it takes one path when vaziat is 0
 * (cached info, then a server fetch) and another path otherwise (cached results and trainers, then
 * cached info), and then starts a one-second TimeTimer and a two-second RefreshTimer.
 * OnRefreshTimerElapsed unhooks itself while it works and rehooks in finally. It tears down both
 * timers and pops the page when the update-age check returns 1. Shared race state lives in static
 * App fields that these methods read and overwrite.
 */
using ExtensionLibrary;
using FFImageLoading.Svg.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineRace3 : ContentPage
    {

        /// <summary>
        /// Returns 1 and overwrites App.selectedrace4online only when the cache returns an entry
        /// for "selectedrace4online". A missing entry or any exception yields 0. OnAppearing uses
        /// the 1 to set ItsCached.
        /// </summary>
        public async Task<int> LoadCachedInfo()
        {
            try
            {
                var tmpdata = await AppData.GetCachedMessageOfflineFromDatabase(WebServiceUrl.DonwloadInfoOfflineConst, "selectedrace4online", false);
                if (tmpdata != null)
                {
                    App.selectedrace4online = tmpdata;
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Rebuilds morabian from a cached comma-separated id list, mapping each id to the matching
        /// entry of App.OneRace4online.maghams_list. It returns 0 whether or not anything was
        /// loaded.
        /// </summary>
        public async Task<int> LoadCachedMaghamMorabian()
        {
            try
            {
                var tmpdata = await AppData.GetCachedMessageOfflineFromDatabase(WebServiceUrl.DonwloadInfoOfflineConst, "selectedraceMaghaminfo", true);
                if (tmpdata != null)
                {
                    morabian.Clear();
                    var maghams = new List<Race4MaghamsDownload>();
                    if (!string.IsNullOrEmpty(tmpdata.maghams))
                    {
                        string[] maghamlistarr;

                        // Both branches give the same ids: "17" becomes ["17"], and "17,,23"
                        // becomes ["17","23"] because empty entries are removed.
                        if (tmpdata.maghams.Contains(","))
                        {
                            maghamlistarr = tmpdata.maghams.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else
                        {
                            maghamlistarr = new string[1] { tmpdata.maghams };
                        }

                        foreach (var maghamidstr in maghamlistarr)
                        {
                            // A non-numeric entry makes long.Parse throw. The catch then ends the
                            // method after morabian was cleared, and the list's ItemsSource is
                            // left as it was.
                            var maghamId = long.Parse(maghamidstr);
                            // Ids with no match are skipped. SingleOrDefault throws if two list
                            // entries share the id, which also lands in the catch.
                            var maghamitem = App.OneRace4online.maghams_list.Where(w => w.idmaghamkarbaran == maghamId).SingleOrDefault();
                            if (maghamitem != null)
                            {
                                maghams.Add(maghamitem);
                            }
                        }
                    }
                    morabian.Add(new Race4MaghamKarbaranTasvoiri
                    {
                        maghams = maghams,

                    });
                    lstsMorabian.ItemsSource = morabian.FirstOrDefault().maghams;
                    // Each row is given 110 units, so three trainers request a height of 330.
                    lstsMorabian.HeightRequest = maghams.Count() * 110;
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        public async Task<int> LoadCacheResult()
        {
            try
            {
                var tmpdata = await AppData.GetCachedMessageOfflineFromDatabase(WebServiceUrl.DonwloadInfoOfflineConst, "selectedrace4onlineResult", true);
                if (tmpdata != null)
                {
                    App.OneRace4onlineResult = tmpdata;
                    // Keeps the filter chain below from running on a null list.
                    if (App.OneRace4onlineResult.pigeons == null)
                    {
                        App.OneRace4onlineResult.pigeons = new List<MELVOTIX.Race4PigeonResult>();
                    }
                    // Keeps pigeons whose com is set and whose ss is neither "0/0" nor "0/1". It
                    // orders them by radif, with null sorting as 0, and keeps only those whose com
                    // equals idclubpart of the first App.pigeonsklist entry. An empty pigeonsklist
                    // throws here and the method returns 0.
                    var pigeonlist = App.OneRace4onlineResult.pigeons.Where(w => w.com != null).Where(w => w.ss != "0/0" && w.ss != "0/1").OrderBy(o => o.radif ?? 0).Where(w => (int)w.com == App.pigeonsklist[0].idclubpart).ToList().DeepCopy();
                    updatePigeonTables(pigeonlist);
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Does nothing when App.isjustonline is set. Otherwise it posts idrace4 as a form field
        /// with the APIKEY header. On a success status it returns 1 with App.selectedrace4online
        /// replaced; a non-success status returns 0 without any alert.
        /// </summary>
        public async Task<int> LoadInfo()
        {
            try
            {
                if (App.isjustonline)
                    return 0;
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("idrace4", App.selectedrace4online.idrace4.ToString());
                HttpContent cnt = new FormUrlEncodedContent(dict);
                cnt.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                cnt.Headers.Add("APIKEY", App.AccountInfo.APIKEY);
                // The TimeSpan arguments are days, hours, minutes, seconds and milliseconds, so
                // this is a two-minute timeout.
                App.HttpClient.Timeout = new TimeSpan(0, 0, 2, 0, 0);
                var message = await App.HttpClient.PostAsync(WebServiceUrl.DownloadOneRace4online, cnt);

                if (message.IsSuccessStatusCode)
                {
                    var mes = await message.Content.ReadAsStringAsync();
                    // System.Text.Json matches property names case-sensitively by default, so JSON
                    // names must match Race4Download exactly.
                    App.selectedrace4online = JsonSerializer.Deserialize<Race4Download>(mes);
                    return 1;
                }

                return 0;

            }
            catch(Exception ex)
            {
                // A result of 0 shows the server-connection alert. Any other result shows the
                // disconnection alert only when the device lacks internet access, and otherwise
                // shows nothing.
                var co = MELVOTIX.AccountSetting.CheckIsLastCommunicationMoreThanLimit();
                if (co == 0)
                {
                    await Application.Current.MainPage.DisplayAlert(Localization.Instance["FileMessage"], Localization.Instance["Error_In_Connection_To_Server_ForMainSetting"], Localization.Instance["FileOk"]);

                }
                else
                {
                    if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                    {
                        await Application.Current.MainPage.DisplayAlert(Localization.Instance["FileMessage"], Localization.Instance["Disconnected_From_Internet"], Localization.Instance["FileOk"]);
                    }

                }
                return 0;
            }

        }
        /// <summary>
        /// Both timers raise Elapsed on a thread-pool thread, so this handler can overlap a tick or
        /// the page's own calls.
        /// </summary>
        private async void OnRefreshTimerElapsed(object source, ElapsedEventArgs e)
        {
            try
            {
                if (RefreshTimer != null)
                {
                    // Disabling and unhooking keeps a later tick from starting a second run while
                    // this one is still awaiting network work. The finally block restores both.
                    RefreshTimer.Enabled = false;
                    RefreshTimer.Elapsed -= OnRefreshTimerElapsed;
                }

                if (App.selectedrace4online != null)
                {
                    // Once vaziat is 2, the flag is set again on every tick, so every later tick
                    // first waits five seconds. OnAppearing also sets it for an ended race, so the
                    // first tick waits too.
                    if (RefreshAgain)
                    {
                        RefreshAgain = false;
                        await Task.Delay(5000);
                    }
                    if (App.selectedrace4online.vaziat == 2)
                    {
                        RefreshAgain = true;
                    }

                    // With LStable set, vaziat 0 refreshes through LoadTimerWhitRefresh, and any
                    // other state reloads the list. ReCalcRace runs only when LoadListWhitRefresh
                    // reports true.
                    if (LStable)
                    {
                        if (App.selectedrace4online.vaziat != 0)
                        {
                            var newres = await LoadListWhitRefresh();
                            if (newres)
                            {
                                await ReCalcRace();
                            }
                        }
                        else
                        {
                            await LoadTimerWhitRefresh();
                        }
                        if (RefreshAgain)
                        {
                            // For an ended race, this notification is sent on every tick. The
                            // message fills the localized format with namebashga and
                            // onvanmosabeghe.
                            var message = string.Format(Localization.Instance["Race4Notificationstarted4835"], App.selectedrace4online.namebashga, App.selectedrace4online.onvanmosabeghe);
                            CrosssiteNotification.SendOneSampaInfo(5, message, Xamarin.Essentials.Preferences.Get("lastmessageindex", 0), true, App.AccountInfo.APIKEY, Navigation, 0);

                        }
                    }
                    else
                    {
                        // Without LStable, the same notification is sent on every tick regardless
                        // of vaziat.
                        var message = string.Format(Localization.Instance["Race4Notificationstarted4835"], App.selectedrace4online.namebashga, App.selectedrace4online.onvanmosabeghe);

                        CrosssiteNotification.SendOneSampaInfo(5, message, Xamarin.Essentials.Preferences.Get("lastmessageindex", 0), true, App.AccountInfo.APIKEY, Navigation, 0);

                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Runs even after an exception, so polling resumes unless the timer was already
                // nulled.
                if (RefreshTimer != null)
                {
                    RefreshTimer.Elapsed += OnRefreshTimerElapsed;
                    RefreshTimer.Enabled = true;
                }
                // When the update-age check returns 1, both timers are unhooked, stopped, disposed
                // and nulled, and the page closes. PopAsync is marshalled to the main thread
                // because this code runs on a timer thread.
                var cou = MELVOTIX.AccountSetting.CheckIsLastUpdateMoreThanLimit();
                if (cou == 1)
                {
                    if (RefreshTimer != null)
                    {
                        RefreshTimer.Enabled = false;
                        RefreshTimer.Elapsed -= OnRefreshTimerElapsed;
                        RefreshTimer.Stop();
                        RefreshTimer.Dispose();
                        RefreshTimer = null;
                    }
                    if (TimeTimer != null)
                    {
                        TimeTimer.Enabled = false;
                        TimeTimer.Elapsed -= OnTimeTimerElapsed;
                        TimeTimer.Stop();
                        TimeTimer.Dispose();
                        TimeTimer = null;
                    }
                    await MainThread.InvokeOnMainThreadAsync(() => Navigation.PopAsync());

                }
            }
        }

        /// <summary>
        /// Stays null until the first OnAppearing creates it. After teardown it is not recreated,
        /// because isfirsttime is already false.
        /// </summary>
        System.Timers.Timer RefreshTimer = null;
        /// <summary>
        /// Limits the setup below to the first appearance; later appearances only re-enable the
        /// timers.
        /// </summary>
        bool isfirsttime = true;
        public bool disappeared = false;
        protected override async void OnAppearing()
        {
            try
            {
                ege();
                disappeared = false;
                // Re-enables timers on each return to the page so polling resumes where it
                // stopped.
                if (TimeTimer != null)
                {
                    TimeTimer.Enabled = true;

                }
                if (RefreshTimer != null)
                {
                    RefreshTimer.Enabled = true;
                }
                if (isfirsttime)
                {
                    isfirsttime = false;
                    ai1.IsVisible = false;
                    part_retry.IsVisible = false;
                    part_view.IsVisible = true;
                    // On a cache hit, the tab opens at once from cached data and the server copy
                    // replaces it a second later. On a miss, the tab opens only after LoadInfo
                    // finishes.
                    if (((App.selectedrace4online.vaziat == 0)))
                    {
                        lblZaman.Text = Localization.Instance["race_is_not_started"];
                        slRefresh.IsVisible = false;
                        lblZaman.TextColor = Color.DarkRed;
                        var res = await LoadCachedInfo();
                        if (res == 1)
                        {
                            ItsCached = true;
                            changeTAB(1);
                            await Task.Delay(1000);
                            await LoadInfo();
                        }
                        else
                        {
                            await LoadInfo();
                            changeTAB(1);
                        }
                    }
                    else
                    {
                        // A vaziat other than 1 or 2 leaves the label unchanged but still loads
                        // the cached data below.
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
                        // Results and trainers are loaded before LoadCachedInfo, which here only
                        // decides ItsCached and replaces App.selectedrace4online.
                        await LoadCacheResult();
                        await LoadCachedMaghamMorabian();


                        var res = await LoadCachedInfo();
                        if (res == 1)
                        {
                            ItsCached = true;
                        }
                    }

                    try
                    {
                        TimeTimer = new System.Timers.Timer(1000);
                        TimeTimer.Elapsed += OnTimeTimerElapsed;
                        TimeTimer.Start();
                    }
                    catch
                    { }
                    // When cached data was shown, refresh polling starts two seconds later, so the
                    // first refresh tick comes about four seconds after this point.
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
                    catch
                    { }
                }

            }
            catch (Exception ee)
            {

            }
        }

    }
}

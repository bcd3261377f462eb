/*
 * Shows the races of one selected state in three tabs, labelled running, future and finished, and
 * loads each tab's list from the server, with a copy in the local database as fallback. LoadList
 * posts a request and parses the JSON into App.races000. It then binds a new MainViewModel and
 * saves the raw text under a key built from tab, year and state. LoadCachedList reads that same
 * key back when the network path fails. Before any new view model is bound, TerminateTimers
 * disposes the old model's timers, and App.TimerOK is turned on when the page appears and off when
 * it disappears. An "only my club" checkbox is stored in SecureStorage and moves the user's club
 * races to the top of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;
using System.Collections.ObjectModel;

using FFImageLoading;
using FFImageLoading.Forms;
using System.Net.Http;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubRaceList : ContentPage
    {

        /// <summary>
        /// Replaced with an empty collection on every appearance; the timers that TerminateTimers
        /// disposes are read from the bound MainViewModel, not from this property.
        /// </summary>
        public ObservableCollection<TimerItemViewModel> Timers { get; set; }


        /// <summary>
        /// Set once a list has been bound or confirmed, so that later loads keep ai1 hidden instead
        /// of showing it over data already on screen.
        /// </summary>
        bool MyDataBOOL;
        /// <summary>
        /// Tab index used to build request names and cache keys: 0 for running (the default), 1 for
        /// future, 2 for finished.
        /// </summary>
        int LocalTab;
        /// <summary>
        /// Raw JSON last bound for each tab; LoadList compares a fresh response against these to
        /// skip rebinding when nothing changed.
        /// </summary>
        string Cache0 = string.Empty;
        string Cache1 = string.Empty;
        string Cache2 = string.Empty;


        /// <summary>
        /// Guards the one-time setup in OnAppearing; btnretry_Clicked sets it back to true to run
        /// that setup again.
        /// </summary>
        bool isfirsttime = true;

        /// <summary>
        /// Cached row last read by LoadCachedList; LoadList keeps ai1 hidden when this already
        /// holds content.
        /// </summary>
        TimedTextData MyData = new TimedTextData();


        DateTime LastTabSelectDatetime = DateTime.Now.AddMinutes(-1);

        int imgsize = MyClass.DSW(25);
        int infosize = MyClass.DSW(3);
        int clubsize = MyClass.DSW(4);


        public ClubRaceList()
        {

            InitializeComponent();

            UpdateScreen();
        }


        void UpdateScreen()
        {
            // The three tab widths 33.33 + 33.34 + 33.33 add up to the full 100 so the tabs fill
            // the row, and each button is later sized to its tab.
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int ii = MyClass.DSW(1);
            // The negative bottom margin pulls the content below up by one unit ii, while left and
            // right keep ii; the width subtracts both side margins.
            lblTitle.Margin = new Thickness() { Bottom = -ii, Left = ii, Right = ii };
            lblTitle.WidthRequest = MyClass.DSW(100) - (ii * 2);
            tabtitlerun.WidthRequest = MyClass.DSW(33.33);
            tabtitlenext.WidthRequest = MyClass.DSW(33.34);
            tabtitleend.WidthRequest = MyClass.DSW(33.33);
            btnrun.FontSize = MyClass.DSFont(2.19);
            btnnext.FontSize = btnrun.FontSize;
            btnend.FontSize = btnrun.FontSize;
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = MyClass.DSW(100);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnrun.WidthRequest = tabtitlerun.WidthRequest;
            btnrun.HeightRequest = MyClass.DSH(5.5);
            btnnext.WidthRequest = tabtitlenext.WidthRequest;
            btnnext.HeightRequest = btnrun.HeightRequest;
            btnend.WidthRequest = tabtitleend.WidthRequest;
            btnend.HeightRequest = btnrun.HeightRequest;
            lblOnlyMyClub.FontSize = MyClass.DSFont(2.5);
            lblOnlyMyClub.Margin = new Thickness() { Top= MyClass.DSH(1) };



        }

        void TerminateTimers()
        {
            try
            {
                // Only a MainViewModel context has timers to dispose; any other or null context is
                // skipped, and any error during disposal is swallowed.
                MainViewModel vm = this.BindingContext as MainViewModel;
                if (vm != null)
                {
                    foreach (var t in vm.Timers)
                    {
                        t.Dispose();
                    }
                }
            }
            catch
            {
                
            }
        }


        async Task<bool> LoadList()
        {
            // Without a connection nothing changes on screen and the caller gets false, which lets
            // part_view_Refreshing fall back to LoadCachedList.
            if (!MyClass.INTERNET())
            {
                return false;
            }
            // ai1 is shown only on a first, empty load; existing cached content or an earlier
            // successful load hides it again at once.
            ai1.IsVisible = true;
            if (MyData != null)
            {
                if (MyClass.vbLength(MyData.Content) > 0)
                {
                    ai1.IsVisible = false;
                }
            }
            if (MyDataBOOL)
            {
                ai1.IsVisible = false;
            }

            string ssReqKey = "raceclublist0";
            if (LocalTab == 1)
            {
                ssReqKey = "raceclublist1";
            }
            if (LocalTab == 2)
            {
                ssReqKey = "raceclublist2";
            }
            // The cache key appends the year text and state id to the tab name, e.g. tab 2 with
            // state id 7 gives "raceclublist2", then the year, then "7".
            ssReqKey = ssReqKey  + App.SelectedYear + App.stateracelist_stateid.ToString();


            string responsestring = string.Empty;

            Req req = new Req();
            // The server request carries only the tab name and the state id in v0; the year is
            // used in the local cache key but is not sent here.
            req.req = "raceclublist0";
            req.v0= App.stateracelist_stateid.ToString();
            if (LocalTab == 1)
            {
                req.req = "raceclublist1";
            }
            if (LocalTab == 2)
            {
                req.req = "raceclublist2";
            }

            responsestring = await MyClass.SendRequestPostAsync(req);
            try
            {
                // A response that starts with App.ErrorOfSendRequest skips all parsing and falls
                // through to return false.
                if (!MyClass.vbStartsWith(responsestring, App.ErrorOfSendRequest))
                {
                    if (LocalTab == 1)
                    {
                        App.RaceSelectedTabindex = 1;
                        // A response equal to the stored Cache1 text and longer than 10 characters
                        // counts as unchanged: the current binding stays and nothing is saved
                        // again.
                        if (responsestring == Cache1 && MyClass.vbLength(responsestring) > 10)
                        {
                            MyDataBOOL = true;
                            ai1.IsVisible = false;
                            return true;
                        }
                        App.races000 = System.Text.Json.JsonSerializer.Deserialize<List<RaceType>>(responsestring);
                    }
                    else if (LocalTab == 2)
                    {
                        App.RaceSelectedTabindex = 2;
                        if (responsestring == Cache2 && MyClass.vbLength(responsestring) > 10)
                        {
                            MyDataBOOL = true;
                            ai1.IsVisible = false;
                            return true;
                        }
                        App.races000 = System.Text.Json.JsonSerializer.Deserialize<List<RaceType>>(responsestring);
                    }
                    else
                    {
                        App.RaceSelectedTabindex = 0;
                        if (responsestring == Cache0 && MyClass.vbLength(responsestring) > 10)
                        {
                            MyDataBOOL = true;
                            ai1.IsVisible = false;
                            return true;
                        }
                        App.races000 = System.Text.Json.JsonSerializer.Deserialize<List<RaceType>>(responsestring);
                    }
                    if (App.LogedIn)
                    {
                        if (App.OnlyMyClub)
                        {
                            try
                            {
                                // Sorting by a bool in descending order puts true first, so the
                                // user's club races move to the top; LINQ ordering is stable, so
                                // clubs [3,5,3] with user club 5 become [5,3,3]. A failure here
                                // leaves the list unsorted.
                                App.races000 = App.races000.OrderByDescending(x=>x.clubid == App.UserData.clubid).ToList();
                            }
                            catch
                            {                                
                            }
                        }
                    }
                    // Only a non-empty list is bound and saved; the old view model's timers are
                    // disposed before the new MainViewModel replaces it.
                    if (App.races000.Count > 0)
                    {
                        TerminateTimers();
                        this.BindingContext = new MainViewModel();
                        await App.Database.SaveOrUpdateTextAsync(ssReqKey, responsestring);
                        MyDataBOOL = true;
                        ai1.IsVisible = false;
                        return true;
                    }
                    else
                    {
                        // An empty list clears the view and deletes this key's cached copy, and
                        // the method still returns false.
                        this.BindingContext = null;
                        await App.Database.DeleteTextAsync(ssReqKey);
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors, or a null list reaching Count, are only logged; ai1 is hidden and
                // false returned.
                Console.WriteLine(ex.Message);
            }
            ai1.IsVisible = false;
            return false;
        }
        async Task<bool> LoadCachedList()
        {

            string ssReqKey = "raceclublist0";
            if (LocalTab == 1)
            {
                ssReqKey = "raceclublist1";
            }
            if (LocalTab == 2)
            {
                ssReqKey = "raceclublist2";
            }
            // Builds the same key as LoadList so that it reads exactly what LoadList saved.
            ssReqKey = ssReqKey + App.SelectedYear + App.stateracelist_stateid.ToString();

            string responsestring = string.Empty;

            MyData = await App.Database.GetTextByIdAsync(ssReqKey);
            if (MyData == null)
            {
                responsestring = string.Empty;
            }
            else
            {
                responsestring = MyData.Content;
            }

            // Missing or empty cached content returns false without touching the binding.
            if (MyClass.vbLength(responsestring) > 0)
            {
                try
                {
                    if (LocalTab == 1)
                    {
                        App.RaceSelectedTabindex = 1;
                        App.races000 = System.Text.Json.JsonSerializer.Deserialize<List<RaceType>>(responsestring);
                    }
                    else if (LocalTab == 2)
                    {
                        App.RaceSelectedTabindex = 2;
                        App.races000 = System.Text.Json.JsonSerializer.Deserialize<List<RaceType>>(responsestring);
                    }
                    else
                    {
                        App.RaceSelectedTabindex = 0;
                        App.races000 = System.Text.Json.JsonSerializer.Deserialize<List<RaceType>>(responsestring);
                    }

                    if (App.LogedIn)
                    {
                        if (App.OnlyMyClub)
                        {
                            try
                            {
                                App.races000 = App.races000.OrderByDescending(x => x.clubid == App.UserData.clubid).ToList();
                            }
                            catch
                            {
                            }
                        }
                    }

                    if (App.races000.Count > 0)
                    {

                        if (ssReqKey == "raceclublist0")
                        {
                            Cache0 = responsestring;
                        }
                        else if (ssReqKey == "raceclublist1")
                        {
                            Cache1 = responsestring;
                        }
                        else if (ssReqKey == "raceclublist2")
                        {
                            Cache2 = responsestring;
                        }


                        // Same binding step as in LoadList, but the data comes from the local
                        // database and nothing is written back.
                        TerminateTimers();
                        this.BindingContext = new MainViewModel();
                        return true;
                    }
                    else
                    {
                        // A cached but empty list clears the view and returns false.
                        this.BindingContext = null;
                    }

                }
                catch (Exception ex)
                {


                    Console.WriteLine(ex.Message);
                }
            }
            return false;
        }
        

        protected override void OnDisappearing()
        {
            // Marks timers as not allowed before disposing them, so the page's countdowns stop
            // while it is hidden.
            App.TimerOK = false;

            TerminateTimers();

            base.OnDisappearing();
        }
        /// <summary>
        /// Declared without override, so it stands beside the base back-button handler; when called
        /// it turns the timers off as OnDisappearing does.
        /// </summary>
        protected bool OnBackButtonPressed()
        {
            App.TimerOK = false;
            TerminateTimers();
            return base.OnBackButtonPressed();
        }

        protected override async void OnAppearing()
        {
            // The club filter is offered only to a logged-in user whose own state id matches the
            // state whose races are listed.
            slOnlyMyClub.IsVisible = App.LogedIn;
            if (slOnlyMyClub.IsVisible)
            {
                if (App.UserData.stateid != App.stateracelist_stateid.ToString())
                {
                    slOnlyMyClub.IsVisible = false;
                }
            }
            // Timers are re-enabled and the old ones disposed on every appearance, even when the
            // one-time setup below is skipped.
            App.TimerOK = true;
            TerminateTimers();
            Timers = new ObservableCollection<TimerItemViewModel>();

            base.OnAppearing();



            // Labels and the first tab load happen only once; returning to the page keeps the list
            // already shown.
            if (!isfirsttime)
            {
                return;
            }

            isfirsttime = false;

            cbxOnlyMyClub.IsChecked = App.OnlyMyClub;
            lblTitle.Text = Localization.Instance["all_race_of_area"] + " " + App.stateracelist_statename;
            // Each tab label shows its race count from App, e.g. "running (4)".
            btnrun.Text= Localization.Instance["running"] + " (" + App.stateracelist_ejra .ToString()+ ")";
            btnnext.Text = Localization.Instance["future"] + "  (" + App.stateracelist_pishero.ToString() + ")";
            btnend.Text = Localization.Instance["finished"] + " (" + App.stateracelist_payan.ToString() + ")";
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

            // Opens the first tab, in the order running, future, finished, whose count is above
            // zero; if all three are zero it opens the running tab.
            if (App.stateracelist_ejra > 0)
            {
                await changeTAB(0, true);
            }
            else if (App.stateracelist_pishero > 0)
            {
                await changeTAB(1, true);
            }
            else if (App.stateracelist_payan > 0)
            {
                await changeTAB(2, true);
            }
            else
            {
                await changeTAB(0, true);
            }

        }

        void btnretry_Clicked(object sender, EventArgs e)
        {
            // Resetting the flag makes OnAppearing redo the labels and the first tab load as on
            // first entry.
            isfirsttime = true;
            OnAppearing();
        }
        async void btnnext_Clicked(object sender, EventArgs e)
        {

            // The button handlers start changeTAB without awaiting it, so each click returns at
            // once.
            changeTAB(1);

        }
        async void btnend_Clicked(object sender, EventArgs e)
        {

            changeTAB(2);
        }

        void btnrun_Clicked(object sender, EventArgs e)
        {

            changeTAB(0);
        }

        private async void raceitemrun_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }
                // The race id comes from the CommandParameter of the first gesture recognizer on
                // the tapped StackLayout; a wrong type or a non-numeric value throws and is
                // swallowed by the catch below.
                TapGestureRecognizer tg = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (tg == null)
                {
                    return;
                }
                string ss = tg.CommandParameter.ToString();
                if (string.IsNullOrEmpty(ss))
                {
                    return;
                }
                int ii = Int32.Parse(ss);
                // An id of 0 is treated as no race and ignored.
                if (ii == 0)
                {
                    return;
                }

                foreach (RaceType race in App.races000)
                {
                    if (ii == race.id)
                    {
                        // A race whose visibale is non-zero opens only for users of the same club;
                        // others get an alert naming the race's club and stay on this page.
                        if (race.visibale != 0)
                        {
                            if (App.UserData.clubid != race.clubid)
                            {
                                await DisplayAlert(Localization.Instance["private_res"], Localization.Instance["its_prv_rac"] + " " + race.namebashga + " " + Localization.Instance["viewable"], Localization.Instance["ok"]);
                                return;
                            }
                        }
                        // The chosen race is handed over through App.selectedrace4online before
                        // the online view is pushed as a modal page.
                        App.selectedrace4online = race;

                        await this.Navigation.PushModalAsync(new ViewOnlineRace3(), App.animationTF);
                        return;
                    }
                }


            }
            catch
            {

            }
        }


        private async void part_view_Refreshing(object sender, EventArgs e)
        {
            // Pull-to-refresh tries the server first and then the cache; if both fail the list is
            // cleared. The refresh indicator is always stopped at the end.
            if (!await LoadList())
            {
                if (!await LoadCachedList())
                {
                    this.BindingContext = null;
                }
            }

            part_view.IsRefreshing = false;
        }

        private void cbxOnlyMyClubClick_Tapped(object sender, EventArgs e)
        {
            // Toggling the box here raises cbxOnlyMyClub_CheckedChanged, which stores the setting
            // and reloads.
            cbxOnlyMyClub.IsChecked =!cbxOnlyMyClub.IsChecked;
        }

        private async void cbxOnlyMyClub_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Checked stores "true" under App.OnlyMyClubKey, unchecked removes the key, and
            // App.OnlyMyClub is updated to match before the reload.
            if (cbxOnlyMyClub.IsChecked)
            {
                App.OnlyMyClub = true;
                await SecureStorage.SetAsync(App.OnlyMyClubKey, "true");
            }
            else
            {
                App.OnlyMyClub = false;
                SecureStorage.Remove(App.OnlyMyClubKey);
            }
            // Reloads from the server so the new order applies; offline, LoadList returns false
            // and the current list stays unchanged.
            await LoadList(); 
        }
    }
}

/*
 * Shows a list of states for the selected year and country, with three year tabs, pull-to-refresh
 * and a retry panel. The list is filled from two sources in turn: first the local database copy,
 * kept under a key built from the year and country, then a network request that replaces it only
 * when the reply text differs. The last accepted JSON for each year slot is kept in memory, so an
 * identical reply is skipped instead of rebinding the list. Tapping a state copies its fields into
 * App statics and opens ClubRaceList.
 */
using FFImageLoading.Forms;
using MELVOTIX.Models;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Label = Xamarin.Forms.Label;
using Frame = Xamarin.Forms.Frame;
using StackLayout = Xamarin.Forms.StackLayout;
using Thickness = Xamarin.Forms.Thickness;
using System.Threading.Tasks;
using System.Net.Http;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StateRaceList : ContentPage
    {
        /// <summary>
        /// Set to false on the first OnAppearing so that later appearances, such as returning from
        /// ClubRaceList, do not reload; the retry button sets it back to true.
        /// </summary>
        private bool isfirsttime = true;
        /// <summary>
        /// The last JSON accepted for each year slot, which IsCacheExists compares against to
        /// detect an unchanged reply.
        /// </summary>
        private string string1402 = string.Empty;
        private string string1403 = string.Empty;
        private string string1404 = string.Empty;
        /// <summary>
        /// Set after a successful network load; from then on LoadStates does not show the busy
        /// indicator, since a list is already on screen.
        /// </summary>
        private bool MyDataBOOL = false;
        /// <summary>
        /// Holds the database row read by LoadCachedStates; if its Content is non-empty, LoadStates
        /// keeps the busy indicator hidden.
        /// </summary>
        private TimedTextData MyData = new TimedTextData();
        /// <summary>
        /// Starts one minute in the past so that the first year-tab click always passes the
        /// one-second throttle.
        /// </summary>
        private DateTime LastYearSelectDatetime = DateTime.Now.AddMinutes(-1);
        private List<StateType> states;
    
        /// <summary>
        /// Sizes and margins computed once in the constructor and copied onto every StateType after
        /// each deserialization.
        /// </summary>
        private int col0;
        private int col1;
        private int col2;
        private int col22;
        private int infosize;
        private int statesize;
        private int frameedge;
        private Thickness framemargin;
        private Thickness textmargin;
        private Thickness linemargin;
        public StateRaceList()
        {
            // These values are computed before InitializeComponent because they depend only on
            // MyClass, not on the XAML controls.
            col0 = MyClass.DSW(25);
            col1 = MyClass.DSW(40);
            col2 = MyClass.DSW(60);
            col22 = MyClass.DSW(29);
            infosize = MyClass.DSFont(2.33);
            statesize = MyClass.DSFont(3.5);
            frameedge = MyClass.DSW(3);
            framemargin = new Thickness() { Left = MyClass.DSW(2), Right = MyClass.DSW(2), Top = MyClass.DSW(1), Bottom = MyClass.DSW(1) };
            textmargin = new Thickness() { Top = -MyClass.DSW(1.5) };
            linemargin = new Thickness() { Bottom = MyClass.DSW(1) };
            InitializeComponent();
            // Has to run after InitializeComponent, because it sets colors on the tab buttons
            // created there.
            SetYearTab(App.SelectedYear);
            lblretrymsg.FontSize = MyClass.DSFont(3);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int distancebetweentab = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -distancebetweentab, Left = distancebetweentab, Right = distancebetweentab };
            lblTitle.WidthRequest = MyClass.DSW(100);
            part_view.Padding = new Thickness() { Top = MyClass.DSW(1) };
            btnEMSAL.FontSize = MyClass.DSFont(2.5);
            btn1403.FontSize = btnEMSAL.FontSize;
            btn1402.FontSize = btnEMSAL.FontSize;
            btnEMSAL.CornerRadius = 0;
            btn1403.CornerRadius = btnEMSAL.CornerRadius;
            btn1402.CornerRadius = btnEMSAL.CornerRadius;
            slSAL.Spacing = MyClass.DSW(0.33);
        }
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Re-arms the first-time guard so that OnAppearing runs the full load again.
            isfirsttime = true;
            OnAppearing();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!isfirsttime)
            {
                return;
            }
            isfirsttime = false;
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
            // When the cached list is shown, the two-second pause keeps it on screen before the
            // network result may replace it.
            if (await LoadCachedStates())
            {
                await Task.Delay(2000);
            }

            await LoadStates();
        }

        /// <summary>
        /// Picks the slot from the key prefix; any key that does not start with the 1402 or 1403
        /// prefix goes to the 1404 slot.
        /// </summary>
        private void SaveCache(string iiReqKey, string iiString)
        {
            if (MyClass.vbStartsWith(iiReqKey, "racestatelist1402"))
            {
                string1402 = iiString;
            }
            else if (MyClass.vbStartsWith(iiReqKey, "racestatelist1403"))
            {
                string1403 = iiString;
            }
            else
            {
                string1404 = iiString;
            }
        }
        /// <summary>
        /// Returns true only when the text exactly matches the stored slot; for example, key
        /// "racestatelist1403" plus a country picks string1403.
        /// </summary>
        private bool IsCacheExists(string iiReqKey, string iiString)
        {
            if (MyClass.vbStartsWith(iiReqKey, "racestatelist1402"))
            {
                if (string1402 == iiString)
                {
                    return true;
                }
            }
            else if (MyClass.vbStartsWith(iiReqKey, "racestatelist1403"))
            {
                if (string1403 == iiString)
                {
                    return true;
                }
            }
            else
            {
                if (string1404 == iiString)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true only when new, non-empty data was bound. It returns false when there is no
        /// internet, the reply is empty, the reply starts with App.ErrorOfSendRequest, the reply is
        /// unchanged (when iiTestCache is true), the JSON fails to parse, or the list is empty.
        /// </summary>
        private async Task<bool> LoadStates(bool iiTestCache = true)
        {
            if (!MyClass.INTERNET())
            {
                return false;
            }
            ai1.IsVisible = true;
            if (MyData != null && MyClass.vbLength(MyData.Content) > 0)
            {
                ai1.IsVisible = false;
            }
            if (MyDataBOOL)
            {
                ai1.IsVisible = false;
            }
            // The year appears only in the cache key; the request itself carries the country
            // alone.
            string ssReqKey = "racestatelist" + App.SelectedYear + App.selectedcountry;
            string ss = string.Empty;

            ss = await MyClass.SendRequestPostAsync(new Req() { req = "racestatelist", v0 = App.selectedcountry });
            System.Console.WriteLine("Load Started.");
            if (MyClass.vbLength(ss) == 0)
            {
                ai1.IsVisible = false;
                return false;
            }
            if (MyClass.vbStartsWith(ss, App.ErrorOfSendRequest))
            {
                ai1.IsVisible = false;
                return false;
            }
            // Passing false, as pull-to-refresh does, rebinds the list even when the reply equals
            // the cached text.
            if (iiTestCache)
            {
                if (IsCacheExists(ssReqKey, ss))
                {
                    return false;
                }
            }
            try
            {
                // A JSON error or a null result throws here and is swallowed by the empty catch,
                // so the method falls through to return false.
                states = JsonSerializer.Deserialize<List<StateType>>(ss);
                for (int i = 0; i < states.Count; i++)
                {
                    states[i].col1 = col1;
                    states[i].col2 = col2;
                    states[i].infosize = infosize;
                    states[i].statesize = statesize;
                    states[i].col0 = col0;
                    states[i].col1 = col1;
                    states[i].col2 = col2;
                    states[i].col22 = col22;
                    states[i].frameedge = frameedge;
                    states[i].framemargin = framemargin;
                    states[i].textmargin = textmargin;
                    states[i].linemargin = linemargin;
                }
                if (states.Count > 0)
                {
                    System.Console.WriteLine("Load:" + ssReqKey);
                    // Records the reply in memory, binds a copy of the list and stores it in the
                    // database, so the next LoadCachedStates shows it.
                    SaveCache(ssReqKey, ss);
                    clv1.ItemsSource = states.ToList();
                    await App.Database.SaveOrUpdateTextAsync(ssReqKey, ss);
                    MyDataBOOL = true;
                    ai1.IsVisible = false;
                    return true;
                }
            }
            catch
            {
            }

     
            ai1.IsVisible = false;
                return false;
             

        }
        /// <summary>
        /// Reads the database row for the current year and country. It returns true only when that
        /// row yields a non-empty list, which it then binds.
        /// </summary>
        private async Task<bool> LoadCachedStates()
        {
            string ssReqKey = "racestatelist" + App.SelectedYear + App.selectedcountry;
            string ss = string.Empty;

          // Also replaces MyData, whose Content LoadStates checks to decide whether to show the
          // busy indicator.
          MyData =  await App.Database.GetTextByIdAsync(ssReqKey);
            if (MyData == null)
            {
                ss = string.Empty;
            }
            else
            {
                ss = MyData.Content;
            }
     
            if (MyClass.vbLength(ss) == 0)
            {
                return false;
            }
            System.Console.WriteLine("cLoad Started.");

            try
            {
                states = JsonSerializer.Deserialize<List<StateType>>(ss);
              
                for (int i = 0; i < states.Count; i++)
                {
                    states[i].col1 = col1;
                    states[i].col2 = col2;
                    states[i].infosize = infosize;
                    states[i].statesize = statesize;
                    states[i].col0 = col0;
                    states[i].col1 = col1;
                    states[i].col2 = col2;
                    states[i].col22 = col22;
                    states[i].frameedge = frameedge;
                    states[i].framemargin = framemargin;
                    states[i].textmargin = textmargin;
                    states[i].linemargin = linemargin;
                }
                if (states.Count > 0)
                {
                    System.Console.WriteLine("cLoad:" + ssReqKey);
                    // Seeding the memory slot lets the following LoadStates return early when the
                    // server sends the same text.
                    SaveCache(ssReqKey, ss);
                    clv1.ItemsSource = states.ToList();
                    return true;
                }
            }
            catch
            {
            }


          
            return false;


        }
        /// <summary>
        /// The tapped StackLayout's first gesture recognizer carries the state id in
        /// CommandParameter. A bad cast, a null parameter or a non-numeric id throws, and the
        /// exception is only written to the console.
        /// </summary>
        private async void stateitem_Tapped(object sender, EventArgs e)
        {

            try
            {
              

                if (sender == null)
                {
                    return;
                }
                TapGestureRecognizer tapGestureRecognizer = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (tapGestureRecognizer == null)
                {
                    return;
                }
                string ss = tapGestureRecognizer.CommandParameter.ToString();
                if (string.IsNullOrEmpty(ss))
                {
                    return;
                }
                Int32 ii = Int32.Parse(ss);
                // An id of 0 is treated as no selection.
                if (ii == 0)
                {
                    return;
                }
                foreach (StateType st in states)
                {
                    if (ii == st.id)
                    {
                      
                        // ClubRaceList reads these App statics, so they must be set before the
                        // page is pushed.
                        App.stateracelist_stateid = ii;
                        App.stateracelist_statename = st.title;
                        App.stateracelist_ejra = st.ejra;
                        App.stateracelist_pishero = st.pishero;
                        App.stateracelist_payan = st.payan;
                        await Navigation.PushModalAsync(new ClubRaceList(), App.animationTF);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Ignores a click on the tab that is already selected. Any click within 1000 ms of the
        /// previous one is also ignored, and the timestamp is updated even for rejected clicks. For
        /// example, after clicks at 0 s, 0.6 s and 1.4 s, the second is rejected at 0.6 s after the
        /// first, and the third is rejected at 0.8 s after the second.
        /// </summary>
        private async void btnEMSAL_Clicked(object sender, EventArgs e)
        {
            string ss = "1404";
            if (App.SelectedYear == ss)
            {
                return;
            }
            TimeSpan d = DateTime.Now - LastYearSelectDatetime;
            LastYearSelectDatetime = DateTime.Now;
            if (d.TotalMilliseconds < 1000)
            {
                return;
            }

            await SetYearTab(ss);
            await ChangeTab();
        }

        /// <summary>
        /// Same same-tab check and one-second throttle as btnEMSAL_Clicked, for the 1403 tab.
        /// </summary>
        private async void btn1403_Clicked(object sender, EventArgs e)
        {
            string ss = "1403";
            if (App.SelectedYear == ss)
            {

                return;
            }
            TimeSpan d = DateTime.Now - LastYearSelectDatetime;
            LastYearSelectDatetime = DateTime.Now;
            if (d.TotalMilliseconds < 1000)
            {

                return;
            }

            await SetYearTab(ss);
            await ChangeTab();

        }

        /// <summary>
        /// Same same-tab check and one-second throttle as btnEMSAL_Clicked, for the 1402 tab.
        /// </summary>
        private async void btn1402_Clicked(object sender, EventArgs e)
        {
            string ss = "1402";
            if (App.SelectedYear == ss)
            {

                return;
            }
            TimeSpan d = DateTime.Now - LastYearSelectDatetime;
            LastYearSelectDatetime = DateTime.Now;
            if (d.TotalMilliseconds < 1000)
            {
                return;
            }

            await SetYearTab(ss);
            await ChangeTab();

        }
        /// <summary>
        /// Sets all three tabs to gray, then highlights one and writes App.SelectedYear. Any value
        /// other than "1403" or "1402" selects "1404" and highlights btnEMSAL. It always returns 0.
        /// </summary>
        private async Task<int> SetYearTab(string iiYear)
        {
            btnEMSAL.BackgroundColor = Color.LightGray;
            btnEMSAL.TextColor = Color.Black;
            btn1403.BackgroundColor = Color.LightGray;
            btn1403.TextColor = Color.Black;
            btn1402.BackgroundColor = Color.LightGray;
            btn1402.TextColor = Color.Black;

            if (iiYear=="1403")
            {
                App.SelectedYear = "1403";
                btn1403.BackgroundColor = Color.DarkBlue;
                btn1403.TextColor = Color.White;
            }
       else     if (iiYear=="1402" )
            {
                App.SelectedYear = "1402";
                btn1402.BackgroundColor = Color.DarkBlue;
                btn1402.TextColor = Color.White;

            }
            else
            {
                App.SelectedYear = "1404";
                btnEMSAL.BackgroundColor = Color.DarkBlue;
                btnEMSAL.TextColor = Color.White;
            }
     
          
            return 0;
        }

        /// <summary>
        /// Tries the network first without the unchanged-text check, then falls back to the
        /// database copy, and clears the list only if both fail. It always ends the refresh
        /// indicator.
        /// </summary>
        private async void part_view_Refreshing(object sender, EventArgs e)
        {
            if (!await LoadStates(false))
            {
                if (!await LoadCachedStates())
                {
                    clv1.ItemsSource = null;
                }
            }
            part_view.IsRefreshing = false;
        }
        /// <summary>
        /// Runs the same cached-then-network sequence as OnAppearing for the newly selected year.
        /// The list is cleared only when neither source returns true; an unchanged network reply
        /// leaves the cached list showing.
        /// </summary>
        private async Task<int> ChangeTab()
        {
            bool blLCS1 = await LoadCachedStates();
            if (blLCS1)
            {
                await Task.Delay(2000);
            }
            bool blLS1 = await LoadStates();
            if (!blLCS1 && !blLS1)
            {
                clv1.ItemsSource = null;
            }


            return 0;
        }
    }
}

/*
 * Shows the users taking part in the currently selected online race as a list, first from a
 * locally cached response and then from a fresh server request. OnAppearing runs the loading only
 * once: it fills the list from the cache stored under a key built from the request name, the race
 * id and App.SelectedYear, waits two seconds if the cache produced rows, then asks the server. The
 * server result rebuilds the list only when its text differs from the cached text, and is then
 * saved back under the same key. The fields MyData, MyDataBOOL and users are shared by both
 * loaders and by the tap handler, which opens the pigeon page for the tapped row.
 */
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineRaceUser : ContentPage
    {
        /// <summary>
        /// Holds the cached record read by ShowCachedRaceMorabiList; ShowRaceMorabiList compares
        /// its Content with the fresh response to skip rebuilding an unchanged list, and checks it
        /// when deciding whether the retry panel is needed.
        /// </summary>
        private TimedTextData MyData = new TimedTextData();
        /// <summary>
        /// Set true once a server response with at least one user has been shown and saved; after
        /// that, failed refreshes keep the current list instead of switching to the retry panel,
        /// and the activity indicator stays hidden.
        /// </summary>
        private bool MyDataBOOL = false;
        /// <summary>
        /// Makes OnAppearing load data only on the first appearance, so coming back from the modal
        /// pigeon page does not reload the list.
        /// </summary>
        private bool isfirsttime = true;
        /// <summary>
        /// The last deserialized list; itemClick_Tapped indexes it by row number, so it must stay
        /// in step with what clv1 shows.
        /// </summary>
        List<Models.RaceUserPigeonStatusType> users;

        /// <summary>
        /// Layout sizes are computed once from the Models.MyClass helpers and copied onto every row
        /// item so the item template can bind to them.
        /// </summary>
        int fontsize = Models.MyClass.DSFont(2.19);
        int height1 = Models.MyClass.DSW(12);
        int widthax = Models.MyClass.DSW(13);
        int width1 = Models.MyClass.DSW(12);
        int width2 = Models.MyClass.DSW(87);
        Thickness margin1 = new Thickness { Top = -Models.MyClass.DSW(2) };
        Thickness padding1 = new Thickness
        {
            Top = Models.MyClass.DSW(0.5),
            Left = Models.MyClass.DSW(1),
            Bottom = Models.MyClass.DSW(0.5),
            Right = Models.MyClass.DSW(1)
        };
        int frameedge = Models.MyClass.DSW(6);
        Thickness framemargin = new Thickness { Left = 1, Right = 1, Top = 1, Bottom = 1 };
        public ViewOnlineRaceUser()
        {
            InitializeComponent();
            lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);
            btnretry.FontSize = Models.MyClass.DSFont(2.5);
            btnretry.CornerRadius = Models.MyClass.DSW(2);

            lblTitle.FontSize = Models.MyClass.DSFont(2.8);
            var vv = Models.MyClass.DSW(1);
            lblTitle.Margin = new Thickness { Bottom = -vv, Left = vv, Right = vv };
            lblTitle.WidthRequest = Models.MyClass.DSW(100);
            // The title reads App.selectedrace4online, which must be set before this page is
            // created.
            lblTitle.Text = Localization.Instance["rac_all_usr_pgn"] + Environment.NewLine + App.selectedrace4online.onvanmosabeghe;
            slSpace.HeightRequest = Models.MyClass.DSW(10);

        }
        /// <summary>
        /// The list panel is shown again before reloading; if the load fails and nothing is cached,
        /// ShowRaceMorabiList brings the retry panel back.
        /// </summary>
        async void btnretry_Clicked(System.Object sender, System.EventArgs e)
        {
            part_view.IsVisible = true;
            part_retry.IsVisible = false;

            await ShowRaceMorabiList();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (isfirsttime == false) { return; }
            isfirsttime = false;
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            ai1.IsVisible = false;

            // Returns 1 only when the cache yields at least one user; the two-second delay then
            // keeps the cached list on screen before the network call.
            int oo = await ShowCachedRaceMorabiList();
            if (oo == 1)
            {
                await Task.Delay(2000);
            }
            await ShowRaceMorabiList();
        }
        private async Task<int> ShowRaceMorabiList()
        {
            ai1.IsVisible = true;
            // The indicator stays visible only when nothing has been shown yet; cached content or
            // an earlier successful server load hides it again.
            if (MyData != null && Models.MyClass.vbLength(MyData.Content) > 0)
            {
                ai1.IsVisible = false;
            }
            if (MyDataBOOL == true)
            {
                ai1.IsVisible = false;
            }
            try
            {
                Models.Req reqq = new Models.Req();
                reqq.req = "raceuserpigeon";

                reqq.v0 = App.selectedrace4online.id.ToString();
                // With race id 42 the key is "raceuserpigeon42" followed by the App.SelectedYear
                // text; ShowCachedRaceMorabiList builds the same key, so the two must stay alike.
                string reqkeyy1 = reqq.req + reqq.v0 + App.SelectedYear;

                string mys = await Models.MyClass.SendRequestPostAsync(reqq);
                // Responses that start with App.ErrorOfSendRequest or are no longer than 10
                // characters count as failures and fall through to the retry check.
                if (Models.MyClass.vbStartsWith(mys, App.ErrorOfSendRequest) == false && Models.MyClass.vbLength(mys) > 10)
                {
                    users = JsonSerializer.Deserialize<List<Models.RaceUserPigeonStatusType>>(mys);

                    bool yy = false;
                    // If the response text equals the cached text, the list already shown from
                    // cache is kept and 1 is returned without saving again.
                    if (MyData != null && MyData.Content == mys) { yy = true; }
                    if (yy == true)
                    {
                        ai1.IsVisible = false;
                        return 1;
                    }

                    // Each row gets a 1-based iid used as its tap parameter, a usertell produced
                    // by MaskLast5 from userid, and the shared layout sizes.
                    for (int i = 0; i < users.Count; i++)
                    {
                        users[i].usertell = Models.MyClass.MaskLast5(users[i].userid);
                        users[i].iid = i + 1;
                        users[i].fontsize = fontsize;
                        users[i].height1 = height1;
                        users[i].width1 = width1;
                        users[i].width2 = width2;
                        users[i].margin1 = margin1;
                        users[i].padding1 = padding1;
                        users[i].frameedge = frameedge;
                        users[i].framemargin = framemargin;
                        users[i].widthax = widthax;

                        // Any image that is empty or lacks ".jpg" (case-insensitive) is replaced
                        // with the bundled "xprofile.png".
                        if (string.IsNullOrEmpty(users[i].img))
                        {
                            users[i].img = "xprofile.png";
                        }
                        else if (users[i].img.ToLower().Contains(".jpg") == false)
                        {
                            users[i].img = "xprofile.png";
                        }
                    }

                    // ToList hands the view a new list, so the bound source is replaced rather
                    // than reassigned with the same reference.
                    clv1.ItemsSource = users.ToList();
                    // An empty list is shown but not cached and leaves MyDataBOOL unchanged, so
                    // the method returns 0.
                    if (users.Count > 0)
                    {
                        await App.Database.SaveOrUpdateTextAsync(reqkeyy1, mys);
                        MyDataBOOL = true;
                        ai1.IsVisible = false;
                        return 1;
                    }
                }
            }
            catch (Exception)
            {
            }
            // The retry panel replaces the list only when nothing has ever been shown: no
            // successful server load and no cached content.
            if (MyDataBOOL == false && (MyData == null || Models.MyClass.vbLength(MyData.Content) == 0))
            {
                try { clv1.ItemsSource = null; } catch { }
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
            }
            ai1.IsVisible = false;
            return 0;
        }
        private async Task<int> ShowCachedRaceMorabiList()
        {
            try
            {
                Models.Req reqq = new Models.Req();
                reqq.req = "raceuserpigeon";
                reqq.v0 = App.selectedrace4online.id.ToString();
                string reqkeyy1 = reqq.req + reqq.v0 + App.SelectedYear;
                string mys = string.Empty;

                // MyData is overwritten here even with null, which is why ShowRaceMorabiList
                // null-checks it.
                MyData = await App.Database.GetTextByIdAsync(reqkeyy1);
                if (MyData == null) { return 0; }
                mys = MyData.Content;
                if (Models.MyClass.vbLength(mys) == 0) { return 0; }

                // Same validity test as for the server response, since the cached text is a saved
                // copy of one.
                if (Models.MyClass.vbStartsWith(mys, App.ErrorOfSendRequest) == false && Models.MyClass.vbLength(mys) > 10)
                {
                    users = JsonSerializer.Deserialize<List<Models.RaceUserPigeonStatusType>>(mys);

                    for (int i = 0; i < users.Count; i++)
                    {
                        users[i].usertell = Models.MyClass.MaskLast5(users[i].userid);
                        users[i].iid = i + 1;
                        users[i].fontsize = fontsize;
                        users[i].height1 = height1;
                        users[i].width1 = width1;
                        users[i].width2 = width2;
                        users[i].margin1 = margin1;
                        users[i].padding1 = padding1;
                        users[i].frameedge = frameedge;
                        users[i].framemargin = framemargin;
                        users[i].widthax = widthax;

                        if (string.IsNullOrEmpty(users[i].img))
                        {
                            users[i].img = "xprofile.png";
                        }
                        else if (users[i].img.ToLower().Contains(".jpg") == false)
                        {
                            users[i].img = "xprofile.png";
                        }
                    }

                    clv1.ItemsSource = users.ToList();
                    if (users.Count > 0)
                    {
                        return 1;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached for missing, invalid or empty cache or a parse failure; clears the list so
            // no stale rows remain, and 0 lets OnAppearing skip the delay.
            try { clv1.ItemsSource = null; } catch { }
            return 0;
        }
        async void itemClick_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) { return; }

                // Expects the sender to be a StackLayout whose first gesture recognizer is a
                // TapGestureRecognizer carrying the row's iid as CommandParameter; any other shape
                // throws and is swallowed by the catch.
                var itemclk2 = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (itemclk2 == null) { return; }
                string mystr2 = itemclk2.CommandParameter.ToString();
                if (string.IsNullOrEmpty(mystr2)) { return; }
                int i = int.Parse(mystr2);
                if (i < 1) { return; }
                // iid is 1-based, so tapping the row with iid 3 reads users[2].
                i = i - 1;


                // The pigeon page receives its request name, race id, user and title through
                // static App fields, so they are set before the modal push.
                App.rUserPigeonReq = "raceonline4user"; App.rUserPigeonId = App.selectedrace4online.id; App.rUserPigeonTell = users[i].userid; App.rUserPigeonTitle = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe + Environment.NewLine + Localization.Instance["pigeons"] + " " + users[i].username;
                await Navigation.PushModalAsync(new ViewOnlineRacePigeon(), App.animationTF);
            }
            catch { }
        }
        /// <summary>
        /// Pull-to-refresh reruns the server load and clears IsRefreshing afterwards whatever the
        /// result.
        /// </summary>
        private async void part_view_Refreshing(System.Object sender, System.EventArgs e)
        {
            await ShowRaceMorabiList();
            part_view.IsRefreshing = false;
        }
    }
}

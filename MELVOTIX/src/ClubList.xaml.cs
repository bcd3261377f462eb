/*
 * Shows the clubs of the state chosen in App.statelist_id. On first appearance the page shows a
 * JSON copy cached in the local database, then, if online, asks the server for a fresh copy and
 * shows and saves it when it differs, is not empty and parses. The retry button and
 * pull-to-refresh set isfirsttime back to true and run the same load again. The clubs list it
 * keeps is what a tap searches to find the club id and name to hand to UserList through App
 * fields.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ssReq = MELVOTIX.Models.Req;
using MC = MELVOTIX.Models.MyClass;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubList : ContentPage
    {
        /// <summary>
        /// Gates OnAppearing so the load runs once per page instance, unless retry or refresh sets
        /// it back to true.
        /// </summary>
        bool isfirsttime = true;
        TimedTextData MyData = new TimedTextData();

        /// <summary>
        /// Holds the last list that parsed, from the cache or the server; a tap before any list
        /// loads makes the foreach throw, which the tap handler's catch absorbs.
        /// </summary>
        List<ClubListType> clubs;

        /// <summary>
        /// These layout values are not in the JSON, so both parse paths copy them onto every item
        /// after deserializing.
        /// </summary>
        Thickness FrameThickness = new Thickness { Top = MC.DSW(1), Right = MC.DSW(1), Left = MC.DSW(1), Bottom = MC.DSW(1) };
        Thickness LabelThickness = new Thickness { Top = -MC.DSW(2), Right = MC.DSW(1), Left = MC.DSW(1), Bottom = MC.DSW(1) };
        int fontsize = MC.DSFont(1.88);
        int col0 = MC.DSW(31);
        int col1 = MC.DSW(31);
        int frameedge = MC.DSW(3);

        public ClubList()
        {
            InitializeComponent();
            lblretrymsg.FontSize = MC.DSFont(3.13);
            btnretry.FontSize = MC.DSFont(2.5);
            btnretry.CornerRadius = MC.DSW(2);
            lblTitle.FontSize = MC.DSFont(2.8);
            int s = MC.DSW(1);
            lblTitle.Margin = new Thickness { Bottom = -s, Left = s, Right = s };
            lblTitle.WidthRequest = MC.DSW(100);
            lblTitle.Text = Localization.Instance["clubs_of"] + " " + App.statelist_title;
        }
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            // OnAppearing is async void, so this call is not awaited and the handler returns
            // before loading ends.
            OnAppearing();

        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!isfirsttime) return;
            isfirsttime = false;

            // The cache key depends on the state, for example state id 7 gives "clublist7".
            string ssReqKey = "clublist" + App.statelist_id.ToString();
            string backmessage = string.Empty;

            string ssCache = string.Empty;
            bool ssItsCached = false;
            bool ssItsNew = false;


            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
            MyData = await App.Database.GetTextByIdAsync(ssReqKey);
            if (MyData == null) ssCache = string.Empty;
            else ssCache = MyData.Content;
            // An empty list in the cache is not shown and leaves ssItsCached false.
            if (MC.vbLength(ssCache) > 0)
            {
                try
                {
                    clubs = JsonSerializer.Deserialize<List<ClubListType>>(ssCache);
                    for (int i = 0; i < clubs.Count; i++)
                    {
                        clubs[i].fontsize = fontsize;
                        clubs[i].col0 = col0;
                        clubs[i].col1 = col1;
                        clubs[i].frameedge = frameedge;
                        clubs[i].framemargin = FrameThickness;
                        clubs[i].labelmargin = LabelThickness;
                    }

                    if (clubs.Count > 0)
                    {
                        clv1.ItemsSource = clubs.ToList();
                        ssItsCached = true;
                    }

                }
                catch { }
            }

            // Offline, the page keeps whatever the cache gave and never shows the spinner.
            if (!MC.INTERNET()) return;
            if (ssItsCached)
            {
                // With a list already on screen it waits two seconds before asking; otherwise the
                // spinner shows while waiting.
                await Task.Delay(2000);
            }
            else
            {
                ai1.IsVisible = true;
            }
            ssReq ssreq1 = new ssReq()
            {
                req = "clublist"
                ,v0 = App.statelist_id.ToString()
            };
            backmessage = await MC.SendRequestPostAsync(ssreq1);

            // A reply equal to the cache, including both being empty, means nothing to update.
            if (backmessage == ssCache)
            {
                //نمایش ندارد
                ai1.IsVisible = false;
                return;
            }


            if (MC.vbLength(backmessage) == 0)
            {//پیغامی برنگردانده است
                //نمایش ندارد
                ai1.IsVisible = false;
                return;

            }
            // A reply starting with App.ErrorOfSendRequest counts as failure and the cached list
            // stays.
            if (MC.vbStartsWith(backmessage, App.ErrorOfSendRequest))
            {//خطا رخ داده
             //نمایش ندارد
                ai1.IsVisible = false;
                return;

            }

            //همه چیز درست است

            try
            {
                clubs = JsonSerializer.Deserialize<List<ClubListType>>(backmessage);
                for (int i = 0; i < clubs.Count; i++)
                {
                    clubs[i].fontsize = fontsize;
                    clubs[i].col0 = col0;
                    clubs[i].col1 = col1;
                    clubs[i].frameedge = frameedge;
                    clubs[i].framemargin = FrameThickness;
                    clubs[i].labelmargin = LabelThickness;
                }

                // Only a non-empty server list replaces the shown one and is saved, so this path
                // never stores an empty list.
                if (clubs.Count > 0)
                {
                    ssItsNew = true;
                    clv1.ItemsSource = clubs.ToList();
                    await App.Database.SaveOrUpdateTextAsync(ssReqKey, backmessage);

                }

            }
            catch { }
            ai1.IsVisible = false;

            // Clears the list only when neither the cache nor the server gave any clubs.
            if (!ssItsCached && !ssItsNew)
            {
                clv1.ItemsSource = null;
            }
        }
        private async void slStateItem_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) return;
                // Expects the sender to be a StackLayout whose first gesture recognizer is a tap
                // carrying the club id; any failed cast or int.Parse lands in the catch.
                TapGestureRecognizer labelTapped = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (labelTapped == null) return;
                string ssId = labelTapped.CommandParameter.ToString();
                if (string.IsNullOrEmpty(ssId)) return;
                int itsId = int.Parse(ssId);
                if (itsId == 0) return;
                // The first club whose id matches is opened and the search stops.
                foreach (ClubListType s in clubs)
                {
                    if (itsId == s.clubid)
                    {
                        App.clublist_id = itsId;
                        App.clublist_title = s.name;
                        await Navigation.PushModalAsync(new UserList(), App.animationTF);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }
        private async void part_view_Refreshing(object sender, EventArgs e)
        {
            isfirsttime = true;
            OnAppearing();
            // Since OnAppearing is not awaited, the refresh indicator stops before the reload
            // finishes.
            part_view.IsRefreshing = false;
        }
    }
}

/*
 * Shows a club's member list. It first fills the list from a locally cached JSON copy stored under
 * a per-club key. Then, if a connection is available, it requests a fresh copy from the server,
 * and shows and caches that copy when it differs and holds at least one entry. The retry button
 * and pull-to-refresh both reset the first-load flag and rerun OnAppearing. Tapping a member whose
 * image name contains ".jpg" opens a modal image viewer, handing over the name and image through
 * static App fields.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Text.Json;
using MELVOTIX.Models;
using System.Linq;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserList : ContentPage
    {
        /// <summary>
        /// Limits loading to the first appearance of this page instance, so returning to the page
        /// does not reload; retry and refresh set it back to true.
        /// </summary>
        bool isfirsttime = true;
        TimedTextData MyData = new TimedTextData();
        List<UserListType> users;
        /// <summary>
        /// Layout sizes are computed once from MyClass.DSW and DSFont and copied onto every
        /// deserialized entry so the item template can bind to them.
        /// </summary>
        Thickness FrameThickness = new Thickness() { Top = MyClass.DSW(1), Right = MyClass.DSW(1), Left = MyClass.DSW(1), Bottom = MyClass.DSW(1.5) };
        Thickness FramePadding = new Thickness() { Bottom = MyClass.DSW(5) };
        Thickness StarThickness = new Thickness() { Top = -MyClass.DSW(3), Right = MyClass.DSW(1), Left = MyClass.DSW(1) };
        Thickness LabelThickness = new Thickness() { Top = -MyClass.DSW(2.5), Right = MyClass.DSW(1), Left = MyClass.DSW(1), Bottom = MyClass.DSW(1) };
        int fontsize = MyClass.DSFont(1.75);
        int framewidth = MyClass.DSW(22);
        int frameheight = MyClass.DSW(6);
        int col0 = MyClass.DSW(24);
        int col1 = MyClass.DSW(31);
        int frameedge = MyClass.DSW(3);

        public UserList()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int h = MyClass.DSW(1);
            lblTitle.Margin = new Thickness { Bottom = -h, Left = h, Right = h };
            lblTitle.WidthRequest = MyClass.DSW(100);
            lblTitle.Text = Localization.Instance["morabian"] + " " + App.clublist_title;
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            OnAppearing();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!isfirsttime) return;
            isfirsttime = false;
            // Cache key per club, e.g. club id 7 gives "userlist7"; the same key is used when
            // saving the server response below.
            string ssReqKey = "userlist" + App.clublist_id.ToString();
            string ssReq = string.Empty;
            string ssCache = string.Empty;
            bool ssItsCached = false;
            bool ssItsNew = false;

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

            MyData = await App.Database.GetTextByIdAsync(ssReqKey);
            // A missing database record is treated as an empty cache, which skips straight to the
            // network step.
            if (MyData == null) ssCache = string.Empty; else ssCache = MyData.Content;
            if (MyClass.vbLength(ssCache) > 0)
            {
                try
                {
                    // Malformed cached JSON throws and is swallowed by the empty catch, leaving
                    // the cache unused and ssItsCached false.
                    users = System.Text.Json.JsonSerializer.Deserialize<List<UserListType>>(ssCache);
                    for (int i = 0; i < users.Count; i++)
                    {
                        // index records the entry's position in users, which slUserItem_Tapped
                        // uses to look the entry up again.
                        users[i].index = i;
                        users[i].fontsize = fontsize;
                        users[i].framewidth = framewidth;
                        users[i].frameheight = frameheight;
                        users[i].col0 = col0;
                        users[i].col1 = col1;
                        users[i].frameedge = frameedge;
                        users[i].framemargin = FrameThickness;
                        users[i].framepadding = FramePadding;
                        users[i].starmargin = StarThickness;
                        users[i].labelmargin = LabelThickness;
                        // RoleID 2 is drawn in red and every other role in dark blue.
                        users[i].color = "#00008F";
                        if (users[i].RoleID == 2) users[i].color = "#FF0000";
                        // Any name not containing ".jpg" (case-insensitive) falls back to the
                        // placeholder, e.g. "a.png" becomes "xprofile.png" while "Photo.JPG" is
                        // kept.
                        if (string.IsNullOrEmpty(users[i].imagefilename)) users[i].imagefilename = "xprofile.png";
                        else if (!users[i].imagefilename.ToLower().Contains(".jpg")) users[i].imagefilename = "xprofile.png";
                    }
                    if (users.Count > 0)
                    {
                        clv1.ItemsSource = users.ToList();
                        ssItsCached = true;
                    }
                }
                catch { }
            }

            // Offline, the page keeps whatever the cache produced, or stays empty.
            if (!MyClass.INTERNET()) return;
            // With cached data already on screen, the request waits 2 seconds and shows no
            // spinner; otherwise the activity indicator is shown while loading.
            if (ssItsCached) await Task.Delay(2000); else ai1.IsVisible = true;
            ssReq = await MyClass.SendRequestPostAsync(new Req() { req = "userlist", v0 = App.clublist_id.ToString() });
            // A response identical to the cached text, an empty response, or one starting with
            // App.ErrorOfSendRequest leaves the current list untouched.
            if (ssReq == ssCache) { ai1.IsVisible = false; return; }
            if (MyClass.vbLength(ssReq) == 0) { ai1.IsVisible = false; return; }
            if (MyClass.vbStartsWith(ssReq, App.ErrorOfSendRequest)) { ai1.IsVisible = false; return; }

            try
            {
                users = System.Text.Json.JsonSerializer.Deserialize<List<UserListType>>(ssReq);
                for (int i = 0; i < users.Count; i++)
                {
                    users[i].index = i;
                    users[i].fontsize = fontsize;
                    users[i].framewidth = framewidth;
                    users[i].frameheight = frameheight;
                    users[i].col0 = col0;
                    users[i].col1 = col1;
                    users[i].frameedge = frameedge;
                    users[i].framemargin = FrameThickness;
                    users[i].framepadding = FramePadding;
                    users[i].starmargin = StarThickness;
                    users[i].labelmargin = LabelThickness;
                    users[i].color = "#00008F";
                    if (users[i].RoleID == 2) users[i].color = "#FF0000";
                    if (string.IsNullOrEmpty(users[i].imagefilename)) users[i].imagefilename = "xprofile.png";
                    else if (!users[i].imagefilename.ToLower().Contains(".jpg")) users[i].imagefilename = "xprofile.png";
                }

                // Only a non-empty list replaces the display and overwrites the cache, so an empty
                // server list never clears a cached one.
                if (users.Count > 0)
                {
                    ssItsNew = true;
                    clv1.ItemsSource = users.ToList();
                    await App.Database.SaveOrUpdateTextAsync(ssReqKey, ssReq);
                }
            }
            catch { }

            ai1.IsVisible = false;
            // Clears the list only when neither the cache nor the server produced any entries.
            if (!ssItsCached && !ssItsNew) clv1.ItemsSource = null;
        }

        private async void slUserItem_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) return;
                // Assumes the tapped layout's first gesture recognizer is the tap recognizer; a
                // failed cast is caught below and written to the console.
                TapGestureRecognizer tg = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (tg == null) return;
                string ssIndex = tg.CommandParameter.ToString();
                if (string.IsNullOrEmpty(ssIndex)) return;
                int i = int.Parse(ssIndex);
                // A negative index, or an image name without ".jpg", shows a toast instead of
                // opening the viewer.
                if (i < 0) { MyClass.ShowToast(Localization.Instance["usr_ax_emt"]); return; }
                if (string.IsNullOrEmpty(users[i].imagefilename)) { MyClass.ShowToast(Localization.Instance["usr_ax_emt"]); return; }
                if (!users[i].imagefilename.ToLower().Contains(".jpg")) { MyClass.ShowToast(Localization.Instance["usr_ax_emt"]); return; }
                // AxView takes its title and image from these static App fields, so they must be
                // set before the push.
                App.ImgAxTitle = users[i].name;
                App.ImgAxSource = users[i].imagefilename;
                await Navigation.PushModalAsync(new AxView(), App.animationTF);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        async void part_view_Refreshing(System.Object sender, System.EventArgs e)
        {
            // OnAppearing is async void and not awaited, so IsRefreshing is cleared as soon as it
            // reaches its first await, before loading completes.
            isfirsttime = true;
            OnAppearing();
            part_view.IsRefreshing = false;
        }
    }
}

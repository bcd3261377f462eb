/*
 * Shows the users of the selected majma with their pigeon counts, first from locally stored text
 * and then from the server. On first appearance, ShowCachedRaceMorabiList fills the list from the
 * stored response. After a short pause, ShowRaceMorabiList requests fresh data. If the fresh text
 * matches the stored text it stops; otherwise it rebuilds the rows and saves the text under the
 * same key. Both loaders share the users list, which the tap handler indexes to open the chosen
 * user's pigeons. The retry button and pull-to-refresh both rerun the server load.
 */
using FFImageLoading.Forms;
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MELVOTIX
{
    public partial class ViewOnlineMajmaUser : ContentPage
    {
        /// <summary>
        /// Layout sizes are computed once per page and copied onto every row object, so the item
        /// template can read them from each row.
        /// </summary>
        int fontsize = MyClass.DSFont(2.19);
        int height1 = MyClass.DSW(12);
        int widthax = MyClass.DSW(13);
        int width1 = MyClass.DSW(12);
        int width2 = MyClass.DSW(87);
        /// <summary>
        /// A negative top margin pulls the element up over the one above it.
        /// </summary>
        Thickness margin1 = new Thickness
        {
            Top = -MyClass.DSW(1.75)
        };

        Thickness padding1 = new Thickness
        {
            Top = MyClass.DSW(0.5),
            Left = MyClass.DSW(1),
            Bottom = MyClass.DSW(0.5),
            Right = MyClass.DSW(1)
        };

        int frameedge = MyClass.DSW(6);
        Thickness framemargin = new Thickness
        {
            Left = 1,
            Right = 1,
            Top = 1,
            Bottom = 1
        };
        /// <summary>
        /// Holds the record read by ShowCachedRaceMorabiList; ShowRaceMorabiList compares the fresh
        /// response with its Content. The cache read can replace it with null.
        /// </summary>
        TimedTextData MyData = new TimedTextData();
        /// <summary>
        /// Set to true only after a server load produced a non-empty list; later reloads then keep
        /// the activity indicator hidden.
        /// </summary>
        bool MyDataBOOL = false;
        /// <summary>
        /// Shared by both loaders and itemClick_Tapped; it is replaced on every successful
        /// deserialize.
        /// </summary>
        List<RaceUserPigeonStatusType> users;
        /// <summary>
        /// OnAppearing runs again when a modal page opened from here is closed; this flag limits
        /// the loading to the first appearance.
        /// </summary>
        bool isfirsttime = true;
        public ViewOnlineMajmaUser()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int m5 = MyClass.DSW(1);
            lblTitle.Margin = new Thickness
            {
                Bottom = -m5,
                Left = m5,
                Right = m5
            };
            lblTitle.WidthRequest = MyClass.DSW(100);
            // App.selectedmajma4online must be set before this page is constructed, because the
            // title, request keys and tap handler all read it.
            lblTitle.Text = Localization.Instance["rac_usr_and_pgn_all"] + Environment.NewLine + App.selectedmajma4online.name;

            slSpace.HeightRequest = MyClass.DSW(10);
        }
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // The list is made visible again before reloading; if the reload still yields no
            // users, ShowRaceMorabiList switches back to the retry panel.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowRaceMorabiList();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            if (!isfirsttime)
                return;
            isfirsttime = false;

            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            // The indicator stays hidden while the cache is read, so cached rows appear without a
            // loading spinner.
            ai1.IsVisible = false;
            //first try fast view from cahce
            if (await ShowCachedRaceMorabiList() == 1)
            {
                // When the cache produced rows, they stay on screen for two seconds before the
                // network request starts.
                await Task.Delay(2000);
            }
            //then try more load data
            await ShowRaceMorabiList();
        }
        /// <summary>
        /// Returns 1 when the server list is shown or matches the cached text, and 0 otherwise.
        /// </summary>
        private async Task<int> ShowRaceMorabiList()
        {
            ai1.IsVisible = true;
            // The spinner is shown only when nothing has been loaded yet, meaning the cache had no
            // content and no earlier server load succeeded.
            if (MyData != null && MyClass.vbLength(MyData.Content) > 0)
            {
                ai1.IsVisible = false;
            }
            if (MyDataBOOL)
            {
                ai1.IsVisible = false;
            }

            try
            {
                Req request = new Req()
                {
                    req = "majmauserpigeon",
                    v0 = App.selectedmajma4online.id.ToString()
                };

                // The key must be built the same way as in ShowCachedRaceMorabiList so that the
                // saved text is found there. Including SelectedYear keeps each year's data under a
                // separate key.
                string ssReqKey = request.req + request.v0 + App.SelectedYear;
                string MyAllText = await MyClass.SendRequestPostAsync(request);
                // Responses that begin with App.ErrorOfSendRequest count as failures and fall
                // through to the retry check.
                if (!MyClass.vbStartsWith(MyAllText, App.ErrorOfSendRequest))
                {
                    // Text of 10 characters or fewer is treated as no data; for example, "[]" has
                    // a length of 2.
                    if (MyClass.vbLength(MyAllText) > 10)
                    {
                        users = System.Text.Json.JsonSerializer.Deserialize<List<RaceUserPigeonStatusType>>(MyAllText);
                        bool doingupdate = false;
                        if (MyData != null)
                        {
                            // If the text is identical to the cached text, the rows built from the
                            // cache are already current, so the method returns without rebuilding
                            // or saving again.
                            if (MyData.Content == MyAllText)
                            {
                                doingupdate = true;
                            }
                        }
                        if (doingupdate)
                        {
                            ai1.IsVisible = false;
                            return 1;
                        }

                        for (int i = 0; i < users.Count; i++)
                        {
                            // usertell receives the masked form of userid, while userid itself
                            // stays unchanged for the tap handler.
                            users[i].usertell = MyClass.MaskLast5(users[i].userid);

                            // For example, allpigeon=12 and okpigeon=0 gives "[12] " plus the zero
                            // text. With okpigeon=5 it gives "[12]", the count text, "[5] " and
                            // the remaining text.
                            if (users[i].okpigeon == 0)
                            {
                                users[i].counttext = "[" + users[i].allpigeon.ToString() + "] " + Localization.Instance["zero_of_all_pgn"];// "هیچ کبوتری ارسال نشده است";
                            }
                            else
                            {
                                users[i].counttext = "[" + users[i].allpigeon.ToString() + "]" + Localization.Instance["s_count_pgn"] + "[" + users[i].okpigeon.ToString() + "] " + Localization.Instance["n_of_png"];// تعداد کبوتر کل [تعداد کبوتر ارسالی] کل کبوتران ارسال شده
                            }
                            // iid is the 1-based position of the row. itemClick_Tapped rejects
                            // values of 0 or less, subtracts one and uses the result to index
                            // users.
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
                            // Any image name that does not contain ".jpg" in any letter case is
                            // replaced with the default image. For example, "a.PNG" becomes
                            // xprofile.png, while "A.JPG" is kept.
                            if (string.IsNullOrEmpty(users[i].img))
                            {
                                users[i].img = "xprofile.png";
                            }
                            else if (!users[i].img.ToLower().Contains(".jpg"))
                            {
                                users[i].img = "xprofile.png";
                            }
                        }
                        clv1.ItemsSource = users.ToList();

                        // Only a non-empty list is saved and marks MyDataBOOL. An empty list is
                        // still bound to the view, but the method returns 0 and continues to the
                        // retry check.
                        if (users.Count > 0)
                        {
                            //save cache
                            await App.Database.SaveOrUpdateTextAsync(ssReqKey, MyAllText);
                            MyDataBOOL = true;
                            ai1.IsVisible = false;
                            return 1;
                        }
                    }
                }


            }
            catch
            {
            }
            try
            {
                // The retry panel appears only when no users exist from either source, so rows
                // from the cache stay visible when the server load fails.
                if (users == null || users.Count == 0)
                {
                    clv1.ItemsSource = null;
                    part_view.IsVisible = false;
                    part_retry.IsVisible = true;
                }
            }
            catch
            {
            }
            ai1.IsVisible = false;
            return 0;
        }
        /// <summary>
        /// Reads the stored response for the same key and builds the rows exactly as the server
        /// path does. Returns 1 only for a non-empty list.
        /// </summary>
        private async Task<int> ShowCachedRaceMorabiList()
        {
            try
            {
                Req request = new Req()
                {
                    req = "majmauserpigeon",
                    v0 = App.selectedmajma4online.id.ToString()
                };

                string ssReqKey = request.req + request.v0 + App.SelectedYear;
                string MyAllText = string.Empty;

                // A missing record sets MyData to null, so the later comparison in
                // ShowRaceMorabiList is skipped.
                MyData = await App.Database.GetTextByIdAsync(ssReqKey);
                if (MyData == null)
                    return 0;
                MyAllText = MyData.Content;
                if (MyClass.vbLength(MyAllText) == 0)
                    return 0;
                if (!MyClass.vbStartsWith(MyAllText, App.ErrorOfSendRequest))
                {
                    if (MyClass.vbLength(MyAllText) > 10)
                    {
                        users = System.Text.Json.JsonSerializer.Deserialize<List<RaceUserPigeonStatusType>>(MyAllText);
                        for (int i = 0; i < users.Count; i++)
                        {
                            users[i].usertell = MyClass.MaskLast5(users[i].userid);

                            if (users[i].okpigeon == 0)
                            {
                                users[i].counttext = "[" + users[i].allpigeon.ToString() + "] " + Localization.Instance["zero_of_all_pgn"];// "هیچ کبوتری ارسال نشده است";
                            }
                            else
                            {
                                users[i].counttext = "[" + users[i].allpigeon.ToString() + "]" + Localization.Instance["s_count_pgn"] + "[" + users[i].okpigeon.ToString() + "] " + Localization.Instance["n_of_png"];// تعداد کبوتر کل [تعداد کبوتر ارسالی] کل کبوتران ارسال شده
                            }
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
                            else if (!users[i].img.ToLower().Contains(".jpg"))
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

            }
            catch
            {
            }
            try
            {
                // This is reached when the stored text is an error, is too short, yields an empty
                // list or throws an exception. The early returns above leave the list untouched.
                clv1.ItemsSource = null;
            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// Reads the first gesture recognizer of the tapped StackLayout to get the row's position.
        /// A failed cast, parse or index is swallowed, and nothing opens.
        /// </summary>
        async void itemClick_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (sender == null)
                    return;
                var tx = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (tx == null)
                    return;
                string sp = tx.CommandParameter.ToString();
                if (string.IsNullOrEmpty(sp))
                    return;
                int sp1 = int.Parse(sp);
                if (sp1 <= 0)
                    return;
                sp1 = sp1 - 1;
                // These App fields are set before ViewOnlineRacePigeon is created, so that page
                // has the majma, user and title ready.
                App.rUserPigeonReq = "majmaonline4user";
                App.rUserPigeonId = App.selectedmajma4online.id;
                App.rUserPigeonTell = users[sp1].userid;
                App.rUserPigeonTitle = Localization.Instance["majma"] + " " + App.selectedmajma4online.name + Environment.NewLine + Localization.Instance["pigeons"] + " " + users[sp1].username;
                await Navigation.PushModalAsync(new ViewOnlineRacePigeon(), App.animationTF);
            }
            catch
            {
            }
        }

        private async void part_view_Refreshing(object sender, EventArgs e)
        {
            await ShowRaceMorabiList();
            // The refresh indicator is turned off whether the reload succeeded or not.
            part_view.IsRefreshing = false;
        }
    }
}

/*
 * Drives the app's home screen. The constructor sizes the controls, fills clv1 with sixteen menu
 * entries and starts a one-second timer. The timer's handler, marshalled to the main thread,
 * blinks the message glyph, runs queued or periodic update checks, fetches the online-status text
 * and loads the signed-in user's profile until it is accepted. OnAppearing shows the home HTML
 * from App.MainPageText or its SecureStorage copy, then refreshes it from the server, whose marker
 * comments switch login, payment, inbox and access flags held in App's static state. Menu taps
 * route by item key to modal pages or web views, and a language tap rebuilds the whole page.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MELVOTIX
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Cleared after the first OnAppearing that runs through without an exception.
        /// </summary>
        bool isfirsttime = true;
        /// <summary>
        /// Ticks once a second with AutoReset and raises Elapsed on a pool thread. OnAppearing
        /// starts it and OnDisappearing stops it, so the polling below runs only while this page is
        /// shown.
        /// </summary>
        System.Timers.Timer Timer1;
        /// <summary>
        /// Re-entrancy guard for the timer body. Every read and write happens inside
        /// BeginInvokeOnMainThread, so a plain bool is enough. It stops a tick from starting a
        /// second round of checks while an earlier tick's awaited network calls are still running.
        /// </summary>
        bool Timer1ing;
        /// <summary>
        /// Stays false until LoadInfoForProfile accepts the server's user record. While it is false
        /// and the user is signed in, each idle tick requests the profile again.
        /// </summary>
        bool LoginMark;
        /// <summary>
        /// Set by the "update" menu item. The next idle timer tick consumes and clears it, running
        /// CheckForDavUpdate on the main thread.
        /// </summary>
        bool DavUpdate;
        /// <summary>
        /// Counts timer ticks toward UpdateCountTo. Starting ten short makes the first automatic
        /// check come soon after the page is built; after each check it restarts from 0.
        /// </summary>
        int UpdateCounter = 590;
        /// <summary>
        /// Both the trigger value and the clamp for UpdateCounter. Ticks that arrive while a check
        /// is still running cannot push the counter past it.
        /// </summary>
        int UpdateCountTo = 600;
        /// <summary>
        /// Ticks since the last successful online-status fetch. A fetch is tried whenever the value
        /// exceeds 60, so the starting 1000 (also restored by OnDisappearing) forces a fetch on the
        /// first idle tick after the page shows.
        /// </summary>
        int OnlineStatusCounter = 1000;
        /// <summary>
        /// Enables the online-status branch of the timer. OnAppearing sets it and OnDisappearing
        /// clears it.
        /// </summary>
        bool OnTop4OnlineStatus = true;
        /// <summary>
        /// Data for one menu tile; the list of these becomes clv1's ItemsSource. Every entry shares
        /// the same sizes and margins and differs only in key, localized text, ax file name and
        /// colours.
        /// </summary>
        public class myclass
        {
            /// <summary>
            /// menuitem_Tapped compares the tapped Frame's CommandParameter against these keys. A
            /// key not listed there makes the tap do nothing.
            /// </summary>
            public string key { get; set; }
            public string text { get; set; }
            public int fontsize { get; set; }
            public int axwidth { get; set; }
            public int radius { get; set; }
            /// <summary>
            /// Thickness is a struct, so each item holds its own copy of the shared margins built
            /// in subMainPage.
            /// </summary>
            public Thickness mainframemargin { get; set; }
            public Thickness subframemargin { get; set; }
            public Thickness axmargin { get; set; }
            public Thickness textmargin { get; set; }
            public string ax { get; set; }
            public string color1 { get; set; }
            public string color2 { get; set; }
            public string color3 { get; set; }
        }
        /// <summary>
        /// Order matters. InitializeComponent creates the named controls that MakeSize and
        /// subMainPage size and fill, and subMainPage starts the timer last.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            MakeSize();
            subMainPage();
        }
        /// <summary>
        /// Lays out the header controls, builds the menu list with values scaled through
        /// MyClass.DSW and MyClass.DSFont, binds it to clv1 and starts Timer1. Every menu text is
        /// read from Localization here, once, so a language change only appears in the fresh
        /// MainPage that ChangeLanguage creates.
        /// </summary>
        private void subMainPage()
        {
            MainStackLayout.Padding = new Thickness(
                 MyClass.DSW(2), MyClass.DSW(1.5), MyClass.DSW(2), MyClass.DSW(1)
                );
            lblVersion.Text = App.Version;
            // The negative right margin lets the sign-out image extend past the right edge of its
            // slot.
            ImageSignOut.Margin = new Thickness(
               MyClass.DSW(6), 0, MyClass.DSW(-3.5), 0);
            ImageSignOut.WidthRequest = MyClass.DSW(5);
            ImageSignOut.HeightRequest = MyClass.DSW(5);
            List<myclass> menuitems = new List<myclass>();
            // One Thickness per spacing role, reused by every item. Sides not named in an
            // initializer stay at zero, so axmargin has only a top, subframemargin has no top, and
            // textmargin's top is negative.
            var subframemargin = new Thickness
            {
                Left = MyClass.DSW(0.25),
                Right = MyClass.DSW(0.25),
                Bottom = MyClass.DSW(0.75),
            };
            var mainframemargin = new Thickness
            {
                Top = MyClass.DSW(1),
                Right = MyClass.DSW(1),
                Left = MyClass.DSW(1),
                Bottom = MyClass.DSW(1),
            };
            var axmargin = new Thickness
            {
                Top = MyClass.DSW(3)
            };
            var textmargin = new Thickness
            {
                Top = -(MyClass.DSW(0.5)),
                Right = MyClass.DSW(0.5),
                Left = MyClass.DSW(0.5),
                Bottom = MyClass.DSW(0.5),
            };
            // Computed once so every tile matches. c1 to c3 are the default colours, which three
            // items override.
            var fontsize = MyClass.DSFont(2.5);
            var radius = MyClass.DSW(8);
            var axwidth = MyClass.DSW(10);
            var c1 = "DarkBlue";
            var c2 = "White";
            var c3 = "DarkBlue";
            // Each block repeats the shared values; only key, text key, ax and sometimes colours
            // change. Adding a tile means copying a block and giving it a key that menuitem_Tapped
            // handles.
            menuitems.Add(new myclass
            {
                key = "majma",
                text = Localization.Instance["majma"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "majma.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });
            menuitems.Add(new myclass
            {
                key = "profile",
                text = Localization.Instance["usering"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "profile.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });
            menuitems.Add(new myclass
            {
                key = "race",
                text = Localization.Instance["races"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "race.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });
            menuitems.Add(new myclass
            {
                key = "renletix",
                text = Localization.Instance["renletix"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "renletix.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });
            menuitems.Add(new myclass
            {
                key = "clubs",
                text = Localization.Instance["clubs"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "club.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });
            menuitems.Add(new myclass
            {
                key = "shop",
                text = Localization.Instance["shop"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "shop.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });
            menuitems.Add(new myclass
            {
                key = "article",
                text = Localization.Instance["articles"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "article.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });
            menuitems.Add(new myclass
            {
                key = "contact",
                text = Localization.Instance["contact"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "msg.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });
            menuitems.Add(new myclass
            {
                key = "map",
                text = Localization.Instance["rahkesh"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "map.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });
            // Overrides color1 and color3 with its own colour, as the "nama" and "aparat" entries
            // do, while color2 stays the shared default.
            menuitems.Add(new myclass
            {
                key = "search",
                text = Localization.Instance["pelak"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "search.png",
                color1 = "Blue",
                color2 = c2,
                color3 = "Blue",
            });
            menuitems.Add(new myclass
            {
                key = "archives",
                text = Localization.Instance["archives"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "archives.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });
            menuitems.Add(new myclass
            {
                key = "www",
                text = Localization.Instance["website"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "www.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });
            menuitems.Add(new myclass
            {
                key = "nama",
                text = Localization.Instance["namayandegan"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "nama.png",
                color1 = "DarkGreen",
                color2 = c2,
                color3 = "DarkGreen",
            });

            menuitems.Add(new myclass
            {
                key = "update",
                text = Localization.Instance["update"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "update.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });
            menuitems.Add(new myclass
            {
                key = "aparat",
                text = Localization.Instance["video"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "aparat.png",
                color1 = "DarkRed",
                color2 = c2,
                color3 = "DarkRed",
            });
            menuitems.Add(new myclass
            {
                key = "top",
                text = Localization.Instance["tops"],
                fontsize = fontsize,
                axwidth = axwidth,
                radius = radius,
                subframemargin = subframemargin,
                mainframemargin = mainframemargin,
                axmargin = axmargin,
                textmargin = textmargin,
                ax = "top.png",
                color1 = c1,
                color2 = c2,
                color3 = c3,
            });

            // The list is bound only after every item is added; the keys it carries are what
            // menuitem_Tapped dispatches on.
            this.clv1.ItemsSource = menuitems;
            // OnAppearing also calls Start. Starting an already running System.Timers.Timer just
            // keeps it enabled.
            Timer1 = new System.Timers.Timer { AutoReset = true, Interval = 1000 };
            Timer1.Elapsed += OnTimer1Elapsed;
            Timer1.Start();
        }
        /// <summary>
        /// Hands each tick's work to the main thread, so UI controls and counters are touched only
        /// there. The glyph blink and UpdateCounter increment run on every tick. The rest runs only
        /// when no earlier tick is still awaiting, in this order: a queued manual update check, the
        /// profile load, the periodic update check, then the online-status fetch and lblText
        /// visibility.
        /// </summary>
        private void OnTimer1Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (App.inbox_new_msg && App.LogedIn)
                    {
                        // Swapping between two glyphs each tick makes the label blink while a new
                        // message is flagged for a signed-in user; otherwise the label is emptied.
                        if (this.lblMSG.Text == "✉️")
                            this.lblMSG.Text = "📩";
                        else
                            this.lblMSG.Text = "✉️";
                    }
                    else
                    {
                        this.lblMSG.Text = "";
                    }

                    // Counted outside the Timer1ing guard, so time spent in a slow check still
                    // counts. The clamp holds the value at UpdateCountTo until the check can run.
                    UpdateCounter++;

                    if (UpdateCounter > UpdateCountTo)
                        UpdateCounter = UpdateCountTo;


                    if (!Timer1ing)
                    {
                        Timer1ing = true;

                        // Cleared before the await, so each tap runs the check once. A tap made
                        // while the check is awaiting sets the flag again and queues one more run
                        // on a later idle tick.
                        if (DavUpdate)
                        {
                            DavUpdate = false;
                            await this.CheckForDavUpdate();
                        }

                        // The try catches only failures raised before LoadInfoForProfile's first
                        // await, because the returned task is discarded rather than awaited.
                        if (App.LogedIn)
                        {
                            try
                            {
                                if (!LoginMark)
                                {
                                    if (App.LogedIn)
                                        this.ai2.IsVisible = true;
                                    // Not awaited, so Timer1ing is released while the request is
                                    // still running. Only LoginMark turning true in
                                    // LoadInfoForProfile stops later ticks from starting it again.
                                    _ = this.LoadInfoForProfile();
                                }
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            // Reset while signed out, so after the next sign-in the profile is
                            // loaded again on an idle tick.
                            LoginMark = false;
                            this.ai2.IsVisible = false;
                        }
                        // Example: UpdateCounter starts at 590, so ten ticks raise it to 600 and
                        // that idle tick runs CheckForUpdate.
                        if (UpdateCounter >= UpdateCountTo)
                        {
                            await this.CheckForUpdate();
                            // Counting restarts only after the awaited check has finished, so
                            // automatic checks never overlap.
                            UpdateCounter = 0;
                        }
                        if (OnTop4OnlineStatus)
                        {
                            // Example: after a successful fetch the counter is set to 0 and then
                            // incremented to 1, so the next fetch comes when it reads 61, about
                            // sixty-one ticks later. A failed fetch leaves it above 60, so the
                            // fetch is retried on the next idle tick.
                            if (OnlineStatusCounter > 60)
                            {
                                if (await GetOnlineStatus())
                                {
                                    OnlineStatusCounter = 0;
                                }
                            }
                            OnlineStatusCounter++;
                            // Keeps the counter bounded while fetches keep failing; 1000 is the
                            // same value OnDisappearing restores.
                            if (OnlineStatusCounter > 1000)
                                OnlineStatusCounter = 1000;

                            // Visibility follows lblText's current length on every idle tick: more
                            // than ten characters shows it, and anything shorter hides it.
                            if (MyClass.vbLength(this.lblText.Text) > 10)
                                this.lblText.IsVisible = true;
                            else
                                this.lblText.IsVisible = false;
                        }

                        Timer1ing = false;
                    }
                });
            });
        }
        /// <summary>
        /// Returns true only when the reply is not an error, is longer than ten characters and
        /// contains the success marker. No connection, any other reply or an exception gives false,
        /// leaves lblText unchanged and lets the timer retry on the next idle tick.
        /// </summary>
        private async Task<bool> GetOnlineStatus()
        {

            if (!MyClass.INTERNET())
            {
                return false;
            }
            try
            {
                var Req = new Req
                {
                    req = "getonlinestatus",
                };
                string x = await MyClass.SendRequestPostAsync(Req);
                if (!MyClass.vbStartsWith(x, App.ErrorOfSendRequest))
                {
                    if (MyClass.vbLength(x) > 10)
                    {
                        if (MyClass.vbContain(x, "_smm_ok_loaded_online_status_"))
                        {
                            // The marker is replaced with a space rather than removed, so text on
                            // either side of it stays separated.
                            this.lblText.Text = x.Replace("_smm_ok_loaded_online_status_", " ");
                            return true;
                        }
                    }
                }
            }
            catch
            {

            }
            return false;
        }
        /// <summary>
        /// Manual update check, started from the "update" menu item through DavUpdate; every
        /// outcome ends in an alert.
        /// </summary>
        private async Task<bool> CheckForDavUpdate()
        {
            if (!MyClass.INTERNET())
            {
                await this.DisplayAlert(Localization.Instance["update"], Localization.Instance["no_internet"], Localization.Instance["ok"]);
                // Without a connection the user is told at once and no request is sent.
                return false;
            }
            try
            {
                var Req = new Req
                {
                    req = "davupdate",
                };
                string x = await MyClass.SendRequestPostAsync(Req);
                // Replies are matched by prefix; only these two prefixes are treated as answers.
                if (MyClass.vbStartsWith(x, "update,true"))
                {
                    await this.DisplayAlert(Localization.Instance["update"], Localization.Instance["fnd_new_update"], Localization.Instance["ok"]);
                    await Navigation.PushModalAsync(new Update(), App.animationTF);

                    return true;
                }
                if (MyClass.vbStartsWith(x, "update,false"))
                {
                    await this.DisplayAlert(Localization.Instance["update"], Localization.Instance["no_new_update"], Localization.Instance["ok"]);
                    return false;
                }
            }
            catch
            {

            }
            // Reached on any reply matching neither prefix, or after an exception, so a malformed
            // reply is reported as a server connection error.
            await this.DisplayAlert(Localization.Instance["update"], Localization.Instance["server_con_err"], Localization.Instance["ok"]);
            return false;
        }
        /// <summary>
        /// Fills lblUser with the guest text when signed out. When signed in it shows the profile
        /// name, falling back to App.Mobile if the name is null or empty. Contains no await and
        /// always yields 0.
        /// </summary>
        private async Task<int> ShowTopName()
        {
            if (!App.LogedIn)
            {
                this.lblUser.Text = Localization.Instance["gust_user"];
            }
            else
            {
                this.ai2.IsVisible = false;
                if (string.IsNullOrEmpty(App.UserData.name))
                    this.lblUser.Text = App.Mobile;
                else
                    this.lblUser.Text = App.UserData.name;
            }

            return 0;

        }
        /// <summary>
        /// Renders App.MainPageText into WebView1 and sizes the view from a three-digit number that
        /// follows the App.HeightSign4Webview marker.
        /// </summary>
        private async Task<int> ShowPage()
        {
            var s = new HtmlWebViewSource { Html = App.MainPageText };
            try
            {
                if (!string.IsNullOrEmpty(App.MainPageText))
                    if (App.MainPageText.Length > 16)
                    {
                        // Example: if the marker begins at index 40, the characters at indexes 52
                        // to 54 are parsed, so "085" gives 85. Non-digits or reading past the end
                        // throw, and the catch uses 100. Texts that are empty or 16 characters or
                        // shorter keep the previous HomePageHeight.
                        var x = App.MainPageText.IndexOf(App.HeightSign4Webview);
                        App.HomePageHeight = int.Parse(App.MainPageText.Substring((x + 12), 3));
                    }
            }
            catch
            {
                App.HomePageHeight = 100;
            }
            this.WebView1.HeightRequest = MyClass.DSH(App.HomePageHeight);
            this.WebView1.Source = s;
            Console.WriteLine("forceHTML ok");
            return 0;
        }
        /// <summary>
        /// Pauses background work while another page covers this one. Online-status fetches stop,
        /// the counter is set to 1000 so they resume at once on return, and the timer stops, so no
        /// blinking or update checks run until OnAppearing restarts it.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.OnTop4OnlineStatus = false;
            OnlineStatusCounter = 1000;
            Timer1.Stop();
            // Unsubscribe from the LanguageChanged message
            MessagingCenter.Unsubscribe<object, string>(this, "LanguageChanged");
        }
        /// <summary>
        /// Refreshes everything each time the page shows. The steps run in sequence, so an
        /// exception at any step skips all later ones and is swallowed by the outer catch.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                App.SelectedYear = "*";

                base.OnAppearing();

                // Re-enables the online-status fetch and restarts the timer stopped in
                // OnDisappearing. OnlineStatusCounter is at 1000 on first show and after
                // OnDisappearing, so the first idle tick fetches.
                this.OnTop4OnlineStatus = true;
                Timer1.Start();
                if (!App.LogedIn)
                {
                    this.ImageSignOut.IsVisible = false;
                }
                else
                {
                    this.ImageSignOut.IsVisible = true;
                }
            // The language comes from Preferences, defaulting to "fa". All three labels are greyed
            // and the active one is turned white, so a stored code other than these three leaves
            // none highlighted.
            var lang = Preferences.Get("language", "fa");
            System.Console.WriteLine(lang);
            this.lblPersian.TextColor = Color.FromRgb(102, 102, 102);
            this.lblArabic.TextColor = Color.FromRgb(102, 102, 102);
            this.lblEnglish.TextColor = Color.FromRgb(102, 102, 102);
            if (lang == "fa")
            {
                this.lblPersian.TextColor = Color.White;
            }
            else if (lang == "ar")
            {
                this.lblArabic.TextColor = Color.White;
            }
            else if (lang == "en")
            {
                this.lblEnglish.TextColor = Color.White;
            }

            // Shows a page as early as possible. It uses the in-memory text if it already has the
            // height marker; otherwise it adopts the copy ReloadHTMLand persisted under
            // App.MainPageTextKey, but only when that copy has the marker and differs from the
            // current text.
            if (MyClass.vbContain(App.MainPageText, App.HeightSign4Webview))
                await this.ShowPage();
            else
            {
                var ax = await SecureStorage.GetAsync(App.MainPageTextKey);
                if (MyClass.vbContain(ax, App.HeightSign4Webview))
                    if (App.MainPageText != ax)
                    {
                        App.MainPageText = ax;
                        await this.ShowPage();
                    }
            }
            // ShowPage runs again here unconditionally, so the view is rendered even when neither
            // branch above did. ReloadHTMLand then fetches a fresh copy, and TestUpdate opens the
            // Update page if a flag requires it.
            await this.ShowTopName();
                await this.ShowPage();
                await this.ReloadHTMLand();
                await this.TestUpdate();
                if (this.isfirsttime)
                {
                    this.isfirsttime = false;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Fetches the home HTML for the current language and reads control markers out of the
        /// reply. The req value is "text.html" normally and "text_.html" after a language change.
        /// ForceReloadHTML is cleared only once a reply with the height marker arrives, so a failed
        /// fetch sends the alternate request again next time. Without a connection nothing is sent.
        /// </summary>
        private async Task<int> ReloadHTMLand()
        {
            if (MyClass.INTERNET())
            {
                var Req = new Req
                {
                    req = "text.html",
                };
                var lang = Preferences.Get("language", "fa");
                Req.v0 = lang;
                if (App.ForceReloadHTML)
                {
                    Req.req = "text_.html";
                }
                string str = await MyClass.SendRequestPostAsync(Req);
                // Inbox markers are checked on every reply, including error replies. If both
                // appear, the old-message marker is checked second and wins.
                if (MyClass.vbContain(str, "<!--inbox_new_msg-->"))
                    App.inbox_new_msg = true;
                if (MyClass.vbContain(str, "<!--inbox_old_msg-->"))
                    App.inbox_new_msg = false;

                // A bad-token reply increments App.BadTokenCounter. Once the counter reaches
                // BadTokenCounterMAX it is pinned one above the max, and a signed-in user is
                // logged out: the stored mobile and token are removed, both access flags reset to
                // true and an alert is shown. Replies before that point only count.
                if (str == MyClass.BadTokenMessageFIX)
                {
                    App.BadTokenCounter++;
                    if (App.BadTokenCounter >= App.BadTokenCounterMAX)
                    {
                        App.BadTokenCounter = App.BadTokenCounterMAX + 1;
                        if (App.LogedIn)
                        {
                            App.LogedIn = false;
                            App.Mobile = "";
                            App.UserData = new UserDataType();
                            SecureStorage.Remove(App.MobileKey);
                            SecureStorage.Remove(App.TokenKey);
                            App.AccessProfile = true;
                            App.AccessPigeon = true;
                            await this.ShowTopName();
                            await DisplayAlert(Localization.Instance["sec_alert"], Localization.Instance["uto_logout_4_token"], Localization.Instance["ok"]);
                        }
                    }
                }
                else if (!MyClass.vbStartsWith(str, App.ErrorOfSendRequest))
                {
                    // Only replies carrying the height marker are treated as page content. A
                    // changed page is shown and then persisted, so OnAppearing can show it
                    // whenever App.MainPageText lacks the marker.
                    if (MyClass.vbContain(str, App.HeightSign4Webview))
                    {
                        if (App.MainPageText != str)
                        {
                            // Assigned before ShowPage because ShowPage parses App.MainPageText,
                            // not the local reply.
                            App.MainPageText = str;
                            await this.ShowPage();
                            await SecureStorage.SetAsync(App.MainPageTextKey, str);
                        }
                        App.ForceReloadHTML = false;

                    }

                    // "[Pa]" sets App.Paid to 1 and "[xPa]" sets it to 0. The second check wins
                    // when both appear, and a reply with neither leaves App.Paid unchanged.
                    if (MyClass.vbContain(str, "<!--[Pa]-->"))
                        App.Paid = 1;
                    if (MyClass.vbContain(str, "<!--[xPa]-->"))
                        App.Paid = 0;
                    // Users whose roleid is "2" skip every marker below. For others, "[Lo]" logs
                    // out a signed-in user, and "[Pr]" and "[Pi]" clear AccessProfile and
                    // AccessPigeon. The "x" variants set the flags back and are checked last, so
                    // they win when both are present.
                    if (App.UserData.roleid != "2")
                    {
                        if (MyClass.vbContain(str, "<!--[Lo]-->"))
                        {
                            if (App.LogedIn)
                            {
                                App.LogedIn = false;
                                App.Mobile = "";
                                App.UserData = new UserDataType();
                                SecureStorage.Remove(App.MobileKey);
                                SecureStorage.Remove(App.TokenKey);
                                App.AccessProfile = true;
                                App.AccessPigeon = true;
                                await this.ShowTopName();
                                await DisplayAlert(Localization.Instance["limited_access"], Localization.Instance["login_limited"], Localization.Instance["ok"]);
                            }
                        }
                        if (MyClass.vbContain(str, "<!--[Pr]-->"))
                            App.AccessProfile = false;
                        if (MyClass.vbContain(str, "<!--[Pi]-->"))
                            App.AccessPigeon = false;
                        if (MyClass.vbContain(str, "<!--[xPr]-->"))
                            App.AccessProfile = true;
                        if (MyClass.vbContain(str, "<!--[xPi]-->"))
                            App.AccessPigeon = true;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// While UpdateMst is set, every call opens the Update page modally; menuitem_Tapped relies
        /// on this to block the menu. A non-mandatory UpdateReq opens it only while
        /// App.UpdateRequested is still false, which is set first. CheckForUpdate only sets these
        /// flags; this method, run from OnAppearing and menu taps, acts on them.
        /// </summary>
        private async Task<int> TestUpdate()
        {

            if (App.UpdateMst)
            {
                //به اجبار بروزرسانی / Forced update
                await this.Navigation.PushModalAsync(new Update(), App.animationTF);
            }
            else if (App.UpdateReq && !App.UpdateMst)
            {
                if (!App.UpdateRequested)
                {
                    App.UpdateRequested = true;
                    await this.Navigation.PushModalAsync(new Update(), App.animationTF);
                }
            }
            return 0;
        }
        /// <summary>
        /// Periodic background check driven by the timer, skipped without a connection or once an
        /// update is mandatory. The reply is compared exactly with MyClass's fixed messages. The
        /// mandatory one sets UpdateMst, the requested one sets UpdateReq, and the bad-token one
        /// follows the same counter-and-logout rule as ReloadHTMLand. Any other reply or an
        /// exception changes nothing.
        /// </summary>
        private async Task<int> CheckForUpdate()
        {
            if (MyClass.INTERNET())
                if (!App.UpdateMst)
                {
                    //حتما این شرط باید براورده شود و بروز رسانی اجبار ی نداشته باشد
                    //「"The" condition must be met, and there should be no compulsory updates」
                    try
                    {
                        var Req = new Req
                        {
                            req = "check4update",
                        };
                        string x = await MyClass.SendRequestPostAsync(Req);
                        if (MyClass.vbLength(x) > 0)
                        {
                            if (x == MyClass.UpdateMessageFIXmst)
                                App.UpdateMst = true;
                            else
                          if (x == MyClass.UpdateMessageFIXreq)
                            {
                                if (!App.UpdateMst)
                                    App.UpdateReq = true;
                            }
                            else
                          if (x == MyClass.BadTokenMessageFIX)
                            {
                                App.BadTokenCounter++;
                                if (App.BadTokenCounter >= App.BadTokenCounterMAX)
                                {
                                    App.BadTokenCounter = App.BadTokenCounterMAX + 1;
                                    if (App.LogedIn)
                                    {
                                        App.LogedIn = false;
                                        App.Mobile = "";
                                        App.UserData = new UserDataType();
                                        SecureStorage.Remove(App.MobileKey);
                                        SecureStorage.Remove(App.TokenKey);
                                        App.AccessProfile = true;
                                        App.AccessPigeon = true;
                                        await this.ShowTopName();
                                        await DisplayAlert(Localization.Instance["sec_alert"], Localization.Instance["uto_logout_4_token"], Localization.Instance["ok"]);
                                    }
                                }
                                else
                                {
                                    // Reached only while BadTokenCounter is still below the max
                                    // after this increment.
                                    UpdateCounter = UpdateCountTo - 10;
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            return 0;
        }
        /// <summary>
        /// Sizes and spaces the header, the webview frame and the labels through MyClass.DSW, DSH
        /// and DSFont. Called from the constructor before subMainPage, and again by btn1_Clicked.
        /// </summary>
        private void MakeSize()
        {
            this.WebView1.WidthRequest = MyClass.DSW(96);
            this.WebView1.HeightRequest = MyClass.DSH(100);
            this.lblText.FontSize = MyClass.DSFont(2.6);
            this.lblText.Margin = new Thickness(
                0, MyClass.DSW(2), 0, -MyClass.DSW(1)
                );
            this.wwFrame.CornerRadius = MyClass.DSW(3);
            this.wwFrame.Padding = new Thickness(
                MyClass.DSW(1), MyClass.DSW(1), MyClass.DSW(1), MyClass.DSW(1)
                );
            this.wwFrame.Margin = new Thickness(
               MyClass.DSW(3), MyClass.DSW(2), MyClass.DSW(3), MyClass.DSW(1)
               );
            this.wwFrame.WidthRequest = MyClass.DSW(96);

            //fonts
            this.lblUser.FontSize = MyClass.DSFont(2.75f); ;
            this.lblUser.WidthRequest = MyClass.DSW(70);
            this.lblUser.Padding = new Thickness(
                 MyClass.DSW(2), 0, MyClass.DSW(2), 0
                );
            this.lblVersion.FontSize = MyClass.DSFont(3f);
            this.lblPersian.FontSize = MyClass.DSFont(2.5f);
            // The Arabic and English labels copy the Persian size, so all three language labels
            // always match.
            this.lblArabic.FontSize = this.lblPersian.FontSize;
            this.lblEnglish.FontSize = this.lblPersian.FontSize;
            this.slLang.Padding = new Thickness(
                                        MyClass.DSFont(2.5f), 0,
                                        MyClass.DSFont(2.5f), 0
                                );
            this.slLang.Spacing = MyClass.DSW(5);
            this.slLang.HeightRequest = MyClass.DSW(5);
            // صفحه اصلی
            this.slVerInx.Padding = new Thickness(
                               MyClass.DSW(2), MyClass.DSW(1), MyClass.DSW(2),
                               0
                );
            this.lblMSG.FontSize = MyClass.DSFont(4);
            this.ai2.Margin=new Thickness(
          0,
          MyClass.DSW(6.6),
          0,
          MyClass.DSW(6.6));
        }
        /// <summary>
        /// Re-applies every size from MakeSize and changes nothing else.
        /// </summary>
        private void btn1_Clicked(object sender, EventArgs e)
        {
            MakeSize();
        }

        /// <summary>
        /// Routes a menu tap by item key. While an update is mandatory, no key is handled and the
        /// Update page opens instead. Any exception, such as a sender that is not a Frame or a
        /// Frame with no gesture recognizers, is written to the console and the tap is dropped.
        /// </summary>
        private async void menuitem_Tapped(object sender, EventArgs e)
        {
            try
            {
                //بروزرسانی اجباری 
                if (App.UpdateMst)
                {
                    await this.TestUpdate();
                    return;
                }
                var lang = Preferences.Get("language", "fa");
                //「Extract the menu item key / Extract menu item key」
                if (((Frame)sender) == null) return;
                // The key is taken from the first gesture recognizer's CommandParameter, so that
                // recognizer must be a TapGestureRecognizer placed first on the Frame. A null
                // parameter throws on ToString and ends in the catch.
                var x = (TapGestureRecognizer)((Frame)sender).GestureRecognizers[0];
                if (x == null) return;
                var k = x.CommandParameter.ToString();
                if (string.IsNullOrEmpty(k))
                    return;
                // Query suffix appended to every web URL below. "from" carries the platform and
                // app version, and "key" gets a fresh MyClass.RandomString20 value on each tap.
                // The www and shop targets add a lang parameter; the others pick a page per
                // language instead.
                string pu = "?from=android" + App.Version + "&key=" + MyClass.RandomString20();
                // Race, clubs and majma all open the Country page and differ only in the
                // App.countryto value set before pushing it.
                if (k == "race")
                {
                    App.countryto = "race";
                    await Navigation.PushModalAsync(new Country(), App.animationTF);
                }
                else
                if (k == "profile")
                {
                    // Profile, map and the two header labels share one gate. Signed-out users go
                    // to Login, and signed-in users whose clubid is empty get an alert instead of
                    // the page.
                    if (!App.LogedIn)
                    {
                        await Navigation.PushModalAsync(new Login(), App.animationTF);
                    }
                    else
                    {
                        if (MyClass.vbLength(App.UserData.clubid) == 0)
                        {
                            await this.DisplayAlert(
                             Localization.Instance["profile"],
                             Localization.Instance["cant_login"] + System.Environment.NewLine + Localization.Instance["chk_net_and_try_again"],
                             Localization.Instance["ok"]);
                        }
                        else
                        {
                            await Navigation.PushModalAsync(new Profile(), App.animationTF);
                        }
                    }
                }
                else
                if (k == "clubs")
                {
                    App.countryto = "club";
                    await Navigation.PushModalAsync(new Country(), App.animationTF);
                }
                else
                if (k == "www")
                {
                    App.WebViewFormTitle = "www.portal.example";
                    App.WebViewFormUrl = "https://www.portal.example/" + pu + "&lang=" + lang;
                    await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
                }
                else
                if (k == "renletix")
                {
                    // Arabic and English each get their own page; every other code, including the
                    // "fa" default, falls to the fa page.
                    if (lang == "ar")
                        App.WebViewFormUrl = "https://www.portal.example/index_ar.html" + pu;
                    else
                   if (lang == "en")
                        App.WebViewFormUrl = "https://www.portal.example/index_en.html" + pu;
                    else
                        App.WebViewFormUrl = "https://www.portal.example/index_fa.html" + pu;

                    App.WebViewFormTitle = Localization.Instance["renletix"];
                    await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
                }
                else
                if (k == "shop")
                {
                    App.WebViewFormTitle = Localization.Instance["shop"];
                    App.WebViewFormUrl = "https://www.petshop.example/" + pu + "&lang=" + lang;
                    await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);

                }
                else
                if (k == "archives")
                {
                    App.WebViewFormTitle = Localization.Instance["archives"];
                    // Only Arabic has its own archive page; every other language shares the second
                    // URL.
                    if (lang == "ar")
                        App.WebViewFormUrl = "https://association.example/4application/archive_ar.html" + pu;
                    else
                        App.WebViewFormUrl = "https://race.association.example/Public/Archive_List.aspx" + pu;
                    await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
                }
                else
                if (k == "search")
                {
                    await Navigation.PushModalAsync(new PelakSearch(), App.animationTF);
                }
                else
                if (k == "article")
                {

                    // Arabic and English get dedicated article pages; any other language uses the
                    // third URL.
                    if (lang == "ar")
                        App.WebViewFormUrl = "https://association.example/4application/article_ar.html" + pu;
                    else
                          if (lang == "en")
                        App.WebViewFormUrl = "https://association.example/4application/article_en.html" + pu;
                    else
                        App.WebViewFormUrl = "https://www.association.example/education/learning.aspx" + pu;

                    App.WebViewFormTitle = Localization.Instance["articles"];
                    await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
                }
                else
                if (k == "majma")
                {
                    App.countryto = "majma";
                    await Navigation.PushModalAsync(new Country(), App.animationTF);
                }
                else
                if (k == "contact")
                {
                    await Navigation.PushModalAsync(new Comment(), App.animationTF);
                }
                else
                if (k == "map")
                {
                    if (!App.LogedIn)
                    {
                        await Navigation.PushModalAsync(new Login(), App.animationTF);
                    }
                    else
                    {
                        if (MyClass.vbLength(App.UserData.clubid) == 0)
                        {
                            await this.DisplayAlert(Localization.Instance["profile"], Localization.Instance["cant_use_rahkesh"] + System.Environment.NewLine + Localization.Instance["chk_net_and_try_again"], Localization.Instance["ok"]);
                        }
                        else
                        {
                            await Navigation.PushModalAsync(new Rahkesh(), App.animationTF);
                        }
                    }
                }
                else
                if (k == "update")
                {
                    // Only queues CheckForDavUpdate for the timer. Because the timer runs while
                    // this page is shown, the check starts on the next idle tick, about a second
                    // later.
                    DavUpdate = true;
                }
                else
                if (k == "aparat")
                {//اینستاگرام
                    this.OpenInstagram();
                }
                else
                if (k == "nama")
                {
                    // Only Arabic has a separate page here; every other language shares one.
                    if (lang == "ar")
                        App.WebViewFormUrl = "https://association.example/4application/sub_ar.html" + pu;

                    else
                        App.WebViewFormUrl = "https://association.example/4application/sub.html" + pu;

                    App.WebViewFormTitle = Localization.Instance["namayandegiha"];
                    await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
                }
                else
                if (k == "top")
                {
                    if (lang == "ar")
                        App.WebViewFormUrl = "https://association.example/4application/top_ar.html" + pu;
                    else
                        App.WebViewFormUrl = "https://association.example/4application/top.html" + pu;
                    App.WebViewFormTitle = Localization.Instance["tops"];
                    await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Each language tap only logs and passes its code to ChangeLanguage.
        /// </summary>
        private async void Persian_Tapped(object sender, EventArgs e)
        {
            Console.WriteLine("Persian");
            this.ChangeLanguage("fa");
        }

        private async void Arabic_Tapped(object sender, EventArgs e)
        {
            Console.WriteLine("Arabic");
            this.ChangeLanguage("ar");
        }
        private async void English_Tapped(object sender, EventArgs e)
        {
            Console.WriteLine("English");
            this.ChangeLanguage("en");
        }

        /// <summary>
        /// Tapping the active language does nothing. Otherwise ForceReloadHTML makes the next
        /// ReloadHTMLand send the alternate request and Localization switches. A new MainPage then
        /// replaces the current one, so its constructor reads every localized text again and starts
        /// its own timer.
        /// </summary>
        private async void ChangeLanguage(string langCode)
        {
            if (App.lang == langCode)
                return;
            App.ForceReloadHTML = true;
            Localization.Instance.SetLanguage(langCode, true);
            App.lang = langCode;
            MessagingCenter.Unsubscribe<object>(this, "LanguageChanged");
            var fg = new MainPage();
            Application.Current.MainPage = fg;
        }
        /// <summary>
        /// Launcher.CanOpenAsync checks whether an installed app handles the custom scheme; when
        /// none does, the web profile opens in the browser instead.
        /// </summary>
        private async void OpenInstagram()
        {
            string instagramUri = "instagram://user?username=example.portal";
            string fallbackUri = "https://www.instagram.com/example.portal"; // برای مرورگر

            if (await Launcher.CanOpenAsync(instagramUri))
            {
                await Launcher.OpenAsync(instagramUri);
            }
            else
            {
                // اگر اپ اینستاگرام نصب نبود، در مرورگر باز می‌کند
                await Launcher.OpenAsync(fallbackUri);
            }
        }
        /// <summary>
        /// Asks for confirmation, then clears the signed-in state in memory. It overwrites the
        /// stored mobile and token with empty strings rather than removing them. OnAppearing is
        /// then called directly, so the sign-out image hides, lblUser shows the guest text and the
        /// home page reloads for a signed-out user.
        /// </summary>
        private async void imgSignOut_Tapped(object sender, EventArgs e)
        {
            // Display confirm alert
            bool answer = await this.DisplayAlert(
                Localization.Instance["logout"],
                Localization.Instance["qu_logout"],
                Localization.Instance["yes"],
                Localization.Instance["no"]);

            if (answer)
            {
                App.LogedIn = false;
                App.UserData = new UserDataType();
                App.Mobile = "";
                App.Token = "";
                await SecureStorage.SetAsync(App.MobileKey, App.Mobile);
                await SecureStorage.SetAsync(App.TokenKey, App.Token);
                this.OnAppearing();
            }
        }

        /// <summary>
        /// Applies the same login and clubid gate as the profile menu item, then opens the Inbox
        /// page.
        /// </summary>
        private async void lblMSG_Tapped(object sender, EventArgs e)
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
            }
            else
            {
                if (MyClass.vbLength(App.UserData.clubid) == 0)
                {
                    await this.DisplayAlert(Localization.Instance["profile"],
                        Localization.Instance["cant_login"] + System.Environment.NewLine + Localization.Instance["chk_net_and_try_again"],
                        Localization.Instance["ok"]);
                }
                else
                {
                    //پیغام های من
                    await Navigation.PushModalAsync(new Inbox(), App.animationTF);
                }
            }
        }

        /// <summary>
        /// Applies the same gate, so tapping the header name acts as a shortcut to the Profile
        /// page.
        /// </summary>
        private async void lblUser_Tapped(object sender, EventArgs e)
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
            }
            else
            {
                if (MyClass.vbLength(App.UserData.clubid) == 0)
                {
                    await this.DisplayAlert(Localization.Instance["profile"], Localization.Instance["cant_login"] + System.Environment.NewLine + Localization.Instance["chk_net_and_try_again"], Localization.Instance["ok"]);
                }
                else
                {
                    await Navigation.PushModalAsync(new Profile(), App.animationTF);
                }
            }
        }
        /// <summary>
        /// Fetches the signed-in user's record by App.Mobile and applies it; the timer calls this
        /// without awaiting until LoginMark is set. An error reply, an empty list or a
        /// deserialization failure changes nothing, so the next idle tick tries again.
        /// </summary>
        private async Task<int> LoadInfoForProfile()
        {
            if (App.LogedIn)
            {
                if (MyClass.INTERNET())
                {
                    {
                        string resultOfSendRequest = await MyClass.SendRequestPostAsync(
                                new Req
                                {
                                    req = "getuserdata",
                                    v0 = App.Mobile, // mobile 
                                }
                            );
                        if (!MyClass.vbStartsWith(resultOfSendRequest, App.ErrorOfSendRequest))
                        {
                            try
                            {
                                List<UserDataType> AllPlayers = new List<UserDataType>();

                                // System.Text.Json with default options matches property names
                                // case-sensitively, so the JSON keys must match UserDataType's
                                // property names exactly. A literal "null" reply deserializes to
                                // null, throws on Count below, and the catch swallows it.
                                AllPlayers = JsonSerializer.Deserialize<List<UserDataType>>(resultOfSendRequest);

                                if (AllPlayers.Count > 0)
                                {
                                    if (AllPlayers[0].paid == 1)
                                        App.Paid = 1;
                                    else
                                        App.Paid = 0;
                                    // Only the first record is used. Role "2" is given full access
                                    // before the flags are derived, and is accepted below even
                                    // when loginuser is not 1.
                                    if (AllPlayers[0].roleid == "2")
                                    {
                                        AllPlayers[0].editprofile = 1;
                                        AllPlayers[0].addpigeon = 1;
                                    }
                                    if (AllPlayers[0].editprofile == 1)
                                        App.AccessProfile = true;
                                    else
                                        App.AccessProfile = false;
                                    if (AllPlayers[0].addpigeon == 1)
                                        App.AccessPigeon = true;
                                    else
                                        App.AccessPigeon = false;
                                    // An accepted record becomes App.UserData and sets LoginMark,
                                    // which stops further timer-driven loads. A rejected one logs
                                    // the user out the same way the "[Lo]" marker does in
                                    // ReloadHTMLand.
                                    if (AllPlayers[0].loginuser == 1 || AllPlayers[0].roleid == "2")
                                    {
                                        App.UserData = AllPlayers[0];
                                        this.LoginMark = true;
                                        this.ai2.IsVisible = false;
                                        await this.ShowTopName();
                                    }
                                    else
                                    {
                                        if (App.LogedIn)
                                        {
                                            App.LogedIn = false;
                                            App.Mobile = "";
                                            App.UserData = new UserDataType();
                                            SecureStorage.Remove(App.MobileKey);
                                            SecureStorage.Remove(App.TokenKey);
                                            App.AccessProfile = true;
                                            App.AccessPigeon = true;
                                            await this.ShowTopName();
                                            await DisplayAlert(Localization.Instance["limited_access"], Localization.Instance["login_limited"], Localization.Instance["ok"]);
                                        }

                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            return 0;
        }
    }
}

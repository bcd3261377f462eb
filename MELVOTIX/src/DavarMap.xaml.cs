/*
 * Shows the user's current GPS position on a Leaflet map inside a WebView and lets them send that
 * position to the server to start the selected race. On its first appearance, ShowLocation checks
 * internet, the GPS switch and location permission, then gets a fix, stores it as fixed-precision
 * strings and renders the map. Any failure swaps in a retry panel instead. A one-second timer
 * counts timer1counter down on the main thread; once it reaches zero, the timer blanks the map and
 * clears the stored coordinates, so buttonOK_Clicked can only send a recent position. The retry
 * and reload buttons rerun the lookup by resetting isfirsttime and calling OnAppearing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Timers;
using Xamarin.Essentials;
using MELVOTIX.Models;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DavarMap : ContentPage
    {
        bool disappeared = false;
        /// <summary>
        /// When true, ShowLocation ignores the last known location and asks for a fresh fix. The
        /// reload button sets it, and it is cleared only after a location has been obtained, so it
        /// stays set across failed attempts.
        /// </summary>
        bool mustreload = false;
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Disabling the timer while the page is hidden also freezes the countdown; OnAppearing
            // re-enables it.
            disappeared = true;

            if (Timer1 != null)
            {
                Timer1.Enabled = false;
            }
        }

        /// <summary>
        /// Fires every second on a pool thread. Its handler marshals to the main thread before
        /// touching controls, the counter or the coordinates.
        /// </summary>
        System.Timers.Timer Timer1;
        /// <summary>
        /// Re-entry flag for the tick body; a tick that finds it set does nothing.
        /// </summary>
        bool timer1ing = false;

        /// <summary>
        /// Makes OnAppearing run the location lookup only once; the buttons set it back to true to
        /// force another run.
        /// </summary>
        bool isfirsttime = true;

        /// <summary>
        /// Seconds left before the fetched coordinates expire. A successful ShowLocation resets it
        /// to 100, and a failure sets it to 0. Trace after success: ticks show 99 down to 1, the
        /// 99th tick reaches 0 and hides the number, and the 100th tick clears the map.
        /// </summary>
        int timer1counter = 100;

        /// <summary>
        /// Latitude and longitude as invariant strings with seven decimals. Both are injected into
        /// the map script and sent with the start request; empty means no usable position.
        /// </summary>
        string LocalRahkeshMapLat = "";
        string LocalRahkeshMapLng = "";

        public DavarMap()
        {
            InitializeComponent();

            UpdateScreen();

            lblTitle.Text = Localization.Instance["start_race"] + " " + App.selecteddavari.onvanmosabeghe;

            // The timer starts here, before the page appears, so the countdown already runs from
            // its initial 100 while the first lookup awaits.
            Timer1 = new System.Timers.Timer(1000);
            Timer1.Elapsed += new ElapsedEventHandler(OnTimer1Elapsed);
            Timer1.Start();
        }
        private void UpdateScreen()
        {
            // These two font sizes are assigned again below, and the later assignments are the
            // ones that take effect.
            lblretrymsg.FontSize = MyClass.DSFont(2.5);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int dsw1 = MyClass.DSW(1);
            // The negative bottom margin pulls the next row up by dsw1. The width subtracts both
            // side margins so that the label plus its margins spans DSW(100).
            lblTitle.Margin = new Thickness { Left = dsw1, Right = dsw1, Bottom = -dsw1 };
            lblTitle.WidthRequest = MyClass.DSW(100) - (dsw1 * 2);

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = MyClass.DSW(100);
            btnretry.FontSize = MyClass.DSFont(2.5);

            buttonOK.CornerRadius = MyClass.DSW(2);
            buttonOK.FontSize = MyClass.DSFont(2.5);
            buttonOK.WidthRequest = MyClass.DSW(48.75);

            // Reload copies OK's metrics so the two buttons in the row match.
            buttonReload.CornerRadius = buttonOK.CornerRadius;
            buttonReload.FontSize = buttonOK.FontSize;
            buttonReload.WidthRequest = buttonOK.WidthRequest;

            slRow1.Margin = new Thickness { Top = MyClass.DSW(1), Right = MyClass.DSW(1), Left = MyClass.DSW(1) };

            MapWebView.Margin = new Thickness { Right = MyClass.DSW(1), Bottom = MyClass.DSW(1) };
            MapWebView.WidthRequest = MyClass.DSW(98);
        }
        protected override bool OnBackButtonPressed()
        {
            Console.WriteLine("████ BACK ████");
            try
            {
                // Stops ticking as soon as back is pressed; any exception is swallowed so the back
                // navigation still proceeds.
                Timer1?.Stop();
            }
            catch { }
            return base.OnBackButtonPressed();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            disappeared = false;
            if (Timer1 != null)
            {
                Timer1.Enabled = true;
            }

            // Returning from a covering page only resumes the timer. The lookup runs again only
            // after a button has reset isfirsttime.
            if (isfirsttime == false) { return; }

            isfirsttime = false;
            int i = await ShowLocation();
            // Zero means the retry panel is showing. Clearing the coordinates and the counter
            // makes the next tick blank the map, and buttonOK then refuses to send.
            if (i == 0)
            {
                LocalRahkeshMapLat = "";
                LocalRahkeshMapLng = "";
                timer1counter = 0;
                buttonReload.Text = Localization.Instance["get_gps"];
            }
            else
            {
                // A fresh position gets the full 100-second window.
                timer1counter = 100;
            }
        }
        private void btnretry_Clicked(object sender, EventArgs e)
        {
            // OnAppearing is async void, so this call starts the lookup without waiting for it to
            // finish.
            isfirsttime = true;
            OnAppearing();
        }
        /// <summary>
        /// Returns 1 after rendering the map and 0 after showing the retry panel. The checks run in
        /// order (internet, GPS switch, permission, location), so the first failure decides the
        /// message.
        /// </summary>
        private async Task<int> ShowLocation()
        {
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;

            if (MyClass.INTERNET() == false)
            {
                lblretrymsg.Text = Localization.Instance["error"] + Environment.NewLine + Localization.Instance["no_internet"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                return 0;
            }

            var gpsService = DependencyService.Get<IGpsService>();
            if (!gpsService.IsGpsEnabled())
            {
                lblretrymsg.Text = Localization.Instance["error"] + Environment.NewLine + Localization.Instance["gps_is_off"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                // Besides showing the error, opens the device's location settings so the user can
                // turn GPS on and then press retry.
                gpsService.OpenSettings();
                return 0;
            }

            // Permission is requested only if it is not already granted and is then checked again,
            // so a denied prompt falls through to the error panel.
            PermissionStatus permission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (permission != PermissionStatus.Granted)
            {
                permission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
            if (permission != PermissionStatus.Granted)
            {
                lblretrymsg.Text = Localization.Instance["no_acc_to_gps"] + Environment.NewLine + Localization.Instance["try_again"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                return 0;
            }

            // The cached fix is used unless it is missing or a reload was requested; otherwise a
            // high-accuracy fix is requested with a 30-second timeout.
            Location location = await Geolocation.GetLastKnownLocationAsync();
            if (location == null || mustreload)
            {
                GeolocationRequest req = new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(30));
                location = await Geolocation.GetLocationAsync(req);
                if (location == null)
                {
                    lblretrymsg.Text = Localization.Instance["get_gps_err"] + Environment.NewLine + Localization.Instance["try_again"];
                    ai1.IsVisible = false;
                    part_retry.IsVisible = true;
                    part_view.IsVisible = false;
                    return 0;
                }
            }
            // F7 with the invariant culture gives a dot decimal and seven places. For example,
            // 35.68919753 becomes 35.6891975, which fits directly into the JavaScript array
            // literal.
            LocalRahkeshMapLat = location.Latitude.ToString("F7", System.Globalization.CultureInfo.InvariantCulture).Replace("/", ".");
            LocalRahkeshMapLng = location.Longitude.ToString("F7", System.Globalization.CultureInfo.InvariantCulture).Replace("/", ".");

            // Popup markup. The race origin and RahkeshMapFor are HTML-encoded so their text
            // cannot add tags, while the surrounding b and br tags stay real.
            string m1 = Localization.Instance["mabda"] + " <b>" + System.Net.WebUtility.HtmlEncode(Convert.ToString(App.selecteddavari.mabda)) + "</b>" + "<br>" + System.Net.WebUtility.HtmlEncode(Convert.ToString(App.RahkeshMapFor)) + "<br>" + LocalRahkeshMapLat + "<br>" + LocalRahkeshMapLng;
            mustreload = false;
            // Placeholders are replaced textually. The coordinates go in raw as numbers, while the
            // popup text passes through JsStringContent because it sits inside a single-quoted JS
            // string.
            HtmlWebViewSource htmlSource = new HtmlWebViewSource
            {
                Html =
    @"<link rel=""stylesheet"" href=""https://unpkg.com/leaflet@1.9.4/dist/leaflet.css"" />
    <script src=""https://unpkg.com/leaflet@1.9.4/dist/leaflet.js""></script>
    <style>
        #map {
            height: 100vh;
            width: 100vw;
        }
    </style>
</head>
<body>
    <div id=""map""></div>
    <script>
        var map = L.map('map').setView([@sMm@lat1@, @sMm@lng1@], 16);

        L.tileLayer('https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png', {
            attribution: '© OpenStreetMap contributors'
        }).addTo(map);

        var marker = L.marker([@sMm@lat1@, @sMm@lng1@], { draggable: false }).addTo(map)
            .bindPopup('@sMm@fromto@')
            .openPopup();

        // تابع برای دریافت مختصات فعلی نشانگر
        function getCurrentMarkerPosition() {
            var latLng = marker.getLatLng();
            return latLng.lat + ',' + latLng.lng;
        }

        marker.on('dragend', function (e) {
            var newLatLng = e.target.getLatLng();
            console.log('New Position: ' + newLatLng.lat + ', ' + newLatLng.lng);
        });
    </script>
</body>
</html>"
.Replace("@sMm@lat1@", LocalRahkeshMapLat)
.Replace("@sMm@lng1@", LocalRahkeshMapLng)
.Replace("@sMm@fromto@", JsStringContent(m1))
            };
            MapWebView.Source = htmlSource;

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
            return 1;
        }
        private static string JsStringContent(string s)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in s ?? "")
            {
                if (c == '\\')
                {
                    sb.Append("\\\\");
                }
                else if (c < 0x20 || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Sends the current coordinates and the selected race id as a startrace request, then maps
        /// the reply's prefix to a message and outcome.
        /// </summary>
        private async void buttonOK_Clicked(object sender, EventArgs e)
        {
            if (MyClass.INTERNET() == false)
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            if (await this.DisplayAlert(Localization.Instance["start_race"], Localization.Instance["q_str_rac_q"], Localization.Instance["yes"], Localization.Instance["no"]) == false)
            {
                return;
            }

            // The coordinates are emptied by a failed lookup and when the countdown expires; the
            // request goes out only when each string's vbLength is at least 3.
            if (LocalRahkeshMapLat.vbLength() < 3 || LocalRahkeshMapLng.vbLength() < 3)
            {
                MyClass.ShowToast(Localization.Instance["re_get_gps_err"]);
                return;
            }

            try
            {
                ai1.IsVisible = true;
                part_view.IsVisible = false;

                string ds = await MyClass.SendRequestPostAsync(new Models.Req()
                {
                    req = "startrace",
                    v0 = App.selecteddavari.f_racingid.ToString(),
                    v1 = LocalRahkeshMapLat,
                    v2 = LocalRahkeshMapLng
                });

                ai1.IsVisible = false;
                part_view.IsVisible = true;

                // Transport failures are recognized first by the App.ErrorOfSendRequest prefix,
                // then reply prefixes are matched in order. Branches that close the modal first
                // set App.davarmapresult: true for the two success replies, false for the
                // rejections. An error, false,0majma, or any unrecognized reply keeps the page
                // open for another attempt.
                if (ds.vbStartsWith(App.ErrorOfSendRequest))
                {
                    await this.DisplayAlert(Localization.Instance["error"], Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                }
                else if (ds.vbStartsWith("true,start"))
                {
                    await this.DisplayAlert(Localization.Instance["start_race"], Localization.Instance["complete"], Localization.Instance["return"]);
                    App.davarmapresult = true;
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else if (ds.vbStartsWith("true,majma"))
                {
                    await this.DisplayAlert(Localization.Instance["str_maj_rac"], Localization.Instance["its_main_str_ed_all"], Localization.Instance["return"]);
                    App.davarmapresult = true;
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else if (ds.vbStartsWith("false,davar"))
                {
                    await this.DisplayAlert(Localization.Instance["error"], Localization.Instance["cant_str_rac"], Localization.Instance["return"]);
                    App.davarmapresult = false;
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else if (ds.vbStartsWith("false,exist"))
                {
                    await this.DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_not_ext"], Localization.Instance["return"]);
                    App.davarmapresult = false;
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else if (ds.vbStartsWith("false,started"))
                {
                    await this.DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_is_str_bef"], Localization.Instance["return"]);
                    App.davarmapresult = false;
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else if (ds.vbStartsWith("false,ended"))
                {
                    await this.DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_is_end"], Localization.Instance["return"]);
                    App.davarmapresult = false;
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else if (ds.vbStartsWith("false,majma"))
                {
                    await this.DisplayAlert(Localization.Instance["error"], Localization.Instance["its_maj_rac_str_onl_by_adm"], Localization.Instance["return"]);
                    App.davarmapresult = false;
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else if (ds.vbStartsWith("false,0majma"))
                {
                    await this.DisplayAlert(Localization.Instance["error"], Localization.Instance["its_man_maj_rac_but_1"], Localization.Instance["return"]);
                }
                else
                {
                    await this.DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_str_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                }
            }
            catch
            {
                await this.DisplayAlert(Localization.Instance["error"], Localization.Instance["rac_str_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }

            // Runs after every path, including the catch, so the spinner is always hidden and the
            // map view restored.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
        private async void buttonReload_Clicked(object sender, EventArgs e)
        {
            // Forces a fresh GPS fix instead of the cached one, then reruns the lookup through
            // OnAppearing.
            mustreload = true;
            isfirsttime = true;
            OnAppearing();
        }
        private async void OnTimer1Elapsed(object sender, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
            // Controls, the counter and the coordinates are shared with the page's handlers, so
            // the whole tick body runs inside the main-thread callback.
            if (timer1ing) { return; }
            timer1ing = true;
            try
            {
                // Reached on the tick after the counter hit zero and on every later tick until a
                // lookup succeeds. It clears the coordinates and swaps the map for an empty page.
                if (timer1counter == 0)
                {
                    LocalRahkeshMapLat = "";
                    LocalRahkeshMapLng = "";
                    HtmlWebViewSource htmlSource = new HtmlWebViewSource
                    {
                        Html = "<html><body></body></html>"
                    };
                    MapWebView.Source = htmlSource;
                }

                timer1counter--;
                // Clamping keeps the counter at zero instead of going negative, so the zero branch
                // above keeps applying.
                if (timer1counter < 1) { timer1counter = 0; }

                buttonReload.Text = Localization.Instance["get_gps"];
                // The button shows the remaining seconds after the get_gps text, for example the
                // text followed by 42. At zero, only the bare text shows.
                if (timer1counter > 0) { buttonReload.Text += " " + timer1counter.ToString(); }
            }
            catch { }
            timer1ing = false;
            });
        }
    }
}

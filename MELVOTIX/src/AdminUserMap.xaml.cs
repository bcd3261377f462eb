/*
 * Shows an admin a map for the user held in App.selecteduser4admingps and lets the admin replace
 * that user's stored location with this device's current GPS fix. On first appearance the page
 * draws the user's stored coordinates through ShowLocationLOCAL. When those coordinates are
 * missing it shows a notice through ShowNoLocation instead. The reload button runs ShowLocation,
 * which reads this device's location and keeps it in AumRahkeshMapLat/Lng; buttonOK posts those
 * fields to the server and closes the page on success. Each map routine toggles the ai1 indicator
 * and the part_retry and part_view panels, and FromNewGpsRetry tells the retry button which
 * routine to rerun.
 */
using Plugin.SimpleAudioPlayer;
using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminUserMap : ContentPage
    {
        /// <summary>
        /// Coordinates of the last device fix, as seven-decimal invariant strings; only
        /// ShowLocation fills them, and buttonOK_Clicked reads them when saving.
        /// </summary>
        string AumRahkeshMapLat = "";
        string AumRahkeshMapLng = "";
        /// <summary>
        /// Set by the reload button so that ShowLocation skips the cached last-known location and
        /// asks for a fresh fix. It is cleared only after a fix is obtained, so a failed attempt
        /// keeps forcing a fresh reading on retry.
        /// </summary>
        bool mustreload = false;
        /// <summary>
        /// Chooses which routine btnretry reruns: true reruns ShowLocation (device fix), false
        /// reruns ShowLocationLOCAL (stored coordinates).
        /// </summary>
        bool FromNewGpsRetry = false;
        /// <summary>
        /// Lets OnAppearing load the map only once. It is cleared only after the login and role
        /// checks pass, so an early return to the login page leaves the first load pending for the
        /// next appearance.
        /// </summary>
        bool isfirsttime = true;
        /// <summary>
        /// Expects App.selecteduser4admingps to be set before the page is built, since the title
        /// reads its name here.
        /// </summary>
        public AdminUserMap()
        {
            InitializeComponent();
            UpdateScreen();
            lblTitle.Text = Localization.Instance["ggppss"] + " " + App.selecteduser4admingps.name;

        }
        /// <summary>
        /// Sizes and spaces the controls through the MyClass scaling helpers; it runs once, from
        /// the constructor.
        /// </summary>
        private void UpdateScreen()
        {
            lblretrymsg.FontSize = Models.MyClass.DSFont(2.5);
            btnretry.FontSize = Models.MyClass.DSFont(2.5);
            btnretry.CornerRadius = Models.MyClass.DSW(2);

            lblTitle.FontSize = Models.MyClass.DSFont(2.8);
            int ss1 = Models.MyClass.DSW(1);
            lblTitle.Margin = new Thickness { Bottom = -ss1, Left = ss1, Right = ss1 };
            // Title width is the full scaled width less the left and right margins, so the title
            // fits inside them.
            lblTitle.WidthRequest = Models.MyClass.DSW(100) - (ss1 * 2);


            // These overwrite the 2.5 font size set at the top, so lblretrymsg ends at 3.13.
            lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = Models.MyClass.DSW(100);
            btnretry.FontSize = Models.MyClass.DSFont(2.5);

            buttonOK.CornerRadius = Models.MyClass.DSW(2);
            buttonOK.FontSize = Models.MyClass.DSFont(2.5);
            buttonOK.WidthRequest = Models.MyClass.DSW(48.75);
            // The reload button copies the OK button's radius, font and width so both buttons
            // match.
            buttonReload.CornerRadius = buttonOK.CornerRadius;
            buttonReload.FontSize = buttonOK.FontSize;
            buttonReload.WidthRequest = buttonOK.WidthRequest;

            slRow1.Margin = new Thickness { Top = Models.MyClass.DSW(1), Right = Models.MyClass.DSW(1), Left = Models.MyClass.DSW(1) };


            MapWebView.Margin = new Thickness { Right = Models.MyClass.DSW(1), Bottom = Models.MyClass.DSW(1) };
            MapWebView.WidthRequest = Models.MyClass.DSW(98);
        }
        /// <summary>
        /// The login and role gates come before base.OnAppearing. Without a login, the Login page
        /// is pushed modally; for any roleid other than "2", this modal page closes itself.
        /// </summary>
        protected async override void OnAppearing()
        {
            if (App.LogedIn == false)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            if (App.UserData.roleid != "2")
            {
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }
            base.OnAppearing();


            // Chooses the first view: when vbLength exceeds 2 for both stored coordinates, they
            // are drawn; otherwise the no-location notice shows and the retry target becomes
            // ShowLocation.
            if (isfirsttime)
            {
                isfirsttime = false;
                if ((Models.MyClass.vbLength(App.selecteduser4admingps.userlat) > 2 && Models.MyClass.vbLength(App.selecteduser4admingps.userlng) > 2) == true)
                {
                    FromNewGpsRetry = false;
                    await ShowLocationLOCAL();
                }
                else
                {
                    await ShowNoLocation();

                    FromNewGpsRetry = true;
                }
            }
        }

        /// <summary>
        /// Reruns the routine selected by FromNewGpsRetry.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            if (FromNewGpsRetry == true)
            {
                await ShowLocation();
            }
            else
            {
                await ShowLocationLOCAL();
            }

        }
        /// <summary>
        /// Locates this device and draws it with the selected user's name and tell. Checks run in
        /// order: internet, GPS enabled, location permission, then the fix itself. Each failure
        /// shows part_retry with a message and returns 0. Only the no-internet branch sets
        /// FromNewGpsRetry; the other failures leave it as it was.
        /// </summary>
        private async Task<int> ShowLocation()
        {
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            if (Models.MyClass.INTERNET() == false)
            {

                FromNewGpsRetry = true;
                lblretrymsg.Text = Localization.Instance["error"] + Environment.NewLine + Localization.Instance["no_internet"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                return 0;
            }

            IGpsService service = DependencyService.Get<IGpsService>();


            if (!service.IsGpsEnabled())
            {
                lblretrymsg.Text = Localization.Instance["error"] + Environment.NewLine + Localization.Instance["gps_is_off"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;


                // Shows the retry panel first, then opens the device's location settings so GPS
                // can be turned on before pressing retry.
                service.OpenSettings();
                return 0;
            }

            var locPermissionWhenInUse = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            // Asks for permission only when it is not already granted; a refusal falls through to
            // the check below.
            if (locPermissionWhenInUse != PermissionStatus.Granted)
            {
                // Request permission
                locPermissionWhenInUse = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

            }
            if (locPermissionWhenInUse != PermissionStatus.Granted)
            {
                lblretrymsg.Text = Localization.Instance["no_acc_to_gps"] + Environment.NewLine + Localization.Instance["try_again"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                return 0;
            }

            // The cached last-known fix is used when present, unless a reload forces a new
            // reading, which may take up to 30 seconds at best accuracy.
            var location = await Geolocation.GetLastKnownLocationAsync();
            if (location == null || mustreload == true)
            {

                location = await Geolocation.GetLocationAsync(new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.Best,
                    Timeout = TimeSpan.FromSeconds(30)
                });
                if (location == null)
                {
                    lblretrymsg.Text = Localization.Instance["get_gps_err"] + Environment.NewLine + Localization.Instance["try_again"];
                    ai1.IsVisible = false;
                    part_retry.IsVisible = true;
                    part_view.IsVisible = false;
                    return 0;
                }
            }
            // Seven fixed decimals in invariant culture keep a dot separator for the JavaScript;
            // for example, 35.68919754 becomes "35.6891975".
            AumRahkeshMapLat = location.Latitude.ToString("F7", CultureInfo.InvariantCulture).Replace("/", ".");
            AumRahkeshMapLng = location.Longitude.ToString("F7", CultureInfo.InvariantCulture).Replace("/", ".");

            // Popup text: name and tell are HTML-encoded, while the coordinates are the digits
            // formatted above.
            string frmstr = @"<b>" + Localization.Instance["new_gps"] + @"</b><br>" + WebUtility.HtmlEncode(App.selecteduser4admingps.name) + @"<br>" + WebUtility.HtmlEncode(App.selecteduser4admingps.tell) + @"<br>" + AumRahkeshMapLat + @"<br>" + AumRahkeshMapLng;

            mustreload = false;

            var source = new HtmlWebViewSource();
            // A Leaflet page centred at zoom 16 with an OpenStreetMap tile layer and one marker
            // whose popup opens at once. The @sMm@ placeholders are replaced with the coordinates
            // and the popup text.
            source.Html = @"    <link rel=""stylesheet"" href=""https://unpkg.com/leaflet@1.9.4/dist/leaflet.css"" />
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

        L.marker([@sMm@lat1@, @sMm@lng1@]).addTo(map)
            .bindPopup('@sMm@fromto@')
            .openPopup();

    </script>
</body>
</html>".Replace("@sMm@lat1@", AumRahkeshMapLat).Replace("@sMm@lng1@", AumRahkeshMapLng).Replace("@sMm@fromto@", frmstr);
            MapWebView.Source = source;
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

            return 0;
        }

        /// <summary>
        /// Saves the device fix as the selected user's location: it posts request modirsetusergps
        /// with the user's tell, lat and lng, then reads the reply by its prefix.
        /// </summary>
        private async void buttonOK_Clicked(object sender, EventArgs e)
        {

            if (Models.MyClass.INTERNET() == false)
            {

                Models.MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            // Refuses coordinates that vbLength measures under 3. Only ShowLocation fills these
            // fields, so the stored-location view alone gives nothing to save.
            if (Models.MyClass.vbLength(AumRahkeshMapLat) < 3 || Models.MyClass.vbLength(AumRahkeshMapLng) < 3)
            {

                Models.MyClass.ShowToast(Localization.Instance["bad_gps_err"]);
                return;
            }
            try
            {
                ai1.IsVisible = true;
                part_view.IsVisible = false;

                var s = await Models.MyClass.SendRequestPostAsync(new Models.Req { req = "modirsetusergps", v0 = App.selecteduser4admingps.tell, v1 = AumRahkeshMapLat, v2 = AumRahkeshMapLng });
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                // A reply starting with ErrorOfSendRequest means the request did not reach the
                // server. A reply starting with "true,gps" means the location was saved, and the
                // page then closes. Any other reply counts as a save failure.
                if (Models.MyClass.vbStartsWith(s, App.ErrorOfSendRequest) == true)
                {
                    Models.MyClass.ShowToast(Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                }
                else if (Models.MyClass.vbStartsWith(s, "true,gps") == true)
                {
                    Models.MyClass.ShowToast(Localization.Instance["sav_gps"] + Environment.NewLine + Localization.Instance["complete"]);
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["sav_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                }
            }
            catch
            {
                // Any exception from the request or from reading the reply shows the same
                // save-failure alert.
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["sav_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }

            // Runs after each outcome, including the catch and a successful close, so the
            // indicator is hidden and the form shown again.
            ai1.IsVisible = false;
            part_view.IsVisible = true;

        }

        /// <summary>
        /// Forces a fresh device fix and redraws the map with it, which fills the fields that a
        /// later save needs.
        /// </summary>
        private async void buttonReload_Clicked(object sender, EventArgs e)
        {
            mustreload = true;
            await ShowLocation();

        }
        /// <summary>
        /// Draws the user's stored coordinates. They are parsed with the invariant culture, so a
        /// comma decimal such as "35,7" fails and falls back to ShowNoLocation. Parsed values are
        /// written back in round-trip form; for example, "35.70" becomes "35.7". The routine always
        /// returns 0.
        /// </summary>
        private async Task<int> ShowLocationLOCAL()
        {
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            if (Models.MyClass.INTERNET() == false)
            {

                // A retry after this failure reruns this routine.
                FromNewGpsRetry = false;
                lblretrymsg.Text = Localization.Instance["error"] + Environment.NewLine + Localization.Instance["no_internet"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                return 0;
            }



            double userLat;
            double userLng;
            if (!double.TryParse(App.selecteduser4admingps.userlat, NumberStyles.Float, CultureInfo.InvariantCulture, out userLat)
                || !double.TryParse(App.selecteduser4admingps.userlng, NumberStyles.Float, CultureInfo.InvariantCulture, out userLng))
            {
                await ShowNoLocation();
                return 0;
            }
            string userLatJs = userLat.ToString("R", CultureInfo.InvariantCulture);
            string userLngJs = userLng.ToString("R", CultureInfo.InvariantCulture);

            // The popup shows the raw stored strings, HTML-encoded, while the map itself uses the
            // parsed numbers.
            string frmstr = @"<b>" + Localization.Instance["loc_usr_gps"] + @"</b><br>" + WebUtility.HtmlEncode(App.selecteduser4admingps.name) + @"<br>" + WebUtility.HtmlEncode(App.selecteduser4admingps.tell) + @"<br><br>" + WebUtility.HtmlEncode(App.selecteduser4admingps.userlat) + @"<br>" + WebUtility.HtmlEncode(App.selecteduser4admingps.userlng);

            var source = new HtmlWebViewSource();
            source.Html = @"    <link rel=""stylesheet"" href=""https://unpkg.com/leaflet@1.9.4/dist/leaflet.css"" />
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

        L.marker([@sMm@lat1@, @sMm@lng1@]).addTo(map)
            .bindPopup('@sMm@fromto@')
            .openPopup();

    </script>
</body>
</html>".Replace("@sMm@lat1@", userLatJs).Replace("@sMm@lng1@", userLngJs).Replace("@sMm@fromto@", frmstr);
            MapWebView.Source = source;

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

            return 0;
        }

        /// <summary>
        /// Replaces the map with the localized no_usr_gps_alert text and shows part_view rather
        /// than the retry panel. It leaves FromNewGpsRetry unchanged and always returns 0.
        /// </summary>
        private async Task<int> ShowNoLocation()
        {
            var source = new HtmlWebViewSource();
            source.Html = Localization.Instance["no_usr_gps_alert"];
            MapWebView.Source = source;

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;



            return 0;
        }
    }
}

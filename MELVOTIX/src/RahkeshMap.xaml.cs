/*
 * Shows the device's location on a Leaflet map inside a WebView with a draggable marker, then
 * saves where the user leaves that marker as the start or end point of App.selectedrahkesh4online
 * on the server. OnAppearing runs ShowLocation only while isfirsttime is set, and the retry and
 * reload buttons reset that flag and call OnAppearing again; reload also sets mustreload to ask
 * for a fresh fix. ShowLocation checks, in order, internet, GPS, permission and location, and
 * switches between the ai1 indicator, the part_retry panel and the part_view panel. buttonOK first
 * reads the marker through JavaScript into App.RahkeshMapLat/Lng, then posts them, and on success
 * updates the selected item and closes the modal page.
 */
using MELVOTIX.Models;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RahkeshMap : ContentPage
    {
        /// <summary>
        /// When true, ShowLocation skips the last known location and requests a new one; the reload
        /// button sets it and ShowLocation clears it once a location is obtained.
        /// </summary>
        bool mustreload;
        /// <summary>
        /// Gates OnAppearing so the map loads only on the first appearance, not each time the page
        /// comes back into view; retry and reload set it to true before calling OnAppearing.
        /// </summary>
        bool isfirsttime = true;
        public RahkeshMap()
        {
            InitializeComponent();
            UpdateScreen();
            // App.RahkeshMapFor is also compared with the localized "mabda" text in buttonOK to
            // choose between start and end point.
            lblTitle.Text = Localization.Instance["select_gps"] + " " + App.RahkeshMapFor;
        }

        /// <summary>
        /// All sizes are derived from MyClass.DSW and MyClass.DSFont; for example the title is
        /// DSW(100) wide minus twice its DSW(1) side margin, so it fits between those margins.
        /// </summary>
        private void UpdateScreen()
        {
            lblretrymsg.FontSize = MyClass.DSFont(2.5);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int marg = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -marg, Left = marg, Right = marg };
            lblTitle.WidthRequest = MyClass.DSW(100) - (marg * 2);

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = MyClass.DSW(100);
            btnretry.FontSize = MyClass.DSFont(2.5);

            buttonOK.CornerRadius = MyClass.DSW(2);
            buttonOK.FontSize = MyClass.DSFont(2.5);
            buttonOK.WidthRequest = MyClass.DSW(48.75);

            // Copies the OK button's values so both buttons match, so it must stay after the
            // buttonOK lines.
            buttonReload.CornerRadius = buttonOK.CornerRadius;
            buttonReload.FontSize = buttonOK.FontSize;
            buttonReload.WidthRequest = buttonOK.WidthRequest;

            slRow1.Margin = new Thickness()
            {
                Top = MyClass.DSW(1),
                Right = MyClass.DSW(1),
                Left = MyClass.DSW(1)
            };

            MapWebView.Margin = new Thickness()
            {
                Right = MyClass.DSW(1),
                Bottom = MyClass.DSW(1)
            };
            MapWebView.WidthRequest = MyClass.DSW(98);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (!isfirsttime) { return; }
            isfirsttime = false;

            await ShowLocation();
        }

        private void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            // Calling OnAppearing directly also runs base.OnAppearing again before the gate is
            // passed.
            OnAppearing();
        }

        private async Task<int> ShowLocation()
        {
            // While working only the indicator is visible; each failure below shows part_retry
            // with a message, and success shows part_view. Every path returns 0, so the result
            // carries no information.
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;

            if (!MyClass.INTERNET())
            {
                lblretrymsg.Text = Localization.Instance["error"] + Environment.NewLine + Localization.Instance["no_internet"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                return 0;
            }

            IGpsService gps = DependencyService.Get<IGpsService>();

            if (!gps.IsGpsEnabled())
            {
                lblretrymsg.Text = Localization.Instance["error"] + Environment.NewLine + Localization.Instance["gps_is_off"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                // The settings screen is opened but the retry panel stays, so the user taps retry
                // after turning GPS on.
                gps.OpenSettings();
                return 0;
            }

            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            // Permission is requested only when not already granted; the second check catches a
            // refused request.
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

            }
            if (status != PermissionStatus.Granted)
            {
                lblretrymsg.Text = Localization.Instance["no_acc_to_gps"] + Environment.NewLine + Localization.Instance["try_again"];
                ai1.IsVisible = false;
                part_retry.IsVisible = true;
                part_view.IsVisible = false;
                return 0;
            }

            var location = await Geolocation.GetLastKnownLocationAsync();
            // The cached location is reused unless there is none or a reload was asked for; a
            // fresh fix uses best accuracy with a 30 second limit.
            if (location == null || mustreload)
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

            // F7 with the invariant culture gives seven decimals with a dot, for example 35.6892
            // becomes "35.6892000"; these shared values are what buttonOK checks and sends.
            App.RahkeshMapLat = location.Latitude.ToString("F7", CultureInfo.InvariantCulture).Replace("/", ".");
            App.RahkeshMapLng = location.Longitude.ToString("F7", CultureInfo.InvariantCulture).Replace("/", ".");
            // Popup text is the target name and both coordinates, separated by HTML line breaks.
            string fromto = App.RahkeshMapFor + "<br>" + App.RahkeshMapLat + "<br>" + App.RahkeshMapLng;

            mustreload = false;

            // The page is a template: every @sMm@lat1@, @sMm@lng1@ and @sMm@fromto@ token is
            // replaced by plain string replacement. The page defines getCurrentMarkerPosition,
            // which GetMarkerPosition calls by name, so renaming it there must be matched in C#.
            HtmlWebViewSource webViewSource = new HtmlWebViewSource
            {
                Html = @"<link rel=""stylesheet"" href=""https://unpkg.com/leaflet@1.9.4/dist/leaflet.css"" />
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

        var marker = L.marker([@sMm@lat1@, @sMm@lng1@], { draggable: true }).addTo(map)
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
                .Replace("@sMm@lat1@", App.RahkeshMapLat)
                .Replace("@sMm@lng1@", App.RahkeshMapLng)
                .Replace("@sMm@fromto@", fromto)
            };

            // تنظیم منبع WebView
            MapWebView.Source = webViewSource;

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            // Map panel is shown only after the WebView source has been set.
            part_view.IsVisible = true;

            return 0;
        }

        /// <summary>
        /// Evaluates getCurrentMarkerPosition in the WebView, which returns "lat,lng", parses both
        /// parts with the invariant culture and overwrites App.RahkeshMapLat/Lng; for example
        /// "35.7,51.4" becomes "35.7000000" and "51.4000000". On an exception, an empty result,
        /// fewer than two parts or a parse failure, the values set by ShowLocation are kept.
        /// </summary>
        private async Task<int> GetMarkerPosition()
        {
            string javascript = "getCurrentMarkerPosition()";
            string result;
            try
            {
                result = await MapWebView.EvaluateJavaScriptAsync(javascript);
            }
            catch
            {
                return 0;
            }
            if (!string.IsNullOrEmpty(result))
            {
                var coordinates = result.Split(',');
                if (coordinates.Length < 2) { return 0; }
                string lat = coordinates[0];
                string lon = coordinates[1];
                if (double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude) && double.TryParse(lon, NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
                {
                    App.RahkeshMapLat = latitude.ToString("F7", CultureInfo.InvariantCulture).Replace("/", ".");
                    App.RahkeshMapLng = longitude.ToString("F7", CultureInfo.InvariantCulture).Replace("/", ".");
                }
            }
            return 0;
        }

        private async void buttonOK_Clicked(object sender, EventArgs e)
        {
            // Internet is checked before reading the marker, so nothing is changed when offline.
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            await GetMarkerPosition();

            // Rejects coordinates whose MyClass.vbLength is below three, which catches values that
            // were never filled in.
            if (MyClass.vbLength(App.RahkeshMapLat) < 3 || MyClass.vbLength(App.RahkeshMapLng) < 3)
            {
                MyClass.ShowToast(Localization.Instance["bad_gps_err"]);
                return;
            }

            try
            {
                ai1.IsVisible = true;
                part_view.IsVisible = false;

                Req rqst = new Req();
                // Request name, and later which pair of fields is updated, depend on whether the
                // target text equals the localized "mabda" text; v0 carries the item id, v1
                // latitude and v2 longitude.
                if (App.RahkeshMapFor == Localization.Instance["mabda"])
                {
                    rqst.req = "fromrahkeshset";
                }
                else
                {
                    rqst.req = "torahkeshset";
                }
                rqst.v0 = App.selectedrahkesh4online.id.ToString();
                rqst.v1 = App.RahkeshMapLat;
                rqst.v2 = App.RahkeshMapLng;

                string sResult = await MyClass.SendRequestPostAsync(rqst);

                ai1.IsVisible = false;
                part_view.IsVisible = true;

                // Only a reply starting with "true,set" counts as saved; then the local item is
                // updated to match and the modal page is closed, otherwise an alert is shown and
                // the page stays open.
                if (MyClass.vbStartsWith(sResult, "true,set"))
                {
                    MyClass.ShowToast(Localization.Instance["select_gps"] + Environment.NewLine + Localization.Instance["complete"]);
                    if (App.RahkeshMapFor == Localization.Instance["mabda"])
                    {
                        App.selectedrahkesh4online.startlat = App.RahkeshMapLat;
                        App.selectedrahkesh4online.startlng = App.RahkeshMapLng;
                    }
                    else
                    {
                        App.selectedrahkesh4online.f_endlat = App.RahkeshMapLat;
                        App.selectedrahkesh4online.f_endlng = App.RahkeshMapLng;
                    }
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["sel_gps_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                }
            }
            catch
            {
                // Any exception while building or sending the request ends here with a toast.
                MyClass.ShowToast(Localization.Instance["try_again_err"]);
            }

            // Restores the map panel after every outcome, including the catch.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }

        private async void buttonReload_Clicked(object sender, EventArgs e)
        {
            // Forces a fresh location and reopens the gate so OnAppearing runs ShowLocation again.
            mustreload = true;
            isfirsttime = true;
            OnAppearing();
        }
    }
}

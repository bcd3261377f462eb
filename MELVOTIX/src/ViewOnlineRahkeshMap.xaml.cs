/*
 * Shows the route of the item held in App.selectedrahkesh4online on a Leaflet map inside a
 * WebView. OnAppearing fills an HTML template by replacing its tokens with that item's
 * coordinates, place texts and distance, then assigns the result to MapWebView. Coordinates pass
 * through JsNumber and texts through JsText before they are inserted into the script. The
 * isfirsttime flag limits the build to the first appearance, and the retry button clears the flag
 * to run it again.
 */
using MELVOTIX.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineRahkeshMap : ContentPage
    {
        #region Variables_Start
        /// <summary>
        /// Set to false on the first OnAppearing so the map is built once; btnretry_Clicked sets it
        /// back to true to force a rebuild.
        /// </summary>
        bool isfirsttime = true;
        #endregion Variables_End
        #region Main_Start
        public ViewOnlineRahkeshMap()
        {
            InitializeComponent();
            UpdateScreen();
            lblTitle.Text = Localization.Instance["rahkesh"] + " " + App.selectedrahkesh4online.onvanrahkesh;
        }
        private void UpdateScreen()
        {
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            this.btnretry.FontSize = MyClass.DSFont(2.5);
            this.btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int pMarging = MyClass.DSW(1);
            // The negative bottom margin pulls the next element up by pMarging, and the width
            // below subtracts both side margins so the title fits in DSW(100).
            lblTitle.Margin = new Thickness()
            {
                Bottom = -pMarging,
                Left = pMarging,
                Right = pMarging
            };
            lblTitle.WidthRequest = MyClass.DSW(100) - (pMarging * 2);
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = MyClass.DSW(100);
            this.btnretry.FontSize = MyClass.DSFont(2.5);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            #region Firsttime
            // Later appearances, such as returning from another page, keep the map that is already
            // loaded instead of rebuilding it.
            if (isfirsttime == false) { return; }
            isfirsttime = false;
            #endregion Firsttime
            #region Display_Start
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;

            #region MapWebView
            var htmlSource = new HtmlWebViewSource();
            htmlSource.Html = @"<!DOCTYPE html>
<html>
<head>
    <title> </title>
    <meta charset=""utf-8"">
    <meta name=""viewport"" content=""initial-scale=1,maximum-scale=1,user-scalable=no"">
    <link rel=""stylesheet"" href=""https://unpkg.com/leaflet@1.9.4/dist/leaflet.css"" />
    <script src=""https://unpkg.com/leaflet@1.9.4/dist/leaflet.js""></script>
    <style>
        body { margin: 0; padding: 0; }
        #map { position: absolute; top: 0; bottom: 0; width: 100%; }
        .popup-start, .popup-end {
            max-width: 200px;
            text-align: center;
        }
    </style>
</head>
<body>
    <div id=""map""></div>
    <script>
        var map = L.map('map').setView([@sMm@lat1@, @sMm@lng2@], 10);
        L.tileLayer('https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png', {
            attribution: '© OpenStreetMap contributors'
        }).addTo(map);
        var startLatLng = L.latLng(@sMm@lat1@, @sMm@lng1@);
        var endLatLng = L.latLng(@sMm@lat2@, @sMm@lng2@);
        var startMarker = L.marker(startLatLng).addTo(map)
            .bindPopup('<b>@sMm@mabda@</b><br>@sMm@from@', { className: ""popup-start"" });
        var endMarker = L.marker(endLatLng).addTo(map)
            .bindPopup('<b>@sMm@maghsad@</b><br>@sMm@to@', { className: ""popup-end"" });
        startMarker.openPopup();
        endMarker.openPopup();        
        var polyline = L.polyline([startLatLng, endLatLng], { color: 'blue' }).addTo(map);
        map.fitBounds(polyline.getBounds());
        var midLatLng = L.latLng(
            (startLatLng.lat + endLatLng.lat) / 2,
            (startLatLng.lng + endLatLng.lng) / 2
        );
        polyline.bindTooltip('@sMm@km@', { permanent: true, className: ""polyline-tooltip"", direction: ""center"" }).openTooltip(midLatLng);
    </script>
</body>
</html>"
                .Replace("@sMm@lat1@", JsNumber(App.selectedrahkesh4online.startlat))
                .Replace("@sMm@lng1@", JsNumber(App.selectedrahkesh4online.startlng))
                .Replace("@sMm@lat2@", JsNumber(App.selectedrahkesh4online.f_endlat))
                .Replace("@sMm@lng2@", JsNumber(App.selectedrahkesh4online.f_endlng))
                .Replace("@sMm@from@", JsText(App.selectedrahkesh4online.mabda))
                .Replace("@sMm@to@", JsText(App.selectedrahkesh4online.maghsad))
                .Replace("@sMm@km@", JsText(App.selectedrahkesh4online.kilometr + " km"))
                .Replace("@sMm@mabda@", "مبدا")
                .Replace("@sMm@maghsad@", "مقصد");
            // Leaflet and the tiles are fetched from the URLs in the HTML, so the map only renders
            // with network access.
            MapWebView.Source = htmlSource;
            #endregion MapWebView

            // The view is switched on as soon as the source is assigned; this does not wait for
            // the page to finish loading.
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
            #endregion Display_End
        }
        /// <summary>
        /// A value that fails invariant parsing, such as null or "35,7", becomes "0". A parsed
        /// value like "35.70" is written back with round-trip formatting as "35.7".
        /// </summary>
        private static string JsNumber(string value)
        {
            double number;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number.ToString("R", CultureInfo.InvariantCulture);
            }
            return "0";
        }
        /// <summary>
        /// HTML encoding turns ' into &amp;#39;, so a place name cannot end the single-quoted JS
        /// string early. Backslashes are doubled before the \r and \n escapes are added so those
        /// new backslashes stay single; "a\nb" becomes "a\\nb". U+2028 and U+2029 are escaped
        /// because they also end a JS string literal.
        /// </summary>
        internal static string JsText(string value)
        {
            if (value == null) { return string.Empty; }
            return WebUtility.HtmlEncode(value)
                .Replace("\\", "\\\\")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n")
                .Replace("\u2028", "\\u2028")
                .Replace("\u2029", "\\u2029");
        }
        private void btnretry_Clicked(object sender, EventArgs e)
        {
            this.isfirsttime = true;
            // Calls OnAppearing directly, which passes the first-time guard again and rebuilds the
            // whole page.
            this.OnAppearing();
        }
        #endregion Main_End
    }
}

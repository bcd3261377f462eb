/*
 * Shows a race's online positions on a Leaflet map inside a WebView. OnAppearing reads
 * App.onlinemap_allgps as a semicolon-separated list of comma-separated records. Each valid record
 * becomes JavaScript that adds a marker and a line from the start point. That script is spliced
 * into an HTML template together with the start point from App.onlinemap_lat1 and
 * App.onlinemap_lng1. TryJsNumber, JsNumber and JsString convert values before they are pasted
 * into the script, and the map is built once per page instance unless the retry button resets
 * isfirsttime.
 */
using MELVOTIX.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineRaceMap : ContentPage
    {
        /// <summary>
        /// Guards OnAppearing so the map HTML is built only on the first appearance;
        /// btnretry_Clicked sets it back to true to force a rebuild.
        /// </summary>
        private bool isfirsttime = true;

        public ViewOnlineRaceMap()
        {
            InitializeComponent();
            UpdateScreen();
            lblTitle.Text = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe;
        }

        private void UpdateScreen()
        {
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            var padding = MyClass.DSW(1.0);
            lblTitle.Margin = new Thickness()
            {
                Bottom = -padding,
                Left = padding,
                Right = padding
            };
            // Full width less the left and right margins so the title fits between them; the
            // negative bottom margin above pulls the next element up by the same padding.
            lblTitle.WidthRequest = MyClass.DSW(100) - (padding * 2);

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = MyClass.DSW(100);
            btnretry.FontSize = MyClass.DSFont(2.5);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (isfirsttime == false)
                return;
            isfirsttime = false;
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
            var markers = "";

            string[] colors = { "#ff0000", "#ff00ff", "#00ff00", "#0000ff", "#ff0000", "#00ee00", "#0000ff", "#990000", "#008800", "#000099", "#999900", "#990099", "#009999", "#999999" };
            // Starts above 13 so the first increment wraps to 0: markers use colors[0], colors[1]
            // up to colors[13], then start again at colors[0].
            var color = 100;
            // An exception while parsing ends the loop, but the markers built so far are kept and
            // the map is still shown.
            try
            {
                foreach (var entry in App.onlinemap_allgps.Split(';'))
                {
                    if (entry.vbContain(","))
                    {
                        var fields = entry.Split(',');
                        string lat, lng;
                        // A record needs at least seven fields, since indices 0 to 6 are read,
                        // plus a finite numeric latitude and longitude; any other record is
                        // skipped and does not advance the color.
                        if (fields.Count() > 6 && TryJsNumber(fields[0], out lat) && TryJsNumber(fields[1], out lng))
                        {
                            color += 1;
                            if (color > 13)
                                color = 0;
                            if (fields[2].vbStartsWith("07"))
                                fields[2] = fields[2].MaskLast5();
                            // Each marker's fitBounds call refits the view to its own line from
                            // the start point, so after the loop the view fits the last record's
                            // line. Popup fields are HTML-encoded, then JS-escaped: field 2 in
                            // bold, then field 3, field 5 with M/M, field 4 with KM, and field 6
                            // as an image URL.
                            markers += "var endLatLng = L.latLng(#s1, #s2); L.marker(endLatLng).addTo(map).bindPopup('#s3', { className: \"popup-end\" }).openPopup(); map.fitBounds(L.polyline([startLatLng, endLatLng], { color: '#s4' }).addTo(map).getBounds());"
                                .Replace("#s1", lat)
                                .Replace("#s2", lng)
                                .Replace("#s3", JsString("<b>" + WebUtility.HtmlEncode(fields[2]) + "</b><br>" + WebUtility.HtmlEncode(fields[3]) + "<br>" + WebUtility.HtmlEncode(fields[5]) + " M/M<br>" + WebUtility.HtmlEncode(fields[4]) + " KM<br>" + "<img src=\"" + WebUtility.HtmlEncode(fields[6]) + "\" style=\"width: 100px;\">"))
                                .Replace("#s4", colors[color]);
                        }
                    }
                }
            }
            catch
            {
            }

            HtmlWebViewSource htmlSource = new HtmlWebViewSource();

            // The markers are inserted before the other placeholders are replaced. JsString
            // escapes '@', so popup text cannot contain a placeholder token that the later Replace
            // calls would alter.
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
        var map = L.map('map').setView([@sMm@lat1@, @sMm@lng1@], 4);
        L.tileLayer('https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png', {
            attribution: ''/*© OpenStreetMap contributors*/
        }).addTo(map);
        var startLatLng = L.latLng(@sMm@lat1@, @sMm@lng1@);
        var startMarker = L.marker(startLatLng).addTo(map).bindPopup('<b>@sMm@mabda@</b><br>@sMm@from@', { className: ""popup-start"" });

@sMm@#@

        startMarker.openPopup();
    </script>
</body>
</html>"
.Replace("@sMm@#@", markers)
.Replace("@sMm@lat1@", JsNumber(App.onlinemap_lat1))
.Replace("@sMm@lng1@", JsNumber(App.onlinemap_lng1))
.Replace("@sMm@from@", JsString(WebUtility.HtmlEncode(App.onlinemap_from)))
.Replace("@sMm@mabda@", JsString(WebUtility.HtmlEncode(Localization.Instance["mabda"])));

            MapWebView.Source = htmlSource;
            ai1.IsVisible = false;
        }

        private static bool TryJsNumber(string s, out string result)
        {
            double v;
            if (s != null && double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v) && !double.IsNaN(v) && !double.IsInfinity(v))
            {
                // "R" with the invariant culture always writes a dot as the decimal separator,
                // e.g. " 35.70 " becomes "35.7" whatever the device culture.
                result = v.ToString("R", CultureInfo.InvariantCulture);
                return true;
            }
            // "null" keeps the generated script syntactically valid when the input is missing or
            // not a finite number.
            result = "null";
            return false;
        }

        private static string JsNumber(string s)
        {
            string result;
            // The success flag is ignored, so unparseable start coordinates reach the page as
            // null.
            TryJsNumber(s, out result);
            return result;
        }

        private static string JsString(string s)
        {
            // Null or empty input yields an empty string, which leaves the single-quoted literal
            // empty.
            if (string.IsNullOrEmpty(s))
                return "";
            var sb = new StringBuilder(s.Length);
            foreach (var c in s)
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c == '@' || c < 0x20 || c == '\u2028' || c == '\u2029')
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private void btnretry_Clicked(object sender, System.EventArgs e)
        {
            // Calling OnAppearing directly re-runs the whole build after clearing the guard,
            // including showing the activity indicator.
            isfirsttime = true;
            OnAppearing();
        }
    }
}

/*
 * Builds a Leaflet map page inside a WebView from data already held on App. The start point and
 * its label come from App.onlinemap_lat1, onlinemap_lng1 and onlinemap_from. The other points come
 * from App.onlinemap_allgps. Each point becomes a popup marker plus a line drawn from the start,
 * coloured by the group label in its eighth field. The HTML is built once, on the first
 * appearance. The retry button clears the flag and runs the build again.
 */
using MELVOTIX.Models;
using System;
using System.Linq;
using System.Net;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineMajmaMap : ContentPage
    {
        /// <summary>
        /// Guards OnAppearing so that coming back to this page does not rebuild the map;
        /// btnretry_Clicked sets it to true again.
        /// </summary>
        bool isfirsttime = true;
        public ViewOnlineMajmaMap()
        {
            InitializeComponent();

            UpdateScreen();
            // App.selectedmajma4online must be set before this page is created, because its name
            // is read here.
            lblTitle.Text = Localization.Instance["majma"] + " " + App.selectedmajma4online.name;
        }

        private void UpdateScreen()
        {
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            var tf = MyClass.DSW(1);
            // The title is inset by tf on each side, which is why its width is the full DSW(100)
            // minus 2 * tf.
            lblTitle.Margin = new Thickness { Bottom = -tf, Left = tf, Right = tf };
            lblTitle.WidthRequest = MyClass.DSW(100) - tf * 2;

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = MyClass.DSW(100);

            btnretry.FontSize = MyClass.DSFont(2.5);
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!isfirsttime) return;

            isfirsttime = false;
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

            var markers = "";
            var colors = new string[] { "#ff0000", "#ff00ff", "#00ff00", "#0000ff", "#ff0000", "#00ee00", "#0000ff", "#990000", "#008800", "#000099", "#999900", "#990099", "#009999", "#999999" };
            var colorClubs = new string[] { "#ff0000", "#ff00ff", "#00ff00", "#0000ff", "#ff0000", "#00ee00", "#0000ff", "#990000", "#008800", "#000099", "#999900", "#990099", "#009999", "#999999" };
            Int32 lastColor = -1;
            int color = 100;

            try
            {
                // Entries are separated by ';' and fields by ','. An entry needs at least eight
                // fields (index 0 to 7) to get a marker; shorter ones are skipped.
                foreach (var entry in App.onlinemap_allgps.Split(';'))
                {
                    if (entry.vbContain(","))
                    {
                        var fields = entry.Split(',');
                        if (fields.Count() > 7)
                        {
                            // Each new label in field 7 takes the next slot of colorClubs, and its
                            // index picks the colour. For example, the first new label gets slot 0
                            // ("#ff0000"), the next gets slot 1 ("#ff00ff"), and a repeated label
                            // finds its earlier slot. Once all 14 slots are used, further new
                            // labels share the last colour.
                            var found = Array.IndexOf(colorClubs, fields[7]);
                            if (found >= 0)
                            {
                                color = found;
                            }
                            else
                            if (lastColor + 1 == colors.Length)
                            {
                                color = lastColor;
                            }
                            else
                            {
                                lastColor += 1;
                                color = lastColor;
                                colorClubs[lastColor] = fields[7];
                            }

                            if (fields[2].vbStartsWith("07"))
                            {
                                fields[2] = MyClass.MaskLast5(fields[2]);
                            }

                            // Each marker adds a line from startLatLng and calls fitBounds, so the
                            // final view fits the line of the last entry.
                            markers += ("var endLatLng = L.latLng('#s1', '#s2'); " +
                                     "L.marker(endLatLng).addTo(map).bindPopup('#s3', { className: \"popup-end\" }).openPopup(); " +
                                     "map.fitBounds(L.polyline([startLatLng, endLatLng], { color: '#s4' }).addTo(map).getBounds());")
                                .Replace("#s1", JsEscape(fields[0]))
                                .Replace("#s2", JsEscape(fields[1]))
                                .Replace("#s3", JsEscape(WebUtility.HtmlEncode(fields[7]) + "<br><b>" + WebUtility.HtmlEncode(fields[2]) + "</b><br>" + WebUtility.HtmlEncode(fields[3]) + "<br>" + WebUtility.HtmlEncode(fields[5]) + " M/M<br>" + WebUtility.HtmlEncode(fields[4]) + " KM<br><img src=\"" + WebUtility.HtmlEncode(fields[6]) + "\" style=\"width: 100px;\">"))
                                .Replace("#s4", colors[color])
                                ;
                        }
                    }
                }
            }
            catch
            {

            }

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
        var map = L.map('map').setView(['@sMm@lat1@', '@sMm@lng1@'], 4);
        L.tileLayer('https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png', {
            attribution: ''/*© OpenStreetMap contributors*/
        }).addTo(map);
        var startLatLng = L.latLng('@sMm@lat1@', '@sMm@lng1@');
        var startMarker = L.marker(startLatLng).addTo(map).bindPopup('<b>مبدا</b><br>@sMm@from@', { className: ""popup-start"" });

@sMm@#@

        startMarker.openPopup();
    </script>
</body>
</html>"
                        .Replace("@sMm@#@", markers)
                        .Replace("@sMm@lat1@", JsEscape(App.onlinemap_lat1))
                        .Replace("@sMm@lng1@", JsEscape(App.onlinemap_lng1))
                        .Replace("@sMm@from@", JsEscape(WebUtility.HtmlEncode(App.onlinemap_from)))
                        ;

            MapWebView.Source = htmlSource;

            ai1.IsVisible = false;
        }

        private static string JsEscape(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                if (c < 0x20 || c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            // Calls OnAppearing directly, so the parse and the page build run again, replacing the
            // WebView source.
            OnAppearing();
        }
    }
}

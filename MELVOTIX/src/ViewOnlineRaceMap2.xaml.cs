/*
 * Shows a race on a satellite map by building a Leaflet HTML page and loading it into a WebView.
 * The start point and its label come from App.onlinemap_lat1, onlinemap_lng1 and onlinemap_from.
 * Every other point comes from the semicolon-separated App.onlinemap_allgps string, and each one
 * becomes a JavaScript snippet that adds a marker and a coloured line from the start. Values go
 * through JsEscape before they enter the script. The page is built on the first appearance, and
 * the retry button builds it again by clearing the guard flag.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using MELVOTIX.Models;
using static MELVOTIX.Models.MyClass;
using FFImageLoading.Forms;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineRaceMap2 : ContentPage
    {
        /// <summary>
        /// Guards OnAppearing so the map HTML is built once, not each time the page comes back into
        /// view.
        /// </summary>
        bool isfirsttime = true;
        public ViewOnlineRaceMap2()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the labels and button it sizes.
            UpdateScreen();
            lblTitle.Text = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe;
        }
        void UpdateScreen()
        {
            lblretrymsg.FontSize = DSFont(3.13);
            btnretry.FontSize = DSFont(2.5);
            btnretry.CornerRadius = DSW(2);

            lblTitle.FontSize = DSFont(2.8);
            int savehere1 = DSW(1);
            // The negative bottom margin pulls the next content up by one DSW(1) unit. The width
            // subtracts both side margins: if DSW(1) is 4 and DSW(100) is 400, the width is 392.
            lblTitle.Margin = new Thickness() { Bottom = -savehere1, Left = savehere1, Right = savehere1 };
            lblTitle.WidthRequest = DSW(100) - savehere1 * 2;
            lblretrymsg.FontSize = DSFont(3.13);
            lblretrymsg.WidthRequest = DSW(100);
            btnretry.FontSize = DSFont(2.5);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!isfirsttime)
                return;
            isfirsttime = false;

            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

            string markers = "";
            string[] colors = { "#ff0000", "#ff00ff","#00ff00", "#0000ff", "#ff0000", "#00ee00", "#0000ff", "#990000", "#008800", "#000099", "#999900", "#990099", "#009999", "#999999" };
            // Starts out of range so the first increment wraps it to 0. The first entry gets
            // colors[0], the next ones get 1 through 13, and then it wraps to 0 again.
            int color = 100;

            try
            {
                // Entries with no comma, or with fewer than seven fields, are skipped. An
                // exception ends the loop, but the markers built so far are still used.
                foreach (string entry in App.onlinemap_allgps.Split(';'))
                {

                    if (vbContain(entry, ","))
                    {
                        var fields = entry.Split(',');
                        if (fields.Count() > 6)
                        {
                            color = color + 1;
                            if (color > 13)
                                color = 0;

                            if (vbStartsWith(fields[2], "07"))
                                fields[2] = MaskLast5(fields[2]);

                            // Each snippet uses startLatLng from the page template. Its fitBounds
                            // call refits the view to the line from the start to this point, so
                            // the last entry sets the final view. Popup text is HTML-encoded and
                            // then JsEscape'd, so the literal tags act as markup while the field
                            // text stays plain text.
                            markers = markers + "var endLatLng = L.latLng('#s1', '#s2'); L.marker(endLatLng).addTo(map).bindPopup('#s3', { className: \"popup-end\" }).openPopup(); map.fitBounds(L.polyline([startLatLng, endLatLng], { color: '#s4' }).addTo(map).getBounds());".Replace("#s1", JsEscape(fields[0])).Replace("#s2", JsEscape(fields[1])).Replace("#s3", JsEscape("<b>" + System.Net.WebUtility.HtmlEncode(fields[2]) + "</b><br>" + System.Net.WebUtility.HtmlEncode(fields[3]) + "<br>" + System.Net.WebUtility.HtmlEncode(fields[5]) + " M/M<br>" + System.Net.WebUtility.HtmlEncode(fields[4]) + " KM<br><img src=\"" + System.Net.WebUtility.HtmlEncode(fields[6]) + "\" style=\"width: 100px;\">")).Replace("#s4", colors[color]);

                        }
                    }

                }
            }catch  { }

            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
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

        // ✅ فقط عکس هوایی (Satellite)
        L.tileLayer(
          'https://api.maptiler.com/maps/satellite/256/{z}/{x}/{y}.jpg?key=YOUR_MAPTILER_KEY',
          {
            maxZoom: 20,
            tileSize: 256,
            attribution: ''
          }
        ).addTo(map);

        var startLatLng = L.latLng('@sMm@lat1@', '@sMm@lng1@');
        var startMarker = L.marker(startLatLng)
            .addTo(map)
            .bindPopup('<b>@sMm@mabda@</b><br>@sMm@from@', { className: ""popup-start"" });

@sMm@#@

        startMarker.openPopup();
    </script>
</body>
</html>".Replace("@sMm@#@", markers).Replace("@sMm@lat1@", JsEscape(App.onlinemap_lat1)).Replace("@sMm@lng1@", JsEscape(App.onlinemap_lng1)).Replace("@sMm@from@", JsEscape(System.Net.WebUtility.HtmlEncode(App.onlinemap_from))).Replace("@sMm@mabda@", Localization.Instance["mabda"]);
        
            MapWebView.Source = htmlSource;

            // Hides the activity indicator as soon as the source is assigned.
            ai1.IsVisible = false;
        }

        private static string JsEscape(string value)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in value ?? "")
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '.' || c == '-' || c == '_')
                    sb.Append(c);
                else
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            return sb.ToString();
        }

        private void btnretry_Clicked(object sender, EventArgs e)
        {
            // Clearing the guard lets the direct OnAppearing call rebuild the map instead of
            // returning early.
            isfirsttime = true;
            OnAppearing();
        }
    }
}

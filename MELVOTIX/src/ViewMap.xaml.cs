/*
 * Shows one location on a Leaflet map inside a WebView. The constructor sizes the labels and the
 * button using the Models.MyClass helpers and sets the title from the localized text plus
 * App.ViewMapTell. On first appearance the page builds an HTML document by replacing placeholders
 * with App.ViewMapLat, ViewMapLng, ViewMapName and ViewMapTell, then loads it into MapWebView. The
 * retry button re-runs that build.
 */
using System;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewMap : ContentPage
    {
        /// <summary>
        /// OnAppearing fires each time the page comes back into view, so this flag makes the map
        /// build once per page instance. Retry sets it back to true.
        /// </summary>
        bool isfirsttime = true;
        public ViewMap()
        {
            InitializeComponent();
            UpdateScreen();

            lblTitle.Text = MELVOTIX.Localization.Instance["viw_gps"] + " " + App.ViewMapTell;
        }

        void UpdateScreen()
        {
            lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);

            btnretry.FontSize = Models.MyClass.DSFont(2.5);
            btnretry.CornerRadius = Models.MyClass.DSW(2);


            lblTitle.FontSize = Models.MyClass.DSFont(2.8);

            // This local hides the page's own Margin property. The title width is the full
            // DSW(100) less one margin on each side; if DSW(1) is 4, the width is DSW(100) - 8.
            var Margin = Models.MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -Margin, Left = Margin, Right = Margin };
            lblTitle.WidthRequest = Models.MyClass.DSW(100) - (Margin * 2);

            lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = Models.MyClass.DSW(100);

            btnretry.FontSize = Models.MyClass.DSFont(2.5);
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

            // The latitude and longitude go into the script as raw numeric literals, so they must
            // be valid JavaScript numbers. The name and phone go inside single-quoted JavaScript
            // strings, so they pass through JsText first.
            var html = @"<!DOCTYPE html>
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
        var map = L.map('map').setView([@[#lat#], @[#lng#]], 16);
        L.tileLayer('https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png').addTo(map);
        var startLatLng = L.latLng(@[#lat#], @[#lng#]);
        var startMarker = L.marker(startLatLng).addTo(map)
            .bindPopup('<b>@[#name#]</b><br>@[#tell#]', { className: ""popup-start"" });
        startMarker.openPopup();
    </script>
</body>
</html>"
            .Replace("@[#lat#]", App.ViewMapLat)
            .Replace("@[#lng#]", App.ViewMapLng)
            .Replace("@[#name#]", ViewOnlineRahkeshMap.JsText(App.ViewMapName))
            .Replace("@[#tell#]", ViewOnlineRahkeshMap.JsText(App.ViewMapTell))
            ;



            var html_src = new HtmlWebViewSource() { Html = html };
            MapWebView.Source = html_src;
            ai1.IsVisible = false;
        }

        private void btnretry_Clicked(object sender, EventArgs e)
        {
            // Without this reset, OnAppearing would return at its guard and nothing would reload.
            isfirsttime = true;
            OnAppearing();
        }
    }
}

/*
 * Shows a Leaflet map in a WebView with a start marker plus one marker and connecting line for
 * each entry in App.onlinemap_allgps. OnAppearing splits the semicolon-separated entries and gives
 * each distinct eighth field its own line color. It then builds one JavaScript snippet per entry
 * and splices these, with the start coordinates and label, into an HTML page. JsNumber and JsText
 * turn every inserted value into a number literal or an escaped string body. The retry button
 * clears the one-time guard and runs OnAppearing again.
 */
namespace MELVOTIX
{
	using Models;
	using System.Linq;
	using System;
	using System.Globalization;
	using System.Net;
	using System.Text;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewOnlineMajmaMap2 : ContentPage
	{
		/// <summary>
		/// Cleared by the first OnAppearing so later appearances keep the map already built; only
		/// btnretry_Clicked sets it back to true.
		/// </summary>
		bool isfirsttime = true;

		public ViewOnlineMajmaMap2()
		{
			InitializeComponent();
			UpdateScreen();

			lblTitle.Text = Localization.Instance["majma"] + " " + App.selectedmajma4online.name;
		}

		private void UpdateScreen()
		{
			lblretrymsg.FontSize = MyClass.DSFont(3.13);
			btnretry.FontSize = MyClass.DSFont(2.5f);
			btnretry.CornerRadius = MyClass.DSW(2f);

			lblTitle.FontSize = MyClass.DSFont(2.8);

			int sidemargin = MyClass.DSW(1f);
			lblTitle.Margin = new Thickness { Left = sidemargin, Bottom = -sidemargin, Right = sidemargin };
			// If DSW(100f) returns 400 and DSW(1f) returns 4, the title is 392 wide, leaving the
			// side margins inside the screen width.
			lblTitle.WidthRequest = MyClass.DSW(100f) - sidemargin * 2;
			lblretrymsg.FontSize = MyClass.DSFont(3.13);
			lblretrymsg.WidthRequest = MyClass.DSW(100f);
			btnretry.FontSize = MyClass.DSFont(2.5f);
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();
			if (!isfirsttime) { return; }
			isfirsttime = false;
			ai1.IsVisible = true;
			part_retry.IsVisible = false;
			part_view.IsVisible = true;

			string markers = "";
			// colorClubs starts as a copy of colors, and its slots are overwritten in order by
			// each new club value (field 7), so a club's slot index is also its color index.
			string[] colors = new[] { "#ff0000", "#ff00ff", "#00ff00", "#0000ff", "#ff0000", "#00ee00", "#0000ff", "#990000", "#008800", "#000099", "#999900", "#990099", "#009999", "#999999" }; //14 rows
			string[] colorClubs = new[] { "#ff0000", "#ff00ff", "#00ff00", "#0000ff", "#ff0000", "#00ee00", "#0000ff", "#990000", "#008800", "#000099", "#999900", "#990099", "#009999", "#999999" }; //14 rows
			int lastColor = -1;
			int color = 100;
			// An exception ends parsing, but markers built before it are still placed on the map.
			try
			{
				foreach (string entry in App.onlinemap_allgps.Split(';'))
				{
					if (MyClass.vbContain(entry, ","))
					{
						var fields = entry.Split(',');
						if (fields.Count() > 7)
						{
							// Example: the first unseen club "A" takes slot 0 (#ff0000), a later
							// "A" is found at 0 again, and the next new club "B" takes slot 1.
							int found = Array.IndexOf(colorClubs, fields[7]);
							if (found >= 0)
							{
								color = found;
							}
							else
							{
								// After all 14 slots are taken, further new clubs reuse the last
								// slot's color, #999999, without being recorded.
								if (lastColor + 1 > colors.Count() - 1)
								{
									color = lastColor;
								}
								else
								{
									lastColor += 1;
									color = lastColor;
									colorClubs[lastColor] = fields[7];
								}
							}
							// Values in field 2 that start with "07" are passed through
							// MyClass.MaskLast5 before they are shown.
							if (MyClass.vbStartsWith(fields[2], "07"))
							{
								fields[2] = MyClass.MaskLast5(fields[2]);
							}
							// Each field is HTML-encoded before the literal <br> and img tags are
							// added, so field text shows as plain text while the tags still
							// render.
							string popupHtml = WebUtility.HtmlEncode(fields[7]) + "<br><b>" + WebUtility.HtmlEncode(fields[2]) + "</b><br>" + WebUtility.HtmlEncode(fields[3]) + "<br>" + WebUtility.HtmlEncode(fields[5]) + " M/M<br>" + WebUtility.HtmlEncode(fields[4]) + " KM<br><img src=\"" + WebUtility.HtmlEncode(fields[6]) + "\" style=\"width: 100px;\">";
							// Each fitBounds call resets the view, so once the script has run the
							// view fits the line from the start to the last entry's point.
							markers += ("var endLatLng = L.latLng(#s1, #s2); L.marker(endLatLng).addTo(map).bindPopup('#s3', { className: \"popup-end\" }).openPopup(); map.fitBounds(L.polyline([startLatLng, endLatLng], { color: '#s4' }).addTo(map).getBounds());").Replace("#s1", JsNumber(fields[0])).Replace("#s2", JsNumber(fields[1])).Replace("#s3", JsText(popupHtml)).Replace("#s4", colors[color]);
						}
					}
				}
			}
			catch
			{
			}

			var htmlSource = new HtmlWebViewSource
			{
				Html = @"<!DOCTYPE html>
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

        // ✅ Satellite Map (MapTiler)
        L.tileLayer(
            'https://api.maptiler.com/maps/satellite/256/{z}/{x}/{y}.jpg?key=YOUR_MAPTILER_KEY',
            {
                maxZoom: 20,
                tileSize: 256,
                attribution: ''
            }
        ).addTo(map);

        var startLatLng = L.latLng(@sMm@lat1@, @sMm@lng1@);
        var startMarker = L.marker(startLatLng)
            .addTo(map)
            .bindPopup('<b>مبدا</b><br>@sMm@from@', { className: ""popup-start"" });

@sMm@#@

        startMarker.openPopup();
    </script>
</body>
</html>".Replace("@sMm@#@", markers).Replace("@sMm@lat1@", JsNumber(App.onlinemap_lat1)).Replace("@sMm@lng1@", JsNumber(App.onlinemap_lng1)).Replace("@sMm@from@", JsText(WebUtility.HtmlEncode(App.onlinemap_from)))
			};

			MapWebView.Source = htmlSource;
			ai1.IsVisible = false;
		}

		private static string JsNumber(string value)
		{
			double d;
			// Example: "35.7" gives 35.7, while "abc" gives NaN, so only a number literal ever
			// reaches the script.
			return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d.ToString("R", CultureInfo.InvariantCulture) : "NaN";
		}

		private static string JsText(string value)
		{
			// The result is meant to sit inside a single-quoted JavaScript string, so quotes and
			// backslashes are escaped.
			if (value == null) { return ""; }
			var sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '\'': sb.Append("\\'"); break;
					case '"': sb.Append("\\\""); break;
					// Escaping the angle brackets keeps text such as "</script>" from ending the
					// script block, and JavaScript decodes them back into real tags for the popup.
					case '<': sb.Append("\\u003c"); break;
					case '>': sb.Append("\\u003e"); break;
					case '\u2028': sb.Append("\\u2028"); break;
					case '\u2029': sb.Append("\\u2029"); break;
					default:
						if (c < 0x20) { sb.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:x4}", (int)c); }
						else { sb.Append(c); }
						break;
				}
			}
			return sb.ToString();
		}

		private void btnretry_Clicked(object sender, EventArgs e)
		{
			// Without resetting the guard, OnAppearing would return at once and the page would not
			// be rebuilt.
			isfirsttime = true;
			OnAppearing();
		}
	}
}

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

			string mypolyline = "";
			string[] arrCols1 = new[] { "#ff0000", "#ff00ff", "#00ff00", "#0000ff", "#ff0000", "#00ee00", "#0000ff", "#990000", "#008800", "#000099", "#999900", "#990099", "#009999", "#999999" }; //14 rows
			string[] arrCols2 = new[] { "#ff0000", "#ff00ff", "#00ff00", "#0000ff", "#ff0000", "#00ee00", "#0000ff", "#990000", "#008800", "#000099", "#999900", "#990099", "#009999", "#999999" }; //14 rows
			int icounter = -1;
			int thiscolorindex = 100;
			try
			{
				foreach (string it in App.onlinemap_allgps.Split(';'))
				{
					if (MyClass.vbContain(it, ","))
					{
						var myitem = it.Split(',');
						if (myitem.Count() > 7)
						{
							int indx = Array.IndexOf(arrCols2, myitem[7]);
							if (indx >= 0)
							{
								thiscolorindex = indx;
							}
							else
							{
								if (icounter + 1 > arrCols1.Count() - 1)
								{
									thiscolorindex = icounter;
								}
								else
								{
									icounter += 1;
									thiscolorindex = icounter;
									arrCols2[icounter] = myitem[7];
								}
							}
							if (MyClass.vbStartsWith(myitem[2], "07"))
							{
								myitem[2] = MyClass.MaskLast5(myitem[2]);
							}
							string popupHtml = WebUtility.HtmlEncode(myitem[7]) + "<br><b>" + WebUtility.HtmlEncode(myitem[2]) + "</b><br>" + WebUtility.HtmlEncode(myitem[3]) + "<br>" + WebUtility.HtmlEncode(myitem[5]) + " M/M<br>" + WebUtility.HtmlEncode(myitem[4]) + " KM<br><img src=\"" + WebUtility.HtmlEncode(myitem[6]) + "\" style=\"width: 100px;\">";
							mypolyline += ("var endLatLng = L.latLng(#s1, #s2); L.marker(endLatLng).addTo(map).bindPopup('#s3', { className: \"popup-end\" }).openPopup(); map.fitBounds(L.polyline([startLatLng, endLatLng], { color: '#s4' }).addTo(map).getBounds());").Replace("#s1", JsNumber(myitem[0])).Replace("#s2", JsNumber(myitem[1])).Replace("#s3", JsText(popupHtml)).Replace("#s4", arrCols1[thiscolorindex]);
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
</html>".Replace("@sMm@#@", mypolyline).Replace("@sMm@lat1@", JsNumber(App.onlinemap_lat1)).Replace("@sMm@lng1@", JsNumber(App.onlinemap_lng1)).Replace("@sMm@from@", JsText(WebUtility.HtmlEncode(App.onlinemap_from)))
			};

			MapWebView.Source = htmlSource;
			ai1.IsVisible = false;
		}

		private static string JsNumber(string value)
		{
			double d;
			return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d.ToString("R", CultureInfo.InvariantCulture) : "NaN";
		}

		private static string JsText(string value)
		{
			if (value == null) { return ""; }
			var sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '\'': sb.Append("\\'"); break;
					case '"': sb.Append("\\\""); break;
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
			isfirsttime = true;
			OnAppearing();
		}
	}
}

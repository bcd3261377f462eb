using System;
using System.Globalization;
using System.Linq;
using MELVOTIX.Models;
using MelvotixServer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace MELVOTIX.Tests
{
	public sealed class RahkeshJobsTests : AppSession
	{
		const string Member = "09122222222";
		const int MemberId = 2;
		const string MemberDevice = "RNX10002";

		/// <summary>
		/// Seeds flight Id 7 for member 2. Start is set only when the status is not New. points
		/// puts the release and loft 0.9° of latitude apart: 0.9 × π/180 × 6,371,000 m ≈ 100,075.7
		/// m. The speed and distance checks below use that figure, while Km stays 100.
		/// </summary>
		TrainingFlight Seed(int status = TrainingFlight.New, bool points = false, params int[] pigeons)
		{
			var flight = new TrainingFlight
			{
				Id = 7, OwnerId = MemberId, Title = "Qom training", Km = 100, Date = new DateTime(2025, 5, 1), Status = status,
				Start = status == TrainingFlight.New ? null : new DateTime(2025, 5, 1, 8, 0, 0),
			};
			if (points)
			{
				flight.StartLat = "35.0"; flight.StartLng = "51.0"; flight.EndLat = "35.9"; flight.EndLng = "51.0";
			}
			flight.PigeonIds.AddRange(pigeons);
			lock (server.State)
				server.State.TrainingFlights.Add(flight);
			return flight;
		}

		void OpenTrainingFlights()
		{
			LogIn(Member);
			Run("tap " + Loc("rahkesh"));
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is Rahkesh && !Find<ActivityIndicator>("ai1").IsVisible, Patience), phone.Transcript);
		}

		void OpenFlight()
		{
			OpenTrainingFlights();
			Run("tap row 1 of clv1");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is ViewOnlineRahkesh && Find<ScrollView>("part_view").IsVisible, Patience), phone.Transcript);
			Run("tap btnInfo");
		}

		/// <summary>
		/// The time is sent in invariant culture, to whole seconds, URL-escaped, so the fraction of
		/// a second is dropped.
		/// </summary>
		string Read(string deviceId, string chip, DateTime time) =>
			DeviceSays("read?device=" + deviceId + "&chip=" + chip + "&time=" + Uri.EscapeDataString(time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));

		[Fact]
		public void PlanATrainingFlightThenEditAndDeleteIt()
		{
			OpenTrainingFlights();
			Assert.Equal(Loc("rks_not_fnd"), Find<Label>("lblretrymsg").Text);
			Run("tap buttonNew");
			Assert.Contains("[toast] " + Loc("rks_mst_3"), Run("tap buttonSave"));
			Run("type txtName Qom training");
			Assert.Contains("[toast] " + Loc("in_masafat_err"), Run("tap buttonSave"));
			Run("type txtMasafat 125");
			Assert.Contains("[toast] " + Loc("sel_rks_dat"), Run("tap buttonSave"));
			Run("tap txtDate");
			Assert.IsType<ShamsiDatePicker2>(PlatformServices.TopPage);
			var year = new PersianCalendar().GetYear(DateTime.Today);
			Run("pick pikMonth 2");
			Run("pick pikDay 11");
			Run("tap buttonSelect");
			// The label shows month and day unpadded in the current Persian year, and the stored
			// date is that Persian day at midnight.
			Assert.Equal(year + "/2/11", Find<Label>("txtDate").Text);
			Run("tap buttonSave");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is Rahkesh && Find<CollectionView>("clv1").ItemsSource?.Cast<RahkeshType>().Count() == 1, Patience), phone.Transcript);
			var flight = server.State.TrainingFlights.Single();
			Assert.Equal(("Qom training", 125.0, new PersianCalendar().ToDateTime(year, 2, 11, 0, 0, 0, 0), MemberId), (flight.Title, flight.Km, flight.Date, flight.OwnerId));
			Assert.Equal(Loc("new"), Find<CollectionView>("clv1").ItemsSource.Cast<RahkeshType>().Single().strvaziat);

			Run("tap row 1 of clv1");
			Run("tap btnInfo");
			Run("tap buttonEdit");
			// Editing applies the same three-character minimum.
			Run("type txtName Qo");
			Assert.Contains("[toast] " + Loc("rks_mst_3"), Run("tap buttonSave"));
			Run("type txtName Qom morning");
			Run("type txtMabda Qom");
			Run("type txtMaghsad Tehran loft");
			Run("tap buttonSave");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is ViewOnlineRahkesh, Patience), phone.Transcript);
			Assert.Equal(("Qom morning", "Qom", "Tehran loft"), (Find<Label>("lblName1").Text, Find<Label>("lblALocationName1").Text, Find<Label>("lblBLocationName1").Text));
			Assert.Equal(("Qom morning", "Qom", "Tehran loft"), (flight.Title, flight.Origin, flight.Destination));

			Run("tap buttonDelete");
			// Declining must leave the flight in place.
			Assert.Equal(Loc("q_del_rah_sur"), AlertMessage());
			Run("alert no");
			Assert.Single(server.State.TrainingFlights);
			Run("tap buttonDelete");
			Run("alert yes");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is Rahkesh && Find<Label>("lblretrymsg").Text == Loc("rks_not_fnd"), Patience), phone.Transcript);
			Assert.Empty(server.State.TrainingFlights);
		}

		[Fact]
		public void SetTheReleaseAndLoftPointsOnTheMapAndViewTheRoute()
		{
			var flight = Seed();
			OpenFlight();
			Run("tap buttonMasir");
			Assert.StartsWith(Loc("mbda_gps_not_selected"), AlertMessage());
			Run("alert ok");

			Run("tap buttonLocationA");
			// With GPS off, the app opens location settings first.
			Assert.Contains("[settings]", phone.Transcript);
			Assert.EndsWith(Loc("gps_is_off"), Find<Label>("lblretrymsg").Text);
			Run("gps 34.6399 50.8759");
			// A fix with permission denied must report no_acc_to_gps, not gps_is_off.
			EssentialsPlatform.LocationPermissionGranted = false;
			Run("tap btnretry");
			Assert.StartsWith(Loc("no_acc_to_gps"), Find<Label>("lblretrymsg").Text);
			EssentialsPlatform.LocationPermissionGranted = true;
			Run("tap btnretry");
			Assert.True(Find<StackLayout>("part_view").IsVisible);
			Run("js 34.6412345,50.8771234");
			Run("tap buttonOK");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is ViewOnlineRahkesh, Patience), phone.Transcript);
			// A point picked on the map keeps its seven decimals; a GPS fix of 35.6892 is stored
			// padded to 35.6892000.
			Assert.Equal("34.6412345,50.8771234", Find<Label>("lblALocation1").Text);
			Assert.Equal(("34.6412345", "50.8771234"), (flight.StartLat, flight.StartLng));

			Run("gps 35.6892 51.389");
			Run("tap buttonLocationB");
			Run("tap buttonOK");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is ViewOnlineRahkesh, Patience), phone.Transcript);
			Assert.Equal(("35.6892000", "51.3890000"), (flight.EndLat, flight.EndLng));

			Run("tap buttonMasir");
			Assert.IsType<ViewOnlineRahkeshMap>(PlatformServices.TopPage);
			var html = ((HtmlWebViewSource)Find<WebView>("MapWebView").Source).Html;
			Assert.Contains("L.latLng(34.6412345, 50.8771234)", html);
			// The map drops trailing zeros, and its distance label uses Km, not the points.
			Assert.Contains("L.latLng(35.6892, 51.389)", html);
			Assert.Contains("'100 km'", html);
		}

		[Fact]
		public void ChooseThePigeonsThatFly()
		{
			var flight = Seed(points: true);
			OpenFlight();
			Run("tap buttonPigeons");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is PigeonRahkesh && Find<CollectionView>("clv1").ItemsSource != null, Patience), phone.Transcript);
			// Pigeon 6 has no chip, so it can't be chosen, and select-all takes only 4 and 5.
			Assert.Equal(new[] { 4, 5, 6 }, Find<CollectionView>("clv1").ItemsSource.Cast<UserPigeonType>().Select(p => p.id));

			Assert.DoesNotContain("[bg #90EE90]", Run("show"));
			Run("tap row 1 of clv1");
			Assert.True(phone.WaitFor(() => flight.PigeonIds.Contains(4), Patience), phone.Transcript);
			// #90EE90 is LightGreen, the colour of a chosen row.
			Assert.True(phone.WaitFor("[bg #90EE90]", Patience), phone.Transcript);
			Assert.Contains("[toast] " + Loc("pgn_no_chp"), Run("tap row 3 of clv1"));
			Run("tap buttonAll0");
			Assert.True(phone.WaitFor(() => flight.PigeonIds.Count == 0, Patience), phone.Transcript);
			Run("tap buttonAll1");
			Assert.True(phone.WaitFor(() => Find<CollectionView>("clv1").ItemsSource?.Cast<UserPigeonType>().Count(p => p.color == "LightGreen") == 2, Patience), phone.Transcript);
			Assert.Equal(new[] { 4, 5 }, flight.PigeonIds.OrderBy(id => id));
		}

		[Fact]
		public void RunTheTrainingFlightAndWatchArrivals()
		{
			var flight = Seed(TrainingFlight.New, true, 4, 5);
			OpenFlight();
			Run("wait 2");
			Assert.Equal(Loc("rahkesh_not_started"), Find<Label>("lblZaman").Text);
			Run("tap buttonBegin");
			// Declining must keep the flight New.
			Run("alert no");
			Assert.Equal(TrainingFlight.New, flight.Status);
			Run("tap buttonBegin");
			Run("alert yes");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is Rahkesh && Find<CollectionView>("clv1").ItemsSource != null, Patience), phone.Transcript);
			Assert.Equal(TrainingFlight.Running, flight.Status);

			var start = flight.Start.Value;
			// Chip 05 is read second but arrives earlier, so it ranks first: rank follows arrival
			// time, not read order.
			Read(MemberDevice, "0A1B2C3D4E04", start.AddMinutes(25));
			Read(MemberDevice, "0A1B2C3D4E05", start.AddMinutes(20));
			Run("tap row 1 of clv1");
			Assert.True(phone.WaitFor(() => Find<CollectionView>("clv1").ItemsSource != null, Patience), phone.Transcript);
			var arrivals = Find<CollectionView>("clv1").ItemsSource.Cast<OnlineRacePigeonType>().ToList();
			Assert.Equal(new[] { ("آرش", "1"), ("پرستو", "2") }, arrivals.Select(a => (a.pigeonname, a.rotbe)));
			// Read drops the start's fractional second, so the flight time is a little under 20
			// minutes and the speed is about 100075.7 / 20 ≈ 5003.8 m/min.
			var minutes = (start.AddMinutes(20).AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond)) - start).TotalMinutes;
			Assert.InRange(double.Parse(arrivals[0].speed, CultureInfo.InvariantCulture), 100075.7 / minutes - 0.1, 100075.7 / minutes + 0.1);
			Assert.True(Find<CheckBox>("cbxRefresh").IsChecked);
			Run("tap row 1 of clv1");
			Assert.True(Find<StackLayout>("PigeonPopup").IsVisible);
			// The distance comes from the points, 100.08 km, not from Km.
			Assert.Equal("100.08 " + Loc("km"), Find<Label>("lblPopMasafat").Text);
			Run("tap btnPopClose");

			// The live link carries the flight's Id, 7.
			Assert.Contains("Liverahkeshdisplay.aspx?rid=7&", Run("tap btnSamane"));
			Run("back");
			Run("tap btnInfo");
			Assert.Equal(start.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture), Find<Label>("lblBegin1").Text);
			Run("tap buttonEnd");
			Run("alert yes");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is Rahkesh && Find<CollectionView>("clv1").ItemsSource != null, Patience), phone.Transcript);
			// strvaziat only has to start with the finished text.
			Assert.StartsWith(Loc("finished"), Find<CollectionView>("clv1").ItemsSource.Cast<RahkeshType>().Single().strvaziat);
		}
	}
}

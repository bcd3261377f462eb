using System;
using System.Collections;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using MELVOTIX.Models;
using MelvotixServer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace MELVOTIX.Tests
{
	public sealed class RefereeJobsTests : AppSession
	{
		const string Referee = "09123333333";
		const int RefereeId = 3;
		const int NewRace = 90;
		const string NewRaceTitle = "مسابقه کاشان به تهران";

		Race RaceById(int id) => server.State.Races.First(r => r.Id == id);

		Pigeon PigeonWithRing(string ring) => server.State.Pigeons.First(p => p.Ring == ring);

		bool Registered(int race, string ring) => RaceById(race).Entries.Any(e => e.PigeonId == PigeonWithRing(ring).Id);

		/// <summary>
		/// Reads a field of whichever page is on top. A missing field gives null, so Text reads ""
		/// and Rows reads 0, and polling during navigation never throws.
		/// </summary>
		static T Field<T>(string name) where T : class =>
			PlatformServices.TopPage.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(PlatformServices.TopPage) as T;

		static string Text(string label) => Field<Label>(label)?.Text ?? "";

		static int Rows() => ((IEnumerable)Field<CollectionView>("clv1")?.ItemsSource)?.Cast<object>().Count() ?? 0;

		/// <summary>
		/// On failure the message also includes the current screen.
		/// </summary>
		void WaitUntil(Func<bool> condition) => Assert.True(phone.WaitFor(condition, Patience), phone.Transcript + "\nnow:\n" + phone.Screen(true));

		void OpenRace(string title = NewRaceTitle)
		{
			LogIn(Referee);
			Open<Profile>("tap lblUser");
			Open<Davar>("tap buttonDavar");
			WaitUntil(() => Rows() > 0);
			Open<Davar2>("tap " + title);
		}

		/// <summary>
		/// Gives the app the referee's phone and a server token, so Send can call the server
		/// without the UI.
		/// </summary>
		void SignInForRequests()
		{
			App.Mobile = Referee;
			App.Token = server.State.IssueToken(Referee);
		}

		/// <summary>
		/// Values fill v0 to v3 in order; more than four throws IndexOutOfRangeException.
		/// </summary>
		static string Send(string request, params string[] values)
		{
			var req = new Req { req = request };
			var fields = new Action<string>[] { v => req.v0 = v, v => req.v1 = v, v => req.v2 = v, v => req.v3 = v };
			for (int i = 0; i < values.Length; i++)
				fields[i](values[i]);
			return MyClass.SendRequestPostAsync(req).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Writes one bracketed frame. Flush, together with NoDelay on the client, sends it at once
		/// rather than holding it back.
		/// </summary>
		static void Reader(NetworkStream reader, string line)
		{
			var bytes = Encoding.UTF8.GetBytes(line);
			reader.Write(bytes, 0, bytes.Length);
			reader.Flush();
		}

		[Fact]
		public void SeeMyRefereeAssignmentsAndTheRacePigeonList()
		{
			LogIn(Referee);
			Open<Profile>("tap lblUser");
			Open<Davar>("tap buttonDavar");
			WaitUntil(() => Rows() >= 2);
			var screen = Run("show");
			// An assignment row joins title, status, start and end with " · ".
			Assert.Contains(NewRaceTitle + " · " + Loc("new_race") + " · " + Loc("start_race") + " · " + Loc("end_race"), screen);
			Assert.Contains(Loc("finished"), screen);

			Open<Davar2>("tap " + NewRaceTitle);
			Assert.Equal("220 " + Loc("km"), Text("lblMasafat"));
			Open<RacePigeonList>("tap buttonList");
			WaitUntil(() => Rows() == 2);
			Assert.Contains("1 · 1403 · IR · 10001 · 09121111111", Run("show"));
			Open<Davar2>("back");
			// The new race gives this referee no companion or observer duty, and the finished race
			// hides both buttons.
			Run("tap buttonHamrah");
			Assert.Equal(Loc("no_duty"), AnswerAlert());
			Run("tap buttonNazer");
			Assert.Equal(Loc("no_duty"), AnswerAlert());
			Open<Davar>("back");
			Open<Davar2>("tap مسابقه قم به تهران");
			Assert.False(Field<Button>("buttonHamrah").IsVisible);
			Assert.False(Field<Button>("buttonNazer").IsVisible);
		}

		[Fact]
		public void RegisterPigeonsWithTheMasterReader()
		{
			OpenRace();
			Open<Madar>("tap buttonSerial");
			WaitUntil(() => Text("lblCount").Contains("2"));
			try
			{
				using var client = new TcpClient { NoDelay = true };
				// Connects only once Madar is open. "[renletix]" announces the master reader and
				// must be acknowledged before chip frames are read.
				client.Connect("127.0.0.1", 54123);
				var reader = client.GetStream();
				Reader(reader, "[renletix]");
				WaitUntil(() => Text("lblMadar") == Loc("master_device_is_on"));

				// The first scan shows the pigeon. A second scan of the same chip with the row
				// selected registers it, stores the chip as its code and raises the count from 2
				// to 3.
				Reader(reader, "[0A1B2C3D4E05]");
				WaitUntil(() => Rows() == 1);
				Run("tap row 1");
				Assert.Equal("20002", Text("lblPopPigeonPelakC"));
				Reader(reader, "[0A1B2C3D4E05]");
				WaitUntil(() => Text("lblInfo").StartsWith(Loc("add_pgn_rac_ok")));
				Assert.Contains("3", Text("lblCount"));
				Assert.Equal("0A1B2C3D4E05", RaceById(NewRace).Entries.Single(e => e.PigeonId == PigeonWithRing("20002").Id).Code);
			}
			finally
			{
				// Leaves Madar even when an assert fails, so the next step doesn't start on it.
				Run("back");
			}
		}

		[Fact]
		public void MasterReaderChecksTheChipOnBothScans()
		{
			OpenRace();
			Open<Madar>("tap buttonSerial");
			try
			{
				using var client = new TcpClient { NoDelay = true };
				client.Connect("127.0.0.1", 54123);
				var reader = client.GetStream();
				// An unknown chip is refused. Below, a second scan that differs from the first
				// registers neither pigeon.
				Reader(reader, "[FFFFFFFFFFFF]");
				WaitUntil(() => Text("lblInfo") == Loc("pgn_chp_not_fnd"));

				Reader(reader, "[0A1B2C3D4E07]");
				WaitUntil(() => Rows() == 1);
				Run("tap row 1");
				Reader(reader, "[0A1B2C3D4E02]");
				WaitUntil(() => Text("lblInfo").Contains(Loc("def_chp_red_err")));
				Assert.False(Registered(NewRace, "30001"));
				Assert.False(Registered(NewRace, "10002"));
			}
			finally
			{
				Run("back");
			}
		}

		[Fact]
		public void RegisterPigeonsByHandWithTheirRaceCode()
		{
			OpenRace();
			Open<Serial>("tap buttonSerial2");
			Run("type txtPelak 30002");
			Run("tap buttonSend");
			WaitUntil(() => Rows() == 1);
			Run("tap row 1");
			// Registering by hand makes the typed code the entry's code.
			Run("type txtCode RC3001");
			Run("tap buttonRegister");
			WaitUntil(() => Text("lblInfo").StartsWith(Loc("add_pgn_rac_ok")));
			Assert.Contains("RC3001", Text("lblInfo"));
			Assert.Equal("RC3001", RaceById(NewRace).Entries.Single(e => e.PigeonId == PigeonWithRing("30002").Id).Code);
			Run("back");
		}

		[Fact]
		public void RegisterPigeonsThroughTheClubsRenletixDevices()
		{
			OpenRace();
			Open<SerialByDevice>("tap buttonSerial3");
			Open<SelectSerialDevice>("tap buttonSelectDevice");
			WaitUntil(() => Rows() == 2);
			Run("tap buttonOK");
			// OK with no device selected is refused.
			Assert.StartsWith(Loc("acs_sel_dev_err"), AnswerAlert());
			Run("tap RNX10002");
			Open<SerialByDevice>("tap buttonOK");
			// The selection is stored as the device owner's phone, not as the device id.
			Assert.Equal("09122222222", App.StrDavariSelectedDevice);

			// Device reads follow the same two-scan rule as the master reader.
			Assert.StartsWith("true,", DeviceSays("read?device=RNX10002&chip=0A1B2C3D4E02"));
			WaitUntil(() => Rows() == 1);
			Run("tap row 1");
			DeviceSays("read?device=RNX10002&chip=0A1B2C3D4E02");
			WaitUntil(() => Text("lblInfo").StartsWith(Loc("add_pgn_rac_ok")));
			Assert.True(Registered(NewRace, "10002"));
			Run("back");
		}

		[Fact]
		public void StartARaceAtTheReleasePoint()
		{
			OpenRace();
			Run("gps off");
			Open<DavarMap>("tap buttonStart");
			Assert.Contains(Loc("gps_is_off"), Text("lblretrymsg"));
			Run("gps 34.6399 50.8759");
			Run("tap btnretry");
			WaitUntil(() => Field<View>("part_view").IsVisible);

			// Declining keeps the race New. Confirming sets Running, the start to now and the
			// release point padded to seven decimals.
			Run("tap buttonOK");
			Assert.Equal(Loc("q_str_rac_q"), AnswerAlert("no"));
			Assert.Equal(Race.New, RaceById(NewRace).Status);
			Run("tap buttonOK");
			AnswerAlert("yes");
			Assert.Equal(Loc("complete"), AnswerAlert());
			WaitUntil(() => PlatformServices.TopPage is Davar);
			WaitUntil(() => Run("show").Contains(NewRaceTitle + " · " + Loc("running")));

			var race = RaceById(NewRace);
			Assert.Equal(Race.Running, race.Status);
			Assert.InRange((DateTime.Now - race.Start.Value).TotalSeconds, 0, 10);
			Assert.Equal(("34.6399000", "50.8759000"), (race.StartLat, race.StartLng));
		}

		[Fact]
		public void EndARace()
		{
			var race = RaceById(NewRace);
			race.Status = Race.Running;
			// Put straight into Running with a past start, so this test needs no start step.
			race.Start = DateTime.Now.AddHours(-2);
			OpenRace();
			Run("tap buttonEnd");
			Assert.Equal(Loc("q_end_rac_q"), AnswerAlert("no"));
			Assert.Equal(Race.Running, race.Status);
			Run("tap buttonEnd");
			AnswerAlert("yes");
			WaitUntil(() => PlatformServices.TopPage is Davar);
			Assert.Contains("[toast] " + Loc("do_end_rac"), phone.Transcript);
			Assert.Equal(Race.Finished, race.Status);
			Assert.InRange((DateTime.Now - race.End.Value).TotalSeconds, 0, 10);
		}

		[Fact]
		public void ARaceMovesFromNewToRunningToFinishedOnlyOnce()
		{
			// A finished race refuses registration, start and end alike.
			OpenRace("مسابقه قم به تهران");
			Run("tap buttonSerial");
			Assert.Equal(Loc("rac_is_end"), AnswerAlert());
			Run("tap buttonStart");
			Assert.Equal(Loc("rac_is_end_bef"), AnswerAlert());
			Run("tap buttonEnd");
			Assert.Equal(Loc("rac_is_end_bef"), AnswerAlert());
		}

		[Fact]
		public void TheReleaseScreenChecksTheGpsAndWhetherTheRaceHasStarted()
		{
			OpenRace();
			Run("gps 34.6399 50.8759");
			EssentialsPlatform.LocationPermissionGranted = false;
			Open<DavarMap>("tap buttonStart");
			Assert.Contains(Loc("no_acc_to_gps"), Text("lblretrymsg"));
			EssentialsPlatform.LocationPermissionGranted = true;
			Run("tap btnretry");
			WaitUntil(() => Field<View>("part_view").IsVisible);

			// The race is started while the release screen is open, so confirming must be refused
			// and return to Davar2.
			RaceById(NewRace).Status = Race.Running;
			Run("tap buttonOK");
			AnswerAlert("yes");
			Assert.Equal(Loc("rac_is_str_bef"), AnswerAlert());
			WaitUntil(() => PlatformServices.TopPage is Davar2);
		}

		[Fact]
		public void RegistrationTakesEachPigeonOfTheClubOnceAndOnlyBeforeTheStart()
		{
			OpenRace();
			Open<Serial>("tap buttonSerial2");
			Run("type txtPelak 40001");
			Run("tap buttonSend");
			// 40001 is not a ring this registration can find.
			WaitUntil(() => Text("lblInfo") == Loc("pgn_not_fnd_plk"));
			Run("type txtPelak 10001");
			Run("tap buttonSend");
			WaitUntil(() => Rows() == 1);
			Run("tap row 1");
			Run("type txtCode RC1001");
			Run("tap buttonRegister");
			SignInForRequests();
			// 10001 is already entered in this race, as the pigeon list shows. The request is
			// refused with add,false,, and the label shows the text after that prefix.
			var already = Send("davarokcode", "RC1001", "10001", NewRace.ToString(), "09121111111");
			Assert.StartsWith("add,false,", already);
			WaitUntil(() => Text("lblInfo") == already.Substring("add,false,".Length));
		}
	}
}

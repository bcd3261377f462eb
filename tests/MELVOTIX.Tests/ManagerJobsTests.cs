using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MELVOTIX.Models;
using MelvotixServer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace MELVOTIX.Tests
{
	public sealed class ManagerJobsTests : AppSession
	{
		const string Manager = "09121111111";
		const string Fancier = "09122222222";
		const string Referee = "09123333333";
		const string Clubless = "09176666666";
		const string OtherClubFancier = "09135555555";
		const int Tehran = 1;
		const int RunningRace = 20, NewRace = 21, UndatedRace = 90, FinishedRace = 1;

		Member Person(string tell) => server.State.MemberByTell(tell);

		Race RaceOf(int id) => server.State.Races.First(race => race.Id == id);

		/// <summary>
		/// Paid is the default, since race and member pages open only for a paid club.
		/// </summary>
		void OpenProfile(string mobile = Manager, bool paid = true)
		{
			if (paid)
				server.State.SetClubPaid(Tehran);
			LogIn(mobile);
			Run("tap lblUser");
			Assert.IsType<Profile>(PlatformServices.TopPage);
		}

		void OpenRaces()
		{
			OpenProfile();
			Open<AdminRace>("tap buttonAdminRace");
			// The page is ready only when it lists every race the club has on the server.
			Assert.True(phone.WaitFor(() => Rows("clv1") == server.State.Races.Count(race => race.ClubId == Tehran), Patience), phone.Transcript);
		}

		void OpenRaceRow(int raceId, string button)
		{
			TapInRow("clv1", RowOf<ClubRacesType>("clv1", race => race.id == raceId), button);
		}

		void OpenMembers()
		{
			OpenProfile();
			Open<AdminUsers>("tap buttonAdminUsers");
			Assert.True(phone.WaitFor(() => Rows("clv1") == server.State.Members.Count(m => m.ClubId == Tehran), Patience), phone.Transcript);
		}

		void OpenMemberRow(string tell, string button)
		{
			TapInRow("clv1", RowOf<AdminClubUserType>("clv1", m => m.tell == tell), button);
		}

		static string Photo(string folder)
		{
			// Writes a minimal image file into the session folder so the photo picker has a real
			// path to open.
			var png = new List<byte> { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 1, 144, 0, 0, 1, 44, 8, 2, 0, 0, 0 };
			png.AddRange(new byte[4]);
			png.AddRange(new byte[] { 0, 0, 0, 0, (byte)'I', (byte)'E', (byte)'N', (byte)'D', 0xAE, 0x42, 0x60, 0x82 });
			Directory.CreateDirectory(folder);
			var path = Path.Combine(folder, "loft.png");
			File.WriteAllBytes(path, png.ToArray());
			return path;
		}

		[Fact]
		public void CreateAndRemoveTheClubsRaces()
		{
			OpenRaces();
			// A new race is refused while the club has a running one.
			Assert.Contains(Loc("running_rac_ext"), Run("tap buttonNew"));
			// Locked because the server serves requests on other threads while the test changes
			// its state.
			lock (server.State) RaceOf(RunningRace).Status = Race.Finished;
			int races = Rows("clv1");
			Assert.Contains(Loc("created_ok"), Run("tap buttonNew"));
			Assert.True(phone.WaitFor(() => Rows("clv1") == races + 1, Patience), phone.Transcript);
			var created = server.State.Races.Last();
			Assert.Equal((Tehran, Race.New), (created.ClubId, created.Status));
			// The new race is listed first.
			Assert.Equal(created.Id, ((IEnumerable)Find<ItemsView>("clv1").ItemsSource).Cast<ClubRacesType>().First().id);

			TapInRow("clv1", 1, Loc("del"));
			Assert.Equal(Loc("q_del_race"), AnswerAlert("no"));
			Assert.Equal(Race.New, created.Status);
			TapInRow("clv1", 1, Loc("del"));
			AnswerAlert("yes");
			// The second confirmation is needed too; a single yes deletes nothing.
			Assert.StartsWith(Loc("qq_del_race2"), AnswerAlert("yes"));
			// Deleting archives the race: it stays in the list, shown as deleted.
			Assert.True(phone.WaitFor(() => created.Status == Race.Archived && Find<ItemsView>("clv1").ItemsSource is IEnumerable rows
				&& rows.Cast<ClubRacesType>().First().strvaziat == Loc("deleted"), Patience), phone.Transcript);
		}

		[Fact]
		public void EditARacesDetailsWithTheDatePicker()
		{
			OpenRaces();
			OpenRaceRow(UndatedRace, Loc("edit"));
			Assert.IsType<AdminEditRace>(PlatformServices.TopPage);
			Run("type txtName ab");
			Assert.Contains(Loc("title_3_err"), Run("tap buttonSave"));
			Run("type txtName Kashan to Tehran");
			// A date is needed before distance and season are checked.
			Assert.Contains(Loc("sel_date_err"), Run("tap buttonSave"));
			Open<ShamsiDatePicker2>("tap txtTarikh");
			Run("pick pikYear 1405");
			Run("pick pikMonth 2");
			Run("pick pikDay 11");
			Run("tap buttonSelect");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is AdminEditRace, Patience), phone.Transcript);
			// Distance must be a number from 1 to 5000 km; empty and non-numeric input share one
			// message.
			foreach (var (km, error) in new[] { ("", "in_masafat_err"), ("0", "min_mas_1_km_err"), ("5001", "max_mas_5000_km_err"), ("12a", "in_masafat_err") })
			{
				Run("type txtMasafat " + km);
				Assert.Contains(Loc(error), Run("tap buttonSave"));
			}
			Run("type txtMasafat 230");
			Run("type txtDoor ab");
			Assert.Contains(Loc("dor_sal_3_err"), Run("tap buttonSave"));
			Run("type txtDoor 1405");
			Run("tap buttonSave");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is AdminRace, Patience), phone.Transcript);
			var race = RaceOf(UndatedRace);
			// The picked Shamsi date must come back as the Gregorian Start asserted here.
			Assert.Equal(("Kashan to Tehran", 230.0, "1405", new DateTime(2026, 5, 1)), (race.Title, race.Km, race.Season, race.Start));
		}

		[Fact]
		public void AssignRefereesAndTheirDuties()
		{
			OpenRaces();
			OpenRaceRow(NewRace, Loc("do_refree"));
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is AdminDavari && Find<Picker>("pikDavar").ItemsSource != null, Patience), phone.Transcript);
			// The checks run in order: duty type, then a mobile, then 11 digits, then the first
			// digit.
			Assert.Contains(Loc("slc_ref"), Run("tap buttonAdd"));
			Run("pick pikDavar 1");
			Assert.Contains(Loc("wrt_mobile"), Run("tap buttonAdd"));
			Run("type txtMobile 0912333");
			Assert.Contains(Loc("mobile_11"), Run("tap buttonAdd"));
			Run("type txtMobile 19123333333");
			Assert.Contains(Loc("first_char_mob"), Run("tap buttonAdd"));
			// The end button stays grey while the race has no referee.
			Assert.Contains("buttonEnd \"" + Loc("ref_end") + "\" [bg #808080]", Run("tap buttonEnd"));
			Run("type txtMobile " + Referee);
			Assert.Contains(Loc("ref_add_ok"), Run("tap buttonAdd"));
			Assert.True(phone.WaitFor(() => Rows("clv1") == 1, Patience), phone.Transcript);
			var assigned = RaceOf(NewRace).Referees.Single();
			// A new referee starts with only Start and Serial set.
			Assert.Equal((Person(Referee).Id, 1, 0, 1, 0, 0), (assigned.MemberId, assigned.Start, assigned.End, assigned.Serial, assigned.Companion, assigned.Observer));

			Run("pick pikDavar 1");
			Run("type txtMobile " + Referee);
			// The same referee cannot be added twice.
			Assert.Contains(Loc("ref_yet_rgstrd"), Run("tap buttonAdd"));
			Run("type txtMobile " + Referee);
			Run("pick pikDavar 1");
			// Picking the duty type again keeps the typed mobile and shows the part view.
			Assert.True(phone.WaitFor(() => Find<View>("part_view").IsVisible && Find<Entry>("txtMobile").Text == Referee, Patience), phone.Transcript);
			Assert.Contains(Loc("ref_yet_rgstrd"), Run("tap buttonAdd"));
			Assert.Contains(Loc("btn_ham") + " [bg #808080]", Run("show"));
			TapInRow("clv1", 1, Loc("btn_ham"));
			Assert.True(phone.WaitFor(() => assigned.Companion == 1, Patience), phone.Transcript);
			// Turning on the companion duty turns its button blue.
			Assert.True(phone.WaitFor(Loc("btn_ham") + " [bg #0000FF]", Patience), phone.Transcript);

			TapInRow("clv1", 1, Loc("btn_del_ref"));
			AnswerAlert("no");
			Assert.Single(RaceOf(NewRace).Referees);
			TapInRow("clv1", 1, Loc("btn_del_ref"));
			AnswerAlert("yes");
			Assert.True(phone.WaitFor(() => RaceOf(NewRace).Referees.Count == 0, Patience), phone.Transcript);
		}

		[Fact]
		public void ChooseWhichMembersPigeonsEnterARace()
		{
			// The referee has no loft location, so their pigeons cannot be entered.
			lock (server.State) Person(Referee).Lat = "";
			OpenRaces();
			OpenRaceRow(NewRace, Loc("pigeons"));
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is AdminAddRacePigeon && Rows("clv1") == 3, Patience), phone.Transcript);
			var race = RaceOf(NewRace);
			Run("tap " + Person(Referee).Name);
			Assert.Equal(Loc("usr_gps_not_fnd"), AnswerAlert());

			int before = race.Entries.Count;
			// Tapping a member toggles their pigeons, so the check is that the state flipped,
			// whatever it was at the start.
			bool fancierIn = race.Entries.Any(e => server.State.Pigeons.First(p => p.Id == e.PigeonId).OwnerId == Person(Fancier).Id);
			Run("tap " + Person(Fancier).Name);
			Assert.True(phone.WaitFor(() => race.Entries.Any(e => server.State.Pigeons.First(p => p.Id == e.PigeonId).OwnerId == Person(Fancier).Id) != fancierIn, Patience), phone.Transcript);

			Run("tap buttonNew");
			// Add-all enters every pigeon whose owner is a club member with a loft location.
			var lofts = server.State.Members.Where(m => m.ClubId == Tehran && !string.IsNullOrEmpty(m.Lat)).Select(m => m.Id).ToList();
			Assert.True(phone.WaitFor(() => race.Entries.Count == server.State.Pigeons.Count(p => lofts.Contains(p.OwnerId)), Patience), phone.Transcript);
			Assert.True(phone.WaitFor(() => Find<Label>("lblText").Text.Contains(race.Entries.Count.ToString()), Patience), phone.Transcript);
			Run("tap buttonRemove");
			Assert.True(phone.WaitFor(() => race.Entries.Count == 0 && ((IEnumerable)Find<ItemsView>("clv1").ItemsSource).Cast<RaceUserPigeonType>().All(u => u.pcount == 0), Patience), phone.Transcript);
		}

		[Fact]
		public void ManageClubMembership()
		{
			OpenMembers();
			Open<NewClubUser>("tap buttonNew");
			// Each bad or unusable number must leave the add button disabled.
			foreach (var (mobile, expected) in new[] { ("", Loc("input_tell")), ("0917666", Loc("tel_mst_11_err")), ("19176666666", Loc("tell_str_09_err")), ("09199999999", Loc("usr_by_tel_not_ext")), (Fancier, Loc("usr_ext_in_clb")), (OtherClubFancier, Loc("ext_clb_for_add_clb_usr")) })
			{
				Run("type txtMobile " + mobile);
				Run("tap buttonCheck");
				Assert.Contains(expected, Find<Label>("lblInfo1").Text);
				Assert.False(Find<Button>("buttonAdd").IsEnabled);
			}
			Run("type txtMobile " + Clubless);
			Run("tap buttonCheck");
			Assert.Contains(Loc("can_add_ti_clb"), Find<Label>("lblInfo1").Text);
			Run("tap buttonAdd");
			Assert.Equal(Loc("add_usr_to_clb_ok"), AnswerAlert());
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is AdminUsers && Rows("clv1") == 4, Patience), phone.Transcript);
			// An added member joins the club as a fancier.
			Assert.Equal((Tehran, Member.Fancier), (Person(Clubless).ClubId, Person(Clubless).RoleId));
			Run("type txtKey " + Clubless);
			Run("tap buttonSearchMobile");
			Assert.True(phone.WaitFor(() => RowOf<AdminClubUserType>("clv1", m => m.tell == Clubless) == 1, Patience), phone.Transcript);

			OpenMemberRow(Clubless, Loc("del"));
			AnswerAlert("no");
			Assert.Equal(Tehran, Person(Clubless).ClubId);
			OpenMemberRow(Clubless, Loc("del"));
			AnswerAlert("yes");
			// Removal only clears the member's club; the member stays on the server.
			Assert.True(phone.WaitFor(() => Rows("clv1") == 3 && Person(Clubless).ClubId == 0, Patience), phone.Transcript);
		}

		[Fact]
		public void MaintainAMembersProfilePhotosAndPigeons()
		{
			var photo = Photo(dataFolder);
			OpenMembers();
			OpenMemberRow(Referee, Loc("management"));
			Assert.IsType<AdminEditProfile>(PlatformServices.TopPage);
			Run("type txtName ab");
			Assert.Contains(Loc("nam_3_err"), Run("tap buttonSave"));
			Run("type txtName Hossein Karimi");
			Run("type txtText Referee since 1402");
			Run("tap buttonSave");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is AdminUsers, Patience), phone.Transcript);
			Assert.Equal(("Hossein Karimi", "Referee since 1402"), (Person(Referee).Name, Person(Referee).Comment));

			OpenMemberRow(Referee, Loc("management"));
			Open<AdminImageUser>("tap buttonUserImages");
			Run("photo " + photo);
			Run("tap btnOpen");
			Run("tap btnUpload");
			Assert.True(phone.WaitFor(() => Rows("clv1") == 1, Patience), phone.Transcript);
			Run("back");

			Open<AdminPigeonUser>("tap buttonUserPigeons");
			Assert.True(phone.WaitFor(() => Rows("clv1") == 2, Patience), phone.Transcript);
			Run("tap row 1");
			// Tapping an existing pigeon raises an alert here instead of opening it.
			Assert.Equal(Loc("mng_chp_mst_by_usr"), AnswerAlert());
			Open<AdminNewPigeonUser>("tap buttonNew");
			Run("type txtName Saba");
			Run("type txtPelak 30009");
			Run("type txtSal 1404");
			Run("type txtCountry IR");
			Run("tap buttonSave");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is AdminPigeonUser && Rows("clv1") == 3, Patience), phone.Transcript);
			Open<AdminEditPigeonUser>("tap Saba");
			Open<AdminImageUserPigeon>("tap buttonImages");
			Run("photo " + photo);
			Run("tap btnOpen");
			Run("tap btnUpload");
			Assert.True(phone.WaitFor(() => Rows("clv1") == 1, Patience), phone.Transcript);
			Assert.False(string.IsNullOrEmpty(server.State.Pigeons.Single(p => p.Ring == "30009" && p.OwnerId == Person(Referee).Id).Image));
		}

		[Fact]
		public void RecordAMembersLoftLocation()
		{
			lock (server.State) Person(Fancier).Lat = Person(Fancier).Lng = "";
			OpenMembers();
			OpenMemberRow(Fancier, Loc("ggppss"));
			Assert.IsType<AdminUserMap>(PlatformServices.TopPage);
			// Saving is refused until a location fix exists.
			Assert.Contains(Loc("bad_gps_err"), Run("tap buttonOK"));
			Run("gps 35.6961 51.4231");
			// The fix given to the phone reaches the page only after a reload.
			Run("tap buttonReload");
			Assert.Contains(Loc("sav_gps"), Run("tap buttonOK"));
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is AdminUsers, Patience), phone.Transcript);
			// The location is saved with seven decimals: 35.6961 is stored as "35.6961000".
			Assert.Equal(("35.6961000", "51.4231000"), (Person(Fancier).Lat, Person(Fancier).Lng));
		}

		[Fact]
		public void SetClubRulesThatHoldForMembers()
		{
			// Club settings, the referee pool, chip rings and SMS codes open without a paid club.
			OpenProfile(paid: false);
			Open<AdminClubSettings>("tap buttonAdminClubSettings");
			Assert.True(phone.WaitFor(() => Find<Label>("lblClubName").Text == server.State.Clubs.First(c => c.Id == Tehran).Name, Patience), phone.Transcript);
			Run("check cbxProfile off");
			Run("check cbxPigeon off");
			Assert.Contains(Loc("comp_sav_set"), Run("tap buttonSave"));
			var settings = server.State.Clubs.First(c => c.Id == Tehran).Settings;
			// Only the two unchecked rules are turned off; login and pigeon search stay on.
			Assert.Equal((1, 0, 0, 1), (settings.LoginUser, settings.EditProfile, settings.AddPigeon, settings.SearchPigeon));

			Run("tap btnHome");
			Run("tap imgSignOut");
			Run("alert yes");
			LogIn(Fancier);
			// The rules take effect for members at their next login.
			Assert.True(phone.WaitFor(() => !App.AccessProfile && !App.AccessPigeon, Patience), phone.Transcript);
			Run("tap lblUser");
			Assert.False(Find<Button>("buttonEditProfile").IsVisible);
			Assert.False(Find<Button>("buttonPigeonUser").IsVisible);
			Assert.True(Find<Label>("lblLimited").IsVisible);
		}

		[Fact]
		public void MaintainTheClubsRefereePool()
		{
			OpenProfile(paid: false);
			Open<AdminEditDavar>("tap buttonAdminEditDavar");
			Assert.True(phone.WaitFor(() => Rows("clv1") == 1, Patience), phone.Transcript);
			foreach (var (mobile, error) in new[] { ("", "input_tell"), ("091222", "tell_11_dig"), ("19122222222", "bad_tell") })
			{
				Run("type txtMobile " + mobile);
				Assert.Contains(Loc(error), Run("tap buttonAdd"));
			}
			Run("type txtMobile " + Referee);
			Run("tap buttonAdd");
			// A known referee and an unknown number each raise an alert, not a toast.
			Assert.Equal(Loc("exist_ref_tel"), AnswerAlert());
			Run("type txtMobile 09199999999");
			Run("tap buttonAdd");
			Assert.Equal(Loc("not_ext_ref_by_tel"), AnswerAlert());
			Run("type txtMobile " + Fancier);
			Assert.Contains(Loc("add_ref_ok"), Run("tap buttonAdd"));
			Assert.True(phone.WaitFor(() => Rows("clv1") == 2, Patience), phone.Transcript);
			Assert.Contains(Person(Fancier).Id, server.State.Clubs.First(c => c.Id == Tehran).Referees);

			Run("tap row 2");
			AnswerAlert("no");
			Assert.Equal(2, Rows("clv1"));
			Run("tap row 2");
			AnswerAlert("yes");
			Assert.True(phone.WaitFor(() => Rows("clv1") == 1, Patience), phone.Transcript);
			Assert.DoesNotContain(Person(Fancier).Id, server.State.Clubs.First(c => c.Id == Tehran).Referees);
		}

		[Fact]
		public async Task ManageChipRingsWithTheMasterReader()
		{
			OpenProfile(paid: false);
			Open<ChipringModir>("tap buttonChipringModir");
			Run("type txtPelak ");
			Run("tap buttonSearch");
			// An empty search hides the results list.
			Assert.False(Find<View>("clv1").IsVisible);
			Run("type txtPelak 10003");
			Run("tap buttonSearch");
			Assert.True(phone.WaitFor(() => Rows("clv1") == 1, Patience), phone.Transcript);
			Open<MadarChipring>("tap " + Loc("set_chipring"));

			// Plays the reader's part: each chip goes as bracketed text over the local socket, and
			// the page must show it.
			using var reader = new TcpClient();
			await reader.ConnectAsync("127.0.0.1", 54123);
			var stream = reader.GetStream();
			void Read(string chip, string label)
			{
				var bytes = Encoding.UTF8.GetBytes("[" + chip + "]");
				stream.Write(bytes, 0, bytes.Length);
				Assert.True(phone.WaitFor(() => Find<Label>(label).Text == chip, Patience), phone.Transcript);
			}
			var used = server.State.Pigeons.First(p => p.Ring == "10002").Chip;
			Read(used, "lblInfo1");
			Read(used, "lblInfo2");
			Run("tap buttonSet");
			// A chip already on another pigeon is refused even when both reads agree.
			Assert.Equal(Loc("usd_chp_bef"), AnswerAlert());
			Read("0A1B2C3D4E33", "lblInfo1");
			// Set stays hidden while the two reads differ.
			Assert.False(Find<Button>("buttonSet").IsVisible);
			Read("0A1B2C3D4E33", "lblInfo2");
			Run("tap buttonSet");
			Assert.Equal(Loc("complete"), AnswerAlert());
			var pigeon = server.State.Pigeons.First(p => p.Ring == "10003");
			Assert.Equal("0A1B2C3D4E33", pigeon.Chip);

			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is ChipringModir, Patience), phone.Transcript);
			Run("tap buttonSearch");
			Run("tap " + Loc("del_chp"));
			// Deleting the chip leaves an empty string, not null.
			Assert.True(phone.WaitFor(() => pigeon.Chip == "", Patience), phone.Transcript);
		}

		[Fact]
		public void ReadMembersSmsLoginCodes()
		{
			Run("tap lblUser");
			Run("type txtMobile " + Fancier);
			Run("tap btnSendMobile");
			// The code is requested but login is abandoned, so the outbox holds codes for two
			// numbers.
			Run("back");
			OpenProfile(paid: false);
			Open<Sms>("tap buttonSms");
			Assert.True(phone.WaitFor(() => Rows("clv1") == 2, Patience), phone.Transcript);
			var codes = ((IEnumerable)Find<ItemsView>("clv1").ItemsSource).Cast<SmsType>().ToDictionary(s => s.tell, s => s.code);
			Assert.Equal(server.SmsOutbox[Fancier], codes[Fancier]);
			Assert.Equal(server.SmsOutbox[Manager], codes[Manager]);
		}

		[Fact]
		public void ViewTheChipsDevicesSentForARace()
		{
			foreach (var (device, chip, time) in new[] { ("RNX10002", "0A1B2C3D4E04", "08:41:12"), ("RNX10001", "0A1B2C3D4E02", "09:02:31"), ("RNX20001", "0A1B2C3D4E09", "08:50:00"), ("RNX10001", "0A1B2C3D4E01", "13:00:00") })
				Assert.StartsWith("true,", DeviceSays("read?device=" + device + "&chip=" + chip + "&time=2025-04-20%20" + time));
			OpenProfile(paid: false);
			var race = RaceOf(FinishedRace);
			Assert.True(phone.WaitFor(() => Find<Picker>("pikRace").Items.Count > 0, Patience), phone.Transcript);
			Run("pick pikRace " + Find<Picker>("pikRace").Items.First(item => item.StartsWith(race.Title)));
			Open<DeviceSentChipring>("tap buttonDeviceSentChipring");
			Assert.True(phone.WaitFor(() => Rows("clv1") == 2, Patience), phone.Transcript);
			var rows = ((IEnumerable)Find<ItemsView>("clv1").ItemsSource).Cast<DavarType>().Select(d => d.f_davartell).ToList();
			Assert.Equal(new[] { "0A1B2C3D4E04 · 08:41:12", "0A1B2C3D4E02 · 09:02:31" }, rows);
		}

		[Fact]
		public void RacesAndMembersPagesOpenOnlyForAPaidClub()
		{
			OpenProfile(paid: false);
			Run("tap buttonAdminRace");
			// Without payment the app shows the recharge alert and falls back to the main page.
			Assert.StartsWith(Loc("t_rech_alert_text"), AnswerAlert());
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is MainPage, Patience), phone.Transcript);
			Run("tap lblUser");
			Run("tap buttonAdminUsers");
			Assert.StartsWith(Loc("t_rech_alert_text"), AnswerAlert());
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is MainPage, Patience), phone.Transcript);
		}

		[Fact]
		public void AMemberTheClubBarsFromLoggingInIsLoggedOut()
		{
			// Set before login, so the member is refused at the end of the SMS step.
			lock (server.State) server.State.Clubs.First(c => c.Id == Tehran).Settings.LoginUser = 0;
			Run("tap lblUser");
			Run("type txtMobile " + Fancier);
			Run("tap btnSendMobile");
			Run("type txtSms " + server.SmsOutbox[Fancier]);
			Run("tap btnSendSms");
			Assert.Equal(Loc("login_limited"), AlertMessage());
			// The SMS code is accepted, yet the member ends logged out.
			Assert.True(phone.WaitFor(() => !App.LogedIn, Patience), phone.Transcript);
		}
	}
}

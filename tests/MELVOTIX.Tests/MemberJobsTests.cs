using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MELVOTIX.Models;
using MelvotixServer;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace MELVOTIX.Tests
{
	/// <summary>
	/// Member-side flows run as 09122222222 (member id 2) against server.State, unless a test logs
	/// in as someone else.
	/// </summary>
	public sealed class MemberJobsTests : AppSession
	{
		const string Fancier = "09122222222";
		const string Referee = "09123333333";
		const int FancierId = 2;
		const int RunningRace = 20;

		/// <summary>
		/// Looked up again on each use, so asserts see edits the server made after login.
		/// </summary>
		Member Me => server.State.Members.First(m => m.Id == FancierId);

		Pigeon PigeonWithRing(string ring) => server.State.Pigeons.First(p => p.Ring == ring);

		void OpenProfile(string mobile = Fancier)
		{
			LogIn(mobile);
			Run("tap lblUser");
			Assert.IsType<Profile>(PlatformServices.TopPage);
		}

		string Photo(string name, byte[] bytes)
		{
			var path = Path.Combine(dataFolder, name);
			File.WriteAllBytes(path, bytes);
			return path;
		}

		/// <summary>
		/// Builds a small valid PNG of black pixels, so the upload check sees a real width and
		/// height. Each row is one filter byte (0, none) plus 3 bytes per RGB pixel. For example,
		/// 400x300 gives 1201 × 300 = 360300 raw bytes.
		/// </summary>
		static byte[] Png(int width, int height)
		{
			var raw = new byte[(width * 3 + 1) * height];
			byte[] pixels;
			using (var packed = new MemoryStream())
			{
				// IDAT data must be zlib-wrapped deflate, hence ZLibStream. It is disposed before
				// ToArray so the last block and the checksum get written.
				using (var zlib = new ZLibStream(packed, CompressionLevel.Fastest))
					zlib.Write(raw, 0, raw.Length);
				pixels = packed.ToArray();
			}
			var png = new MemoryStream();
			// The fixed eight-byte PNG signature.
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
			void Chunk(string type, byte[] data)
			{
				// The chunk length is big-endian and counts only the data, not the type.
				var head = new byte[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length };
				var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
				// CRC-32 with the reflected polynomial, taken over type and data but not the
				// length, as PNG requires.
				uint crc = 0xFFFFFFFF;
				foreach (var b in body)
				{
					crc ^= b;
					for (int k = 0; k < 8; k++)
						crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
				crc ^= 0xFFFFFFFF;
				png.Write(head);
				png.Write(body);
				png.Write(new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc });
			}
			// Bit depth 8 and colour type 2 (RGB), then compression, filter and interlace all 0.
			// These must agree with the 3 bytes per pixel above.
			Chunk("IHDR", new byte[] { (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width,
				(byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, 8, 2, 0, 0, 0 });
			Chunk("IDAT", pixels);
			Chunk("IEND", Array.Empty<byte>());
			return png.ToArray();
		}

		/// <summary>
		/// Returns what the upload tap printed, so callers can look for toasts.
		/// </summary>
		string Upload(string path)
		{
			Run("photo " + path);
			Run("tap btnOpen");
			return Run("tap btnUpload");
		}

		[Fact]
		public void EditMyProfileAndSeeMyLoftOnTheMap()
		{
			OpenProfile();
			Assert.False(Find<View>("slManager").IsVisible);
			Open<EditProfile>("tap buttonEditProfile");
			Run("type txtName Al");
			// A two-letter name must be refused; three or more letters are needed.
			Assert.Contains("[toast] " + Loc("nam_3_err"), Run("tap buttonSave"));
			Run("type txtName Ali Mohammadi");
			Run("type txtText Lofts in north Tehran");
			Run("tap buttonSave");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is Profile, Patience), phone.Transcript);
			Assert.Equal("Ali Mohammadi", Find<Label>("lblName").Text);
			Assert.Equal(("Ali Mohammadi", "Lofts in north Tehran"), (Me.Name, Me.Comment));

			Open<EditProfile>("tap buttonEditProfile");
			Open<ViewMap>("tap ViewMapTap");
			var map = (HtmlWebViewSource)Find<WebView>("MapWebView").Source;
			// The map embeds the member's stored coordinates exactly as stored.
			Assert.Contains("L.latLng(" + Me.Lat + ", " + Me.Lng + ")", map.Html);
		}

		[Fact]
		public void ViewingTheLoftWithoutAStoredLocationSaysThereIsNone()
		{
			Me.Lat = "";
			OpenProfile();
			Open<EditProfile>("tap buttonEditProfile");
			Run("tap ViewMapTap");
			Assert.Equal(Loc("bad_usr_gps"), AnswerAlert());
			Assert.IsType<EditProfile>(PlatformServices.TopPage);
		}

		[Fact]
		public void ManageMyProfilePhotos()
		{
			OpenProfile();
			Open<ImageUser>("tap buttonImageUser");
			Assert.True(WaitForRows("clv1", 1), phone.Transcript);
			// A non-image file is refused as soon as it is opened, before any upload.
			Run("photo " + Photo("notes.txt", new byte[] { 1, 2, 3 }));
			Run("tap btnOpen");
			Assert.StartsWith(Loc("bad_sel_ax"), AnswerAlert());
			// 120x120 must fall under the size minimum, while 400x300 and 300x400 must pass it.
			Upload(Photo("small.png", Png(120, 120)));
			Assert.Equal(Loc("small_ax_err"), AnswerAlert());

			Upload(Photo("loft.png", Png(400, 300)));
			Assert.True(WaitForRows("clv1", 2), phone.Transcript);
			var added = server.State.Photos.Last();
			Assert.Equal(FancierId, added.MemberId);
			TapInRow("clv1", 2, Loc("set_main_ax"));
			Assert.True(phone.WaitFor(() => Me.Image == added.File, Patience), phone.Transcript);
			// This delete must leave the new upload as the main image and remove member2.jpg from
			// the file store.
			TapInRow("clv1", 2, Loc("do_del"));
			Assert.True(WaitForRows("clv1", 1), phone.Transcript);
			Assert.Equal(added.File, Me.Image);
			Assert.DoesNotContain("member2.jpg", server.State.Files.Keys);
		}

		[Fact]
		public void ReviewMyPigeonsFindOneByRingAddAndEditAPigeon()
		{
			OpenProfile();
			Open<PigeonUser>("tap buttonPigeonUser");
			Assert.True(WaitForRows("clv1", 3), phone.Transcript);
			Run("type txtPelak 20002");
			Run("tap buttonSearch");
			Assert.Equal("20002", ((IEnumerable)Find<ItemsView>("clv1").ItemsSource).Cast<UserPigeonType>().First().shomarpelak);

			Open<NewPigeonUser>("tap buttonNew");
			Run("type txtName Sahand");
			Run("type txtPelak 12");
			// A two-digit ring and a three-digit year are refused; 20004 and 1403 pass.
			Assert.Contains("[toast] " + Loc("inp_plk_err"), Run("tap buttonSave"));
			Run("type txtPelak 20004");
			Run("type txtSal 140");
			Assert.Contains("[toast] " + Loc("plk_sal_err"), Run("tap buttonSave"));
			Run("type txtSal 1403");
			Run("type txtCountry IR");
			// Picker index 1 must store ListGenderFA[0], as asserted below.
			Run("pick pikGender 1");
			Run("tap buttonSave");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is PigeonUser && Rows("clv1") == 4, Patience), phone.Transcript);
			var added = PigeonWithRing("20004");
			Assert.Equal((FancierId, "Sahand", "1403", App.ListGenderFA[0]), (added.OwnerId, added.Name, added.RingYear, added.Gender));

			// The edit changes the same Pigeon object, so `added` shows the new name and ring.
			Open<EditPigeonUser>("tap Sahand");
			Run("type txtName Sahand Two");
			Run("type txtPelak 20005");
			Run("tap buttonSave");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is PigeonUser, Patience), phone.Transcript);
			Assert.Equal(("Sahand Two", "20005"), (added.Name, added.Ring));
		}

		[Fact]
		public void RingsAreRegisteredOnceAndOnlyWhereTheClubAllows()
		{
			OpenProfile();
			Open<PigeonUser>("tap buttonPigeonUser");
			Open<NewPigeonUser>("tap buttonNew");
			Run("type txtPelak 20001");
			Run("type txtSal 1403");
			Run("type txtCountry IR");
			Run("tap buttonSave");
			Assert.Equal(Loc("pgn_plk_exist"), AnswerAlert());

			// With AddPigeon off for the member's club, new rings are blocked. The alert is
			// compared as literal text, so any change to the server's wording breaks this.
			server.State.Clubs.First(c => c.Id == Me.ClubId).Settings.AddPigeon = 0;
			Run("type txtPelak 20009");
			Run("tap buttonSave");
			Assert.Equal("ثبت و ویرایش کبوتر توسط مدیر باشگاه محدود شده است.", AnswerAlert());
			Assert.DoesNotContain(server.State.Pigeons, p => p.Ring == "20009");
		}

		[Fact]
		public void ManageMyPigeonsPhotos()
		{
			OpenProfile();
			Open<PigeonUser>("tap buttonPigeonUser");
			Assert.True(WaitForRows("clv1", 3), phone.Transcript);
			Open<EditPigeonUser>("tap آرش");
			Open<ImageUserPigeon>("tap buttonImages");
			Run("photo " + Photo("notes.txt", new byte[] { 1, 2, 3 }));
			Run("tap btnOpen");
			Assert.StartsWith(Loc("bad_sel_ax_4_pgn"), AnswerAlert());
			Upload(Photo("first.png", Png(400, 300)));
			Assert.True(WaitForRows("clv1", 1), phone.Transcript);
			Upload(Photo("second.png", Png(300, 400)));
			Assert.True(WaitForRows("clv1", 2), phone.Transcript);
			var arash = PigeonWithRing("20002");
			var second = server.State.Photos.Last();
			TapInRow("clv1", 2, Loc("set_main_ax"));
			Assert.True(phone.WaitFor(() => arash.Image == second.File, Patience), phone.Transcript);
			TapInRow("clv1", 1, Loc("do_del"));
			Assert.True(WaitForRows("clv1", 1), phone.Transcript);
			Assert.NotEqual(second.File, arash.Image);
			Assert.Single(server.State.Photos, p => p.PigeonId == arash.Id);
		}

		[Fact]
		public void AttachReplaceOrRemoveAChipRingWithMyReader()
		{
			// Three reads on the member's reader fill the three rows. ABC123 is read last, so
			// lblChipring shows it, and it is not accepted as a valid chip.
			foreach (var chip in new[] { "0A1B2C3D4E99", "0A1B2C3D4E01", "ABC123" })
				Assert.StartsWith("true,", DeviceSays("read?device=RNX10002&chip=" + chip));
			OpenProfile();
			Open<PigeonUser>("tap buttonPigeonUser");
			Assert.True(WaitForRows("clv1", 3), phone.Transcript);
			Open<SetChipring>("tap row 1");
			Assert.True(WaitForRows("clv1", 3), phone.Transcript);
			Assert.Equal("ABC123", Find<Label>("lblChipring").Text);
			Assert.Contains("[toast] " + Loc("sel_chp_err"), Run("tap buttonSave"));
			Run("tap " + Loc("chp_inf"));
			Assert.Equal(Loc("chp_not_val"), AnswerAlert());

			// 0A1B2C3D4E01 is already on another pigeon, so only 0A1B2C3D4E99 can be attached.
			Run("tap 0A1B2C3D4E01");
			Run("tap buttonSave");
			Assert.Equal(Loc("usd_chp_bef"), AnswerAlert());
			Run("tap 0A1B2C3D4E99");
			Run("tap buttonSave");
			Assert.Equal(Loc("complete"), AnswerAlert());
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is PigeonUser, Patience), phone.Transcript);
			var mahtab = PigeonWithRing("20003");
			Assert.Equal("0A1B2C3D4E99", mahtab.Chip);

			Open<SetChipring>("tap row 1");
			Assert.Equal("0A1B2C3D4E99", Find<Label>("lbllocalchip1").Text);
			// Clearing empties this member's read log on the server, not only the list on screen.
			Run("tap " + Loc("clean"));
			Assert.True(WaitForRows("clv1", 0), phone.Transcript);
			Assert.DoesNotContain(server.State.ChipLog, l => l.MemberId == FancierId);
			Run("tap buttonRemove");
			Assert.Equal(Loc("complete"), AnswerAlert());
			Assert.Equal("", mahtab.Chip);
		}

		[Fact]
		public void ReadMyInbox()
		{
			OpenProfile();
			Open<Inbox>("tap buttonInbox");
			Assert.True(WaitForRows("clv1", 2), phone.Transcript);
			Open<InboxShow>("tap row 1");
			// Waits for the loaded body, which contains <br>, rather than for the first Source
			// set.
			Assert.True(phone.WaitFor(() => (Find<WebView>("WebViewText").Source as HtmlWebViewSource)?.Html?.Contains("<br>") == true, Patience), phone.Transcript);
			Assert.Contains("لطفاً کبوترهای خود را ثبت کنید.", ((HtmlWebViewSource)Find<WebView>("WebViewText").Source).Html);
			// Opening a message marks it read on the server, and leaving must then clear
			// App.inbox_new_msg.
			Assert.True(server.State.Messages.First(m => m.Id == 1).Read);
			Run("back");
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is Inbox && !App.inbox_new_msg, Patience), phone.Transcript);
		}

		[Fact]
		public void SeeWhoSearchedForMyPigeons()
		{
			// The fancier later sees this referee's search, so it must happen first, under its own
			// login.
			LogIn(Referee);
			Run("tap " + Loc("pelak"));
			Run("type txtPelak 20001");
			Run("tap buttonSearch");
			Assert.True(WaitForRows("clv1", 1), phone.Transcript);
			Run("back");
			Run("tap imgSignOut");
			Run("alert yes");
			OpenProfile();
			Open<SearchedPigeons>("tap buttonSearchedPigeons");
			Assert.True(WaitForRows("clv1", 1), phone.Transcript);
			var row = ((IEnumerable)Find<ItemsView>("clv1").ItemsSource).Cast<SearchedPigeonType>().Single();
			// The row records the searcher's phone and name, plus the ring and year searched.
			Assert.Equal((Referee, "20001", "1403", "حسین کریمی"), (row.f_searchtell, row.f_pelak, row.f_sal, row.username));
		}

		[Fact]
		public void ClockAPigeonInARunningRaceWithARaceCode()
		{
			// Only this code may clock ring 20002 in the running race.
			var race = server.State.Races.First(r => r.Id == RunningRace);
			var arash = PigeonWithRing("20002");
			race.Entries.First(e => e.PigeonId == arash.Id).Code = "4321";
			OpenProfile();
			Open<SendRaceCode>("tap buttonSendRaceCode");
			Assert.True(phone.WaitFor(() => Rows("clv1") > 1, Patience), phone.Transcript);
			// A race that is not running must refuse codes.
			Run("tap مسابقه قم به تهران");
			Assert.Equal(Loc("snd_cod_oly_4_run_ing"), AnswerAlert());
			Open<SendRaceCode2>("tap " + race.Title);
			Run("type txtPelak 20");
			Assert.Contains(Loc("inp_plk_err"), Run("tap buttonSend"));
			Run("type txtPelak 20002");
			Run("type txtCode 12");
			Assert.Contains(Loc("inp_rc_cod_err"), Run("tap buttonSend"));
			Run("type txtCode 4321");
			Run("tap buttonSend");
			Assert.Equal(Loc("complete"), AnswerAlert());
			Assert.Equal("", Find<Entry>("txtPelak").Text);
			Assert.Contains(race.Arrivals, a => a.PigeonId == arash.Id && a.DeviceId == "");
		}

		[Fact]
		public void RegisterDeleteOrHandOverMyClockingDevice()
		{
			OpenProfile();
			Open<RegisterRenletix>("tap buttonRegisterRenletix");
			Assert.True(WaitForRows("clv1", 1), phone.Transcript);
			Run("tap buttonAdd");
			Run("alert ok");
			Assert.StartsWith(Loc("reg_new_dev_err"), AnswerAlert());
			// Adding fails until the device pairs with the member's phone through the device
			// endpoint.
			Assert.Equal("true,pair", DeviceSays("pair?device=RNX55555&tell=" + Fancier));
			Run("tap buttonAdd");
			Run("alert ok");
			Assert.True(WaitForRows("clv1", 2), phone.Transcript);

			Open<MoveDevice>("tap " + Loc("btn_mov_dev"));
			Assert.Contains("[toast] " + Loc("input_tell"), Run("tap buttonGetInfo"));
			// 0712345678 is short as well, yet gets bad_tell: a number not starting 09 is refused
			// before its 11-digit length is checked.
			Run("type txtMobile 0712345678");
			Assert.Contains("[toast] " + Loc("bad_tell"), Run("tap buttonGetInfo"));
			Run("type txtMobile 091234");
			Assert.Contains("[toast] " + Loc("tell_11_dig"), Run("tap buttonGetInfo"));
			Run("type txtMobile 09129999999");
			Assert.Contains("[toast] " + Loc("usr_not_fnd"), Run("tap buttonGetInfo"));
			Run("type txtMobile " + Referee);
			Run("tap buttonGetInfo");
			Assert.True(phone.WaitFor(() => Find<Button>("buttonSend").IsEnabled, Patience), phone.Transcript);
			Run("tap buttonSend");
			Run("alert yes");
			Assert.Equal(Loc("complete"), AnswerAlert());
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is RegisterRenletix && Rows("clv1") == 1, Patience), phone.Transcript);
			// Handing over sets the owner to the referee, member id 3.
			Assert.Equal(3, server.State.Devices.First(d => d.DeviceId == "RNX10002").OwnerId);

			Run("tap " + Loc("btn_del_dev"));
			Run("alert yes");
			Assert.True(phone.WaitFor(() => Find<Label>("lblretrymsg").Text == Loc("dev_not_fnd"), Patience), phone.Transcript);
			// Deleting leaves the device in place with owner 0.
			Assert.Equal(0, server.State.Devices.First(d => d.DeviceId == "RNX55555").OwnerId);
		}
	}
}

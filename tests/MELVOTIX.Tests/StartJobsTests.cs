using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MELVOTIX;
using MELVOTIX.Droid;
using MelvotixServer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELVOTIX.Tests
{
	/// <summary>
	/// Tests run one at a time because the assembly disables parallelization, and each test drives
	/// its own simulated phone and server.
	/// </summary>
	public sealed class StartJobsTests : AppSession
	{
		const string Member = "09122222222";
		const string MemberName = "علی محمدی";

		public StartJobsTests()
		{
			// A release newer than the installed app makes the update tile report a new version.
			server.State.Release.Latest = "1.0.1";
		}

		void LogIn()
		{
			LogIn(Member);
			Assert.True(phone.WaitFor(MemberName, Patience), phone.Transcript);
		}

		[Fact]
		public async Task LogInWithMobileAndSmsCodeThenLogOut()
		{
			Run("tap lblUser");
			Assert.IsType<Login>(PlatformServices.TopPage);
			Run("tap btnSendMobile");
			Assert.Equal(Loc("input_tell"), Find<Label>("lblMsg").Text);
			// Validation order is empty number, then the 09 prefix, then 11 digits.
			Run("type txtMobile 07122222222");
			Run("tap btnSendMobile");
			Assert.Equal(Loc("tell_str_09_err"), Find<Label>("lblMsg").Text);
			Run("type txtMobile 091222");
			Run("tap btnSendMobile");
			Assert.Equal(Loc("tell_11_dig"), Find<Label>("lblMsg").Text);

			Run("type txtMobile " + Member);
			Assert.Contains("Entry txtSms", Run("tap btnSendMobile"));
			Run("tap btnSendSms");
			Assert.Equal(Loc("input_sms"), Find<Label>("lblMsg").Text);
			Run("type txtSms 12");
			Run("tap btnSendSms");
			Assert.Equal(Loc("short_sms_code_err"), Find<Label>("lblMsg").Text);
			Run("type txtSms 1234");
			Run("tap btnSendSms");
			Assert.Equal(Loc("bad_sms_cod"), Find<Label>("lblMsg").Text);

			// The code the server actually sent is the only one it accepts.
			Run("type txtSms " + server.SmsOutbox[Member]);
			Run("tap btnSendSms");
			Assert.IsType<MainPage>(PlatformServices.TopPage);
			Assert.True(phone.WaitFor("Label lblUser \"" + MemberName + "\"", Patience), phone.Transcript);
			Assert.Equal(64, (await SecureStorage.GetAsync(App.TokenKey)).Length);

			Assert.Contains("!! ALERT [" + Loc("logout") + "]", Run("tap imgSignOut"));
			var screen = Run("alert yes");
			Assert.Contains("Label lblUser \"" + Loc("gust_user") + "\"", screen);
			Assert.DoesNotContain("ImageSignOut", screen);
			// Logging out stores an empty token rather than removing the key.
			Assert.Equal("", (await SecureStorage.GetAsync(App.TokenKey)));
			Assert.False(App.LogedIn);

			// Disposing the server makes the next request fail. The page must then show
			// try_again_err and hide the busy indicator.
			server.Dispose();
			Run("tap lblUser");
			Run("type txtMobile " + Member);
			Run("tap btnSendMobile");
			Assert.True(phone.WaitFor(() => Find<Label>("lblMsg").Text == Loc("try_again_err"), Patience), phone.Transcript);
			Assert.False(Find<ActivityIndicator>("ai1").IsVisible);
		}

		[Fact]
		public void SwitchLanguageChangesThePageTexts()
		{
			var persian = Run("show");
			Assert.Contains(Loc("races"), persian);
			var home = Application.Current.MainPage;
			// Tapping the current language must keep the same main page. Every other language
			// choice rebuilds it.
			Run("tap lblPersian");
			Assert.Same(home, Application.Current.MainPage);

			// The loop ends on Persian, so the final check proves no English text survives the
			// switch back.
			foreach (var (label, code) in new[] { ("lblEnglish", "en"), ("lblArabic", "ar"), ("lblPersian", "fa") })
			{
				var screen = Run("tap " + label);
				Assert.Equal(code, Preferences.Get("language", ""));
				Assert.NotSame(home, Application.Current.MainPage);
				home = Application.Current.MainPage;
				Assert.Contains(Loc("races"), screen);
				Assert.Contains("Label lblUser \"" + Loc("gust_user") + "\"", screen);
				Assert.Contains(code == "en" ? "The 1404 racing season has started." : code == "ar" ? "بدأ موسم سباقات ١٤٠٤." : "فصل مسابقات ۱۴۰۴ آغاز شد.", screen);
			}
			Assert.DoesNotContain("Races", Run("show"));
		}

		[Fact]
		public void HomePageShowsServerHtmlOnlineStatusAndNewMessageEnvelope()
		{
			Assert.Contains("فصل مسابقات ۱۴۰۴ آغاز شد.", Run("show").Split('\n').Single(line => line.Contains("WebView WebView1")));
			LogIn();
			Assert.True(phone.WaitFor(() => !string.IsNullOrWhiteSpace(Find<Label>("lblText").Text) && Find<Label>("lblText").IsVisible, Patience), phone.Transcript);
			// The online status marker must be stripped before the text is shown.
			Assert.DoesNotContain(Server.OnlineStatusMarker, Find<Label>("lblText").Text);
			// Either envelope is valid, depending on whether unread messages exist.
			Assert.True(phone.WaitFor(() => Find<Label>("lblMSG").Text == "📩" || Find<Label>("lblMSG").Text == "✉️", Patience), phone.Transcript);
			var screen = Run("show");
			Assert.Contains(MemberName, screen.Split('\n').Single(line => line.Contains("WebView WebView1")));

			// With the network off, a language switch must still show the last loaded HTML,
			// including the member's name.
			Run("net off");
			screen = Run("tap lblEnglish");
			Assert.Contains(MemberName, screen.Split('\n').Single(line => line.Contains("WebView WebView1")));
		}

		[Fact]
		public void UpdateTileFindsTheNewVersionAndTheUpdatePageInstallsIt()
		{
			// Rows are tile positions, so reordering the tiles breaks these taps.
			Run("tap row 14 of clv1");
			Assert.True(phone.WaitFor(() => phone.WaitingAlerts.Count > 0, Patience), phone.Transcript);
			Assert.Equal(Loc("fnd_new_update"), phone.WaitingAlerts[0].Message);
			var screen = Run("alert ok");
			Assert.IsType<Update>(PlatformServices.TopPage);
			Assert.Contains("Button buttonDownload", screen);

			Run("tap buttonDownload");
			Assert.True(phone.WaitFor(() => phone.Transcript.Contains("[install] would install"), Patience), phone.Transcript);
			Assert.True(new FileInfo(Path.Combine(dataFolder, "Download", "MELVOTIX.apk")).Length > 0);
			Run("tap buttonLater");
			Assert.IsType<MainPage>(PlatformServices.TopPage);

			Run("net off");
			Run("tap row 14 of clv1");
			Assert.True(phone.WaitFor(() => phone.WaitingAlerts.Count > 0, Patience), phone.Transcript);
			Assert.Equal(Loc("no_internet"), phone.WaitingAlerts[0].Message);
			Run("alert ok");
		}

		[Fact]
		public void ExternalPagesOpenInWebViewFormAndTheVideoTileOpensItsAddress()
		{
			var screen = Run("tap row 12 of clv1");
			Assert.IsType<WebViewForm>(PlatformServices.TopPage);
			Assert.Contains("url: https://www.portal.example/?from=android" + App.Version + "&key=", screen);
			Assert.True(Find<StackLayout>("part_view").IsVisible);
			Run("back");
			Assert.IsType<MainPage>(PlatformServices.TopPage);

			Run("tap row 15 of clv1");
			Assert.Contains("[open] https://www.instagram.com/example.portal", phone.Transcript);

			// Makes the next page load fail, which brings up the retry message.
			Run("web fail");
			Run("tap row 6 of clv1");
			Assert.StartsWith(Loc("page_load_err"), Find<Label>("lblretrymsg").Text);
			Run("back");
			Run("net off");
			Run("tap row 7 of clv1");
			Assert.StartsWith(Loc("no_internet"), Find<Label>("lblretrymsg").Text);
			Assert.False(Find<StackLayout>("part_view").IsVisible);
		}
	}
}

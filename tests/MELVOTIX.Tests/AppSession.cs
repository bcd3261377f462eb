using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Http;
using MELVOTIX.Droid;
using MelvotixServer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform;
using Xunit;

namespace MELVOTIX.Tests
{
	// The app as the start joins it, on the console platform, against the server replacement in-process.
	[Collection("MELVOTIX app")]
	public abstract class AppSession : IDisposable
	{
		/// <summary>
		/// Every wait in the tests shares this limit, so a slow page fails its test instead of
		/// hanging it.
		/// </summary>
		protected static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);
		/// <summary>
		/// Static, so every session reuses one client for the simulated device calls.
		/// </summary>
		static readonly HttpClient devices = new HttpClient();

		protected readonly Server server;
		protected readonly string dataFolder;
		protected readonly ConsolePlatform phone;

		/// <summary>
		/// App and EssentialsPlatform state is static and outlives a test, so each session sets it
		/// again before the app starts.
		/// </summary>
		protected AppSession()
		{
			server = Server.Start();
			server.Log = line => { };
			// Setting the latest release equal to the minimum means startup has no update to
			// offer.
			server.State.Release.Latest = server.State.Release.Minimum;
			// A fresh folder per session, so no test sees files or settings left by another.
			dataFolder = Path.Combine(Path.GetTempPath(), "melvotix-test-" + Guid.NewGuid().ToString("N"));
			App.UpdateMst = false;
			App.UpdateReq = false;
			App.UpdateRequested = true;
			EssentialsPlatform.NetworkAccess = NetworkAccess.Internet;
			EssentialsPlatform.Fix = null;
			EssentialsPlatform.LocationPermissionGranted = true;
			// Must run last, after the server and the static flags above are set, so startup reads
			// this state.
			phone = MainActivity.Start(server.BaseAddress, dataFolder, null);
		}

		public void Dispose()
		{
			// Open alerts are dismissed with back, at most ten times, so a failed test cannot
			// block teardown.
			for (int i = 0; i < 10 && phone.WaitingAlerts.Count > 0; i++)
				phone.Execute("back");
			phone.Execute("net on");
			// Clearing the main page on the UI loop releases the pages before the server stops.
			phone.OnLoop(() => Application.Current.MainPage = null);
			server.Dispose();
		}

		protected static string Loc(string key) => Localization.Instance[key];

		protected static T Find<T>(string name) where T : Element => PlatformServices.TopPage.FindByName<T>(name);

		protected string Run(string command)
		{
			var screen = phone.Execute(command);
			Assert.DoesNotContain("[error]", screen);
			return screen;
		}

		protected string AlertMessage()
		{
			Assert.True(phone.WaitFor(() => phone.WaitingAlerts.Count > 0, Patience), phone.Transcript);
			return phone.WaitingAlerts[0].Message;
		}

		protected string AnswerAlert(string answer = "ok")
		{
			var message = AlertMessage();
			Run("alert " + answer);
			return message;
		}

		protected void Open<T>(string command) where T : Page
		{
			Run(command);
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is T, Patience), phone.Transcript);
		}

		/// <summary>
		/// Gives 0 while the list or its source is missing, so WaitFor can poll before the page has
		/// loaded.
		/// </summary>
		protected static int Rows(string list) => ((IEnumerable)Find<ItemsView>(list)?.ItemsSource)?.Cast<object>().Count() ?? 0;

		protected bool WaitForRows(string list, int count) => phone.WaitFor(() => Rows(list) == count, Patience);

		/// <summary>
		/// 1-based, to match "row N" commands; gives 0 when nothing matches.
		/// </summary>
		protected static int RowOf<T>(string list, Func<T, bool> match) => ((IEnumerable)Find<ItemsView>(list).ItemsSource).Cast<T>().ToList().FindIndex(x => match(x)) + 1;

		protected string TapInRow(string list, int row, string text) => Run("tap " + text + " in row " + row + " of " + list);

		protected string DeviceSays(string action) => devices.GetStringAsync(server.BaseAddress + "device/" + action).GetAwaiter().GetResult();

		protected void LogIn(string mobile)
		{
			Run("tap lblUser");
			Assert.IsType<Login>(PlatformServices.TopPage);
			Run("type txtMobile " + mobile);
			Run("tap btnSendMobile");
			// The code is read straight from the server's outbox, so login needs no real SMS.
			Run("type txtSms " + server.SmsOutbox[mobile]);
			Run("tap btnSendSms");
			// Waits for the main page, the logged-in flag and the matching number, so later steps
			// act as that member.
			Assert.True(phone.WaitFor(() => PlatformServices.TopPage is MainPage && App.LogedIn && App.UserData?.tell == mobile, Patience), phone.Transcript);
		}
	}
}

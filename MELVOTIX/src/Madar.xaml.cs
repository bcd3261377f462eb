/*
 * Runs a page that listens for TCP clients on port 54123 and turns bracketed 14-character messages
 * into 12-character tags. A half-second timer consumes each tag in steps: first to list pigeons,
 * and later to check the tag against the selected row and send it. Socket reads happen on
 * background tasks but are posted to the main thread, where all three timer handlers also run, so
 * Tag is read and written only there. A one-second timer blinks the count label and polls the
 * server for the race's serialed pigeon count. Appearing starts the listener and enables the
 * timers; disappearing disables them and stops the listener.
 */
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Madar : ContentPage
	{
		bool disappeared = false;
		List<Models.MadarTagType> tags;
		const int Port = 54123;
		/// <summary>
		/// True while the accept loop and client readers should keep going; OnDisappearing clears
		/// it so a later OnAppearing can start the server again.
		/// </summary>
		private bool _isRunning = false;
		private Timer Timer1 = null;
		private Timer Timer2 = null;
		private Timer Timer3 = null;
		/// <summary>
		/// Index into tags for the confirmation step; -1 means no row is chosen.
		/// </summary>
		private int SelectedRow = -1;
		private int InfoCounter = InfoCounterCOUNT;
		private bool isfirsttime = true;
		private bool Timer3ing = false;
		private int Timer3Counter = 0;
		/// <summary>
		/// Starts at 11 so the very first Timer3 tick already fetches the count instead of waiting
		/// ten seconds.
		/// </summary>
		private int Timer3ingC = 11;
		private int IAmCounter = 20;
		private bool IAmTF = true;
		/// <summary>
		/// 0 means the next tag lists pigeons, 1 is set after a successful list, and 2 makes the
		/// next tag a confirmation that is compared and sent.
		/// </summary>
		private int SendStep = 0;
		/// <summary>
		/// Keeps Timer2 from taking a new tag while an earlier one is still awaiting ShowPigeonList
		/// or SendPigeon.
		/// </summary>
		private bool Sending = false;
		/// <summary>
		/// Bound to all interfaces and reused across every Start and Stop of the page.
		/// </summary>
		private TcpListener listener = new TcpListener(IPAddress.Any, Port);
		/// <summary>
		/// Tag holds the latest received tag until Timer2 takes it; Tag2 is the copy being
		/// processed.
		/// </summary>
		private string Tag = "", Tag2 = "", SearchDot = "";
		int fontsize = Models.MyClass.DSFont(2.19), frameedge = Models.MyClass.DSW(7.5);
		Thickness framemargin = new Thickness { Left = Models.MyClass.DSW(1), Right = Models.MyClass.DSW(2), Top = Models.MyClass.DSW(1), Bottom = Models.MyClass.DSW(1) };
		Thickness textmargin = new Thickness { Top = -Models.MyClass.DSW(1.5) };
		Thickness col2padding = new Thickness { Top = Models.MyClass.DSW(1), Bottom = Models.MyClass.DSW(1), Right = Models.MyClass.DSW(1) };
		int height1 = Models.MyClass.DSW(15), width1 = Models.MyClass.DSW(18);
		int width2 = Models.MyClass.DSW(18), width3 = Models.MyClass.DSW(62);
		Thickness margin1 = new Thickness { Top = -Models.MyClass.DSW(2) };
		Thickness padding1 = new Thickness { Top = Models.MyClass.DSW(0.5), Left = Models.MyClass.DSW(1), Bottom = Models.MyClass.DSW(0.5), Right = Models.MyClass.DSW(1) };
		public Madar()
		{
			InitializeComponent();
			clv1.ItemTemplate = CreateItemTemplate();
			lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);
			btnretry.FontSize = Models.MyClass.DSFont(2.5);
			btnretry.CornerRadius = Models.MyClass.DSW(2);
			lblTitle.FontSize = Models.MyClass.DSFont(2.8);
			int dsw1 = Models.MyClass.DSW(1);
			lblTitle.Margin = new Thickness { Bottom = -dsw1, Left = dsw1, Right = dsw1 };
			lblTitle.WidthRequest = Models.MyClass.DSW(100);
			lblTitle.Text = Localization.Instance["race_serials"] + " " + App.selecteddavari.onvanmosabeghe;
            lblMadar.FontSize = Models.MyClass.DSFont(3.75);
            lblMadar.Margin = new Thickness { Top = Models.MyClass.DSW(2), Bottom = -Models.MyClass.DSW(2) };
			imgMadar.WidthRequest=imgMadar.HeightRequest= Models.MyClass.DSW(14);
			imgMadar.Margin = new Thickness { Top = dsw1 * 2, Right = dsw1 * 2 };
			buttonClear.FontSize = Models.MyClass.DSFont(2.5);
			buttonClear.CornerRadius = Models.MyClass.DSW(3);
			// The timers start in the constructor, and Elapsed fires on thread-pool threads, so
			// each handler posts its work to the main thread.
			Timer1 = new Timer(500);
			Timer1.Elapsed += OnTimer1Elapsed;
			Timer1.Start();
			Timer2 = new Timer(500);
			Timer2.Elapsed += OnTimer2Elapsed;
			Timer2.Start();
			Timer3 = new Timer(1000);
			Timer3.Elapsed += OnTimer3Elapsed;
			Timer3.Start();
			frmPigeonPop.CornerRadius = Models.MyClass.DSW(3);
			frmPigeonPop.WidthRequest = Models.MyClass.DSW(30);
			frmPigeonPop.HeightRequest = Models.MyClass.DSW(22.5);
			imgPigeonPop.HeightRequest = frmPigeonPop.HeightRequest;
			imgPigeonPop.WidthRequest = frmPigeonPop.WidthRequest;
			frmUserPop.CornerRadius = Models.MyClass.DSW(3);
			frmUserPop.WidthRequest = Models.MyClass.DSW(30);
			frmUserPop.HeightRequest = Models.MyClass.DSW(22.5);
			imgUserPop.HeightRequest = frmUserPop.HeightRequest;
			imgUserPop.WidthRequest = frmUserPop.WidthRequest;
			axFrame.Margin = new Thickness { Top = -Models.MyClass.DSW(7) };
			popFrame.Margin = new Thickness { Bottom = -Models.MyClass.DSW(4) };
			popFrame.Padding = new Thickness { Right = Models.MyClass.DSW(1), Left = Models.MyClass.DSW(1) };
			popFrame.CornerRadius = Models.MyClass.DSW(5);
			btnPopClose.Margin = new Thickness { Right = Models.MyClass.DSW(1), Top = Models.MyClass.DSW(1) };
			lblPopPigeonName.FontSize = Models.MyClass.DSFont(2.5);
			lblPopPigeonName.Margin = new Thickness { Top = -Models.MyClass.DSW(2) };
			lblPopPigeonName2.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonName2.Margin = lblPopPigeonName.Margin;
			lblPopPigeonName2.WidthRequest = Models.MyClass.DSW(25);
			lblPopRotbe.FontSize = lblPopPigeonName.FontSize;
			lblPopRotbe.Margin = new Thickness { Top = Models.MyClass.DSW(2) };
			lblPopRotbe2.Margin = lblPopRotbe.Margin;
			lblPopRotbe2.FontSize = lblPopPigeonName.FontSize;
			lblPopRotbe2.WidthRequest = lblPopPigeonName2.WidthRequest;
			lblPopMorabi.FontSize= lblPopPigeonName.FontSize;
			lblPopMorabi.Margin = lblPopPigeonName.Margin;
			lblPopMorabi2.FontSize = lblPopPigeonName.FontSize;
			lblPopMorabi2.Margin = lblPopPigeonName.Margin;
			lblPopMorabi2.WidthRequest= lblPopPigeonName2.WidthRequest;
			lblPopPigeonColor.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonColor.Margin = lblPopPigeonName.Margin;
			lblPopPigeonColor2.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonColor2.Margin = lblPopPigeonName.Margin;
			lblPopPigeonColor2.WidthRequest = lblPopPigeonName2.WidthRequest;
			lblPopPigeonGender.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonGender.Margin = lblPopPigeonName.Margin;
			lblPopPigeonGender2.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonGender2.Margin = lblPopPigeonName.Margin;
			lblPopPigeonGender2.WidthRequest = lblPopPigeonName2.WidthRequest;
			lblPopPigeonPelakA.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonPelakA.Margin = lblPopPigeonName.Margin;
			lblPopPigeonPelakB.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonPelakB.Margin = lblPopPigeonName.Margin;
			lblPopPigeonPelakC.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonPelakC.Margin = lblPopPigeonName.Margin;
			lblPopPigeonPelakD.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonPelakD.Margin = lblPopPigeonName.Margin;
			lblPopPigeonPelak2.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonPelak2.Margin = lblPopPigeonName.Margin;
			lblPopPigeonPelak2.WidthRequest = lblPopPigeonName2.WidthRequest;
			lblPopMasafat.FontSize = lblPopPigeonName.FontSize;
			lblPopMasafat.Margin = lblPopPigeonName.Margin;
			lblPopMasafat2.FontSize= lblPopPigeonName.FontSize;
			lblPopMasafat2.Margin = lblPopPigeonName.Margin;
			lblPopMasafat2.WidthRequest = lblPopPigeonName2.WidthRequest;
			lblPopInfo.FontSize = lblPopPigeonName.FontSize;
			lblPopInfo.WidthRequest = Models.MyClass.DSW(98);
			lblInfo.FontSize = Models.MyClass.DSFont(2.5);
			lblInfo.Margin = new Thickness { Top = Models.MyClass.DSW(1) };
			lblCount.FontSize = Models.MyClass.DSFont(2.75);
		}
		private async void btnretry_Clicked(object sender, EventArgs e)
		{
			// Setting the flag makes OnAppearing run its first-time view setup again.
			isfirsttime = true;
			OnAppearing();
		}
		protected override bool OnBackButtonPressed()
		{
			Console.WriteLine("████ BACK ████");
			// Each Stop is wrapped on its own so one failure does not keep the others running.
			try { Timer1.Stop(); } catch { }
			try { Timer2.Stop(); } catch { }
			try { Timer3.Stop(); } catch { }
			return base.OnBackButtonPressed();
		}
		protected override async void OnAppearing()
		{
			if (!App.LogedIn)
			{
				await Navigation.PushModalAsync(new Login(), App.animationTF);
				return;
			}
			// With no club id, the whole main page is replaced rather than this page being shown.
			if(Models.MyClass.vbLength(App.UserData.clubid) == 0)
			{
				Application.Current.MainPage = new MainPage();
				return;
			}
			disappeared = false;
			if (!_isRunning)
			{
				ai1.IsVisible = false;
				part_retry.IsVisible = false;
				part_view.IsVisible = true;
				part_madar.IsVisible = true;
				_isRunning = true;
				// Fire-and-forget; the task lives until _isRunning is cleared or the listener is
				// stopped.
				_ = StartTcpServerAsync();
			}
			if (Timer1 != null) { Timer1.Enabled = true; }
			if (Timer2 != null) { Timer2.Enabled = true; }
			if (Timer3 != null) { Timer3.Enabled = true; }
			base.OnAppearing();
			// The remaining view reset runs only on the first appearance or after a retry.
			if (!isfirsttime) { return; }
			isfirsttime = false;
			ai1.IsVisible = false;
			part_retry.IsVisible = false;
			part_view.IsVisible = true;
			part_madar.IsVisible = true;
		}
		private async Task StartTcpServerAsync()
		{
			try
			{
				listener.Start();
				while (_isRunning)
				{
					var client = await listener.AcceptTcpClientAsync();
					// Each client is served on its own task, so the loop can accept the next
					// connection right away.
					_ = Task.Run(() => HandleClientAsync(client));
					if (!_isRunning) { return; }
				}
			}
			catch (Exception ex) { Console.WriteLine(ex.Message); }
		}
		private async Task HandleClientAsync(TcpClient client)
		{
			try
			{
				using (client)
				{
					var buffer = new byte[1024];
					var stream = client.GetStream();
					int bytesRead;
					// Reads until the peer closes (zero bytes). Each chunk is decoded and matched
					// on its own, so a message split across reads, or two messages in one read,
					// will not match.
					while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) != 0)
					{
						var receivedData = Encoding.UTF8.GetString(buffer, 0, bytesRead);
						DisplayReceivedData(receivedData);
						if (!_isRunning) { return; }
					}
				}
			}
			catch (Exception ex) { Console.WriteLine(ex.Message); }
		}
		private void DisplayReceivedData(string data)
		{
			// Runs on the main thread so Tag and IAmCounter are only touched where Timer2 reads
			// them.
			Device.BeginInvokeOnMainThread(() => {
				if(data == "[renletix]")
				{
					// This marker only resets IAmCounter and sets no tag.
					IAmCounter = 0;
				}
				else if(Models.MyClass.vbLength(data) == 14 && Models.MyClass.vbContain(data, "[") && Models.MyClass.vbContain(data, "]"))
				{
					// Every bracket is removed. For example, "[ABCDEFGHIJKL]" becomes
					// "ABCDEFGHIJKL" (12, accepted), while "[[ABCDEFGHIJK]" loses three brackets,
					// leaves 11, and is ignored.
					string lastData = data.Replace("[", "").Replace("]", "");
					if (Models.MyClass.vbLength(lastData) == 12)
					{
						IAmCounter = 0;
						Tag = lastData;
					}
				}
			});
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			disappeared = true;
			if (Timer1 != null) { Timer1.Enabled = false; }
			if (Timer2 != null) { Timer2.Enabled = false; }
			if (Timer3 != null) { Timer3.Enabled = false; }
			// Clearing the flag before stopping the listener makes the accept loop and readers
			// stop instead of looping again.
			_isRunning = false;
			// Stopping the listener ends the pending accept with an exception, which
			// StartTcpServerAsync logs before it returns.
			listener.Stop();
		}
		private void OnTimer1Elapsed(object sender, ElapsedEventArgs e)
		{
			Task.Run(() => {
				Device.BeginInvokeOnMainThread(() => {
					// Runs every 500 ms while the page is shown.
					BlinkMadarStatus();
				});
			});
		}
		private void OnTimer2Elapsed(object sender, ElapsedEventArgs e)
		{
			Task.Run(() => {
				Device.BeginInvokeOnMainThread(async () => {
					try
					{
						// A tag is taken only when no send is in progress and it has exactly 12
						// characters.
						if (!Sending && Models.MyClass.vbLength(Tag) == 12)
						{
							Sending = true;
							// The tag is copied and cleared so it is handled once; a tag arriving
							// during the await waits in Tag for a later tick.
							Tag2 = Tag;
							Tag = "";
							// Only steps 0 and 2 act on the tag; with SendStep at 1 the taken tag
							// is dropped.
							if(SendStep == 0)
							{
								int i = await ShowPigeonList(Tag2);
								// A zero result shows the message in red and stays at step 0; any
								// other result moves to step 1 and resets InfoCounter to
								// InfoCounterCOUNT.
								if (i == 0)
								{
									InfoCounter = 0;
									lblInfo.TextColor = Color.Red;
								}
								else
								{
									lblInfo.TextColor = Color.Blue;
									SendStep = 1;
									InfoCounter = InfoCounterCOUNT;
								}
							}
							else if(SendStep == 2)
							{
								// The list and popup are cleared before the check, so they close
								// whether the tag matches or not.
								clv1.ItemsSource = null;
								PigeonPopup.IsVisible = false;
								boxDOD2.IsVisible = false;
								// A tag that differs from the selected row's code shows an error
								// and returns to step 0 without sending.
								if (Tag2 != tags[SelectedRow].code)
								{
									InfoCounter = 0;
									lblInfo.Text = Localization.Instance["reg_rac_pgn_err"] + Environment.NewLine + Localization.Instance["def_chp_red_err"] + Environment.NewLine + Localization.Instance["try_again"];
									lblInfo.TextColor = Color.Red;
									SendStep = 0;
								}
								else
								{
									// After a send, the step returns to 0 either way; the colour
									// shows the result, red for 0 and green otherwise.
									int i = await SendPigeon(Tag2);
									InfoCounter = 0;
									SendStep = 0;
									if (i == 0)
									{
										lblInfo.TextColor = Color.Red;
									}
									else
									{					
										lblInfo.TextColor = Color.Green;
									}
								}
							}
							// The catch below also clears Sending, so an exception does not block
							// every later tag.
							Sending = false;
						}
					}
					catch (Exception ex) { Sending = false; Console.WriteLine(ex.Message); }
				});
			});
		}
		private void OnTimer3Elapsed(object sender, ElapsedEventArgs e)
		{
			Task.Run(() => {
				Device.BeginInvokeOnMainThread(async () => {
					// Toggles the count label's background each second to make it blink.
					if (lblCount.BackgroundColor == Color.Transparent) { lblCount.BackgroundColor = Color.LightYellow; }
					else { lblCount.BackgroundColor = Color.Transparent; }
					// Stops a slow GetPigeonCount from overlapping with the next tick's call.
					if (!Timer3ing)
					{
						Timer3ing = true;
						Timer3ingC++;
						// The counter is clamped at 11, so after a failed fetch it stays at 11 and
						// retries every second. After a success it is set to 1, then climbs
						// through 2..11, and fetches again ten ticks later.
						if (Timer3ingC > 10) { Timer3ingC = 11; }
						if (Timer3ingC > 10)
						{
							int i = await GetPigeonCount();
							if (i == 1) { Timer3ingC = 1; }
						}
						Timer3ing = false;
					}
				});
			});
		}
		private async Task<int> GetPigeonCount()
		{
			// Without a connection it returns 0, so Timer3 keeps retrying each tick.
			if (!Models.MyClass.INTERNET()) { return 0; }
			try
			{
				// Asks the server for the count of the selected race, identified by f_racingid.
				string result = await Models.MyClass.SendRequestPostAsync(new Models.Req
				{ req = "racepigeoncount", v0 = App.selecteddavari.f_racingid.ToString() });
				if (Models.MyClass.vbStartsWith(result, "true,"))
				{
					// Expects "true,<n>". For example, "true,37" sets the count to 37; a
					// non-numeric rest throws into the catch and returns 0.
					Timer3Counter = int.Parse(result.Replace("true,", ""));
					lblCount.Text = Localization.Instance["serialed_count"] + " " + Timer3Counter.ToString() + " " + Localization.Instance["pigeon1"];
					return 1;
				}
			}
			catch { }
			return 0;
		}
	}
}

/*
 * Lets the user choose a chip ring code for the current pigeon from a list fetched from the
 * server, then save it, remove the stored one, clear the list or look up a code's details. The
 * constructor sizes the controls, fills in the ring details from App.pigeon_user_data and starts a
 * 500 ms blink on the selected code. On its first appearance the page loads the list and starts a
 * 3-second System.Timers.Timer that reloads it on the main thread. The timer is switched off while
 * a load runs and while the page is hidden. The shared flag CanAutoChangeChipring decides whether
 * each reload replaces the selected code with the list's first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using MELVOTIX.Models;
using System.Text.Json;

namespace MELVOTIX
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class SetChipring : ContentPage
	{
		/// <summary>
		/// Set while the page is hidden; the blink tick and the refresh callback check it so they
		/// do no UI work off screen.
		/// </summary>
		private bool disappeared = false;
		/// <summary>
		/// Limits the timer creation and first load in OnAppearing to one run; the retry button
		/// sets it again.
		/// </summary>
		private bool isfirsttime;
		System.Timers.Timer RefreshTimer;
		private List<SetChipringType> chiprings;
		private Thickness axmargin2 = new Thickness { Left = MyClass.DSW(1), Right = MyClass.DSW(1) };
		private int axwidth2 = MyClass.DSW(9);
		private int axheight2 = MyClass.DSW(7);
		private int fontsize = MyClass.DSFont(3.13);
		private int fontsize2 = MyClass.DSFont(2.5);
		private int labelwidth = MyClass.DSW(93);
		private int labelheight = MyClass.DSW(7);
		private Thickness labelmargin = new Thickness { Bottom = MyClass.DSW(0.5), Top = MyClass.DSW(0.5) };
		/// <summary>
		/// True until the user taps a list item; while true, reloads overwrite lblChipring and the
		/// code label blinks.
		/// </summary>
		private bool CanAutoChangeChipring = true;
		private Func<bool> blinkTick;
		/// <summary>
		/// Tracks whether a blink timer is live, so OnAppearing restarts one only after the tick
		/// has returned false.
		/// </summary>
		private bool blinkRunning = false;
		/// <summary>
		/// Layout sizes computed once and copied onto every row object in LoadChipringList.
		/// </summary>
		private int col2 = MyClass.DSW(68);
		private int col3 = MyClass.DSW(20);

		public SetChipring()
		{
			this.isfirsttime = true;
			InitializeComponent();

			lblretrymsg.FontSize = MyClass.DSFont(3.13);
			btnretry.FontSize = MyClass.DSFont(2.5);
			btnretry.CornerRadius = MyClass.DSW(2);

			lblTitle.FontSize = MyClass.DSFont(2.8);
			int tp = MyClass.DSW(1);
			lblTitle.Margin = new Thickness { Bottom = -tp, Left = tp, Right = tp };
			lblTitle.WidthRequest = MyClass.DSW(100);

			frameImage1.WidthRequest = MyClass.DSW(50);
			frameImage1.CornerRadius = MyClass.DSW(5);
			frameImage1.Margin = new Thickness
			{
				Top = MyClass.DSW(2),
				Left = MyClass.DSW(25),
				Right = MyClass.DSW(25)
			};
			Image1.WidthRequest = MyClass.DSW(50);
			Image1.HeightRequest = MyClass.DSW(37.5);
			Image1.Source = App.pigeon_user_data.ff_image;

			axchipring.WidthRequest = MyClass.DSW(12);
			axchipring.HeightRequest = axchipring.WidthRequest;
			lblNo.FontSize = MyClass.DSFont(3.13);
			lblYes.FontSize = MyClass.DSFont(3.13);
			lbllocalchip0.FontSize = MyClass.DSFont(2.5);
			lbllocalchip1.FontSize = MyClass.DSFont(2.5);
			lblpelak.FontSize = MyClass.DSFont(2.5);
			lblringcountry.FontSize = MyClass.DSFont(2.5);
			lblringyear.FontSize = MyClass.DSFont(2.5);
			lblringcolor.FontSize = MyClass.DSFont(2.5);

			lblChipring.FontSize = MyClass.DSFont(3.13);
			lblChipring.HeightRequest = axchipring.WidthRequest - MyClass.DSW(1);
			lblList.FontSize = MyClass.DSFont(3.13);

			lblpelak.Text = App.pigeon_user_data.shomarpelak;
			lblringcountry.Text = App.pigeon_user_data.keshvarpelak.ToUpper();
			lblringyear.Text = App.pigeon_user_data.salpelak;
			lblringcolor.Text = App.pigeon_user_data.rangpelak;

			lblChipring.Text = Localization.Instance["get_waiting"];
			// A stored code shorter than 10 characters, including an empty one, counts as no chip.
			if (MyClass.vbLength(App.pigeon_user_data.f_chipring) < 10)
			{
				lbllocalchip1.Text = Localization.Instance["dont_have"];
				lblNo.IsVisible = true;
			}
			else
			{
				lbllocalchip1.Text = App.pigeon_user_data.f_chipring;
				lblYes.IsVisible = true;
				slRemove.IsVisible = true;
				buttonSave.Text = Localization.Instance["btn_chg_chp"];
			}

			buttonRemove.FontSize = MyClass.DSFont(2.5);
			buttonRemove.CornerRadius = MyClass.DSW(3);
			buttonRemove.Margin = new Thickness { Bottom = MyClass.DSW(2) };

			buttonSave.FontSize = MyClass.DSFont(4.38);
			buttonSave.CornerRadius = MyClass.DSW(4);
			buttonSave.Margin = new Thickness { Top = -MyClass.DSW(1), Bottom = MyClass.DSW(1) };

			lblClear.FontSize = MyClass.DSFont(3.13);

			slLocal.Margin = new Thickness { Top = -MyClass.DSW(2) };
			slChipringTitle.Margin = new Thickness { Top = -MyClass.DSW(1.5) };
			slList.Margin = new Thickness { Top = -MyClass.DSW(2) };

			// The tick alternates Blue with opacity 1 and DarkBlue with opacity 0.5, so one full
			// blink takes 1 second; returning false ends Device.StartTimer.
			blinkTick = () => // interval of 500 ms
			{
				if (disappeared)
				{
					// Cleared so the next OnAppearing can start a fresh blink timer.
					blinkRunning = false;
					return false;
				}
				if (!CanAutoChangeChipring)
				{
					lblChipring.TextColor = Color.DarkBlue;
					axchipring.Opacity = 1;
					return true;
				}
				else
				{
					if (lblChipring.TextColor == Color.Blue)
					{
						lblChipring.TextColor = Color.DarkBlue;
						axchipring.Opacity = 0.5;
					}
					else
					{
						lblChipring.TextColor = Color.Blue;
						axchipring.Opacity = 1;
					}
					return true;
				}
			};
			blinkRunning = true;
			Device.StartTimer(TimeSpan.FromSeconds(0.5), blinkTick);
		}

		async void btnretry_Clicked(System.Object sender, System.EventArgs e)
		{
			// Resetting the flag makes OnAppearing run its one-time timer setup and first load
			// again.
			this.isfirsttime = true;
			OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Callbacks already queued still run, so they also check this flag before touching the
			// UI.
			disappeared = true;
			if (RefreshTimer != null)
			{
				RefreshTimer.Enabled = false;
			}
		}

		protected override bool OnBackButtonPressed()
		{
			Console.WriteLine("████ BACK ████");
			try
			{
				if (RefreshTimer != null)
				{
					RefreshTimer.Stop();
				}
			}
			catch
			{

			}
			return base.OnBackButtonPressed();
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			disappeared = false;
			if (!blinkRunning && blinkTick != null)
			{
				blinkRunning = true;
				Device.StartTimer(TimeSpan.FromSeconds(0.5), blinkTick);
			}
			// Resumes refreshing when the page comes back after the first visit.
			if (RefreshTimer != null)
			{
				RefreshTimer.Enabled = true;
			}
			if (this.isfirsttime == false) { return; }
			this.isfirsttime = false;

			//START_REFRESH_TIMER

			RefreshTimer = new System.Timers.Timer(3000);
			RefreshTimer.Elapsed += OnRefreshTimerElapsed;
			RefreshTimer.Start();

			// Disabled right after Start so the timer cannot fire while the first load is still
			// running; it is re-enabled once the load completes.
			if (RefreshTimer != null)
			{
				RefreshTimer.Enabled = false;
			}

			await LoadChipringList();

			//FINISH_REFRESH_TIMER	

			if (RefreshTimer != null)
			{
				RefreshTimer.Enabled = true;
			}

			// The content is revealed after the first load whether or not the load filled the
			// list.
			ai1.IsVisible = false;
			part_retry.IsVisible = false;
			part_view.IsVisible = true;
		}

		async void buttonSave_Clicked(object sender, EventArgs e)
		{
			if (!MyClass.INTERNET()) { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }

			// A code must be at least 12 characters to save, a stricter limit than the 10 used
			// when picking from the list.
			if (MyClass.vbLength(lblChipring.Text) < 12) { MyClass.ShowToast(Localization.Instance["sel_chp_err"] + Environment.NewLine + Localization.Instance["bad_chp_err"]); return; }

			try
			{
				var rs = await MyClass.SendRequestPostAsync(new Req
				{
					req = "setchipring",
					v0 = lblChipring.Text,
					v1 = lblpelak.Text
				});

				// The server reply is matched by its prefix: "true,set" means saved and closes the
				// page, "false,exist" means the code is already in use.
				if (MyClass.vbStartsWith(rs, "true,set"))
				{
					await DisplayAlert(buttonSave.Text.Trim(), Localization.Instance["complete"], Localization.Instance["return"]);
					await Navigation.PopModalAsync(App.animationTF);
				}
				else if (MyClass.vbStartsWith(rs, "false,exist"))
				{
					await DisplayAlert(Localization.Instance["error"], Localization.Instance["usd_chp_bef"], Localization.Instance["ok"]);
				}
				else
				{
					MyClass.ShowToast(Localization.Instance["try_again_err"]);
				}
			}
			catch
			{
			}
		}

		async void ChipringItemClick_Tapped(System.Object sender, System.EventArgs e)
		{
			try
			{
				if (sender != null)
				{
					// Assumes the tapped StackLayout's first gesture recognizer is a
					// TapGestureRecognizer holding the code as CommandParameter; a failed cast is
					// swallowed by the catch.
					var tapGestureRecognizer = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
					if (tapGestureRecognizer != null)
					{
						string _t = tapGestureRecognizer.CommandParameter.ToString();
						if (MyClass.vbLength(_t) >= 10)
						{
							// A manual pick stops later reloads from replacing the selection and
							// freezes the blink.
							CanAutoChangeChipring = false;
							lblChipring.Text = _t;
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Elapsed runs on a thread-pool thread, so the work is moved to the main thread because
		/// LoadChipringList changes controls. The timer is off during the load so reloads cannot
		/// overlap, and it comes back on only if the page is still visible.
		/// </summary>
		private void OnRefreshTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			Task.Run(() =>
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (disappeared)
					{
						return;
					}
					if (RefreshTimer != null)
					{
						RefreshTimer.Enabled = false;
					}

					try
					{
						await LoadChipringList();
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex.Message);
					}

					if (RefreshTimer != null && disappeared == false)
					{
						RefreshTimer.Enabled = true;
					}

				});
			});
		}

		/// <summary>
		/// Always returns 0. The reply is used only when it does not start with
		/// App.ErrorOfSendRequest and is longer than 10 characters. If parsing fails, the catch
		/// leaves the list as it was.
		/// </summary>
		private async Task<int> LoadChipringList()
		{
			if (!MyClass.INTERNET()) { MyClass.ShowToast(Localization.Instance["no_internet"]); return 0; }

			var rs = await MyClass.SendRequestPostAsync(new Req
			{
				req = "getchiplog"
			});

			if (!MyClass.vbStartsWith(rs, App.ErrorOfSendRequest) && MyClass.vbLength(rs) > 10)
			{
				try
				{
					chiprings = System.Text.Json.JsonSerializer.Deserialize<List<SetChipringType>>(rs);

					// Each row gets the shared layout values and a striped background: indices 0,
					// 2 and 4 get #cccccc, while 1 and 3 get #dddddd.
					for (int i = 0; i < chiprings.Count; i++)
					{
						chiprings[i].col2 = col2;
						chiprings[i].col3 = col3;
						chiprings[i].axmargin2 = axmargin2;
						chiprings[i].axwidth2 = axwidth2;
						chiprings[i].axheight2 = axheight2;
						chiprings[i].fontsize = fontsize;
						chiprings[i].fontsize2 = fontsize2;
						chiprings[i].labelwidth = labelwidth;
						chiprings[i].labelheight = labelheight;
						chiprings[i].labelmargin = labelmargin;
						if (i % 2 == 0)
						{
							chiprings[i].color = "#cccccc";
						}
						else
						{
							chiprings[i].color = "#dddddd";
						}
					}

					// The view is given a copy of the list, not the field itself.
					clv1.ItemsSource = chiprings.ToList();

					// In automatic mode the first returned entry becomes the selected code on
					// every reload.
					if (chiprings.Count > 0 && CanAutoChangeChipring == true)
					{
						lblChipring.Text = chiprings[0].code;

					}
				}
				catch
				{

				}
			}

			return 0;
		}

		async void lblClearTap_Tapped(object sender, EventArgs e)
		{
			if (!MyClass.INTERNET()) { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }

			try
			{
				var rs = await MyClass.SendRequestPostAsync(new Req
				{
					req = "delchiplog"
				});

				// On "true,del" the local list is emptied and the view is given an empty copy.
				if (MyClass.vbStartsWith(rs, "true,del"))
				{
					chiprings.Clear();
					clv1.ItemsSource = chiprings.ToList();
				}
				else
				{
					MyClass.ShowToast(Localization.Instance["try_again_err"]);
				}
			}
			catch
			{
			}

			// Automatic selection is turned back on after any outcome, including a failed request.
			CanAutoChangeChipring = true;
		}

		async void buttonRemove_Clicked(object sender, EventArgs e)
		{
			if (!MyClass.INTERNET()) { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }
			try
			{
				var rs = await MyClass.SendRequestPostAsync(new Req
				{
					req = "removechip",
					v0 = lbllocalchip1.Text
				});

				// A "true,remove" reply confirms the removal and closes the page; any other reply
				// or an exception shows the retry toast.
				if (MyClass.vbStartsWith(rs, "true,remove"))
				{
					await DisplayAlert(Localization.Instance["del_chp"], Localization.Instance["complete"], Localization.Instance["return"]);
					await Navigation.PopModalAsync(App.animationTF);
				}
				else
				{
					MyClass.ShowToast(Localization.Instance["try_again_err"]);
				}
			}
			catch
			{
				MyClass.ShowToast(Localization.Instance["try_again_err"]);
			}
		}

		async void TapAX_Tapped(System.Object sender, System.EventArgs e)
		{
			// Opens the full image only when the stored image path contains ".jpg".
			if (!MyClass.vbContain(App.pigeon_user_data.ff_image, ".jpg")) { MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]); return; }
			App.ImgAxTitle = App.pigeon_user_data.namekabotar;
			App.ImgAxSource = App.pigeon_user_data.ff_image;
			await Navigation.PushModalAsync(new AxView(), App.animationTF);
		}

		async void lblbInfo_Tapped(System.Object sender, System.EventArgs e)
		{
			try
			{
				if (sender == null) { return; }
				var tapGestureRecognizer = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
				if (tapGestureRecognizer == null) { return; }
				string ssTag = tapGestureRecognizer.CommandParameter.ToString();

				// Codes under 10 characters get an alert here; ShowChipInfo then demands 12 to 20.
				if (MyClass.vbLength(ssTag) < 10)
				{
					await DisplayAlert(Localization.Instance["chp_inf"], Localization.Instance["chp_not_val"], Localization.Instance["ok"]);
					return;
				}

				await ShowChipInfo(ssTag);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		private async Task<int> ShowChipInfo(string ssTag)
		{
			if (!MyClass.INTERNET()) { MyClass.ShowToast(Localization.Instance["no_internet"]); return 0; }

			// For example, an 11-character code passes the tap check but is rejected here, while a
			// 15-character code goes to the server.
			if (MyClass.vbLength(ssTag) < 12 || MyClass.vbLength(ssTag) > 20) { MyClass.ShowToast(Localization.Instance["chp_not_val_err"]); return 0; }

			// The spinner replaces the content while the request runs.
			ai1.IsVisible = true;
			part_retry.IsVisible = false;
			part_view.IsVisible = false;

			try
			{
				var rs = await MyClass.SendRequestPostAsync(new Req
				{
					req = "getchipringinfo",
					v0 = ssTag
				});
				if (MyClass.vbStartsWith(rs, "tag,true,"))
				{
					ai1.IsVisible = false;
					part_view.IsVisible = true;
					// Every occurrence of the prefix is replaced by a single space, and the result
					// is shown as the info text.
					string info = rs.Replace("tag,true,", " ");
					await DisplayAlert(Localization.Instance["chp_inf"], info, Localization.Instance["ok"]);
					return 0;
				}
				else
				{
					MyClass.ShowToast(Localization.Instance["try_again_err"]);
				}
			}
			catch
			{

			}

			// Reached after a non-matching reply or an exception; hides the spinner and restores
			// the content.
			ai1.IsVisible = false;
			part_view.IsVisible = true;

			return 0;
		}
	}
}

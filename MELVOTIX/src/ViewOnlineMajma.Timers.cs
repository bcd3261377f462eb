/*
 * Sizes the controls of the online race page and drives two System.Timers timers: one reloads
 * results through LoadResult, the other updates an elapsed-time label and blinks a state label.
 * Both timer handlers check the vaziat field of App.selectedmajma4online, and the refresh handler
 * also checks the page flags disappeared and RefreshAgain. Leaving the page, by OnDisappearing or
 * the back button, stops or disables both timers. The retry button runs OnAppearing again with
 * isfirsttime set, and MakeIndex fills the page picker with one entry per block of a hundred
 * items.
 */
using MELVOTIX.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MELVOTIX
{
	public partial class ViewOnlineMajma : ContentPage
	{
		/// <summary>
		/// Every number is passed through MyClass.DSFont, DSW or DSH before it becomes a size. Many
		/// controls copy a value from a reference control set earlier in the method: tabtitlerun
		/// for the tabs, lblState2 for the info rows, imgMap for the icons and lblPopPigeonName for
		/// the popup. A reference must therefore be assigned before anything copies it.
		/// </summary>
		private void UpdateScreen()
		{

			lblretrymsg.FontSize = MyClass.DSFont(3.13);
			btnretry.FontSize = MyClass.DSFont(MyClass._FONT_SIZE_N);
			btnretry.CornerRadius = MyClass.DSW(MyClass.MarginSize);

			lblTitle.FontSize = MyClass.DSFont(2.8);
			// me2 is half the margin size. It serves as the left and right margin and, negated, as
			// a bottom margin that pulls the next element up. The width subtracts both side
			// margins so that title plus margins equal the main width.
			var me2 = MyClass.DSW(MyClass.MarginSize / 2);
			lblTitle.Margin = new Thickness { Left = me2, Right = me2, Bottom = -me2 };
			lblTitle.WidthRequest = MyClass.DSW(MyClass.MainWidthSize) - (me2 * 2);

			// The four tab titles share one width, and the four buttons below take their widths
			// from these titles.
			tabtitlerun.WidthRequest = MyClass.DSW(24.25);
			tabtitlenext.WidthRequest = tabtitlerun.WidthRequest;
			tabtitleend.WidthRequest = tabtitlerun.WidthRequest;
			tabtitlesamane.WidthRequest = tabtitlerun.WidthRequest;

			btnResult.FontSize = MyClass.DSFont(MyClass._FONT_SIZE_N * 0.8);
			btnInfo.FontSize = btnResult.FontSize;
			btnMorabian.FontSize = btnResult.FontSize;
			btnSamane.FontSize = btnResult.FontSize;
			btnResult.WidthRequest = tabtitlerun.WidthRequest;
			btnResult.HeightRequest = MyClass.DSH(5.5);
			btnInfo.WidthRequest = tabtitlenext.WidthRequest;
			btnInfo.HeightRequest = btnResult.HeightRequest;
			btnMorabian.WidthRequest = tabtitleend.WidthRequest;
			btnMorabian.HeightRequest = btnResult.HeightRequest;
			btnSamane.WidthRequest = tabtitleend.WidthRequest;
			btnSamane.HeightRequest = btnResult.HeightRequest;

			lblretrymsg.FontSize = MyClass.DSFont(3.13);
			lblretrymsg.WidthRequest = MyClass.DSW(MyClass.MainWidthSize);
			btnretry.FontSize = MyClass.DSFont(MyClass._FONT_SIZE_N);


			// lblState2 sets the width, a fifth of the main width, and the font size that every
			// caption label below copies.
			lblState2.WidthRequest = MyClass.DSW(MyClass.MainWidthSize / 5);
			lblState2.FontSize = MyClass.DSFont(MyClass._FONT_SIZE_N);
			lblState.Margin = new Thickness { Top = MyClass.DSW(7) };
			lblState2.Margin = lblState.Margin;
			lblState.FontSize = lblState2.FontSize;
			clvax.Margin = new Thickness { Top = MyClass.DSW(7) };

			lblClub2.WidthRequest = lblState2.WidthRequest;
			lblClub2.FontSize = lblState2.FontSize;
			lblClub.FontSize = lblState2.FontSize;
			// A negative top margin of one margin size, shared by every info row below, pulls
			// consecutive rows closer together.
			slClubInfo.Margin = new Thickness { Top = MyClass.DSW(MyClass.MarginSize * -1) };

			lblRace2.WidthRequest = lblState2.WidthRequest;
			lblRace2.FontSize = lblState2.FontSize;
			lblRace.FontSize = lblState2.FontSize;
			slRaceInfo.Margin = slClubInfo.Margin;

			lblFrom2.WidthRequest = lblState2.WidthRequest;
			lblFrom2.FontSize = lblState2.FontSize;
			lblFrom.FontSize = lblState2.FontSize;
			slFromInfo.Margin = slClubInfo.Margin;

			lblTo2.WidthRequest = lblState2.WidthRequest;
			lblTo2.FontSize = lblState2.FontSize;
			lblTo.FontSize = lblState2.FontSize;
			slToInfo.Margin = slClubInfo.Margin;

			lblCount2.WidthRequest = lblState2.WidthRequest;
			lblCount2.FontSize = lblState2.FontSize;
			lblCount.FontSize = lblState2.FontSize;
			slCountInfo.Margin = slClubInfo.Margin;

			lblDistance2.WidthRequest = lblState2.WidthRequest;
			lblDistance2.FontSize = lblState2.FontSize;
			lblDistance.FontSize = lblState2.FontSize;
			slDistanceInfo.Margin = slClubInfo.Margin;

			lblVaziatR2.WidthRequest = lblState2.WidthRequest;
			lblVaziatR2.FontSize = lblState2.FontSize;
			lblVaziatR.FontSize = lblState2.FontSize;
			slVaziatR.Margin = slClubInfo.Margin;

			sl_imgMap.WidthRequest = lblState2.WidthRequest;
			lblMap.FontSize = lblState2.FontSize;
			// The icon is square, with a side of twice the normal font size in DSW units; the user
			// and davar icons copy its size and margin.
			imgMap.WidthRequest = MyClass.DSW(MyClass._FONT_SIZE_N * 2);
			imgMap.HeightRequest = imgMap.WidthRequest;
			imgMap.Margin = new Thickness { Right = MyClass.DSW(15) };

			sl_imgUser.WidthRequest = sl_imgMap.WidthRequest;
			lblUser.FontSize = lblMap.FontSize;
			imgUser.WidthRequest = imgMap.WidthRequest;
			imgUser.HeightRequest = imgMap.HeightRequest;
			imgUser.Margin = imgMap.Margin;

			sl_imgDavar.WidthRequest = sl_imgMap.WidthRequest;
			lblDavar.FontSize = lblMap.FontSize;
			imgDavar.WidthRequest = imgMap.WidthRequest;
			imgDavar.HeightRequest = imgMap.HeightRequest;
			imgDavar.Margin = imgMap.Margin;

			lblPBack.FontSize = MyClass.DSFont(MyClass._FONT_SIZE_N);
			lblPBack.Margin = new Thickness { Top = MyClass.DSW(1) };

			lblZaman.FontSize = MyClass.DSFont(MyClass._FONT_SIZE_N);
			lblZaman.Margin = new Thickness { Top = -MyClass.DSW(2.5) };

			LabelDown.FontSize = MyClass.DSFont(MyClass._FONT_SIZE_N * 1.5);
			LabelDown.WidthRequest = MyClass.DSW(MyClass.MainWidthSize / 5);
			LabelUp.FontSize = LabelDown.FontSize;
			LabelUp.WidthRequest = MyClass.DSW(MyClass.MainWidthSize / 5);
			LabelSpace1.FontSize = LabelDown.FontSize;
			LabelSpace1.WidthRequest = MyClass.DSW(15);
			LabelSpace2.FontSize = LabelDown.FontSize;
			LabelSpace2.WidthRequest = MyClass.DSW(15);

			this.pikPage.FontSize = MyClass.DSFont(3);
			this.pikPage.WidthRequest = MyClass.DSW(30);

			lblRefresh.FontSize = MyClass.DSFont(MyClass._FONT_SIZE_N);
			slRefresh.Margin = new Thickness { Top = -MyClass.DSW(2.5), Bottom = -MyClass.DSW(MyClass.MarginSize / 2) };

			frmPigeonPop.CornerRadius = MyClass.DSW(3);
			frmPigeonPop.WidthRequest = MyClass.DSW(30);
			// Both popup frames are 30 by 22.5 DSW units, and each image fills its frame exactly.
			frmPigeonPop.HeightRequest = MyClass.DSW(22.5);
			imgPigeonPop.HeightRequest = frmPigeonPop.HeightRequest;
			imgPigeonPop.WidthRequest = frmPigeonPop.WidthRequest;

			frmUserPop.CornerRadius = MyClass.DSW(3);
			frmUserPop.WidthRequest = MyClass.DSW(30);
			frmUserPop.HeightRequest = MyClass.DSW(22.5);
			imgUserPop.HeightRequest = frmUserPop.HeightRequest;
			imgUserPop.WidthRequest = frmUserPop.WidthRequest;

			axFrame.Margin = new Thickness { Top = -MyClass.DSW(7) };
			popFrame.Margin = new Thickness { Bottom = -MyClass.DSW(4) };
			popFrame.Padding = new Thickness { Right = MyClass.DSW(MyClass.MarginSize / 2), Left = MyClass.DSW(MyClass.MarginSize / 2) };
			popFrame.CornerRadius = MyClass.DSW(5);

			btnPopClose.Margin = new Thickness { Right = MyClass.DSW(MyClass.MarginSize / 2), Top = MyClass.DSW(MyClass.MarginSize / 2) };

			// lblPopPigeonName is the reference for the popup rows: each pair copies its font and
			// margin, and every second column takes a quarter of the main width. lblPopMorabi
			// alone uses a DSH-based top margin.
			lblPopPigeonName.FontSize = MyClass.DSFont(MyClass._FONT_SIZE_N);
			lblPopPigeonName.Margin = new Thickness { Top = -MyClass.DSW(2) };
			lblPopPigeonName2.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonName2.Margin = lblPopPigeonName.Margin;
			lblPopPigeonName2.WidthRequest = MyClass.DSW(MyClass.MainWidthSize / 4);

			lblPopMorabi.FontSize = lblPopPigeonName.FontSize;
			lblPopMorabi.Margin = new Thickness { Top = MyClass.DSH(MyClass.MarginSize / 2) };
			lblPopMorabi2.FontSize = lblPopPigeonName.FontSize;
			lblPopMorabi2.Margin = lblPopMorabi.Margin;
			lblPopMorabi2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopBashgah.FontSize = lblPopPigeonName.FontSize;
			lblPopBashgah.Margin = lblPopPigeonName.Margin;
			lblPopBashgah2.Margin = lblPopPigeonName.Margin;
			lblPopBashgah2.FontSize = lblPopPigeonName.FontSize;
			lblPopBashgah2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopRotbe.FontSize = lblPopPigeonName.FontSize;
			lblPopRotbe.Margin = lblPopPigeonName.Margin;
			lblPopRotbe2.Margin = lblPopPigeonName.Margin;
			lblPopRotbe2.FontSize = lblPopPigeonName.FontSize;
			lblPopRotbe2.WidthRequest = lblPopPigeonName2.WidthRequest;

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
			lblPopMasafat2.FontSize = lblPopPigeonName.FontSize;
			lblPopMasafat2.Margin = lblPopPigeonName.Margin;
			lblPopMasafat2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopSpeedA.FontSize = lblPopPigeonName.FontSize;
			lblPopSpeedA.Margin = lblPopPigeonName.Margin;
			lblPopSpeedA2.FontSize = lblPopPigeonName.FontSize;
			lblPopSpeedA2.Margin = lblPopPigeonName.Margin;
			lblPopSpeedA2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopParvaz.FontSize = lblPopPigeonName.FontSize;
			lblPopParvaz.Margin = lblPopPigeonName.Margin;
			lblPopParvaz2.FontSize = lblPopPigeonName.FontSize;
			lblPopParvaz2.Margin = lblPopPigeonName.Margin;
			lblPopParvaz2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopSpeedB.FontSize = lblPopPigeonName.FontSize;
			lblPopSpeedB.Margin = lblPopPigeonName.Margin;
			lblPopSpeedB2.FontSize = lblPopPigeonName.FontSize;
			lblPopSpeedB2.Margin = lblPopPigeonName.Margin;
			lblPopSpeedB2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopDatetime.FontSize = lblPopPigeonName.FontSize;
			lblPopDatetime.Margin = lblPopPigeonName.Margin;
			lblPopDatetime2.FontSize = lblPopPigeonName.FontSize;
			lblPopDatetime2.Margin = lblPopPigeonName.Margin;
			lblPopDatetime2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopSabt.FontSize = lblPopPigeonName.FontSize;
			lblPopSabt.Margin = lblPopPigeonName.Margin;
			lblPopSabt2.FontSize = lblPopPigeonName.FontSize;
			lblPopSabt2.Margin = lblPopPigeonName.Margin;
			lblPopSabt2.WidthRequest = lblPopPigeonName2.WidthRequest;

			sttab1.Margin = new Thickness { Top = MyClass.DSW(MyClass.MarginSize) };
			sttab2.Margin = sttab1.Margin;
			sttab3.Margin = sttab1.Margin;
		}
		/// <summary>
		/// Both timers are stopped before default back navigation. Each Stop has its own try block,
		/// so an exception from the first still lets the second stop, and the null-conditional
		/// skips a timer that was never created.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			System.Console.WriteLine("████ BACK ████");
			try
			{
				TimeTimer?.Stop();
			}
			catch
			{
			}
			try
			{
				RefreshTimer?.Stop();
			}
			catch
			{
			}


			return base.OnBackButtonPressed();
		}

		/// <summary>
		/// Runs on a timer thread. It returns without loading when the page has disappeared; when
		/// auto-refresh is unchecked and RefreshAgain is false; when vaziat is 0; or when vaziat is
		/// 2 and RefreshAgain is false. Any other vaziat value goes on to load.
		/// </summary>
		private async void OnRefreshTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (disappeared)
			{
				return;
			}
			if (!cbxRefresh.IsChecked && !RefreshAgain)
			{
				System.Console.WriteLine("!cbxRefresh.IsChecked");
				return;
			}
			if (App.selectedmajma4online.vaziat == 0)
			{
				System.Console.WriteLine("App.selectedmajma4online.vaziat == 0");
				return;
			}
			else if (App.selectedmajma4online.vaziat == 2 && !RefreshAgain)
			{
				System.Console.WriteLine("App.selectedmajma4online.vaziat == 2 And !RefreshAgain");
				return;
			}
			// Marks that a load came from the timer; OnDisappearing clears it.
			TimerTicked = true;


			// Disabling the timer while LoadResult is awaited keeps further elapsed events from
			// starting overlapping loads.
			if (RefreshTimer != null)
				RefreshTimer.Enabled = false;


			await LoadResult();


			// The timer is re-enabled only if the page is still shown, so a disappearance during
			// the load leaves it off.
			if (RefreshTimer != null)
			{
				if (!disappeared)
					RefreshTimer.Enabled = true;
			}
		}
		/// <summary>
		/// Does nothing when vaziat is 0 or 2. When vaziat is 1, each tick swaps lblVaziatR between
		/// green and dark blue to make it blink. Any other value skips the blink but still updates
		/// the time text.
		/// </summary>
		private void OnTimeTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (App.selectedmajma4online.vaziat == 0)
			{
				return;
			}
			else if (App.selectedmajma4online.vaziat == 2)
			{
				return;
			}

			if (App.selectedmajma4online.vaziat == 1)
				Device.BeginInvokeOnMainThread(
				 () =>
				 {
					 if (lblVaziatR.TextColor == Color.Green)
						 lblVaziatR.TextColor = Color.DarkBlue;
					 else
						 lblVaziatR.TextColor = Color.Green;
				 });


			try
			{
				string t = "";

				// Builds the elapsed-time text off the UI thread into the captured variable t. The
				// task is not awaited.
				Task.Run(() =>
				{
					t = Localization.Instance["usd_time"] + " ";

					DateTime nt = System.DateTime.Now;
					// The start moment is startdate and starttime joined by a space. If parsing
					// throws, it falls back to now, which gives a near-zero span that shows as
					// seconds only.
					try { nt = DateTime.Parse(App.selectedmajma4online.startdate + " " + App.selectedmajma4online.starttime); } catch { nt = System.DateTime.Now; }

					var nw = System.DateTime.Now - nt;

					// When App.Mobile starts with "07", now is shifted by App.defiqtime minutes.
					// For example, with defiqtime 5 and a real elapsed time of 10 minutes, 15
					// minutes is shown.
					if (MyClass.vbStartsWith(App.Mobile, "07"))
					{
						nw = System.DateTime.Now.AddMinutes(App.defiqtime) - nt;
					}

					// Only units from the largest nonzero one downward are shown. For example, 1
					// day 2:03:04 gives "1 day 02 hour 03 min 04 sec", while 45 seconds gives only
					// "45 sec". A start in the future makes every unit zero or negative, so it
					// falls to the seconds branch and can print a negative value such as "-05".
					if (nw.Days > 0)
					{
						t += $"{ nw.Days }{ Localization.Instance["day"] } { nw.Hours.ToString("00") }{ Localization.Instance["hour"] } { nw.Minutes.ToString("00") }{ Localization.Instance["min"] } { nw.Seconds.ToString("00") }{ Localization.Instance["sec"] }";
					}
					else if (nw.Days < 1 && nw.Hours > 0)
					{
						t += $"{ nw.Hours.ToString("00") }{ Localization.Instance["hour"] } { nw.Minutes.ToString("00") }{ Localization.Instance["min"] } { nw.Seconds.ToString("00") }{ Localization.Instance["sec"] }";
					}
					else if (nw.Days < 1 && nw.Hours < 1 && nw.Minutes > 0)
					{
						t += $"{ nw.Minutes.ToString("00") }{ Localization.Instance["min"] } { nw.Seconds.ToString("00") }{ Localization.Instance["sec"] }";
					}
					else
					{
						t += $"{ nw.Seconds.ToString("00") }{ Localization.Instance["sec"] }";
					}
				});



				Device.BeginInvokeOnMainThread(
				 () =>
				 {
					 // Because the task above is not awaited, t may still be empty or only the
					 // prefix when this runs; in that case the label keeps its previous text.
					 if (t.Length > 0 && t != Localization.Instance["usd_time"] + " ")
						 lblZaman.Text = t;
				 });
			}
			catch
			{
			}
		}
		/// <summary>
		/// Setting disappeared stops a refresh that is still running from re-enabling its timer.
		/// Both timers are only disabled, not disposed, and TimerTicked is cleared.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			disappeared = true;
			TimerTicked = false;
			if (TimeTimer != null)
				TimeTimer.Enabled = false;
			if (RefreshTimer != null)
				RefreshTimer.Enabled = false;
		}
		bool TimerTicked = false;
		/// <summary>
		/// Setting isfirsttime before calling OnAppearing directly makes the page take its
		/// first-time path again.
		/// </summary>
		private void btnretry_Clicked(object sender, EventArgs e)
		{
			isfirsttime = true;
			OnAppearing();
		}

		/// <summary>
		/// Adds "page N" entries until (i*100)+100 exceeds iiCount. For iiCount 250 the pages are 1
		/// to 3; for iiCount 200 they are also 1 to 3, because 200 is not greater than 200; for 0
		/// there is only page 1. The Contains check prevents duplicates on repeated calls, but
		/// entries beyond a smaller later count are never removed.
		/// </summary>
		private void MakeIndex(int iiCount)
		{
			try
			{
				int i = 0;
				do
				{
					var item = Localization.Instance["page"] + " " + (i + 1).ToString();

					if (!this.pikPage.Items.Contains(item))
						this.pikPage.Items.Add(item);
					if ((i * 100) + 100 > iiCount)
						break;
					i += 1;
				}
				while (true);
			}

			catch
			{
			}
		}
	}
}

/*
 * Sizes the online race page's controls and runs its two timers: one reloads results and one
 * updates the elapsed-time label and makes the status label blink. UpdateScreen takes every size
 * from MyClass.DSFont, DSW and DSH and then copies one control's value to its siblings, so each
 * row and popup field matches. Both timer handlers read App.selectedrace4online.vaziat and do
 * nothing when it is 0. The disappeared flag, set in OnDisappearing, stops the refresh handler
 * from running or re-enabling its timer after the page has gone. Back navigation stops both
 * timers, the retry button reruns OnAppearing, and MakeIndex fills the page picker in steps of 100
 * items.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

using ffimageloading = FFImageLoading.Forms;

using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using MELVOTIX.Models;

using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.IO;
using System.Runtime.Serialization.Json;

using System.Timers;

using System.Runtime.CompilerServices;

using MELVOTIX;
using Path = System.IO.Path;


namespace MELVOTIX
{
	public partial class ViewOnlineRace : ContentPage
	{
		/// <summary>
		/// Each group has a lead control that gets its size from MyClass, and its siblings copy
		/// that size. Changing the lead (for example tabtitlerun, lblState2 or lblPopPigeonName)
		/// resizes the whole group. A copy only sees values assigned above it, so the order of
		/// these lines matters.
		/// </summary>
		void UpdateScreen()
		{
			lblretrymsg.FontSize = MyClass.DSFont(3.13);
			btnretry.FontSize = MyClass.DSFont(2.5f);
			btnretry.CornerRadius = MyClass.DSW(2f);

			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			lblTitle.FontSize = MyClass.DSFont(2.8);
			// tm is used for the side margins and also as a negative bottom margin. The width is
			// DSW(100f) minus both side margins, so the title and its margins together span
			// DSW(100f).
			var tm = MyClass.DSW(1f);
			lblTitle.Margin = new Thickness{ Left=tm,Right=tm, Bottom=-tm };
			lblTitle.WidthRequest = (double)(MyClass.DSW(100f) - (tm*2));

			// The four tab titles share one width, and the four buttons below copy it, which keeps
			// each button under its tab.
			tabtitlerun.WidthRequest = MyClass.DSW(24.25f);
			tabtitlenext.WidthRequest = tabtitlerun.WidthRequest;
			tabtitleend.WidthRequest = tabtitlerun.WidthRequest;
			tabtitlesamane.WidthRequest = tabtitlerun.WidthRequest;
			
			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			btnResult.FontSize = MyClass.DSFont(2f);
			btnInfo.FontSize = btnResult.FontSize;
			
			btnMorabian.FontSize = btnResult.FontSize;
			btnSamane.FontSize = btnResult.FontSize;
			
			lblretrymsg.FontSize = MyClass.DSFont(3.13);
			lblretrymsg.WidthRequest = MyClass.DSW(100f);
			btnretry.FontSize = MyClass.DSFont(2.5f);
			btnResult.WidthRequest = tabtitlerun.WidthRequest;
			btnResult.HeightRequest = MyClass.DSH(5.5f);
			btnInfo.WidthRequest = tabtitlenext.WidthRequest;
			btnInfo.HeightRequest = btnResult.HeightRequest;
			btnMorabian.WidthRequest = tabtitleend.WidthRequest;
			btnMorabian.HeightRequest = btnResult.HeightRequest;
			btnSamane.WidthRequest = tabtitleend.WidthRequest;
			btnSamane.HeightRequest = btnResult.HeightRequest;
			
			frmLogo.CornerRadius = MyClass.DSW(3f);
			frmLogo.HeightRequest = MyClass.DSW(30f);
			frmLogo.WidthRequest = frmLogo.HeightRequest;
			imgLogo.HeightRequest = frmLogo.HeightRequest;
			imgLogo.WidthRequest = frmLogo.WidthRequest;
			
			// This centres the logo, with each side getting half the space left over. For example,
			// if DSW(100f) gives 400 and the logo is 120 wide, each side margin is (400 - 120) / 2
			// = 140.
			int aw = (int)((MyClass.DSW(100f) - frmLogo.WidthRequest)/2);
			frmLogo.Margin = new Thickness {
				Left = aw,
				Right = aw,
				Top = MyClass.DSW(5f),
				Bottom = MyClass.DSW(1f),
			};

			// lblState2 sets the caption width and font that every info row copies below: club,
			// race, from, to, count, distance and status. The negative top margin set on
			// slClubInfo is reused by each of those rows.
			lblState2.WidthRequest = MyClass.DSW(20f);
			lblState2.FontSize = MyClass.DSFont(2.5f);
			lblState.FontSize = lblState2.FontSize;
			lblClub2.WidthRequest = lblState2.WidthRequest;
			lblClub2.FontSize = lblState2.FontSize;
			lblClub.FontSize = lblState2.FontSize;
			slClubInfo.Margin = new Thickness {
				Top = MyClass.DSW(-2f),
			};
			
			lblRace2.WidthRequest = lblState2.WidthRequest;
			lblRace2.FontSize = lblState2.FontSize;
			lblRace.FontSize = lblState2.FontSize;
			// Thickness is a struct, so each assignment stores its own copy, and a later change to
			// one margin does not affect the others.
			slRaceInfo.Margin = (Thickness)slClubInfo.Margin;

			lblFrom2.WidthRequest = lblState2.WidthRequest;
			lblFrom2.FontSize = lblState2.FontSize;
			lblFrom.FontSize = lblState2.FontSize;
			slFromInfo.Margin = (Thickness)slClubInfo.Margin;
			
			lblTo2.WidthRequest = lblState2.WidthRequest;
			lblTo2.FontSize = lblState2.FontSize;
			lblTo.FontSize = lblState2.FontSize;
			slToInfo.Margin = (Thickness)slClubInfo.Margin;
			
			lblCount2.WidthRequest = lblState2.WidthRequest;
			lblCount2.FontSize = lblState2.FontSize;
			lblCount.FontSize = lblState2.FontSize;
			slCountInfo.Margin = (Thickness)slClubInfo.Margin;
			
			lblDistance2.WidthRequest = lblState2.WidthRequest;
			lblDistance2.FontSize = lblState2.FontSize;
			lblDistance.FontSize = lblState2.FontSize;
			slDistanceInfo.Margin = (Thickness)slClubInfo.Margin;
			
			lblVaziatR2.WidthRequest = lblState2.WidthRequest;
			lblVaziatR2.FontSize = lblState2.FontSize;
			lblVaziatR.FontSize = lblState2.FontSize;
			slVaziatR.Margin = (Thickness)slClubInfo.Margin;

			// The map row sets the container width, icon size and right margin. The user, davar
			// and samane rows copy these.
			sl_imgMap.WidthRequest = lblState2.WidthRequest;
			lblMap.FontSize = lblState2.FontSize;
			imgMap.WidthRequest = MyClass.DSW(5f);
			imgMap.HeightRequest = imgMap.WidthRequest;
			imgMap.Margin = new Thickness {
				Right = MyClass.DSW(15f),
			};

			sl_imgUser.WidthRequest = sl_imgMap.WidthRequest;
			lblUser.FontSize = lblMap.FontSize;
			imgUser.WidthRequest = imgMap.WidthRequest;
			imgUser.HeightRequest = imgMap.HeightRequest;
			imgUser.Margin = (Thickness)imgMap.Margin;
			
			sl_imgDavar.WidthRequest = sl_imgMap.WidthRequest;
			lblDavar.FontSize = lblMap.FontSize;
			imgDavar.WidthRequest = imgMap.WidthRequest;
			imgDavar.HeightRequest = imgMap.HeightRequest;
			imgDavar.Margin = (Thickness)imgMap.Margin;

			sl_imgSamane.WidthRequest = sl_imgMap.WidthRequest;
			lblSamane.FontSize = lblMap.FontSize;
			imgSamane.WidthRequest = imgMap.WidthRequest;
			imgSamane.HeightRequest = imgMap.HeightRequest;
			imgSamane.Margin = (Thickness)imgMap.Margin;
			
			lblPBack.FontSize = MyClass.DSFont(2.5f);
			lblPBack.Margin = new Thickness {
				Top = MyClass.DSW(1f),
			};
			lblZaman.FontSize = MyClass.DSFont(2.5f);
			lblZaman.Margin = new Thickness {
				Top = (double)(-MyClass.DSW(2.5f)),
			};

			// The paging row is laid out as two arrow labels of DSW(20f), two spacers of DSW(15f)
			// and a picker of DSW(30f), which adds up to DSW(100f).
			LabelDown.FontSize = MyClass.DSFont(3.75f);
			LabelDown.WidthRequest = MyClass.DSW(20f);
			LabelUp.FontSize =LabelDown.FontSize;
			LabelUp.WidthRequest = MyClass.DSW(20f);
			LabelSpace1.FontSize =LabelDown.FontSize;
			LabelSpace1.WidthRequest = MyClass.DSW(15f);
			LabelSpace2.FontSize =LabelDown.FontSize;
			LabelSpace2.WidthRequest = MyClass.DSW(15f);
			
			pikPage.FontSize = MyClass.DSFont(3f);
			pikPage.WidthRequest = MyClass.DSW(30f);
			lblRefresh.FontSize = MyClass.DSFont(2.5f);
			slRefresh.Margin = new Thickness	{
				Top = (double)(-MyClass.DSW(2.5f)),
				Bottom = (double)(-MyClass.DSW(1f)),
			};

			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			frmPigeonPop.CornerRadius = MyClass.DSW(3f);
			// Both popup images fill frames that are DSW(30f) wide and DSW(22.5f) high.
			frmPigeonPop.WidthRequest = MyClass.DSW(30f);
			frmPigeonPop.HeightRequest = MyClass.DSW(22.5f);
			imgPigeonPop.HeightRequest = frmPigeonPop.HeightRequest;
			imgPigeonPop.WidthRequest = frmPigeonPop.WidthRequest;
			frmUserPop.CornerRadius = MyClass.DSW(3f);
			frmUserPop.WidthRequest = MyClass.DSW(30f);
			frmUserPop.HeightRequest = MyClass.DSW(22.5f);
			imgUserPop.HeightRequest = frmUserPop.HeightRequest;
			imgUserPop.WidthRequest = frmUserPop.WidthRequest;
			axFrame.Margin = new Thickness{ Top=(double)(-MyClass.DSW(7f)) };
			popFrame.Margin = new Thickness{ Bottom=(double)(-MyClass.DSW(4f)) };
			popFrame.Padding = new Thickness{ Left=MyClass.DSW(1f), Right=MyClass.DSW(1f) };
			popFrame.CornerRadius = MyClass.DSW(5f);
			btnPopClose.Margin = new Thickness {
				Right = MyClass.DSW(1f),
				Top = MyClass.DSW(1f),
			};

			// lblPopPigeonName's font and negative top margin are the template for every popup
			// caption and value. Each value label ending in 2 also takes lblPopPigeonName2's
			// DSW(25f) width. Only the lblPopMorabi pair uses a DSH-based top margin instead.
			lblPopPigeonName.FontSize = MyClass.DSFont(2.5f);
			lblPopPigeonName.Margin = new Thickness {
				Top = (double)(-MyClass.DSW(2f)),
			};
			lblPopPigeonName2.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonName2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonName2.WidthRequest = MyClass.DSW(25f);

			lblPopMorabi.FontSize = lblPopPigeonName.FontSize;
			lblPopMorabi.Margin = new Thickness { Top=MyClass.DSH(1f), };
			lblPopMorabi2.FontSize = lblPopPigeonName.FontSize;
			lblPopMorabi2.Margin = (Thickness)lblPopMorabi.Margin;
			lblPopMorabi2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopBashgah.FontSize = lblPopPigeonName.FontSize;
			lblPopBashgah.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopBashgah2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopBashgah2.FontSize = lblPopPigeonName.FontSize;
			lblPopBashgah2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopRotbe.FontSize = lblPopPigeonName.FontSize;
			lblPopRotbe.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopRotbe2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopRotbe2.FontSize = lblPopPigeonName.FontSize;
			lblPopRotbe2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopPigeonColor.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonColor.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonColor2.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonColor2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonColor2.WidthRequest = lblPopPigeonName2.WidthRequest;
			
			lblPopPigeonGender.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonGender.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonGender2.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonGender2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonGender2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopPigeonPelakA.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonPelakA.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonPelakB.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonPelakB.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonPelakC.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonPelakC.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonPelakD.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonPelakD.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonPelak2.FontSize = lblPopPigeonName.FontSize;
			lblPopPigeonPelak2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonPelak2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopMasafat.FontSize = lblPopPigeonName.FontSize;
			lblPopMasafat.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopMasafat2.FontSize = lblPopPigeonName.FontSize;
			lblPopMasafat2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopMasafat2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopSpeedA.FontSize = lblPopPigeonName.FontSize;
			lblPopSpeedA.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopSpeedA2.FontSize = lblPopPigeonName.FontSize;
			lblPopSpeedA2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopSpeedA2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopParvaz.FontSize = lblPopPigeonName.FontSize;
			lblPopParvaz.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopParvaz2.FontSize = lblPopPigeonName.FontSize;
			lblPopParvaz2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopParvaz2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopSpeedB.FontSize = lblPopPigeonName.FontSize;
			lblPopSpeedB.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopSpeedB2.FontSize = lblPopPigeonName.FontSize;
			lblPopSpeedB2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopSpeedB2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopDatetime.FontSize = lblPopPigeonName.FontSize;
			lblPopDatetime.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopDatetime2.FontSize = lblPopPigeonName.FontSize;
			lblPopDatetime2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopDatetime2.WidthRequest = lblPopPigeonName2.WidthRequest;

			lblPopSabt.FontSize = lblPopPigeonName.FontSize;
			lblPopSabt.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopSabt2.FontSize = lblPopPigeonName.FontSize;
			lblPopSabt2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopSabt2.WidthRequest = lblPopPigeonName2.WidthRequest;
			
			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			sttab1.Margin=new Thickness{
				Top = MyClass.DSW(2f),
			};

			// Tabs 2 and 3 copy tab 1's top margin, so changing sttab1 moves all three.
			sttab2.Margin=(Thickness)sttab1.Margin;
			sttab3.Margin=(Thickness)sttab1.Margin;

		}

		/// <summary>
		/// This runs on the timer's thread, and each early return skips only this tick; the timer
		/// keeps running.
		/// </summary>
		private async void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// After OnDisappearing has run, the handler does nothing.
			if( disappeared ) return;
			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			if( !(bool)cbxRefresh.IsChecked && RefreshAgain == false )
			{
				// If the checkbox is off, the tick is skipped unless RefreshAgain is set, which
				// forces a refresh through.
				Console.WriteLine("!cbxRefresh.IsChecked");
				return;
			}

			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			if ( App.selectedrace4online.vaziat == 0 )
			{
				// A vaziat of 0 never refreshes, even when RefreshAgain is set.
				Console.WriteLine("App.selectedrace4online.vaziat == 0");
				return;
			}

			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			if ( App.selectedrace4online.vaziat == 2 && RefreshAgain == false )
			{
				// A vaziat of 2 refreshes only when RefreshAgain is set. Any other vaziat, such as
				// 1, refreshes once the checkbox guard passes.
				Console.WriteLine("App.selectedrace4online.vaziat == 2 And !RefreshAgain");
				return;
			}

			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			TimerTicked=true;
			// The timer is disabled while LoadResult is awaited so that later ticks cannot start a
			// second load meanwhile. It is re-enabled only if the page is still shown, because
			// OnDisappearing may have run during the await.
			if ( RefreshTimer!=null ) RefreshTimer.Enabled = false;
			await LoadResult();
			if ( RefreshTimer!=null ) if( !disappeared ) RefreshTimer.Enabled = true;
		}

		/// <summary>
		/// This only acts while vaziat is 1: it toggles the status colour and shows the time
		/// elapsed since the race start.
		/// </summary>
		private void OnTimeTimerElapsed(object sender, ElapsedEventArgs e)
		{
			if ( App.selectedrace4online.vaziat == 0 )
			{
				return;
			}

			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			if ( App.selectedrace4online.vaziat == 2 )
			{
				return;
			}
			
			if ( App.selectedrace4online.vaziat == 1 )
			{
			    // Flipping between Green and DarkBlue on each tick makes lblVaziatR blink. Colour
			    // changes are queued to the main thread.
			    Device.BeginInvokeOnMainThread(  () =>
			    {
					if ( lblVaziatR.TextColor==Color.Green ) 
						lblVaziatR.TextColor=Color.DarkBlue;
					else
						lblVaziatR.TextColor=Color.Green;
			    });
			}
			
			try
			{
		    // sSS is captured by both the background lambda and the main-thread lambda. The label
		    // reads whatever value sSS holds when the queued callback runs.
		    string sSS="";
			    Task.Run(  () =>
			    {
			    sSS=Localization.Instance["usd_time"]+" ";
			    	DateTime di = DateTime.Now;
			    	// If startdate plus starttime cannot be parsed, the start falls back to now,
			    	// so the elapsed time comes out close to zero.
			    	try{ di = DateTime.Parse(App.selectedrace4online.startdate+" "+App.selectedrace4online.starttime); }
			    	catch{ di = DateTime.Now; }
			    	System.TimeSpan difint;
			    	        difint = DateTime.Now - di;
			    	// When App.Mobile starts with "07", the current time is moved forward by
			    	// App.defiqtime minutes before the difference is taken.
			    	if ( MyClass.vbStartsWith( App.Mobile, "07" ) )
			    	{
			    	    difint = DateTime.Now.AddMinutes((double)App.defiqtime) - di;
			    	}
			    	
			        // Only the largest non-zero unit and the units below it are shown. For
			        // example, 0 days, 1 hour, 5 minutes and 3 seconds takes the hour branch and
			        // gives 01, 05 and 03, each followed by its localized unit.
			        if( difint.Days > 0 )
			        {
			        	sSS+=String.Format( "{0}{1} {2:D2}{3} {4:D2}{5} {6:D2}{7}", difint.Days, Localization.Instance["day"], difint.Hours, Localization.Instance["hour"], difint.Minutes, Localization.Instance["min"], difint.Seconds, Localization.Instance["sec"] );
			        }
			                else
			                    if( difint.Days < 1 && difint.Hours > 0 )
			                    {
			                    	sSS+=String.Format( "{0:D2}{1} {2:D2}{3} {4:D2}{5}", difint.Hours, Localization.Instance["hour"], difint.Minutes, Localization.Instance["min"], difint.Seconds, Localization.Instance["sec"] );
			                    }
			                    else
			                    	if( difint.Days < 1 && difint.Hours < 1 && difint.Minutes > 0 )
			                    	{
			                    		sSS+=String.Format( "{0:D2}{1} {2:D2}{3}", difint.Minutes, Localization.Instance["min"], difint.Seconds, Localization.Instance["sec"] );
			                    	}
			                    	else
			                    	{
			                    		// A start time in the future gives negative components.
			                    		// None of them is above zero, so they end up here, and D2
			                    		// formats -5 as "-05".
			                    		sSS+=String.Format( "{0:D2}{1}", difint.Seconds, Localization.Instance["sec"] );
			                    	}
			    });
			    
			    Device.BeginInvokeOnMainThread(  () =>
			    {
			    // The label changes only when sSS holds more than the "usd_time" prefix, so an
			    // empty or prefix-only value leaves the previous text in place.
			    if( MyClass.vbLength( sSS )>0 
			    &&  sSS!=Localization.Instance["usd_time"]+" "
			    ) lblZaman.Text=sSS;
			    });
			} catch{}
		}
		
		/// <summary>
		/// Setting disappeared and disabling both timers stops refresh ticks and stops the refresh
		/// handler from turning its timer back on after an await.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			disappeared = true;
			
			TimerTicked=false;
			if ( TimeTimer!=null ) TimeTimer.Enabled = false;
			if ( RefreshTimer!=null ) RefreshTimer.Enabled = false;
			Console.WriteLine("*****************OnDisappearing");
			
		}

		/// <summary>
		/// Both timers are stopped before the base back handling runs. The null-conditional calls
		/// cover timers that were never created, and any exception from Stop is discarded.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			Console.WriteLine("████ BACK ████");
			try{ TimeTimer?.Stop(); }catch{}
			try{ RefreshTimer?.Stop(); }catch{}
			return base.OnBackButtonPressed();
		}
		
		/// <summary>
		/// isfirsttime is set before OnAppearing is called directly, so the appearing logic runs
		/// again with that flag set.
		/// </summary>
		private void btnretry_Clicked(object sender, EventArgs e)
		{
		    isfirsttime=true;
		    OnAppearing();
		}
		
		/// <summary>
		/// This adds one picker entry per 100 items, named with the localized "page" word and a
		/// number from 1. Existing entries are skipped, so repeated calls add no duplicates, and
		/// entries are never removed. Any exception is swallowed.
		/// </summary>
		private void MakeIndex( int iiCount )
		{
		    try{
		    int i = 0;
		    while( true )
		    {
		        string ss = Localization.Instance["page"]+" "+(i+1).ToString();
		        if ( pikPage.Items.Contains( ss ) == false )
		        {
		            pikPage.Items.Add( ss );
		        }
		        // The loop adds an entry first and checks the count afterwards. For example, 250
		        // adds pages 1 to 3 (it breaks at 300 > 250). 200 also adds 3, because 200 > 200
		        // is false. A count of 0 still adds page 1.
		        if ( (i*100)+100>iiCount ) break;
		        i++;
		    }
		    }catch{}
		}
	}
}

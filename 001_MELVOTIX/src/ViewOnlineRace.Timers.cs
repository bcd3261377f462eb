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
		void UpdateScreen()
		{
			lblretrymsg.FontSize = (double)MyClass.DSFont(3.13);
			btnretry.FontSize = (double)MyClass.DSFont((float)2.5);
			btnretry.CornerRadius = MyClass.DSW(2f);

			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			lblTitle.FontSize = (double)MyClass.DSFont(2.8);
			var tm = MyClass.DSW(1f);
			lblTitle.Margin = new Thickness{ Left=tm,Right=tm, Bottom=-tm };
			lblTitle.WidthRequest = (double)(MyClass.DSW(100f) - (tm*2));

			tabtitlerun.WidthRequest = (double)(MyClass.DSW(24.25f));
			tabtitlenext.WidthRequest = tabtitlerun.WidthRequest;
			tabtitleend.WidthRequest = tabtitlerun.WidthRequest;
			tabtitlesamane.WidthRequest = tabtitlerun.WidthRequest;
			
			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			btnResult.FontSize = (double)MyClass.DSFont((float)2f);
			btnInfo.FontSize = (double)btnResult.FontSize;
			
			btnMorabian.FontSize = (double)btnResult.FontSize;
			btnSamane.FontSize = (double)btnResult.FontSize;
			
			lblretrymsg.FontSize = (double)MyClass.DSFont(3.13);
			lblretrymsg.WidthRequest = (double)MyClass.DSW(100f);
			btnretry.FontSize = (double)MyClass.DSFont((float)2.5);
			btnResult.WidthRequest = tabtitlerun.WidthRequest;
			btnResult.HeightRequest = (double)MyClass.DSH(5.5f);
			btnInfo.WidthRequest = tabtitlenext.WidthRequest;
			btnInfo.HeightRequest = btnResult.HeightRequest;
			btnMorabian.WidthRequest = tabtitleend.WidthRequest;
			btnMorabian.HeightRequest = btnResult.HeightRequest;
			btnSamane.WidthRequest = tabtitleend.WidthRequest;
			btnSamane.HeightRequest = btnResult.HeightRequest;
			
			frmLogo.CornerRadius = (float)MyClass.DSW(3f);
			frmLogo.HeightRequest = (double)MyClass.DSW(30f);
			frmLogo.WidthRequest = (double)frmLogo.HeightRequest;
			imgLogo.HeightRequest = (double)frmLogo.HeightRequest;
			imgLogo.WidthRequest = (double)frmLogo.WidthRequest;
			
			int aw = (int)((MyClass.DSW(100f) - frmLogo.WidthRequest)/2);
			frmLogo.Margin = new Thickness {
				Left = (double)aw,
				Right = (double)aw,
				Top = (double)MyClass.DSW(5f),
				Bottom = (double)MyClass.DSW(1f),
			};

			lblState2.WidthRequest = (double)MyClass.DSW(20f);
			lblState2.FontSize = (double)MyClass.DSFont((float)2.5);
			lblState.FontSize = (double)lblState2.FontSize;
			lblClub2.WidthRequest = (double)lblState2.WidthRequest;
			lblClub2.FontSize = (double)lblState2.FontSize;
			lblClub.FontSize = (double)lblState2.FontSize;
			slClubInfo.Margin = new Thickness {
				Top = (double)MyClass.DSW(-2f),
			};
			
			lblRace2.WidthRequest = (double)lblState2.WidthRequest;
			lblRace2.FontSize = (double)lblState2.FontSize;
			lblRace.FontSize = (double)lblState2.FontSize;
			slRaceInfo.Margin = (Thickness)slClubInfo.Margin;

			lblFrom2.WidthRequest = (double)lblState2.WidthRequest;
			lblFrom2.FontSize = (double)lblState2.FontSize;
			lblFrom.FontSize = (double)lblState2.FontSize;
			slFromInfo.Margin = (Thickness)slClubInfo.Margin;
			
			lblTo2.WidthRequest = (double)lblState2.WidthRequest;
			lblTo2.FontSize = (double)lblState2.FontSize;
			lblTo.FontSize = (double)lblState2.FontSize;
			slToInfo.Margin = (Thickness)slClubInfo.Margin;
			
			lblCount2.WidthRequest = (double)lblState2.WidthRequest;
			lblCount2.FontSize = (double)lblState2.FontSize;
			lblCount.FontSize = (double)lblState2.FontSize;
			slCountInfo.Margin = (Thickness)slClubInfo.Margin;
			
			lblDistance2.WidthRequest = (double)lblState2.WidthRequest;
			lblDistance2.FontSize = (double)lblState2.FontSize;
			lblDistance.FontSize = (double)lblState2.FontSize;
			slDistanceInfo.Margin = (Thickness)slClubInfo.Margin;
			
			lblVaziatR2.WidthRequest = (double)lblState2.WidthRequest;
			lblVaziatR2.FontSize = (double)lblState2.FontSize;
			lblVaziatR.FontSize = (double)lblState2.FontSize;
			slVaziatR.Margin = (Thickness)slClubInfo.Margin;

			sl_imgMap.WidthRequest = (double)lblState2.WidthRequest;
			lblMap.FontSize = (double)lblState2.FontSize;
			imgMap.WidthRequest = (double)MyClass.DSW(5f);
			imgMap.HeightRequest = (double)imgMap.WidthRequest;
			imgMap.Margin = new Thickness {
				Right = (double)MyClass.DSW(15f),
			};

			sl_imgUser.WidthRequest = (double)sl_imgMap.WidthRequest;
			lblUser.FontSize = (double)lblMap.FontSize;
			imgUser.WidthRequest = (double)imgMap.WidthRequest;
			imgUser.HeightRequest = (double)imgMap.HeightRequest;
			imgUser.Margin = (Thickness)imgMap.Margin;
			
			sl_imgDavar.WidthRequest = (double)sl_imgMap.WidthRequest;
			lblDavar.FontSize = (double)lblMap.FontSize;
			imgDavar.WidthRequest = (double)imgMap.WidthRequest;
			imgDavar.HeightRequest = (double)imgMap.HeightRequest;
			imgDavar.Margin = (Thickness)imgMap.Margin;

			sl_imgSamane.WidthRequest = (double)sl_imgMap.WidthRequest;
			lblSamane.FontSize = (double)lblMap.FontSize;
			imgSamane.WidthRequest = (double)imgMap.WidthRequest;
			imgSamane.HeightRequest = (double)imgMap.HeightRequest;
			imgSamane.Margin = (Thickness)imgMap.Margin;
			
			lblPBack.FontSize = (double)MyClass.DSFont((float)2.5);
			lblPBack.Margin = new Thickness {
				Top = (double)MyClass.DSW(1f),
			};
			lblZaman.FontSize = (double)MyClass.DSFont((float)2.5);
			lblZaman.Margin = new Thickness {
				Top = (double)(-MyClass.DSW(2.5f)),
			};

			LabelDown.FontSize = (double)MyClass.DSFont((float)3.75);
			LabelDown.WidthRequest = (double)MyClass.DSW(20f);
			LabelUp.FontSize =(double)LabelDown.FontSize;
			LabelUp.WidthRequest = (double)MyClass.DSW(20f);
			LabelSpace1.FontSize =(double)LabelDown.FontSize;
			LabelSpace1.WidthRequest = (double)MyClass.DSW(15f);
			LabelSpace2.FontSize =(double)LabelDown.FontSize;
			LabelSpace2.WidthRequest = (double)MyClass.DSW(15f);
			
			pikPage.FontSize = (double)MyClass.DSFont((float)3f);
			pikPage.WidthRequest = (double)MyClass.DSW(30f);
			lblRefresh.FontSize = (double)MyClass.DSFont((float)2.5);
			slRefresh.Margin = new Thickness	{
				Top = (double)(-MyClass.DSW(2.5f)),
				Bottom = (double)(-MyClass.DSW(1f)),
			};

			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			frmPigeonPop.CornerRadius = (float)MyClass.DSW(3f);
			frmPigeonPop.WidthRequest = (double)MyClass.DSW(30f);
			frmPigeonPop.HeightRequest = (double)MyClass.DSW(22.5f);
			imgPigeonPop.HeightRequest = (double)frmPigeonPop.HeightRequest;
			imgPigeonPop.WidthRequest = (double)frmPigeonPop.WidthRequest;
			frmUserPop.CornerRadius = (float)MyClass.DSW(3f);
			frmUserPop.WidthRequest = (double)MyClass.DSW(30f);
			frmUserPop.HeightRequest = (double)MyClass.DSW(22.5f);
			imgUserPop.HeightRequest = (double)frmUserPop.HeightRequest;
			imgUserPop.WidthRequest = (double)frmUserPop.WidthRequest;
			axFrame.Margin = new Thickness{ Top=(double)(-MyClass.DSW(7f)) };
			popFrame.Margin = new Thickness{ Bottom=(double)(-MyClass.DSW(4f)) };
			popFrame.Padding = new Thickness{ Left=(double)MyClass.DSW(1f), Right=(double)MyClass.DSW(1f) };
			popFrame.CornerRadius = (float)MyClass.DSW(5f);
			btnPopClose.Margin = new Thickness {
				Right = (double)MyClass.DSW(1f),
				Top = (double)MyClass.DSW(1f),
			};

			lblPopPigeonName.FontSize = (double)MyClass.DSFont((float)2.5);
			lblPopPigeonName.Margin = new Thickness {
				Top = (double)(-MyClass.DSW(2f)),
			};
			lblPopPigeonName2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopPigeonName2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonName2.WidthRequest = (double)MyClass.DSW(25f);

			lblPopMorabi.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopMorabi.Margin = new Thickness { Top=MyClass.DSH(1f), };
			lblPopMorabi2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopMorabi2.Margin = (Thickness)lblPopMorabi.Margin;
			lblPopMorabi2.WidthRequest = (double)lblPopPigeonName2.WidthRequest;

			lblPopBashgah.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopBashgah.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopBashgah2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopBashgah2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopBashgah2.WidthRequest = (double)lblPopPigeonName2.WidthRequest;

			lblPopRotbe.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopRotbe.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopRotbe2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopRotbe2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopRotbe2.WidthRequest = (double)lblPopPigeonName2.WidthRequest;

			lblPopPigeonColor.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopPigeonColor.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonColor2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopPigeonColor2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonColor2.WidthRequest = (double)lblPopPigeonName2.WidthRequest;
			
			lblPopPigeonGender.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopPigeonGender.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonGender2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopPigeonGender2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonGender2.WidthRequest = (double)lblPopPigeonName2.WidthRequest;

			lblPopPigeonPelakA.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopPigeonPelakA.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonPelakB.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopPigeonPelakB.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonPelakC.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopPigeonPelakC.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonPelakD.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopPigeonPelakD.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonPelak2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopPigeonPelak2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopPigeonPelak2.WidthRequest = (double)lblPopPigeonName2.WidthRequest;

			lblPopMasafat.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopMasafat.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopMasafat2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopMasafat2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopMasafat2.WidthRequest = (double)lblPopPigeonName2.WidthRequest;

			lblPopSpeedA.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopSpeedA.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopSpeedA2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopSpeedA2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopSpeedA2.WidthRequest = (double)lblPopPigeonName2.WidthRequest;

			lblPopParvaz.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopParvaz.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopParvaz2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopParvaz2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopParvaz2.WidthRequest = (double)lblPopPigeonName2.WidthRequest;

			lblPopSpeedB.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopSpeedB.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopSpeedB2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopSpeedB2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopSpeedB2.WidthRequest = (double)lblPopPigeonName2.WidthRequest;

			lblPopDatetime.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopDatetime.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopDatetime2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopDatetime2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopDatetime2.WidthRequest = (double)lblPopPigeonName2.WidthRequest;

			lblPopSabt.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopSabt.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopSabt2.FontSize = (double)lblPopPigeonName.FontSize;
			lblPopSabt2.Margin = (Thickness)lblPopPigeonName.Margin;
			lblPopSabt2.WidthRequest = (double)lblPopPigeonName2.WidthRequest;
			
			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			sttab1.Margin=new Thickness{
				Top = (double)MyClass.DSW(2f),
			};

			sttab2.Margin=(Thickness)sttab1.Margin;
			sttab3.Margin=(Thickness)sttab1.Margin;

		}

		private async void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
		{
			if( disappeared ) return;
			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			if( !(bool)cbxRefresh.IsChecked && RefreshAgain == false )
			{
				Console.WriteLine("!cbxRefresh.IsChecked");
				return;
			}

			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			if ( App.selectedrace4online.vaziat == 0 )
			{
				Console.WriteLine("App.selectedrace4online.vaziat == 0");
				return;
			}

			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			if ( App.selectedrace4online.vaziat == 2 && RefreshAgain == false )
			{
				Console.WriteLine("App.selectedrace4online.vaziat == 2 And !RefreshAgain");
				return;
			}

			//🔵🔵🔵▬▬▬▬▬▬▬▬▬▬▬
			TimerTicked=true;
			if ( RefreshTimer!=null ) RefreshTimer.Enabled = false;
			await LoadResult();
			if ( RefreshTimer!=null ) if( !disappeared ) RefreshTimer.Enabled = true;
		}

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
		    string sSS="";
			    Task.Run(  () =>
			    {
			    sSS=Localization.Instance["usd_time"]+" ";
			    	DateTime di = DateTime.Now;
			    	try{ di = DateTime.Parse(App.selectedrace4online.startdate+" "+App.selectedrace4online.starttime); }
			    	catch{ di = DateTime.Now; }
			    	System.TimeSpan difint;
			    	        difint = DateTime.Now - di;
			    	if ( MyClass.vbStartsWith( App.Mobile, "07" ) )
			    	{
			    	    difint = DateTime.Now.AddMinutes((double)App.defiqtime) - di;
			    	}
			    	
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
			                    		sSS+=String.Format( "{0:D2}{1}", difint.Seconds, Localization.Instance["sec"] );
			                    	}
			    });
			    
			    Device.BeginInvokeOnMainThread(  () =>
			    {
			    if( MyClass.vbLength( sSS )>0 
			    &&  sSS!=Localization.Instance["usd_time"]+" "
			    ) lblZaman.Text=sSS;
			    });
			} catch{}
		}
		
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			disappeared = true;
			
			TimerTicked=false;
			if ( TimeTimer!=null ) TimeTimer.Enabled = false;
			if ( RefreshTimer!=null ) RefreshTimer.Enabled = false;
			Console.WriteLine("*****************OnDisappearing");
			
		}

		protected override bool OnBackButtonPressed()
		{
			Console.WriteLine("████ BACK ████");
			try{ TimeTimer?.Stop(); }catch{}
			try{ RefreshTimer?.Stop(); }catch{}
			return base.OnBackButtonPressed();
		}
		
		private void btnretry_Clicked(object sender, EventArgs e)
		{
		    isfirsttime=true;
		    OnAppearing();
		}
		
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
		        if ( (i*100)+100>iiCount ) break;
		        i++;
		    }
		    }catch{}
		}
	}
}

/*
 * Sizes and spaces the race-pigeon page's controls from MyClass scale values, runs the first load
 * of pigeon data when the page appears, and fills the page picker. UpdateScreen sets a few base
 * controls and copies their sizes to sibling controls, so each base must be set before it is read.
 * OnAppearing runs its loading block only while isfirsttime is true: it loads cached pigeons
 * first, then LoadPigeons. The retry button sets that flag again and calls OnAppearing once more.
 * MakeIndex adds localized entries to pikPage, one more than the number of whole hundreds in the
 * count.
 */
using MELVOTIX.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class ViewOnlineRacePigeon : ContentPage
    {
        /// <summary>
        /// Update Screen Dimension Base On The Device Dimension
        /// </summary>
        private void UpdateScreen()
        {
            #region Header
            // Every size in this method is either a value returned by MyClass.DSFont, DSW or DSH
            // for a factor, or a copy of a value already set. To rescale a group, change the
            // factor on its first control.
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5f);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            // _Margin is reused later for the logo margin, so the value it holds here only matters
            // for lblTitle.
            int _Margin = MyClass.DSW(1);
            // Each side margin is _Margin and the width is DSW(100) minus both margins, so margin,
            // width and margin add back up to DSW(100). The bottom margin is negative, which pulls
            // the next element up by _Margin.
            lblTitle.Margin = new Thickness(_Margin, 0, _Margin, 0 - _Margin);
            lblTitle.WidthRequest = MyClass.DSW(100) - (_Margin * 2);
            // The four tab titles share the DSW(24.25) width set here. Lines below copy it, so it
            // must be assigned first.
            tabtitlerun.WidthRequest = MyClass.DSW(24.25f);
            tabtitlenext.WidthRequest = tabtitlerun.WidthRequest;
            tabtitleend.WidthRequest = tabtitlerun.WidthRequest;
            tabtitlesamane.WidthRequest = tabtitlerun.WidthRequest;
            // btnResult is the base for the four tab buttons: its font and height are copied to
            // the other three.
            btnResult.FontSize = MyClass.DSFont(2f);
            btnInfo.FontSize = btnResult.FontSize;
            btnMorabian.FontSize = btnResult.FontSize;
            btnSamane.FontSize = btnResult.FontSize;
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            lblretrymsg.WidthRequest = MyClass.DSW(100);
            btnretry.FontSize = MyClass.DSFont(2.5f);
            // Each button takes the width of a tab title, and every title holds the same
            // DSW(24.25) value.
            btnResult.WidthRequest = tabtitlerun.WidthRequest;
            btnResult.HeightRequest = MyClass.DSH(5.5f);
            btnInfo.WidthRequest = tabtitlenext.WidthRequest;
            btnInfo.HeightRequest = btnResult.HeightRequest;
            btnMorabian.WidthRequest = tabtitleend.WidthRequest;
            btnMorabian.HeightRequest = btnResult.HeightRequest;
            btnSamane.WidthRequest = tabtitleend.WidthRequest;
            btnSamane.HeightRequest = btnResult.HeightRequest;
            // The logo frame is square: the width copies the DSW(30) height, and the image takes
            // both, so it fills the frame.
            frmLogo.CornerRadius = MyClass.DSW(3);
            frmLogo.HeightRequest = MyClass.DSW(30);
            frmLogo.WidthRequest = frmLogo.HeightRequest;
            imgLogo.HeightRequest = frmLogo.HeightRequest;
            imgLogo.WidthRequest = frmLogo.WidthRequest;
            // The leftover width is split evenly between the two sides. If DSW(100) were 400 and
            // the logo 120, each side gets (400 - 120) / 2 = 140; with 401 the cast to int drops
            // the 0.5 and still gives 140.
            _Margin = (int)((MyClass.DSW(100) - frmLogo.WidthRequest) / 2);
            frmLogo.Margin = new Thickness(_Margin, MyClass.DSW(5), _Margin, MyClass.DSW(1));
            // lblState2 is the base for every info row: the width and font of each label pair
            // below are copied from it. Any line that reads it must stay after these two lines.
            lblState2.WidthRequest = MyClass.DSW(20);
            lblState2.FontSize = MyClass.DSFont(2.5f);
            lblState.FontSize = lblState2.FontSize;
            lblClub2.WidthRequest = lblState2.WidthRequest;
            lblClub2.FontSize = lblState2.FontSize;
            lblClub.FontSize = lblState2.FontSize;
            // The negative top margin pulls the club row up by DSW(2). The later info rows copy
            // this Thickness, so it is set before them.
            slClubInfo.Margin = new Thickness(0, MyClass.DSW(-2), 0, 0);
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
            // The map row is the base for the icon rows: its icon is a DSW(5) square with a
            // DSW(15) right margin. The user, davar and samane rows copy its width, size and
            // margin.
            sl_imgMap.WidthRequest = lblState2.WidthRequest;
            lblMap.FontSize = lblState2.FontSize;
            imgMap.WidthRequest = MyClass.DSW(5);
            imgMap.HeightRequest = imgMap.WidthRequest;
            imgMap.Margin = new Thickness(0, 0, MyClass.DSW(15), 0);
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
            sl_imgSamane.WidthRequest = sl_imgMap.WidthRequest;
            lblSamane.FontSize = lblMap.FontSize;
            imgSamane.WidthRequest = imgMap.WidthRequest;
            imgSamane.HeightRequest = imgMap.HeightRequest;
            imgSamane.Margin = imgMap.Margin;
            #endregion

            ////Record pigeons
            lblPBack.FontSize = MyClass.DSFont(2.5f);
            // The two record-pigeon labels get the same font; only their top margins differ.
            lblPBack.Margin = new Thickness(0, MyClass.DSW(1), 0, 0);
            lblZaman.FontSize = MyClass.DSFont(2.5f);
            // The negative top margin overlaps lblZaman with the element above it by DSW(2.5), the
            // same amount slRefresh uses further down.
            lblZaman.Margin = new Thickness(0, -MyClass.DSW(2.5f), 0, 0);
            LabelDown.FontSize = MyClass.DSFont(3.75f);
            // The four labels and the picker use width factors of 20, 20, 15, 15 and 30. These add
            // up to 100, the same factor as the full-width title.
            LabelDown.WidthRequest = MyClass.DSW(20);
            LabelUp.FontSize = LabelDown.FontSize;
            LabelUp.WidthRequest = MyClass.DSW(20);
            LabelSpace1.FontSize = LabelDown.FontSize;
            LabelSpace1.WidthRequest = MyClass.DSW(15);
            LabelSpace2.FontSize = LabelDown.FontSize;
            LabelSpace2.WidthRequest = MyClass.DSW(15);
            // The picker gets its own font factor of 3, larger than the 2.5 used by the nearby
            // labels and smaller than the arrow labels' 3.75.
            pikPage.FontSize = MyClass.DSFont(3);
            pikPage.WidthRequest = MyClass.DSW(30);
            lblRefresh.FontSize = MyClass.DSFont(2.5f);
            slRefresh.Margin = new Thickness(0, -MyClass.DSW(2.5f), 0, -MyClass.DSW(1));

            ////Popup ShowPigeon
            frmPigeonPop.CornerRadius = MyClass.DSW(3);
            // The pigeon and user popup frames both use DSW(30) by DSW(22.5), factors in a 4:3
            // ratio. Each image takes its frame's size.
            frmPigeonPop.WidthRequest = MyClass.DSW(30);
            frmPigeonPop.HeightRequest = MyClass.DSW(22.5f);
            imgPigeonPop.HeightRequest = frmPigeonPop.HeightRequest;
            imgPigeonPop.WidthRequest = frmPigeonPop.WidthRequest;
            frmUserPop.CornerRadius = MyClass.DSW(3);
            frmUserPop.WidthRequest = MyClass.DSW(30);
            frmUserPop.HeightRequest = MyClass.DSW(22.5f);
            imgUserPop.HeightRequest = frmUserPop.HeightRequest;
            imgUserPop.WidthRequest = frmUserPop.WidthRequest;
            // axFrame gets a negative top margin and popFrame a negative bottom margin, so each
            // overlaps its neighbour by those amounts.
            axFrame.Margin = new Thickness(0, 0 - MyClass.DSW(7), 0, 0);
            popFrame.Margin = new Thickness(0, 0, 0, 0 - MyClass.DSW(4));
            popFrame.Padding = new Thickness(MyClass.DSW(1), 0, MyClass.DSW(1), 0);
            popFrame.CornerRadius = MyClass.DSW(5f);
            btnPopClose.Margin = new Thickness(0, MyClass.DSW(1), MyClass.DSW(1), 0);
            // lblPopPigeonName is the base for the popup rows: their font and margin are copied
            // from it. Every second-column label takes the DSW(25) width of lblPopPigeonName2.
            lblPopPigeonName.FontSize = MyClass.DSFont(2.5f);
            lblPopPigeonName.Margin = new Thickness(0, (double)(0 - MyClass.DSW(2)), 0, 0);
            lblPopPigeonName2.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonName2.Margin = lblPopPigeonName.Margin;
            lblPopPigeonName2.WidthRequest = MyClass.DSW(25);
            lblPopMorabi.FontSize = lblPopPigeonName.FontSize;
            // lblPopMorabi is the one popup row that uses a DSH(1) top margin instead of the
            // base's negative DSW(2) one. lblPopMorabi2 copies this margin.
            lblPopMorabi.Margin = new Thickness(0, MyClass.DSH(1), 0, 0);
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
            // The four PelakA–D labels get the base font and margin but no width. Only
            // lblPopPigeonPelak2 gets the column width.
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

            // The three tab containers share a DSW(2) top margin.
            sttab1.Margin = new Thickness(0, MyClass.DSW(2), 0, 0);
            sttab2.Margin = sttab1.Margin;
            sttab3.Margin = sttab1.Margin;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; it returns to them at its first await.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Handle When your ViewOnlineRacePigeon loads
            base.OnAppearing();
            // ISONTOP is set on every appearance, whether or not loading runs.
            ISONTOP = true;
            // The loading block runs only while isfirsttime is true. Clearing the flag first keeps
            // later appearances from loading again.
            if (isfirsttime)
            {
                isfirsttime = false;
                // The retry part and sttab1 are hidden and the view part is shown before any data
                // is fetched.
                sttab1.IsVisible = false;
                ai1.IsVisible = false;
                part_retry.IsVisible = false;
                part_view.IsVisible = true;
                // The 2000 ms pause happens only when LoadCachedPigeons returns 1. Any other
                // result goes straight on to LoadPigeons.
                if (await LoadCachedPigeons() == 1)
                {
                    await System.Threading.Tasks.Task.Delay(2000);
                }
                await LoadPigeons();
                // This runs only after both awaits have finished. If LoadPigeons throws,
                // RefreshTimerStatus keeps its old value.
                RefreshTimerStatus = false;
            }
        }

        private void btnretry_Clicked(object sender, EventArgs e)
        {
            // Setting the flag again lets the guard in OnAppearing pass, so the whole loading
            // block reruns, including base.OnAppearing. The call is not awaited, so the click
            // handler returns while loading continues.
            isfirsttime = true;
            OnAppearing();
        }

        private void MakeIndex(int iiCount)
        {
            // Any exception ends the loop silently and leaves the entries added so far in pikPage.
            try
            {
                int i = 0;
                while (true)
                {
                    // Entry i is labelled with the localized "page" text followed by i + 1, so the
                    // numbering starts at 1.
                    string _picIndexValue = Localization.Instance["page"] + " " + (i + 1).ToString();
                    // The Contains check keeps repeated calls from adding duplicates. Entries from
                    // a larger earlier count are never removed.
                    if (!pikPage.Items.Contains(_picIndexValue))
                    {
                        pikPage.Items.Add(_picIndexValue);
                    }
                    // The loop continues while (i * 100) + 100 is at most iiCount. For iiCount =
                    // 250: i = 0 adds page 1 and 100 <= 250 holds; i = 1 adds page 2 and 200 <=
                    // 250 holds; i = 2 adds page 3 and 300 > 250 stops. That gives 3 entries. A
                    // count of 0 or less still adds page 1.
                    if ((i * 100) + 100 <= iiCount)
                    {
                        i++;
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch { }
        }
    }
}

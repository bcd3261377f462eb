/*
 * Code-behind for a page that shows one online race, the one held in App.selectedrace4online,
 * across three tabs: results, race info and a ranking of users. Race info and the ranking are
 * first read from a local text cache. The cache key is the request name, the race id and
 * App.SelectedYear. The ranking is then fetched again through MyClass.SendRequestPostAsync, and
 * the response is written back to the cache only when it differs from the cached copy. Tapping a
 * raceonline row fills a pigeon detail popup, fades it in and records SelectedRow, which the
 * popup's image taps then use. Other handlers hand values to detail, map and web pages through
 * static fields on App before pushing those pages modally, and the scroll labels move the results
 * list to its start, middle or end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Plugin.SimpleAudioPlayer;
using MELVOTIX.Models;
using System.Threading.Tasks;
using Xam.Prisalor.DatePicker.Forms;

using FFImageLoading.Forms;
using FFImageLoading.Work;
using FFImageLoading.Config;
using FFImageLoading;
using System.Runtime.CompilerServices;

namespace MELVOTIX
{
    public partial class ViewOnlineRace : ContentPage
    {
        /// <summary>
        /// Reads the cached race info for the selected race. When it parses to a non-empty list,
        /// the header labels are filled from the first entry and the endpoints, start coordinates,
        /// GPS data and distance are copied into the App.onlinemap_* statics; it then returns 1. A
        /// missing record, empty text, text starting with App.ErrorOfSendRequest, a parse failure
        /// or an empty list all return 0 before any label is touched.
        /// </summary>
        async Task<int> LoadCachedInfo()
        {
            Req req = new Req();
            req.req = "raceinfo";
            req.v0 = App.selectedrace4online.id.ToString();
            // The parts are joined with no separator: race id 42 with SelectedYear Y gives
            // "raceinfo42Y". LoadMaghamMorabian builds its key the same way with "raceuserrate".
            string ssReqKey = req.req + req.v0 + App.SelectedYear;
            string txt = string.Empty;
            // Kept in the MyDataInfo field because LoadMaghamMorabian checks its content to decide
            // whether to show the sttab3 indicator.
            MyDataInfo = await App.Database.GetTextByIdAsync(ssReqKey);
            if (MyDataInfo == null)
            {
                return 0;
            }
            else
            {
                txt = MyDataInfo.Content;
                if (MyClass.vbLength(txt) == 0)
                {
                    return 0;
                }
                else
                {
                    // Text saved from a failed request starts with App.ErrorOfSendRequest and is
                    // skipped instead of being parsed.
                    if (!MyClass.vbStartsWith(txt, App.ErrorOfSendRequest))
                    {
                        try
                        {
                            // System.Text.Json matches property names case-sensitively by default,
                            // so the JSON keys must match the property names of RaceInfoType
                            // exactly, or those properties stay at their defaults.
                            raceinfo = JsonSerializer.Deserialize<List<RaceInfoType>>(txt);
                            if (raceinfo.Count > 0)
                            {
                                imgLogo.Source = raceinfo[0].clublogo;
                                lblState.Text = App.stateracelist_statename;
                                lblClub.Text = raceinfo[0].clubname;
                                lblRace.Text = raceinfo[0].onvanmosabeghe;
                                lblFrom.Text = raceinfo[0].mabda;
                                lblTo.Text = raceinfo[0].maghsad;
                                // With usercount 12 and pcount 80 this gives "12" followed
                                // directly by the user text, then "  ,  80 " and the pigeon text;
                                // no space is placed between the first count and its label.
                                lblCount.Text = raceinfo[0].usercount.ToString() + Localization.Instance["user"] + "  ,  " + raceinfo[0].pcount.ToString() + " " + Localization.Instance["pigeon1"];
                                lblDistance.Text = raceinfo[0].kilometr + " " + Localization.Instance["km"];

                                // These App statics stay set after this method returns, so they
                                // are the values in place when grViewMap_Tapped pushes
                                // ViewOnlineRaceMap.
                                App.onlinemap_from = raceinfo[0].mabda;
                                App.onlinemap_to = raceinfo[0].maghsad;
                                App.onlinemap_lat1 = raceinfo[0].racingstartlat;
                                App.onlinemap_lng1 = raceinfo[0].racingstartlng;
                                App.onlinemap_allgps = raceinfo[0].allgps;

                                // A vaziat of 0, 1 or 2 selects the unstarted, running or ended
                                // text; any other value shows "...".
                                if (raceinfo[0].vaziat == 0)
                                {
                                    lblVaziatR.Text = Localization.Instance["unstarted_race"];
                                }
                                else if (raceinfo[0].vaziat == 1)
                                {
                                    lblVaziatR.Text = Localization.Instance["race_is_runing"];
                                }
                                else if (raceinfo[0].vaziat == 2)
                                {
                                    lblVaziatR.Text = Localization.Instance["end_ed_race"];
                                }
                                else
                                {
                                    lblVaziatR.Text = "...";
                                }

                                App.onlinemap_km = raceinfo[0].kilometr + " " + Localization.Instance["km"];
                                return 1;

                            }
                        }
                        catch (Exception ex)
                        {
                            // Parse and label errors are only written to the console, and control
                            // falls through to the final return 0.
                            Console.WriteLine(ex.Message);

                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Switches to tab 1 and then reloads the info. part_view_Refreshing uses the same numbers,
        /// 1 for info and 2 for the ranking, read from LocalTab.
        /// </summary>
        private async void btnInfo_Clicked(object sender, EventArgs e)
        {
            await changeTAB(1);
            await LoadInfo();
        }



        /// <summary>
        /// Tab 2 holds the ranking, and it is fetched from the server each time this tab is opened.
        /// </summary>
        private async void btnMorabian_Clicked(object sender, EventArgs e)
        {
            await changeTAB(2);
            await LoadMaghamMorabian();
        }

        /// <summary>
        /// Tab 0 is shown without loading anything here.
        /// </summary>
        private async void btnResult_Clicked(object sender, EventArgs e)
        {
            await changeTAB(0);
        }

        /// <summary>
        /// Pushed without passing arguments; the race data is left on the App.onlinemap_* statics
        /// by LoadCachedInfo.
        /// </summary>
        private async void grViewMap_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ViewOnlineRaceMap(), App.animationTF);


        }

        /// <summary>
        /// Lets a tap on the text beside cbxRefresh toggle the checkbox as well.
        /// </summary>
        private void cbxLabelClick_Tapped(object sender, EventArgs e)
        {
            this.cbxRefresh.IsChecked = !this.cbxRefresh.IsChecked;

        }

        /// <summary>
        /// Zero-based index into raceonline of the last row shown in the popup. It is -1 until a
        /// row is tapped and is not reset when the popup closes, so the image handlers keep using
        /// the last row.
        /// </summary>
        int SelectedRow = -1;
        /// <summary>
        /// Shows the detail popup for a tapped result row. The row number is the 1-based
        /// CommandParameter of the first gesture recognizer on the tapped StackLayout, and values
        /// below 1 are ignored. Any exception is swallowed and the popup stays hidden. Such
        /// exceptions include a sender of another type, a null or non-numeric parameter, or a row
        /// past the end of raceonline.
        /// </summary>
        private async void itemClick_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }
                TapGestureRecognizer tap = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (tap == null)
                {
                    return;
                }
                var parameter = tap.CommandParameter.ToString();
                if (string.IsNullOrEmpty(parameter))
                {
                    return;
                }

                int row = int.Parse(parameter);

                if (row < 1) return;
                // Converts to a zero-based index: parameter "5" gives row 4, which is shown below
                // as rank "5".
                row -= 1;

                SelectedRow = row;

                // The first three places get localized rank texts, and every later row shows its
                // 1-based number, row + 1.
                if (row == 0)
                {
                    this.lblPopRotbe.Text = Localization.Instance["no111"];

                }
                else if (row == 1)
                {
                    this.lblPopRotbe.Text = Localization.Instance["no222"];

                }
                else if (row == 2)
                {
                    this.lblPopRotbe.Text = Localization.Instance["no333"];

                }
                else
                {
                    this.lblPopRotbe.Text = (row + 1).ToString();

                }

                this.imgPigeonPop.Source = raceonline[row].pigeonimg;
                this.imgUserPop.Source = raceonline[row].userimg;

                this.lblPopPigeonName.Text = raceonline[row].pigeonname;
                this.lblPopMorabi.Text = raceonline[row].username;
                this.lblPopBashgah.Text = raceonline[row].clubname;

                this.lblPopPigeonPelakA.Text = raceonline[row].sall;
                this.lblPopPigeonPelakB.Text = raceonline[row].ringcountry;
                this.lblPopPigeonPelakC.Text = raceonline[row].pelak;
                this.lblPopPigeonPelakD.Text = raceonline[row].ringcolor;

                this.lblPopPigeonColor.Text = raceonline[row].pigeoncolor;
                // This default remains when gender is null or empty. It also remains when gender
                // is not recognized and the language is none of fa, ar or en.
                this.lblPopPigeonGender.Text = Localization.Instance["unknow"];

                String lang = Preferences.Get("language", "fa");
                // gender holds an image file name, compared in lower case: "gender0.png" gives
                // female and "gender1.png" gives male. Any other non-empty value shows entry 3 of
                // the gender list for the current language.
                if (!String.IsNullOrEmpty(raceonline[row].gender))
                {
                    if (raceonline[row].gender.ToLower() == "gender0.png")
                    {
                        this.lblPopPigeonGender.Text = Localization.Instance["female"];

                    }
                    else if (raceonline[row].gender.ToLower() == "gender1.png")
                    {
                        this.lblPopPigeonGender.Text = Localization.Instance["male"];

                    }
                    else
                    {
                        if (lang == "fa")
                        {
                            this.lblPopPigeonGender.Text = App.ListGenderFA[3];


                        }
                        else
                        {
                            if (lang == "ar")
                            {
                                this.lblPopPigeonGender.Text = App.ListGenderAR[3];

                            }
                            else
                            {
                                if (lang == "en")
                                {
                                    this.lblPopPigeonGender.Text = App.ListGenderEN[3];

                                }
                            }

                        }

                    }
                }


                this.lblPopMasafat.Text = raceonline[row].kilometr + " " + Localization.Instance["km"];
                this.lblPopParvaz.Text = raceonline[row].timerace;
                this.lblPopSpeedA.Text = raceonline[row].speed + " " + Localization.Instance["in_meter_min"];
                this.lblPopSpeedB.Text = raceonline[row].speed2 + " " + Localization.Instance["in_km_hour"];

                // The end date is converted to Gregorian when the language is not "fa" or when
                // App.Mobile starts with "07". In the "07" case, App.defiqtime minutes are also
                // subtracted. Only with "fa" and any other prefix are enddate and endtime shown as
                // received.
                if ((lang != "fa") || (MyClass.vbStartsWith(App.Mobile, "07")))
                {
                    string endDateTime = MyClass.ConvertToGregorianDate(raceonline[row].enddate) + " " + raceonline[row].endtime;
                    if (MyClass.vbStartsWith(App.Mobile, "07"))
                    {
                        endDateTime = MyClass.SubtractMinutes(endDateTime, App.defiqtime);
                    }
                    this.lblPopDatetime.Text = endDateTime;
                }
                else
                {
                    this.lblPopDatetime.Text = raceonline[row].enddate + " " + raceonline[row].endtime;
                }
                // A device value longer than 5 characters selects the by_renletix text. Anything
                // shorter, including null or empty, selects by_old_way.
                if (MyClass.vbLength(raceonline[row].device) > 5)
                {
                    this.lblPopSabt.Text = Localization.Instance["by_renletix"];
                }
                else
                {
                    this.lblPopSabt.Text = Localization.Instance["by_old_way"];
                }

                // Both views are made visible before fading, because opacity has no effect on a
                // hidden view. The popup container then fades in over 50 ms, followed by the inner
                // frame over 300 ms.
                boxDOD.IsVisible = true;
                PigeonPopup.IsVisible = true;
                await PigeonPopup.FadeTo(1, 50);
                await popFrame.FadeTo(1, 300);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Reverses the opening order: the frame fades out over 300 ms, then the container over 50
        /// ms. Only after that are the views hidden, so the fade stays visible.
        /// </summary>
        private async void btnPopClose_Clicked(object sender, EventArgs e)
        {
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD.IsVisible = false;

        }

        /// <summary>
        /// Runs the same closing sequence as btnPopClose_Clicked, for a tap gesture; the two should
        /// be kept in step.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD.IsVisible = false;
        }

        /// <summary>
        /// Opens the pigeon image of SelectedRow as a full page. A toast is shown when no row has
        /// been chosen, when the image is empty, or when its lower-cased name lacks ".jpg".
        /// Otherwise the name and image are put in App.ImgAxTitle and App.ImgAxSource before AxView
        /// is pushed.
        /// </summary>
        private async void TapimgPigeonPop(object sender, EventArgs e)
        {
            if (SelectedRow < 0)
            {
                MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);

            }

            else if (String.IsNullOrEmpty(raceonline[SelectedRow].pigeonimg))
            {
                MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
                return;

            }
            else if (!raceonline[SelectedRow].pigeonimg.ToLower().Contains(".jpg"))
            {
                MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);

                return;
            }
            else
            {
                App.ImgAxTitle = raceonline[SelectedRow].pigeonname;
                App.ImgAxSource = raceonline[SelectedRow].pigeonimg;
                await Navigation.PushModalAsync(new AxView(), App.animationTF);
            }

        }

        /// <summary>
        /// Uses the same checks and hand-off as TapimgPigeonPop, but with the user image and user
        /// name.
        /// </summary>
        private async void TapimgUserPop(object sender, EventArgs e)
        {
            if (SelectedRow < 0)
            {
                MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);

            }
            else if (String.IsNullOrEmpty(raceonline[SelectedRow].userimg))
            {
                MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                return;
            }
            else if (!raceonline[SelectedRow].userimg.ToLower().Contains(".jpg"))
            {
                MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                return;
            }
            else
            {
                App.ImgAxTitle = raceonline[SelectedRow].username;
                App.ImgAxSource = raceonline[SelectedRow].userimg;
                await Navigation.PushModalAsync(new AxView(), App.animationTF);
            }

        }

        /// <summary>
        /// Fetches the ranking of users from the server and adds display values to each entry. The
        /// list is bound to clv2 and the response is cached only when it differs from the text read
        /// by LoadCachedMaghamMorabian. All errors are swallowed and the method always returns 0,
        /// so callers cannot tell whether it succeeded.
        /// </summary>
        async Task<int> LoadMaghamMorabian()
        {

            try
            {
                // sttab3 is shown only when nothing is on screen yet. It stays hidden when
                // MyDataInfo has content, or when an earlier call already stored a non-empty
                // ranking and set MyDataMaghamBOOL.
                sttab3.IsVisible = true;
                if (MyDataInfo != null)
                {
                    if (MyClass.vbLength(MyDataInfo.Content) > 0)
                    {
                        sttab3.IsVisible = false;
                    }
                }
                if (MyDataMaghamBOOL == true)
                {
                    sttab3.IsVisible = false;
                }

                Req req = new Req();
                req.req = "raceuserrate";
                req.v0 = App.selectedrace4online.id.ToString();
                // Built in the same shape as the key in LoadCachedMaghamMorabian, so the response
                // saved here is what that method reads next time.
                string ssReqKey = req.req + req.v0 + App.SelectedYear;
                string ssRes = await MyClass.SendRequestPostAsync(req);
                if (!MyClass.vbStartsWith(ssRes, App.ErrorOfSendRequest))
                {
                    try
                    {
                        // Each entry gets layout values copied from this page's fields, a rank
                        // taken from its list position, a cup or number flag, and a fallback
                        // image. LoadCachedMaghamMorabian repeats this loop, so a change here must
                        // be made there too.
                        raceusers = JsonSerializer.Deserialize<List<OnlineRaceUserType>>(ssRes);
                        for (int i = 0; i < raceusers.Count; i++)
                        {
                            raceusers[i].temptell = MyClass.MaskLast5(raceusers[i].tell);
                            raceusers[i].fontsize = fontsize;
                            raceusers[i].fontsize2 = fontsize2;
                            raceusers[i].frameedge = frameedge;
                            raceusers[i].framemargin = framemargin;
                            raceusers[i].textmargin = textmargin;
                            raceusers[i].col2padding = col2padding;
                            raceusers[i].height1 = height1;
                            raceusers[i].col1 = col1;
                            raceusers[i].col2 = col22;
                            raceusers[i].col3 = col33;
                            // The rank comes from the order of the list, not from the response:
                            // the third entry gets id and rotbe "3".
                            raceusers[i].id = (i + 1).ToString();
                            raceusers[i].rotbe = raceusers[i].id;
                            raceusers[i].numberpadding = numberpadding;
                            raceusers[i].medalmargin = medalmargin;
                            raceusers[i].cupwidth = cupwidth;

                            // Places 1 to 3 show cup1.png, cup2.png and cup3.png instead of a
                            // number, and every later place shows its number with no cup.
                            if (i == 0)
                            {
                                raceusers[i].cupimg = "cup1.png";
                                raceusers[i].showcup = true;
                                raceusers[i].shownumber = false;
                            }
                            else if (i == 1)
                            {
                                raceusers[i].cupimg = "cup2.png";
                                raceusers[i].showcup = true;
                                raceusers[i].shownumber = false;
                            }
                            else if (i == 2)
                            {
                                raceusers[i].cupimg = "cup3.png";
                                raceusers[i].showcup = true;
                                raceusers[i].shownumber = false;
                            }
                            else
                            {

                                raceusers[i].cupimg = "";
                                raceusers[i].showcup = false;
                                raceusers[i].shownumber = true;

                            }

                            // An image that is empty, or whose lower-cased name lacks ".jpg", is
                            // replaced with xprofile.png, so png and other formats also fall back.
                            if (String.IsNullOrEmpty(raceusers[i].img))
                            {
                                raceusers[i].img = "xprofile.png";

                            }
                            else if (!raceusers[i].img.ToLower().Contains(".jpg"))
                            {
                                raceusers[i].img = "xprofile.png";

                            }
                        }

                        // The raw response is compared with the cached text, and when they are
                        // equal the bound list and the cache are left alone. MyDataMagham is not
                        // reassigned here, so later calls still compare against the text read by
                        // LoadCachedMaghamMorabian.
                        bool bEqual = false;
                        if (MyDataMagham != null)
                        {
                            if (MyDataMagham.Content == ssRes)
                            {
                                bEqual = true;
                            }
                        }

                        // An empty list is still bound, which clears clv2. Only a non-empty
                        // response is saved and sets MyDataMaghamBOOL.
                        if (!bEqual)
                        {
                            clv2.ItemsSource = raceusers.ToList();
                            if (raceusers.Count>0)
                            {
                                await App.Database.SaveOrUpdateTextAsync(ssReqKey, ssRes);

                                MyDataMaghamBOOL = true;
                            }
                        }



                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
            catch
            {
            }

            // Reached on every path, including a failed request or a parse error, so the indicator
            // does not stay up.
            sttab3.IsVisible = false;

            return 0;

        }



        /// <summary>
        /// Loads the cached ranking, adds display values the same way as LoadMaghamMorabian, binds
        /// the list to clv2 and returns 1, even when the cached list is empty. It returns 0 for a
        /// missing record, empty text, error text or a parse failure. The record is kept in
        /// MyDataMagham, so calling this before LoadMaghamMorabian lets an unchanged fetch skip
        /// rebinding and saving.
        /// </summary>
        async Task<int> LoadCachedMaghamMorabian()
        {

            try
            {
                Req req = new Req();
                req.req = "raceuserrate";
                req.v0 = App.selectedrace4online.id.ToString();
                string ssReqKey = req.req + req.v0 + App.SelectedYear;
                string txt = string.Empty;
                MyDataMagham = await App.Database.GetTextByIdAsync(ssReqKey);
                if (MyDataMagham == null)
                {
                    return 0;
                }
                else
                {
                    txt = MyDataMagham.Content;
                    if (MyClass.vbLength(txt) == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        if (!MyClass.vbStartsWith(txt, App.ErrorOfSendRequest))
                        {
                            try
                            {
                                raceusers = JsonSerializer.Deserialize<List<OnlineRaceUserType>>(txt);
                                for (int i = 0; i < raceusers.Count; i++)
                                {
                                    raceusers[i].temptell = MyClass.MaskLast5(raceusers[i].tell);
                                    raceusers[i].fontsize = fontsize;
                                    raceusers[i].fontsize2 = fontsize2;
                                    raceusers[i].frameedge = frameedge;
                                    raceusers[i].framemargin = framemargin;
                                    raceusers[i].textmargin = textmargin;
                                    raceusers[i].col2padding = col2padding;
                                    raceusers[i].height1 = height1;
                                    raceusers[i].col1 = col1;
                                    raceusers[i].col2 = col22;
                                    raceusers[i].col3 = col33;
                                    raceusers[i].id = (i + 1).ToString();
                                    raceusers[i].rotbe = raceusers[i].id;
                                    raceusers[i].numberpadding = numberpadding;
                                    raceusers[i].medalmargin = medalmargin;
                                    raceusers[i].cupwidth = cupwidth;

                                    if (i == 0)
                                    {
                                        raceusers[i].cupimg = "cup1.png";
                                        raceusers[i].showcup = true;
                                        raceusers[i].shownumber = false;
                                    }
                                    else if (i == 1)
                                    {
                                        raceusers[i].cupimg = "cup2.png";
                                        raceusers[i].showcup = true;
                                        raceusers[i].shownumber = false;
                                    }
                                    else if (i == 2)
                                    {
                                        raceusers[i].cupimg = "cup3.png";
                                        raceusers[i].showcup = true;
                                        raceusers[i].shownumber = false;
                                    }
                                    else
                                    {

                                        raceusers[i].cupimg = "";
                                        raceusers[i].showcup = false;
                                        raceusers[i].shownumber = true;

                                    }

                                    if (String.IsNullOrEmpty(raceusers[i].img))
                                    {
                                        raceusers[i].img = "xprofile.png";

                                    }
                                    else if (!raceusers[i].img.ToLower().Contains(".jpg"))
                                    {
                                        raceusers[i].img = "xprofile.png";

                                    }
                                }

                                clv2.ItemsSource = raceusers.ToList();
                                return 1;

                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);

                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Opens the pigeons of a tapped ranking row, parsing the 1-based row exactly as
        /// itemClick_Tapped does. It sets the request name "raceonline4user", the race id, the
        /// user's tell and a two-line title on App statics, then pushes ViewOnlineRacePigeon. Any
        /// exception is swallowed.
        /// </summary>
        private async void itemClickMaghameMorabian_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }
                TapGestureRecognizer tap = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (tap == null)
                {
                    return;
                }
                var parameter = tap.CommandParameter.ToString();
                if (string.IsNullOrEmpty(parameter))
                {
                    return;
                }

                int row = int.Parse(parameter);

                if (row < 1) return;

                row -= 1;

                App.rUserPigeonReq = "raceonline4user";
                App.rUserPigeonId = App.selectedrace4online.id;
                // Passes the raw tell, not temptell, which holds the text produced by
                // MyClass.MaskLast5.
                App.rUserPigeonTell = raceusers[row].tell;
                App.rUserPigeonTitle = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe + Environment.NewLine + Localization.Instance["pigeons"] + " " + raceusers[row].name;
                await Navigation.PushModalAsync(new ViewOnlineRacePigeon(), App.animationTF);

            }
            catch
            {
            }


        }

        private async void grViewDavar_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ViewOnlineRaceDavar(), App.animationTF);

        }

        private async void grViewUser_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ViewOnlineRaceUser(), App.animationTF);

        }

        /// <summary>
        /// Jumps to the end of the results. part_view and part_retry are hidden behind ai1 while
        /// scrolling, and only part_view is shown again afterwards, whether or not the scroll
        /// failed.
        /// </summary>
        private async void xLabelDown_Tapped(object sender, EventArgs e)
        {
            ai1.IsVisible = true;
            this.part_retry.IsVisible = false;
            this.part_view.IsVisible = false;
            // Pauses 50 ms so the visibility changes can be laid out before scrolling starts.
            await Task.Delay(50);
            try
            {
                // ScrollToEndAsync only queues the clv1 scroll on the main thread, so the outer
                // ScrollToAsync and the restored views may run before clv1 has moved.
                await ScrollToEndAsync();
                await this.xpart_view.ScrollToAsync(0, this.part_view.Height, false);
            }
            catch
            {

            }
            ai1.IsVisible = false;
            this.part_view.IsVisible = true;

        }
        /// <summary>
        /// Contains no await, so it queues the scroll with Device.BeginInvokeOnMainThread and
        /// returns an already completed task. Errors in the queued action are caught inside it, not
        /// by the caller's try. Examples are a null ItemsSource, or the null item that
        /// LastOrDefault gives for an empty list.
        /// </summary>
        async Task ScrollToEndAsync()
        {
            Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        this.clv1.ScrollTo(this.clv1.ItemsSource.Cast<Object>().LastOrDefault(), null, ScrollToPosition.End, false);
                    }
                    catch
                    {
                    }
                    return;
                }
            );
        }

        /// <summary>
        /// Follows the same sequence as xLabelDown_Tapped, but scrolls clv1 to its first item and
        /// xpart_view to the top.
        /// </summary>
        private async void xLabelUp_Tapped(object sender, EventArgs e)
        {
            ai1.IsVisible = true;
            this.part_retry.IsVisible = false;
            this.part_view.IsVisible = false;
            await Task.Delay(50);
            try
            {
                await ScrollToStartAsync();
                await this.xpart_view.ScrollToAsync(0, 0, false);
            }
            catch
            {

            }
            ai1.IsVisible = false;
            this.part_view.IsVisible = true;
        }
        async Task ScrollToStartAsync()
        {
            Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        this.clv1.ScrollTo(this.clv1.ItemsSource.Cast<Object>().FirstOrDefault(), null, ScrollToPosition.Start, false);
                    }
                    catch
                    {
                    }
                    return;
                }
            );
        }

        /// <summary>
        /// Follows the same sequence, but only clv1 is scrolled; xpart_view keeps its position.
        /// </summary>
        private async void xLabelMiddle_Tapped(object sender, EventArgs e)
        {
            ai1.IsVisible = true;
            this.part_retry.IsVisible = false;
            this.part_view.IsVisible = false;
            await Task.Delay(50);
            try
            {
                await ScrollToMiddleAsync();
            }
            catch
            {

            }
            ai1.IsVisible = false;
            this.part_view.IsVisible = true;
        }
        async Task ScrollToMiddleAsync()
        {
            Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The middle index uses integer division, Count / 2: 7 items give index 3,
                        // and 6 items also give index 3. An empty list makes ElementAt throw,
                        // which is caught here.
                        this.clv1.ScrollTo(this.clv1.ItemsSource.Cast<Object>().ElementAt(this.clv1.ItemsSource.Cast<Object>().Count() / 2), null, ScrollToPosition.Center, false);
                    }
                    catch
                    {
                    }
                    return;
                }
            );
        }

        /// <summary>
        /// Reacts only to SelectedItem changes while IsUserSelected is true, and only when
        /// TimerTicked is set or the race is not running (vaziat other than 1). In that case it
        /// shows sttab1 and sets RefreshAgain.
        /// </summary>
        private void pikPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "SelectedItem")
            {
                if (IsUserSelected == true)
                {
                    if ((TimerTicked == true) || !(App.selectedrace4online.vaziat == 1))
                    {
                        this.sttab1.IsVisible = true;
                        RefreshAgain = true;
                        Console.WriteLine("SelectedItem");
                    }

                }
            }


        }

        /// <summary>
        /// Opens the live race display in WebViewForm, handing the title and address through
        /// App.WebViewFormTitle and App.WebViewFormUrl. Arabic selects the _ar page and every other
        /// language the default page. The query carries the race id, the club id,
        /// "&amp;from=android" with App.Version, and a key from MyClass.RandomString20. This
        /// handler uses a plain HTTP address and shows lnk_not_fnd on error.
        /// </summary>
        private async void grViewSamane_Tapped(object sender, EventArgs e)
        {
            try
            {
                string s = "&from=android" + App.Version + "&key=" + MyClass.RandomString20();
                App.WebViewFormTitle = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe;
                if (Preferences.Get("language", "fa") == "ar")
                {
                    App.WebViewFormUrl = "http://live-race.example/Public/LiveRacedisplay_ar.aspx?raceid=" + App.selectedrace4online.id.ToString() + "&clubid=" + App.selectedrace4online.clubid + s;
                }
                else
                {
                    App.WebViewFormUrl = "http://live-race.example/Public/LiveRacedisplay.aspx?raceid=" + App.selectedrace4online.id.ToString() + "&clubid=" + App.selectedrace4online.clubid + s;

                }
                await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
            }
            catch
            {
                MyClass.ShowToast(Localization.Instance["lnk_not_fnd"]);
            }


        }

        /// <summary>
        /// Same as grViewSamane_Tapped, except that the address uses HTTPS and an error shows
        /// try_again.
        /// </summary>
        private async void btnSamane_Clicked(object sender, EventArgs e)
        {
            try
            {
                string s = "&from=android" + App.Version + "&key=" + MyClass.RandomString20();
                App.WebViewFormTitle = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe;
                if (Preferences.Get("language", "fa") == "ar")
                {
                    App.WebViewFormUrl = "https://live-race.example/Public/LiveRacedisplay_ar.aspx?raceid=" + App.selectedrace4online.id.ToString() + "&clubid=" + App.selectedrace4online.clubid + s;
                }
                else
                {
                    App.WebViewFormUrl = "https://live-race.example/Public/LiveRacedisplay.aspx?raceid=" + App.selectedrace4online.id.ToString() + "&clubid=" + App.selectedrace4online.clubid + s;

                }
                await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
            }
            catch
            {
                MyClass.ShowToast(Localization.Instance["try_again"]);
            }

        }

        /// <summary>
        /// Pull-to-refresh reloads only tab 1 or tab 2, chosen by LocalTab; any other value just
        /// ends the refresh. IsRefreshing is cleared after the awaited load, so the spinner covers
        /// the whole load.
        /// </summary>
        private async void part_view_Refreshing(object sender, EventArgs e)
        {
            if (LocalTab == 1)
            {
                await LoadInfo();

            }
            else if (LocalTab == 2)
            {
                await LoadMaghamMorabian();

            }

            part_view.IsRefreshing = false;

        }
    }
}

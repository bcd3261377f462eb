/*
 * Shows one selected item held in App.selectedrahkesh4online: it loads its online result list from
 * the server into clv1, switches between a result tab and an info tab, and opens a detail popup
 * for a tapped pigeon row. It also sends start, end and delete requests for the item. LoadResult
 * posts a "getrahkeshonline" request and deserializes the JSON into raceonline. It then copies
 * layout values and a rank into each row, maps ring and pigeon colours for Arabic or English, and
 * binds the list. raceonline and SelectedRow are shared state: itemClick_Tapped sets SelectedRow
 * from the tapped row, and the two image tap handlers read that same row. The start, end and
 * delete handlers check vaziat, ask for confirmation, show ai1 while waiting, and close the page
 * on success.
 */
using MELVOTIX.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System;
using System.Text.Json;
using System.Collections.Generic;
using Xamarin.Essentials;
using System.Linq;

namespace MELVOTIX
{
    public partial class ViewOnlineRahkesh : ContentPage
    {
        /// <summary>
        /// Fetches rows 0 to 4999 for the selected id, passing pigeonCounter as v3, and returns 0
        /// on every path, so callers get no status from the value. Any exception while parsing or
        /// binding is written to the console, and the list already on screen stays bound.
        /// </summary>
        private async Task<int> LoadResult()
        {
            Console.WriteLine("@111111111111111");
            // v0 is the item id, v1 and v2 bound the row range, and v3 is the number of rows kept
            // from the last successful load.
            var Res = await MyClass.SendRequestPostAsync(new Models.Req { req = "getrahkeshonline", v0 = App.selectedrahkesh4online.id + "", v1 = "0", v2 = "4999", v3 = "" + pigeonCounter });
            Console.WriteLine("@22222222222222222");
            // Both "true,zero" and "true,repeat" leave the current list untouched. The empty-list
            // label is set only when nothing has been loaded yet, so a list already on screen is
            // not replaced by the empty message.
            if (MyClass.vbStartsWith(Res, "true,zero"))
            {
                if (pigeonCounter == 0) lblPBack.Text = Localization.Instance["pig_rec_0"];
            }
            else if (MyClass.vbStartsWith(Res, "true,repeat"))
            {
                if (pigeonCounter == 0) lblPBack.Text = Localization.Instance["pig_rec_0"];
            }
            else if (!MyClass.vbStartsWith(Res, App.ErrorOfSendRequest))
            {
                try
                {
                    Console.WriteLine("@3333333333333");

                    // If deserializing throws, raceonline keeps the previous list and the catch
                    // below only logs the message.
                    raceonline = JsonSerializer.Deserialize<List<OnlineRacePigeonType>>(Res);
                    // A sound plays on each successful load while vaziat is 1.
                    if (App.selectedrahkesh4online.vaziat==1) MELVOTIX.Models.MyClass.PlaySound();
                    // Storing the new count here means the next request sends it as v3: with 12
                    // rows received, the next call carries v3 = "12".
                    pigeonCounter = raceonline!.Count;
                    if (raceonline.Count < 1) lblPBack.Text = Localization.Instance["pig_rec_0"];
                    else lblPBack.Text = Localization.Instance["count"] + " " + (raceonline?.Count ?? 0) + " " + Localization.Instance["n_of_png"];
                    Console.WriteLine("@333333+++++++");
                    // The language preference defaults to "fa". Only "ar" and "en" trigger the
                    // colour mapping below, so for "fa" or any other value the server text is
                    // kept.
                    string lang = Preferences.Get("language", "fa");
                    for (int i = 0; i < (raceonline?.Count ?? 0); i++)
                    {
                        // Every row gets the same layout values from the page fields, so each row
                        // carries them alongside its own data.
                        raceonline![i].fontsize = fontsize;
                        raceonline![i].frameedge = frameedge;
                        raceonline![i].framemargin = framemargin;
                        raceonline![i].textmargin = textmargin;
                        raceonline![i].col2padding = col2padding;
                        raceonline![i].height1 = height1;
                        raceonline![i].col1 = col1;
                        raceonline![i].col2 = col2;
                        raceonline![i].col3 = col3;
                        // The rank is the 1-based position in server order, stored as text, so the
                        // first row gets "1".
                        raceonline![i].rotbe = (i + 1) + "";
                        if (lang == "ar")
                        {
                            Console.WriteLine("ar1");
                            try
                            {
                                // The mapping relies on the FA and AR lists being aligned by
                                // position: the index of the ring colour in the FA list picks the
                                // entry at the same index in the AR list. A value not found in the
                                // FA list becomes "...", and an exception, such as an index past
                                // the end of the AR list, also yields "...".
                                var index = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
                                if (index == -1)
                                    raceonline[i].ringcolor = "...";
                                else
                                    raceonline[i].ringcolor = App.ListRangePelakAR[index];
                            }
                            catch { raceonline[i].ringcolor = "..."; }
                            try
                            {
                                // The pigeon colour uses the same positional lookup through
                                // ListRangFA and ListRangAR.
                                var index = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                if (index == -1)
                                    raceonline[i].pigeoncolor = "...";
                                else
                                    raceonline[i].pigeoncolor = App.ListRangAR[index];
                            }
                            catch { raceonline[i].pigeoncolor = "..."; }
                            Console.WriteLine("ar111111111");
                        }
                        else if (lang == "en")
                        {
                            Console.WriteLine("en1");
                            try
                            {
                                // English uses the same FA index to pick from ListRangePelakEN,
                                // with the same "..." fallbacks.
                                var index = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
                                if (index == -1)
                                    raceonline[i].ringcolor = "...";
                                else
                                    raceonline[i].ringcolor = App.ListRangePelakEN[index];
                            }
                            catch { raceonline[i].ringcolor = "..."; }
                            try
                            {
                                // The English pigeon colour is mapped the same way, through
                                // ListRangFA and ListRangEN.
                                var index = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                if (index == -1)
                                    raceonline[i].pigeoncolor = "...";
                                else
                                    raceonline[i].pigeoncolor = App.ListRangEN[index];
                            }
                            catch { raceonline[i].pigeoncolor = "..."; }
                            Console.WriteLine("en11111111111");
                        }
                        // When App.Mobile starts with "07", each row's end date is converted to
                        // Gregorian, App.defiqtime minutes are subtracted, and the result is split
                        // back into date and time.
                        if (MELVOTIX.Models.MyClass.vbStartsWith(App.Mobile, "07"))
                        {
                            var eq = MyClass.ConvertToGregorianDate(raceonline[i].enddate) + " " + raceonline[i].endtime;
                            eq = MyClass.SubtractMinutes(eq, App.defiqtime);
                            // The split happens only for a result at least 19 characters long that
                            // contains a space. Otherwise the row keeps its original enddate and
                            // endtime.
                            if (MELVOTIX.Models.MyClass.vbLength(eq) >= 19 && MELVOTIX.Models.MyClass.vbContain(eq, " "))
                            {
                                string[] s = eq.Split(' ');
                                if (s.Count() > 1)
                                {
                                    raceonline[i].enddate = s[0];
                                    raceonline[i].endtime = s[1];
                                }
                            }
                        }
                    }
                    Console.WriteLine("@>>>>>>>>>");
                    // ToList hands the view a new list, so clv1 receives a fresh ItemsSource on
                    // every successful load.
                    clv1.ItemsSource = raceonline.ToList();
                    Console.WriteLine("@<<<<<<<<<");
                }
                catch (Exception e)
                {
                    Console.WriteLine("@@@@@@@@@@@@@@@@@@@@@@@@@@@$$$$$$$$$$$$$");
                    Console.WriteLine(e.Message);
                }
                ;
            }
            return 0;
        }

        /// <summary>
        /// Switches to the info tab, index 1.
        /// </summary>
        private async void btnInfo_Clicked(object sender, EventArgs e)
        {
            changeTAB(1);

        }
        /// <summary>
        /// Builds a query suffix from the app version and a random 20-character key, then picks the
        /// Arabic or default page from the language preference. It stores the title and URL in App
        /// for WebViewForm to read and opens that form modally. Any exception shows the try_again
        /// toast instead.
        /// </summary>
        private async void btnSamane_Clicked(object sender, EventArgs e)
        {
            try
            {
                string qq = ("&from=android" + App.Version + "&key=" + MELVOTIX.Models.MyClass.RandomString20());
                App.WebViewFormTitle = Localization.Instance["rahkesh"] + " " + App.selectedrahkesh4online.onvanrahkesh;
                if (Preferences.Get("language", "fa") == "ar")
                    App.WebViewFormUrl = "https://race.example/Public/Liverahkeshdisplay_ar.aspx?rid=" + App.selectedrahkesh4online.id + qq;
                else
                    App.WebViewFormUrl = "https://race.example/Public/Liverahkeshdisplay.aspx?rid=" + App.selectedrahkesh4online.id + qq;
                await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);



            }
            catch
            {
                MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["try_again"]); return;
            }
        }

        /// <summary>
        /// Switches to the result tab, index 0.
        /// </summary>
        private void btnResult_Clicked(object sender, EventArgs e)
        {
            changeTAB(0);
        }
        /// <summary>
        /// Accepts indexes 0 to 2 and ignores a repeat of the active tab or any value outside that
        /// range. It first resets every tab button and hides every panel, then highlights and shows
        /// the panel for index 0 or 1.
        /// </summary>
        void changeTAB(int iiTab) 
        {
            // Comparing against LocalTab before storing it skips the redraw when the user taps the
            // tab that is already active.
            if (iiTab == LocalTab) return;
            if (iiTab < 0 || iiTab > 2) return;

            LocalTab = iiTab;
            btnResult.TextColor = Color.Black;
            tabtitlerun.BackgroundColor = Color.LightGray;
            tabResult.IsVisible = false;
            btnInfo.TextColor = Color.Black;
            tabtitlenext.BackgroundColor = Color.LightGray;
            tabInfo.IsVisible = false;
            // tabtitleend is reset to WhiteSmoke rather than LightGray, and tabMorabian is hidden
            // along with the other panels.
            tabtitleend.BackgroundColor = Color.WhiteSmoke;
            tabMorabian.IsVisible = false;



            if (LocalTab == 0) { 
                btnResult.TextColor = Color.White;
                tabtitlerun.BackgroundColor = Color.DarkBlue;
                tabResult.IsVisible = true; 
            }

            if (LocalTab == 1)
            {
                btnInfo.TextColor = Color.White;
                tabtitlenext.BackgroundColor = Color.DarkBlue;
                tabInfo.IsVisible = true;
            }

        }

        private async void grViewMap_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ViewOnlineRaceMap(), App.animationTF);
        }


        /// <summary>
        /// Tapping the label toggles the checkbox, so the label acts as part of it.
        /// </summary>
        private void cbxLabelClick_Tapped(object sender, EventArgs e)
        {
            cbxRefresh.IsChecked = !cbxRefresh.IsChecked;
        }

        /// <summary>
        /// Opens the detail popup for a tapped row. The row number is the first gesture
        /// recognizer's CommandParameter, given as 1-based text matching the rotbe set in
        /// LoadResult, so "3" selects raceonline[2]. Any exception, such as a sender that is not a
        /// StackLayout, a non-numeric parameter or a row past the end of the list, is swallowed and
        /// the popup stays closed.
        /// </summary>
        private async void itemClick_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) return;
                var stacklayout = (StackLayout)sender;
                var tap = (TapGestureRecognizer)stacklayout.GestureRecognizers[0];
                if (tap == null) return;
                string parameter = tap.CommandParameter.ToString();
                if (string.IsNullOrEmpty(parameter)) return;
                int row = int.Parse(parameter);
                if (row < 1) return;
                // The row is converted to 0-based here, and SelectedRow keeps this index for
                // TapimgPigeonPop and TapimgUserPop.
                row--;
                SelectedRow = row;
                lblPopRotbe.Text = (row + 1).ToString();
                imgPigeonPop.Source = raceonline?[row].pigeonimg;
                imgUserPop.Source = raceonline?[row].userimg;
                lblPopPigeonName.Text = raceonline?[row].pigeonname;
                lblPopMorabi.Text = raceonline?[row].username;
                lblPopPigeonPelakA.Text = raceonline?[row].sall;
                lblPopPigeonPelakB.Text = raceonline?[row].ringcountry;
                lblPopPigeonPelakC.Text = raceonline?[row].pelak;
                lblPopPigeonPelakD.Text = raceonline?[row].ringcolor;
                lblPopPigeonColor.Text = raceonline?[row].pigeoncolor;
                // Gender defaults to the unknown text. Only the exact names "gender0.png" and
                // "gender1.png", compared after lower-casing, switch it to female or male.
                lblPopPigeonGender.Text = Localization.Instance["unknow"];
                if (!string.IsNullOrEmpty(raceonline?[row].gender))
                {
                    if (MELVOTIX.Models.MyClass.vbLower((raceonline?[row].gender ?? "")) == "gender0.png") lblPopPigeonGender.Text = Localization.Instance["female"];
                    if (MELVOTIX.Models.MyClass.vbLower((raceonline?[row].gender ?? "")) == "gender1.png") lblPopPigeonGender.Text = Localization.Instance["male"];
                }
                lblPopMasafat.Text = raceonline?[row].kilometr + " " + Localization.Instance["km"];
                lblPopSpeedA.Text = raceonline?[row].speed + " " + Localization.Instance["in_meter_min"];
                lblPopSpeedB.Text = raceonline?[row].speed2 + " " + Localization.Instance["in_km_hour"];
                // When the language is not "fa" and the mobile number does not start with "07",
                // the end date is converted to Gregorian before display. Otherwise enddate and
                // endtime are shown as stored, and for "07" numbers those are the values already
                // shifted in LoadResult.
                if (Preferences.Get("language", "fa") != "fa" && !MyClass.vbStartsWith(App.Mobile, "07"))
                {
                    var endDateTime = MELVOTIX.Models.MyClass.ConvertToGregorianDate(raceonline?[row].enddate ?? "") + " " + raceonline?[row].endtime;
                    if (MELVOTIX.Models.MyClass.vbStartsWith(App.Mobile, "07")) endDateTime = MyClass.SubtractMinutes(endDateTime, App.defiqtime);
                    lblPopDatetime.Text = endDateTime;
                }
                else lblPopDatetime.Text = raceonline?[row].enddate + " " + raceonline?[row].endtime;
                // boxDOD is shown together with the popup and hidden again by both close handlers.
                // The popup container fades in over 50 ms first, then the frame over 300 ms.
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
        /// Reverses the opening order: it fades out the frame, then the container, and then hides
        /// both the popup and boxDOD.
        /// </summary>
        private async void btnPopClose_Clicked(object sender, EventArgs e)
        {
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD.IsVisible = false;
        }

        /// <summary>
        /// Runs the same closing sequence as btnPopClose_Clicked, triggered by a tap gesture.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD.IsVisible = false;
        }

        /// <summary>
        /// Opens the full pigeon image for SelectedRow only when that row exists and its pigeonimg
        /// is non-empty and contains ".jpg" in any case; otherwise it shows the pgn_ax_emt toast.
        /// The title and source are passed through App fields that AxView reads.
        /// </summary>
        private async void TapimgPigeonPop(object sender, EventArgs e)
        {
            if (SelectedRow < 0) { MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]); return; }
            if (string.IsNullOrEmpty(raceonline?[SelectedRow].pigeonimg)) { MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]); return; }
            if (!(MELVOTIX.Models.MyClass.vbLower(raceonline?[SelectedRow].pigeonimg ?? "").ToLower().Contains(".jpg"))) { MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]); return; }
            App.ImgAxTitle = (raceonline?[SelectedRow].pigeonname ?? "");
            App.ImgAxSource = raceonline?[SelectedRow].pigeonimg;
            await Navigation.PushModalAsync(new AxView(), App.animationTF);
        }

        /// <summary>
        /// Applies the same checks and hand-off to the user image, with usr_ax_emt as the message.
        /// </summary>
        private async void TapimgUserPop(object sender, EventArgs e)
        {
            if (SelectedRow < 0) { MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["usr_ax_emt"]); return; }
            if (string.IsNullOrEmpty(raceonline?[SelectedRow].userimg)) { MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["usr_ax_emt"]); return; }
            if (!(MELVOTIX.Models.MyClass.vbLower(raceonline?[SelectedRow].userimg ?? "").ToLower().Contains(".jpg"))) { MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["usr_ax_emt"]); return; }
            App.ImgAxTitle = (raceonline?[SelectedRow].username ?? "");
            App.ImgAxSource = raceonline?[SelectedRow].userimg;
            await Navigation.PushModalAsync(new AxView(), App.animationTF);

        }

        /// <summary>
        /// Refuses deletion while vaziat is 1 or when there is no internet, asks for confirmation,
        /// then posts "deleterahkesh". ai1 is shown and part_view hidden during the request, and
        /// the line after the catch restores them, including when the request throws. Only a reply
        /// starting with "true,delete" counts as success and closes this page.
        /// </summary>
        private async void buttonDelete_Clicked(object sender, EventArgs e)
        {
            if (App.selectedrahkesh4online.vaziat == 1)
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["de_rks_art_111"] + Environment.NewLine + Localization.Instance["de_rks_art_222"], Localization.Instance["ok"]); return;
            }
            if (!MELVOTIX.Models.MyClass.INTERNET()) { MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["no_internet"]); return; };
            try
            {
                bool IsValid = await DisplayAlert(Localization.Instance["del_rahkesh"], Localization.Instance["q_del_rah_sur"], Localization.Instance["yes"], Localization.Instance["no"]);
                if (IsValid == false) return;

                ai1.IsVisible = true; part_view.IsVisible = false;
                var Res = await MyClass.SendRequestPostAsync(new Models.Req { req = "deleterahkesh", v0 = App.selectedrahkesh4online.id + "" });
                ai1.IsVisible = false; part_view.IsVisible = true;
                if (MELVOTIX.Models.MyClass.vbStartsWith(Res, "true,delete"))
                {
                    MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["del_rahkesh"] + Environment.NewLine + Localization.Instance["complete"]);
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["del_rahkesh_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
            catch
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["del_rahkesh_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
            ai1.IsVisible = false; part_view.IsVisible = true;


        }

        /// <summary>
        /// The start GPS point can be chosen only while vaziat is 0. App.RahkeshMapFor carries the
        /// localized mabda text, so RahkeshMap knows which point is being set.
        /// </summary>
        private async void buttonLocationA_Clicked(object sender, EventArgs e)
        {
            if (App.selectedrahkesh4online.vaziat != 0)
            { await DisplayAlert(Localization.Instance["error"], Localization.Instance["cant_chg_gps"] + Environment.NewLine + Localization.Instance["chg_gps_oly_at_fst"], Localization.Instance["ok"]); return; }

            App.RahkeshMapFor = Localization.Instance["mabda"];
            await Navigation.PushModalAsync(new RahkeshMap(), App.animationTF);
        }

        /// <summary>
        /// Works like buttonLocationA_Clicked, for the maghsad point.
        /// </summary>
        private async void buttonLocationB_Clicked(object sender, EventArgs e)
        {
            if (App.selectedrahkesh4online.vaziat != 0)
            { await DisplayAlert(Localization.Instance["error"], Localization.Instance["cant_chg_gps"] + Environment.NewLine + Localization.Instance["chg_gps_oly_at_fst"], Localization.Instance["ok"]); return; }

            App.RahkeshMapFor = Localization.Instance["maghsad"];
            await Navigation.PushModalAsync(new RahkeshMap(), App.animationTF);
        }

        private async void buttonEdit_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new EditRahkesh(), App.animationTF);
        }

        /// <summary>
        /// Requires internet, plus start and f_end coordinates of at least 3 characters each, with
        /// null counted as empty. The start point is checked first, so only the first missing point
        /// is reported.
        /// </summary>
        private async void buttonMasir_Clicked(object sender, EventArgs e)
        {
            if (!MELVOTIX.Models.MyClass.INTERNET()) { MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["no_internet"]); return; }

            if ((App.selectedrahkesh4online.startlat ?? "").Length < 3 || (App.selectedrahkesh4online.startlng ?? "").Length < 3)
            { await DisplayAlert(Localization.Instance["error"], Localization.Instance["mbda_gps_not_selected"] + Environment.NewLine + Localization.Instance["mabda_try_again"], Localization.Instance["ok"]); return; }

            if ((App.selectedrahkesh4online.f_endlat ?? "").Length < 3 || (App.selectedrahkesh4online.f_endlng ?? "").Length < 3)
            { await DisplayAlert(Localization.Instance["error"], Localization.Instance["maghsad_gps_not_selected"] + Environment.NewLine + Localization.Instance["maghsad_try_again"], Localization.Instance["ok"]); return; }

            await Navigation.PushModalAsync(new ViewOnlineRahkeshMap(), App.animationTF);
        }

        /// <summary>
        /// Requires only the f_end coordinates, each at least 3 characters long, before opening
        /// PigeonRahkesh.
        /// </summary>
        private async void buttonPigeons_Clicked(object sender, EventArgs e)
        {
            if ((App.selectedrahkesh4online.f_endlat ?? "").Length < 3 || (App.selectedrahkesh4online.f_endlng ?? "").Length < 3)
            { await DisplayAlert(Localization.Instance["error"], Localization.Instance["at_fst_set_maghsad_gps"], Localization.Instance["ok"]); return; }
            await Navigation.PushModalAsync(new PigeonRahkesh(), App.animationTF);
        }

        /// <summary>
        /// Allowed only while vaziat is 1. It follows the same confirm, busy-indicator and restore
        /// pattern as delete, with "true,end" as the success prefix.
        /// </summary>
        private async void buttonEnd_Clicked(object sender, EventArgs e)
        {
            if (App.selectedrahkesh4online.vaziat != 1)
            { await DisplayAlert(Localization.Instance["error"], Localization.Instance["cant_set_end_rks"] + Environment.NewLine + Localization.Instance["end_oly_str_ed_rks"], Localization.Instance["ok"]); return; }
            if (!MELVOTIX.Models.MyClass.INTERNET()) { MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["no_internet"]); return; };
            try
            {
                bool IsValid = await DisplayAlert(Localization.Instance["end_rahkesh"], Localization.Instance["qq_end_rks"], Localization.Instance["yes"], Localization.Instance["no"]);
                if (IsValid == false) return;

                ai1.IsVisible = true; part_view.IsVisible = false;
                var Res = await MyClass.SendRequestPostAsync(new Models.Req { req = "endrahkesh", v0 = App.selectedrahkesh4online.id + "" });
                ai1.IsVisible = false; part_view.IsVisible = true;
                if (MELVOTIX.Models.MyClass.vbStartsWith(Res, "true,end"))
                {
                    MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["end_rahkesh"] + Environment.NewLine + Localization.Instance["complete"]);
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["end_rks_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
            catch
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["end_rks_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
            ai1.IsVisible = false; part_view.IsVisible = true;
        }

        /// <summary>
        /// Allowed only while vaziat is 0. Besides the "true,start" success case, a reply starting
        /// with "false,gps" gets its own mab_mag_gps_err message, and any other reply or an
        /// exception shows the generic start error.
        /// </summary>
        private async void buttonBegin_Clicked(object sender, EventArgs e)
        {
            if (App.selectedrahkesh4online.vaziat != 0)
            { await DisplayAlert(Localization.Instance["error"], Localization.Instance["cant_start"] + Environment.NewLine + Localization.Instance["rks_started_bef"], Localization.Instance["ok"]); return; }
            if (!MELVOTIX.Models.MyClass.INTERNET()) { MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["no_internet"]); return; };
            try
            {
                bool IsValid = await DisplayAlert(Localization.Instance["start_rahkesh"], Localization.Instance["qq_start_rahkesh"], Localization.Instance["yes"], Localization.Instance["no"]);
                if (IsValid == false) return;

                ai1.IsVisible = true; part_view.IsVisible = false;
                var Res = await MyClass.SendRequestPostAsync(new Models.Req { req = "startrahkesh", v0 = App.selectedrahkesh4online.id + "" });
                ai1.IsVisible = false; part_view.IsVisible = true;
                if (MELVOTIX.Models.MyClass.vbStartsWith(Res, "true,start"))
                {
                    MELVOTIX.Models.MyClass.ShowToast(Localization.Instance["start_rahkesh"] + Environment.NewLine + Localization.Instance["complete"]);
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else if (MELVOTIX.Models.MyClass.vbStartsWith(Res, "false,gps"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["mab_mag_gps_err"], Localization.Instance["ok"]);
                }
                else
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["start_rks_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
            catch
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["start_rks_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
            ai1.IsVisible = false; part_view.IsVisible = true;
        }

    }
}

/*
 * Shows one online race group held in App.selectedmajma4online across three tabs: results, info
 * and a per-user list. Info and user-list data are JSON lists read first from the local text
 * store, keyed by request name, group id and App.SelectedYear. The user list is also fetched from
 * the server, and that reply is saved under the same key when it differs from the cached copy.
 * Tapping a result row fills a popup from raceonline and records SelectedRow for the image taps.
 * Other taps store values in static App fields and then push a page modally, and pull-to-refresh
 * reloads whichever tab LocalTab names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MELVOTIX.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MELVOTIX;

public partial class ViewOnlineMajma : ContentPage
{
    /// <summary>
    /// Fills the info tab from the cached "majmainfo" reply only, with no server call, and returns
    /// 1 when a non-empty list was bound or 0 when nothing was shown.
    /// </summary>
    private async Task<int> LoadCachedInfo()
    {
        Req req = new Req();
        req.req = "majmainfo";
        req.v0 = App.selectedmajma4online.id.ToString();
        // The key is the parts joined with no separator, so group id 12 gives "majmainfo12"
        // followed by the SelectedYear text; LoadMaghamMorabian builds its key the same way.
        string ssReqKey = req.req + req.v0 + App.SelectedYear;
        string s = string.Empty;
        // MyDataInfo stays set after this call; LoadMaghamMorabian reads it later to decide
        // whether to show its loading panel.
        MyDataInfo = await App.Database.GetTextByIdAsync(ssReqKey);
        if (MyDataInfo == null) return 0;
        s = MyDataInfo.Content;
        if (MyClass.vbLength(s) == 0) return 0;
        // A stored reply that begins with App.ErrorOfSendRequest is ignored and the method falls
        // through to return 0.
        if (!MyClass.vbStartsWith(s, App.ErrorOfSendRequest))
        {
            try
            {
                raceinfo = System.Text.Json.JsonSerializer.Deserialize<List<RaceInfoType>>(s);
                if (raceinfo.Count > 0)
                {
                    // Every club logo gets the same square size, scaled from 30 by MyClass.DSW.
                    int logoSize = MyClass.DSW(30);
                    List<Models.ImageModel> logos = new List<Models.ImageModel>();
                    string clubNames = "";
                    string raceTitles = "";
                    string destinations = "";
                    int userCount = 0;
                    int pigeonCount = 0;
                    // Text fields from all entries are joined one per line, the user and pigeon
                    // counts are summed, and each entry adds one logo. For example, entries with
                    // clubname A and B give "A" and "B" on two lines.
                    for (int x = 0; x < raceinfo.Count; x++)
                    {
                        if (x > 0)
                        {
                            clubNames = clubNames + Environment.NewLine;
                            raceTitles = raceTitles + Environment.NewLine;
                            destinations = destinations + Environment.NewLine;
                        }
                        clubNames = clubNames + raceinfo[x].clubname;
                        raceTitles = raceTitles + raceinfo[x].onvanmosabeghe;
                        destinations = destinations + raceinfo[x].maghsad;
                        userCount = userCount + raceinfo[x].usercount;
                        pigeonCount = pigeonCount + raceinfo[x].pcount;
                        logos.Add(new Models.ImageModel { ImageUrl = raceinfo[x].clublogo, ImageWidth = logoSize, ImageHeight = logoSize });
                    }
                    clvax.ItemsSource = logos.ToList();
                    lblState.Text = App.selectedmajma4online.name;
                    lblClub.Text = clubNames;
                    lblRace.Text = raceTitles;
                    // The origin, distance, status and map values come only from the first entry,
                    // while the destinations list every entry.
                    lblFrom.Text = raceinfo[0].mabda;
                    lblTo.Text = destinations;
                    // With 2 entries whose usercount is 3 and 5 and whose pcount is 10 and 20,
                    // this gives "2" followed directly by the bashgah text, then "  ,  8 " and the
                    // user text, then "  ,  30 " and the pigeon1 text. No space comes before the
                    // bashgah text.
                    lblCount.Text = raceinfo.Count.ToString() + Localization.Instance["bashgah"] + "  ,  " + userCount.ToString() + " " + Localization.Instance["user"] + "  ,  " + pigeonCount.ToString() + " " + Localization.Instance["pigeon1"];
                    lblDistance.Text = raceinfo[0].kilometr + " " + Localization.Instance["km"];
                    // These App-wide fields hold the first entry's route and GPS data so that
                    // other pages can read them once this one has loaded.
                    App.onlinemap_from = raceinfo[0].mabda;
                    App.onlinemap_to = raceinfo[0].maghsad;
                    App.onlinemap_lat1 = raceinfo[0].racingstartlat;
                    App.onlinemap_lng1 = raceinfo[0].racingstartlng;
                    App.onlinemap_allgps = raceinfo[0].allgps;
                    // A vaziat of 0, 1 or 2 selects a localized status text, and any other value
                    // shows "...".
                    if (raceinfo[0].vaziat == 0)
                    {
                        lblVaziatR.Text = Localization.Instance["status_maj_not_str_ed"];
                    }
                    else if (raceinfo[0].vaziat == 1)
                    {
                        lblVaziatR.Text = Localization.Instance["maj_is_run_ing"];
                    }
                    else if (raceinfo[0].vaziat == 2)
                    {
                        lblVaziatR.Text = Localization.Instance["status_maj_is_fin_ed"];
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
                // A JSON failure is only written to the console; the labels keep their earlier
                // text and the method returns 0.
                Console.WriteLine(ex.Message);
            }
        }
        return 0;
    }

    /// <summary>
    /// Switches to tab 1 first and then loads its data, so LocalTab already names the info tab when
    /// LoadInfo runs.
    /// </summary>
    private async void btnInfo_Clicked(object sender, EventArgs e)
    {
        await changeTAB(1);
        await LoadInfo();
    }

    private async void btnMorabian_Clicked(object sender, EventArgs e)
    {
        await changeTAB(2);
        await LoadMaghamMorabian();
    }

    /// <summary>
    /// The results tab only switches view; nothing is reloaded here.
    /// </summary>
    private async void btnResult_Clicked(object sender, EventArgs e)
    {
        await changeTAB(0);
    }

    private async void grViewMap_Tapped(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new ViewOnlineMajmaMap(), App.animationTF);
    }

    private void cbxLabelClick_Tapped(object sender, EventArgs e)
    {
        // Tapping the label toggles the checkbox, so the label behaves like part of the box.
        cbxRefresh.IsChecked = !cbxRefresh.IsChecked;
    }

    /// <summary>
    /// Opens the detail popup for a tapped result row. The row number travels as a 1-based string
    /// in the CommandParameter of the StackLayout's first gesture recognizer.
    /// </summary>
    private async void itemClick_Tapped(object sender, EventArgs e)
    {
        try
        {
            if (sender == null) return;
            // Any failure in the handler, such as a sender that is not a StackLayout, a parameter
            // that is not a number or a row past the end of raceonline, is caught below and the
            // popup simply does not open.
            TapGestureRecognizer tap = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
            if (tap == null) return;
            string parameter = tap.CommandParameter.ToString();
            if (string.IsNullOrEmpty(parameter)) return;
            int row = int.Parse(parameter);
            if (row < 1) return;
            // Converts the number to a zero-based index: a parameter of "4" gives row 3, the rank
            // label shows "4", and raceonline[3] fills the popup.
            row -= 1;
            // SelectedRow is what TapimgPigeonPop and TapimgUserPop read afterwards to choose the
            // image to enlarge.
            SelectedRow = row;
            // The first three places use the localized texts no111, no222 and no333; later places
            // show the plain 1-based number.
            if (row == 0)
            {
                lblPopRotbe.Text = Localization.Instance["no111"];
            }
            else if (row == 1)
            {
                lblPopRotbe.Text = Localization.Instance["no222"];
            }
            else if (row == 2)
            {
                lblPopRotbe.Text = Localization.Instance["no333"];
            }
            else
            {
                lblPopRotbe.Text = (row + 1).ToString();
            }
            imgPigeonPop.Source = raceonline[row].pigeonimg;
            imgUserPop.Source = raceonline[row].userimg;
            lblPopPigeonName.Text = raceonline[row].pigeonname;
            lblPopMorabi.Text = raceonline[row].username;
            lblPopBashgah.Text = raceonline[row].clubname;
            lblPopPigeonPelakA.Text = raceonline[row].sall;
            lblPopPigeonPelakB.Text = raceonline[row].ringcountry;
            lblPopPigeonPelakC.Text = raceonline[row].pelak;
            lblPopPigeonPelakD.Text = raceonline[row].ringcolor;
            lblPopPigeonColor.Text = raceonline[row].pigeoncolor;
            // The gender label starts as unknow and keeps it when gender is empty, or when the
            // language is not fa, ar or en and the value is not one of the two known file names.
            lblPopPigeonGender.Text = Localization.Instance["unknow"];
            string lang = Xamarin.Essentials.Preferences.Get("language", "fa");
            if (!string.IsNullOrEmpty(raceonline[row].gender))
            {
                // The gender field holds an image file name, compared case-insensitively:
                // gender0.png shows female and gender1.png shows male. Any other non-empty value
                // shows entry 3 of the gender list for the current language.
                if (raceonline[row].gender.ToLower() == "gender0.png")
                {
                    lblPopPigeonGender.Text = Localization.Instance["female"];
                }
                else if (raceonline[row].gender.ToLower() == "gender1.png")
                {
                    lblPopPigeonGender.Text = Localization.Instance["male"];
                }
                else
                {
                    if (lang == "fa")
                    {
                        lblPopPigeonGender.Text = App.ListGenderFA[3];
                    }
                    else if (lang == "ar")
                    {
                        lblPopPigeonGender.Text = App.ListGenderAR[3];
                    }
                    else if (lang == "en")
                    {
                        lblPopPigeonGender.Text = App.ListGenderEN[3];
                    }
                }
            }
            lblPopMasafat.Text = raceonline[row].kilometr + " " + Localization.Instance["km"];
            lblPopParvaz.Text = raceonline[row].timerace;
            lblPopSpeedA.Text = raceonline[row].speed + " " + Localization.Instance["in_meter_min"];
            lblPopSpeedB.Text = raceonline[row].speed2 + " " + Localization.Instance["in_km_hour"];
            // Outside the fa language, or when App.Mobile starts with "07", the end date goes
            // through MyClass.ConvertToGregorianDate. For "07" numbers, App.defiqtime minutes are
            // also subtracted. Otherwise the stored date and time are shown unchanged.
            if (lang != "fa" || MyClass.vbStartsWith(App.Mobile, "07"))
            {
                string endDateTime = MyClass.ConvertToGregorianDate(raceonline[row].enddate) + " " + raceonline[row].endtime;
                if (MyClass.vbStartsWith(App.Mobile, "07"))
                {
                    endDateTime = MyClass.SubtractMinutes(endDateTime, App.defiqtime);
                }
                lblPopDatetime.Text = endDateTime;
            }
            else
            {
                lblPopDatetime.Text = raceonline[row].enddate + " " + raceonline[row].endtime;
            }
            // A device value longer than 5 characters shows the by_renletix text; anything
            // shorter, including empty, shows by_old_way.
            if (MyClass.vbLength(raceonline[row].device) > 5)
            {
                lblPopSabt.Text = Localization.Instance["by_renletix"];
            }
            else
            {
                lblPopSabt.Text = Localization.Instance["by_old_way"];
            }
            // The overlay and popup are made visible before the fades, so that the fades can be
            // seen; the popup fades in quickly and its frame fades in more slowly.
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
    /// Closes the popup in the reverse order: the frame fades out, then the popup, and only then
    /// are the popup and overlay hidden.
    /// </summary>
    private async void btnPopClose_Clicked(object sender, EventArgs e)
    {
        await popFrame.FadeTo(0, 300);
        await PigeonPopup.FadeTo(0, 50);
        PigeonPopup.IsVisible = false;
        boxDOD.IsVisible = false;
    }

    /// <summary>
    /// A tap outside the popup closes it exactly like the close button.
    /// </summary>
    private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        await popFrame.FadeTo(0, 300);
        await PigeonPopup.FadeTo(0, 50);
        PigeonPopup.IsVisible = false;
        boxDOD.IsVisible = false;
    }

    /// <summary>
    /// Opens the pigeon image full-size only when a row is selected and its pigeonimg contains
    /// ".jpg" in any letter case; otherwise it shows the pgn_ax_emt toast.
    /// </summary>
    private async void TapimgPigeonPop(object sender, EventArgs e)
    {
        if (SelectedRow < 0)
        {
            MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
        }
        else if (string.IsNullOrEmpty(raceonline[SelectedRow].pigeonimg))
        {
            MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
        }
        else if (!raceonline[SelectedRow].pigeonimg.ToLower().Contains(".jpg"))
        {
            MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
        }
        else
        {
            // AxView gets its title and image through these App fields, so they are set before the
            // page is pushed.
            App.ImgAxTitle = raceonline[SelectedRow].pigeonname;
            App.ImgAxSource = raceonline[SelectedRow].pigeonimg;
            await Navigation.PushModalAsync(new AxView(), App.animationTF);
        }
    }

    /// <summary>
    /// Works like TapimgPigeonPop but uses the user image and name, and shows the usr_ax_emt toast
    /// when there is nothing to open.
    /// </summary>
    private async void TapimgUserPop(object sender, EventArgs e)
    {
        if (SelectedRow < 0)
        {
            MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
        }
        else if (string.IsNullOrEmpty(raceonline[SelectedRow].userimg))
        {
            MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
        }
        else if (!raceonline[SelectedRow].userimg.ToLower().Contains(".jpg"))
        {
            MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
        }
        else
        {
            App.ImgAxTitle = raceonline[SelectedRow].username;
            App.ImgAxSource = raceonline[SelectedRow].userimg;
            await Navigation.PushModalAsync(new AxView(), App.animationTF);
        }
    }

    /// <summary>
    /// Fetches the "majmauserrate" list from the server, fills clv2, and caches the reply. It
    /// always returns 0 and always hides sttab3 at the end.
    /// </summary>
    private async Task<int> LoadMaghamMorabian()
    {
        try
        {
            // The sttab3 panel stays visible only when MyDataInfo has no content and no user list
            // has been saved yet during this page's life.
            sttab3.IsVisible = true;
            if (MyDataInfo != null && MyClass.vbLength(MyDataInfo.Content) > 0)
            {
                sttab3.IsVisible = false;
            }
            if (MyDataMaghamBOOL)
            {
                sttab3.IsVisible = false;
            }
            Models.Req req = new Models.Req();
            req.req = "majmauserrate";
            req.v0 = App.selectedmajma4online.id.ToString();
            string ssReqKey = req.req + req.v0 + App.SelectedYear;
            string s = await MyClass.SendRequestPostAsync(req);
            if (!MyClass.vbStartsWith(s, App.ErrorOfSendRequest))
            {
                try
                {
                    raceusers = System.Text.Json.JsonSerializer.Deserialize<List<OnlineRaceUserType>>(s);
                    // Each item gets the page's layout values so the list template can bind to
                    // them. Rank comes from list order, so id and rotbe both become x + 1, and the
                    // last 5 characters of tell are masked into temptell.
                    for (int x = 0; x < raceusers.Count; x++)
                    {
                        raceusers[x].temptell = MyClass.MaskLast5(raceusers[x].tell);
                        raceusers[x].fontsize = fontsize;
                        raceusers[x].fontsize2 = fontsize2;
                        raceusers[x].frameedge = frameedge;
                        raceusers[x].framemargin = framemargin;
                        raceusers[x].textmargin = textmargin;
                        raceusers[x].col2padding = col2padding;
                        raceusers[x].height1 = height1;
                        raceusers[x].col1 = col1;
                        raceusers[x].col2 = col22;
                        raceusers[x].col3 = col33;
                        raceusers[x].id = (x + 1).ToString();
                        raceusers[x].rotbe = raceusers[x].id;
                        raceusers[x].numberpadding = numberpadding;
                        raceusers[x].medalmargin = medalmargin;
                        raceusers[x].cupwidth = cupwidth;
                        // Ranks 1 to 3 show cup1.png, cup2.png or cup3.png instead of a number;
                        // from rank 4 on the number is shown and no cup.
                        if (x == 0)
                        {
                            raceusers[x].cupimg = "cup1.png";
                            raceusers[x].showcup = true;
                            raceusers[x].shownumber = false;
                        }
                        else if (x == 1)
                        {
                            raceusers[x].cupimg = "cup2.png";
                            raceusers[x].showcup = true;
                            raceusers[x].shownumber = false;
                        }
                        else if (x == 2)
                        {
                            raceusers[x].cupimg = "cup3.png";
                            raceusers[x].showcup = true;
                            raceusers[x].shownumber = false;
                        }
                        else
                        {
                            raceusers[x].cupimg = "";
                            raceusers[x].showcup = false;
                            raceusers[x].shownumber = true;
                        }
                        // Any profile image that is empty or does not contain ".jpg" is replaced
                        // with the default xprofile.png.
                        if (string.IsNullOrEmpty(raceusers[x].img))
                        {
                            raceusers[x].img = "xprofile.png";
                        }
                        else if (!raceusers[x].img.ToLower().Contains(".jpg"))
                        {
                            raceusers[x].img = "xprofile.png";
                        }
                    }
                    bool ss = false;
                    // When the reply text is identical to the cached copy loaded by
                    // LoadCachedMaghamMorabian, the list already bound from the cache is kept and
                    // nothing is saved.
                    if (MyDataMagham != null && MyDataMagham.Content == s)
                    {
                        ss = true;
                    }
                    if (!ss)
                    {
                        clv2.ItemsSource = raceusers.ToList();
                        // An empty list is still bound, but only a non-empty reply is saved to the
                        // cache and sets MyDataMaghamBOOL.
                        if (raceusers.Count > 0)
                        {
                            await App.Database.SaveOrUpdateTextAsync(ssReqKey, s);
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
        // Reached after success, a server error reply or a caught exception alike, so the loading
        // panel never stays on screen.
        sttab3.IsVisible = false;
        return 0;
    }

    /// <summary>
    /// Binds the cached "majmauserrate" reply to clv2 with the same item setup as
    /// LoadMaghamMorabian. It returns 1 when bound and 0 when there is no cache, an empty cache, an
    /// error reply or bad JSON.
    /// </summary>
    private async Task<int> LoadCachedMaghamMorabian()
    {
        try
        {

            Models.Req req = new Models.Req();
            req.req = "majmauserrate";
            req.v0 = App.selectedmajma4online.id.ToString();
            string ssReqKey = req.req + req.v0 + App.SelectedYear;
            string s = string.Empty;
            // Keeping the cached record in MyDataMagham lets LoadMaghamMorabian detect an
            // unchanged server reply and skip rebinding.
            MyDataMagham = await App.Database.GetTextByIdAsync(ssReqKey);
            if (MyDataMagham == null) return 0;
            s = MyDataMagham.Content;
            if (MyClass.vbLength(s) == 0) return 0;
            if (!MyClass.vbStartsWith(s, App.ErrorOfSendRequest))
            {
                try
                {
                    raceusers = System.Text.Json.JsonSerializer.Deserialize<List<OnlineRaceUserType>>(s);
                    for (int x = 0; x < raceusers.Count; x++)
                    {
                        raceusers[x].temptell = MyClass.MaskLast5(raceusers[x].tell);
                        raceusers[x].fontsize = fontsize;
                        raceusers[x].fontsize2 = fontsize2;
                        raceusers[x].frameedge = frameedge;
                        raceusers[x].framemargin = framemargin;
                        raceusers[x].textmargin = textmargin;
                        raceusers[x].col2padding = col2padding;
                        raceusers[x].height1 = height1;
                        raceusers[x].col1 = col1;
                        raceusers[x].col2 = col22;
                        raceusers[x].col3 = col33;
                        raceusers[x].id = (x + 1).ToString();
                        raceusers[x].rotbe = raceusers[x].id;
                        raceusers[x].numberpadding = numberpadding;
                        raceusers[x].medalmargin = medalmargin;
                        raceusers[x].cupwidth = cupwidth;
                        if (x == 0)
                        {
                            raceusers[x].cupimg = "cup1.png";
                            raceusers[x].showcup = true;
                            raceusers[x].shownumber = false;
                        }
                        else if (x == 1)
                        {
                            raceusers[x].cupimg = "cup2.png";
                            raceusers[x].showcup = true;
                            raceusers[x].shownumber = false;
                        }
                        else if (x == 2)
                        {
                            raceusers[x].cupimg = "cup3.png";
                            raceusers[x].showcup = true;
                            raceusers[x].shownumber = false;
                        }
                        else
                        {
                            raceusers[x].cupimg = "";
                            raceusers[x].showcup = false;
                            raceusers[x].shownumber = true;
                        }
                        if (string.IsNullOrEmpty(raceusers[x].img))
                        {
                            raceusers[x].img = "xprofile.png";
                        }
                        else if (!raceusers[x].img.ToLower().Contains(".jpg"))
                        {
                            raceusers[x].img = "xprofile.png";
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
        catch
        {

        }
        return 0;
    }

    /// <summary>
    /// Opens the pigeon list for the tapped user. The 1-based row in the CommandParameter selects
    /// raceusers[row - 1], and any failure ends the handler silently.
    /// </summary>
    private async void itemClickMaghameMorabian_Tapped(object sender, EventArgs e)
    {
        try
        {
            if (sender == null) return;
            TapGestureRecognizer tap = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
            if (tap == null) return;
            string parameter = tap.CommandParameter.ToString();
            if (string.IsNullOrEmpty(parameter)) return;
            int row = int.Parse(parameter);
            if (row < 1) return;
            row -= 1;
            // ViewOnlineRacePigeon gets its request name, group id, phone and two-line title
            // through these App fields, so they are set before the push.
            App.rUserPigeonReq = "majmaonline4user";
            App.rUserPigeonId = App.selectedmajma4online.id;
            App.rUserPigeonTell = raceusers[row].tell;
            App.rUserPigeonTitle = (Localization.Instance["majma"] + " " + App.selectedmajma4online.name) + Environment.NewLine + (Localization.Instance["pigeons"] + " " + raceusers[row].name);
            await Navigation.PushModalAsync(new ViewOnlineRacePigeon(), App.animationTF);
        }
        catch
        {

        }
    }

    private async void grViewDavar_Tapped(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new ViewOnlineMajmaDavar(), App.animationTF);
    }

    private async void grViewUser_Tapped(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new ViewOnlineMajmaUser(), App.animationTF);
    }

    /// <summary>
    /// Hides the content and shows the ai1 indicator. After a 50 ms pause it scrolls clv1 to its
    /// last item and the outer scroll view to the height of part_view, then shows the content
    /// again.
    /// </summary>
    private async void xLabelDown_Tapped(object sender, EventArgs e)
    {
        ai1.IsVisible = true;
        part_retry.IsVisible = false;
        part_view.IsVisible = false;
        await Task.Delay(50);
        try
        {
            await ScrollToEndAsync();
            await xpart_view.ScrollToAsync(0, part_view.Height, false);
        }
        catch { }
        ai1.IsVisible = false;
        part_view.IsVisible = true;
    }

    /// <summary>
    /// Runs the scroll on the main thread. With an empty or null item source, the failure is caught
    /// inside the queued action.
    /// </summary>
    private async Task ScrollToEndAsync()
    {
        Device.BeginInvokeOnMainThread(() =>
        {
            try
            {
                clv1.ScrollTo(clv1.ItemsSource.Cast<object>().LastOrDefault(), null, ScrollToPosition.End, false);
            }
            catch { }
        });
    }

    /// <summary>
    /// Same sequence as xLabelDown_Tapped, but scrolls clv1 to its first item and the outer scroll
    /// view to the top.
    /// </summary>
    private async void xLabelUp_Tapped(object sender, EventArgs e)
    {
        ai1.IsVisible = true;
        part_retry.IsVisible = false;
        part_view.IsVisible = false;
        await Task.Delay(50);
        try
        {
            await ScrollToStartAsync();
            await xpart_view.ScrollToAsync(0, 0, false);
        }
        catch { }
        ai1.IsVisible = false;
        part_view.IsVisible = true;
    }

    private async Task ScrollToStartAsync()
    {
        Device.BeginInvokeOnMainThread(() =>
        {
            try
            {
                clv1.ScrollTo(clv1.ItemsSource.Cast<object>().FirstOrDefault(), null, ScrollToPosition.Start, false);
            }
            catch { }
        });
    }

    /// <summary>
    /// Same sequence as the other scroll labels, but only clv1 is moved and the outer scroll view
    /// stays where it is.
    /// </summary>
    private async void xLabelMiddle_Tapped(object sender, EventArgs e)
    {
        ai1.IsVisible = true;
        part_retry.IsVisible = false;
        part_view.IsVisible = false;
        await Task.Delay(50);
        try
        {
            await ScrollToMiddleAsync();
        }
        catch { }
        ai1.IsVisible = false;
        part_view.IsVisible = true;
    }

    private async Task ScrollToMiddleAsync()
    {
        Device.BeginInvokeOnMainThread(() =>
        {
            try
            {
                // Centres the item at index count / 2, so 7 items centre index 3 and 8 items
                // centre index 4.
                clv1.ScrollTo(clv1.ItemsSource.Cast<object>().ElementAt(clv1.ItemsSource.Cast<object>().Count() / 2), null, ScrollToPosition.Center, false);
            }
            catch { }
        });
    }

    /// <summary>
    /// Reacts only to SelectedItem changes. When a user made the choice and either the timer has
    /// ticked or the race vaziat is not 1, it shows sttab1 and sets RefreshAgain; no loading
    /// happens here.
    /// </summary>
    private void pikPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "SelectedItem")
        {
            if (IsUserSelected && (TimerTicked || App.selectedmajma4online.vaziat != 1))
            {
                sttab1.IsVisible = true;
                RefreshAgain = true;
                Console.WriteLine("SelectedItem");
            }
        }
    }

    private async void btnSamane_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Every request gets a fresh 20-character random key, along with the app version after
            // from=android.
            string extraURL = "&from=android" + App.Version + "&key=" + MyClass.RandomString20();
            App.WebViewFormTitle = Localization.Instance["majma"] + " " + App.selectedmajma4online.name;
            // An ar language setting opens the _ar page; every other language uses the default
            // page, and both pass the group id.
            if (Xamarin.Essentials.Preferences.Get("language", "fa") == "ar")
            {
                App.WebViewFormUrl = "https://race.example/Public/majma_show_ar.aspx?id=" + App.selectedmajma4online.id.ToString() + extraURL;
            }
            else
            {
                App.WebViewFormUrl = "https://race.example/Public/majma_show.aspx?id=" + App.selectedmajma4online.id.ToString() + extraURL;
            }
            await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
        }
        catch
        {
            MyClass.ShowToast(Localization.Instance["try_again"]);
        }
    }

    /// <summary>
    /// Reloads only tab 1 or tab 2; on any other tab the refresh just ends. IsRefreshing is cleared
    /// here because the refresh indicator keeps spinning until it is set to false.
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

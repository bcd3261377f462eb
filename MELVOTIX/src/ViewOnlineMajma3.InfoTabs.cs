/*
 * Fills the info and ranking tabs of the ViewOnlineMajma3 page and handles the taps on them.
 * LoadInfo and LoadMaghamMorabian post a request keyed by the selected item's id and deserialize
 * the JSON reply. They bind the result to labels or the clv2 list and save the raw reply in
 * App.Database under the key request name + id + App.SelectedYear. LoadCachedInfo and
 * LoadCachedMaghamMorabian read the same key back and set MyDataInfo and MyDataMagham, which the
 * live loaders compare against to skip rebinding an unchanged reply. Other handlers fill a pigeon
 * popup from raceonline, open detail, image, map and web pages through App static fields, and
 * scroll clv1.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MELVOTIX
{
    public partial class ViewOnlineMajma3 : ContentPage
    {
        /// <summary>
        /// Fetches fresh info for the selected item and, when the reply differs from the cached
        /// copy, rebinds the info labels and saves the reply. The sttab2 indicator is shown only
        /// while nothing has been displayed yet: it is hidden at once if MyDataInfo already holds
        /// content or an earlier live load succeeded (MyDataInfoBOOL). Returns 0 in every case it
        /// reaches the end.
        /// </summary>
        async Task<int> LoadInfo()
        {
            sttab2.IsVisible = true;
            if (MyDataInfo != null && MyClass.vbLength(MyDataInfo.Content) > 0)
            {
                sttab2.IsVisible = false;
            }
            if (MyDataInfoBOOL == true)
            {
                sttab2.IsVisible = false;
            }
            Req s = new Req();
            s.req = "majmainfo";
            s.v0 = App.selectedmajma4online.id.ToString();
            // LoadCachedInfo must build exactly the same string to find this entry; for example,
            // id 12 gives "majmainfo12" followed by the App.SelectedYear text.
            string ssReqKey = s.req + s.v0 + App.SelectedYear;
            string x = await MyClass.SendRequestPostAsync(s);
            // A reply that starts with App.ErrorOfSendRequest marks a failed request; nothing is
            // parsed, the labels keep their current text and only the indicator is hidden.
            if (MyClass.vbStartsWith(x, App.ErrorOfSendRequest) == false)
            {
                try
                {
                    // raceinfo is a shared field, so it is replaced here even when the reply later
                    // proves unchanged and no label is rebound; a malformed reply throws here and
                    // is only logged by the catch below.
                    raceinfo = JsonSerializer.Deserialize<List<RaceInfoType>>(x);
                    bool IsCached = false;
                    if (MyDataInfo != null)
                    {
                        // An ordinal string match with the content read by LoadCachedInfo means
                        // the page already shows this data, so rebinding and re-saving are
                        // skipped.
                        if (MyDataInfo.Content == x)
                        {
                            IsCached = true;
                        }
                    }
                    if (IsCached == false)
                    {
                        // An empty list leaves the labels untouched, is not saved and does not set
                        // MyDataInfoBOOL.
                        if (raceinfo.Count > 0)
                        {
                            // Every logo gets the same width and height, both taken from
                            // MyClass.DSW(30).
                            int logoSize = MyClass.DSW(30);
                            List<ImageModel> logos = new List<ImageModel>();
                            string clubNames = "";
                            string raceTitles = "";
                            string destinations = "";
                            int userCount = 0;
                            int pigeonCount = 0;
                            // Builds one line per entry for club names, titles and destinations,
                            // and sums the users and pigeons; two entries with usercount 4 and 6
                            // give userCount 10, and clubNames becomes the first name, a newline,
                            // then the second name.
                            for (int i = 0; i < raceinfo.Count; i++)
                            {
                                if (i > 0)
                                {
                                    clubNames += Environment.NewLine;
                                    raceTitles += Environment.NewLine;
                                    destinations += Environment.NewLine;
                                }
                                clubNames += raceinfo[i].clubname;
                                raceTitles += raceinfo[i].onvanmosabeghe;
                                destinations += raceinfo[i].maghsad;
                                userCount += raceinfo[i].usercount;
                                pigeonCount += raceinfo[i].pcount;
                                logos.Add(new ImageModel { ImageUrl = raceinfo[i].clublogo, ImageWidth = logoSize, ImageHeight = logoSize });
                            }
                            clvax.ItemsSource = logos.ToList();
                            lblState.Text = App.selectedmajma4online.name;
                            lblClub.Text = clubNames;
                            lblRace.Text = raceTitles;
                            // The start point, distance, status and map values come from the first
                            // entry only; later entries add only to the joined labels and the
                            // totals.
                            lblFrom.Text = raceinfo[0].mabda;
                            lblTo.Text = destinations;
                            // For example, 3 entries, 10 users and 25 pigeons give "3 bashgah  ,
                            // 10 user  ,  25 pigeon1", with the localized words in place of the
                            // keys.
                            lblCount.Text = raceinfo.Count.ToString() + " " + Localization.Instance["bashgah"] + "  ,  " + userCount.ToString() + " " + Localization.Instance["user"] + "  ,  " + pigeonCount.ToString() + " " + Localization.Instance["pigeon1"];
                            lblDistance.Text = raceinfo[0].kilometr + " " + Localization.Instance["km"];
                            // Copies the first entry's route and GPS values into App static
                            // fields, which any page can read after this one is gone.
                            App.onlinemap_from = raceinfo[0].mabda;
                            App.onlinemap_to = raceinfo[0].maghsad;
                            App.onlinemap_lat1 = raceinfo[0].racingstartlat;
                            App.onlinemap_lng1 = raceinfo[0].racingstartlng;
                            App.onlinemap_allgps = raceinfo[0].allgps;
                            // vaziat 0, 1 and 2 each select a localized status text; any other
                            // value shows "...".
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
                            // Saved only after every label is set, so a reply that throws during
                            // binding is never stored; MyDataInfoBOOL then keeps the indicator
                            // hidden on later calls.
                            await App.Database.SaveOrUpdateTextAsync(ssReqKey, x);
                            MyDataInfoBOOL = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            // Reached after success, an error reply or a caught parse or binding exception alike.
            sttab2.IsVisible = false;
            return 0;
        }
        /// <summary>
        /// Rebuilds the info tab from the reply LoadInfo stored. Returns 1 once the labels are
        /// filled, and 0 when there is no entry, the content is empty, it starts with the error
        /// prefix, the list is empty or parsing fails. It also sets MyDataInfo, which LoadInfo uses
        /// both for its unchanged-reply check and to decide whether to show sttab2.
        /// </summary>
        async Task<int> LoadCachedInfo()
        {
            Req s = new Req();
            s.req = "majmainfo";
            s.v0 = App.selectedmajma4online.id.ToString();
            // Must match the key LoadInfo saves under, or no entry is found.
            string ssReqKey = s.req + s.v0 + App.SelectedYear;
            string x = string.Empty;
            MyDataInfo = await App.Database.GetTextByIdAsync(ssReqKey);
            if (MyDataInfo == null)
            {
                return 0;
            }
            else
            {
                x = MyDataInfo.Content;
            }
            if (MyClass.vbLength(x) == 0)
            {
                return 0;
            }
            if (MyClass.vbStartsWith(x, App.ErrorOfSendRequest) == false)
            {
                try
                {
                    raceinfo = JsonSerializer.Deserialize<List<RaceInfoType>>(x);
                    // The binding below mirrors LoadInfo step for step, so a change to the labels
                    // or App fields in one needs the same change in the other.
                    if (raceinfo.Count > 0)
                    {
                        int logoSize = MyClass.DSW(30);
                        List<ImageModel> logos = new List<ImageModel>();
                        string clubNames = "";
                        string raceTitles = "";
                        string destinations = "";
                        int userCount = 0;
                        int pigeonCount = 0;
                        for (int i = 0; i < raceinfo.Count; i++)
                        {
                            if (i > 0)
                            {
                                clubNames += Environment.NewLine;
                                raceTitles += Environment.NewLine;
                                destinations += Environment.NewLine;
                            }
                            clubNames += raceinfo[i].clubname;
                            raceTitles += raceinfo[i].onvanmosabeghe;
                            destinations += raceinfo[i].maghsad;
                            userCount += raceinfo[i].usercount;
                            pigeonCount += raceinfo[i].pcount;
                            logos.Add(new ImageModel { ImageUrl = raceinfo[i].clublogo, ImageWidth = logoSize, ImageHeight = logoSize });
                        }
                        clvax.ItemsSource = logos.ToList();
                        lblState.Text = App.selectedmajma4online.name;
                        lblClub.Text = clubNames;
                        lblRace.Text = raceTitles;
                        lblFrom.Text = raceinfo[0].mabda;
                        lblTo.Text = destinations;
                        lblCount.Text = raceinfo.Count.ToString() + " " + Localization.Instance["bashgah"] + "  ,  " + userCount.ToString() + " " + Localization.Instance["user"] + "  ,  " + pigeonCount.ToString() + " " + Localization.Instance["pigeon1"];
                        lblDistance.Text = raceinfo[0].kilometr + " " + Localization.Instance["km"];
                        App.onlinemap_from = raceinfo[0].mabda;
                        App.onlinemap_to = raceinfo[0].maghsad;
                        App.onlinemap_lat1 = raceinfo[0].racingstartlat;
                        App.onlinemap_lng1 = raceinfo[0].racingstartlng;
                        App.onlinemap_allgps = raceinfo[0].allgps;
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
                        // Returns 1 only after every label and App field has been set.
                        return 1;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return 0;
        }
        /// <summary>
        /// Switches to tab 1 before fetching, and the live load runs on every click even when
        /// cached data is already shown.
        /// </summary>
        private async void btnInfo_Clicked(object sender, EventArgs e)
        {
            await changeTAB(1);
            await LoadInfo();
        }
        /// <summary>
        /// Switches to tab 2, then runs the live ranking load.
        /// </summary>
        private async void btnMorabian_Clicked(object sender, EventArgs e)
        {
            await changeTAB(2);
            await LoadMaghamMorabian();
        }
        /// <summary>
        /// Tab 0 needs no load here, so it only switches.
        /// </summary>
        private async void btnResult_Clicked(object sender, EventArgs e)
        {
            await changeTAB(0);
        }
        private async void grViewMap_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ViewOnlineMajmaMap(), App.animationTF);
        }
        private async void grViewMap2_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ViewOnlineMajmaMap2(), App.animationTF);
        }
        /// <summary>
        /// Lets a tap on the label toggle cbxRefresh as if the checkbox itself were tapped.
        /// </summary>
        private void cbxLabelClick_Tapped(object sender, EventArgs e)
        {
            cbxRefresh.IsChecked = !cbxRefresh.IsChecked;
        }
        /// <summary>
        /// Opens the pigeon popup for a tapped row of raceonline. The row number arrives 1-based in
        /// the CommandParameter of the tapped Grid's first gesture recognizer, and values below 1
        /// are ignored. Any exception, such as a non-numeric parameter or a row past the end of
        /// raceonline, is swallowed before the popup is made visible.
        /// </summary>
        private async void itemClick_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }
                // The cast requires the sender to be a Grid whose first recognizer is a
                // TapGestureRecognizer; otherwise it throws and the catch ends the handler.
                TapGestureRecognizer tap = (TapGestureRecognizer)((Grid)sender).GestureRecognizers[0];
                if (tap == null)
                {
                    return;
                }
                string parameter = tap.CommandParameter.ToString();
                if (string.IsNullOrEmpty(parameter))
                {
                    return;
                }
                int row = int.Parse(parameter);
                if (row < 1)
                {
                    return;
                }
                // Converts to a 0-based index; parameter "4" gives row 3, which is kept in
                // SelectedRow for the image taps and shows "4" as the rank, while rows 0 to 2 show
                // localized keys instead.
                row -= 1;
                SelectedRow = row;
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
                // The default text stays when gender is empty, or when it is an unknown name and
                // the language is none of fa, ar and en.
                lblPopPigeonGender.Text = Localization.Instance["unknow"];
                string lang = Preferences.Get("language", "fa");
                if (string.IsNullOrEmpty(raceonline[row].gender) == false)
                {
                    // gender holds an image file name: "gender0.png" and "gender1.png", in any
                    // letter case, pick female and male, and any other name shows entry 3 of the
                    // gender list for the current language.
                    if (raceonline[row].gender.ToLower() == "gender0.png")
                    {
                        //ماده
                        lblPopPigeonGender.Text = Localization.Instance["female"];
                    }
                    else if (raceonline[row].gender.ToLower() == "gender1.png")
                    {
                        //نر
                        lblPopPigeonGender.Text = Localization.Instance["male"];
                    }
                    else if (lang == "fa")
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
                lblPopMasafat.Text = raceonline[row].kilometr + " " + Localization.Instance["km"];
                lblPopParvaz.Text = raceonline[row].timerace;
                lblPopSpeedA.Text = raceonline[row].speed + " " + Localization.Instance["in_meter_min"];
                lblPopSpeedB.Text = raceonline[row].speed2 + " " + Localization.Instance["in_km_hour"];
                // With language fa and App.Mobile not starting with "07", the stored enddate and
                // endtime are shown as they are. Otherwise the date goes through
                // ConvertToGregorianDate, and for "07" numbers App.defiqtime minutes are also
                // taken off with SubtractMinutes.
                if (lang == "fa" && !MyClass.vbStartsWith(App.Mobile, "07"))
                {
                    lblPopDatetime.Text = raceonline[row].enddate + " " + raceonline[row].endtime;
                }
                else
                {
                    string endDateTime = MyClass.ConvertToGregorianDate(raceonline[row].enddate) + " " + raceonline[row].endtime;
                    if (MyClass.vbStartsWith(App.Mobile, "07"))
                    {
                        endDateTime = MyClass.SubtractMinutes(endDateTime, App.defiqtime);
                    }
                    lblPopDatetime.Text = endDateTime;
                }
                // A device string longer than 5 characters selects by_renletix; a length of 5 or
                // less selects by_old_way.
                if (MyClass.vbLength(raceonline[row].device) > 5)
                {
                    lblPopSabt.Text = Localization.Instance["by_renletix"];
                }
                else
                {
                    lblPopSabt.Text = Localization.Instance["by_old_way"];
                }
                // Both views are made visible before the fades so the animation is seen;
                // PigeonPopup fades in over 50 ms, then popFrame over 300 ms.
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
        /// Reverses the opening order: popFrame fades out, then PigeonPopup, and only after both
        /// fades are the views hidden, so the fade plays on screen.
        /// </summary>
        private async void btnPopClose_Clicked(object sender, EventArgs e)
        {
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD.IsVisible = false;
        }
        /// <summary>
        /// Runs the same closing sequence as btnPopClose_Clicked.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD.IsVisible = false;
        }
        /// <summary>
        /// Opens AxView for the selected pigeon's image, passing the title and source through App
        /// static fields set before the push. A toast appears instead when no row is selected, the
        /// image name is empty, or it lacks ".jpg" in any letter case.
        /// </summary>
        private async void TapimgPigeonPop(object sender, EventArgs e)
        {
            if (SelectedRow < 0)
            {
                MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
                return;
            }
            if (string.IsNullOrEmpty(raceonline[SelectedRow].pigeonimg))
            {
                MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
                return;
            }
            if (raceonline[SelectedRow].pigeonimg.ToLower().Contains(".jpg") == false)
            {
                MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
                return;
            }
            App.ImgAxTitle = raceonline[SelectedRow].pigeonname;
            App.ImgAxSource = raceonline[SelectedRow].pigeonimg;
            await Navigation.PushModalAsync(new AxView(), App.animationTF);
        }
        /// <summary>
        /// Same checks and flow as TapimgPigeonPop, but for the trainer's image and name, with its
        /// own toast text.
        /// </summary>
        private async void TapimgUserPop(object sender, EventArgs e)
        {
            if (SelectedRow < 0)
            {
                MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                return;
            }
            if (string.IsNullOrEmpty(raceonline[SelectedRow].userimg))
            {
                MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                return;
            }
            if (raceonline[SelectedRow].userimg.ToLower().Contains(".jpg") == false)
            {
                MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                return;
            }
            App.ImgAxTitle = raceonline[SelectedRow].username;
            App.ImgAxSource = raceonline[SelectedRow].userimg;
            await Navigation.PushModalAsync(new AxView(), App.animationTF);
        }
        /// <summary>
        /// Fetches the ranking for the selected item, adds layout and rank data to each entry,
        /// binds clv2 and caches the raw reply. sttab3 stays hidden once MyDataMaghamBOOL is set by
        /// a first successful load. The outer catch swallows everything, including request
        /// failures, so sttab3 is always hidden at the end and 0 is returned.
        /// </summary>
        async Task<int> LoadMaghamMorabian()
        {
            try
            {
                sttab3.IsVisible = true;
                if (MyDataInfo != null && MyClass.vbLength(MyDataInfo.Content) > 0)
                {
                    sttab3.IsVisible = false;
                }
                if (MyDataMaghamBOOL == true)
                {
                    sttab3.IsVisible = false;
                }
                Req s = new Req();
                s.req = "majmauserrate";
                s.v0 = App.selectedmajma4online.id.ToString();
                string ssReqKey = s.req + s.v0 + App.SelectedYear;
                string x = await MyClass.SendRequestPostAsync(s);
                if (MyClass.vbStartsWith(x, App.ErrorOfSendRequest) == false)
                {
                    try
                    {
                        // Rank follows the order of the server's list: the entry at position i
                        // gets id and rotbe i+1, so the fourth entry gets "4".
                        raceusers = JsonSerializer.Deserialize<List<OnlineRaceUserType>>(x);
                        for (int i = 0; i < raceusers.Count; i++)
                        {
                            raceusers[i].temptell = MyClass.MaskLast5(raceusers[i].tell);
                            // Layout values are copied from this page's fields so every row
                            // template uses the same sizes.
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
                            // The first three positions show cup1.png to cup3.png instead of a
                            // number; from the fourth on, the number is shown and no cup.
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
                            // An image that is empty, or whose name lacks ".jpg" in any letter
                            // case, falls back to xprofile.png.
                            if (string.IsNullOrEmpty(raceusers[i].img))
                            {
                                raceusers[i].img = "xprofile.png";
                            }
                            else if (raceusers[i].img.ToLower().Contains(".jpg") == false)
                            {
                                raceusers[i].img = "xprofile.png";
                            }
                        }
                        // Unlike LoadInfo, the decoration loop runs before the unchanged check, so
                        // raceusers holds decorated entries even when clv2 is not rebound.
                        bool IsCached = false;
                        if (MyDataMagham != null)
                        {
                            if (MyDataMagham.Content == x)
                            {
                                IsCached = true;
                            }
                        }
                        if (IsCached == false)
                        {
                            // An empty list is still bound, which clears clv2, but only a
                            // non-empty list is saved and sets MyDataMaghamBOOL.
                            clv2.ItemsSource = raceusers.ToList();
                            if (raceusers.Count > 0)
                            {
                                await App.Database.SaveOrUpdateTextAsync(ssReqKey, x);
                                MyDataMaghamBOOL = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
            catch
            {
            }
            sttab3.IsVisible = false;
            return 0;
        }
        /// <summary>
        /// Reads the reply LoadMaghamMorabian saved under the same key and sets MyDataMagham for
        /// its unchanged check. Decorates the entries the same way and binds clv2. Returns 1 after
        /// binding, even for an empty list, and 0 when there is no entry, the content is empty, it
        /// starts with the error prefix, or any exception occurs.
        /// </summary>
        async Task<int> LoadCachedMaghamMorabian()
        {
            try
            {
                Req s = new Req();
                s.req = "majmauserrate";
                s.v0 = App.selectedmajma4online.id.ToString();
                string ssReqKey = s.req + s.v0 + App.SelectedYear;
                string x = string.Empty;
                MyDataMagham = await App.Database.GetTextByIdAsync(ssReqKey);
                if (MyDataMagham == null)
                {
                    return 0;
                }
                else
                {
                    x = MyDataMagham.Content;
                }
                if (MyClass.vbLength(x) == 0)
                {
                    return 0;
                }
                if (MyClass.vbStartsWith(x, App.ErrorOfSendRequest) == false)
                {
                    try
                    {
                        raceusers = JsonSerializer.Deserialize<List<OnlineRaceUserType>>(x);
                        // This loop must stay identical to the one in LoadMaghamMorabian, or
                        // cached and live rows would render differently.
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
                            if (string.IsNullOrEmpty(raceusers[i].img))
                            {
                                raceusers[i].img = "xprofile.png";
                            }
                            else if (raceusers[i].img.ToLower().Contains(".jpg") == false)
                            {
                                raceusers[i].img = "xprofile.png";
                            }
                        }
                        clv2.ItemsSource = raceusers.ToList();
                        return 1;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// Opens ViewOnlineRacePigeon for a tapped ranking row. The 1-based row comes from the
        /// first gesture recognizer of the tapped StackLayout and indexes raceusers, the list last
        /// bound to clv2. Invalid input and any exception are swallowed.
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
                string parameter = tap.CommandParameter.ToString();
                if (string.IsNullOrEmpty(parameter))
                {
                    return;
                }
                int row = int.Parse(parameter);
                if (row < 1)
                {
                    return;
                }
                row -= 1;
                // The request name, id, tell and title are handed over through App static fields,
                // so they must be set before PushModalAsync creates the page.
                App.rUserPigeonReq = "majmaonline4user";
                App.rUserPigeonId = App.selectedmajma4online.id;
                App.rUserPigeonTell = raceusers[row].tell;
                // The title is the localized "majma" word with the item name, a newline, then the
                // localized "pigeons" word with the user's name.
                App.rUserPigeonTitle = Localization.Instance["majma"] + " " + App.selectedmajma4online.name + Environment.NewLine + Localization.Instance["pigeons"] + " " + raceusers[row].name;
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
        /// Hides part_view and part_retry behind the ai1 indicator and waits 50 ms. It then scrolls
        /// clv1 to its last item and xpart_view down by part_view's height, and shows part_view
        /// again; part_retry stays hidden afterwards.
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
            catch
            {
            }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
        /// <summary>
        /// Posts the scroll to the main thread; the returned task completes without waiting for the
        /// posted action to run.
        /// </summary>
        async Task ScrollToEndAsync()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // LastOrDefault yields null for an empty list, which skips the scroll; a null
                    // ItemsSource throws inside the action and is swallowed there.
                    object lastItem = clv1.ItemsSource.Cast<object>().LastOrDefault();
                    if (lastItem != null)
                    {
                        clv1.ScrollTo(lastItem, null, ScrollToPosition.End, true);
                    }
                }
                catch
                {
                }
            });
        }
        /// <summary>
        /// Same sequence as xLabelDown_Tapped, but it scrolls clv1 to its first item and xpart_view
        /// back to offset 0.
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
            catch
            {
            }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
        async Task ScrollToStartAsync()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // With an empty list FirstOrDefault yields null; any exception from the scroll
                    // is caught inside the posted action.
                    clv1.ScrollTo(clv1.ItemsSource.Cast<object>().FirstOrDefault(), null, ScrollToPosition.Start, true);
                }
                catch
                {
                }
            });
        }
        /// <summary>
        /// Uses the same indicator, 50 ms wait and restore sequence as the up and down handlers.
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
            catch
            {
            }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
        async Task ScrollToMiddleAsync()
        {
            await Task.Delay(50);
            Device.BeginInvokeOnMainThread(() =>
            {
                return;
            });
        }
        private void pikPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // فقط زمانی که ایتم ها تغییر کنند انجام شود تا فشار سرور
            // زیاد نشود
            if (e.PropertyName == "SelectedItem")
            {
                // Reacts only when IsUserSelected is set. While vaziat is 1, a refresh is flagged
                // only once TimerTicked is set; in any other state, every selection shows sttab1
                // and sets RefreshAgain rather than reloading here.
                if (IsUserSelected == true)
                {
                    if (TimerTicked == true || App.selectedmajma4online.vaziat != 1)
                    {
                        sttab1.IsVisible = true;
                        RefreshAgain = true;
                        Console.WriteLine("SelectedItem");
                    }
                }
            }
        }
        /// <summary>
        /// Builds a web address from the selected id plus a suffix carrying App.Version and a key
        /// from MyClass.RandomString20. The language ar selects a separate page, and the title and
        /// address go through App static fields before WebViewForm is pushed; any failure shows the
        /// try_again toast.
        /// </summary>
        private async void btnSamane_Clicked(object sender, EventArgs e)
        {
            try
            {
                string ss = "&from=android" + App.Version + "&key=" + MyClass.RandomString20();
                App.WebViewFormTitle = Localization.Instance["majma"] + " " + App.selectedmajma4online.name;
                if (Preferences.Get("language", "fa") == "ar")
                {
                    App.WebViewFormUrl = "https://race.example/Public/majma_show_ar.aspx?id=" + App.selectedmajma4online.id.ToString() + ss;
                }
                else
                {
                    App.WebViewFormUrl = "https://race.example/Public/majma_show.aspx?id=" + App.selectedmajma4online.id.ToString() + ss;
                }
                await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
            }
            catch
            {
                MyClass.ShowToast(Localization.Instance["try_again"]);
            }
        }
        /// <summary>
        /// Pull-to-refresh reloads the tab LocalTab names, 1 for info and 2 for ranking; any other
        /// value just ends the refresh. IsRefreshing is cleared only after the load finishes, so
        /// the spinner stays up while data is fetched.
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

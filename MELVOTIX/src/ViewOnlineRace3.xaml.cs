/*
 * Shows one online race, taken from App.selectedrace4online, across tabs: race details, a ranked
 * list of users, and a result list whose rows open a detail popup. The two network loaders,
 * LoadInfo and LoadMaghamMorabian, post a request through MyClass.SendRequestPostAsync and
 * deserialize the JSON reply. They fill labels or a collection view and store the raw reply in
 * App.Database under a key made from the request name, race id and App.SelectedYear.
 * LoadCachedInfo and LoadCachedMaghamMorabian read that same key back and render it with no
 * network call, and they leave the read row in MyDataInfo or MyDataMagham. The network loaders
 * compare each fresh reply with that row to skip redrawing identical data. Several handlers put
 * values into static App fields before pushing a modal page, so those assignments must stay ahead
 * of the navigation call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;
using Xamarin.Essentials;
using static System.Net.Mime.MediaTypeNames;
using Plugin.SimpleAudioPlayer;
using MELVOTIX.Models;

namespace MELVOTIX
{
    public partial class ViewOnlineRace3 : ContentPage
    {
        /// <summary>
        /// Refreshes the race details from the server and always returns 0; success shows only as
        /// changed labels, App fields and the database row. A failed or unparsable reply leaves the
        /// screen as it was.
        /// </summary>
        private async Task<int> LoadInfo()
        {
            // The loading indicator is shown only for a first load: cached content already in
            // MyDataInfo, or an earlier successful call (MyDataInfoBOOL), hides it again straight
            // away, so refreshes do not cover data that is already on screen.
            sttab2.IsVisible = true;
            if (MyDataInfo != null && MyClass.vbLength(MyDataInfo.Content) > 0)
            {
                sttab2.IsVisible = false;
            }
            if (MyDataInfoBOOL)
            {
                sttab2.IsVisible = false;
            }

            var VoteInfo = new Req
            {
                req = "raceinfo",
                v0 = App.selectedrace4online.id.ToString(),
            };

            // The cache key is the request name, race id and year joined without separators; for
            // race id 57 it starts with "raceinfo57" and ends with App.SelectedYear.
            // LoadCachedInfo must build exactly the same string to find the row.
            string ssReqKey = VoteInfo.req + VoteInfo.v0 + App.SelectedYear;
            var response = await MyClass.SendRequestPostAsync(VoteInfo);
            // Replies that begin with App.ErrorOfSendRequest mark a failed send; they are neither
            // parsed nor cached, and only the indicator is hidden below.
            if (!MyClass.vbStartsWith(response, App.ErrorOfSendRequest))
            {
                try
                {
                    raceinfo = JsonSerializer.Deserialize<List<RaceInfoType>>(response);
                    var fg = false;
                    // When the reply equals the cached content, the labels already show it from
                    // LoadCachedInfo, so the UI update and the database write are both skipped.
                    // raceinfo itself is still replaced by the parse above.
                    if (MyDataInfo != null && MyDataInfo.Content == response) { fg = true; }
                    // An empty list changes nothing on screen and is not stored, so an earlier
                    // good cache row survives an empty reply.
                    if (!fg && raceinfo.Count > 0) 
                    {
                        imgLogo.Source = raceinfo[0].clublogo;
                        lblState.Text = App.stateracelist_statename;
                        lblClub.Text = raceinfo[0].clubname;
                        lblRace.Text = raceinfo[0].onvanmosabeghe;
                        lblFrom.Text = raceinfo[0].mabda;
                        lblTo.Text = raceinfo[0].maghsad;
                        lblCount.Text = raceinfo[0].usercount.ToString() + " " + Localization.Instance["user"]
                            + "  ,  " + raceinfo[0].pcount.ToString() + " " + Localization.Instance["pigeon1"];
                        lblDistance.Text = raceinfo[0].kilometr + " " + Localization.Instance["km"];

                        // Start, destination, coordinates and the path data are also kept in
                        // static App fields, shared app-wide rather than owned by this page.
                        App.onlinemap_from = raceinfo[0].mabda;
                        App.onlinemap_to = raceinfo[0].maghsad;
                        App.onlinemap_lat1 = raceinfo[0].racingstartlat;
                        App.onlinemap_lng1 = raceinfo[0].racingstartlng;
                        App.onlinemap_allgps = raceinfo[0].allgps;
                        // vaziat 0, 1 and 2 pick the localized not-started, running and ended
                        // texts; any other value shows "...".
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

                        // Only a non-empty reply that differs from the cache is saved, and
                        // MyDataInfoBOOL then keeps the indicator hidden on later refreshes.
                        await App.Database.SaveOrUpdateTextAsync(ssReqKey, response);
                        MyDataInfoBOOL = true;
                    }
                }
                catch (Exception ex)
                {
                    // Parse and UI errors are only logged; execution continues to hide the
                    // indicator.
                    Console.WriteLine(ex.Message);
                }
            }
            sttab2.IsVisible = false;
            return 0;
        }
        /// <summary>
        /// Renders race details from the database only. Returns 1 when a cached reply exists, is
        /// not an error reply, parses and holds at least one race; otherwise it returns 0 and
        /// leaves the labels unchanged.
        /// </summary>
        private async Task<int> LoadCachedInfo()
        {
            var VoteInfo = new Req{req = "raceinfo",v0 = App.selectedrace4online.id.ToString()};
            var ssReqKey = VoteInfo.req + VoteInfo.v0 + App.SelectedYear;

            string response = string.Empty;
            // MyDataInfo is assigned even when the lookup finds nothing, and LoadInfo later reads
            // it both for the indicator and for its duplicate check.
            MyDataInfo = await App.Database.GetTextByIdAsync(ssReqKey);
            if (MyDataInfo == null) { return 0; }
            response = MyDataInfo.Content;
            if (MyClass.vbLength(response) == 0) { return 0; }

            if (!MyClass.vbStartsWith(response, App.ErrorOfSendRequest))
            {
                try
                {
                    raceinfo = JsonSerializer.Deserialize<List<RaceInfoType>>(response);
                    // An empty cached list counts as no cache and returns 0 before any label is
                    // touched.
                    if (raceinfo.Count == 0) { return 0; }
                    imgLogo.Source = raceinfo[0].clublogo;
                    lblState.Text = App.stateracelist_statename;
                    lblClub.Text = raceinfo[0].clubname;
                    lblRace.Text = raceinfo[0].onvanmosabeghe;
                    lblFrom.Text = raceinfo[0].mabda;
                    lblTo.Text = raceinfo[0].maghsad;
                    lblCount.Text = raceinfo[0].usercount.ToString() + " " + Localization.Instance["user"]
                        + "  ,  " + raceinfo[0].pcount.ToString() + " " + Localization.Instance["pigeon1"];
                    lblDistance.Text = raceinfo[0].kilometr + " " + Localization.Instance["km"];

                    App.onlinemap_from = raceinfo[0].mabda;
                    App.onlinemap_to = raceinfo[0].maghsad;
                    App.onlinemap_lat1 = raceinfo[0].racingstartlat;
                    App.onlinemap_lng1 = raceinfo[0].racingstartlng;
                    App.onlinemap_allgps = raceinfo[0].allgps;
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
                catch (Exception ex)
                {
                    // A parse failure falls through to return 0, the same as a missing row.
                    Console.WriteLine(ex.Message);
                }
            }
            return 0;
        }
        /// <summary>
        /// Awaits the tab switch to index 1, then refreshes the details from the server.
        /// </summary>
        private async void btnInfo_Clicked(object sender, EventArgs e)
        {
            await changeTAB(1);
            await LoadInfo();
        }
        /// <summary>
        /// Awaits the switch to tab index 2, then reloads the user ranking from the server.
        /// </summary>
        private async void btnMorabian_Clicked(object sender, EventArgs e)
        {
            await changeTAB(2);
            await LoadMaghamMorabian();
        }
        /// <summary>
        /// The result tab only switches; nothing is loaded here.
        /// </summary>
        private async void btnResult_Clicked(object sender, EventArgs e)
        {
            await changeTAB(0);
        }
        private async void grViewMap_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ViewOnlineRaceMap(), App.animationTF);
        }
        private async void grViewMap2_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ViewOnlineRaceMap2(), App.animationTF);
        }
        /// <summary>
        /// Tapping the label next to the check box flips cbxRefresh, so the whole row works as a
        /// toggle.
        /// </summary>
        private void cbxLabelClick_Tapped(object sender, EventArgs e)
        {
            cbxRefresh.IsChecked = !cbxRefresh.IsChecked;
        }
        /// <summary>
        /// Closes the result popup in the reverse of the order used to open it: the frame fades
        /// over 300 ms, then the popup over 50 ms. After that the popup and the boxDOD layer, both
        /// made visible by itemClick_Tapped, are hidden.
        /// </summary>
        private async void btnPopClose_Clicked(object sender, EventArgs e)
        {
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD.IsVisible = false;
        }
        /// <summary>
        /// Same closing sequence as btnPopClose_Clicked, bound to a tap gesture instead of a
        /// button.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD.IsVisible = false;
        }
        /// <summary>
        /// Opens the pigeon image of the row last opened in the popup. SelectedRow stays below 0
        /// until itemClick_Tapped sets it, and a path that is empty or lacks ".jpg" (checked
        /// case-insensitively) shows the same toast instead.
        /// </summary>
        private async void TapimgPigeonPop(object sender, EventArgs e)
        {
            if (SelectedRow < 0) {
                MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
                return; }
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

            // AxView gets its title and image through these App fields, so both must be set before
            // the page is pushed.
            App.ImgAxTitle = raceonline[SelectedRow].pigeonname;
            App.ImgAxSource = raceonline[SelectedRow].pigeonimg;
            await Navigation.PushModalAsync(new AxView(), App.animationTF);
        }
        /// <summary>
        /// Same checks and hand-off as TapimgPigeonPop, using the user image and user name of the
        /// selected row.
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
        /// Reloads the user ranking of the race from the server and always returns 0. The rows are
        /// decorated for display, shown in clv2, and cached when they differ from the stored copy
        /// and the list is not empty.
        /// </summary>
        private async Task<int> LoadMaghamMorabian()
        {
            try
            {
            sttab3.IsVisible = true;
            if (MyDataInfo != null && MyClass.vbLength(MyDataInfo.Content) > 0) { sttab3.IsVisible = false; }
            // After an earlier successful ranking load (MyDataMaghamBOOL), the indicator stays
            // hidden during refreshes.
            if (MyDataMaghamBOOL) { sttab3.IsVisible = false; }
            var VoteInfo = new Req
            {
                req = "raceuserrate",
                v0 = App.selectedrace4online.id.ToString(),
            };

            // Same key scheme as LoadInfo with "raceuserrate" as the prefix;
            // LoadCachedMaghamMorabian must build the identical string.
            string ssReqKey = VoteInfo.req + VoteInfo.v0 + App.SelectedYear;
            var response = await MyClass.SendRequestPostAsync(VoteInfo);
            if (!MyClass.vbStartsWith(response, App.ErrorOfSendRequest))
            {
                try
                {
                    raceusers = JsonSerializer.Deserialize<List<OnlineRaceUserType>>(response);
                    {
                        // Each row gets layout values copied from the page's fields, a 1-based
                        // rank and either a cup or a number. Index 0 gives id "1", cup1.png and a
                        // hidden number; index 3 gives id "4", no cup and a visible number.
                        for (int i = 0; i < raceusers.Count; i++)
                        {
                            // The masked phone goes to temptell while tell keeps the raw value,
                            // because itemClickMaghameMorabian_Tapped passes tell on to the pigeon
                            // page.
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
                            // Any server id is overwritten by the position, so the server's order
                            // decides the rank. The tap handler subtracts 1 from its parameter to
                            // index raceusers, which matches this 1-based numbering.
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
                            else
                                if (i == 1)
                            {
                                raceusers[i].cupimg = "cup2.png";
                                raceusers[i].showcup = true;
                                raceusers[i].shownumber = false;
                            }
                            else
                                if (i == 2)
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
                            // Avatars that are empty or lack ".jpg" fall back to the bundled
                            // xprofile.png.
                            if (string.IsNullOrEmpty(raceusers[i].img))
                            {
                                raceusers[i].img = "xprofile.png";
                            }
                            else
                            {
                                if (raceusers[i].img.ToLower().Contains(".jpg") == false)
                                {
                                    raceusers[i].img = "xprofile.png";
                                }
                            }
                        }
                        var fg = false;
                        // Rows are decorated even when the reply equals the cached copy, but then
                        // ItemsSource is left alone, because LoadCachedMaghamMorabian already
                        // showed the same data.
                        if (MyDataMagham != null && MyDataMagham.Content == response) { fg = true; }
                        if (!fg)
                        {

                            // ToList hands the view a new list instance. An empty reply therefore
                            // clears clv2, but it is not cached below.
                            this.clv2.ItemsSource = raceusers.ToList();
                            if (raceusers.Count > 0)
                            {
                                await App.Database.SaveOrUpdateTextAsync(ssReqKey, response);
                                MyDataMaghamBOOL = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
        catch { }
            // Reached after any failure as well, because both catch blocks swallow errors, so the
            // indicator never stays on.
            sttab3.IsVisible = false;
            return 0;
        }
        /// <summary>
        /// Shows the cached ranking with the same row decoration as LoadMaghamMorabian. Returns 1
        /// once ItemsSource is set, including for an empty cached list, and 0 when no usable row
        /// exists or anything throws.
        /// </summary>
        private async Task<int> LoadCachedMaghamMorabian()
        {
            try
            {
                var VoteInfo = new Req
                {
                    req = "raceuserrate",
                    v0 = App.selectedrace4online.id.ToString(),
                };
                var ssReqKey = VoteInfo.req + VoteInfo.v0 + App.SelectedYear;
            string response = string.Empty;
            // MyDataMagham is kept here, and LoadMaghamMorabian compares fresh replies against it.
            MyDataMagham = await App.Database.GetTextByIdAsync(ssReqKey);
            if (MyDataMagham == null) { return 0; }
            response = MyDataMagham.Content;
            if (MyClass.vbLength(response) == 0) { return 0; }

                if (!MyClass.vbStartsWith(response, App.ErrorOfSendRequest))
                {
                    try
                    {
                        raceusers = JsonSerializer.Deserialize<List<OnlineRaceUserType>>(response);
                        {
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
                                else
                                    if (i == 1)
                                {
                                    raceusers[i].cupimg = "cup2.png";
                                    raceusers[i].showcup = true;
                                    raceusers[i].shownumber = false;
                                }
                                else
                                    if (i == 2)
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
                                else
                                {
                                    if (raceusers[i].img.ToLower().Contains(".jpg") == false)
                                    {
                                        raceusers[i].img = "xprofile.png";
                                    }
                                }
                            }
                            this.clv2.ItemsSource = raceusers.ToList();
                            return 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
            catch { }
            return 0;
        }
        /// <summary>
        /// Opens the pigeons of a ranked user. The tapped StackLayout's first gesture recognizer
        /// carries the 1-based rank as its CommandParameter; for example, "3" selects raceusers[2].
        /// </summary>
        private async void itemClickMaghameMorabian_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) { return; }
                // A sender of another type, a missing recognizer, a null parameter, non-numeric
                // text or an index past the list throws and ends silently in the empty catch.
                var tap = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (tap == null) { return; }
                string parameter = tap.CommandParameter.ToString();
                if (string.IsNullOrEmpty(parameter)) { return; }
                int row = Int32.Parse(parameter);
                if (row < 1) { return; }
                row--;
                // ViewOnlineRacePigeon is given the request name, race id, user phone and title
                // through these App fields, so they are set before the page is created.
                App.rUserPigeonReq = "raceonline4user";
                App.rUserPigeonId = App.selectedrace4online.id;
                App.rUserPigeonTell = raceusers[row].tell;
                App.rUserPigeonTitle = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe + Environment.NewLine
                    + Localization.Instance["pigeons"] + " " + raceusers[row].name;
                await Navigation.PushModalAsync(new ViewOnlineRacePigeon(), App.animationTF);
            }
            catch { }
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
        /// Jumps to the end of the result list. The view is hidden and ai1 shown, and the 50 ms
        /// delay lets that state appear before scrolling.
        /// </summary>
        private async void xLabelDown_Tapped(object sender, EventArgs e)
        {
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            await Task.Delay(50);
            try
            {
                // clv1 is scrolled to its last item first, then the outer scroll view to the
                // height of part_view, which moves it to the bottom.
                await ScrollToEndAsync();
                await xpart_view.ScrollToAsync(0, part_view.Height, false);
            }
            catch { }
            // Restored even when scrolling throws, since the catch is empty.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
        /// <summary>
        /// Posts the scroll to the main thread and returns at once; callers that await it do not
        /// wait for the scroll itself. LastOrDefault yields null for an empty source, and then no
        /// scroll is requested.
        /// </summary>
        private async Task ScrollToEndAsync()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // A null ItemsSource makes Cast throw, and the catch inside the posted action
                    // absorbs it.
                    var lastItem = clv1.ItemsSource.Cast<object>().LastOrDefault();
                    if (lastItem != null)
                    {
                        clv1.ScrollTo(lastItem, null, ScrollToPosition.End, true);
                    }
                }
                catch { }
            });
        }
        /// <summary>
        /// Mirror of xLabelDown_Tapped: clv1 goes to its first item and the outer scroll view to
        /// offset 0.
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
        /// <summary>
        /// Like ScrollToEndAsync this only queues the work. An exception, for example from Cast on
        /// a null ItemsSource, is swallowed inside the posted action.
        /// </summary>
        private async Task ScrollToStartAsync()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var firstItem = clv1.ItemsSource.Cast<object>().FirstOrDefault();
                    clv1.ScrollTo(firstItem, null, ScrollToPosition.Start, true);
                }
                catch { }
            });
        }
        /// <summary>
        /// Uses the same hide, wait and restore sequence as the other jump handlers.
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
            await Task.Delay(50);
            Device.BeginInvokeOnMainThread(() =>
            {
            });
        }
        /// <summary>
        /// Reacts only to SelectedItem changes. It shows sttab1 and raises RefreshAgain, but only
        /// after a user selection and when either a timer tick happened or the race is not in the
        /// running state (vaziat 1). Nothing is loaded here.
        /// </summary>
        private void pikPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                if (IsUserSelected && (TimerTicked || App.selectedrace4online.vaziat != 1))
                {
                    sttab1.IsVisible = true;
                    RefreshAgain = true;
                    Console.WriteLine("SelectedItem");
                }
            }
        }
        /// <summary>
        /// Opens the live race display in WebViewForm, with the page chosen by the "language"
        /// preference ("fa" when unset). The Arabic setting picks the _ar page.
        /// </summary>
        private async void grViewSamane_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Query tail: the version after "android", then a 20-character key from
                // MyClass.RandomString20. With App.Version "3" it reads "&from=android3&key="
                // followed by the random key.
                var strParam = "&from=android" + App.Version + "&key=" + MyClass.RandomString20();
                App.WebViewFormTitle = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe;
                if (Preferences.Get("language", "fa") == "ar")
                {
                    App.WebViewFormUrl = "http://race.pigeonrace.example/Public/LiveRacedisplay_ar.aspx?raceid=" + App.selectedrace4online.id.ToString()
                        + "&clubid=" + App.selectedrace4online.clubid + strParam;
                }
                else
                {
                    App.WebViewFormUrl = "http://race.pigeonrace.example/Public/LiveRacedisplay.aspx?raceid=" + App.selectedrace4online.id.ToString()
                        + "&clubid=" + App.selectedrace4online.clubid + strParam;
                }
                // WebViewForm reads its title and URL from the App fields set above; any failure
                // shows a link-not-found toast.
                await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
            }
            catch { MyClass.ShowToast(Localization.Instance["lnk_not_fnd"]); }
        }
        /// <summary>
        /// Builds the same query as grViewSamane_Tapped, but a failure shows the try-again toast.
        /// </summary>
        private async void btnSamane_Clicked(object sender, EventArgs e)
        {
            try
            {
                var strParam = "&from=android" + App.Version + "&key=" + MyClass.RandomString20();
                App.WebViewFormTitle = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe;
                if (Preferences.Get("language", "fa") == "ar")
                {
                    App.WebViewFormUrl = "https://race.pigeonrace.example/Public/LiveRacedisplay_ar.aspx?raceid=" + App.selectedrace4online.id.ToString()
                        + "&clubid=" + App.selectedrace4online.clubid + strParam;
                }
                else
                {
                    App.WebViewFormUrl = "https://race.pigeonrace.example/Public/LiveRacedisplay.aspx?raceid=" + App.selectedrace4online.id.ToString()
                        + "&clubid=" + App.selectedrace4online.clubid + strParam;
                }
                await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
            }
            catch { MyClass.ShowToast(Localization.Instance["try_again"]); }
        }
        /// <summary>
        /// Pull-to-refresh reloads whichever tab LocalTab names, 1 for details and 2 for the
        /// ranking. Other tabs load nothing, yet IsRefreshing is cleared in every case so the
        /// spinner stops.
        /// </summary>
        private async void part_view_Refreshing(object sender, EventArgs e)
        {
            if (LocalTab == 1)
            {
                await LoadInfo();
            }
            else
                if (LocalTab == 2)
            {
                await LoadMaghamMorabian();
            }
            part_view.IsRefreshing = false;
        }
        /// <summary>
        /// Fills and opens the detail popup for a tapped result row. The Grid's first gesture
        /// recognizer carries the 1-based position, which becomes a 0-based index into raceonline.
        /// </summary>
        private async void itemClick_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) { return; }
                var tap = (TapGestureRecognizer)((Grid)sender).GestureRecognizers[0];
                if (tap == null) { return; }
                string parameter = tap.CommandParameter.ToString();
                if (string.IsNullOrEmpty(parameter)) { return; }
                int row = Int32.Parse(parameter);
                if (row < 1) { return; }
                row--;
                // Kept so that TapimgPigeonPop and TapimgUserPop know which row the popup shows.
                SelectedRow = row;
                // The first three places use localized texts; later rows show their 1-based
                // number, so row 4 shows "5".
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
                // The gender field holds an image name: gender0.png means female and gender1.png
                // means male. Any other non-empty value shows entry 3 of the list for the current
                // language, while an empty value or a language other than fa, ar or en keeps the
                // unknown text.
                lblPopPigeonGender.Text = Localization.Instance["unknow"];
                var lang = Preferences.Get("language", "fa");
                if (raceonline[row].gender != null && raceonline[row].gender != "")
                {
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
                        if (lang == "fa") { lblPopPigeonGender.Text = App.ListGenderFA[3]; } else 
                        if (lang == "ar") { lblPopPigeonGender.Text = App.ListGenderAR[3]; } else 
                        if (lang == "en") { lblPopPigeonGender.Text = App.ListGenderEN[3]; } 
                    }
                }
                lblPopMasafat.Text = raceonline[row].kilometr + " " + Localization.Instance["km"];
                lblPopParvaz.Text = raceonline[row].timerace;
                lblPopSpeedA.Text = raceonline[row].speed + " " + Localization.Instance["in_meter_min"];
                lblPopSpeedB.Text = raceonline[row].speed2 + " " + Localization.Instance["in_km_hour"];
                // The date is converted to Gregorian unless the language is "fa" and App.Mobile
                // does not start with "07". A number starting with "07" also has App.defiqtime
                // minutes subtracted from the converted value.
                if (lang != "fa" || MyClass.vbStartsWith(App.Mobile, "07"))
                {
                    var endDateTime = MyClass.ConvertToGregorianDate(raceonline[row].enddate) + " " + raceonline[row].endtime;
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
                // A device string longer than 5 characters counts as recorded by device; anything
                // shorter, including empty, shows the old-way text.
                if (MyClass.vbLength(raceonline[row].device) > 5)
                {
                    lblPopSabt.Text = Localization.Instance["by_renletix"];
                }
                else
                {
                    lblPopSabt.Text = Localization.Instance["by_old_way"];
                }
                // The backdrop and popup become visible before fading in, and the popup fades over
                // 50 ms before the frame's 300 ms fade, the reverse of btnPopClose_Clicked. Any
                // exception leaves the popup closed through the empty catch.
                boxDOD.IsVisible = true;
                PigeonPopup.IsVisible = true;
                await PigeonPopup.FadeTo(1, 50);
                await popFrame.FadeTo(1, 300);
            }
            catch { }
        }
    }
}

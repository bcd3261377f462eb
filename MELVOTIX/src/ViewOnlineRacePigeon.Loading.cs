/*
 * Loads the pigeon list for an online race, either from the service or from a local text cache,
 * prepares each record for display, and shows a detail popup for a tapped row. LoadPigeons and
 * LoadCachedPigeons run the same steps. They build one key from App.rUserPigeonReq, the id, the
 * tell value and App.SelectedYear, and sort the raw text by its leading prefix. They then
 * deserialize a JSON list into raceonline and add layout, colour, medal, image and translation
 * values on a worker thread, sending UI changes through Device.BeginInvokeOnMainThread.
 * LoadCachedPigeons assigns MyData, which LoadPigeons compares with the fresh response to skip
 * rebinding unchanged text. A row tap stores SelectedRow, which the popup image handlers later
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;

namespace MELVOTIX
{
	public partial class ViewOnlineRacePigeon : ContentPage
	{

        /// <summary>
        /// Fetches the list from the service with MyClass.SendRequestPostAsync and prepares it the
        /// same way LoadCachedPigeons prepares cached text. It saves the raw response to
        /// App.Database when it differs from MyData.Content and holds at least one item. The ai1
        /// indicator covers the call unless cached content already exists or an earlier call has
        /// saved data.
        /// </summary>
        private async Task LoadPigeons()
        {
            // The language is read once per call. Only "ar" and "en" cause pigeon colours to be
            // translated; any other value, including the default "fa", keeps the colour text as
            // received.
            string lang = Preferences.Get("language", "fa");

            // The indicator is shown and sttab1 hidden before any check, so the two checks below
            // can only turn the indicator off again.
            ai1.IsVisible = true;
            sttab1.IsVisible = false;

            // A non-empty cached entry in MyData means a list can already be on screen, so the
            // indicator is hidden again for this load.
            if ((MyData != null) && (MyClass.vbLength(MyData.Content) > 0))
            {
                ai1.IsVisible = false;
            }

            // MyDataBOOL is set after a successful save further down, so every later call also
            // runs without the indicator.
            if (MyDataBOOL == true)
            {
                ai1.IsVisible = false;
            }

            // The request and parsing run on the thread pool. raceonline, pigeonCounter,
            // IsUserSelected and RefreshAgain are written from this worker thread, and every
            // control access inside is wrapped in BeginInvokeOnMainThread.
            await Task.Run(async () =>
            {

                Req gmr = new Req();

                gmr.req = App.rUserPigeonReq;
                gmr.v0 = App.rUserPigeonId.ToString();
                gmr.v1 = App.rUserPigeonTell;

                // The key is a plain concatenation with no separators and must match XKeyRec in
                // LoadCachedPigeons character for character, or the cache is never found. Example:
                // req "r", id 5, tell "t", year "y" gives "r5ty".
                string ssReqKey = gmr.req + gmr.v0 + gmr.v1 + App.SelectedYear;

                string MyResult = await MyClass.SendRequestPostAsync(gmr);

                // "true,zero" and "true,repeat" are handled alike. The no-records text replaces
                // the label only while pigeonCounter is still 0, so a count shown by an earlier
                // load stays visible.
                if ((MyClass.vbStartsWith(MyResult, "true,zero") == true))
                {
                        //"true,zero" is service response

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (pigeonCounter == 0)
                        {
                            lblPBack.Text = Localization.Instance["pig_rec_0"];
                        }
                    });
                }
                else if ((MyClass.vbStartsWith(MyResult, "true,repeat") == true))
                {
                    //"true,repeat" is service response

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (pigeonCounter == 0)
                        {
                            lblPBack.Text = Localization.Instance["pig_rec_0"];
                        }
                    });
                }
                else if ((MyClass.vbStartsWith(MyResult, App.ErrorOfSendRequest) == false))
                {

                    // Any text not starting with App.ErrorOfSendRequest is treated as a JSON
                    // array. A parse failure ends in the catch at the bottom, which only logs it,
                    // so the previously bound list stays on screen.
                    try
                    {
                        // raceonline is replaced with freshly deserialized objects on every call,
                        // so the per-item changes below start from server values each time.
                        raceonline = JsonSerializer.Deserialize<List<OnlineRacePigeonType>>(MyResult);

                        if (raceonline.Count > 0)
                        {

                            // The count comes from the first item's okcounter; the okcounter
                            // values of the other items are not read.
                            pigeonCounter = raceonline[0].okcounter;

                            System.Console.WriteLine("*******pigeonCounter = " + pigeonCounter.ToString());

                            Device.BeginInvokeOnMainThread(() =>
                            {

                               // The label reads count, the number, the pigeon_of text, the race's
                               // pigeoncount and n_of_png. When App.selectedrace4online is null,
                               // the ?. operator yields null, which string concatenation turns
                               // into an empty piece.
                               lblPBack.Text = Localization.Instance["count"] + " " + pigeonCounter.ToString() + Localization.Instance["pigeon_of"] + 
                               App.selectedrace4online?.pigeoncount +" "+ Localization.Instance["n_of_png"];

                            });

                            // -------
                            for (int i = 0; i < raceonline.Count; i++)
                            {

                                // The page's current layout values are copied onto every item. The
                                // items carry these values as their own properties, and a later
                                // change to the page fields only reaches items prepared after it.
                                raceonline[i].pspacing = pspacing;

                                raceonline[i].pelakpadding = pelakpadding;

                                raceonline[i].fontsize = fontsize;

                                raceonline[i].frameedge = frameedge;

                                raceonline[i].framemargin = framemargin;

                                raceonline[i].textmargin = textmargin;

                                raceonline[i].textmargin2 = textmargin2;

                                raceonline[i].col2padding = col2padding;

                                raceonline[i].height1 = height1;

                                raceonline[i].col1 = col1;

                                raceonline[i].col2 = col2;

                                raceonline[i].col3 = col3;

                                // rotbe is the 1-based position in list order, so the third item
                                // gets "3". It does not depend on the index field handled below.
                                raceonline[i].rotbe = (i + 1).ToString();

                                // The ring colour is matched by substring in the order written,
                                // and the first hit wins. A value containing two known names takes
                                // the earlier branch. A non-empty value with no match gets
                                // "#aaaaaa", and a null or empty value gets "#f5f5f5".
                                if (MyClass.vbLength(raceonline[i].ringcolor) > 0)
                                {
                                    if ((raceonline[i].ringcolor.Contains("قرمز")))
                                    {
                                        raceonline[i].pelakcolor = "#ff7373";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("سبز")))
                                    {
                                        raceonline[i].pelakcolor = "#73b973";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("آبی") || raceonline[i].ringcolor.Contains("ابی")))
                                    {
                                        raceonline[i].pelakcolor = "#7373ff";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("زرد")))
                                    {
                                        raceonline[i].pelakcolor = "#ffff73";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("سفید")))
                                    {
                                        raceonline[i].pelakcolor = "#ffffff";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("مشکی")))
                                    {
                                        raceonline[i].pelakcolor = "#444444";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("صورتی")))
                                    {
                                        raceonline[i].pelakcolor = "#ffdfe5";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("طوسی")))
                                    {
                                        raceonline[i].pelakcolor = "#888888";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("نارنجی")))
                                    {
                                        raceonline[i].pelakcolor = "#ffc966";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("بنفش")))
                                    {
                                        raceonline[i].pelakcolor = "#b973b9";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("قهوه ای")))
                                    {
                                        raceonline[i].pelakcolor = "#6f4a32";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("طلایی")))
                                    {
                                        raceonline[i].pelakcolor = "#ab9311";
                                    }
                                    else
                                    {
                                        raceonline[i].pelakcolor = "#aaaaaa";
                                    }
                                }
                                else
                                {
                                    raceonline[i].pelakcolor = "#f5f5f5";
                                }

                                // Both speed and timerace equal to "0" marks a record without a
                                // result. Its index is reset to 0 and srotbe keeps whatever was
                                // deserialized.
                                if (raceonline[i].speed == "0" && raceonline[i].timerace == "0")
                                {
                                    raceonline[i].index = 0;
                                }
                                else
                                {

                                    // For records with a result, index 0, 1 and 2 from the server
                                    // pick the three medal symbols, and any other index clears
                                    // srotbe.
                                    if (raceonline[i].index == 0)
                                    {
                                        raceonline[i].srotbe = "🥇";
                                    }
                                    else if (raceonline[i].index == 1)
                                    {
                                        raceonline[i].srotbe = "🥈";
                                    }
                                    else if (raceonline[i].index == 2)
                                    {
                                        raceonline[i].srotbe = "🥉";
                                    }
                                    else
                                    {
                                        raceonline[i].srotbe = "";
                                    }

                                    // The increment comes after the medal choice, which makes
                                    // index 1-based. Example: server index 1 selects the second
                                    // medal and then becomes 2.
                                    raceonline[i].index++;

                                }

                                // Image names are tested case-insensitively for ".jpg". Null,
                                // empty or any other value is replaced by a bundled placeholder,
                                // so "a.PNG" becomes "xprofile.png". Because the placeholders are
                                // .png, the popup image handlers later reject these rows.
                                if (String.IsNullOrEmpty(raceonline[i].userimg))
                                {
                                    raceonline[i].userimg = "xprofile.png";
                                }
                                else
                                {
                                    if (!(raceonline[i].userimg.ToLower().Contains(".jpg")))
                                    {
                                        raceonline[i].userimg = "xprofile.png";
                                    }
                                }

                                if (String.IsNullOrEmpty(raceonline[i].pigeonimg))
                                {
                                    raceonline[i].pigeonimg = "xpigeon.png";
                                }
                                else
                                {
                                    if (!(raceonline[i].pigeonimg.ToLower().Contains(".jpg")))
                                    {
                                        raceonline[i].pigeonimg = "xpigeon.png";
                                    }
                                }

                                // The colour text is looked up by exact match in App.ListRangFA,
                                // and the entry at the same position in ListRangAR is used. The
                                // lists must stay parallel. No match gives "...", and the catch
                                // also gives "..." when the target list is shorter than the index.
                                if (lang == "ar")
                                {
                                    try
                                    {
                                        int iIndex = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                        if (iIndex == -1)
                                        {
                                            raceonline[i].pigeoncolor = "...";
                                        }
                                        else
                                        {
                                            raceonline[i].pigeoncolor = App.ListRangAR[iIndex];
                                        }

                                    }
                                    catch
                                    {
                                        raceonline[i].pigeoncolor = "...";
                                    }

                                }
                                else if (lang == "en")
                                {
                                    // This is the same lookup as the Arabic branch but reads
                                    // ListRangEN.
                                    try
                                    {
                                        int iIndex = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                        if (iIndex == -1)
                                        {
                                            raceonline[i].pigeoncolor = "...";
                                        }
                                        else
                                        {
                                            raceonline[i].pigeoncolor = App.ListRangEN[iIndex];
                                        }

                                    }
                                    catch
                                    {
                                        raceonline[i].pigeoncolor = "...";
                                    }
                                }


                            }
                            //--------

                            try
                            {

                                // The page picker is rebuilt when nothing is selected, it has no
                                // items, or its items cannot cover the count at 100 pigeons each.
                                // Example: 3 items and a counter of 350 gives 300 < 350, so
                                // MakeIndex runs; with 4 items, 400 is enough and the picker is
                                // left alone.
                                if (
                                    (pikPage.SelectedIndex < 0) ||
                                    (pikPage.Items.Count == 0) ||
                                    (pikPage.Items.Count * 100) < pigeonCounter
                                )
                                {

                                    System.Console.Write("LastSelectedIndex=");
                                    System.Console.WriteLine(pikPage.SelectedIndex);

                                    // The previous selection is kept across the rebuild, and -1 is
                                    // clamped to 0 so the first entry is selected.
                                    int ssSelectedIndex = pikPage.SelectedIndex;

                                    if (ssSelectedIndex < 0)
                                    {
                                        ssSelectedIndex = 0;
                                    }

                                    // IsUserSelected stays false from here until the main-thread
                                    // callback has rebuilt the picker and restored the selection.
                                    // That callback runs after this worker code continues, so the
                                    // flag is false during that gap.
                                    IsUserSelected = false;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        MakeIndex(pigeonCounter);
                                        pikPage.SelectedIndex = ssSelectedIndex;
                                        IsUserSelected = true;
                                    });
                                }

                            }
                            catch
                            {
                                // If reading the picker throws, the flag is set back to true so it
                                // is not left false.
                                IsUserSelected = true;
                            }

                            //-======
                            RefreshAgain = false;   
                            //-======
                              
                            bool isIden = false;

                            // The check compares the fresh response text with the cached text
                            // exactly. When they match, the grid keeps its current binding and
                            // nothing is saved, although raceonline itself has already been
                            // replaced by the newly parsed objects.
                            if (MyData != null && MyData.Content == MyResult) {
                                isIden = true;
                            }

                            if (!isIden)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {

                                    // A copy of the list is bound, then the scroll view is moved
                                    // to the top without animation. The scroll task is not
                                    // awaited, so the try only catches an exception thrown
                                    // synchronously.
                                    clv1.ItemsSource = raceonline.ToList();
                                    try
                                    {
                                        xpart_view.ScrollToAsync(0, 0, false);
                                    }catch { }

                                });

                                if (raceonline.Count > 0)
                                {
                                    // The raw response text is stored, not the prepared objects,
                                    // under the same key that LoadCachedPigeons reads. An empty
                                    // list is never stored.
                                    await App.Database.SaveOrUpdateTextAsync(ssReqKey, MyResult); 
                                    MyDataBOOL = true;
                                }
                            }

                         


                        }
                        else
                        {
                            // An empty JSON array follows the same label rule as the "true,zero"
                            // response.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (pigeonCounter == 0)
                                {
                                    lblPBack.Text = Localization.Instance["pig_rec_0"];
                                }
                            });
                        }


                    }
                    catch (Exception ex) {

                        // The message says LoadPigeons in both methods, so the log alone does not
                        // show which path failed.
                        System.Console.WriteLine("LoadPigeons() Error: "+ex.Message);
                    }
                    
                }
                else
                {
                        //"response of service has a error message"
                    pigeonCounter = 0;
                }

            });

            // This runs on the caller's context after the worker finishes, whichever branch was
            // taken, so the indicator is always hidden at the end.
            ai1.IsVisible = false;

        }


        /// <summary>
        /// Shows the list stored under the current key before any network call and returns 1 when a
        /// non-empty list was bound. It returns 0 for no entry, empty content, a database error, a
        /// "true,zero" or "true,repeat" or error-prefixed text, a parse failure or an empty array.
        /// </summary>
        private async Task<int> LoadCachedPigeons()
        {
            string lang = Preferences.Get("language", "fa");

            // This must build the same string as ssReqKey in LoadPigeons.
            string XKeyRec = App.rUserPigeonReq + App.rUserPigeonId.ToString() + App.rUserPigeonTell + App.SelectedYear;
            string ssCache = String.Empty;

           

            try
            {
                // MyData is assigned even when the lookup returns null. That clears an older
                // entry, so LoadPigeons then treats the response as new.
                MyData = await App.Database.GetTextByIdAsync(XKeyRec);

                if (MyData == null)
                {
                    return 0;
                }
                else
                {
                    ssCache = MyData.Content;

                    if (MyClass.vbLength(ssCache) == 0)
                    {
                        return 0;
                    }

                    

                }



            }
            catch
            {
                // If the lookup throws, MyData keeps its previous value, because the assignment
                // never happens.
                return 0;
            }

            // ssRet is written inside the worker lambda and read after Task.Run is awaited, so the
            // value set there is the one returned.
            int ssRet = 0;

            await Task.Run(async () =>
            {

                Req gmr = new Req();

                gmr.req = App.rUserPigeonReq;
                gmr.v0 = App.rUserPigeonId.ToString();
                gmr.v1 = App.rUserPigeonTell;

                // Cached text goes through the same prefix checks as a live response.
                if ((MyClass.vbStartsWith(ssCache, "true,zero") == true))
                {
                        //"true,zero" is service response

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (pigeonCounter == 0)
                        {
                            lblPBack.Text = Localization.Instance["pig_rec_0"];
                        }
                    });
                }
                else if ((MyClass.vbStartsWith(ssCache, "true,repeat") == true))
                {
                    //"true,repeat" is service response

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (pigeonCounter == 0)
                        {
                            lblPBack.Text = Localization.Instance["pig_rec_0"];
                        }
                    });
                }
                else if ((MyClass.vbStartsWith(ssCache, App.ErrorOfSendRequest) == false))
                {

                    try
                    {
                        // From here to the binding, the steps repeat LoadPigeons one for one. A
                        // change to the item preparation in one method has to be made in the
                        // other, or cached and live lists will look different.
                        raceonline = JsonSerializer.Deserialize<List<OnlineRacePigeonType>>(ssCache);

                        if (raceonline.Count > 0)
                        {

                            pigeonCounter = raceonline[0].okcounter;

                            System.Console.WriteLine("*******pigeonCounter = " + pigeonCounter.ToString());

                            Device.BeginInvokeOnMainThread(() =>
                            {

                              lblPBack.Text = Localization.Instance["count"] + " " + pigeonCounter.ToString() + Localization.Instance["pigeon_of"] + 
                               App.selectedrace4online?.pigeoncount +" "+ Localization.Instance["n_of_png"];

                            });


                            // -------
                            for (int i = 0; i < raceonline.Count; i++)
                            {

                                raceonline[i].pspacing = pspacing;

                                raceonline[i].pelakpadding = pelakpadding;

                                raceonline[i].fontsize = fontsize;

                                raceonline[i].frameedge = frameedge;

                                raceonline[i].framemargin = framemargin;

                                raceonline[i].textmargin = textmargin;

                                raceonline[i].textmargin2 = textmargin2;

                                raceonline[i].col2padding = col2padding;

                                raceonline[i].height1 = height1;

                                raceonline[i].col1 = col1;

                                raceonline[i].col2 = col2;

                                raceonline[i].col3 = col3;

                                raceonline[i].rotbe = (i + 1).ToString();

                                // This ring colour mapping must stay in the same order and use the
                                // same colours as the one in LoadPigeons.
                                if (MyClass.vbLength(raceonline[i].ringcolor) > 0)
                                {
                                    if ((raceonline[i].ringcolor.Contains("قرمز")))
                                    {
                                        raceonline[i].pelakcolor = "#ff7373";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("سبز")))
                                    {
                                        raceonline[i].pelakcolor = "#73b973";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("آبی") || raceonline[i].ringcolor.Contains("ابی")))
                                    {
                                        raceonline[i].pelakcolor = "#7373ff";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("زرد")))
                                    {
                                        raceonline[i].pelakcolor = "#ffff73";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("سفید")))
                                    {
                                        raceonline[i].pelakcolor = "#ffffff";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("مشکی")))
                                    {
                                        raceonline[i].pelakcolor = "#444444";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("صورتی")))
                                    {
                                        raceonline[i].pelakcolor = "#ffdfe5";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("طوسی")))
                                    {
                                        raceonline[i].pelakcolor = "#888888";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("نارنجی")))
                                    {
                                        raceonline[i].pelakcolor = "#ffc966";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("بنفش")))
                                    {
                                        raceonline[i].pelakcolor = "#b973b9";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("قهوه ای")))
                                    {
                                        raceonline[i].pelakcolor = "#6f4a32";
                                    }
                                    else if ((raceonline[i].ringcolor.Contains("طلایی")))
                                    {
                                        raceonline[i].pelakcolor = "#ab9311";
                                    }
                                    else
                                    {
                                        raceonline[i].pelakcolor = "#aaaaaa";
                                    }
                                }
                                else
                                {
                                    raceonline[i].pelakcolor = "#f5f5f5";
                                }


                                // This is the same result test and medal rule as in LoadPigeons:
                                // index becomes 1-based only for records with a result.
                                if (raceonline[i].speed == "0" && raceonline[i].timerace == "0")
                                {
                                    raceonline[i].index = 0;
                                }
                                else
                                {
                                    if (raceonline[i].index == 0)
                                    {
                                        raceonline[i].srotbe = "🥇";
                                    }
                                    else if (raceonline[i].index == 1)
                                    {
                                        raceonline[i].srotbe = "🥈";
                                    }
                                    else if (raceonline[i].index == 2)
                                    {
                                        raceonline[i].srotbe = "🥉";
                                    }
                                    else
                                    {
                                        raceonline[i].srotbe = "";
                                    }


                                    raceonline[i].index++;
                                }

                                if (String.IsNullOrEmpty(raceonline[i].userimg))
                                {
                                    raceonline[i].userimg = "xprofile.png";
                                }
                                else
                                {
                                    if (!(raceonline[i].userimg.ToLower().Contains(".jpg")))
                                    {
                                        raceonline[i].userimg = "xprofile.png";
                                    }
                                }

                                if (String.IsNullOrEmpty(raceonline[i].pigeonimg))
                                {
                                    raceonline[i].pigeonimg = "xpigeon.png";
                                }
                                else
                                {
                                    if (!(raceonline[i].pigeonimg.ToLower().Contains(".jpg")))
                                    {
                                        raceonline[i].pigeonimg = "xpigeon.png";
                                    }
                                }

                                if (lang == "ar")
                                {
                                    try
                                    {
                                        int iIndex = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                        if (iIndex == -1)
                                        {
                                            raceonline[i].pigeoncolor = "...";
                                        }
                                        else
                                        {
                                            raceonline[i].pigeoncolor = App.ListRangAR[iIndex];
                                        }

                                    }
                                    catch
                                    {
                                        raceonline[i].pigeoncolor = "...";
                                    }

                                }
                                else if (lang == "en")
                                {
                                    try
                                    {
                                        int iIndex = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                        if (iIndex == -1)
                                        {
                                            raceonline[i].pigeoncolor = "...";
                                        }
                                        else
                                        {
                                            raceonline[i].pigeoncolor = App.ListRangEN[iIndex];
                                        }

                                    }
                                    catch
                                    {
                                        raceonline[i].pigeoncolor = "...";
                                    }
                                }

                            }

                           
                            //--------

                            try
                            {

                                // This applies the same 100-per-item picker rule as LoadPigeons,
                                // with IsUserSelected held false until the main-thread callback
                                // finishes.
                                if (
                                    (pikPage.SelectedIndex < 0) ||
                                    (pikPage.Items.Count == 0) ||
                                    (pikPage.Items.Count * 100) < pigeonCounter
                                )
                                {

                                    System.Console.Write("LastSelectedIndex=");
                                    System.Console.WriteLine(pikPage.SelectedIndex);

                                    int ssSelectedIndex = pikPage.SelectedIndex;

                                    if (ssSelectedIndex < 0)
                                    {
                                        ssSelectedIndex = 0;
                                    }

                                    IsUserSelected = false;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        MakeIndex(pigeonCounter);
                                        pikPage.SelectedIndex = ssSelectedIndex;
                                        IsUserSelected = true;
                                    });
                                }

                            }
                            catch
                            {
                                IsUserSelected = true;
                            }

                            //-======
                            RefreshAgain = false;   
                            //-======

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Unlike LoadPigeons, the cached list is bound with no comparison,
                                // because this is the first display for the key.
                                clv1.ItemsSource = raceonline.ToList();
                                try
                                {
                                    xpart_view.ScrollToAsync(0, 0, false);
                                }catch { }
                            });

                            if (raceonline.Count > 0)
                            {
                                // A non-empty list is the only case that returns 1; the earlier
                                // Count check already guarantees it here.
                                ssRet = 1;
                            }
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (pigeonCounter == 0)
                                {
                                    lblPBack.Text = Localization.Instance["pig_rec_0"];
                                }
                            });
                        }


                    }
                    catch (Exception ex) {

                        // The message names LoadPigeons even though the error came from the cached
                        // path.
                        System.Console.WriteLine("LoadPigeons() Error: "+ex.Message);
                    }
                    
                }
                else
                {
                        //"response of service has a error message";
                    pigeonCounter = 0;
                }

            });

            return ssRet;

        }


        private async Task<int> LoadInfo()
        {
            return 0;
        }


        private async void btnInfo_Clicked(object sender, EventArgs e)
        {
           changeTAB(1);

            await LoadInfo();
        }

        private async void btnMorabian_Clicked(object sender, EventArgs e)
        {
            changeTAB(2);

            await LoadMaghamMorabian();
        }

        private async void btnResult_Clicked(object sender, EventArgs e)
        {
            changeTAB(0);
        }

        private async void changeTAB(int iiTab)
        {
        }

        /// <summary>
        /// Opens the race map as a modal page, with App.animationTF as the animation flag.
        /// </summary>
        private async void grViewMap_Tapped(Object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ViewOnlineRaceMap(), App.animationTF);
        }

        /// <summary>
        /// Tapping the label toggles the checkbox, so the text acts like the box itself.
        /// </summary>
        private void cbxLabelClick_Tapped(Object sender, EventArgs e)
        {
            cbxRefresh.IsChecked = !cbxRefresh.IsChecked;
        }

        /// <summary>
        /// Fills and shows the detail popup for one row. Any exception, from a bad cast, a bad
        /// parameter or a row outside raceonline, is swallowed, and the popup then stays hidden.
        /// </summary>
        private async void itemClick_Tapped(Object sender, EventArgs e)
        {
            try
            {

                // Checking for null
                if (sender == null)
                {
                    return;
                }

                //---------

                StackLayout OriginalSender = (StackLayout)sender;

                // The first gesture recognizer of the tapped StackLayout is cast to a tap
                // recognizer. Any other type throws, and the outer catch ends the handler.
                TapGestureRecognizer tap = (TapGestureRecognizer)OriginalSender.GestureRecognizers[0];

                if (tap == null)
                {
                    return;
                }

                //--------

                string parameter = tap.CommandParameter.ToString();

                if (String.IsNullOrEmpty(parameter))
                {
                    return;

                }

                // The parameter is a 1-based row number. Non-numeric text throws inside the try,
                // and values below 1 return early. Example: "4" becomes index 3.
                int row = int.Parse(parameter);

                if (row < 1)
                {
                    return;
                }

                row = row - 1;


                // SelectedRow is stored before the fields are filled, so the image handlers use
                // this row even if filling fails later.
                SelectedRow = row;

                // Indexes 0 to 2 show localized rank texts, and others show the 1-based number, so
                // index 3 shows "4".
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

                // The images were already replaced by placeholders during loading, so these
                // sources are either .jpg names or the bundled files.
                imgPigeonPop.Source = raceonline[row].pigeonimg;

                imgUserPop.Source = raceonline[row].userimg;

                lblPopPigeonName.Text = raceonline[row].pigeonname;

                lblPopMorabi.Text = raceonline[row].username;

                lblPopBashgah.Text = raceonline[row].clubname;

                lblPopPigeonPelakA.Text = raceonline[row].sall;

                lblPopPigeonPelakB.Text = raceonline[row].ringcountry;

                lblPopPigeonPelakC.Text = raceonline[row].pelak;


                // The ring colour is translated with separate lists from the pigeon colour lists:
                // an exact match in ListRangePelakFA and the same position in the target list.
                // This differs from the substring test that chose pelakcolor. For any language
                // other than "ar" or "en", the raw text is shown.
                string lang = Preferences.Get("language", "fa");

                if (lang == "ar")
                {
                    try
                    {
                        int iIndex = App.ListRangePelakFA.IndexOf(raceonline[row].ringcolor);
                        if (iIndex == -1)
                        {
                            lblPopPigeonPelakD.Text = "...";
                        }
                        else
                        {
                            lblPopPigeonPelakD.Text = App.ListRangePelakAR[iIndex];
                        }

                    }
                    catch
                    {
                        lblPopPigeonPelakD.Text = "...";
                    }

                }
                else if (lang == "en")
                {
                    try
                    {
                        int iIndex = App.ListRangePelakFA.IndexOf(raceonline[row].ringcolor);
                        if (iIndex == -1)
                        {
                            lblPopPigeonPelakD.Text = "...";
                        }
                        else
                        {
                            lblPopPigeonPelakD.Text = App.ListRangePelakEN[iIndex];
                        }

                    }
                    catch
                    {
                        lblPopPigeonPelakD.Text = "...";
                    }
                }
                else
                {
                    lblPopPigeonPelakD.Text = raceonline[row].ringcolor;

                }


                // pigeoncolor was already translated or set to "..." during loading, so it is
                // shown as stored.
                lblPopPigeonColor.Text = raceonline[row].pigeoncolor;

                // Gender starts as unknown and changes only for the exact names "gender0.png" and
                // "gender1.png", compared case-insensitively.
                lblPopPigeonGender.Text = Localization.Instance["unknow"];

                if (!String.IsNullOrEmpty(raceonline[row].gender))
                {
                    if (raceonline[row].gender.ToLower() == "gender0.png")
                    {
                        lblPopPigeonGender.Text = Localization.Instance["female"];
                    }

                    if (raceonline[row].gender.ToLower() == "gender1.png")
                    {
                        lblPopPigeonGender.Text = Localization.Instance["male"];
                    }
                }

                lblPopMasafat.Text = raceonline[row].kilometr + " " + Localization.Instance["km"];

                lblPopParvaz.Text = raceonline[row].timerace;

                lblPopSpeedA.Text = raceonline[row].speed + " " + Localization.Instance["in_meter_min"];

                lblPopSpeedB.Text = raceonline[row].speed2 + " " + Localization.Instance["in_km_hour"];

                // The end date is converted with MyClass.ConvertToGregorianDate for any language
                // other than "fa" or when App.Mobile starts with "07". Only the "07" case also
                // subtracts App.defiqtime minutes through MyClass.SubtractMinutes.
                if (lang != "fa" || MyClass.vbStartsWith(App.Mobile, "07"))
                {
                    String endDateTime = MyClass.ConvertToGregorianDate(raceonline[row].enddate) + " " + raceonline[row].endtime;
                    if (MyClass.vbStartsWith(App.Mobile, "07"))
                    {
                        endDateTime = MyClass.SubtractMinutes(endDateTime, App.defiqtime);
                    }
                    lblPopDatetime.Text = endDateTime;
                }
                else
                {
                    // In "fa" without the "07" prefix, the date and time are shown as received.
                    lblPopDatetime.Text = raceonline[row].enddate + " " + raceonline[row].endtime;
                }

                // A device value longer than 5 characters selects the "by_renletix" text. Shorter,
                // empty or null values select "by_old_way".
                if (MyClass.vbLength(raceonline[row].device) > 5)
                {
                    lblPopSabt.Text = Localization.Instance["by_renletix"];
                }
                else
                {
                    lblPopSabt.Text = Localization.Instance["by_old_way"];
                }


                // The overlay and popup are made visible before fading in: the outer popup fades
                // quickly, then the frame fades more slowly.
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
        /// The closing steps run in the reverse order of opening. Visibility is turned off only
        /// after both fades finish, so the animation stays visible.
        /// </summary>
        private async void btnPopClose_Clicked(System.Object sender, System.EventArgs e)
        {
            await popFrame.FadeTo(0, 300);

            await PigeonPopup.FadeTo(0, 50);

            PigeonPopup.IsVisible = false;

            boxDOD.IsVisible = false;
        }

        /// <summary>
        /// This runs the same closing sequence as btnPopClose_Clicked; the two handlers must stay
        /// in step.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(Object sender, EventArgs e)
        {
            await popFrame.FadeTo(0, 300);

            await PigeonPopup.FadeTo(0, 50);

            PigeonPopup.IsVisible = false;

            boxDOD.IsVisible = false;
        }


        /// <summary>
        /// Opens the pigeon image in AxView. It shows the pgn_ax_emt toast when no row was tapped,
        /// the name is empty, or it lacks ".jpg", which includes every placeholder set during
        /// loading.
        /// </summary>
        private async void TapimgPigeonPop(System.Object sender, System.EventArgs e)
        {

            if (SelectedRow < 0)
            {
                MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
                return;
            }

            // SelectedRow is not checked against the current raceonline size. A reload that
            // shortens the list can make this index throw, and this handler has no try.
            if (String.IsNullOrEmpty(raceonline[SelectedRow].pigeonimg))
            {
                MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
            }
            else
            {
                if (!(raceonline[SelectedRow].pigeonimg.ToLower().Contains(".jpg")))
                {
                    MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
                }
                else
                {
                    // The title and source go to App static fields just before AxView is created,
                    // so they must be set first.
                    App.ImgAxTitle = raceonline[SelectedRow].pigeonname;

                    App.ImgAxSource = raceonline[SelectedRow].pigeonimg;

                    await Navigation.PushModalAsync(new AxView(), App.animationTF);
                }

            }

        }

        /// <summary>
        /// This works the same way as TapimgPigeonPop for the user image, with the usr_ax_emt toast
        /// and the username as title.
        /// </summary>
        private async void TapimgUserPop(System.Object sender, System.EventArgs e)
        {

            if (SelectedRow < 0)
            {
                MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                return;
            }

            if (String.IsNullOrEmpty(raceonline[SelectedRow].userimg))
            {
                MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
            }
            else
            {
                if (!(raceonline[SelectedRow].userimg.ToLower().Contains(".jpg")))
                {
                    MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                }
                else
                {
                    // The same static fields are overwritten, so AxView shows whichever image was
                    // chosen last.
                    App.ImgAxTitle = raceonline[SelectedRow].username;

                    App.ImgAxSource = raceonline[SelectedRow].userimg;

                    await Navigation.PushModalAsync(new AxView(), App.animationTF);
                }

            }

        }


    }
}

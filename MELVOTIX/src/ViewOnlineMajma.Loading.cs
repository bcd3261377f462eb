/*
 * Loads the live results and the summary of the selected online race (App.selectedmajma4online),
 * from the server or from the local text cache, and binds them to this page's views. LoadResult
 * and LoadCacheResult do their work inside Task.Run and share the raceonline list, pigeonCounter,
 * RefreshAgain and MyDataRace fields. They send every view change through
 * Device.BeginInvokeOnMainThread. Both decorate each row the same way: layout values, rank, ring
 * fill colour, medal, fallback images and translated colour names. LoadCacheResult puts the cached
 * record in MyDataRace, and LoadResult compares that record with the server reply so it can skip
 * rebinding identical text. LoadInfo fetches the race summary on the calling thread, fills labels
 * and App map fields, and caches the reply.
 */
using System; using Plugin.SimpleAudioPlayer; using Xamarin.Essentials; using MELVOTIX.Models; using System.Collections.Generic; using System.Linq; using System.Text.Json; using System.Threading.Tasks; using Xamarin.Forms; using Xamarin.Forms.Xaml; using System.Timers;

namespace MELVOTIX
{
    public partial class ViewOnlineMajma : ContentPage
    {
        /// <summary>
        /// Fetches one 100-row page of live results for the selected race, decorates every row,
        /// binds the rows to clv1 and caches the first page. It runs only while LocalTab is 0. The
        /// request and the per-row loop run inside Task.Run so they stay off the UI thread.
        /// </summary>
        async Task LoadResult()
        {
            // Takes a snapshot of the tab at call time. The bind step later compares it with
            // LocalTab, so a reply that arrives after the user has switched tabs does not replace
            // the list.
            var ssLocalTab = LocalTab;
            await Task.Run(async () =>
            {
                // Results are fetched only for tab 0. Any other tab returns before the loading
                // indicator is shown or a request is sent.
                if (LocalTab != 0)
                {
                    return;
                }
                // The loading indicator sttab1 appears only while nothing has been counted yet
                // (pigeonCounter is 0), so repeated refreshes of a filled list do not flash it.
                Device.BeginInvokeOnMainThread(() => {
                    if (pigeonCounter == 0)
                    {
                        sttab1.IsVisible = true;
                    }
                });
                // The request carries the action name and the race id. v1 and v2 carry the row
                // window and v3 the last known count, all as strings.
                Req req = new Req();
                req.req = "getmajmaonline";
                req.v0 = App.selectedmajma4online.id.ToString();
                // The cache key joins the request name, the race id and the selected year, for
                // example getmajmaonline followed by 12 and the year value. LoadCacheResult builds
                // the same key, so it reads what this method stores.
                var ssReqKey = req.req + req.v0 + App.SelectedYear; var ssFisrtPage = true;
                int xcurrnetpage = 0;
                // Works out the row window from the page picker's text. Each picker item holds the
                // localized 'page' word and a space in front of the number.
                try
                {
                    if (pikPage.Items.Count > 0)
                    {
                        // Strips the localized prefix and then parses the number. An item that
                        // does not parse falls back to the first window.
                        if (int.TryParse(pikPage.SelectedItem.ToString().Replace(Localization.Instance["page"] + " ", "")
                            , out xcurrnetpage))
                        {
                            Console.WriteLine($"SelectIndex1");
                            ssFisrtPage = false;
                            // Turns a 1-based page number into a row range. Page 3 gives v1 =
                            // (3-1)*100 = 200 and v2 = 200+99 = 299.
                            xcurrnetpage = (xcurrnetpage - 1) * 100;
                            req.v1 = xcurrnetpage.ToString();
                            xcurrnetpage = xcurrnetpage + 99;
                            req.v2 = xcurrnetpage.ToString();
                            // Page 1 produces exactly 0 and 99, so it still counts as the first
                            // page and can be cached.
                            if (req.v1 == "0" && req.v2 == "99")
                            {
                                ssFisrtPage = true;
                            }
                        }
                        else
                        {
                            Console.WriteLine($"SelectIndex2");
                            req.v1 = "0";
                            req.v2 = "99";
                            ssFisrtPage = true;
                        }
                    }
                    else
                    {
                        // An empty picker, before MakeIndex has built any pages, means the first
                        // window: rows 0 to 99.
                        Console.WriteLine($"SelectIndex3");
                        req.v1 = "0";
                        req.v2 = "99";
                        ssFisrtPage = true;
                    }
                }
                catch
                {
                    // Any exception while reading the picker, such as a null SelectedItem, also
                    // falls back to the first window.
                    Console.WriteLine($"SelectIndex4");
                    req.v1 = "0";
                    req.v2 = "99";
                    ssFisrtPage = true;
                }

                // v3 normally sends the last known count (pigeonCounter). When RefreshAgain is set
                // it sends 0 instead. RefreshAgain is cleared only after a non-empty reply has
                // been decorated.
                if (RefreshAgain)
                {
                    req.v3 = "0";
                }
                else
                {
                    req.v3 = pigeonCounter.ToString();
                }

                Console.WriteLine("LastCount = " + req.v3);

                // The reply is matched by prefix in this order: 'true,zero', then 'true,repeat',
                // then anything not starting with App.ErrorOfSendRequest is parsed as a JSON array
                // of rows. An error reply goes to the last else.
                var data = await MyClass.SendRequestPostAsync(req);

                // 'true,zero' resets the count, shows the empty-results label, unbinds the list
                // and deletes the cached record for this key, so LoadCacheResult will find nothing
                // under it.
                if (MyClass.vbStartsWith(data, "true,zero"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Resetting the count to 0 makes the next call send v3 as 0 and lets the
                        // loading indicator show again.
                        pigeonCounter = 0;
                        lblPBack.Text = Localization.Instance["pig_rec_0"];
                        clv1.ItemsSource = null;
                        App.Database.DeleteTextAsync(ssReqKey);
                    });
                }
                else if (MyClass.vbStartsWith(data, "true,repeat"))
                {
                    // 'true,repeat' leaves the current list in place. It clears the view and the
                    // cache only when no rows had been counted yet.
                    Console.WriteLine("#########Repeated = " + pigeonCounter.ToString());
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (pigeonCounter == 0)
                        {
                            lblPBack.Text = Localization.Instance["pig_rec_0"];
                            App.Database.DeleteTextAsync(ssReqKey);
                            clv1.ItemsSource = null;
                        }
                    });
                }
                else
                if (!MyClass.vbStartsWith(data, App.ErrorOfSendRequest))
                {
                    // Any exception from parsing or decorating is logged and swallowed, and the
                    // list keeps what it had. The slUpDown update after the catch still runs.
                    try
                    {
                        // raceonline is a page field shared with LoadCacheResult. Each parse
                        // replaces it with a fresh list.
                        raceonline = JsonSerializer.Deserialize<List<OnlineRacePigeonType>>(data);
                        if (raceonline.Count > 0)
                        {
                            if (App.selectedmajma4online.vaziat==1)
                            {
                                //مسابقه فعال است، بیپ بزن
                                MyClass.PlaySound();
                            }
                            // The total count comes from the first row's okcounter, not from the
                            // number of rows in this page. It drives the picker rebuild and
                            // slUpDown below.
                            pigeonCounter = raceonline[0].okcounter;
                            Console.WriteLine("*******pigeonCounter = " + pigeonCounter.ToString());
                            Device.BeginInvokeOnMainThread(() =>
                            {
                            });
                            // The language is read once per batch. 'fa' is the default, and only
                            // 'ar' and 'en' trigger translation of the colour names further down.
                            var lang = Preferences.Get("language", "fa");
                            for (int i = 0; i < raceonline.Count; i++)
                            {
                                        // Each row's usertell is replaced by the output of
                                        // MyClass.MaskLast5 before binding, so the bound row does
                                        // not hold the value as received.
                                        raceonline[i].usertell=MyClass.MaskLast5(raceonline[i].usertell);

                                // Copies the page's current layout values into every row so the
                                // item template can bind to them per row.
                                raceonline[i].pspacing=pspacing;
                                raceonline[i].pelakpadding=pelakpadding;
                                raceonline[i].fontsize=fontsize;
                                raceonline[i].frameedge=frameedge;
                                raceonline[i].framemargin=framemargin;
                                raceonline[i].textmargin=textmargin;
                                raceonline[i].textmargin2=textmargin2;
                                raceonline[i].col2padding=col2padding;
                                raceonline[i].height1=height1;
                                raceonline[i].col1=col1;
                                raceonline[i].col2=col2;
                                raceonline[i].col3=col3;

                                // rotbe is the 1-based position within this page's array, so the
                                // first row gets "1". The server's index is handled separately
                                // below.
                                raceonline[i].rotbe = (i + 1).ToString();

                                // Picks a hex fill for the ring badge by substring match on the
                                // Persian colour name. The first match wins, so for a name
                                // containing two colour words the order of these checks decides.
                                // This must run before the translation step, which overwrites
                                // ringcolor with an Arabic or English list entry that these
                                // Persian checks are not written against.
                                if (MyClass.vbLength(raceonline[i].ringcolor) > 0)
                                {
                                    if (raceonline[i].ringcolor.Contains("قرمز"))
                                    {
                                        raceonline[i].pelakcolor = "#ff7373";
                                    }
                                    else
                                      if (raceonline[i].ringcolor.Contains("سبز"))
                                    {
                                        raceonline[i].pelakcolor = "#73b973";
                                    }
                                    else
                                      if (raceonline[i].ringcolor.Contains("آبی") || raceonline[i].ringcolor.Contains("ابی"))
                                    {
                                        // Both spellings tested in the condition above get the
                                        // same fill.
                                        raceonline[i].pelakcolor = "#7373ff";
                                    }
                                    else
                                      if (raceonline[i].ringcolor.Contains("زرد"))
                                    {
                                        raceonline[i].pelakcolor = "#ffff73";
                                    }
                                    else
                                      if (raceonline[i].ringcolor.Contains("سفید"))
                                    {
                                        raceonline[i].pelakcolor = "#ffffff";
                                    }
                                    else
                                      if (raceonline[i].ringcolor.Contains("مشکی"))
                                    {
                                        raceonline[i].pelakcolor = "#444444";
                                    }
                                    else
                                      if (raceonline[i].ringcolor.Contains("صورتی"))
                                    {
                                        raceonline[i].pelakcolor = "#ffdfe5";
                                    }
                                    else
                                      if (raceonline[i].ringcolor.Contains("طوسی"))
                                    {
                                        raceonline[i].pelakcolor = "#888888";
                                    }
                                    else
                                      if (raceonline[i].ringcolor.Contains("نارنجی"))
                                    {
                                        raceonline[i].pelakcolor = "#ffc966";
                                    }
                                    else
                                      if (raceonline[i].ringcolor.Contains("بنفش"))
                                    {
                                        raceonline[i].pelakcolor = "#b973b9";
                                    }
                                    else
                                      if (raceonline[i].ringcolor.Contains("قهوه ای"))
                                    {
                                        raceonline[i].pelakcolor = "#6f4a32";
                                    }
                                    else
                                      if (raceonline[i].ringcolor.Contains("طلایی"))
                                    {
                                        raceonline[i].pelakcolor = "#ab9311";
                                    }
                                    else
                                    {
                                        // A non-empty but unrecognized name gets the same neutral
                                        // grey as an empty one.
                                        raceonline[i].pelakcolor = "#aaaaaa";
                                    }
                                }
                                else
                                {
                                    raceonline[i].pelakcolor = "#aaaaaa";
                                }



                                // index is the server's 0-based rank. Ranks 0, 1 and 2 get the
                                // gold, silver and bronze medal emoji, and every other rank gets
                                // an empty string.
                                if (raceonline[i].index == 0)
                                {
                                    raceonline[i].srotbe = "🥇";
                                }
                                else
                                if (raceonline[i].index == 1)
                                {
                                    raceonline[i].srotbe = "🥈";
                                }
                                else
                                if (raceonline[i].index == 2)
                                {
                                    raceonline[i].srotbe = "🥉";
                                }
                                else
                                {
                                    raceonline[i].srotbe = "";
                                }

                                // Shifted to 1-based after the medal check, so the check must stay
                                // above this line; server index 0 becomes 1 and keeps the gold
                                // medal. The rows are freshly parsed on every call, so the shift
                                // is not applied twice.
                                raceonline[i].index = raceonline[i].index + 1;

                                // Keeps the image name only if it contains .jpg, in any case
                                // because of ToLower. Null, empty, or other names such as
                                // photo.PNG are swapped for the bundled xprofile.png.
                                if (string.IsNullOrEmpty(raceonline[i].userimg))
                                {
                                    raceonline[i].userimg = "xprofile.png";
                                }
                                else
                                  if (!raceonline[i].userimg.ToLower().Contains(".jpg"))
                                {
                                    raceonline[i].userimg = "xprofile.png";
                                }

                                // The pigeon photo follows the same rule, with xpigeon.png as the
                                // fallback.
                                if (string.IsNullOrEmpty(raceonline[i].pigeonimg))
                                {
                                    raceonline[i].pigeonimg = "xpigeon.png";
                                }
                                else
                                  if (!raceonline[i].pigeonimg.ToLower().Contains(".jpg"))
                                {
                                    raceonline[i].pigeonimg = "xpigeon.png";
                                }

                                // Translation works by position. The Persian name's index in
                                // App.ListRangePelakFA selects the entry at the same index in
                                // ListRangePelakAR; for example, index 4 in the FA list gives item
                                // 4 of the AR list. A name that is not found becomes '...'.
                                if (lang == "ar")
                                {
                                    // The catch turns an out-of-range index or a missing list into
                                    // '...'. The paired lists therefore need the same length and
                                    // order.
                                    try
                                    {
                                        var indexof_ = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
                                        if (indexof_ == -1)
                                        {
                                            raceonline[i].ringcolor = "...";
                                        }
                                        else
                                        {
                                            raceonline[i].ringcolor = App.ListRangePelakAR[indexof_];
                                        }
                                    }
                                    catch
                                    {
                                        raceonline[i].ringcolor = "...";
                                    }

                                    // The pigeon's body colour uses its own pair of lists,
                                    // App.ListRangFA and App.ListRangAR, with the same positional
                                    // lookup and fallback.
                                    try
                                    {
                                        var indexof_ = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                        if (indexof_ == -1)
                                        {
                                            raceonline[i].pigeoncolor = "...";
                                        }
                                        else
                                        {
                                            raceonline[i].pigeoncolor = App.ListRangAR[indexof_];
                                        }
                                    }
                                    catch
                                    {
                                        raceonline[i].pigeoncolor = "...";
                                    }
                                }
                                else

                                    if (lang == "en")
                                {
                                    // English uses the same positional scheme with the EN lists.
                                    // For 'fa' or any other language the Persian text is left
                                    // unchanged.
                                    try
                                    {
                                        var indexof_ = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
                                        if (indexof_ == -1)
                                        {
                                            raceonline[i].ringcolor = "...";
                                        }
                                        else
                                        {
                                            raceonline[i].ringcolor = App.ListRangePelakEN[indexof_];
                                        }
                                    }
                                    catch
                                    {
                                        raceonline[i].ringcolor = "...";
                                    }

                                    try
                                    {
                                        var indexof_ = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                        if (indexof_ == -1)
                                        {
                                            raceonline[i].pigeoncolor = "...";
                                        }
                                        else
                                        {
                                            raceonline[i].pigeoncolor = App.ListRangEN[indexof_];
                                        }
                                    }
                                    catch
                                    {
                                        raceonline[i].pigeoncolor = "...";
                                    }
                                }
                            }

                            try
                            {
                                // Rebuilds the page picker when nothing is selected, when it has
                                // no items, or when its pages cannot cover the count. For example,
                                // 2 items cover 200 rows, so a count of 250 triggers MakeIndex.
                                if (pikPage.SelectedIndex < 0 || pikPage.Items.Count == 0||(pikPage.Items.Count*100)<pigeonCounter)
                                {
                                    Console.Write("LastSelectedIndex=");
                                    Console.WriteLine(pikPage.SelectedIndex);
                                    // Keeps the current page after the rebuild. When nothing was
                                    // selected, -1 becomes 0, the first page.
                                    var ssSelectedIndex = pikPage.SelectedIndex;
                                    if (ssSelectedIndex < 0)
                                    {
                                        ssSelectedIndex = 0;
                                    }
                                    // IsUserSelected stays false from here until the main-thread
                                    // block has rebuilt the items and restored the selection. The
                                    // catch sets it back to true so an exception in this part does
                                    // not leave it false.
                                    IsUserSelected = false;
                                    Device.BeginInvokeOnMainThread(() => {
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




                            // Cleared here so the next refresh sends pigeonCounter as v3 again.
                            RefreshAgain = false;

                            //چک کردن برای ست نشدن از کش
                            var ssNotLoad = false; if (MyDataRace != null && MyDataRace.Content == data)
                            {
                                // When the reply text equals the record LoadCacheResult put in
                                // MyDataRace, the rebind, the scroll reset and the cache write are
                                // all skipped.
                                ssNotLoad = true;
                            }

                            if (!ssNotLoad)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // The list is bound only if the tab is still the one captured
                                    // at the start. It gets a ToList copy, separate from the
                                    // raceonline field that later loads replace. The scroll reset
                                    // below runs either way.
                                    if (ssLocalTab==LocalTab)
                                    clv1.ItemsSource = raceonline.ToList();
                                    try
                                    {
                                        // ScrollToAsync is not awaited, so this try covers only
                                        // exceptions thrown while starting it.
                                        xpart_view.ScrollToAsync(0, 0, false);
                                    }
                                     catch {
                                        
                                    }
                                });
                                // Only a non-empty first page is stored, so from this method the
                                // record under this key always holds page 1 rows, whatever page
                                // was viewed last.
                                if (raceonline.Count>0 && ssFisrtPage)
                                {
                                    await App.Database.SaveOrUpdateTextAsync(ssReqKey, data);
                                }
                             
                            }
                          
                        }
                        else
                        {
                            // An empty array while nothing has been counted shows the
                            // empty-results label but leaves clv1 bound as it was.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (pigeonCounter == 0)
                                {
                                    lblPBack.Text = Localization.Instance["pig_rec_0"];
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("LoadResult() Error: " + ex.Message);
                    }

                    // slUpDown appears only on tab 0, only for a race with vaziat above 0, and
                    // only when more than 100 rows exist. For example, 101 shows it, while 100
                    // fits on one page and hides it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (LocalTab == 0 && App.selectedmajma4online.vaziat > 0)
                        {
                            if (pigeonCounter > 100)
                            {
                                slUpDown.IsVisible = true;
                            }
                            else
                            {
                                slUpDown.IsVisible = false;
                            }
                        }
                        else
                        {
                            slUpDown.IsVisible = false;
                        }

                    });
                }
                else
                {
                    // On a request error the count is reset, so the next call sends v3 as 0 and
                    // the loading indicator can show again.
                    pigeonCounter = 0;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        slUpDown.IsVisible = false;
                    });
                }
                // Runs after every reply branch and hides the indicator shown at the start.
                Device.BeginInvokeOnMainThread(() =>
                {
                    sttab1.IsVisible = false;
                });
            });

        }


        /// <summary>
        /// Restores the last cached first page for the selected race from App.Database, then
        /// decorates and binds it like LoadResult, without a network request or a page window. It
        /// sets MyDataRace, which LoadResult compares with the live reply, and ItsCached. Unlike
        /// LoadResult, it has no tab-0 check, does not beep and does not delete the cache.
        /// </summary>
        async Task LoadCacheResult()
        {
            // Takes the same kind of tab snapshot as LoadResult and checks it before binding.
            var ssLocalTab = LocalTab;
            await Task.Run(async () =>
            {
                Device.BeginInvokeOnMainThread(() => {
                    if (pigeonCounter == 0)
                    {
                        sttab1.IsVisible = true;
                    }
                });
                Req req = new Req();
                req.req = "getmajmaonline";
                req.v0 = App.selectedmajma4online.id.ToString();
                // Must match the key LoadResult saves under, or no record is found.
                var ssReqKey = req.req + req.v0 + App.SelectedYear;

                if (RefreshAgain)
                {
                    req.v3 = "0";
                }
                else
                {
                    req.v3 = pigeonCounter.ToString();
                }

                Console.WriteLine("LastCount = " + req.v3);

                var data = string.Empty;

                // The record stays in MyDataRace even when its content is empty. ItsCached ends up
                // true only when a record with non-empty content was found.
                MyDataRace = await App.Database.GetTextByIdAsync(ssReqKey); if (MyDataRace == null)
                {
                    ItsCached = false;
                    return;
                }
                else
                {
                    ItsCached = true; data = MyDataRace.Content;
                    if (MyClass.vbLength(data) == 0)
                    {
                        ItsCached = false;
                        return;
                    }
                    // Cached 'true,zero' or 'true,repeat' text only updates the empty-results
                    // label, and only when the count is 0. Unlike LoadResult, it neither unbinds
                    // the list nor deletes the record.
                    if (MyClass.vbStartsWith(data, "true,zero"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (pigeonCounter == 0)
                            {
                                lblPBack.Text = Localization.Instance["pig_rec_0"];
                            }
                        });
                    }
                    else if (MyClass.vbStartsWith(data, "true,repeat"))
                    {
                        Console.WriteLine("#########Repeated = " + pigeonCounter.ToString());
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (pigeonCounter == 0)
                            {
                                lblPBack.Text = Localization.Instance["pig_rec_0"];
                            }
                        });
                    }
                    else
                   if (!MyClass.vbStartsWith(data, App.ErrorOfSendRequest))
                    {
                        try
                        {
                            // Parsed into the same shared raceonline field that LoadResult uses,
                            // so whichever call finishes last decides its content.
                            raceonline = JsonSerializer.Deserialize<List<OnlineRacePigeonType>>(data);
                            if (raceonline.Count > 0)
                            {
                                // The count comes from the first cached row's okcounter, so the
                                // picker and slUpDown reflect the count from when the page was
                                // cached.
                                pigeonCounter = raceonline[0].okcounter;
                                Console.WriteLine("*******pigeonCounter = " + pigeonCounter.ToString());
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                });
                                var lang = Preferences.Get("language", "fa");
                                for (int i = 0; i < raceonline.Count; i++)
                                {
                                    // The row decoration below mirrors LoadResult step by step. A
                                    // change to one loop needs the same change in the other, or
                                    // cached and live rows will look different.
                                    raceonline[i].usertell=MyClass.MaskLast5(raceonline[i].usertell);
                                    raceonline[i].pspacing=pspacing;
                            raceonline[i].pelakpadding=pelakpadding;
                            raceonline[i].fontsize=fontsize;
                            raceonline[i].frameedge=frameedge;
                            raceonline[i].framemargin=framemargin;
                            raceonline[i].textmargin=textmargin;
                            raceonline[i].textmargin2=textmargin2;
                            raceonline[i].col2padding=col2padding;
                            raceonline[i].height1=height1;
                            raceonline[i].col1=col1;
                            raceonline[i].col2=col2;
                            raceonline[i].col3=col3;

                                    raceonline[i].rotbe = (i + 1).ToString();

                                    // Uses the same ring-colour table and check order as
                                    // LoadResult, applied before translation.
                                    if (MyClass.vbLength(raceonline[i].ringcolor) > 0)
                                    {
                                        if (raceonline[i].ringcolor.Contains("قرمز"))
                                        {
                                            raceonline[i].pelakcolor = "#ff7373";
                                        }
                                        else
                                      if (raceonline[i].ringcolor.Contains("سبز"))
                                        {
                                            raceonline[i].pelakcolor = "#73b973";
                                        }
                                        else
                                      if (raceonline[i].ringcolor.Contains("آبی") || raceonline[i].ringcolor.Contains("ابی"))
                                        {
                                            raceonline[i].pelakcolor = "#7373ff";
                                        }
                                        else
                                      if (raceonline[i].ringcolor.Contains("زرد"))
                                        {
                                            raceonline[i].pelakcolor = "#ffff73";
                                        }
                                        else
                                      if (raceonline[i].ringcolor.Contains("سفید"))
                                        {
                                            raceonline[i].pelakcolor = "#ffffff";
                                        }
                                        else
                                      if (raceonline[i].ringcolor.Contains("مشکی"))
                                        {
                                            raceonline[i].pelakcolor = "#444444";
                                        }
                                        else
                                      if (raceonline[i].ringcolor.Contains("صورتی"))
                                        {
                                            raceonline[i].pelakcolor = "#ffdfe5";
                                        }
                                        else
                                      if (raceonline[i].ringcolor.Contains("طوسی"))
                                        {
                                            raceonline[i].pelakcolor = "#888888";
                                        }
                                        else
                                      if (raceonline[i].ringcolor.Contains("نارنجی"))
                                        {
                                            raceonline[i].pelakcolor = "#ffc966";
                                        }
                                        else
                                      if (raceonline[i].ringcolor.Contains("بنفش"))
                                        {
                                            raceonline[i].pelakcolor = "#b973b9";
                                        }
                                        else
                                      if (raceonline[i].ringcolor.Contains("قهوه ای"))
                                        {
                                            raceonline[i].pelakcolor = "#6f4a32";
                                        }
                                        else
                                      if (raceonline[i].ringcolor.Contains("طلایی"))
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
                                        raceonline[i].pelakcolor = "#aaaaaa";
                                    }



                                    // Takes the medal from the 0-based server index, then shifts
                                    // the index to 1-based.
                                    if (raceonline[i].index == 0)
                                    {
                                        raceonline[i].srotbe = "🥇";
                                    }
                                    else
                                if (raceonline[i].index == 1)
                                    {
                                        raceonline[i].srotbe = "🥈";
                                    }
                                    else
                                if (raceonline[i].index == 2)
                                    {
                                        raceonline[i].srotbe = "🥉";
                                    }
                                    else
                                    {
                                        raceonline[i].srotbe = "";
                                    }

                                    raceonline[i].index = raceonline[i].index + 1;

                                    if (string.IsNullOrEmpty(raceonline[i].userimg))
                                    {
                                        raceonline[i].userimg = "xprofile.png";
                                    }
                                    else
                                  if (!raceonline[i].userimg.ToLower().Contains(".jpg"))
                                    {
                                        raceonline[i].userimg = "xprofile.png";
                                    }

                                    if (string.IsNullOrEmpty(raceonline[i].pigeonimg))
                                    {
                                        raceonline[i].pigeonimg = "xpigeon.png";
                                    }
                                    else
                                      if (!raceonline[i].pigeonimg.ToLower().Contains(".jpg"))
                                    {
                                        raceonline[i].pigeonimg = "xpigeon.png";
                                    }

                                    // The cache stores the raw server text untranslated, so the
                                    // colour names are translated here by the current language
                                    // setting, using the same positional FA-to-AR/EN lookup.
                                    if (lang == "ar")
                                    {
                                        try
                                        {
                                            var indexof_ = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
                                            if (indexof_ == -1)
                                            {
                                                raceonline[i].ringcolor = "...";
                                            }
                                            else
                                            {
                                                raceonline[i].ringcolor = App.ListRangePelakAR[indexof_];
                                            }
                                        }
                                        catch
                                        {
                                            raceonline[i].ringcolor = "...";
                                        }

                                        try
                                        {
                                            var indexof_ = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                            if (indexof_ == -1)
                                            {
                                                raceonline[i].pigeoncolor = "...";
                                            }
                                            else
                                            {
                                                raceonline[i].pigeoncolor = App.ListRangAR[indexof_];
                                            }
                                        }
                                        catch
                                        {
                                            raceonline[i].pigeoncolor = "...";
                                        }
                                    }
                                    else
                                        if (lang == "en")
                                    {
                                        try
                                        {
                                            var indexof_ = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
                                            if (indexof_ == -1)
                                            {
                                                raceonline[i].ringcolor = "...";
                                            }
                                            else
                                            {
                                                raceonline[i].ringcolor = App.ListRangePelakEN[indexof_];
                                            }
                                        }
                                        catch
                                        {
                                            raceonline[i].ringcolor = "...";
                                        }

                                        try
                                        {
                                            var indexof_ = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                            if (indexof_ == -1)
                                            {
                                                raceonline[i].pigeoncolor = "...";
                                            }
                                            else
                                            {
                                                raceonline[i].pigeoncolor = App.ListRangEN[indexof_];
                                            }
                                        }
                                        catch
                                        {
                                            raceonline[i].pigeoncolor = "...";
                                        }
                                    }

                                }
                                try
                                {
                                    // Same picker rebuild rule as LoadResult. For example, an
                                    // empty picker with a cached count of 150 is rebuilt by
                                    // MakeIndex.
                                    if (pikPage.SelectedIndex < 0 || pikPage.Items.Count == 0 || (pikPage.Items.Count * 100) < pigeonCounter)
                                    {
                                        Console.Write("LastSelectedIndex=");
                                        Console.WriteLine(pikPage.SelectedIndex);
                                        var ssSelectedIndex = pikPage.SelectedIndex;
                                        if (ssSelectedIndex < 0)
                                        {
                                            ssSelectedIndex = 0;
                                        }
                                        IsUserSelected = false;
                                        Device.BeginInvokeOnMainThread(() => {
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


                                // Cleared after a non-empty cached list, so the next LoadResult
                                // call sends the restored count as v3.
                                RefreshAgain = false;

                                // There is no content comparison here, unlike LoadResult, so each
                                // call with rows rebinds the list from a ToList copy.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (ssLocalTab==LocalTab)
                                    clv1.ItemsSource = raceonline.ToList();
                                    try
                                    {
                                        xpart_view.ScrollToAsync(0, 0, false);
                                    }
                                    catch
                                    {

                                    }
                                });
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
                        catch (Exception ex)
                        {
                            // Parse or decoration errors are logged and swallowed, and the list
                            // stays as it was.
                            Console.WriteLine("LoadResult() Error: " + ex.Message);
                        }

                        // Same slUpDown rule as LoadResult, based on the restored count.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (LocalTab == 0 && App.selectedmajma4online.vaziat > 0)
                            {
                                if (pigeonCounter > 100)
                                {
                                    slUpDown.IsVisible = true;
                                }
                                else
                                {
                                    slUpDown.IsVisible = false;
                                }
                            }
                            else
                            {
                                slUpDown.IsVisible = false;
                            }
                        });
                    }
                    else
                    {
                        // Cached text that starts with the error prefix resets the count and hides
                        // slUpDown.
                        pigeonCounter = 0;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            slUpDown.IsVisible = false;
                        });
                    }
                }

                // Reached by every branch after a record with content has been read.
                Device.BeginInvokeOnMainThread(() =>
                {
                    sttab1.IsVisible = false;
                });
            });
        }




        /// <summary>
        /// Fetches the race summary ('majmainfo') for the selected race and fills the info labels,
        /// the club logo strip and the App.onlinemap_* fields. It has no Task.Run and sets views
        /// directly, so it needs to be called on the main thread. It returns 0 on every path that
        /// completes.
        /// </summary>
        async Task<int> LoadInfo()
        {
            // The indicator sttab2 stays visible only on a first fetch. It is hidden again at once
            // when a cached summary with content is in MyDataInfo, or when an earlier call has
            // already filled the labels (MyDataInfoBOOL).
            sttab2.IsVisible = true;

            if (MyDataInfo != null && MyClass.vbLength(MyDataInfo.Content) > 0)
            {
                sttab2.IsVisible = false;
            }

            if (MyDataInfoBOOL)
            {
                sttab2.IsVisible = false;
            }

            Req req = new Req();
            req.req = "majmainfo";
            req.v0 = App.selectedmajma4online.id.ToString();
            // The key is built like the result key, but with majmainfo, for example majmainfo
            // followed by the race id and the year.
            var ssReqKey = req.req + req.v0 + App.SelectedYear;
            var data = await MyClass.SendRequestPostAsync(req);

            // An error reply leaves the labels as they were; only the indicator is hidden.
            if (!MyClass.vbStartsWith(data, App.ErrorOfSendRequest))
            {
                try
                {
                    raceinfo = JsonSerializer.Deserialize<List<RaceInfoType>>(data);



                    // When the reply equals the cached summary in MyDataInfo, the labels, the App
                    // map fields and the cache write are all left alone.
                    var ssNotLoad = false;
                    if (MyDataInfo != null && MyDataInfo.Content == data)
                    {
                        ssNotLoad = true;
                    }

                    if (!ssNotLoad)
                    {
                        // An empty array changes nothing and leaves MyDataInfoBOOL as it was.
                        if (raceinfo.Count > 0)
                        {
                            // The logo size is 30 passed through MyClass.DSW, and it is used for
                            // both width and height.
                            var logoSize = MyClass.DSW(30);
                            var logos = new List<ImageModel>();

                            string clubNames = "";
                            string raceTitles = "";
                            string destinations = "";
                            int userCount = 0;
                            int pigeonCount = 0;

                            // Each row is one club. Names, titles and destinations become
                            // newline-separated texts in row order, while users and pigeons are
                            // summed. For example, two rows with 5 and 7 users give userCount 12
                            // and two-line texts.
                            for (int i = 0; i < raceinfo.Count; i++)
                            {
                                // A separator goes before every item except the first, so no text
                                // ends with an empty line.
                                if (i > 0)
                                {
                                    clubNames = clubNames + Environment.NewLine;
                                    raceTitles = raceTitles + Environment.NewLine;
                                    destinations = destinations + Environment.NewLine;
                                }

                                clubNames = clubNames + raceinfo[i].clubname;

                                raceTitles = raceTitles + raceinfo[i].onvanmosabeghe;

                                 

                                destinations = destinations + raceinfo[i].maghsad;
                                
                                userCount = userCount + raceinfo[i].usercount;
                                pigeonCount = pigeonCount + raceinfo[i].pcount;

                                logos.Add(new ImageModel
                                {
                                    ImageUrl = raceinfo[i].clublogo,
                                    ImageWidth = logoSize,
                                    ImageHeight = logoSize,
                                });
                            }
                            // Gets a ToList copy, so clvax holds its own list instance.
                            clvax. ItemsSource = logos.ToList(); 
                            lblState.Text = App.selectedmajma4online.name;
                            lblClub.Text = clubNames;
                            lblRace.Text = raceTitles;
                            // The start point, distance, coordinates, GPS data and status come
                            // from the first row only. All destinations are shown, but
                            // App.onlinemap_to takes only the first one.
                            lblFrom.Text = raceinfo[0].mabda;
                            lblTo.Text = destinations;
                            // The count text gives the row count, then users, then pigeons, each
                            // followed by its localized word. The club word follows its number
                            // with no space.
                            lblCount.Text = raceinfo.Count.ToString() + Localization.Instance["bashgah"] + "  ,  " + userCount.ToString()
                                + " " + Localization.Instance["user"] +
                                 "  ,  " 
                                + pigeonCount.ToString() + " " + Localization.Instance["pigeon1"];
                            // The map values go into App fields reached through the type name, so
                            // they are shared beyond this page instance.
                            lblDistance.Text = raceinfo[0].kilometr + " " + Localization.Instance["km"]; App.onlinemap_from = raceinfo[0].mabda; App.onlinemap_to = raceinfo[0].maghsad;
                            App.onlinemap_lat1 = raceinfo[0].racingstartlat;
                            App.onlinemap_lng1 = raceinfo[0].racingstartlng;
                            App.onlinemap_allgps = raceinfo[0].allgps;

                            // vaziat 0, 1 and 2 select the not-started, running and finished
                            // texts. Any other value shows '...'.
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
                            // The raw reply is cached only after a successful fill. MyDataInfoBOOL
                            // then makes later calls hide the indicator immediately.
                            await App.Database.SaveOrUpdateTextAsync(ssReqKey, data);
                            MyDataInfoBOOL = true;
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    // Parse errors are only logged, and the labels keep their previous text.
                    Console.WriteLine(ex.Message);
                }
            }

            // Hidden on every path that returns normally, including error replies and unchanged
            // content.
            sttab2.IsVisible = false;

            return 0;
        }




    }
}

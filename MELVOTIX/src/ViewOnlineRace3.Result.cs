/*
 * Loads one page of results for the selected online race, but only while the first tab (LocalTab
 * 0) is active, and turns the rows into display-ready items for the collection view clv1. A
 * request is built from the race id, a 100-row range taken from the page picker and the last known
 * pigeon count, then posted with MyClass.SendRequestPostAsync. The reply is handled by prefix: an
 * empty race, a no-change reply, a send error, or otherwise a JSON list that is decorated row by
 * row and bound to clv1. The method shares pigeonCounter, RefreshAgain, IsUserSelected, raceonline
 * and LocalTab with the rest of the page. All control changes are queued onto the main thread with
 * Device.BeginInvokeOnMainThread.
 */
using Xamarin.Essentials;
using FFImageLoading;
using FFImageLoading.Forms;
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineRace3 : ContentPage
    {

        /// <summary>
        /// Runs the whole request, parse and bind cycle once; the background and main-thread steps
        /// below may interleave, so every control change is queued onto the main thread.
        /// </summary>
        async Task LoadResult()
        {
            string tmpres = "";
            bool removeRepeated = false;
            // The tab is saved before the await so that the bind at the end can detect a tab
            // switch made while the request was in flight.
            int ssLocalTab = LocalTab;
            if (LocalTab == 0)
            {
                // The sttab1 indicator is shown only when nothing has been loaded yet
                // (pigeonCounter 0), and it is hidden again after every reply branch.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (pigeonCounter == 0)
                    {
                        sttab1.IsVisible = true;
                    }

                });
                Req req = new Req();
                req.req = "getdataonline";
                req.v0 = App.selectedrace4online.id.ToString();
                // The local cache key joins the request name, race id and selected year, for
                // example "getdataonline" + "57" + the year, so each race and year keeps its own
                // cached first page.
                string ssReqKey = req.req + req.v0 + App.SelectedYear;
                int SelectedIndex = 0;
                // removeRepeated marks a request for the first range (rows 0 to 99); only such
                // replies are written to the local cache further down.
                removeRepeated = true;
                // Any failure while reading the picker, such as a null SelectedItem throwing on
                // ToString, lands in the catch and falls back to the first range.
                try
                {
                    //PagePicker
                    if (pikPage.Items.Count > 0)
                    {
                        // Use Int32.TryParse method to convert the input to an Integer.
                        if (Int32.TryParse(pikPage.SelectedItem.ToString().Replace(Localization.Instance["page"] + " ", ""), out SelectedIndex))
                        {
                            System.Console.WriteLine("SelectIndex1");
                            removeRepeated = false;
                            // Turns a 1-based page number into a 100-row window: "page 3" parses
                            // to 3, (3 - 1) * 100 gives v1 "200", and adding 99 gives v2 "299".
                            SelectedIndex = (SelectedIndex - 1) * 100;
                            req.v1 = SelectedIndex.ToString();
                            SelectedIndex += 99;
                            req.v2 = SelectedIndex.ToString();
                            // Page 1 yields the same 0 to 99 window as the fallbacks, so it is
                            // again treated as the cacheable first page.
                            if (req.v1 == "0" && req.v2 == "99")
                            {
                                removeRepeated = true;
                            }
                        }
                        else
                        {
                            // The picker text did not parse as a number once the localized page
                            // prefix was removed, so the first window is used.
                            System.Console.WriteLine("SelectIndex2");
                            req.v1 = "0";
                            req.v2 = "99";
                            removeRepeated = true;
                        }
                    }
                    else
                    {
                        // An empty picker means pages have not been built yet, so the first window
                        // is requested.
                        System.Console.WriteLine("SelectIndex3");
                        req.v1 = "0";
                        req.v2 = "99";
                        removeRepeated = true;
                    }

                }
                catch
                {
                    System.Console.WriteLine("SelectIndex4");
                    req.v1 = "0";
                    req.v2 = "99";
                    removeRepeated = true;
                }


                // RefreshAgain sends 0 as the last count, which asks for a full reload; otherwise
                // the current pigeonCounter is sent so the server can compare it with its own
                // count. RefreshAgain is cleared only after a non-empty list has been processed.
                if (RefreshAgain)
                {
                    req.v3 = "0";
                }
                else
                {
                    req.v3 = pigeonCounter.ToString();
                }
                System.Console.WriteLine("LastCount = " + req.v3);
                tmpres = await MyClass.SendRequestPostAsync(req);
                // A "true,zero" reply means the race has no results: the counter resets, the list
                // is cleared and the cached reply under ssReqKey is deleted.
                if (MyClass.vbStartsWith(tmpres, "true,zero"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        pigeonCounter = 0;
                        lblPBack.Text = Localization.Instance["pig_rec_0"];
                        clv1.ItemsSource = null;

                        //delete all repeat request for this race
                        App.Database.DeleteTextAsync(ssReqKey);

                    });
                }
                else
                {
                    // A "true,repeat" reply leaves what is already shown in place; the list is
                    // cleared only when nothing has been loaded yet.
                    if (MyClass.vbStartsWith(tmpres, "true,repeat"))
                    {
                        System.Console.WriteLine("#########Repeated = " + pigeonCounter.ToString());
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (pigeonCounter == 0)
                            {
                                lblPBack.Text = Localization.Instance["pig_rec_0"];
                                clv1.ItemsSource = null;

                                //delete all repeat request for this race
                                App.Database.DeleteTextAsync(ssReqKey);
                            }
                        });
                    }
                    else
                    {
                        // On a send error the counter is reset at once, on this thread, and the
                        // paging control is hidden; the visibility rule near the end of the method
                        // is not reached in this branch.
                        if (MyClass.vbStartsWith(tmpres, App.ErrorOfSendRequest))
                        {
                            pigeonCounter = 0;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                slUpDown.IsVisible = false;
                            });
                        }
                        else
                        {
                            try
                            {
                                // Deserialization errors are caught below and only logged, so the
                                // paging visibility step after the try still runs.
                                raceonline = JsonSerializer.Deserialize<List<OnlineRacePigeonType>>(tmpres);
                                if (raceonline.Count > 0)
                                {
                                    if (App.selectedrace4online.vaziat == 1)
                                        MyClass.PlaySound();
                                    // The total count of arrived pigeons is read from the first
                                    // row's okcounter, not from the number of rows in this page.
                                    pigeonCounter = raceonline[0].okcounter;
                                    System.Console.WriteLine("*******pigeonCounter = " + pigeonCounter.ToString());
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        lblPBack.Text = Localization.Instance["count"] + " " + pigeonCounter.ToString() + " " + Localization.Instance["pigeon_of"] + " " + App.selectedrace4online.pigeoncount.ToString() + " " + Localization.Instance["n_of_png"];
                                    });
                                    // The language preference defaults to "fa"; it picks whether
                                    // the colour texts are translated further down.
                                    string lang = Preferences.Get("language", "fa");
                                    for (int i = 0; i < raceonline.Count; i++)
                                    {
                                        //row color
                                        if ((i + 1) % 2 == 0)
                                            raceonline[i].rowcolor = Color.FromHex("#F5F5F5");
                                        else
                                            raceonline[i].rowcolor = Color.FromRgb(238, 238, 238);

                                        //mask usertell
                                        raceonline[i].usertell = MyClass.MaskLast5(raceonline[i].usertell);

                                        // Page-level layout values are copied onto every row so
                                        // the item template can bind them per item.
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

                                        // rotbe is the position within this reply, starting at 1
                                        // on every page, while srotbe below comes from the
                                        // server's index field.
                                        raceonline[i].rotbe = (i + 1).ToString();
                                        //ellipse color
                                        if (MyClass.vbLength(raceonline[i].ringcolor) > 0)
                                        {
                                            if (raceonline[i].ringcolor.Contains("قرمز"))
                                            {
                                                raceonline[i].pelakcolor = "Red";
                                                raceonline[i].pelakcolor2 = "White";
                                            }
                                            else if (raceonline[i].ringcolor.Contains("سبز"))
                                            {
                                                raceonline[i].pelakcolor = "Green";
                                                raceonline[i].pelakcolor2 = "White";
                                            }
                                            else if (raceonline[i].ringcolor.Contains("آبی") || raceonline[i].ringcolor.Contains("ابی"))
                                            {
                                                raceonline[i].pelakcolor = "Blue";
                                                raceonline[i].pelakcolor2 = "White";
                                            }
                                            else if (raceonline[i].ringcolor.Contains("زرد"))
                                            {
                                                raceonline[i].pelakcolor = "Yellow";
                                                raceonline[i].pelakcolor2 = "Black";
                                            }
                                            else if (raceonline[i].ringcolor.Contains("سفید"))
                                            {
                                                raceonline[i].pelakcolor = "White";
                                                raceonline[i].pelakcolor2 = "Black";
                                            }
                                            else if (raceonline[i].ringcolor.Contains("مشکی"))
                                            {
                                                raceonline[i].pelakcolor = "Black";
                                                raceonline[i].pelakcolor2 = "White";
                                            }
                                            else if (raceonline[i].ringcolor.Contains("صورتی"))
                                            {
                                                raceonline[i].pelakcolor = "HotPink";
                                                raceonline[i].pelakcolor2 = "White";
                                            }
                                            else if (raceonline[i].ringcolor.Contains("طوسی"))
                                            {
                                                raceonline[i].pelakcolor = "Gray";
                                                raceonline[i].pelakcolor2 = "White";
                                            }
                                            else if (raceonline[i].ringcolor.Contains("نارنجی"))
                                            {
                                                raceonline[i].pelakcolor = "Orange";
                                                raceonline[i].pelakcolor2 = "White";
                                            }
                                            else if (raceonline[i].ringcolor.Contains("بنفش"))
                                            {
                                                raceonline[i].pelakcolor = "DarkViolet";
                                                raceonline[i].pelakcolor2 = "White";
                                            }
                                            else if (raceonline[i].ringcolor.Contains("قهوه ای"))
                                            {
                                                raceonline[i].pelakcolor = "Brown";
                                                raceonline[i].pelakcolor2 = "White";
                                            }
                                            else if (raceonline[i].ringcolor.Contains("طلایی"))
                                            {
                                                raceonline[i].pelakcolor = "Gold";
                                                raceonline[i].pelakcolor2 = "Black";
                                            }
                                            else
                                            {
                                                raceonline[i].pelakcolor = "Silver";
                                                raceonline[i].pelakcolor2 = "Black";
                                            }



                                        }
                                        else
                                        {
                                            raceonline[i].pelakcolor = "Silver";
                                            raceonline[i].pelakcolor2 = "Black";
                                        }


                                        // The first three places (index 0, 1, 2) get their own
                                        // symbol prefix; any other row gets its 1-based place, for
                                        // example index 5 gives "6  ".
                                        if (raceonline[i].index == 0)
                                            raceonline[i].srotbe = "\U0001F947 ";
                                        else
                                            if (raceonline[i].index == 1)
                                            raceonline[i].srotbe = "\U0001F948 ";
                                        else
                                                if (raceonline[i].index == 2)
                                            raceonline[i].srotbe = "\U0001F949 ";
                                        else
                                            raceonline[i].srotbe = (raceonline[i].index + 1).ToString() + "  ";
                                        // After this increment the row's index is 1-based, so code
                                        // that reads index later sees 1 for the first place.
                                        raceonline[i].index++;

                                        // The e_ fields are display strings: each raw value gets a
                                        // symbol prefix, and e_speed also carries the trimmed
                                        // device text.
                                        raceonline[i].e_username = "\U0001F464 " + raceonline[i].username;
                                        raceonline[i].e_timerace = "\u23F3 " + raceonline[i].timerace;
                                        raceonline[i].e_speed = "\u26A1 " + raceonline[i].speed + "      " + raceonline[i].device.Trim();
                                        // The gender image name picks one of two symbols, and any
                                        // other value gets a third, neutral symbol; the pigeon
                                        // colour is appended to this after translation.
                                        if (raceonline[i].gender == "gender0.png")
                                            raceonline[i].e_pigeon = "\u2640\uFE0F";
                                        else
                                            if (raceonline[i].gender == "gender1.png")
                                            raceonline[i].e_pigeon = "\u2642\uFE0F";
                                        else
                                            raceonline[i].e_pigeon = "\u26A7\uFE0F";
                                        // The place marker from srotbe is placed in front of the
                                        // pigeon name.
                                        raceonline[i].e_pigeonname = raceonline[i].srotbe + raceonline[i].pigeonname;
                                        raceonline[i].e_pelak = raceonline[i].pelak + "  " + raceonline[i].ringcountry + "  " + raceonline[i].sall;


                                        // Images fall back to local placeholders when the name is
                                        // empty or lacks ".jpg" in any letter case: "a.PNG"
                                        // becomes xprofile.png, while "photo.JPG" is kept.
                                        if (string.IsNullOrEmpty(raceonline[i].userimg))
                                        {
                                            raceonline[i].userimg = "xprofile.png";
                                        }
                                        else
                                        {
                                            string fileName = raceonline[i].userimg;

                                            if (!fileName.ToLower().Contains(".jpg"))
                                            {
                                                raceonline[i].userimg = "xprofile.png";
                                            }
                                        }

                                        if (string.IsNullOrEmpty(raceonline[i].pigeonimg))
                                        {
                                            raceonline[i].pigeonimg = "xpigeon.png";
                                        }
                                        else
                                        {
                                            string fileName = raceonline[i].pigeonimg;

                                            if (!fileName.ToLower().Contains(".jpg"))
                                            {
                                                raceonline[i].pigeonimg = "xpigeon.png";
                                            }
                                        }

                                        // For Arabic and English, each colour is looked up by its
                                        // position in the Persian list and replaced by the item at
                                        // the same position in the target list. A value that is
                                        // not found becomes "...", and so does a failed lookup
                                        // (the catch). For any other language the received text is
                                        // kept.
                                        if (lang == "ar")
                                        {
                                            try
                                            {
                                                int idx = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
                                                if (idx == -1)
                                                    raceonline[i].ringcolor = "...";
                                                else
                                                    raceonline[i].ringcolor = App.ListRangePelakAR[idx];
                                            }
                                            catch
                                            {
                                                raceonline[i].ringcolor = "...";
                                            }

                                            try
                                            {
                                                int idx = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                                if (idx == -1)
                                                    raceonline[i].pigeoncolor = "...";
                                                else
                                                    raceonline[i].pigeoncolor = App.ListRangAR[idx];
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
                                                int idx = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
                                                if (idx == -1)
                                                    raceonline[i].ringcolor = "...";
                                                else
                                                    raceonline[i].ringcolor = App.ListRangePelakEN[idx];
                                            }
                                            catch
                                            {
                                                raceonline[i].ringcolor = "...";
                                            }
                                            try
                                            {
                                                int idx = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                                if (idx == -1)
                                                    raceonline[i].pigeoncolor = "...";
                                                else
                                                    raceonline[i].pigeoncolor = App.ListRangEN[idx];
                                            }
                                            catch
                                            {
                                                raceonline[i].pigeoncolor = "...";
                                            }
                                        }
                                        // Runs after translation, so the appended pigeon colour is
                                        // in the display language.
                                        raceonline[i].e_pigeon = raceonline[i].e_pigeon + "  " + raceonline[i].pigeoncolor;

                                    }


                                    try
                                    {
                                        // Page entries are rebuilt when none is selected, when the
                                        // picker is empty, or when the count has outgrown the
                                        // pages: 2 pages cover 200 rows, so a count of 250 calls
                                        // MakeIndex(250).
                                        if (pikPage.SelectedIndex < 0 || pikPage.Items.Count == 0 || pikPage.Items.Count * 100 < pigeonCounter)
                                        {
                                            int ssSelectedIndex = pikPage.SelectedIndex;
                                            Console.Write("LastSelectedIndex=");
                                            Console.WriteLine(pikPage.SelectedIndex);
                                            // The old selection is restored after the rebuild,
                                            // with -1 clamped to the first page.
                                            if (ssSelectedIndex < 0) ssSelectedIndex = 0;
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                // IsUserSelected is false only while MakeIndex and
                                                // the selection reset run, so the picker changes
                                                // made here are set apart from a user's choice.
                                                IsUserSelected = false;
                                                MakeIndex(pigeonCounter);
                                                pikPage.SelectedIndex = ssSelectedIndex;
                                                IsUserSelected = true;
                                            });

                                        }

                                    }
                                    catch
                                    {
                                        // Leaves the flag true if reading the picker throws before
                                        // the main-thread block is queued.
                                        IsUserSelected = true;
                                    }


                                    RefreshAgain = false;
                                    // An unchanged reply, equal to MyDataRace.Content, is neither
                                    // rebound nor saved, which keeps the list and its scroll
                                    // position as they are.
                                    bool bb = false;
                                    if (MyDataRace != null)
                                    {
                                        if (MyDataRace.Content == tmpres)
                                            bb = true;
                                    }
                                    if (bb == false)
                                    {

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            // The list is bound only if the tab saved before the
                                            // await is still active; otherwise a late reply would
                                            // fill a tab the user has left.
                                            if (ssLocalTab == LocalTab)
                                            {
                                                // ToList gives the view a new list instance instead
                                                // of the field itself.
                                                clv1.ItemsSource = raceonline.ToList();
                                            }


                                            try
                                            {


                                                // Returns the result view to the top after new rows
                                                // are bound; errors thrown by this call are ignored.
                                                xpart_view.ScrollToAsync(0, 0, false);
                                            }
                                            catch { }
                                        });

                                        // Only first-page replies with rows are cached under
                                        // ssReqKey; other pages are never stored.
                                        if (raceonline.Count > 0 & removeRepeated == true)
                                            await App.Database.SaveOrUpdateTextAsync(ssReqKey, tmpres);
                                    }

                                }
                                else
                                {

                                    // An empty JSON list changes only the label, and only when
                                    // nothing has been loaded; existing rows stay.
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
                                System.Console.WriteLine("LoadResult() Error: " + ex.Message);

                            }

                            // The up/down paging control shows only on the first tab, when vaziat
                            // is above 0 and the count exceeds one page: 150 shows it, 100 hides
                            // it.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (LocalTab == 0 && App.selectedrace4online.vaziat > 0)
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
                    }
                }

                // Hides the loading indicator after every reply branch, including errors and
                // unchanged replies.
                Device.BeginInvokeOnMainThread(() =>
                {
                    sttab1.IsVisible = false;
                });


            }

        }
    }
}

/*
 * Loads the online race results for the selected competition on tab 0 and turns the server's reply
 * into display rows for the page's list view. LoadResult builds a 100-row window from the page
 * picker's text, posts it together with the last known count, and branches on the reply's prefix.
 * An empty result clears the list and its stored copy, a repeat leaves the rows alone, and a send
 * error hides the paging controls. Any other reply is parsed as JSON, and each row gets striping,
 * layout values, medal marks, emoji labels, fallback images and translated colours. The picker is
 * then rebuilt if the count has outgrown it. pigeonCounter, RefreshAgain, IsUserSelected and
 * raceonline are page fields that this method reads and writes, and every change to a view is
 * queued onto the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using MELVOTIX.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class ViewOnlineMajma3 : ContentPage
    {

        /// <summary>
        /// Does nothing unless LocalTab is 0; all the work below sits inside that single branch.
        /// </summary>
        private async Task LoadResult()
        {
            // Local store key made of request name, competition id and selected year, so each
            // competition and year pair keeps its own saved reply.
            string ssReqKey = "";
            // Snapshot of the tab at call time; the list is only replaced later if the user is
            // still on this tab when the queued callback runs, so a late reply does not overwrite
            // another tab's list.
            int ssLocalTab = LocalTab;
            if (LocalTab == 0)
            {
                // The loading indicator is shown only when nothing has been loaded yet (counter
                // 0), so refreshes over existing rows do not flash it.
                Action UpdateCallback = () => { if (pigeonCounter == 0) sttab1.IsVisible = true; };
                Device.BeginInvokeOnMainThread(UpdateCallback);

                var ssReq = new Req { req = "getmajmaonline", v0 = App.selectedmajma4online.id.ToString() };
                ssReqKey = ssReq.req + ssReq.v0 + App.SelectedYear;

                // Despite the name, this flag decides whether the reply is saved to the local
                // store further down; it stays true only for the first window (rows 0-99).
                bool shouldDelete = true;

                int selint = 0;
                try
                {
                    if (pikPage.Items.Count > 0)
                    {
                        // Picker items are the localized page word, a space and a number; removing
                        // that prefix leaves the number. Example: page 3 gives v1 = (3-1)*100 =
                        // 200 and v2 = 200+99 = 299, and page 1 gives 0 and 99, which counts as
                        // the first window.
                        if (int.TryParse(pikPage.SelectedItem.ToString().Replace($"{Localization.Instance["page"]} ", ""), out selint))
                        {
                            Console.WriteLine("SelectIndex1");
                            shouldDelete = false;
                            selint = (selint - 1) * 100;
                            ssReq.v1 = selint.ToString();
                            selint += 99;
                            ssReq.v2 = selint.ToString();

                            if (ssReq.v1 == "0" && ssReq.v2 == "99")
                            {
                                shouldDelete = true;
                            }
                        }
                        else
                        {
                            // Text that is not a number falls back to the first window, rows 0 to
                            // 99.
                            Console.WriteLine("SelectIndex2");
                            ssReq.v1 = "0";
                            ssReq.v2 = "99";
                            shouldDelete = true;
                        }
                    }
                    else
                    {
                        // An empty picker, before any page list has been built, also asks for rows
                        // 0 to 99.
                        Console.WriteLine("SelectIndex3");
                        ssReq.v1 = "0";
                        ssReq.v2 = "99";
                        shouldDelete = true;
                    }
                }
                catch
                {
                    // Any exception, for example SelectedItem being null so ToString throws,
                    // likewise falls back to the first window.
                    Console.WriteLine("SelectIndex4");
                    ssReq.v1 = "0";
                    ssReq.v2 = "99";
                    shouldDelete = true;
                }

                // v3 sends the last known row count; RefreshAgain forces 0 instead, and it is only
                // cleared again after a successful non-empty parse.
                if (RefreshAgain)
                {
                    ssReq.v3 = "0";
                }
                else
                {
                    ssReq.v3 = pigeonCounter.ToString();
                }
                Console.WriteLine($"LastCount = {ssReq.v3}");

                // The reply is a plain string, told apart below by its prefix before any JSON
                // parsing is tried.
                var res = await MyClass.SendRequestPostAsync(ssReq);

                // A zero reply resets the counter, shows the no-record text, empties the list and
                // removes the stored copy under ssReqKey.
                if (MyClass.vbStartsWith(res, "true,zero"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        pigeonCounter = 0;
                        lblPBack.Text = Localization.Instance["pig_rec_0"];
                        clv1.ItemsSource = null;
                        App.Database.DeleteTextAsync(ssReqKey);
                    });
                }
                else if (MyClass.vbStartsWith(res, "true,repeat"))
                {
                    // A repeat reply keeps the rows already shown; it only clears like the zero
                    // case if nothing has been loaded yet.
                    Console.WriteLine($"#########Repeated = {pigeonCounter}");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (pigeonCounter == 0) {
                            lblPBack.Text = Localization.Instance["pig_rec_0"];
                            App.Database.DeleteTextAsync(ssReqKey);
                            clv1.ItemsSource = null;
                        }
                    });
                }
                else if (MyClass.vbStartsWith(res, App.ErrorOfSendRequest))
                {
                    // After a send error the counter is reset, so the next call sends 0 and shows
                    // the loading indicator again, and the paging arrows are hidden.
                    pigeonCounter = 0;
                    Action ss = () =>
                    {
                        slUpDown.IsVisible = false;
                    };
                    Device.BeginInvokeOnMainThread(ss);
                }
                else
                {
                    try
                    {
                        // If parsing throws, the assignment does not happen, raceonline keeps its
                        // previous rows and the catch below only logs the message.
                        raceonline = JsonSerializer.Deserialize<List<OnlineRacePigeonType>>(res, (JsonSerializerOptions)null);

                        if (raceonline.Count > 0)
                        {
                            // A sound plays for new rows only when the competition's vaziat field
                            // is 1.
                            if (App.selectedmajma4online.vaziat == 1)
                                MyClass.PlaySound();

                            // The total count comes from the first row's okcounter; it drives the
                            // picker rebuild and the up/down arrows below.
                            pigeonCounter = raceonline[0].okcounter;
                            System.Console.WriteLine($"*******pigeonCounter = {pigeonCounter}");
                            Device.BeginInvokeOnMainThread(() =>
                            {
                            });

                            // Read once for the loop; only "ar" and "en" trigger colour
                            // translation, and any other value keeps the original text.
                            var lang = Preferences.Get("language", "fa");
                            for (int i = 0; i < raceonline.Count; i++)
                            {
                                // Striping by 1-based row number: rows 2, 4, … get WhiteSmoke and
                                // rows 1, 3, … get RGB 238 grey.
                                if ((i + 1) % 2 == 0)
                                {
                                    raceonline[i].rowcolor = Color.WhiteSmoke;
                                }
                                else
                                {
                                    raceonline[i].rowcolor = Color.FromRgb(238, 238, 238);
                                }

                                raceonline[i].usertell = MyClass.MaskLast5(raceonline[i].usertell);
                                // Page layout values are copied onto every row so that the item
                                // template can bind to them per row.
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
                                // The position counts within this reply only, starting at 1, so
                                // the first row on page 2 also gets "1".
                                raceonline[i].rotbe = $"{i + 1}";
                                // Substring tests run in a fixed order and the first match wins,
                                // so text holding two colour words takes the earlier one. Empty or
                                // unmatched text gives Silver with Black, and Black is the second
                                // colour for the light fills Yellow, White, Gold and Silver. This
                                // has to run before the translation further down, which replaces
                                // ringcolor.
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
                                // The first three places come from the server's 0-based index;
                                // every other row gets an empty mark.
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

                                // From here on index is 1-based, so anything reading it after this
                                // loop sees 1 for the first place.
                                raceonline[i].index++;

                                raceonline[i].e_username = $"👤 {raceonline[i].username}";
                                raceonline[i].e_timerace = $"⏳ {raceonline[i].timerace}";
                                raceonline[i].e_speed = $"⚡ {raceonline[i].speed}";
                                // Only these two exact file names map to the female and male
                                // symbols; anything else, including null, gets the third symbol.
                                if (raceonline[i].gender == "gender0.png")
                                {
                                    raceonline[i].e_pigeon = "♀\uFE0F";
                                }
                                else if (raceonline[i].gender == "gender1.png")
                                {
                                    raceonline[i].e_pigeon = "♂\uFE0F";
                                }
                                else
                                {
                                    raceonline[i].e_pigeon = "⚧\uFE0F";
                                }
                                // The medal is put in front of the pigeon name; for rows past
                                // third place the empty mark leaves the name as it is.
                                raceonline[i].e_pigeonname = $"{raceonline[i].srotbe}{raceonline[i].pigeonname}";
                                raceonline[i].e_pelak = $"{raceonline[i].pelak}  {raceonline[i].ringcountry}  {raceonline[i].sall}";

                                // Only image names containing ".jpg", in any case, are kept; empty
                                // or other values are replaced by the bundled placeholder image.
                                if (string.IsNullOrEmpty(raceonline[i].userimg))
                                {
                                    raceonline[i].userimg = "xprofile.png";
                                }
                                else if (!raceonline[i].userimg.ToLower().Contains(".jpg"))
                                {
                                    raceonline[i].userimg = "xprofile.png";
                                }

                                if (string.IsNullOrEmpty(raceonline[i].pigeonimg))
                                {
                                    raceonline[i].pigeonimg = "xpigeon.png";
                                }
                                else if (!raceonline[i].pigeonimg.ToLower().Contains(".jpg"))
                                {
                                    raceonline[i].pigeonimg = "xpigeon.png";
                                }

                                // Colour text is looked up in the Persian lists and replaced by
                                // the entry at the same position in the target language list. A
                                // miss (-1) or any exception, such as the target list being
                                // shorter and the indexer throwing, gives "...".
                                if (lang == "ar")
                                {
                                    try
                                    {
                                        int index = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
                                        if (index == -1)
                                        {
                                            raceonline[i].ringcolor = "...";
                                        }
                                        else
                                        {
                                            raceonline[i].ringcolor = App.ListRangePelakAR[index];
                                        }
                                    }
                                    catch
                                    {
                                        raceonline[i].ringcolor = "...";
                                    }

                                    try
                                    {
                                        int index = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                        if (index == -1)
                                        {
                                            raceonline[i].pigeoncolor = "...";
                                        }
                                        else
                                        {
                                            raceonline[i].pigeoncolor = App.ListRangAR[index];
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
                                        int index = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
                                        if (index == -1)
                                        {
                                            raceonline[i].ringcolor = "...";
                                        }
                                        else
                                        {
                                            raceonline[i].ringcolor = App.ListRangePelakEN[index];
                                        }
                                    }
                                    catch
                                    {
                                        raceonline[i].ringcolor = "...";
                                    }

                                    try
                                    {
                                        int index = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                        if (index == -1)
                                        {
                                            raceonline[i].pigeoncolor = "...";
                                        }
                                        else
                                        {
                                            raceonline[i].pigeoncolor = App.ListRangEN[index];
                                        }
                                    }
                                    catch
                                    {
                                        raceonline[i].pigeoncolor = "...";
                                    }
                                }

                                // Appended after translation, so the gender symbol is followed by
                                // the translated pigeon colour.
                                raceonline[i].e_pigeon = $"{raceonline[i].e_pigeon}  {raceonline[i].pigeoncolor}";
                            }

                            try
                            {
                                // The picker is rebuilt when nothing is selected, it is empty, or
                                // its pages cover fewer rows than the count. Example: 2 pages
                                // cover 200 rows, so a count of 250 triggers MakeIndex(250), and
                                // the previous selection is restored, clamped to 0.
                                if (pikPage.SelectedIndex < 0 || pikPage.Items.Count == 0 || (pikPage.Items.Count * 100) < pigeonCounter)
                                {
                                    Console.Write("LastSelectedIndex=");
                                    Console.WriteLine(pikPage.SelectedIndex);
                                    int ssSelectedIndex = pikPage.SelectedIndex;
                                    if (ssSelectedIndex < 0)
                                        ssSelectedIndex = 0;
                                    // IsUserSelected is false from here until the selection has
                                    // been restored on the main thread; the catch sets it back so
                                    // it is not left false.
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

                            // Cleared only on this path, so a zero, repeat or failed reply keeps a
                            // pending forced refresh.
                            RefreshAgain = false;

                            var ToUpdate = false;
                            // If MyDataRace already holds exactly this reply text, rebinding and
                            // saving are both skipped.
                            if (MyDataRace != null && MyDataRace.Content == res)
                                ToUpdate = true;

                            if (!ToUpdate)
                            {
                                Action ss = () =>
                                {
                                    // A new list instance is bound, so the view gets a fresh
                                    // source each time.
                                    if (ssLocalTab == LocalTab)
                                        clv1.ItemsSource = raceonline.ToList();
                                    try
                                    {
                                        // New data resets the scroll to the top; errors from the
                                        // scroll are ignored.
                                        xpart_view.ScrollToAsync(0, 0, false);
                                    }
                                    catch
                                    {
                                    }
                                };
                                Device.BeginInvokeOnMainThread(ss);
                                // Only a non-empty reply for the first window is stored under
                                // ssReqKey.
                                if (shouldDelete && raceonline.Count > 0)
                                {
                                    await App.Database.SaveOrUpdateTextAsync(ssReqKey, res);
                                }
                            }
                        }
                        else
                        {
                            // An empty array shows the no-record text only when nothing has been
                            // counted yet.
                            Action ss = () =>
                            {
                                if (pigeonCounter == 0)
                                {
                                    lblPBack.Text = Localization.Instance["pig_rec_0"];
                                }
                            };
                            Device.BeginInvokeOnMainThread(ss);

                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"LoadResult() Error: {ex.Message}");
                    }

                    // The paging arrows appear only while tab 0 is still active, vaziat is above 0
                    // and the count exceeds one 100-row page. This runs after a successful, empty
                    // or failed parse.
                    Action ss2 = () =>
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
                    };
                    Device.BeginInvokeOnMainThread(ss2);
                }

                // The loading indicator is hidden at the end of every tab 0 branch, including the
                // zero, repeat and error replies.
                Action ss3 = () =>
                {
                    sttab1.IsVisible = false;
                };
                Device.BeginInvokeOnMainThread(ss3);
            }
        }
    }
}

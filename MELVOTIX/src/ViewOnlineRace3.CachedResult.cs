/*
 * Reads a saved race result list from the local database and shows it on the page, using a key
 * built from the request name, the selected race id and the selected year. The work runs inside
 * Task.Run, and every change to a control is posted with Device.BeginInvokeOnMainThread. The
 * stored text is checked by prefix: a "true,zero" or "true,repeat" marker only sets the status
 * label, an error-marker prefix resets the counter, and anything else is parsed as JSON rows.
 * Parsed rows are decorated for display, then the page picker is rebuilt if needed and the list is
 * bound. The method reads and writes shared page fields such as pigeonCounter, RefreshAgain,
 * ItsCached, MyDataRace, raceonline, IsUserSelected and LocalTab.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Xamarin.Forms;
using FFImageLoading;
using FFImageLoading.Cache;
using Xamarin.Essentials;

namespace MELVOTIX
{
    public partial class ViewOnlineRace3 : ContentPage
    {
        private async Task LoadCacheResult()
        {
            // LocalTab is copied before the background work starts, so the bind step near the end
            // can compare it with the current value and skip binding rows for a tab the user has
            // already left.
            int ssLocalTab = LocalTab;
            await Task.Run(async () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The sttab1 control is shown only when nothing has been counted yet, as on a
                    // first load; it is hidden again in the last main-thread block.
                    if (pigeonCounter == 0)
                    {
                        sttab1.IsVisible = true;
                    }
                });
                string jsondata;
                Req req = new Req();
                req.req = "getdataonline";
                req.v0 = App.selectedrace4online.id.ToString();
                // The database key joins three parts with no separator: the request name, the race
                // id and the selected year. For race id 57 the key is "getdataonline57" followed
                // by the year text.
                string _title = req.req + req.v0 + App.SelectedYear;
                // v3 gets "0" when a full refresh is pending and the current counter otherwise;
                // within this method it is only written to the console.
                if (RefreshAgain)
                {
                    req.v3 = "0";
                }
                else
                {
                    req.v3 = pigeonCounter.ToString();
                }
                Console.WriteLine("LastCount = " + req.v3);
                jsondata = string.Empty;
                // A null result means nothing is stored under this key, so ItsCached is set to
                // false and the task returns.
                var onlineresult = await App.Database.GetTextByIdAsync(_title);
                MyDataRace = onlineresult;
                if (MyDataRace == null)
                {
                    ItsCached = false;
                    return;
                }
                else
                {
                    ItsCached = true;
                    jsondata = MyDataRace.Content;
                    // Stored text of length zero is treated the same as a missing entry.
                    if (jsondata.vbLength() == 0)
                    {
                        ItsCached = false;
                        return;
                    }
                    // Both marker prefixes leave the current list and counter unchanged; they only
                    // show the "no records" text, and only when the counter is still zero.
                    if (jsondata.vbStartsWith("true,zero"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (pigeonCounter == 0)
                            {
                                lblPBack.Text = Localization.Instance["pig_rec_0"];
                            }
                        });
                    }
                    else if (jsondata.vbStartsWith("true,repeat"))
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
                    else if (!jsondata.vbStartsWith(App.ErrorOfSendRequest))
                    {
                        try
                        {
                            // A parse failure, or any exception thrown while decorating the rows,
                            // is caught and logged below. In that case the rows are not bound, but
                            // the slUpDown visibility block after the catch still runs.
                            raceonline = JsonSerializer.Deserialize<List<OnlineRacePigeonType>>(jsondata);

                            if (raceonline.Count > 0)
                            {
                                // The total count comes from the first row's okcounter, not from
                                // raceonline.Count.
                                pigeonCounter = raceonline[0].okcounter;
                                Console.WriteLine("*******pigeonCounter = " + pigeonCounter.ToString());
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    lblPBack.Text = Localization.Instance["count"] + " " + pigeonCounter.ToString() + " " + Localization.Instance["pigeon_of"] + " " + App.selectedrace4online.pigeoncount.ToString() + " " + Localization.Instance["n_of_png"];
                                });

                                // The language preference defaults to "fa". Only "ar" and "en"
                                // trigger the color translation further down; for any other value
                                // the color text is left as stored.
                                String lang = Preferences.Get("language", "fa");
                                for (int i = 0; i < raceonline.Count; i++)
                                {
                                    // Rows alternate background colors by position. For example, i
                                    // = 0 gives (0+1) % 2 = 1, so the row gets RGB 238,238,238,
                                    // and i = 1 gives 0, so the row gets WhiteSmoke.
                                    if (((i + 1) % 2) == 0)
                                    {
                                        raceonline[i].rowcolor = Color.WhiteSmoke;
                                    }
                                    else
                                    {
                                        raceonline[i].rowcolor = Color.FromRgb(238, 238, 238);
                                    }
                                    raceonline[i].usertell = MyClass.MaskLast5(raceonline[i].usertell);
                                    // The page's layout values are copied onto every row, so the
                                    // item template can bind sizes and margins from each row
                                    // object.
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
                                    // rotbe is the 1-based position in this list. The rank text
                                    // below is built from the separate index field.
                                    raceonline[i].rotbe = (i + 1).ToString();
                                    // The ring color text is tested with Contains in a fixed
                                    // order, and the first word that matches wins. Each match sets
                                    // a fill color and a contrasting text color. Text that is
                                    // empty or matches no word falls back to Silver with Black.
                                    // This matching runs before the translation step, so it always
                                    // sees the stored text.
                                    if (raceonline[i].ringcolor.vbLength() > 0)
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
                                    // index holds a zero-based rank. Ranks 0 to 2 get medal
                                    // symbols, and later ranks get their 1-based number. For
                                    // example, index 3 becomes "4  ".
                                    if (raceonline[i].index == 0)
                                    {
                                        raceonline[i].srotbe = "🥇 ";
                                    }
                                    else if (raceonline[i].index == 1)
                                    {
                                        raceonline[i].srotbe = "🥈 ";
                                    }
                                    else if (raceonline[i].index == 2)
                                    {
                                        raceonline[i].srotbe = "🥉 ";
                                    }
                                    else
                                    {
                                        raceonline[i].srotbe = (raceonline[i].index + 1).ToString() + "  ";
                                    }
                                    // After this line, index holds the 1-based rank, so srotbe has
                                    // to be computed before the increment.
                                    raceonline[i].index = raceonline[i].index + 1;
                                    raceonline[i].e_username = "👤 " + raceonline[i].username;
                                    raceonline[i].e_timerace = "⏳ " + raceonline[i].timerace;
                                    raceonline[i].e_speed = "⚡ " + raceonline[i].speed + "      " + raceonline[i].device.Trim();
                                    // The gender field is compared with two exact image file
                                    // names. Any other value, including null, gets the third
                                    // symbol.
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
                                    raceonline[i].e_pigeonname = raceonline[i].srotbe + raceonline[i].pigeonname;
                                    raceonline[i].e_pelak = raceonline[i].pelak + "  " + raceonline[i].ringcountry + "  " + raceonline[i].sall;

                                    // An image name is kept only if its lower-cased form contains
                                    // ".jpg"; otherwise the bundled placeholder is used. For
                                    // example, "b.JPG" is kept, while "a.png" or an empty value
                                    // becomes the placeholder.
                                    if (string.IsNullOrEmpty(raceonline[i].userimg))
                                    {
                                        raceonline[i].userimg = "xprofile.png";
                                    }
                                    else
                                    {
                                        if (!raceonline[i].userimg.ToLower().Contains(".jpg"))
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
                                        if (!raceonline[i].pigeonimg.ToLower().Contains(".jpg"))
                                        {
                                            raceonline[i].pigeonimg = "xpigeon.png";
                                        }
                                    }

                                    // Translation relies on parallel lists: the position of the
                                    // color in the FA list is used as an index into the
                                    // target-language list. The lists therefore have to stay in
                                    // the same order. A color that is not found gives "...", and
                                    // the catch also turns an out-of-range index into "...".
                                    if (lang == "ar")
                                    {
                                        try
                                        {
                                            var index = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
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
                                            var index = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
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
                                            var index = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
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
                                            var index = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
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
                                    // The pigeon color is appended after translation, so e_pigeon
                                    // shows the color in the chosen language.
                                    raceonline[i].e_pigeon = raceonline[i].e_pigeon + "  " + raceonline[i].pigeoncolor;
                                }
                                try
                                {
                                    // The picker is rebuilt when nothing is selected, when it has
                                    // no items, or when item count × 100 is below the counter. For
                                    // example, 2 items and a counter of 250 gives 200 < 250, so it
                                    // is rebuilt; with 3 items, 300 is not below 250, so it is
                                    // left alone.
                                    if (pikPage.SelectedIndex < 0 || pikPage.Items.Count == 0 || ((pikPage.Items.Count) * 100) < pigeonCounter)
                                    {
                                        Console.Write("LastSelectedIndex=");
                                        Console.WriteLine(pikPage.SelectedIndex);
                                        // The previous selection is kept, and -1 is clamped to 0
                                        // so the rebuilt picker always gets a valid first choice.
                                        int ssSelectedIndex = pikPage.SelectedIndex;

                                        if (ssSelectedIndex < 0)
                                        {
                                            ssSelectedIndex = 0;
                                        }

                                        // IsUserSelected stays false from here until the
                                        // main-thread block has rebuilt the picker and restored
                                        // the selection. The catch below also sets it back to true
                                        // if the check throws.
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
                                // The refresh flag is cleared only after rows were parsed and
                                // decorated. The marker and error branches leave it as it was.
                                RefreshAgain = false;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Rows are bound only if the tab has not changed since the
                                    // method started; otherwise they stay in raceonline without
                                    // being shown.
                                    if (ssLocalTab == LocalTab)
                                    {
                                        // ToList hands the control a new list instance, so
                                        // replacing the source is seen as a change even when
                                        // raceonline is the same object.
                                        clv1.ItemsSource = raceonline.ToList();
                                    }
                                    try
                                    {
                                        // The scroll call is not awaited, so this catch only sees
                                        // exceptions thrown before the returned task.
                                        xpart_view.ScrollToAsync(0, 0, false);
                                    }
                                    catch { }

                                });
                                Console.WriteLine("███████████████████████████████████");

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
                            Console.WriteLine("LoadResult() Error: " + ex.Message);
                        }
                        // The up/down control is shown only on tab 0, when the race's vaziat is
                        // above zero and more than 100 rows are counted. For example, a counter of
                        // 101 shows it and a counter of 100 hides it.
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
                    else
                    {
                        // An error-marker prefix resets the counter to zero, so the next call
                        // again shows the loading indicator and the "no records" text.
                        pigeonCounter = 0;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            slUpDown.IsVisible = false;
                        });
                    }
                }
                // This runs on every path that reaches the end of the lambda; the two early
                // returns for a missing or empty entry do not reach it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    sttab1.IsVisible = false;
                });
            });
        }
    }
}

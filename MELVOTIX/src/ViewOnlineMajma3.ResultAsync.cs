/*
 * Fills the online race result list for the selected majma from a response stored in the local
 * database. LoadResultAsync runs on a background task and looks up the stored text by a key built
 * from the request name, the majma id and the selected year. It then branches on the text's
 * leading content: the status markers only update a label, the send-error marker resets the
 * counter, and anything else is parsed as JSON rows. Each parsed row is decorated for display with
 * row shading, plate colors, medals, emoji labels, fallback images and, for Arabic or English,
 * translated color names. The paging picker and the list are updated after that. Control changes
 * are posted to the main thread, and the page fields pigeonCounter, RefreshAgain, LocalTab and
 * IsUserSelected carry state between calls and across threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using MELVOTIX.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class ViewOnlineMajma3 : ContentPage
    {
        /// <summary>
        /// Reads the stored result for the selected majma and turns it into display rows for clv1.
        /// The whole body runs inside Task.Run, so control access is wrapped in
        /// Device.BeginInvokeOnMainThread. The returned task completes when the background lambda
        /// finishes, including its early returns, but UI updates it posted may still be pending at
        /// that point.
        /// </summary>
        async Task LoadResultAsync()
        {
            // Snapshot of the active tab, taken before any waiting. It is compared with LocalTab
            // when the list is bound, so results loaded while the user switched tabs are not put
            // into the new tab's view.
            int ssLocalTab = LocalTab;
            await Task.Run(async () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // sttab1 is shown only for a first load, while no rows have been counted yet.
                    // Later loads of an existing list happen without it.
                    if (pigeonCounter == 0)
                    {
                        sttab1.IsVisible = true;
                    }
                });
                Req req = new Req();
                req.req = "getmajmaonline";
                req.v0 = App.selectedmajma4online.id.ToString();
                // The key is the request name plus the majma id plus the selected year, so each
                // majma and year pair has its own stored entry. RefreshAgain and the count in v3
                // do not affect the key.
                string Key = req.req + req.v0 + App.SelectedYear;
                
                // v3 holds the last known row count: a forced refresh sets it to "0", otherwise
                // the current pigeonCounter is used, e.g. 250 gives "250". Here it is only written
                // to the console.
                if (RefreshAgain)
                {
                    req.v3 = "0";
                }
                else
                {
                    req.v3 = pigeonCounter.ToString();
                }
                System.Console.WriteLine("LastCount = " + req.v3);
                string TempResult = string.Empty;
                // The database lookup is awaited on the background thread. MyDataRace is a page
                // field, so it keeps the last record read.
                MyDataRace = await App.Database.GetTextByIdAsync(Key);
                // A missing record, or one with empty content, sets ItsCached false and returns
                // from the background lambda, skipping every later step.
                if (MyDataRace == null)
                {
                    ItsCached = false;
                    return;
                }
                else
                {
                    ItsCached = true;
                    TempResult = MyDataRace.Content;
                    if (MyClass.vbLength(TempResult) == 0)
                    {
                        ItsCached = false;
                        return;
                    }
                    // Responses are told apart by their leading text, checked in this order. The
                    // two status markers carry no rows and only set lblPBack to the localized
                    // pig_rec_0 text, and only while pigeonCounter is zero, so an existing list
                    // stays on screen.
                    if (MyClass.vbStartsWith(TempResult, "true,zero"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (pigeonCounter == 0)
                            {
                                lblPBack.Text = Localization.Instance["pig_rec_0"];
                            }
                        });
                    }
                    else if (MyClass.vbStartsWith(TempResult, "true,repeat"))
                    {
                        System.Console.WriteLine("#########Repeated = " + pigeonCounter.ToString());
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (pigeonCounter == 0)
                            {
                                lblPBack.Text = Localization.Instance["pig_rec_0"];
                            }
                        });
                    }
                    else if (MyClass.vbStartsWith(TempResult, App.ErrorOfSendRequest))
                    {
                        // The send-error marker resets pigeonCounter, so the next call puts zero
                        // in v3, and it hides the paging controls.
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
                            // Any other content is treated as a JSON array of rows. A parse
                            // failure lands in the catch below, which only logs it, and clv1 keeps
                            // its previous items.
                            raceonline = JsonSerializer.Deserialize<List<OnlineRacePigeonType>>(TempResult);
                            if (raceonline.Count > 0)
                            {
                                // The total count comes from the first row's okcounter, not from
                                // the number of rows received. It drives the picker rebuild and
                                // the slUpDown check below.
                                pigeonCounter = raceonline[0].okcounter;
                                System.Console.WriteLine("*******pigeonCounter = " + pigeonCounter.ToString());

                                // The language defaults to fa when no preference is stored. Only
                                // ar and en lead to the color translations further down.
                                string lang = Preferences.Get("language", "fa");
                                for (int i = 0; i < raceonline.Count; i++)
                                {
                                    
                                    
                                    // Shading alternates by 1-based position: i = 0 is position 1
                                    // (odd) and gets RGB 238,238,238, and i = 1 is position 2 and
                                    // gets WhiteSmoke.
                                    if ((i + 1) % 2 == 0)
                                    {
                                        raceonline[i].rowcolor = Color.WhiteSmoke;
                                    }
                                    else
                                    {
                                        raceonline[i].rowcolor = Color.FromRgb(238, 238, 238);
                                    }
                                    // The phone number is replaced by MyClass.MaskLast5's result
                                    // before it reaches the display row.
                                    raceonline[i].usertell = MyClass.MaskLast5(raceonline[i].usertell);
                                    
                                    // Every row receives the page's current layout values, so
                                    // these fields must already be set on the page when this runs.
                                    raceonline[i].pspacing = this.pspacing;
                                    raceonline[i].pelakpadding = this.pelakpadding;
                                    raceonline[i].fontsize = this.fontsize;
                                    raceonline[i].frameedge = this.frameedge;
                                    raceonline[i].framemargin = this.framemargin;
                                    raceonline[i].textmargin = this.textmargin;
                                    raceonline[i].textmargin2 = this.textmargin2;
                                    raceonline[i].col2padding = this.col2padding;
                                    raceonline[i].height1 = this.height1;

                                    raceonline[i].col1 = this.col1;
                                    raceonline[i].col2 = this.col2;
                                    raceonline[i].col3 = this.col3;


                                    // rotbe is the 1-based position in the received list. It is
                                    // independent of the index field, which is used for medals
                                    // below.
                                    raceonline[i].rotbe = (i + 1).ToString();
                                    // The ring's Persian color name is matched by substring in
                                    // this order, and the first match wins; blue is matched in two
                                    // spellings. Each match gives a fill color name and a paired
                                    // second color: Black with Yellow, White, Gold and Silver, and
                                    // White with the others. An empty or unmatched name falls back
                                    // to Silver with Black. This must run before the ar/en
                                    // translation below, which overwrites ringcolor.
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

                                    // Medals come from the row's zero-based index: 0, 1 and 2 get
                                    // the gold, silver and bronze emoji, and any other value gets
                                    // none. The index is then incremented so it reads 1-based,
                                    // e.g. 0 becomes 1 with the gold medal.
                                    if(raceonline[i].index == 0)
                                    {
                                        raceonline[i].srotbe = "🥇"; 
                                    }else if (raceonline[i].index == 1)
                                    {
                                        raceonline[i].srotbe = "🥈";
                                    }else if (raceonline[i].index == 2)
                                    {
                                        raceonline[i].srotbe = "🥉";
                                    }
                                    else
                                    {
                                        raceonline[i].srotbe = "";
                                    }

                                    raceonline[i].index++;
                                    raceonline[i].e_username = "👤 " + raceonline[i].username;
                                    raceonline[i].e_timerace = "⏳ " + raceonline[i].timerace;
                                    raceonline[i].e_speed = "⚡ " + raceonline[i].speed;
                                    // Gender is recognised by image file name. Any other value,
                                    // including null, gets the third symbol.
                                    if (raceonline[i].gender == "gender0.png")
                                    {
                                        raceonline[i].e_pigeon = "♀\uFE0F";
                                    }else if (raceonline[i].gender == "gender1.png")
                                    {
                                        raceonline[i].e_pigeon = "♂\uFE0F";
                                    }
                                    else
                                    {
                                        raceonline[i].e_pigeon = "⚧\uFE0F";
                                    }
                                    // The medal is prefixed to the pigeon name, so the first three
                                    // indexes show it and other rows show the bare name.
                                    raceonline[i].e_pigeonname = raceonline[i].srotbe + raceonline[i].pigeonname;
                                    
                                    // The plate text joins pelak, ringcountry and sall with two
                                    // spaces between them; string concatenation turns null parts
                                    // into empty text.
                                    raceonline[i].e_pelak = raceonline[i].pelak + "  " + raceonline[i].ringcountry + "  " + raceonline[i].sall;
                                    // Images fall back to placeholder names when the value is
                                    // empty or has no ".jpg" anywhere in it, ignoring case. For
                                    // example, "photo.PNG" becomes xprofile.png, while "a.JPG" is
                                    // kept.
                                    if (string.IsNullOrEmpty(raceonline[i].userimg))
                                    {
                                        raceonline[i].userimg = "xprofile.png";
                                    }else if(!raceonline[i].userimg.ToLower().Contains(".jpg"))
                                    {
                                        raceonline[i].userimg = "xprofile.png";
                                    }
                                    if (string.IsNullOrEmpty(raceonline[i].pigeonimg))
                                    {
                                        raceonline[i].pigeonimg = "xpigeon.png";
                                    }else if(!raceonline[i].pigeonimg.ToLower().Contains(".jpg"))
                                    {
                                        raceonline[i].pigeonimg = "xpigeon.png";
                                    }
                                    
                                    // For ar and en, color names are translated by position: the
                                    // Persian name's index in the FA list picks the entry at the
                                    // same index in the target list. A name not found, or any
                                    // exception such as an index past the end of the target list,
                                    // becomes "...". For fa or any other language, the names stay
                                    // as received.
                                    if (lang == "ar")
                                    {
                                        try
                                        {
                                            int indx = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
                                            if (indx == -1)
                                            {
                                                raceonline[i].ringcolor = "...";
                                            }
                                            else
                                            {
                                                raceonline[i].ringcolor = App.ListRangePelakAR[indx];
                                            }
                                        }
                                        catch
                                        {
                                            raceonline[i].ringcolor = "...";
                                        }
                                        try
                                        {
                                            int indx = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                            if (indx == -1)
                                            {
                                                raceonline[i].pigeoncolor = "...";
                                            }
                                            else
                                            {
                                                raceonline[i].pigeoncolor = App.ListRangAR[indx];
                                            }
                                        }
                                        catch
                                        {
                                            raceonline[i].pigeoncolor = "...";
                                        }
                                    }
                                    else if (lang == "en")
                                    {
                                        // This uses the same position-based lookup as the Arabic
                                        // branch, with the EN lists as targets.
                                        try
                                        {
                                            int indx = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
                                            if (indx == -1)
                                            {
                                                raceonline[i].ringcolor = "...";
                                            }
                                            else
                                            {
                                                raceonline[i].ringcolor = App.ListRangePelakEN[indx];
                                            }
                                        }
                                        catch
                                        {
                                            raceonline[i].ringcolor = "...";
                                        }
                                        try
                                        {
                                            int indx = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
                                            if (indx == -1)
                                            {
                                                raceonline[i].pigeoncolor = "...";
                                            }
                                            else
                                            {
                                                raceonline[i].pigeoncolor = App.ListRangEN[indx];
                                            }
                                        }
                                        catch
                                        {
                                            raceonline[i].pigeoncolor = "...";
                                        }
                                    }
                                    // The pigeon color is appended after translation, so the
                                    // gender symbol is followed by the localized name or "...".
                                    raceonline[i].e_pigeon = raceonline[i].e_pigeon + "  " + raceonline[i].pigeoncolor;

                                }

                                // The picker is rebuilt when nothing is selected, when it has no
                                // items, or when its pages cover fewer rows than pigeonCounter at
                                // 100 rows per page. For example, 3 items cover 300 rows, so a
                                // count of 350 triggers MakeIndex while 300 does not.
                                try
                                {   if(pikPage.SelectedIndex < 0 || pikPage.Items.Count == 0 || (pikPage.Items.Count * 100) < this.pigeonCounter )
                                    {
                                        System.Console.Write("LastSelectedIndex=");
                                        System.Console.WriteLine(pikPage.SelectedIndex);
                                        int ssSelectedIndex = pikPage.SelectedIndex;

                                        // A missing selection is restored as the first page.
                                        if (ssSelectedIndex < 0)
                                        {
                                            ssSelectedIndex = 0;
                                        }
                                        // IsUserSelected stays false from here until the posted
                                        // block has rebuilt the items and set the selection, and
                                        // that block then sets it true. The catch also sets it
                                        // true, so it is not left false after a failure.
                                        this.IsUserSelected = false;
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MakeIndex(this.pigeonCounter);
                                            pikPage.SelectedIndex = ssSelectedIndex;
                                            this.IsUserSelected = true;
                                        });
                                    }
                                }
                                catch
                                {
                                    this.IsUserSelected = true;
                                }

                                // Clearing RefreshAgain makes the next call fill v3 from
                                // pigeonCounter instead of zero. It is cleared only after rows
                                // were parsed and decorated without error.
                                RefreshAgain = false;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Rows are bound only if the tab is still the one captured at
                                    // the start. ToList hands the view a new list instance, so the
                                    // items source is replaced rather than reused.
                                    if (ssLocalTab == LocalTab)
                                    {
                                        clv1.ItemsSource = raceonline.ToList();
                                    };
                                    try
                                    {
                                        // The scroll back to the top is started without awaiting
                                        // it, and any exception thrown while starting it is
                                        // ignored.
                                        xpart_view.ScrollToAsync(0, 0, false);
                                    }
                                    catch
                                    {

                                    }
                                });


                            }
                            else
                            {
                                // An empty array behaves like the status markers: the label is set
                                // only when no count exists yet.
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
                            // Parse or decoration errors are only logged, and the slUpDown check
                            // below still runs.
                            System.Console.WriteLine("LoadResult() Error: " + ex.Message);

                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // slUpDown is shown only on tab 0, while the majma's vaziat is above
                            // zero and pigeonCounter exceeds 100, which is more than one page of
                            // 100 rows. For example, 101 shows it and 100 hides it. This check
                            // runs only on the JSON branch.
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
                }
                // The loading indicator is hidden here for the status-marker, send-error and JSON
                // branches. The two early returns above never reach this step.
                Device.BeginInvokeOnMainThread(() =>
                {
                    sttab1.IsVisible = false;
                });
            });
        }
    }
}

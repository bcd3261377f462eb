/*
 * Shows a list of items for a selected year and country: it first binds any copy stored in
 * App.Database, then asks the server and rebinds only when the reply differs from what is already
 * shown. LoadCachedMajma and LoadMajma share one parse step that sets each item's image name,
 * copies this page's layout sizes onto the item, splits its image list and turns Persian start
 * dates into Gregorian ones. The last text bound for each year is kept in memory so that an
 * identical server reply is skipped. OnAppearing, the three year buttons, ChangeTab and
 * pull-to-refresh each call the stored load and the network load in a set order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using System.Text.Json;
using FFImageLoading;
using Xamarin.Essentials;

using MELVOTIX.Models;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Majma : ContentPage
    {
        /// <summary>
        /// Guards OnAppearing so the load runs once; btnretry_Clicked sets it back to true to force
        /// another run.
        /// </summary>
        bool isfirsttime = true;
        /// <summary>
        /// Last response text bound for each year, one slot per year, written by SaveCache and
        /// compared by IsCacheExists; these are kept only in memory, apart from the database copy.
        /// </summary>
        string string1402 = string.Empty;
        string string1403 = string.Empty;
        string string1404 = string.Empty;

        /// <summary>
        /// Set after the first successful network load; from then on LoadMajma keeps ai1 hidden on
        /// later requests.
        /// </summary>
        bool MyDataBOOL = false;
        /// <summary>
        /// Last record read from the database by LoadCachedMajma; if its Content is non-empty,
        /// LoadMajma does not show ai1.
        /// </summary>
        TimedTextData MyData = new TimedTextData();

        /// <summary>
        /// Starts one minute in the past so that the first year-button click is never dropped by
        /// the one-second check.
        /// </summary>
        DateTime LastYearSelectDatetime = DateTime.Now.AddMinutes(-1);

        /// <summary>
        /// Items currently bound to clv1; stateitem_Tapped searches this list by id.
        /// </summary>
        List<MajmaType> majmas;
        /// <summary>
        /// The sizes below are computed once per page and copied onto every parsed item, so each
        /// item carries its own layout values.
        /// </summary>
        int axsize = MyClass.DSW(9.6);
        int infosize = MyClass.DSW(3.0);
        int statesize = MyClass.DSW(4.0);
        int frameedge = MyClass.DSW(3.0);
        Thickness framemargin = new Thickness() {Left = MyClass.DSW(2.0), Right = MyClass.DSW(2.0), Top = MyClass.DSW(1.0), Bottom = MyClass.DSW(1.0)};
        Thickness textmargin = new Thickness() {Top = -(MyClass.DSW(2.0))};
        Thickness linemargin = new Thickness() { Bottom = MyClass.DSW(1.0) };
        Thickness pdg1 = new Thickness() { Left = MyClass.DSW(2.0), Right = MyClass.DSW(2.0) };
        int flagsize = MyClass.DSW(9.6);
      
        public Majma()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2.0);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            var w1 = MyClass.DSW(1.0);
            lblTitle.Margin = new Thickness() { Bottom = -w1, Left= w1, Right= w1};
            lblTitle.WidthRequest = MyClass.DSW(100.0);
            part_view.Padding = new Thickness() { Top = MyClass.DSW(1.0) };

            btnEMSAL.FontSize = MyClass.DSFont(2.5);
            btn1403.FontSize = btnEMSAL.FontSize;
            btn1402.FontSize = btnEMSAL.FontSize;
            btnEMSAL.CornerRadius = 0;
            btn1403.CornerRadius = btnEMSAL.CornerRadius;
            btn1402.CornerRadius = btnEMSAL.CornerRadius;
            slSAL.Spacing = MyClass.DSW(0.33);

            SetYearTab(App.SelectedYear);
        }

        /// <summary>
        /// Resets the once-only guard and calls OnAppearing directly, which runs the stored load
        /// and then the network load again.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            OnAppearing();
        }

        /// <summary>
        /// Picks a slot by the key prefix; any key that matches neither "majmalists1402" nor
        /// "majmalists1403" is stored in the 1404 slot.
        /// </summary>
        void SaveCache(string iiReqKey, string iiString)
        {
            if (MyClass.vbStartsWith(iiReqKey, "majmalists1402"))
            {
                string1402 = iiString;
            }
            else if (MyClass.vbStartsWith(iiReqKey, "majmalists1403"))
            {
                string1403 = iiString;
            }
            else
            {
                string1404 = iiString;
            }
        }

        /// <summary>
        /// True only when the given text equals, by ordinal string comparison, the text last saved
        /// for the same year slot, so an unchanged server reply can be skipped.
        /// </summary>
        bool IsCacheExists(string iiReqKey,string iiString)
        {
            if (MyClass.vbStartsWith(iiReqKey, "majmalists1402"))
            {
                if (string1402 == iiString)
                {
                    return true;
                }
            }
            else if (MyClass.vbStartsWith(iiReqKey, "majmalists1403"))
            {
                if (string1403 == iiString)
                {
                    return true;
                }
            }
            else 
            {
                if (string1404 == iiString)
                {
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Fetches the list from the server; returns true only when the reply parses into a
        /// non-empty list that is bound, saved to memory and saved to the database. It returns
        /// false when there is no connection, the reply is empty or starts with
        /// App.ErrorOfSendRequest, the reply matches the cached text (when iiTestCache is true),
        /// parsing throws, or the list is empty.
        /// </summary>
        private async Task<bool> LoadMajma(bool iiTestCache = true)
        {
            if (!MyClass.INTERNET())
            {
                return false;
            }

            // ai1 is shown only when nothing is on screen yet; it stays hidden when stored content
            // was loaded or a network load has already succeeded.
            ai1.IsVisible = true;

            if (MyData != null)
                if (MyClass.vbLength(MyData.Content) > 0)
                {
                    ai1.IsVisible = false;
                }

            if( MyDataBOOL )
                ai1.IsVisible = false;

            // The key joins the year and the country, for example "majmalists" + "1403" + country,
            // and is used both for the memory slot and for the database record.
            var ssReqKey = "majmalists"+ App.SelectedYear+App.selectedcountry;

            var s = string.Empty;

            // The request itself sends only the country.
            var addata0 = new Req()
            {
                req = "majmalists",
                v0 = App.selectedcountry
            };
            s = await MyClass.SendRequestPostAsync(addata0);

            if (MyClass.vbLength(s) == 0)
            {
                ai1.IsVisible = false;
                return false;
            }

            if (MyClass.vbStartsWith(s, App.ErrorOfSendRequest))
            {
                ai1.IsVisible = false;
                return false;
            }

            // If the reply equals what is already bound for this year, the list is not rebound and
            // the method returns false.
            if (iiTestCache)
            {
                if (IsCacheExists(ssReqKey, s))
                {
                    return false;
                }
            }

            try
            {
                // The processing from here to the end of the loop is repeated in LoadCachedMajma;
                // a change to one copy must be made to the other as well.
                majmas = JsonSerializer.Deserialize<List<MajmaType>>(s);
                for (int i0 = 0; i0 < majmas.Count; i0++)
                {
                    // Maps vaziat 0, 1 and 2 to their own images; every other value, including
                    // negatives, uses majma000.png.
                    if (majmas[i0].vaziat == 0)
                    {
                        majmas[i0].flagimg = "majma00.png";
                    }
                    else if (majmas[i0].vaziat == 1)
                    {
                        majmas[i0].flagimg = "majma.png";
                    }
                    else if (majmas[i0].vaziat == 2)
                    {
                        majmas[i0].flagimg = "majma0.png";
                    }
                    else
                    {
                        majmas[i0].flagimg = "majma000.png";
                    }

                    majmas[i0].flagsize = flagsize;
                    majmas[i0].infosize = infosize;
                    majmas[i0].statesize = statesize;
                    majmas[i0].frameedge = frameedge;
                    majmas[i0].framemargin = framemargin;
                    majmas[i0].textmargin = textmargin;
                    majmas[i0].linemargin = linemargin;
                    majmas[i0].pdg1 = pdg1;

                    // axsize 1 is kept for items with no images; otherwise the width grows by one
                    // image size for each full ten images.
                    majmas[i0].imagess = new List<ImageModel>();
                    majmas[i0].axsize = 1;
                    if (MyClass.vbLength(majmas[i0].clubimgs) > 0)
                    {
                        var os = majmas[i0].clubimgs.Split(',');
                        if (os.Length > 0)
                        {
                            // Integer division: 9 images give (0+1)*axsize, 12 give (1+1)*axsize
                            // and 20 give (2+1)*axsize.
                            majmas[i0].axsize = ((os.Length / 10) + 1) * axsize;
                            foreach (var ss in os)
                            {
                                majmas[i0].imagess.Add(new ImageModel()
                                {
                                    ImageUrl = ss,
                                    ImageWidth = axsize,
                                    ImageHeight = axsize,
                                    ID = majmas[i0].id
                                });
                            }
                        }
                    }

                    // Each item has its own try, so one bad date is logged and left as it is
                    // without stopping the rest of the list.
                    try
                    {
                        // A start date needs at least five characters; its first four must parse
                        // as a year, or int.Parse throws into the catch below.
                        if (MyClass.vbLength(majmas[i0].startdate) > 4)
                        {
                            int i1 = 0;
                            i1 = int.Parse(majmas[i0].startdate.Substring(0, 4));
                            // Years below 1900 are read as Persian calendar dates; years of 1900
                            // or more are left unchanged.
                            if (i1 < 1900)
                            {
                                int i20 = 0;
                                int i21 = 0;
                                // Accepts both "-" and "/" as separators; for example "1402-07-15"
                                // becomes "1402/07/15" and splits into year 1402, month 7 and day
                                // 15.
                                majmas[i0].startdate =
                                    majmas[i0].startdate.Replace("-", "/");
                                var o2 = majmas[i0].startdate.Split('/');
                                if (o2.Count() > 2)
                                {
                                    i20 = int.Parse(o2[1]);
                                    i21 = int.Parse(o2[2]);
                                    PersianCalendar oc = new System.Globalization.PersianCalendar();
                                    // Passing PersianCalendar makes DateTime read the numbers as a
                                    // Persian date, and the result is written back as a Gregorian
                                    // yyyy/MM/dd string with a padded month and day.
                                    DateTime sdate = new DateTime(i1, i20, i21, oc);
                                    majmas[i0].startdate = sdate.Year.ToString() + "/" +
                                        sdate.Month.ToString("D2") + "/" + sdate.Day.ToString("D2");
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                // An empty list leaves the previous binding and the stored copy untouched, and the
                // method returns false.
                if (majmas.Count > 0)
                {
                    // Recording the text before binding lets the next call with the same reply
                    // return early through IsCacheExists.
                    SaveCache(ssReqKey,s);

                    clv1.ItemsSource = majmas.ToList();
                    await App.Database.SaveOrUpdateTextAsync(ssReqKey, s);
                    MyDataBOOL = true;


                    ai1.IsVisible = false;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            ai1.IsVisible = false;

            return false;
        }

        /// <summary>
        /// Binds the list stored in the database for the current year and country; returns true
        /// only when stored text exists, parses and is non-empty. It fills the memory slot so that
        /// a following LoadMajma skips a server reply identical to the stored one, but it writes
        /// nothing to the database.
        /// </summary>
        private async Task<bool> LoadCachedMajma()
        {
            var ssReqKey = "majmalists" + App.SelectedYear + App.selectedcountry;

            var s = string.Empty;
            // MyData is replaced on every call, including with null, and this changes whether
            // LoadMajma later shows ai1.
            MyData = await App.Database.GetTextByIdAsync(ssReqKey);
            if (MyData == null)
            {
                s = string.Empty;
            }
            else
            {
                s = MyData.Content;
            }

            if (MyClass.vbLength(s) > 0)
            {
                try
                {
                    // Same processing as in LoadMajma: image by vaziat, copied layout sizes, image
                    // list and axsize, and conversion of Persian dates.
                    majmas = JsonSerializer.Deserialize<List<MajmaType>>(s);
                    for (int i0 = 0; i0 < majmas.Count; i0++)
                    {
                        if (majmas[i0].vaziat == 0)
                        {
                            majmas[i0].flagimg = "majma00.png";
                        }
                        else if (majmas[i0].vaziat == 1)
                        {
                            majmas[i0].flagimg = "majma.png";
                        }
                        else if (majmas[i0].vaziat == 2)
                        {
                            majmas[i0].flagimg = "majma0.png";
                        }
                        else
                        {
                            majmas[i0].flagimg = "majma000.png";
                        }

                        majmas[i0].flagsize = flagsize;
                        majmas[i0].infosize = infosize;
                        majmas[i0].statesize = statesize;
                        majmas[i0].frameedge = frameedge;
                        majmas[i0].framemargin = framemargin;
                        majmas[i0].textmargin = textmargin;
                        majmas[i0].linemargin = linemargin;
                        majmas[i0].pdg1 = pdg1;

                        majmas[i0].imagess = new List<ImageModel>();
                        majmas[i0].axsize = 1;
                        if (MyClass.vbLength(majmas[i0].clubimgs) > 0)
                        {
                            var os = majmas[i0].clubimgs.Split(',');
                            if (os.Length > 0)
                            {
                                majmas[i0].axsize = ((os.Length / 10) + 1) * axsize;
                                foreach (var ss in os)
                                {
                                    majmas[i0].imagess.Add(new ImageModel()
                                    {
                                        ImageUrl = ss,
                                        ImageWidth = axsize,
                                        ImageHeight = axsize,
                                        ID = majmas[i0].id
                                    });
                                }
                            }
                        }

                        try
                        {
                            if (MyClass.vbLength(majmas[i0].startdate) > 4)
                            {
                                int i1 = 0;
                                i1 = int.Parse(majmas[i0].startdate.Substring(0, 4));
                                if (i1 < 1900)
                                {
                                    int i20 = 0;
                                    int i21 = 0;
                                    majmas[i0].startdate =
                                        majmas[i0].startdate.Replace("-", "/");
                                    var o2 = majmas[i0].startdate.Split('/');
                                    if (o2.Count() > 2)
                                    {
                                        i20 = int.Parse(o2[1]);
                                        i21 = int.Parse(o2[2]);
                                        PersianCalendar oc = new System.Globalization.PersianCalendar();
                                        DateTime sdate = new DateTime(i1, i20, i21, oc);
                                        majmas[i0].startdate = sdate.Year.ToString() + "/" +
                                            sdate.Month.ToString("D2") + "/" + sdate.Day.ToString("D2");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                    if (majmas.Count > 0)
                    {
                        // Only the memory slot is written, since this text came from the database.
                        SaveCache(ssReqKey, s);

                        clv1.ItemsSource = majmas.ToList();


                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// On the first appearance, shows the list view, binds the stored list if any, waits two
        /// seconds when one was bound, and then asks the server. Later appearances return at once
        /// unless btnretry_Clicked has reset the guard.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!isfirsttime)
            {
                return;
            }

            isfirsttime = false;

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
            // The two-second wait happens only when stored content was bound; with no stored copy
            // the network load starts at once.
            if (await LoadCachedMajma())
            {
                await Task.Delay(2000);
            }

            await LoadMajma();
        }

        /// <summary>
        /// Opens the detail page for the tapped item: the id comes from the CommandParameter of the
        /// sender's first gesture recognizer.
        /// </summary>
        private async void stateitem_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) { return; }
                // A sender that is not a StackLayout, or one with no gesture recognizers, throws
                // here; the exception is caught and only logged.
                var tgr = ((StackLayout)sender).GestureRecognizers[0] as TapGestureRecognizer;
                if (tgr == null) { return; }
                var s = tgr.CommandParameter.ToString();
                if (string.IsNullOrEmpty(s)) { return; }
                int i0 = int.Parse(s);
                // An id of 0 or an id not found in majmas does nothing.
                if (i0 == 0) { return; }
                foreach (MajmaType x in majmas)
                {
                    if (i0 == x.id)
                    {
                        // The chosen item is placed in App.selectedmajma4online before the modal
                        // page is pushed.
                        App.selectedmajma4online = x;
                        await Navigation.PushModalAsync(new ViewOnlineMajma3(), App.animationTF);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Resets all three buttons to gray, then highlights one and sets App.SelectedYear; any
        /// value other than "1403" or "1402" selects 1404. Always returns 0.
        /// </summary>
        private async Task<int> SetYearTab(string iiYear)
        {
            btnEMSAL.BackgroundColor = Color.LightGray;
            btnEMSAL.TextColor = Color.Black;
            btn1403.BackgroundColor = Color.LightGray;
            btn1403.TextColor = Color.Black;
            btn1402.BackgroundColor = Color.LightGray;
            btn1402.TextColor = Color.Black;
            if (iiYear== "1403")
            {
                App.SelectedYear = "1403";
                btn1403.BackgroundColor = Color.DarkBlue;
                btn1403.TextColor = Color.White;
            }
            else if (iiYear== "1402")
            {
                App.SelectedYear = "1402";
                btn1402.BackgroundColor = Color.DarkBlue;
                btn1402.TextColor = Color.White;
            }
            else
            {
                App.SelectedYear = "1404";
                btnEMSAL.BackgroundColor = Color.DarkBlue;
                btnEMSAL.TextColor = Color.White;
            }


            return 0;
        }

        /// <summary>
        /// Each year button does nothing if its year is already selected or if the previous click
        /// came less than one second ago, then switches the tab and reloads.
        /// </summary>
        private async void btnEMSAL_Clicked(object sender, EventArgs e)
        {
            var s= "1404";

            if (App.SelectedYear == s)
            {
                return;
            }

            var tss = DateTime.Now - LastYearSelectDatetime;
            // The timestamp is updated before the check, so a dropped click also restarts the
            // one-second window.
            LastYearSelectDatetime = DateTime.Now;
            if (tss.TotalMilliseconds < 1000.0)
            {
                return;
            }

            // SetYearTab must run first, because both loads build their key from App.SelectedYear.
            await SetYearTab(s);

            await ChangeTab();
        }
        private async void btn1403_Clicked(object sender, EventArgs e)
        {
            var s = "1403";

            if (App.SelectedYear == s)
            {
                return;
            }

            var tss = DateTime.Now - LastYearSelectDatetime;
            LastYearSelectDatetime = DateTime.Now;
            if (tss.TotalMilliseconds < 1000.0)
            {
                return;
            }

            await SetYearTab(s);

            await ChangeTab();
        }
        private async void btn1402_Clicked(object sender, EventArgs e)
        {
            var s = "1402";

            if (App.SelectedYear == s)
            {
                return;
            }

            var tss = DateTime.Now - LastYearSelectDatetime;
            LastYearSelectDatetime = DateTime.Now;
            if (tss.TotalMilliseconds < 1000.0)
            {
                return;
            }

            await SetYearTab(s);

            await ChangeTab();
        }

        /// <summary>
        /// Forces a network load without the cache test, so an unchanged reply is still rebound; if
        /// that fails it falls back to the stored copy, and if both fail it clears the list. The
        /// refresh indicator is turned off after both attempts.
        /// </summary>
        private async void part_view_Refreshing(object sender, EventArgs e)
        {
            if (!await LoadMajma(iiTestCache: false))
            {
                if (!await LoadCachedMajma())
                {
                    clv1.ItemsSource = null;
                }
            }

            part_view.IsRefreshing = false;
        }

        /// <summary>
        /// Loads the newly selected year: the stored copy first, then the network. The list is
        /// cleared only when both fail, so if a year has no stored copy, the previous year's list
        /// stays visible until the network load finishes.
        /// </summary>
        private async Task<int> ChangeTab()
        {
            var b1 = await LoadCachedMajma();
            if (b1)
            {
                Task.Delay(2000);
            }
            // With the cache test on, a server reply equal to the stored copy just bound returns
            // false here, yet the list is not cleared, because b1 is true.
            var b2 = await LoadMajma();
            if ((b1 == false) && (b2 == false ))
            {
                clv1.ItemsSource = null;
            }

            return 0;
        }

    }
}

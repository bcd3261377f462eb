/*
 * Lists the davars of the majma held in App.selectedmajma4online, using the server request
 * "getmajmadavars" and a local text cache in App.Database. On its first appearance the page shows
 * the cached response, pauses two seconds if that produced rows, then fetches from the server.
 * Every path deserializes the JSON into DavarType rows and copies display values onto each row
 * (row colour, index, sizes, flag colours, masked phone, fallback image) before handing a list to
 * clv1. A fresh, non-empty response that differs from the cached text is saved under the same key.
 * The retry button and pull-to-refresh both rerun the server fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;
using Xamarin.Essentials;
using System.Text.Json;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineMajmaDavar : ContentPage
    {
        /// <summary>
        /// Cached row loaded by ShowCachedRaceDavarList, which may replace it with null.
        /// ShowRaceDavarList compares its Content with a new response to decide whether rows must
        /// be rebuilt.
        /// </summary>
        TimedTextData MyData = new TimedTextData();
        /// <summary>
        /// Set once a fresh response has been saved; later fetches then hide the spinner right away
        /// because rows are already on screen.
        /// </summary>
        bool MyDataBOOL = false;
        /// <summary>
        /// OnAppearing runs each time the page becomes visible again, so this flag limits loading
        /// to the first time.
        /// </summary>
        bool isfirsttime = true;
        List<DavarType> davars;
        List<DavarType> davars2;

        /// <summary>
        /// Layout sizes are computed once per page and copied onto every DavarType, so the item
        /// template can bind to them per row.
        /// </summary>
        int fontsize = MyClass.DSFont(2.19);
        int height1 = MyClass.DSW(12);
        int widthax = MyClass.DSW(13);
        int width1 = MyClass.DSW(12);
        int width2 = MyClass.DSW(87);
        /// <summary>
        /// Only Top is set, as a negative value; the other sides stay 0.
        /// </summary>
        Thickness margin1 = new Thickness { Top = -MyClass.DSW(2) };
        Thickness padding1 = new Thickness { Top = MyClass.DSW(0.5), Left = MyClass.DSW(1), Bottom = MyClass.DSW(0.5), Right = MyClass.DSW(1) };
        int frameedge = MyClass.DSW(6);
        Thickness framemargin = new Thickness { Left = 1, Right = 1, Top = 1, Bottom = 1 };


        public ViewOnlineMajmaDavar()
        {
            // Must run before the lines below, because the named elements (lblretrymsg, btnretry,
            // lblTitle, slSpace) are created here.
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            var margin = MyClass.DSW(1);
            lblTitle.Margin = new Thickness { Bottom = -margin, Left = margin, Right = margin };
            lblTitle.WidthRequest = MyClass.DSW(100);
            // Reads App.selectedmajma4online.name, so the selected majma must be set before this
            // page is constructed.
            lblTitle.Text = Localization.Instance["majma_davars"] + " " + App.selectedmajma4online.name;

            slSpace.HeightRequest = MyClass.DSW(10);

        }

        /// <summary>
        /// Shows the list area again and reruns the server fetch. ShowRaceDavarList never shows
        /// part_retry, so a second failure leaves the list area in view without a message.
        /// </summary>
        async void btnretry_Clicked(object sender, EventArgs e)
        {
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowRaceDavarList();

        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Returns on every appearance after the first.
            if (!isfirsttime) { return; } isfirsttime = false;
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            // The spinner stays hidden while the cache is read; ShowRaceDavarList decides later
            // whether to show it.
            ai1.IsVisible = false;
            // A result of 1 means cached rows are now on screen, so the two-second pause happens
            // only in that case, before the server result can replace them.
            if (await ShowCachedRaceDavarList() == 1)
            {
                await Task.Delay(2000);
            }
            await ShowRaceDavarList();

        }
        /// <summary>
        /// Fetches from the server only, without reading or writing the cache, and returns 0 in
        /// every case. No internet, a send error, a response of 10 characters or fewer, and an
        /// exception each show part_retry with its own localized message.
        /// </summary>
        async Task<int> ShowRaceDavarListWithoutCache()
        {

            if (!MyClass.INTERNET())
            {
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["no_internet"];
                return 0;
            }
            ai1.IsVisible = true;
            part_view.IsVisible = false;

            try
            {
                // Clears the list before the request, so earlier rows are gone whether the request
                // succeeds or fails.
                clv1.ItemsSource = null;
                Req r = new Req();
                r.req = "getmajmadavars";
                r.v0 = App.selectedmajma4online.id.ToString();
                var ResponseFromServer = await MyClass.SendRequestPostAsync(r);
                // SendRequestPostAsync reports failure through a string starting with
                // App.ErrorOfSendRequest, so that prefix is checked here before any parsing.
                if (MyClass.vbStartsWith(ResponseFromServer, App.ErrorOfSendRequest))
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["server_con_err"] + System.Environment.NewLine + Localization.Instance["try_again"];
                    return 0;
                }
                // Text of 10 characters or fewer counts as no records. An empty JSON array "[]"
                // has length 2 and takes the else branch.
                if (MyClass.vbLength(ResponseFromServer) > 10)
                {
                    var json = ResponseFromServer;
                    davars = JsonSerializer.Deserialize<
                         List<DavarType>>(json);
                    part_view.IsVisible = true;
                    for (int i = 0; i < davars.Count; i++)
                    {
                        // A row whose f_racingid equals the selected majma's racingid is
                        // highlighted LightYellow; every other row is WhiteSmoke.
                        if (App.selectedmajma4online.racingid == davars[i].f_racingid)
                        {
                            davars[i].rowcolor = "LightYellow";
                        }
                        else
                        {
                            davars[i].rowcolor = "WhiteSmoke";
                        }
                        // Overwrites any id from the JSON with the 1-based position, so the third
                        // row gets id 3.
                        davars[i].id = i + 1;
                        davars[i].fontsize = fontsize;
                        davars[i].height1 = height1;
                        davars[i].width1 = width1;
                        davars[i].width2 = width2;
                        davars[i].margin1 = margin1;
                        davars[i].padding1 = padding1;
                        // Each flag maps 1 to Blue and any other value, including 0, to LightGray.
                        if (davars[i].f_startrace == 1) { davars[i].colorstart = "Blue"; } else { davars[i].colorstart = "LightGray"; }
                        if (davars[i].f_endrace == 1) { davars[i].colorend = "Blue"; } else { davars[i].colorend = "LightGray"; }
                        if (davars[i].f_davarserial == 1) { davars[i].colorserial = "Blue"; } else { davars[i].colorserial = "LightGray"; }
                        if (davars[i].f_davarhamrah == 1) { davars[i].colorhamrah = "Blue"; } else { davars[i].colorhamrah = "LightGray"; }
                        if (davars[i].f_davarnazer == 1) { davars[i].colornazer = "Blue"; } else { davars[i].colornazer = "LightGray"; }
                        davars[i].frameedge = frameedge;
                        davars[i].framemargin = framemargin;
                        davars[i].widthax = widthax;
                        // The phone text is replaced with the output of MaskLast5 before it
                        // reaches the list.
                        davars[i].f_davartell = MyClass.MaskLast5(davars[i].f_davartell);

                        // Only img values containing ".jpg" (case ignored through ToLower) are
                        // kept. Null, "" or "a.png" become xprofile.png, while "A.JPG" is kept.
                        if (string.IsNullOrEmpty(davars[i].img))
                        {
                            davars[i].img = "xprofile.png";
                        }
                        else if (!davars[i].img.ToLower().Contains(".jpg"))
                        {
                            davars[i].img = "xprofile.png";
                        }

                    }
                    // ToList gives ItemsSource a new list object; the davars field keeps the
                    // original list.
                    clv1.ItemsSource = davars.ToList();
                    part_retry.IsVisible = false;
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    return 0;
                }
                else
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["ref_not_fnd"];
                    return 0;
                }
            }
            catch (Exception)
            {
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_ref_err"];
                return 0;
            }

        }

        /// <summary>
        /// Fetches from the server, rebuilds rows only when the response differs from the cached
        /// text, and saves new non-empty results. Every failure is silent: the current rows stay,
        /// no retry panel appears, and the method returns 0 with the spinner hidden.
        /// </summary>
        async Task<int> ShowRaceDavarList()
        {
            try
            {
                // The spinner shows only when nothing is on screen. It is turned off again if the
                // cache had content or an earlier fetch succeeded.
                ai1.IsVisible = true;
                if (MyData != null && MyClass.vbLength(MyData.Content) > 0)
                {
                    ai1.IsVisible = false;
                }
                if (MyDataBOOL)
                {
                    ai1.IsVisible = false;
                }

                try
                {
                    Req r = new Req();
                    r.req = "getmajmadavars";
                    r.v0 = App.selectedmajma4online.id.ToString();
                    // The cache key is the request name, majma id and App.SelectedYear joined with
                    // no separator; id 7 with year value 3 gives "getmajmadavars73".
                    // ShowCachedRaceDavarList builds the same key.
                    string ssReqKey = r.req + r.v0 + App.SelectedYear;
                    var ResponseFromServer = await MyClass.SendRequestPostAsync(r);
                    // An error-prefixed response or one of 10 characters or fewer skips everything
                    // below and keeps the rows already shown.
                    if (!MyClass.vbStartsWith(ResponseFromServer, App.ErrorOfSendRequest) && MyClass.vbLength(ResponseFromServer) > 10)
                    {
                        var json = ResponseFromServer;
                        davars = JsonSerializer.Deserialize<
                             List<DavarType>>(json);
                        bool IISLIST = false;
                        if (MyData != null)
                        {
                            // The same text as the cache means ShowCachedRaceDavarList already
                            // displayed these rows. The JSON was still deserialized above, but the
                            // rows are not rebuilt or saved.
                            if (MyData.Content == ResponseFromServer)
                            {
                                IISLIST = true;
                            }
                        }
                        if (IISLIST == false)
                        {
                            for (int i = 0; i < davars.Count; i++)
                            {
                                if (App.selectedmajma4online.racingid == davars[i].f_racingid)
                                {
                                    davars[i].rowcolor = "LightYellow";
                                }
                                else
                                {
                                    davars[i].rowcolor = "WhiteSmoke";
                                }
                                davars[i].id = i + 1;
                                davars[i].fontsize = fontsize;
                                davars[i].height1 = height1;
                                davars[i].width1 = width1;
                                davars[i].width2 = width2;
                                davars[i].margin1 = margin1;
                                davars[i].padding1 = padding1;
                                if (davars[i].f_startrace == 1) { davars[i].colorstart = "Blue"; } else { davars[i].colorstart = "LightGray"; }
                                if (davars[i].f_endrace == 1) { davars[i].colorend = "Blue"; } else { davars[i].colorend = "LightGray"; }
                                if (davars[i].f_davarserial == 1) { davars[i].colorserial = "Blue"; } else { davars[i].colorserial = "LightGray"; }
                                if (davars[i].f_davarhamrah == 1) { davars[i].colorhamrah = "Blue"; } else { davars[i].colorhamrah = "LightGray"; }
                                if (davars[i].f_davarnazer == 1) { davars[i].colornazer = "Blue"; } else { davars[i].colornazer = "LightGray"; }
                                davars[i].frameedge = frameedge;
                                davars[i].framemargin = framemargin;
                                davars[i].widthax = widthax;
                                davars[i].f_davartell = MyClass.MaskLast5(davars[i].f_davartell);

                                if (string.IsNullOrEmpty(davars[i].img))
                                {
                                    davars[i].img = "xprofile.png";
                                }
                                else if (!davars[i].img.ToLower().Contains(".jpg"))
                                {
                                    davars[i].img = "xprofile.png";
                                }

                            }

                            clv1.ItemsSource = davars.ToList();
                            // Only a non-empty list is saved, so an empty response is shown but
                            // never overwrites a cached list.
                            if (davars.Count > 0)
                            {
                                await App.Database.SaveOrUpdateTextAsync(ssReqKey, ResponseFromServer);
                                MyDataBOOL = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            catch
            {
            }
            // Reached after success and after any exception swallowed by either catch, so the
            // spinner is always hidden before returning.
            ai1.IsVisible = false;
            return 0;

        }
        /// <summary>
        /// Shows the cached response for the current majma and year with the same row preparation
        /// as the server paths. It returns 1 only when at least one row was displayed. A missing
        /// entry, empty text, an error-prefixed text, text of 10 characters or fewer, an empty list
        /// or an exception each give 0.
        /// </summary>
        async Task<int> ShowCachedRaceDavarList()
        {
            try
            {
                {
                    Req r = new Req();
                    r.req = "getmajmadavars";
                    r.v0 = App.selectedmajma4online.id.ToString();
                    string ssReqKey = r.req + r.v0 + App.SelectedYear;
                    string ResponseFromServer = string.Empty;
                    // MyData may become null here; ShowRaceDavarList checks for null before
                    // comparing Content.
                    MyData = await App.Database.GetTextByIdAsync(ssReqKey);
                    if (MyData == null)
                    {
                        return 0;
                    }
                    ResponseFromServer = MyData.Content;

                    if (MyClass.vbLength(ResponseFromServer) == 0)
                    {
                        return 0;
                    }

                    // Text starting with the send-error prefix is ignored rather than parsed as
                    // JSON.
                    if (!MyClass.vbStartsWith(ResponseFromServer, App.ErrorOfSendRequest))
                    {
                        if (MyClass.vbLength(ResponseFromServer) > 10)
                        {
                            var json = ResponseFromServer;
                            davars = JsonSerializer.Deserialize<
                                 List<DavarType>>(json);
                            for (int i = 0; i < davars.Count; i++)
                            {
                                if (App.selectedmajma4online.racingid == davars[i].f_racingid)
                                {
                                    davars[i].rowcolor = "LightYellow";
                                }
                                else
                                {
                                    davars[i].rowcolor = "WhiteSmoke";
                                }
                                davars[i].id = i + 1;
                                davars[i].fontsize = fontsize;
                                davars[i].height1 = height1;
                                davars[i].width1 = width1;
                                davars[i].width2 = width2;
                                davars[i].margin1 = margin1;
                                davars[i].padding1 = padding1;
                                if (davars[i].f_startrace == 1) { davars[i].colorstart = "Blue"; } else { davars[i].colorstart = "LightGray"; }
                                if (davars[i].f_endrace == 1) { davars[i].colorend = "Blue"; } else { davars[i].colorend = "LightGray"; }
                                if (davars[i].f_davarserial == 1) { davars[i].colorserial = "Blue"; } else { davars[i].colorserial = "LightGray"; }
                                if (davars[i].f_davarhamrah == 1) { davars[i].colorhamrah = "Blue"; } else { davars[i].colorhamrah = "LightGray"; }
                                if (davars[i].f_davarnazer == 1) { davars[i].colornazer = "Blue"; } else { davars[i].colornazer = "LightGray"; }
                                davars[i].frameedge = frameedge;
                                davars[i].framemargin = framemargin;
                                davars[i].widthax = widthax;
                                davars[i].f_davartell = MyClass.MaskLast5(davars[i].f_davartell);

                                if (string.IsNullOrEmpty(davars[i].img))
                                {
                                    davars[i].img = "xprofile.png";
                                }
                                else if (!davars[i].img.ToLower().Contains(".jpg"))
                                {
                                    davars[i].img = "xprofile.png";
                                }

                            }
                            clv1.ItemsSource = davars.ToList();
                            if (davars.Count > 0)
                            {
                                return 1;
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return 0;

        }

        /// <summary>
        /// Pull-to-refresh reruns the server fetch. IsRefreshing is cleared only after the await,
        /// so the refresh indicator stays up until the fetch ends, including when it fails
        /// silently.
        /// </summary>
        private async void part_view_Refreshing(object sender, EventArgs e)
        {
            await ShowRaceDavarList();
            part_view.IsRefreshing = false;
        }
    }
}

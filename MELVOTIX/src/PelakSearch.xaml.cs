/*
 * Searches for pigeons by the ring number typed into txtPelak and shows the matches in the clv1
 * list. buttonSearch_Clicked checks the input and connectivity, shows the ai1 indicator and awaits
 * ShowPigeonList. ShowPigeonList posts a "pelaksearch" request, deserializes the JSON reply into
 * the pigeons field and prepares each item for display: sizes, padding, placeholder image, sex
 * symbol, ring colours and a translated colour name. Tapping an item finds its pigeon in that same
 * field, stores it in App.pelak_search_data and opens PelakSearchShow modally. The page pushes
 * Login instead when App.LogedIn is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading.Tasks;
using MELVOTIX.Models;
using System.Text.Json;
using FFImageLoading.Forms;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PelakSearch : ContentPage
    {
        /// <summary>
        /// Holds the last deserialized search result, which slPigeonItem_Tapped searches by id, so
        /// it stays null until a search succeeds.
        /// </summary>
        List<UserPigeonType> pigeons;
        bool isfirsttime = true;

        /// <summary>
        /// Layout values are computed once per page through MyClass.DSFont and DSW. ShowPigeonList
        /// then copies them onto every item, presumably so the item template can bind to them.
        /// </summary>
        private int fontsize = MyClass.DSFont(2.19);
        private int framewidth = MyClass.DSW(26.6);
        private int frameheigth = MyClass.DSW(20);
        private int frameedge = MyClass.DSW(3);
        private int col0 = MyClass.DSW(22);
        private int col1 = MyClass.DSW(29);
        private int col2 = MyClass.DSW(62);
        private int col3 = MyClass.DSW(8);
        private Thickness framemargin = new Thickness() { Left = MyClass.DSW(1), Right = MyClass.DSW(1), Top = MyClass.DSW(1), Bottom = MyClass.DSW(1) };
        private Thickness textmargin = new Thickness() { Top = MyClass.DSW(1) };
        /// <summary>
        /// Negative top margin, which pulls the second text line up towards the line above it.
        /// </summary>
        private Thickness textmargin1 = new Thickness() { Top = -MyClass.DSW(1.8) };

        public PelakSearch()
        {
            InitializeComponent();
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int eee = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -eee, Left = eee, Right = eee };
            lblTitle.WidthRequest = MyClass.DSW(100);

            slFrame.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1) };

            lblPelak.FontSize = MyClass.DSFont(2.5);
            lblPelak.Margin = new Thickness() { Right = MyClass.DSW(1) };

            txtPelak.FontSize = MyClass.DSFont(2.5);

            lblNotFound.FontSize = MyClass.DSFont(3);
            slNotFound.Padding = new Thickness() { Top = MyClass.DSW(5) };

            lblSearchPelakInfo.FontSize = MyClass.DSFont(2.5);

            buttonSearch.FontSize = MyClass.DSFont(2.5);
            buttonSearch.CornerRadius = MyClass.DSW(2);
            buttonSearch.Padding = new Thickness() { Left = MyClass.DSW(3), Right = MyClass.DSW(3) };
        }
        protected override async void OnAppearing()
        {
            // An anonymous user gets the Login page pushed modally. The method returns before
            // base.OnAppearing runs.
            if(!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            base.OnAppearing();
            if (!isfirsttime) return;
            isfirsttime = false;
        }
        /// <summary>
        /// Returns 1 when at least one pigeon is shown. It returns 0 after any failure, an error
        /// reply or an empty list, and in those cases shows slNotFound and clears clv1.
        /// </summary>
        async Task<int> ShowPigeonList()
        {
            try
            {
                var ss = await MyClass.SendRequestPostAsync(new Req() { req = "pelaksearch", v0 = txtPelak.Text });
                // A reply that starts with App.ErrorOfSendRequest, or whose vbLength is 10 or
                // less, skips parsing and falls through to the not-found path. A reply of "[]"
                // takes this path.
                if (!MyClass.vbStartsWith(ss, App.ErrorOfSendRequest) && MyClass.vbLength(ss) > 10)
                {
                    pigeons = JsonSerializer.Deserialize<List<UserPigeonType>>(ss);
                    part_view.IsVisible = true;

                    for (int i = 0; i < pigeons.Count; i++)
                    {
                        // Numbers items in reverse order. With 3 pigeons, items 0, 1 and 2 get 3,
                        // 2 and 1.
                        pigeons[i].iindex = pigeons.Count - i;
                        pigeons[i].fontsize = fontsize;
                        pigeons[i].framewidth = framewidth;
                        pigeons[i].frameheigth = frameheigth;
                        pigeons[i].frameedge = frameedge;
                        pigeons[i].framemargin = framemargin;
                        pigeons[i].textmargin = textmargin;
                        pigeons[i].textmargin1 = textmargin1;
                        pigeons[i].col0 = col0;
                        pigeons[i].col1 = col1;
                        pigeons[i].col2 = col2;
                        pigeons[i].col3 = col3;

                        // Pads both ring fields with two spaces on each side, which leaves room
                        // around the text inside the ring badge.
                        pigeons[i].shomarpelak = "  " + pigeons[i].shomarpelak + "  ";
                        pigeons[i].salpelak = "  " + pigeons[i].salpelak + "  ";

                        // A chip ring value shorter than 12 gets a single space. Longer values get
                        // the localized "withchipring" label.
                        if (MyClass.vbLength(pigeons[i].f_chipring) < 12) pigeons[i].chipring = " ";
                        else pigeons[i].chipring = Localization.Instance["withchipring"];

                        // Any image name without ".jpg", compared case-insensitively, is replaced
                        // by the bundled "xpigeon.png". So "a.PNG" or an empty value both get the
                        // placeholder, while "b.JPG" is kept.
                        if (string.IsNullOrEmpty(pigeons[i].ff_image)) pigeons[i].ff_image = "xpigeon.png";
                        else if (!pigeons[i].ff_image.ToLower().Contains(".jpg")) pigeons[i].ff_image = "xpigeon.png";

                        // The two recognised sex values become the female and male symbols. Any
                        // other value, including null, becomes ⚧️.
                        if (pigeons[i].jensiat == "ماده") pigeons[i].jensiat = "♀️";
                        else if (pigeons[i].jensiat == "نر") pigeons[i].jensiat = "♂️";
                        else pigeons[i].jensiat = "⚧️";

                        // Looks up the ring colour by substring, and the first matching branch
                        // wins, so the order of the checks matters. pelakcolor is the ring
                        // background, and pelakcolor2 is the text colour: black on light
                        // backgrounds such as yellow, white and gold, white otherwise. An empty or
                        // unrecognised colour gets silver (#C0C0C0) with black text.
                        if (MyClass.vbLength(pigeons[i].rangpelak) > 0)
                        {
                            if (pigeons[i].rangpelak.Contains("قرمز"))
                            {
                                pigeons[i].pelakcolor = "#FF0000";
                                pigeons[i].pelakcolor2 = "#FFFFFF";
                            }
                            else if (pigeons[i].rangpelak.Contains("سبز"))
                            {
                                pigeons[i].pelakcolor = "#008000";
                                pigeons[i].pelakcolor2 = "#FFFFFF";
                            }
                            else if (pigeons[i].rangpelak.Contains("آبی") || pigeons[i].rangpelak.Contains("ابی"))
                            {
                                pigeons[i].pelakcolor = "#0000FF";
                                pigeons[i].pelakcolor2 = "#FFFFFF";
                            }
                            else if (pigeons[i].rangpelak.Contains("زرد"))
                            {
                                pigeons[i].pelakcolor = "#FFFF00";
                                pigeons[i].pelakcolor2 = "#000000";
                            }
                            else if (pigeons[i].rangpelak.Contains("سفید"))
                            {
                                pigeons[i].pelakcolor = "#FFFFFF";
                                pigeons[i].pelakcolor2 = "#000000";
                            }
                            else if (pigeons[i].rangpelak.Contains("مشکی"))
                            {
                                pigeons[i].pelakcolor = "#000000";
                                pigeons[i].pelakcolor2 = "#FFFFFF";
                            }
                            else if (pigeons[i].rangpelak.Contains("صورتی"))
                            {
                                pigeons[i].pelakcolor = "#FF69B4";
                                pigeons[i].pelakcolor2 = "#FFFFFF";
                            }
                            else if (pigeons[i].rangpelak.Contains("طوسی"))
                            {
                                pigeons[i].pelakcolor = "#808080";
                                pigeons[i].pelakcolor2 = "#FFFFFF";
                            }
                            else if (pigeons[i].rangpelak.Contains("نارنجی"))
                            {
                                pigeons[i].pelakcolor = "#FFA500";
                                pigeons[i].pelakcolor2 = "#FFFFFF";
                            }
                            else if (pigeons[i].rangpelak.Contains("بنفش"))
                            {
                                pigeons[i].pelakcolor = "#9400D3";
                                pigeons[i].pelakcolor2 = "#FFFFFF";
                            }
                            else if (pigeons[i].rangpelak.Contains("قهوه ای"))
                            {
                                pigeons[i].pelakcolor = "#A52A2A";
                                pigeons[i].pelakcolor2 = "#FFFFFF";
                            }
                            else if (pigeons[i].rangpelak.Contains("طلایی"))
                            {
                                pigeons[i].pelakcolor = "#FFD700";
                                pigeons[i].pelakcolor2 = "#000000";
                            }
                            else
                            {
                                pigeons[i].pelakcolor = "#C0C0C0";
                                pigeons[i].pelakcolor2 = "#000000";
                            }
                        }
                        else
                        {
                            pigeons[i].pelakcolor = "#C0C0C0";
                            pigeons[i].pelakcolor2 = "#000000";
                        }
                    }

                    // Only Arabic and English are translated. With the default "fa", rangkabotar
                    // stays as the server sent it.
                    var lang = Xamarin.Essentials.Preferences.Get("language", "fa");
                    if (lang == "ar")
                    {
                        for (int i = 0; i < pigeons.Count; i++)
                        {
                            try
                            {
                                // App.ListRangFA and App.ListRangAR are parallel lists, so the
                                // index found in the Persian list selects the Arabic name. A name
                                // that is not found, or an index outside the Arabic list (which
                                // throws), becomes "...".
                                int ind = App.ListRangFA.IndexOf(pigeons[i].rangkabotar);
                                if (ind == -1) { pigeons[i].rangkabotar = "..."; continue; }
                                pigeons[i].rangkabotar = App.ListRangAR[ind];
                            }
                            catch { pigeons[i].rangkabotar = "..."; }
                        }
                    }
                    else if (lang == "en")
                    {
                        for (int i = 0; i < pigeons.Count; i++)
                        {
                            try
                            {
                                // Same lookup as the Arabic branch, but against App.ListRangEN.
                                int ind = App.ListRangFA.IndexOf(pigeons[i].rangkabotar);
                                if (ind == -1) { pigeons[i].rangkabotar = "..."; continue; }
                                pigeons[i].rangkabotar = App.ListRangEN[ind];
                            }
                            catch { pigeons[i].rangkabotar = "..."; }
                        }
                    }

                    if (pigeons.Count > 0)
                    {
                        slNotFound.IsVisible = false;
                        // ToList gives clv1 its own list instance rather than the pigeons field
                        // itself.
                        clv1.ItemsSource = pigeons.ToList();
                        clv1.IsVisible = true;
                        return 1;
                    }
                }
            }
            catch
            {

            }
            // Reached after an exception, a rejected reply, or an empty list.
            slNotFound.IsVisible = true;
            clv1.ItemsSource = null;
            clv1.IsVisible = false;
            return 0;
        }
        /// <summary>
        /// Hides the retry panel and re-runs the last search using the text currently in txtPelak.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowPigeonList();
        }
        private async void slPigeonItem_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) return;
                // The pigeon id is read from the CommandParameter of the first gesture recognizer
                // on the tapped StackLayout. A cast failure, a null parameter or a non-numeric
                // value throws and is ignored by the empty catch.
                var gr = (TapGestureRecognizer)(((StackLayout)sender).GestureRecognizers[0]);
                if (gr == null) return;
                var els = gr.CommandParameter.ToString();
                if (string.IsNullOrEmpty(els)) return;
                int ind = Int32.Parse(els);
                // An id of 0 is treated as no pigeon.
                if (ind == 0) return;
                // If no search has run yet, pigeons is null, and the resulting exception ends the
                // handler silently.
                foreach (var d in pigeons)
                {
                    if (ind == d.id)
                    {
                        // PelakSearchShow reads the selected pigeon from App.pelak_search_data, so
                        // the value must be stored before the page is pushed.
                        App.pelak_search_data = d;
                        await Navigation.PushModalAsync(new PelakSearchShow(), App.animationTF);
                        return;
                    }
                }
            }
            catch { }
        }
        private async void buttonSearch_Clicked(object sender, EventArgs e)
        {
            // Empty input, or no connection according to MyClass.INTERNET, leaves the page
            // unchanged with no message.
            if (MyClass.vbLength(txtPelak.Text) == 0) return;
            if (!MyClass.INTERNET()) return;
            // Shows the busy indicator and hides both the result and retry panels while the
            // request runs.
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            part_retry.IsVisible = false;

            await ShowPigeonList();
            ai1.IsVisible = false;
            // part_view is shown again whatever the result was. slNotFound and clv1, set by
            // ShowPigeonList, decide what it contains.
            part_view.IsVisible = true;
        }
    }
}

/*
 * Loads the logged-in user's pigeons from the server and shows them in a list. From the list the
 * user can search by plate number, add a new pigeon, edit one, or set its chip ring. Each time the
 * page appears it either opens the login page or calls ShowPigeonList. That method fetches and
 * deserializes the list into pigeons and copies layout sizes and image names onto every item. It
 * then makes an independent copy, pigeons2, whose gender and colour texts are translated for
 * Arabic or English and bound to the view. Editing reads from pigeons, while chip ring setting and
 * search read from pigeons2.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PigeonUser : ContentPage
    {
        /// <summary>
        /// Holds the server data with added layout values and image names, but never the translated
        /// texts, so the edit page receives the values as the server sent them.
        /// </summary>
        List<UserPigeonType> pigeons;
        /// <summary>
        /// Separate display copy of pigeons made by a JSON round trip, so translating its fields
        /// leaves pigeons untouched.
        /// </summary>
        List<UserPigeonType> pigeons2;
        bool isfirsttime = true;
        /// <summary>
        /// Layout numbers computed once in the constructor through MyClass.DSW and MyClass.DSFont,
        /// then copied onto every list item so the item template can bind to them.
        /// </summary>
        int fontsize;
        int framewidth;
        int frameheigth;
        int frameedge;
        int col0;
        int col1;
        int col2;
        int col3;
        Thickness framemargin;
        Thickness textmargin;
        Thickness textmargin1;
        public PigeonUser()
        {
            InitializeComponent();
            fontsize = MyClass.DSFont(2.19);
            framewidth = MyClass.DSW(26.6);
            frameheigth = MyClass.DSW(20);
            frameedge = MyClass.DSW(3);
            col0 = MyClass.DSW(22);
            col1 = MyClass.DSW(29);
            col2 = MyClass.DSW(62);
            col3 = MyClass.DSW(8);
            framemargin = new Thickness
            {
                Left = MyClass.DSW(1),
                Right = MyClass.DSW(1),
                Top = MyClass.DSW(1),
                Bottom = MyClass.DSW(1)
            };
            textmargin = new Thickness
            {
                Top = MyClass.DSW(1)
            };
            // The negative top margin pulls the second text line up towards the one above it.
            textmargin1 = new Thickness
            {
                Top = -MyClass.DSW(1.8)
            };
            lblretrymsg.FontSize = MyClass.DSFont(3.13);

            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int def = MyClass.DSW(1);
            lblTitle.Margin = new Thickness(def, 0, def, -def);
            lblTitle.WidthRequest = MyClass.DSW(100);

            slFrame.Margin = new Thickness
            {
                Top = MyClass.DSW(1),
                Bottom = MyClass.DSW(1),
                Left = MyClass.DSW(1),
                Right = MyClass.DSW(1)
            };
            buttonNew.FontSize = MyClass.DSFont(2.5);
            buttonNew.CornerRadius = MyClass.DSW(2);

            lblPelak.FontSize = MyClass.DSFont(2.5);
            lblPelak.Margin = new Thickness
            {
                Right = MyClass.DSW(1)
            };
            txtPelak.FontSize = MyClass.DSFont(2.5);
            buttonSearch.FontSize = MyClass.DSFont(2.5);
            buttonSearch.CornerRadius = MyClass.DSW(2);
            buttonSearch.Padding = new Thickness
            {
                Left = MyClass.DSW(3),
                Right = MyClass.DSW(3)
            };
        }
        protected override async void OnAppearing()
        {
            // Returns before base.OnAppearing and before loading anything when no user is logged
            // in, so the list is not fetched for an anonymous session.
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            base.OnAppearing();
            await ShowPigeonList();
            if (!isfirsttime) return;
            isfirsttime = false;
        }
        async Task<int> ShowPigeonList()
        {
            // Returns 0 on every path; callers only await it and use the visible panels, not the
            // number.
            if (!MyClass.INTERNET())
            {
                ai1.IsVisible = false;
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["no_internet"];
                return 0;
            }
            ai1.IsVisible = true;
            part_view.IsVisible = false;

            try
            {
                var r1 = new Models.Req
                {
                    req = "userpigeonlist",
                    v0 = App.Mobile
                };
                // Clears the search box on each reload because the bound list is replaced in
                // server order, so an old keyword would no longer match what is shown.
                txtPelak.Text = string.Empty;
                string res = await MyClass.SendRequestPostAsync(r1);
                // A reply is accepted only when it does not start with the send-error marker and
                // is longer than 10 characters. A short reply such as "[]" (length 2) skips this
                // block and leaves the previous ItemsSource in place.
                if (!MyClass.vbStartsWith(res, App.ErrorOfSendRequest) && MyClass.vbLength(res) > 10)
                {
                    pigeons = JsonSerializer.Deserialize<List<UserPigeonType>>(res);
                    part_view.IsVisible = true;
                    for (int i = 0; i < pigeons.Count; i++)
                    {
                        // Numbers items in reverse order, so a list of 3 gets 3, 2, 1 from the
                        // first item to the last.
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

                        // Picks chipring0.png when f_chipring has fewer than 12 characters,
                        // including when it is empty, and chipring1.png otherwise.
                        if (MyClass.vbLength(pigeons[i].f_chipring) < 12) pigeons[i].chipring = "chipring0.png";
                        else pigeons[i].chipring = "chipring1.png";

                        // Falls back to xpigeon.png when ff_image is empty or has no ".jpg"
                        // anywhere in it, compared in lower case.
                        if (string.IsNullOrEmpty(pigeons[i].ff_image)) pigeons[i].ff_image = "xpigeon.png";
                        else if (!pigeons[i].ff_image.ToLower().Contains(".jpg")) pigeons[i].ff_image = "xpigeon.png";
                    }
                    // The serialize and deserialize step creates new objects, so pigeons and
                    // pigeons2 share no item instances.
                    string jsonPigeons = JsonSerializer.Serialize(pigeons);
                    pigeons2 = JsonSerializer.Deserialize<List<UserPigeonType>>(jsonPigeons);
                    // The default is "fa". For "fa" or any language other than "ar" and "en" the
                    // values stay as the server sent them.
                    string lang = Xamarin.Essentials.Preferences.Get("language", "fa");
                    if (lang == "ar")
                    {
                        for (int i = 0; i < pigeons2.Count; i++)
                        {
                            try
                            {
                                // Translates by position: the index of the Persian text in the FA
                                // list selects the same index in the AR list. An unknown gender
                                // falls back to AR index 3. The catch uses the same fallback if
                                // the lookup throws.
                                int iIndex = App.ListGenderFA.IndexOf(pigeons2[i].jensiat);
                                if (iIndex == -1) pigeons2[i].jensiat = App.ListGenderAR[3];
                                else pigeons2[i].jensiat = App.ListGenderAR[iIndex];
                            }
                            catch { pigeons2[i].jensiat = App.ListGenderAR[3]; }
                            try
                            {
                                // An unknown plate colour, or a failed lookup, falls back to the
                                // first Arabic entry.
                                int iIndex = App.ListRangePelakFA.IndexOf(pigeons2[i].rangpelak);
                                if (iIndex == -1) pigeons2[i].rangpelak = App.ListRangePelakAR[0];
                                else pigeons2[i].rangpelak = App.ListRangePelakAR[iIndex];
                            }
                            catch { pigeons2[i].rangpelak = App.ListRangePelakAR[0]; }
                            try
                            {
                                int iIndex = App.ListRangFA.IndexOf(pigeons2[i].rangkabotar);
                                if (iIndex == -1) pigeons2[i].rangkabotar = App.ListRangAR[0];
                                else pigeons2[i].rangkabotar = App.ListRangAR[iIndex];
                            }
                            catch { pigeons2[i].rangkabotar = App.ListRangAR[0]; }
                        }
                    }
                    else if (lang == "en")
                    {
                        for (int i = 0; i < pigeons2.Count; i++)
                        {
                            try
                            {
                                // Same positional mapping as the Arabic branch, using the EN lists
                                // with the same fallback indexes: 3 for gender and 0 for both
                                // colours.
                                int iIndex = App.ListGenderFA.IndexOf(pigeons2[i].jensiat);
                                if (iIndex == -1) pigeons2[i].jensiat = App.ListGenderEN[3];
                                else pigeons2[i].jensiat = App.ListGenderEN[iIndex];
                            }
                            catch { pigeons2[i].jensiat = App.ListGenderEN[3]; }
                            try
                            {
                                int iIndex = App.ListRangePelakFA.IndexOf(pigeons2[i].rangpelak);
                                if (iIndex == -1) pigeons2[i].rangpelak = App.ListRangePelakEN[0];
                                else pigeons2[i].rangpelak = App.ListRangePelakEN[iIndex];
                            }
                            catch { pigeons2[i].rangpelak = App.ListRangePelakEN[0]; }
                            try
                            {
                                int iIndex = App.ListRangFA.IndexOf(pigeons2[i].rangkabotar);
                                if (iIndex == -1) pigeons2[i].rangkabotar = App.ListRangEN[0];
                                else pigeons2[i].rangkabotar = App.ListRangEN[iIndex];
                            }
                            catch { pigeons2[i].rangkabotar = App.ListRangEN[0]; }

                        }
                    }
                    // ToList hands the view a new list instance, which resets the order that an
                    // earlier search applied.
                    clv1.ItemsSource = pigeons2.ToList();
                }
                else if (MyClass.vbStartsWith(res, App.ErrorOfSendRequest))
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = false;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["no_internet"];
                    return 0;
                }
            }
            catch { }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            return 0;
        }
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // The retry panel is hidden at once; ShowPigeonList shows it again if the connection
            // or request still fails.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowPigeonList();
        }
        private async void slPigeonItem_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) return;
                var sl_sender = (StackLayout)sender;
                // The pigeon id comes from the CommandParameter of the first gesture recognizer on
                // the tapped layout. An empty value or 0 means nothing is opened.
                var tgr = (TapGestureRecognizer)sl_sender.GestureRecognizers[0];
                if (tgr == null) return;
                string pid = tgr.CommandParameter.ToString();
                if (string.IsNullOrEmpty(pid)) return;
                int i_pid = int.Parse(pid);
                if (i_pid == 0) return;
                // Searches pigeons rather than pigeons2, so App.pigeon_user_data holds the
                // untranslated values for the edit page.
                foreach (var item in pigeons)
                    if (i_pid == item.id)
                    {
                        App.pigeon_user_data = item;
                        await Navigation.PushModalAsync(new EditPigeonUser(), App.animationTF);
                        return;
                    }
            }
            catch { }
        }
        private async void buttonNew_Clicked(object sender, EventArgs e)
        {
            // Opens the new pigeon page modally. This page reloads its list from the server the
            // next time OnAppearing runs.
            await Navigation.PushModalAsync(new NewPigeonUser(), App.animationTF);
        }

        private async void slPigeonChipring_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) return;
                var sl_sender = (StackLayout)sender;
                var tgr = (TapGestureRecognizer)sl_sender.GestureRecognizers[0];
                if (tgr == null) return;
                string pid = tgr.CommandParameter.ToString();
                if (string.IsNullOrEmpty(pid)) return;
                int i_pid = int.Parse(pid);
                if (i_pid == 0) return;
                // Unlike the edit handler, this looks the id up in pigeons2, so the chip ring page
                // receives the translated item.
                foreach (var item in pigeons2)
                    if (i_pid == item.id)
                    {
                        App.pigeon_user_data = item;
                        await Navigation.PushModalAsync(new SetChipring(), App.animationTF);
                        return;
                    }
            }
            catch { }
        }

        private async void buttonSearch_Clicked(object sender, EventArgs e)
        {
            string searchKeyword = txtPelak.Text?.Trim();
            // Does nothing if the keyword is blank after trimming or the list has not loaded yet.
            if (string.IsNullOrEmpty(searchKeyword) || pigeons2 == null) return;

            ai1.IsVisible = true;
            part_view.IsVisible = false;
            part_retry.IsVisible = false;

            // Reorders rather than filters: matching plates come first and the rest follow, each
            // group keeping its order. For example, plates 123, 456 and 912 with keyword 12 come
            // out as 123, 912, 456. Contains compares case-sensitively.
            var filteredPigeons = await Task.Run(() =>
            {
                var matched = pigeons2.Where(item => item.shomarpelak.Contains(searchKeyword)).ToList();
                var others = pigeons2.Where(item => !item.shomarpelak.Contains(searchKeyword)).ToList();
                return matched.Concat(others).ToList();
            });

            // Binds the reordered copy; pigeons2 itself keeps the loaded order, so later searches
            // start from that order again.
            clv1.ItemsSource = filteredPigeons;

            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
    }
}

/*
 * Searches pigeon records by the text in txtPelak, shows them in clv1, and lets the user remove or
 * set a record's chipring. OnAppearing sends a user who is not logged in to the Login page;
 * otherwise it runs the search. ShowPigeonList posts the search request, adds layout sizes and
 * display values to each returned record, and binds the list. Tapping a row looks up the record by
 * id in the shared pigeons list and stores it in App.pelak_search_data. That static is the only
 * way the record reaches RemoveChipring or the MadarChipring page.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System;
using System.Linq;
using MELVOTIX.Models;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MELVOTIX
{
    public partial class ChipringModir : ContentPage
    {
        /// <summary>
        /// Last list from a successful search. The tap handlers look up ids here, so they only see
        /// records from the latest search.
        /// </summary>
        private List<UserPigeonType> pigeons;
        bool isfirsttime = true;
        /// <summary>
        /// These sizes are worked out once per page from MyClass.DSFont and MyClass.DSW. They are
        /// copied onto every record so the item template can bind to them.
        /// </summary>
        int fontsize = MyClass.DSFont(2.19);
        int framewidth = MyClass.DSW(26.6);
        int frameheigth = MyClass.DSW(20);
        int frameedge = MyClass.DSW(3);
        int col0 = MyClass.DSW(22);
        int col1 = MyClass.DSW(29);
        int col2 = MyClass.DSW(62);
        int col3 = MyClass.DSW(8);
        /// <summary>
        /// Margin of one DSW(1) unit on every side of each item frame.
        /// </summary>
        Thickness framemargin = new Thickness() { Left = MyClass.DSW(1), Right = MyClass.DSW(1), Top = MyClass.DSW(1), Bottom = MyClass.DSW(1) };
        Thickness textmargin = new Thickness { Top = MyClass.DSW(1) };
        /// <summary>
        /// A negative top margin pulls this text up toward the element above it.
        /// </summary>
        Thickness textmargin1 = new Thickness() { Top = -MyClass.DSW(1.8) };
        public ChipringModir()
        {
            // Must run first, because it creates the named controls that are sized below.
            InitializeComponent();
            //-----------------
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            //-----------------
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int wR5 = MyClass.DSW(1);
            // wR5 is used for the left and right margins, and negated for the bottom one.
            lblTitle.Margin = new Thickness() { Left = wR5, Right = wR5, Top = 0, Bottom = -wR5 };
            lblTitle.WidthRequest = MyClass.DSW(100);
            //-----------------
            slFrame.Margin = new Thickness { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1) };
            //-----------------
            lblPelak.FontSize = MyClass.DSFont(2.5);
            lblPelak.Margin = new Thickness { Right = MyClass.DSW(1) };
            txtPelak.FontSize = MyClass.DSFont(2.5);
            //slNotFound
            //-----------------
            lblNotFound.FontSize = MyClass.DSFont(3);
            slNotFound.Padding = new Thickness { Top = MyClass.DSW(5) };
            //-----------------
            lblSearchPelakInfo.FontSize = MyClass.DSFont(2.5);
            buttonSearch.FontSize = MyClass.DSFont(2.5);
            buttonSearch.CornerRadius = MyClass.DSW(2);
            buttonSearch.Padding = new Thickness { Left = MyClass.DSW(3), Right = MyClass.DSW(3) };
        }
        /// <summary>
        /// A user who is not logged in gets the Login page as a modal, and the method returns
        /// before the search. The search then runs the next time the page appears.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }//Login
            base.OnAppearing();
            //------
            buttonSearch_Clicked2();
            if (!isfirsttime) { return; } isfirsttime = false;
            //-----------------
        }
        private async Task<int> ShowPigeonList()
        {
            try
            {
                // Sends the search text as v0 with the request name "adminpelaksearch".
                string resp = await MyClass.SendRequestPostAsync(new Req { req = "adminpelaksearch", v0 = txtPelak.Text });

                // The reply is parsed only if it does not start with App.ErrorOfSendRequest and is
                // longer than 10 characters. A shorter reply, such as an empty JSON array "[]",
                // goes straight to the not-found state.
                if (!MyClass.vbStartsWith(resp, App.ErrorOfSendRequest) && MyClass.vbLength(resp) > 10)
                {
                    pigeons = JsonSerializer.Deserialize<List<UserPigeonType>>(resp);
                    part_view.IsVisible = true;
                    for (int i = 0; i < pigeons.Count; i++)
                    {
                        // Numbers the rows downward. With 3 records the first gets 3 and the last
                        // gets 1.
                        pigeons[i].iindex = pigeons.Count - i;
                        pigeons[i].fontsize = this.fontsize;
                        pigeons[i].framewidth = this.framewidth;
                        pigeons[i].frameheigth = this.frameheigth;
                        pigeons[i].frameedge = this.frameedge;
                        pigeons[i].framemargin = this.framemargin;
                        pigeons[i].textmargin = this.textmargin;
                        pigeons[i].textmargin1 = this.textmargin1;
                        pigeons[i].col0 = col0;
                        pigeons[i].col1 = col1;
                        pigeons[i].col2 = col2;
                        pigeons[i].col3 = col3;
                        // Adds two spaces on each side of the ring number and year.
                        pigeons[i].shomarpelak = "  " + pigeons[i].shomarpelak + "  ";
                        pigeons[i].salpelak = "  " + pigeons[i].salpelak + "  ";
                        // An f_chipring value shorter than 12 characters shows the chipring0 icon;
                        // 12 or more shows chipring1.
                        if (MyClass.vbLength(pigeons[i].f_chipring) < 12) { pigeons[i].chipring = "chipring0.png"; } else { pigeons[i].chipring = "chipring1.png"; }
                        // A stored image is kept only if its name contains ".jpg" in any letter
                        // case. A name such as "a.png" or "a.jpeg" gets the xpigeon.png
                        // placeholder.
                        if (string.IsNullOrEmpty(pigeons[i].ff_image)) { pigeons[i].ff_image = "xpigeon.png"; }
                        else if (!(pigeons[i].ff_image.ToLower().Contains(".jpg"))) { pigeons[i].ff_image = "xpigeon.png"; }
                        // Two fixed values become the female and male symbols. Any other value,
                        // null included, becomes ⚧️.
                        if (pigeons[i].jensiat == "ماده") { pigeons[i].jensiat = "♀️"; } else if (pigeons[i].jensiat == "نر") { pigeons[i].jensiat = "♂️"; } else { pigeons[i].jensiat = "⚧️"; };
                        // The tests run in order and the first matching substring wins. pelakcolor
                        // is the ring's fill colour and pelakcolor2 its text colour: black on
                        // light fills, white on dark ones. An unmatched or empty name gets silver
                        // with black text.
                        if (MyClass.vbLength(pigeons[i].rangpelak) > 0)
                        {
                            if (pigeons[i].rangpelak.Contains("قرمز")) { pigeons[i].pelakcolor = "#FF0000"; pigeons[i].pelakcolor2 = "#FFFFFF"; }
                            else if (pigeons[i].rangpelak.Contains("سبز")) { pigeons[i].pelakcolor = "#008000"; pigeons[i].pelakcolor2 = "#FFFFFF"; }
                            else if (pigeons[i].rangpelak.Contains("آبی") || pigeons[i].rangpelak.Contains("ابی")) { pigeons[i].pelakcolor = "#0000FF"; pigeons[i].pelakcolor2 = "#FFFFFF"; }
                            else if (pigeons[i].rangpelak.Contains("زرد")) { pigeons[i].pelakcolor = "#FFFF00"; pigeons[i].pelakcolor2 = "#000000"; }
                            else if (pigeons[i].rangpelak.Contains("سفید")) { pigeons[i].pelakcolor = "#FFFFFF"; pigeons[i].pelakcolor2 = "#000000"; }
                            else if (pigeons[i].rangpelak.Contains("مشکی")) { pigeons[i].pelakcolor = "#000000"; pigeons[i].pelakcolor2 = "#FFFFFF"; }
                            else if (pigeons[i].rangpelak.Contains("صورتی")) { pigeons[i].pelakcolor = "#FF69B4"; pigeons[i].pelakcolor2 = "#FFFFFF"; }
                            else if (pigeons[i].rangpelak.Contains("طوسی")) { pigeons[i].pelakcolor = "#808080"; pigeons[i].pelakcolor2 = "#FFFFFF"; }
                            else if (pigeons[i].rangpelak.Contains("نارنجی")) { pigeons[i].pelakcolor = "#FFA500"; pigeons[i].pelakcolor2 = "#FFFFFF"; }
                            else if (pigeons[i].rangpelak.Contains("بنفش")) { pigeons[i].pelakcolor = "#9400D3"; pigeons[i].pelakcolor2 = "#FFFFFF"; }
                            else if (pigeons[i].rangpelak.Contains("قهوه ای")) { pigeons[i].pelakcolor = "#A52A2A"; pigeons[i].pelakcolor2 = "#FFFFFF"; }
                            else if (pigeons[i].rangpelak.Contains("طلایی")) { pigeons[i].pelakcolor = "#FFD700"; pigeons[i].pelakcolor2 = "#000000"; }
                            else { pigeons[i].pelakcolor = "#C0C0C0"; pigeons[i].pelakcolor2 = "#000000"; }
                        }
                        else
                        {
                            pigeons[i].pelakcolor = "#C0C0C0";
                            pigeons[i].pelakcolor2 = "#000000";
                        }
                    }
                    // The language defaults to "fa", and then rangkabotar is left as is. For "ar"
                    // or "en", the value's index in App.ListRangFA picks the entry at the same
                    // index in the matching list.
                    string lang = Preferences.Get("language", "fa");
                    if (lang == "ar")
                    {
                        for (int i = 0; i < pigeons.Count; i++)
                        {
                            try
                            {
                                int index = App.ListRangFA.IndexOf(pigeons[i].rangkabotar);
                                // A colour not found in App.ListRangFA is shown as "...".
                                if (index == -1) { pigeons[i].rangkabotar = "..."; continue; }
                                pigeons[i].rangkabotar = App.ListRangAR[index];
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
                                int index = App.ListRangFA.IndexOf(pigeons[i].rangkabotar);
                                if (index == -1) { pigeons[i].rangkabotar = "..."; continue; }
                                pigeons[i].rangkabotar = App.ListRangEN[index];
                            }
                            catch { pigeons[i].rangkabotar = "..."; }
                        }
                    }

                    // Returns 1 only when at least one record came back. ToList gives the view a
                    // new list instance.
                    if (pigeons.Count > 0) { slNotFound.IsVisible = false; clv1.ItemsSource = pigeons.ToList(); clv1.IsVisible = true; return 1; }
                }
            }
            catch { }
            // The not-found state hides and unbinds the list and returns 0.
            slNotFound.IsVisible = true;
            clv1.ItemsSource = null;
            clv1.IsVisible = false;
            return 0;
        }
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // The retry path searches again without showing the ai1 spinner.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowPigeonList();
        }
        private async void buttonSearch_Clicked(object sender, EventArgs e)
        {
            buttonSearch_Clicked2();
        }
        private async void buttonSearch_Clicked2()
        {
            // With empty text or no internet, the list is hidden and no request is sent.
            // slNotFound keeps whatever state it had.
            if (MyClass.vbLength(txtPelak.Text) == 0 ) { this.clv1.IsVisible = false; return; }
            if (!MyClass.INTERNET()) { this.clv1.IsVisible = false; return; }

            // The spinner shows and the results panel hides during the request. part_view comes
            // back afterwards whatever the result.
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            part_retry.IsVisible = false;
            //------
            await ShowPigeonList();
            //------
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
        private async void lblBtnRemove_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The record id is read from the CommandParameter of the label's first gesture
                // recognizer. A zero id returns at once, and a non-numeric one makes int.Parse
                // throw into the empty catch.
                Label label = sender as Label; if (sender == null) { return; }
                TapGestureRecognizer gesture = label.GestureRecognizers[0] as TapGestureRecognizer; if (gesture == null) { return; }
                string value = gesture.CommandParameter.ToString(); if (string.IsNullOrEmpty(value)) { return; }
                int _id = int.Parse(value);
                if (_id == 0) { return; }
                // The first record with a matching id is used.
                foreach (UserPigeonType _row in pigeons)
                {
                    if (_id == _row.id)
                    {
                        // RemoveChipring reads the record from App.pelak_search_data, so this must
                        // be set before it is called.
                        App.pelak_search_data = _row;
                        //------------
                        await RemoveChipring();
                        //------
                        buttonSearch_Clicked2();
                        //------------
                        return;
                    }
                }
                //------------
                return;
            }
            catch { }
        }
        private async void lblBtnSet_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Uses the same id lookup as lblBtnRemove_Tapped.
                Label label = sender as Label; if (sender == null) { return; }
                TapGestureRecognizer gesture = label.GestureRecognizers[0] as TapGestureRecognizer; if (gesture == null) { return; }
                string value = gesture.CommandParameter.ToString(); if (string.IsNullOrEmpty(value)) { return; }
                int _id = int.Parse(value);
                if (_id == 0) { return; }
                foreach (UserPigeonType _row in pigeons)
                {
                    if (_id == _row.id)
                    {
                        // MadarChipring gets the record only through App.pelak_search_data.
                        App.pelak_search_data = _row;
                        //------------
                        await Navigation.PushModalAsync(new MadarChipring(), App.animationTF);
                        //------------
                        return;
                    }
                }
                //------------
                return;
            }
            catch { }
        }
        /// <summary>
        /// Posts "adminremovechip" with the record's tell and f_chipring. It returns 1 only if the
        /// reply is exactly "true,remove", and 0 for any other reply or an exception.
        /// </summary>
        private async Task<int> RemoveChipring()
        {
            // Without internet it returns 0 and leaves the visibility of the controls as it was.
            if (!MyClass.INTERNET()) { return 0; }

            part_view.IsVisible = false;
            ai1.IsVisible = true;
            try
            {
                string resp = await MyClass.SendRequestPostAsync(new Req { req = "adminremovechip", v0 = App.pelak_search_data.tell, v1 = App.pelak_search_data.f_chipring });

                if (MyClass.vbLength(resp) > 0)
                {
                    if (resp == "true,remove")
                    {
                        part_view.IsVisible = true;
                        ai1.IsVisible = false;
                        return 1;
                    }
                }
            }
            catch { }
            // Whatever the result, part_view comes back and the spinner hides, on both the success
            // path and this one.
            part_view.IsVisible = true;
            ai1.IsVisible = false;
            return 0;
        }
    }
}

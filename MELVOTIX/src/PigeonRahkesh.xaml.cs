/*
 * Shows the pigeons of the selected online rahkesh (App.selectedrahkesh4online) and lets the user
 * add or remove each one from it. OnAppearing checks login and then calls ShowPigeonList.
 * ShowPigeonList posts a "rahkeshpigeonlist" request, deserializes the JSON into UserPigeonType
 * items, copies the page's precomputed layout sizes and display values into each item, and binds
 * them to clv1. Tapping a row sends a single add or remove request and updates that item in place,
 * while the two "all" buttons send bulk requests and reload through OnAppearing. Three panels
 * switch between loading (ai1), list (part_view) and retry (part_retry), and every edit is refused
 * once vaziat is above 1.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using MELVOTIX.Models;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text.Json;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PigeonRahkesh : ContentPage
    {
        /// <summary>
        /// Last list loaded by ShowPigeonList. slPigeonItem_Tapped searches it by id and flips
        /// exist on the matching item.
        /// </summary>
        private List<UserPigeonType> pigeons;
        bool isfirsttime = true;
        /// <summary>
        /// Sizes are computed once per page from the MyClass.DSFont/DSW helpers and copied into
        /// every item, so the item template can bind to them.
        /// </summary>
        int fontsize = MyClass.DSFont(2.75);
        int framewidth = MyClass.DSW(26.6);
        int frameheigth = MyClass.DSW(20);
        int frameedge = MyClass.DSW(3);
        int col0 = MyClass.DSW(22);
        int col1 = MyClass.DSW(29);
        int col2 = MyClass.DSW(65);
        int col3 = MyClass.DSW(8);
        Thickness framemargin = new Thickness() { Left = MyClass.DSW(1), Right = MyClass.DSW(1), Top = MyClass.DSW(1), Bottom = MyClass.DSW(1) };
        Thickness textmargin = new Thickness() { Left = MyClass.DSW(1), Right = MyClass.DSW(1), Top = -MyClass.DSW(1.5) };
        Thickness textmargin1 = new Thickness() { Left = MyClass.DSW(1), Right = MyClass.DSW(1), Top = MyClass.DSW(1.5) };
        Thickness tickmargin = new Thickness() { Top = MyClass.DSW(10) };
        /// <summary>
        /// Reads App.selectedrahkesh4online.onvanrahkesh for the title, so that object must be set
        /// before the page is built, or the constructor throws a null reference.
        /// </summary>
        public PigeonRahkesh()
        {
            InitializeComponent();
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int klc = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Left = klc, Right = klc, Bottom = -klc };
            lblTitle.WidthRequest = MyClass.DSW(100);
            lblTitle.Text = Localization.Instance["rks_pgns"] + " " + App.selectedrahkesh4online.onvanrahkesh;
            slFrame.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1) };
            buttonAll0.CornerRadius = MyClass.DSW(2);
            buttonAll0.FontSize = MyClass.DSFont(2.5);
            buttonAll0.WidthRequest = MyClass.DSW(48);
            // buttonAll1 copies buttonAll0's computed values so the two buttons stay identical.
            buttonAll1.CornerRadius = buttonAll0.CornerRadius;
            buttonAll1.FontSize = buttonAll0.FontSize;
            buttonAll1.WidthRequest = buttonAll0.WidthRequest;
            slRow1.Margin = new Thickness() { Top = MyClass.DSW(1), Right = MyClass.DSW(1), Left = MyClass.DSW(1), Bottom = MyClass.DSW(1) };
        }
        /// <summary>
        /// Also called directly by the two bulk buttons to reload. If the user is not logged in, it
        /// shows Login modally and returns before base.OnAppearing or any loading.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            base.OnAppearing();
            await ShowPigeonList();
            if (isfirsttime) { isfirsttime = false; }
        }
        /// <summary>
        /// Returns 0 on every path, so the int carries no status. The outcome is shown only by
        /// which panel ends up visible.
        /// </summary>
        private async Task<int> ShowPigeonList()
        {
            // No request is made offline. The retry panel shows the no_internet message instead.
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
                // Clears the old items first, so a failed reload doesn't leave stale rows bound.
                clv1.ItemsSource = null;  
                Req rq = new() { req = "rahkeshpigeonlist", v0 = App.selectedrahkesh4online.id.ToString() };
                string responseBody = await MyClass.SendRequestPostAsync(rq);
                // The body counts as data only if it doesn't start with App.ErrorOfSendRequest and
                // is longer than 10 characters. An empty JSON array "[]" has length 2, so it goes
                // to the pgn_not_fnd branch.
                if (!responseBody.vbStartsWith(App.ErrorOfSendRequest) && responseBody.vbLength() > 10)
                {
                    // Malformed JSON throws here and ends in the catch with get_pgns_err.
                    pigeons = JsonSerializer.Deserialize<List<UserPigeonType>>(responseBody);
                    part_view.IsVisible = true;
                    for (int i = 0; i < pigeons.Count; i++)
                    {
                        // An empty country code becomes "IR", and any other code is uppercased.
                        if (pigeons[i].keshvarpelak.vbLength() == 0) { pigeons[i].keshvarpelak = "IR"; }
                        else { pigeons[i].keshvarpelak = pigeons[i].keshvarpelak.ToUpper(); }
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
                        pigeons[i].tickmargin = tickmargin;
                        // The chip ring icon depends only on length: under 10 characters shows
                        // chipring0.png. Adding in slPigeonItem_Tapped requires at least 12, so a
                        // 10 or 11 character ring shows chipring1.png but is still refused.
                        if (pigeons[i].f_chipring.vbLength() < 10) { pigeons[i].chipring = "chipring0.png"; }
                        else { pigeons[i].chipring = "chipring1.png"; }
                        // exist == 1 marks a pigeon already in the rahkesh. The tap handler uses
                        // the same two colors when it flips the flag.
                        if (pigeons[i].exist == 1) { pigeons[i].color = "LightGreen"; }
                        else { pigeons[i].color = "WhiteSmoke"; }
                        // Only names containing ".jpg" in any case are kept. Empty names and every
                        // other extension, ".png" included, fall back to xpigeon.png.
                        if (string.IsNullOrEmpty(pigeons[i].ff_image)) { pigeons[i].ff_image = "xpigeon.png"; }
                        else if (!pigeons[i].ff_image.ToLower().Contains(".jpg")) { pigeons[i].ff_image = "xpigeon.png"; }
                    }
                    // ToList makes a new list holding the same item objects, so later changes to
                    // items in pigeons affect the bound items too.
                    clv1.ItemsSource = pigeons.ToList();
                }
                else
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = false;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["pgn_not_fnd"];
                    return 0;
                }
            }
            catch
            {
                // Any exception from the request, parsing or the item loop lands here.
                ai1.IsVisible = false;
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_pgns_err"];
                return 0;
            }
            // Success path: hides the loader and shows the filled list.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            return 0;
        }
        /// <summary>
        /// ShowPigeonList hides part_view again at once while it loads, and shows the retry panel
        /// again if it fails.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowPigeonList();
        }
        /// <summary>
        /// The pigeon id comes from the CommandParameter of the first gesture recognizer on the
        /// tapped StackLayout. A parameter of 0 is ignored.
        /// </summary>
        private async void slPigeonItem_Tapped(object sender, EventArgs e)
        {
            if (App.selectedrahkesh4online.vaziat > 1)
            {
                MyClass.ShowToast(Localization.Instance["cant_change"] + Environment.NewLine + Localization.Instance["rks_stt_is_end"]);
                return;
            }
            try
            {
                if (sender is not null)
                {
                    // If sender is not a StackLayout or has no recognizers, the cast or index
                    // throws. The empty catch then swallows it, and the tail restores the list
                    // view.
                    TapGestureRecognizer tg = (TapGestureRecognizer)(((StackLayout)sender).GestureRecognizers)[0];
                    if (tg is not null)
                    {
                        string keyval = tg.CommandParameter.ToString();
                        if (!string.IsNullOrEmpty(keyval))
                        {
                            // A non-numeric parameter makes int.Parse throw, which is handled the
                            // same way by the empty catch.
                            int tough = int.Parse(keyval);
                            if (tough != 0)
                            {
                                foreach (UserPigeonType pg_item in pigeons)
                                {
                                    if (tough == pg_item.id)
                                    {
                                        // Connectivity is checked only after a matching pigeon is
                                        // found, so unknown ids never show the toast.
                                        if (!MyClass.INTERNET())
                                        {
                                            MyClass.ShowToast(Localization.Instance["no_internet"]);
                                            return;
                                        }
                                        ai1.IsVisible = true;
                                        part_view.IsVisible = false;
                                        Req rq = new();
                                        // exist == 1 sends the remove request "setrahkeshpigeon0".
                                        // Otherwise it sends the add request "setrahkeshpigeon1",
                                        // but only when f_chipring has at least 12 characters.
                                        if (pg_item.exist == 1) { rq.req = "setrahkeshpigeon0"; }
                                        else
                                        {
                                            if (pg_item.f_chipring.vbLength() < 12)
                                            {
                                                // Restores the panels itself, because this return
                                                // skips the shared tail at the end of the method.
                                                MyClass.ShowToast(Localization.Instance["pgn_no_chp"] + Environment.NewLine + Localization.Instance["can_not_add_pgn_rks"]); ai1.IsVisible = false; part_view.IsVisible = true; return;
                                            }
                                            rq.req = "setrahkeshpigeon1";
                                        }
                                        // v0 is the rahkesh id, v1 is the pigeon id and v2 is its
                                        // shomarpelak.
                                        rq.v0 = App.selectedrahkesh4online.id.ToString();
                                        rq.v1 = tough.ToString();
                                        rq.v2 = pg_item.shomarpelak;
                                        string responseBody = await MyClass.SendRequestPostAsync(rq);
                                        ai1.IsVisible = false; part_view.IsVisible = true;
                                        // Only a reply starting with "true,change" counts as
                                        // success. The item's exist flag and its row color then
                                        // flip locally with no reload; any other reply shows an
                                        // alert and leaves the item unchanged.
                                        if (responseBody.vbStartsWith("true,change"))
                                        {
                                            StackLayout sl = (StackLayout)sender;
                                            if (pg_item.exist == 1)
                                            {
                                                pg_item.exist = 0;
                                                sl.BackgroundColor = System.Drawing.Color.WhiteSmoke;
                                            }
                                            else
                                            {
                                                pg_item.exist = 1;
                                                sl.BackgroundColor = System.Drawing.Color.LightGreen;
                                            }
                                        }
                                        else { await DisplayAlert(Localization.Instance["error"], Localization.Instance["chg_lst_rks_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]); }
                                        // Only the first item with the tapped id is handled.
                                        break;
                                    }
                                }
                            }
                            else { return; }
                        }
                        else { return; }
                    }
                    else { return; }
                }
                else { return; }
            }
            catch { }
            // Reached after the break or after a swallowed exception. Either way the loader is
            // hidden and the list shown.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            return;
        }
        /// <summary>
        /// Asks the server to add every pigeon at once with "setrahkeshpigeon1all". On success it
        /// reloads through OnAppearing, which is async void, so it runs without being awaited and
        /// repeats the login check.
        /// </summary>
        private async void buttonAll1_Clicked(object sender, EventArgs e)
        {
            if (App.selectedrahkesh4online.vaziat > 1)
            {
                MyClass.ShowToast(Localization.Instance["cant_change"] + Environment.NewLine + Localization.Instance["rks_stt_is_end"]);
                return;
            }
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            Req rq = new() { req = "setrahkeshpigeon1all", v0 = App.selectedrahkesh4online.id.ToString() };
            string responseBody = await MyClass.SendRequestPostAsync(rq);
            ai1.IsVisible = false; part_view.IsVisible = true;
            if (responseBody.vbStartsWith("true,change"))
            {
                OnAppearing();
            }
            else { await DisplayAlert(Localization.Instance["error"], Localization.Instance["add_all_pgn_rks_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]); }
            return;
        }

        /// <summary>
        /// Mirror of buttonAll1_Clicked that removes every pigeon with "setrahkeshpigeon0all". It
        /// uses the same vaziat, internet and "true,change" checks.
        /// </summary>
        private async void buttonAll0_Clicked(object sender, EventArgs e)
        {
            if (App.selectedrahkesh4online.vaziat > 1)
            {
                MyClass.ShowToast(Localization.Instance["cant_change"] + Environment.NewLine + Localization.Instance["rks_stt_is_end"]);
                return;
            }
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            Req rq = new() { req = "setrahkeshpigeon0all", v0 = App.selectedrahkesh4online.id.ToString() };
            string responseBody = await MyClass.SendRequestPostAsync(rq);
            ai1.IsVisible = false; part_view.IsVisible = true;
            if (responseBody.vbStartsWith("true,change"))
            {
                OnAppearing();
            }
            else { await DisplayAlert(Localization.Instance["error"], Localization.Instance["rem_all_pgn_rks_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]); }
            return;
        }
    }
}

/*
 * Admin page listing the pigeons of the user held in App.selecteduser4admingps. OnAppearing checks
 * the login and role, then calls ShowPigeonList. That method fetches the list from the server,
 * stamps each item with the page's layout sizes and image names, and binds a separate localized
 * copy to clv1. The original list (pigeons) is used to find a tapped pigeon for the edit page. The
 * display copy (pigeons2) is what the search button reorders by ring number.
 */
using FFImageLoading.Forms;
using MELVOTIX.Models;
using Plugin.SimpleAudioPlayer;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminPigeonUser : ContentPage
    {
        /// <summary>
        /// Items as returned by the server plus the layout values; tap lookups read this list, so
        /// the edit page gets values untouched by the translation step.
        /// </summary>
        private List<UserPigeonType> pigeons;
        /// <summary>
        /// Display copy of pigeons whose gender and color fields may be replaced by Arabic or
        /// English text; it is the source for the list view and for search.
        /// </summary>
        private List<UserPigeonType> pigeons2;
        /// <summary>
        /// Guards the title so it is set on the first successful appearance only, while the list
        /// itself reloads on every appearance.
        /// </summary>
        private bool isfirsttime = true;
        /// <summary>
        /// Sizes computed once per page instance and copied onto every pigeon item in
        /// ShowPigeonList, so the item template can bind to them.
        /// </summary>
        int fontsize = MyClass.DSFont(2.19);
        int framewidth = MyClass.DSW(26.6);
        int frameheigth = MyClass.DSW(20);
        int frameedge = MyClass.DSW(3);
        int col0 = MyClass.DSW(22);
        int col1 = MyClass.DSW(29);
        int col2 = MyClass.DSW(62);
        int col3 = MyClass.DSW(8);
        Thickness framemargin = new Thickness() { Left = MyClass.DSW(1), Right = MyClass.DSW(1), Bottom = MyClass.DSW(1), Top = MyClass.DSW(1) };
        Thickness textmargin = new Thickness() { Top = MyClass.DSW(1) };
        Thickness textmargin1 = new Thickness() { Top = -MyClass.DSW(1.8) };
        public AdminPigeonUser()
        {
            // The named controls below exist only after InitializeComponent, so every size
            // assignment must follow this call.
            InitializeComponent();
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.50);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int hc1 = MyClass.DSW(1);
            // The negative bottom margin pulls the search row up toward the title.
            lblTitle.Margin = new Thickness() { Top = 0, Bottom = -hc1, Left = hc1, Right = hc1 };
            lblTitle.WidthRequest = MyClass.DSW(100);
            slFrame.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1) };
            buttonNew.FontSize = MyClass.DSFont(2.50);
            buttonNew.CornerRadius = MyClass.DSW(2);
            lblPelak.FontSize = MyClass.DSFont(2.50);
            lblPelak.Margin = new Thickness() { Right = MyClass.DSW(1) };
            txtPelak.FontSize = MyClass.DSFont(2.50);
            buttonSearch.FontSize = MyClass.DSFont(2.50);
            buttonSearch.CornerRadius = MyClass.DSW(2);
            buttonSearch.Padding = new Thickness() { Left = MyClass.DSW(3), Right = MyClass.DSW(3) };
        }
        protected override async void OnAppearing()
        {
            // Returns before base.OnAppearing and before any request, so a user who is not logged
            // in only sees the Login page.
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            // Only role "2" may use this page; any other role closes it.
            if (App.UserData.roleid != "2")
            {
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }
            base.OnAppearing();
            // Runs on every appearance, so returning from the new or edit pages shows a fresh
            // list.
            await ShowPigeonList();
            if (!isfirsttime) return;
            isfirsttime = false;
            lblTitle.Text = Localization.Instance["mng_usr_pgn"] + " " + App.selecteduser4admingps.tell;
        }
        private async Task<int> ShowPigeonList()
        {
            // Without a connection the spinner and list are hidden and the retry panel is shown;
            // btnretry_Clicked undoes this and calls again.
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
                Req km = new Req();
                km.req = "userpigeonlist";
                km.v0 = App.selecteduser4admingps.tell;
                // The search box is cleared because the reload replaces any search order shown
                // before.
                txtPelak.Text = string.Empty;
                string rq = await MyClass.SendRequestPostAsync(km);
                // Responses that start with the send-error prefix, or are 10 characters or fewer,
                // are not parsed, and the list keeps its previous items.
                if (!rq.vbStartsWith(App.ErrorOfSendRequest) && rq.vbLength() > 10)
                {
                    pigeons = JsonSerializer.Deserialize<List<UserPigeonType>>(rq);
                    part_view.IsVisible = true;
                    for (int ik = 0; ik < pigeons.Count; ik++)
                    {
                        // Numbers the items in reverse, so with 3 pigeons the first gets 3 and the
                        // last gets 1.
                        pigeons[ik].iindex = pigeons.Count - ik;
                        pigeons[ik].fontsize = fontsize;
                        pigeons[ik].framewidth = framewidth;
                        pigeons[ik].frameheigth = frameheigth;
                        pigeons[ik].frameedge = frameedge;
                        pigeons[ik].framemargin = framemargin;
                        pigeons[ik].textmargin = textmargin;
                        pigeons[ik].textmargin1 = textmargin1;
                        pigeons[ik].col0 = col0;
                        pigeons[ik].col1 = col1;
                        pigeons[ik].col2 = col2;
                        pigeons[ik].col3 = col3;
                        // A chip-ring value shorter than 12 characters, including an empty one,
                        // shows chipring0.png; longer values show chipring1.png.
                        if (pigeons[ik].f_chipring.vbLength() < 12)
                        {
                            pigeons[ik].chipring = "chipring0.png";
                        }
                        else
                        {
                            pigeons[ik].chipring = "chipring1.png";
                        }
                        // An empty image name, or one without ".jpg" in any letter case, falls
                        // back to the placeholder xpigeon.png.
                        if (string.IsNullOrEmpty(pigeons[ik].ff_image))
                        {
                            pigeons[ik].ff_image = "xpigeon.png";
                        }
                        else
                        {
                            if (pigeons[ik].ff_image.ToLower().Contains(".jpg") == false)
                            {
                                pigeons[ik].ff_image = "xpigeon.png";
                            }
                        }
                    }
                    // A separate list is built by serializing and deserializing, so the
                    // translations below change pigeons2 but not pigeons.
                    pigeons2 = JsonSerializer.Deserialize<List<UserPigeonType>>(JsonSerializer.Serialize(pigeons));
                    // With no saved language, "fa" is assumed. For "fa" or any language other than
                    // "ar" and "en", pigeons2 keeps the server's values.
                    string lang = Preferences.Get("language", "fa");
                    if (lang == "ar")
                    {
                        for (int ij = 0; ij < pigeons2.Count; ij++)
                        {
                            try
                            {
                                // The stored gender is looked up by position in the Persian list,
                                // and the Arabic entry at the same position replaces it. An
                                // unknown value, or any exception, falls back to the Arabic entry
                                // at index 3.
                                int ifound = App.ListGenderFA.IndexOf(pigeons2[ij].jensiat);
                                if (ifound == -1)
                                {
                                    pigeons2[ij].jensiat = App.ListGenderAR[3];
                                }
                                else
                                {
                                    pigeons2[ij].jensiat = App.ListGenderAR[ifound];
                                }
                            }
                            catch
                            {
                                pigeons2[ij].jensiat = App.ListGenderAR[3];
                            }
                            try
                            {
                                // Ring and pigeon colors use the same index mapping, but unknown
                                // values become "...".
                                int ifound = App.ListRangePelakFA.IndexOf(pigeons2[ij].rangpelak);
                                if (ifound == -1)
                                {
                                    pigeons2[ij].rangpelak = "...";
                                }
                                else
                                {
                                    pigeons2[ij].rangpelak = App.ListRangePelakAR[ifound];
                                }
                            }
                            catch
                            {
                                pigeons2[ij].rangpelak = "...";
                            }
                            try
                            {
                                int ifound = App.ListRangFA.IndexOf(pigeons2[ij].rangkabotar);
                                if (ifound == -1)
                                {
                                    pigeons2[ij].rangkabotar = "...";
                                }
                                else
                                {
                                    pigeons2[ij].rangkabotar = App.ListRangAR[ifound];
                                }
                            }
                            catch
                            {
                                pigeons2[ij].rangkabotar = "...";
                            }
                        }
                    }
                    else if (lang == "en")
                    {
                        // Same mapping as the Arabic branch, using the English lists.
                        for (int ij = 0; ij < pigeons2.Count; ij++)
                        {
                            try
                            {
                                int ifound = App.ListGenderFA.IndexOf(pigeons2[ij].jensiat);
                                if (ifound == -1)
                                {
                                    pigeons2[ij].jensiat = App.ListGenderEN[3];
                                }
                                else
                                {
                                    pigeons2[ij].jensiat = App.ListGenderEN[ifound];
                                }
                            }
                            catch
                            {
                                pigeons2[ij].jensiat = App.ListGenderEN[3];
                            }
                            try
                            {
                                int ifound = App.ListRangePelakFA.IndexOf(pigeons2[ij].rangpelak);
                                if (ifound == -1)
                                {
                                    pigeons2[ij].rangpelak = "...";
                                }
                                else
                                {
                                    pigeons2[ij].rangpelak = App.ListRangePelakEN[ifound];
                                }
                            }
                            catch
                            {
                                pigeons2[ij].rangpelak = "...";
                            }
                            try
                            {
                                int ifound = App.ListRangFA.IndexOf(pigeons2[ij].rangkabotar);
                                if (ifound == -1)
                                {
                                    pigeons2[ij].rangkabotar = "...";
                                }
                                else
                                {
                                    pigeons2[ij].rangkabotar = App.ListRangEN[ifound];
                                }
                            }
                            catch
                            {
                                pigeons2[ij].rangkabotar = "...";
                            }
                        }
                    }
                    // ToList gives the view a new list instance rather than pigeons2 itself.
                    clv1.ItemsSource = pigeons2.ToList();
                }
            }
            catch { }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            // The result is 0 on every path; callers only await completion.
            return 0;
        }
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Restores the list panel hidden by the no-internet path before reloading.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowPigeonList();
        }
        private async void slPigeonItem_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) return;
                // The pigeon id is read from the first gesture recognizer's CommandParameter. A
                // sender that is not a StackLayout, or a value that is not an integer, throws and
                // is ignored by the catch.
                TapGestureRecognizer a = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (a == null) return;
                var myid = a.CommandParameter;
                if (myid == null) return;
                string myid2 = myid.ToString();
                if (string.IsNullOrEmpty(myid2)) return;
                int vid = int.Parse(myid2);
                // Id 0 is treated as no pigeon.
                if (vid == 0) return;
                // Looked up in pigeons, not pigeons2, so the edit page receives the untranslated
                // server values through App.pigeon_user_data.
                foreach (var z in pigeons)
                {
                    if (vid == z.id)
                    {
                        App.pigeon_user_data = z;
                        await Navigation.PushModalAsync(new AdminEditPigeonUser(), App.animationTF);
                        return;
                    }
                }
                return;
            }
            catch { }
        }
        private async void buttonNew_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new AdminNewPigeonUser(), App.animationTF);
        }
        private async void slPigeonChipring_Tapped(object sender, EventArgs e)
        {
            // Only informs the admin; the chip ring cannot be changed from this page.
            await DisplayAlert(Localization.Instance["mng_chp"], Localization.Instance["mng_chp_mst_by_usr"], Localization.Instance["ok"]);
        }
        private async void buttonSearch_Clicked(object sender, EventArgs e)
        {
            try
            {
                // An empty box leaves the current order unchanged.
                if (txtPelak.Text.vbLength() == 0) return;
                string searchKeyword = txtPelak.Text;
                ai1.IsVisible = true;
                part_view.IsVisible = false;
                part_retry.IsVisible = false;
                // Runs on a worker thread; only the result is assigned to the view back on the
                // calling context.
                var searchResults = await Task.Run(() =>
                {
                    // Orders items rather than filtering them: exact ring-number matches first,
                    // then numbers containing the keyword, then all others. For example, keyword
                    // "12" puts "12" ahead of "4123", and that ahead of "777". Contains is
                    // case-sensitive.
                    var list0 = pigeons2.Where(item => item.shomarpelak == searchKeyword).ToList();
                    var list1 = pigeons2.Where(item => item.shomarpelak.Contains(searchKeyword)).ToList();
                    var list2 = pigeons2.Where(item => !item.shomarpelak.Contains(searchKeyword)).ToList();
                    return list0.Concat(list1).Concat(list2).ToList();
                });
                clv1.ItemsSource = searchResults;
            }
            catch { }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
    }
}

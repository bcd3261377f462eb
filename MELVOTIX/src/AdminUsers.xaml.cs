/*
 * Loads the club's user list from the server for an admin, adds layout sizes, colors and
 * GPS/delete flags to each record, and binds it to clv1. OnAppearing checks login and payment
 * state before calling ShowUsersList, which switches among three panels: ai1 while loading,
 * part_view for the list, and part_retry with a message on failure. Row buttons pass a
 * CommandParameter. Delete sends a removal request and reloads through OnAppearing. Edit and GPS
 * find the user in the cached users list, put it in App.selecteduser4admingps and push a modal
 * page. The two search buttons reorder the cached list locally without a server call.
 */
using FFImageLoading.Forms;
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

    public partial class AdminUsers : ContentPage
    {
        /// <summary>
        /// Set to false only after an appearance that ends with a bound list; after that,
        /// OnAppearing skips its final panel reset.
        /// </summary>
        bool isfirsttime = true;

        /// <summary>
        /// Holds the last list deserialized by ShowUsersList and is null until one load succeeds;
        /// edit, GPS and both searches read from it.
        /// </summary>
        List<Models.AdminClubUserType> users;

        /// <summary>
        /// These sizes are computed once per page instance and copied onto every row in
        /// ShowUsersList so the item template can bind to them.
        /// </summary>
        int fontsize = Models.MyClass.DSFont(2.19);

        int btnheight = Models.MyClass.DSH(5.5);

        int btnwidth = Models.MyClass.DSW(20);

        int height1 = Models.MyClass.DSH(12);

        int width1 = Models.MyClass.DSW(28);

        int width2 = Models.MyClass.DSW(72);

        /// <summary>
        /// Negative top margins pull the bound row elements upward by a fraction of a unit.
        /// </summary>
        Thickness margin1 = new Thickness
        {
            Top = -Models.MyClass.DSH(.75)
        };

        Thickness margin2 = new Thickness
        {
            Top = -Models.MyClass.DSH(1)
        };

        int frameedge = Models.MyClass.DSW(3);

        Thickness framemargin = new Thickness
        {
            Left = Models.MyClass.DSW(0.5),
            Right = Models.MyClass.DSW(1),
            Top = Models.MyClass.DSW(0.5),
            Bottom = Models.MyClass.DSW(0.5)
        };

        public AdminUsers()
        {
            // Must run before the lines below, because the named XAML controls they resize are
            // only created here.
            InitializeComponent();

            lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);

            btnretry.FontSize = Models.MyClass.DSFont(2.5);
            btnretry.CornerRadius = Models.MyClass.DSW(2);

            lblTitle.FontSize = Models.MyClass.DSFont(2.8);

            int i1 = Models.MyClass.DSW(1);
            // The same unit i1 is used for the left and right margins and, negated, for the bottom
            // margin.
            lblTitle.Margin = new Thickness { Bottom = -i1, Left = i1, Right = i1 };
            lblTitle.WidthRequest = Models.MyClass.DSW(100);

            buttonNew.FontSize = Models.MyClass.DSFont(2.5);
            buttonNew.CornerRadius = Models.MyClass.DSW(2);

            lblKey.FontSize = Models.MyClass.DSFont(2.5);
            lblKey.Margin = new Thickness { Right = Models.MyClass.DSW(1) };

            buttonSearchName.FontSize = Models.MyClass.DSFont(2.5);
            buttonSearchName.CornerRadius = Models.MyClass.DSW(2);

            buttonSearchMobile.FontSize = Models.MyClass.DSFont(2.5);
            buttonSearchMobile.CornerRadius = Models.MyClass.DSW(2);
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // The list panel is shown and the retry panel hidden before reloading; ShowUsersList
            // then sets the loading or error state.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;

            await ShowUsersList();
        }

        /// <summary>
        /// Every path returns 0, so the result reports nothing; success or failure shows only in
        /// which panel is visible.
        /// </summary>
        async Task<int> ShowUsersList()
        {
            // When offline, no request is sent and ItemsSource keeps whatever it held before.
            if (!Models.MyClass.INTERNET())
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

                // Cleared before the request so that on the not-found or exception paths
                // ItemsSource stays null, which OnAppearing reads as a failed load.
                clv1.ItemsSource = null;

                string _str = await Models.MyClass.SendRequestPostAsync(new Models.Req { req = "clubusers4admin", v0 = App.UserData.clubid });

                // The reply counts as data only if it lacks the error prefix and is longer than 10
                // characters; an empty JSON array "[]" has length 2 and shows the not-found
                // message.
                if (!Models.MyClass.vbStartsWith(_str, App.ErrorOfSendRequest) && Models.MyClass.vbLength(_str) > 10)
                {
                    users = System.Text.Json.JsonSerializer.Deserialize<List<Models.AdminClubUserType>>(_str);

                    part_view.IsVisible = true;

                    for (int i = 0; i < users.Count; i++)
                    {
                        // Numbers the rows in descending order: with 3 users the indexes are 3, 2,
                        // 1.
                        users[i].iindex = users.Count - i;
                        users[i].fontsize = fontsize;
                        users[i].height1 = height1;
                        users[i].btnheight = btnheight;
                        users[i].btnwidth = btnwidth;
                        users[i].width1 = width1;
                        users[i].width2 = width2;
                        users[i].margin1 = margin1;
                        users[i].margin2 = margin2;
                        users[i].frameedge = frameedge;
                        users[i].framemargin = framemargin;
                        // roleid 2 gets the red pair; every other role gets the blue pair.
                        if (users[i].roleid == 2)
                        {
                            users[i].color1 = "DarkRed";
                            users[i].color2 = "Red";
                        }
                        else
                        {
                            users[i].color1 = "DarkBlue";
                            users[i].color2 = "Blue";
                        }
                        // GPS counts as set when userlng is longer than 2 characters; gps0 and
                        // gps1 always hold opposite "true"/"false" strings for the template to
                        // bind.
                        if (Models.MyClass.vbLength(users[i].userlng) > 2 && Models.MyClass.vbLength(users[i].userlng) > 2)
                        {
                            users[i].gps = Localization.Instance["gps_accepted"];
                            users[i].gps0 = "false";
                            users[i].gps1 = "true";
                        }
                        else
                        {
                            users[i].gps = Localization.Instance["no_gps"];
                            users[i].gps0 = "true";
                            users[i].gps1 = "false";
                        }
                        // Only users with roleid 3 get a visible delete button.
                        if (users[i].roleid == 3)
                        {
                            users[i].showdel = true;
                        }
                        else
                        {
                            users[i].showdel = false;
                        }
                    }
                    // Binds a new list instance; the searches also bind lists of their own and
                    // leave the order of users unchanged.
                    clv1.ItemsSource = users.ToList();
                }
                else
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = false;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["usr_not_fnd"];
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a network or JSON error, ends on the retry panel with the
                // get-users error text.
                Console.WriteLine(ex.Message);
                ai1.IsVisible = false;
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_usrs_err"];
                return 0;
            }

            ai1.IsVisible = false;
            part_view.IsVisible = true;

            return 0;


        }

        protected override async void OnAppearing()
        {
            // Checks run in order: login first, then payment. A Paid value of 0 and any value
            // other than 1 both replace MainPage, each with its own alert text; only Paid == 1
            // goes on to load.
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            if (App.Paid == 0)
            {
                await DisplayAlert(Localization.Instance["rech_alert"], Localization.Instance["t_rech_alert_text"] + Environment.NewLine + "09000000000", Localization.Instance["return"]);
                Application.Current.MainPage = new MainPage();
                return;
            }
            if (App.Paid != 1) //not paid
            {
                await DisplayAlert(Localization.Instance["rech_alert"], Localization.Instance["tt_rech_alert_text_2"], Localization.Instance["return"]);
                Application.Current.MainPage = new MainPage();
                return;
            }

            base.OnAppearing();

            // Reloads on every appearance, not only the first.
            await ShowUsersList();

            // A null ItemsSource means the load failed, so the retry panel set by ShowUsersList is
            // left in place.
            if (!isfirsttime || clv1.ItemsSource == null)
                return;

            isfirsttime = false;

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

        }

        private async void ButtonDEL_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The CommandParameter must be exactly 11 characters long; anything else,
                // including null, is ignored and the list panel stays shown.
                string _str1 = (sender as Button)?.CommandParameter?.ToString();
                if (Models.MyClass.vbLength(_str1) != 11)
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    return;
                }

                // The confirmation text includes the parameter value, and the request is sent only
                // after "yes".
                if (!await DisplayAlert(Localization.Instance["rem_usr_frm_clb"],
                    Localization.Instance["q_rem_user_frm_clb_"] + Environment.NewLine + _str1,
                    Localization.Instance["yes"], Localization.Instance["no"]))
                    return;

                if (!Models.MyClass.INTERNET())
                {
                    Models.MyClass.ShowToast(Localization.Instance["no_internet"]);
                    return;
                }

                ai1.IsVisible = true;
                part_view.IsVisible = false;

                try
                {
                    string _str = await Models.MyClass.SendRequestPostAsync(new Models.Req { req = "modirdeluserfromclub", v0 = _str1 });

                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    if (Models.MyClass.vbStartsWith(_str, App.ErrorOfSendRequest))
                        Models.MyClass.ShowToast(Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                    else if (Models.MyClass.vbStartsWith(_str, "true,del"))
                    {
                        Models.MyClass.ShowToast(Localization.Instance["rem_usr_frm_clb"] + Environment.NewLine + Localization.Instance["complete"]);
                        // Re-runs the login and payment checks and reloads the list so the removed
                        // user disappears.
                        OnAppearing();
                    }
                    else
                        Models.MyClass.ShowToast(Localization.Instance["rem_usr_frm_club_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                }
                catch
                {

                }

            }
            catch
            {

            }
            // Reached after the swallowed exceptions and after every branch that does not return
            // early, restoring the list panel.
            ai1.IsVisible = false;
            part_view.IsVisible = true;

        }

        private async void ButtonEdit_Clicked(object sender, EventArgs e)
        {
            try
            {
                var _str = (sender as Button)?.CommandParameter;

                if (_str == null)
                    return;
                // int.Parse throws on non-numeric text; the empty catch below makes that a silent
                // no-op.
                int fromClub = int.Parse(_str.ToString());

                if (fromClub <= 0)
                    return;

                // Only the first user with a matching id is used, because of the break; with no
                // match, nothing happens.
                foreach (var item in users)
                {
                    if (fromClub == item.id)
                    {
                        App.selecteduser4admingps = item;
                        await Navigation.PushModalAsync(new AdminEditProfile(), App.animationTF);
                        break;
                    }
                }

            }
            catch
            {

            }
        }

        private async void ButtonGPS_Clicked(object sender, EventArgs e)
        {
            try
            {
                var _str = (sender as Button)?.CommandParameter;

                if (_str == null)
                    return;

                // Parsing and lookup follow the edit handler, but the same shared App field leads
                // to the map page.
                int fromClub = int.Parse(_str.ToString());

                if (fromClub <= 0)
                    return;

                foreach (var item in users)
                {
                    if (fromClub == item.id)
                    {
                        App.selecteduser4admingps = item;
                        await Navigation.PushModalAsync(new AdminUserMap(), App.animationTF);
                        break;
                    }
                }

            }
            catch
            {

            }
        }

        private async void buttonNew_Clicked(object sender, EventArgs e)
        {
            // No refresh happens here; the list reloads when OnAppearing runs again.
            await Navigation.PushModalAsync(new NewClubUser(), App.animationTF);
        }

        private async void buttonSearchName_Clicked(object sender, EventArgs e)
        {
            try
            {
                // An empty key does nothing and leaves the current order.
                if (Models.MyClass.vbLength(txtKey.Text) == 0)
                    return;
                ai1.IsVisible = true;
                part_view.IsVisible = false;
                part_retry.IsVisible = false;

                string searchKeyword = txtKey.Text;

                // Reorders on a background thread rather than filtering: users whose name contains
                // the case-sensitive key come first, then all the others, each group in its
                // original order. For names [Ali, Sara, Alina] and key "Ali", the result is [Ali,
                // Alina, Sara].
                var filteredUsers = await Task.Run(() =>
                {
                    var exactMatches = users.Where(item => item.name.Contains(searchKeyword)).ToList();
                    var otherMatches = users.Where(item => !item.name.Contains(searchKeyword)).ToList();
                    return exactMatches.Concat(otherMatches).ToList();
                });

                clv1.ItemsSource = filteredUsers;
            }
            catch
            {
            }

            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }

        /// <summary>
        /// Same reordering as the name search, but matched against tell.
        /// </summary>
        private async void buttonSearchMobile_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Models.MyClass.vbLength(txtKey.Text) == 0)
                    return;
                ai1.IsVisible = true;
                part_view.IsVisible = false;
                part_retry.IsVisible = false;

                string searchKeyword = txtKey.Text;

                var filteredUsers = await Task.Run(() =>
                {
                    var exactMatches = users.Where(item => item.tell.Contains(searchKeyword)).ToList();
                    var otherMatches = users.Where(item => !item.tell.Contains(searchKeyword)).ToList();
                    return exactMatches.Concat(otherMatches).ToList();
                });

                clv1.ItemsSource = filteredUsers;
            }
            catch
            {
            }

            // Also runs after an exception in the catch, so the spinner never stays visible.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
    }
}

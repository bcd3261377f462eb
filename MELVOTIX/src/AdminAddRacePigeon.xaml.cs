/*
 * Admin screen for the race held in App.selectedrace4admin: it shows a count text from the server,
 * lists that race's users with their pigeon counts, and lets the admin add pigeons, remove them,
 * or switch one user's participation by tapping a row. Each action posts a Models.Req naming the
 * request and carrying the race id through SendRequestPostAsync, then classifies the reply by its
 * leading text. After a success it calls ShowStatus and then ShowUsersList to redraw. While a
 * request runs, ai1 is shown and part_view hidden, and part_retry is shown when the list cannot be
 * loaded.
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

    public partial class AdminAddRacePigeon : ContentPage
    {       

        /// <summary>
        /// Last list deserialized by ShowUsersList; slUser_Tapped looks rows up here by id, so it
        /// is null until a load has succeeded and is replaced on every reload.
        /// </summary>
        List<Models.RaceUserPigeonType> users;
        /// <summary>
        /// Lets OnAppearing load data only on the first appearance; later appearances, such as
        /// returning from a modal page, keep what is already shown.
        /// </summary>
        bool isfirsttime = true;
        /// <summary>
        /// Layout sizes computed once through the Models.MyClass helpers when the page is built,
        /// then copied onto every list item so the item template can bind to them.
        /// </summary>
        int fontsize = Models.MyClass.DSFont(2.19);
        int framewidth = Models.MyClass.DSW(26.6);
        int frameheigth = Models.MyClass.DSH(12);
        int frameedge = Models.MyClass.DSW(3);
        int col0 = Models.MyClass.DSW(22);
        int col1 = Models.MyClass.DSW(29);
        int col2 = Models.MyClass.DSW(73);
        Thickness framemargin = new Thickness()
        {
            Left = Models.MyClass.DSW(1),
            Right = Models.MyClass.DSW(1),
            Top = Models.MyClass.DSW(1),
            Bottom = Models.MyClass.DSW(1)
        };
        Thickness textmargin = new Thickness()
        {
            Left = Models.MyClass.DSW(1),
            Right = Models.MyClass.DSW(1),
            Top = Models.MyClass.DSW(1),
            Bottom = Models.MyClass.DSW(1)
        };
        Thickness tickmargin = new Thickness()
        {
            Top = Models.MyClass.DSW(10)
        };

        /// <summary>
        /// Negative top margin, which pulls the element it is bound to upward by the DSH(1.5)
        /// amount.
        /// </summary>
        Thickness margin1 = new Thickness()
        {
            Top = -(Models.MyClass.DSH(1.5))
        };

        /// <summary>
        /// Sizes the named XAML elements; InitializeComponent must come first because it creates
        /// lblTitle, btnretry and the other controls used below.
        /// </summary>
        public AdminAddRacePigeon()
        {
            InitializeComponent();

            lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);
            btnretry.FontSize = Models.MyClass.DSFont(2.5);
            btnretry.CornerRadius = Models.MyClass.DSW(2);
            lblTitle.FontSize = Models.MyClass.DSFont(2.8);
            int m = Models.MyClass.DSW(1);
            // Bottom is negative, so the title is pulled toward the element beneath it by one
            // DSW(1) unit.
            lblTitle.Margin = new Thickness() { Bottom = -m, Left = m, Right = m };
            lblTitle.WidthRequest = Models.MyClass.DSW(100);
            lblText.FontSize = Models.MyClass.DSFont(2.5);
            buttonNew.FontSize = Models.MyClass.DSFont(2.5);
            buttonNew.CornerRadius = Models.MyClass.DSW(2);
            buttonRemove.FontSize = Models.MyClass.DSFont(2.5);
            buttonRemove.CornerRadius = Models.MyClass.DSW(2);
            lblText.Margin = new Thickness()
            {
                Top = Models.MyClass.DSW(1)
            };
        }

        /// <summary>
        /// Checks access before base.OnAppearing: an unknown user gets the Login modal, and a role
        /// other than "2" closes this modal page, so only role "2" ever reaches the loading calls.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (App.LogedIn == false)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            if (App.UserData.roleid != "2")
            {
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }

            base.OnAppearing();
            if (isfirsttime == false) { return; }
            isfirsttime = false;

            // Order matters: ShowStatus ends by showing part_view, and ShowUsersList then hides it
            // again during its own request and sets the final visibility of part_view, part_retry
            // and ai1.
            await ShowStatus();
            await ShowUsersList();
        }

        /// <summary>
        /// Same reload sequence as lblbRetry_Tapped, used from the retry button.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            await ShowStatus();
            await ShowUsersList();
        }
        /// <summary>
        /// Posts "adminaddracepigeon" with the race id; checks the internet first and only shows a
        /// toast when it is missing, without touching the page state.
        /// </summary>
        private async void buttonNew_Clicked(object sender, EventArgs e)
        {
            if (Models.MyClass.INTERNET() == false)
            {
                Models.MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            try
            {
                string ss = await Models.MyClass.SendRequestPostAsync(new Models.Req { req = "adminaddracepigeon", v0 = App.selectedrace4admin.id.ToString() });
                // A reply starting with App.ErrorOfSendRequest is treated as a connection problem
                // and gets its own message, unlike any other unexpected reply.
                if (Models.MyClass.vbStartsWith(ss, App.ErrorOfSendRequest) == true)
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["add_usr_pgn_err"] + Environment.NewLine + Localization.Instance["server_con_err"], Localization.Instance["ok"]);
                    return;
                }
                // Success returns early, so the visibility reset at the end is skipped and the
                // reload calls decide what is visible.
                if (Models.MyClass.vbStartsWith(ss, "add,true") == true)
                {
                    await ShowStatus();
                    await ShowUsersList();
                    Models.MyClass.ShowToast(Localization.Instance["complete"]);
                    return;
                }
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["add_usr_pgn_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
            catch (Exception)
            {
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["add_usr_pgn_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }

            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }

        /// <summary>
        /// Fills lblText with the server's count text and always returns 0; the Task&lt;int&gt;
        /// only lets callers await it. Each failure, whether no internet, a connection-error reply,
        /// an unknown reply or an exception, writes the same error text.
        /// </summary>
        async Task<int> ShowStatus()
        {
            if (Models.MyClass.INTERNET() == false)
            {
                lblText.Text = Localization.Instance["get_cnt_usr_pgn_err"] + Environment.NewLine + Localization.Instance["x_try_again"];
                return 0;
            }
            else
            {
                ai1.IsVisible = true;
                part_view.IsVisible = false;

                try
                {
                    string ss = await Models.MyClass.SendRequestPostAsync(new Models.Req { req = "adminracepigeoncount", v0 = App.selectedrace4admin.id.ToString() });
                    if (Models.MyClass.vbStartsWith(ss, App.ErrorOfSendRequest) == true)
                    {
                        lblText.Text = Localization.Instance["get_cnt_usr_pgn_err"] + Environment.NewLine + Localization.Instance["x_try_again"];
                        return 0;
                    }
                    else if (Models.MyClass.vbStartsWith(ss, "count,true,") == true)
                    {
                        // Replace swaps every occurrence of the prefix, not just the first, for
                        // one space; a reply "count,true,12" becomes " 12".
                        lblText.Text = ss.Replace("count,true,", " ");
                    }
                    else
                    {
                        lblText.Text = Localization.Instance["get_cnt_usr_pgn_err"] + Environment.NewLine + Localization.Instance["x_try_again"];
                    }
                }
                catch (Exception)
                {
                    lblText.Text = Localization.Instance["get_cnt_usr_pgn_err"] + Environment.NewLine + Localization.Instance["x_try_again"];
                }
            }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            return 0;
        }

        private async void lblbRetry_Tapped(object sender, EventArgs e)
        {
            await ShowStatus();
            await ShowUsersList();
        }

        /// <summary>
        /// Loads the race's users into clv1 and always returns 0. Failures hide part_view and show
        /// part_retry with a message chosen by cause: no internet, connection error, no users, or
        /// an exception.
        /// </summary>
        async Task<int> ShowUsersList()
        {
            if (Models.MyClass.INTERNET() == false)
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
                // Clearing ItemsSource before the request means a failed load leaves an empty list
                // instead of the previous rows.
                clv1.ItemsSource = null;
                string ss = await Models.MyClass.SendRequestPostAsync(new Models.Req { req = "admingetraceusers", v0 = App.selectedrace4admin.id.ToString() });
                if (Models.MyClass.vbStartsWith(ss, App.ErrorOfSendRequest) == true)
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = false;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["server_con_err"];
                    return 0;
                }
                // Only replies longer than 10 characters are parsed as the JSON array; an empty
                // array "[]" has length 2, so it falls through to the "usr_not_fnd" message.
                if (Models.MyClass.vbLength(ss) > 10)
                {
                    users = JsonSerializer.Deserialize<List<Models.RaceUserPigeonType>>(ss);
                    part_view.IsVisible = true;
                    for (int i = 0; i < users.Count; i++)
                    {
                        users[i].fontsize = fontsize;
                        users[i].framewidth = framewidth;
                        users[i].frameheigth = frameheigth;
                        users[i].frameedge = frameedge;
                        users[i].framemargin = framemargin;
                        users[i].textmargin = textmargin;
                        users[i].col0 = col0;
                        users[i].col1 = col1;
                        users[i].col2 = col2;
                        users[i].tickmargin = tickmargin;
                        users[i].margin1 = margin1;


                        // A user with pcount above 0 counts as taking part: green row and exist
                        // set to true. exist later decides which change request a tap sends.
                        if (users[i].pcount > 0)
                        {
                            users[i].color = "LightGreen";
                            users[i].exist = true;
                        }
                        else
                        {
                            users[i].color = "WhiteSmoke";
                            users[i].exist = false;
                        }

                        // Any image value that is empty or lacks ".jpg" in any letter case is
                        // replaced by the local "xprofile.png"; "a.PNG" is replaced, "b.JPG" is
                        // kept.
                        if (string.IsNullOrEmpty(users[i].userimg) == true)
                        {
                            users[i].userimg = "xprofile.png";
                        }
                        else if (users[i].userimg.ToLower().Contains(".jpg") == false)
                        {
                            users[i].userimg = "xprofile.png";
                        }

                    }
                    // ToList hands the view a new list object, so clv1 gets a fresh source each
                    // load while users keeps its own reference.
                    clv1.ItemsSource = users.ToList();

                    part_retry.IsVisible = false;
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    return 0;
                }
                ai1.IsVisible = false;
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["usr_not_fnd"];
                return 0;
            }
            catch (Exception)
            {

                ai1.IsVisible = false;
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_usrs_err"];
                return 0;
            }
        }
        /// <summary>
        /// Handles a tap on a row's StackLayout. The user id comes from the CommandParameter of the
        /// layout's first gesture recognizer, so the item template must put that recognizer first.
        /// A missing, empty or zero id ends the handler quietly, and text that int.Parse rejects
        /// goes to the catch and shows the change-error alert.
        /// </summary>
        async void slUser_Tapped(object sender, EventArgs e)
        {
            if (Models.MyClass.INTERNET() == false)
            {
                Models.MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            try
            {
                if (sender == null) { return; }

                var tapGestureRecognizer = (TapGestureRecognizer)(((StackLayout)sender).GestureRecognizers[0]);

                if (tapGestureRecognizer == null) { return; }

                string ss = tapGestureRecognizer.CommandParameter.ToString();
                if (string.IsNullOrEmpty(ss)) { return; }
                int id = int.Parse(ss);
                if (id == 0) { return; }

                // Finds the first user with the tapped id; if no user matches, no request is sent.
                foreach (var ax in users)
                {
                    if (id == ax.id)
                    {
                        ai1.IsVisible = true;
                        part_view.IsVisible = false;
                        Models.Req req = new Models.Req();
                        // The request name depends on the row's current state, so the same tap
                        // switches the user in or out; v0 carries the user's tell value and v1 the
                        // race id.
                        if (ax.exist)
                        {
                            req.req = "adminchangeraceuser0";
                        }
                        else
                        {
                            req.req = "adminchangeraceuser1";
                        }
                        req.v0 = ax.tell;
                        req.v1 = App.selectedrace4admin.id.ToString();

                        string ss2 = await Models.MyClass.SendRequestPostAsync(req);
                        ai1.IsVisible = false;
                        part_view.IsVisible = true;
                        // "false,gps" gets its own message; only a reply starting with
                        // "true,change" is taken as success, and anything else gets the generic
                        // change error.
                        if (Models.MyClass.vbStartsWith(ss2, "false,gps") == true)
                        {
                            await DisplayAlert(Localization.Instance["error"], Localization.Instance["usr_gps_not_fnd"], Localization.Instance["ok"]);
                        }
                        else if (Models.MyClass.vbStartsWith(ss2, "true,change") == true)
                        {
                            // The row colour and exist are flipped at once, before the reload
                            // below replaces the whole list with fresh server data.
                            StackLayout sl = ((StackLayout)sender);
                            if (ax.exist)
                            {
                                ax.exist = false;
                                sl.BackgroundColor = Color.WhiteSmoke;
                            }
                            else
                            {
                                ax.exist = true;
                                sl.BackgroundColor = Color.LightGreen;
                            }


                            await ShowStatus();
                            await ShowUsersList();
                            Models.MyClass.ShowToast(Localization.Instance["complete"]);
                        }
                        else
                        {
                            await DisplayAlert(Localization.Instance["error"], Localization.Instance["chng_stt_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                        }
                        // Stops after the matching user, so at most one request is sent per tap.
                        break;
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["chng_stt_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }

            // Reached after every path that does not return early, including after a successful
            // reload, so part_view ends visible and ai1 hidden.
            ai1.IsVisible = false;
            part_view.IsVisible = true;

        }


        /// <summary>
        /// Posts "adminremoveracepigeon" with the race id. Only a reply starting with "remove,true"
        /// counts as success, so a connection-error reply gets the same removal alert as any other
        /// failure.
        /// </summary>
        private async void buttonRemove_Clicked(object sender, EventArgs e)
        {
            if (Models.MyClass.INTERNET() == false)
            {
                Models.MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            try
            {
                ai1.IsVisible = true;
                part_view.IsVisible = false;
                string ss = await Models.MyClass.SendRequestPostAsync(new Models.Req { req = "adminremoveracepigeon", v0 = App.selectedrace4admin.id.ToString() });
                // The busy state is cleared as soon as the reply arrives, before the reply is
                // checked, so alerts appear over the normal view.
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                if (Models.MyClass.vbStartsWith(ss, "remove,true") == true)
                {
                    await ShowStatus();
                    await ShowUsersList();
                    Models.MyClass.ShowToast(Localization.Instance["complete"]);
                }
                else
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["rem_usr_pgn_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                }

            }
            catch (Exception)
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["rem_usr_pgn_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
            // Also runs after a successful reload, so part_view is shown here whatever
            // ShowUsersList chose.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
    }
}

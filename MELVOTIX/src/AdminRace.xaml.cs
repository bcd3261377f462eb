/*
 * Shows a club admin the races of their club and lets them create, edit, delete and open the pages
 * for each race. ShowRaceList sends a "clubracelist" request with App.UserData.clubid and reads
 * the reply as a JSON list into the races field. It gives each race a 1-based iid, shared layout
 * sizes and status-based text, image, colour and button flags, then binds the list to clv1. Row
 * button handlers read a 1-based position from the button's CommandParameter and look the race up
 * in that same races list. They then put it in App.selectedrace4admin before pushing a modal page.
 * OnAppearing checks login, role and paid state, then reloads the list each time the page appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text.Json;
using MELVOTIX.Models;
#nullable disable
namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminRace : ContentPage
    {
        /// <summary>
        /// Filled by ShowRaceList and read by every row handler, so a handler only works once a
        /// list has loaded; positions in it are iid minus one.
        /// </summary>
        List<ClubRacesType> races;
        /// <summary>
        /// Cleared after the first load that passes the checks in OnAppearing.
        /// </summary>
        bool isfirsttime = true;
        /// <summary>
        /// Layout values computed once per page instance and copied onto every race item in
        /// ShowRaceList, so all rows share the same sizes.
        /// </summary>
        int fontsize0 = MyClass.DSW(4.5);
        int fontsize = MyClass.DSFont(2.19);
        int btnheight = MyClass.DSW(10);
        int height1 = MyClass.DSW(20);
        int width1 = MyClass.DSW(10);
        int width2 = MyClass.DSW(98);
        int btnwidth = MyClass.DSW(17);
        /// <summary>
        /// Negative top margins pull the element upward toward the one above it.
        /// </summary>
        Thickness margin1 = new Thickness() { Top = -MyClass.DSW(1.5) };
        Thickness margin2 = new Thickness() { Top = -MyClass.DSW(2) };
        int frameedge = MyClass.DSW(3);
        Thickness framemargin = new Thickness() { Left = MyClass.DSW(0.5), Right = MyClass.DSW(1), Top = MyClass.DSW(0.5), Bottom = MyClass.DSW(0.5) };
        Thickness textmargin = new Thickness() { Top = -MyClass.DSW(2.5) };

        public AdminRace()
        {
            InitializeComponent();

            // Sizes for the fixed controls are set here in code, after InitializeComponent has
            // created them.
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int ss = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -ss, Left = ss, Right = ss };
            lblTitle.WidthRequest = MyClass.DSW(100);
            buttonNew.FontSize = MyClass.DSFont(2.5);
            buttonNew.CornerRadius = MyClass.DSW(2);
            buttonMajma.FontSize = MyClass.DSFont(2.5);
            buttonMajma.CornerRadius = MyClass.DSW(2);
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Hides the retry panel before reloading; ShowRaceList shows it again if the new
            // attempt also fails.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowRaceList();
        }

        /// <summary>
        /// Every path returns 0, so callers only await it to wait for the load to finish. Each
        /// failure path hides ai1, shows part_view and part_retry, and sets lblretrymsg to a
        /// reason.
        /// </summary>
        private async Task<int> ShowRaceList()
        {
            // No request is sent without a connection; the retry panel explains why.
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
                // Old rows are cleared before the request, so stale races are not shown while
                // loading or after a failure.
                clv1.ItemsSource = null;

                string response = await MyClass.SendRequestPostAsync(new Req { req = "clubracelist", v0 = App.UserData.clubid });
                // Transport failures come back as a string starting with App.ErrorOfSendRequest
                // rather than as an exception.
                if (MyClass.vbStartsWith(response, App.ErrorOfSendRequest))
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"];
                    return 0;
                }

                // A reply that vbLength reports as 10 or shorter is taken as "no races found" and
                // is not parsed.
                if (MyClass.vbLength(response) > 10)
                { //canl received from server
                    races = JsonSerializer.Deserialize<List<ClubRacesType>>(response);

                    part_view.IsVisible = true;
                    // With an empty list, part_retry keeps whatever visibility it already had.
                    if (races.Count > 0)
                    {
                        part_retry.IsVisible = false;
                    }

                    for (int i = 0; i < races.Count; i++)
                    {
                        // iid is 1-based; the row handlers subtract one from their
                        // CommandParameter to get back to this position.
                        races[i].iid = i + 1;
                        races[i].fontsize0 = fontsize0;
                        races[i].fontsize = fontsize;
                        races[i].height1 = height1;
                        races[i].btnheight = btnheight;
                        races[i].width1 = width1;
                        races[i].width2 = width2;
                        races[i].margin1 = margin1;
                        races[i].margin2 = margin2;
                        races[i].frameedge = frameedge;
                        races[i].framemargin = framemargin;
                        races[i].textmargin = textmargin;
                        races[i].btnwidth = btnwidth;

                        // vaziat picks the row look and actions. With 0, all five actions are
                        // shown. With 1, only davari and majma are shown. With 2, only del and
                        // majma are shown. Any other value shows none of them and uses the
                        // "deleted" text.
                        if (races[i].vaziat == 0)
                        {
                            races[i].img = "race00.png";
                            races[i].color1 = "DarkGreen";
                            races[i].strvaziat = Localization.Instance["new_race"];
                            races[i].showedit = true;
                            races[i].showdavari = true;
                            races[i].showdel = true;
                            races[i].showkabotaran = true;
                            races[i].showmajma = true;
                        }
                        else if (races[i].vaziat == 1)
                        {
                            races[i].img = "race.png";
                            races[i].color1 = "DarkBlue";
                            races[i].strvaziat = Localization.Instance["running"];
                            races[i].showedit = false;
                            races[i].showdavari = true;
                            races[i].showdel = false;
                            races[i].showkabotaran = false;
                            races[i].showmajma = true;
                        }
                        else if (races[i].vaziat == 2)
                        {
                            races[i].img = "race0.png";
                            races[i].color1 = "Black";
                            races[i].strvaziat = Localization.Instance["finished"];
                            races[i].showedit = false;
                            races[i].showdavari = false;
                            races[i].showdel = true;
                            races[i].showkabotaran = false;
                            races[i].showmajma = true;
                        }
                        else
                        {
                            races[i].img = "race000.png";
                            races[i].color1 = "DarkRed";
                            races[i].strvaziat = Localization.Instance["deleted"];
                            races[i].showedit = false;
                            races[i].showdavari = false;
                            races[i].showdel = false;
                            races[i].showkabotaran = false;
                            races[i].showmajma = false;
                        }
                    }
                    // ToList hands the view a new list object, while the races field keeps the
                    // same items for the handlers to index.
                    clv1.ItemsSource = races.ToList();

                }
                else
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["rac_not_fnd"];
                    return 0;
                }

            }
            catch (Exception ex)
            {
                // Any parse or binding error ends here, and the user sees get_rac_err in the retry
                // panel.
                Console.WriteLine(ex.Message);
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_rac_err"];
                return 0;
            }

            ai1.IsVisible = false;
            part_view.IsVisible = true;
            return 0;
        }

        protected override async void OnAppearing()
        {
            // A logged-out user gets the Login page pushed on top, and no list is loaded on this
            // pass.
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
            }
            else
            {
                // Users whose roleid is not "2" get the top modal page closed instead of seeing
                // the list.
                if (App.UserData.roleid != "2")
                {
                    await Navigation.PopModalAsync(App.animationTF);
                    return;
                }

                // Paid is checked as 0, then as any value other than 1, and each case gets its own
                // message. Both cases then replace the whole MainPage, so the user leaves this
                // page.
                if (App.Paid == 0)
                {
                    await DisplayAlert(Localization.Instance["rech_alert"], Localization.Instance["t_rech_alert_text"]+ Environment.NewLine + "09000000000", Localization.Instance["return"]);
                    Application.Current.MainPage = new MainPage();
                    return;
                }

                if (App.Paid != 1)
                {
                    await DisplayAlert(Localization.Instance["rech_alert"], Localization.Instance["tt_rech_alert_text_2"], Localization.Instance["return"]);
                    Application.Current.MainPage = new MainPage();
                    return;
                }

                // base.OnAppearing is only called once all the checks above have passed.
                base.OnAppearing();

                // Runs on every appearance, so coming back from a modal page such as AdminEditRace
                // or AdminDavari reloads the list.
                await ShowRaceList();

                if (!isfirsttime)
                    return;

                isfirsttime = false;
                part_view.IsVisible = true;

            }
        }

        /// <summary>
        /// Sends "addnewrace" with no race or club value. The reply prefix decides the toast:
        /// "new,exist" shows running_rac_ext, "new,true" reloads the list, and anything else shows
        /// create_rac_err.
        /// </summary>
        private async void buttonNew_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            try
            {
                ai1.IsVisible = true;
                part_view.IsVisible = false;

                string response = await MyClass.SendRequestPostAsync(new Req { req = "addnewrace" });

                // The spinner is hidden as soon as the reply arrives, before the reply is checked,
                // so every branch below starts with the list visible.
                ai1.IsVisible = false;
                part_view.IsVisible = true;

                // The transport error check comes first, so an error string is never compared with
                // the "new," prefixes.
                if (MyClass.vbStartsWith(response, App.ErrorOfSendRequest))
                {
                    MyClass.ShowToast(Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                    return;
                }

                if (MyClass.vbStartsWith(response, "new,exist"))
                {
                    MyClass.ShowToast(Localization.Instance["error"] + Environment.NewLine + Localization.Instance["running_rac_ext"]);
                    return;
                }

                if (MyClass.vbStartsWith(response, "new,true"))
                {
                    MyClass.ShowToast(Localization.Instance["new_race"] + Environment.NewLine + Localization.Instance["created_ok"]);
                    clv1.ItemsSource = null;
                    await ShowRaceList();
                }
                else
                {
                    MyClass.ShowToast(Localization.Instance["create_rac_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                }

            }
            catch
            {
                // On an exception the page is brought back to the list view, with no message.
                ai1.IsVisible = false;
                part_view.IsVisible = true;
            }


        }

        private async void ButtonDavari_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            try
            {
                // The parameter is parsed as a 1-based position. Anything below 1 is ignored. A
                // non-numeric value or a position past the end of races ends in the empty catch,
                // so the tap has no effect.
                object param = (sender as Button).CommandParameter;
                if (param != null)
                {
                    int index = int.Parse(param.ToString());
                    if (index >= 1)
                    {
                        index--;

                        // The chosen race is passed to AdminDavari through App.selectedrace4admin
                        // before the page is pushed.
                        App.selectedrace4admin = races[index];
                        await Navigation.PushModalAsync(new AdminDavari(), App.animationTF);
                    }
                }

            }
            catch
            {

            }

        }

        private async void ButtonDEL_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            try
            {
                object param = (sender as Button).CommandParameter;
                if (param != null)
                {
                    int index = int.Parse(param.ToString());
                    if (index >= 1)
                    {
                        index--;

                        // Two confirmations are needed. The second one shows the race's
                        // onvanmosabeghe so the user can check which race goes, and answering no
                        // to either one sends nothing.
                        var ans = await DisplayAlert(Localization.Instance["attention"], Localization.Instance["q_del_race"], Localization.Instance["yes"], Localization.Instance["no"]);
                        if(!ans)
                            return;

                        ans = await DisplayAlert(Localization.Instance["del_race"], Localization.Instance["qq_del_race2"] + Environment.NewLine + races[index].onvanmosabeghe, Localization.Instance["yes"], Localization.Instance["no"]);
                        if (!ans)
                            return;

                        ai1.IsVisible = true;
                        part_view.IsVisible = false;

                        // Sends "delarchrace" with the race id. Only a reply starting with
                        // "true,del" counts as success and reloads the list.
                        string response = await MyClass.SendRequestPostAsync(new Req { req = "delarchrace", v0 = races[index].id.ToString() });
                        
                        ai1.IsVisible = false;
                        part_view.IsVisible = true;
                        if (MyClass.vbStartsWith(response, App.ErrorOfSendRequest))
                        {
                            MyClass.ShowToast(Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                            return;
                        }

                        if (MyClass.vbStartsWith(response, "true,del"))
                        {
                            MyClass.ShowToast(Localization.Instance["del_race"] + Environment.NewLine + Localization.Instance["complete"]);
                            clv1.ItemsSource = null;
                            await ShowRaceList();
                        }
                        else
                        {
                            MyClass.ShowToast(Localization.Instance["del_rac_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                        }

                    }
                }

            }
            catch
            {
                // On an exception the page is brought back to the list view, with no message.
                ai1.IsVisible = false;
                part_view.IsVisible = true;
            }

        }

        private async void ButtonEdit_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            try
            {
                object param = (sender as Button).CommandParameter;
                if (param != null)
                {
                    int index = int.Parse(param.ToString());
                    if (index >= 1)
                    {
                        index--;
                        // Sets both shared values, App.selectedrace4admin and an empty
                        // App.ShamsiDate, before AdminEditRace is created.
                        App.selectedrace4admin = races[index];
                        App.ShamsiDate = "";
                        await Navigation.PushModalAsync(new AdminEditRace(), App.animationTF);
                    }
                }

            }
            catch
            {

            }

        }

        private async void ButtonKabotaran_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            try
            {
                object param = (sender as Button).CommandParameter;
                if (param != null)
                {
                    int index = int.Parse(param.ToString());
                    if (index >= 1)
                    {
                        index--;
                        // The chosen race is passed to AdminAddRacePigeon through
                        // App.selectedrace4admin.
                        App.selectedrace4admin = races[index];
                        await Navigation.PushModalAsync(new AdminAddRacePigeon(), App.animationTF);
                    }
                }

            }
            catch
            {

            }

        }

        private async void ButtonReqMajma_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            try
            {
                object param = (sender as Button).CommandParameter;
                if (param != null)
                {
                    int index = int.Parse(param.ToString());
                    if (index >= 1)
                    {
                        index--;
                        // The chosen race is passed to AdminReqMajma through
                        // App.selectedrace4admin.
                        App.selectedrace4admin = races[index];
                        await Navigation.PushModalAsync(new AdminReqMajma(), App.animationTF);
                    }
                }

            }
            catch
            {

            }

        }

        /// <summary>
        /// Unlike the row handlers, this opens AdminMajma with no connection check and no race
        /// selection.
        /// </summary>
        private async void buttonMajma_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new AdminMajma(), App.animationTF);
        }
    }
}

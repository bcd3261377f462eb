/*
 * Admin page for one race (App.selectedrace4admin) that lists its davar entries and lets the admin
 * manage them: attach a club davar by picking one and typing a mobile number, toggle five flags on
 * each entry, and delete entries, all through MyClass.SendRequestPostAsync requests. Two lists are
 * shared state: davars holds the race's entries shown in clv1, and pikDavar's SelectedIndex
 * indexes straight into davars2, the club's davars. Every load or edit shows ai1 and hides
 * part_view and part_add while it waits, then reverses that at a shared lproc exit.
 * GetClubDavarList clears clv1, so its callers follow it with ShowRaceDavarList to refill the
 * view.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminDavari : ContentPage
    {
        /// <summary>
        /// Race entries from the last successful ShowRaceDavarList. Position i matches the row
        /// numbered i + 1, and the tap handlers rely on this when they turn a CommandParameter back
        /// into an index.
        /// </summary>
        List<DavarType> davars;
        /// <summary>
        /// Club davars from GetClubDavarList, used as pikDavar's ItemsSource. buttonAdd_Clicked
        /// reads davars2[pikDavar.SelectedIndex], so the list and the picker source must be
        /// replaced together.
        /// </summary>
        List<DavarType> davars2;

        bool isfirsttime = true;

        /// <summary>
        /// These layout values are computed once per page and copied onto every DavarType row in
        /// ShowRaceDavarList, so each row carries them with it.
        /// </summary>
        int fontsize = MyClass.DSFont(2.19);
        int height1 = MyClass.DSW(12);
        int widthax = MyClass.DSW(13);
        int width1 = MyClass.DSW(12);
        int width2 = MyClass.DSW(87);
        /// <summary>
        /// A negative top margin of two DSW units, given to every row as margin1.
        /// </summary>
        Thickness margin1 = new Thickness
        {
            Top = -1 * MyClass.DSW(2)
        };
        Thickness padding1 = new Thickness
        {
            Top = MyClass.DSW(0.5),
            Left = MyClass.DSW(1),
            Bottom = MyClass.DSW(0.5),
            Right = MyClass.DSW(1)
        };
        int frameedge = MyClass.DSW(6);
        Thickness framemargin = new Thickness
        {
            Left = 1,
            Right = 1,
            Top = 1,
            Bottom = 1
        };
        /// <summary>
        /// Sizes the named controls through MyClass.DSW and MyClass.DSFont. This has to come after
        /// InitializeComponent, which creates them. The title joins the localized "ref_man" text
        /// with the selected race's onvanmosabeghe.
        /// </summary>
        public AdminDavari()
        {
            InitializeComponent();
            BuildDavariTemplate();

            //label
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int ii1 = MyClass.DSW(1);
            lblTitle.Margin = new Thickness
            {
                Left = ii1,
                Right = ii1,
                Bottom = -ii1
            };
            lblTitle.WidthRequest = MyClass.DSW(100);
            lblTitle.Text = Localization.Instance["ref_man"] + " " + App.selectedrace4admin.onvanmosabeghe;

            lblMobile.FontSize = MyClass.DSFont(2.5);
            lblMobile.WidthRequest = MyClass.DSW(43);
            txtMobile.FontSize = MyClass.DSFont(2.5);
            txtMobile.WidthRequest = MyClass.DSW(55);
            lblDavar.FontSize = MyClass.DSFont(2.5);
            lblDavar.WidthRequest = MyClass.DSW(30);
            pikDavar.FontSize = MyClass.DSFont(2.19);
            pikDavar.WidthRequest = MyClass.DSW(68);

            buttonAdd.CornerRadius = MyClass.DSW(2);
            buttonAdd.FontSize = MyClass.DSFont(2.5);

            buttonStart.CornerRadius = MyClass.DSW(2);
            buttonStart.FontSize = MyClass.DSFont(2.5);
            buttonStart.WidthRequest = MyClass.DSW(18);

            // buttonEnd, buttonSerial, buttonHamrah and buttonNazer copy buttonStart's corner
            // radius, font size and width. Values set on buttonStart therefore apply to all five
            // duty buttons, and these copies must stay after buttonStart is sized.
            buttonEnd.CornerRadius = buttonStart.CornerRadius;
            buttonEnd.FontSize = buttonStart.FontSize;
            buttonEnd.WidthRequest = buttonStart.WidthRequest;

            buttonSerial.CornerRadius = buttonStart.CornerRadius;
            buttonSerial.FontSize = buttonStart.FontSize;
            buttonSerial.WidthRequest = buttonStart.WidthRequest;

            buttonHamrah.CornerRadius = buttonStart.CornerRadius;
            buttonHamrah.FontSize = buttonStart.FontSize;
            buttonHamrah.WidthRequest = buttonStart.WidthRequest;

            buttonNazer.CornerRadius = buttonStart.CornerRadius;
            buttonNazer.FontSize = buttonStart.FontSize;
            buttonNazer.WidthRequest = buttonStart.WidthRequest;

            slSpace.HeightRequest = MyClass.DSW(10);

            lblLoadDavar.FontSize = MyClass.DSFont(2.5);
        }
        //btnretry
        async void btnretry_Clicked(System.Object sender, System.EventArgs e)
        {
            // Restores the main panels and hides the retry panel before reloading.
            // ShowRaceDavarList hides part_view again while it waits, and shows part_retry again
            // if this attempt also fails.
            this.part_view.IsVisible = true;
            this.part_add.IsVisible = this.part_view.IsVisible;
            this.part_retry.IsVisible = false;

            await ShowRaceDavarList();
        }
        protected override async void OnAppearing()
        {
            // A user who is not logged in gets the login page pushed modally. A logged-in user
            // whose roleid is not "2" has this page popped. In both cases nothing is loaded.
            if (App.LogedIn == false)
            {
                await this.Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            if (App.UserData.roleid != "2")
            {
                await this.Navigation.PopModalAsync(App.animationTF);
                return;
            }

            base.OnAppearing();

            // The club list loads first and the race list second, because GetClubDavarList clears
            // clv1.ItemsSource. This runs on every appearance, so returning to the page reloads
            // both lists.
            await GetClubDavarList();
            await ShowRaceDavarList();

            if (isfirsttime)
            {
                isfirsttime = false;
            }
        }
        async Task<int> ShowRaceDavarList()
        {
            // With no internet only a toast is shown: the panels stay as they are and davars keeps
            // its previous contents. The method returns default (0) on every path.
            if (MyClass.INTERNET() == false)
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return default;
            }

            this.ai1.IsVisible = true;
            this.part_view.IsVisible = false;
            this.part_add.IsVisible = this.part_view.IsVisible;

            try
            {
                // The source is cleared first, so on any failure below the view shows no stale
                // rows while part_retry explains the error.
                this.clv1.ItemsSource = null;

                Req r = new Req()
                {
                    req = "adminracedavars",
                    v0 = (App.selectedrace4admin.id).ToString()
                };

                string aa = await MyClass.SendRequestPostAsync(r);
                // A reply starting with App.ErrorOfSendRequest means the request itself failed.
                // The retry panel then appears with a connection message, and btnretry can run
                // this method again.
                if (MyClass.vbStartsWith(aa, App.ErrorOfSendRequest))
                {
                    this.ai1.IsVisible = false;
                    this.part_view.IsVisible = true;
                    this.part_add.IsVisible = this.part_view.IsVisible;
                    this.part_retry.IsVisible = true;
                    this.lblretrymsg.Text = Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"];

                    return default;
                }

                // A reply of ten characters or fewer is taken as an empty result and reported as
                // ref_not_fnd. A longer reply is parsed as a JSON array of DavarType; if parsing
                // fails, the catch reports get_ref_err.
                if (MyClass.vbLength(aa) > 10)
                {
                    davars = JsonSerializer.Deserialize<List<DavarType>>(aa);

                    this.part_view.IsVisible = true;
                    this.part_add.IsVisible = this.part_view.IsVisible;


                    for (int i = 0; i < davars.Count; i++)
                    {
                        // id is overwritten with a 1-based row number. The third entry gets id 3,
                        // and a tap carrying 3 maps back to davars[2]. The record key sent to the
                        // server stays in f_id.
                        davars[i].id = i + 1;
                        davars[i].fontsize = fontsize;
                        davars[i].height1 = height1;
                        davars[i].width1 = width1;
                        davars[i].width2 = width2;
                        davars[i].margin1 = margin1;
                        davars[i].padding1 = padding1;

                        // Each of the five flags maps to a color string: 1 gives "Blue" and any
                        // other value gives "Gray". UpdateDavar repeats the same mapping after a
                        // successful edit.
                        if (davars[i].f_startrace == 1)
                        {
                            davars[i].colorstart = "Blue";
                        }
                        else
                        {
                            davars[i].colorstart = "Gray";
                        }
                        if (davars[i].f_endrace == 1)
                        {
                            davars[i].colorend = "Blue";
                        }
                        else
                        {
                            davars[i].colorend = "Gray";
                        }
                        if (davars[i].f_davarserial == 1)
                        {
                            davars[i].colorserial = "Blue";
                        }
                        else
                        {
                            davars[i].colorserial = "Gray";
                        }
                        if (davars[i].f_davarhamrah == 1)
                        {
                            davars[i].colorhamrah = "Blue";
                        }
                        else
                        {
                            davars[i].colorhamrah = "Gray";
                        }
                        if (davars[i].f_davarnazer == 1)
                        {
                            davars[i].colornazer = "Blue";
                        }
                        else
                        {
                            davars[i].colornazer = "Gray";
                        }

                        // Frame and picture sizes are copied in the same way as the text layout
                        // values above.
                        davars[i].frameedge = frameedge;
                        davars[i].framemargin = framemargin;
                        davars[i].widthax = widthax;

                        // The picture is kept only when it is non-empty and contains ".jpg" in any
                        // letter case. "a.JPG" stays, while "a.png" or an empty value becomes
                        // xprofile.png.
                        if (String.IsNullOrEmpty(davars[i].img))
                        {
                            davars[i].img = "xprofile.png";
                        }
                        else
                        {
                            if (davars[i].img.ToLower().Contains(".jpg") == false)
                            {
                                davars[i].img = "xprofile.png";
                            }
                        }
                    }

                    // ToList gives the view its own list holding the same DavarType objects.
                    // UpdateDavar later assigns a fresh copy the same way, which makes the view
                    // rebind.
                    clv1.ItemsSource = davars.ToList();

                    // Jumps past the catch to the success exit, which hides both the busy
                    // indicator and the retry panel.
                    goto lproc;
                }
                else
                {
                    this.ai1.IsVisible = false;
                    this.part_view.IsVisible = true;
                    this.part_add.IsVisible = this.part_view.IsVisible;
                    this.part_retry.IsVisible = true;
                    this.lblretrymsg.Text = Localization.Instance["ref_not_fnd"];

                    return default;
                }
            }
            catch
            {
                this.ai1.IsVisible = false;
                this.part_view.IsVisible = true;
                this.part_add.IsVisible = this.part_view.IsVisible;
                this.part_retry.IsVisible = true;
                this.lblretrymsg.Text = Localization.Instance["get_ref_err"];

                return default;
            }
        // Only the success path reaches this point; every error path has already returned with
        // part_retry visible.
        lproc:;

            this.part_retry.IsVisible = false;
            this.ai1.IsVisible = false;
            this.part_view.IsVisible = true;
            this.part_add.IsVisible = this.part_view.IsVisible;


            return default;
        }
        //add button
        async void buttonAdd_Clicked(System.Object sender, System.EventArgs e)
        {
            // Checks run in order (connection, picker selection, mobile number), and the first
            // failure shows a toast without sending any request.
            if (MyClass.INTERNET() == false)
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            if (this.pikDavar.SelectedItem == null)
            {
                MyClass.ShowToast(Localization.Instance["slc_ref"]);
                return;
            }
            // Spaces are removed before CleanString. The number must then have exactly 11
            // characters and start with "09": "0912 345 6789" becomes "09123456789", which has
            // length 11 and passes.
            string MobileNo = MyClass.vbReplace(this.txtMobile.Text, " ", "");
            MobileNo = MyClass.CleanString(MobileNo);
            if (String.IsNullOrEmpty(MobileNo))
            {
                MyClass.ShowToast(Localization.Instance["wrt_mobile"]);
                return;
            }
            if (MyClass.vbLength(MobileNo) != 11)
            {
                MyClass.ShowToast(Localization.Instance["mobile_11"]);
                return;
            }
            if (MyClass.vbLeft(MobileNo, 2) != "09")
            {
                MyClass.ShowToast(Localization.Instance["first_char_mob"]);
                return;
            }

            this.ai1.IsVisible = true;
            this.part_view.IsVisible = false;
            this.part_add.IsVisible = this.part_view.IsVisible;

            try
            {
                // SelectedIndex indexes davars2, the picker's ItemsSource. The request sends the
                // race id, that davar's f_id, the typed mobile, and the logged-in admin's tell and
                // id.
                int DavarID = davars2[pikDavar.SelectedIndex].f_id;
                Req r = new Req()
                {
                    req = "admindavardone",
                    v0 = (App.selectedrace4admin.id).ToString(),
                    v1 = DavarID.ToString(),
                    v2 = MobileNo,
                    v3 = App.UserData.tell,
                    v4 = App.UserData.id.ToString()
                };
                string aa = await MyClass.SendRequestPostAsync(r);
                if (MyClass.vbStartsWith(aa, App.ErrorOfSendRequest))
                {
                    MyClass.ShowToast(Localization.Instance["conn_err"]);
                    goto lproc;
                }
                // A success reply is "done," followed by a number, and the last length−5
                // characters are parsed. For "done,42" (length 7) that gives the last 2
                // characters, "42". A non-numeric tail makes int.Parse throw, and the catch
                // reports ref_add_err.
                if (MyClass.vbStartsWith(aa, "done,"))
                {
                    MyClass.ShowToast(Localization.Instance["ref_add_ok"]);
                    pikDavar.SelectedItem = null;
                    string s1 = MyClass.vbRight(aa, MyClass.vbLength(aa) - 5);
                    int i1 = int.Parse(s1);
                    // Reloading the club list replaces davars2 and clears txtMobile. The picker,
                    // cleared just above, is then moved to the entry whose f_id equals the
                    // returned number; with no match it stays empty.
                    await GetClubDavarList();
                    for (int i = 0; i < davars2.Count; i++)
                    {
                        if (i1 == davars2[i].f_id)
                        {
                            pikDavar.SelectedIndex = i;
                            break;
                        }
                    }
                    // The race list is reloaded before SetDavarDuties, because that method
                    // searches davars. In the other order it would not see the new entry.
                    await ShowRaceDavarList();
                    await SetDavarDuties(DavarID, MobileNo);
                    goto lproc;
                }
                // An "already" reply shows ref_yet_rgstrd and reloads nothing. Any other reply
                // counts as a failure.
                if (MyClass.vbStartsWith(aa, "already"))
                {
                    MyClass.ShowToast(Localization.Instance["ref_yet_rgstrd"]);

                    goto lproc;
                }
                else
                {
                    MyClass.ShowToast(Localization.Instance["ref_add_err"]);
                    goto lproc;
                }
            }
            catch
            {
                MyClass.ShowToast(Localization.Instance["ref_add_err"]);

                goto lproc;
            }
        // Shared exit for every outcome once validation has passed; it puts the panels back in
        // their normal state.
        lproc:;

            this.ai1.IsVisible = false;
            this.part_view.IsVisible = true;
            this.part_add.IsVisible = this.part_view.IsVisible;
        }
        /// <summary>
        /// On a tap on a row's start label, the label's first gesture recognizer carries the row
        /// number in CommandParameter. That number is parsed, checked to be at least 1 and turned
        /// into a 0-based index into davars. The flag is flipped in davars before UpdateDavar sends
        /// all five flags. Any exception, such as a cast failure or a number past the end of the
        /// list, is swallowed silently.
        /// </summary>
        async void lblbStart_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }
                int MyIndex = 0;
                TapGestureRecognizer labelTapped = (TapGestureRecognizer)((Label)sender).GestureRecognizers[0];
                if (labelTapped == null)
                {
                    return;
                }
                string MyIndexStr = labelTapped.CommandParameter.ToString();
                if (String.IsNullOrEmpty(MyIndexStr))
                {
                    return;
                }
                else
                {
                    MyIndex = int.Parse(MyIndexStr);
                }
                if (MyIndex < 1)
                {
                    return;
                }
                MyIndex--;

                if (davars[MyIndex].f_startrace == 1)
                {
                    davars[MyIndex].f_startrace = 0;
                }
                else
                {
                    davars[MyIndex].f_startrace = 1;
                }
                await UpdateDavar(MyIndex);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Same steps as lblbStart_Tapped, flipping f_endrace instead.
        /// </summary>
        async void lblbEnd_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }
                int MyIndex = 0;
                TapGestureRecognizer labelTapped = (TapGestureRecognizer)((Label)sender).GestureRecognizers[0];
                if (labelTapped == null)
                {
                    return;
                }
                string MyIndexStr = labelTapped.CommandParameter.ToString();
                if (String.IsNullOrEmpty(MyIndexStr))
                {
                    return;
                }
                else
                {
                    MyIndex = int.Parse(MyIndexStr);
                }
                if (MyIndex < 1)
                {
                    return;
                }
                MyIndex--;

                if (davars[MyIndex].f_endrace == 1)
                {
                    davars[MyIndex].f_endrace = 0;
                }
                else
                {
                    davars[MyIndex].f_endrace = 1;
                }

                await UpdateDavar(MyIndex);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Same steps as lblbStart_Tapped, flipping f_davarserial instead.
        /// </summary>
        async void lblbSerial_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }
                int MyIndex = 0;
                TapGestureRecognizer labelTapped = (TapGestureRecognizer)((Label)sender).GestureRecognizers[0];
                if (labelTapped == null)
                {
                    return;
                }
                string MyIndexStr = labelTapped.CommandParameter.ToString();
                if (String.IsNullOrEmpty(MyIndexStr))
                {
                    return;
                }
                else
                {
                    MyIndex = int.Parse(MyIndexStr);
                }
                if (MyIndex < 1)
                {
                    return;
                }
                MyIndex--;

                if (davars[MyIndex].f_davarserial == 1)
                {
                    davars[MyIndex].f_davarserial = 0;
                }
                else
                {
                    davars[MyIndex].f_davarserial = 1;
                }

                await UpdateDavar(MyIndex);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Same steps as lblbStart_Tapped, flipping f_davarhamrah instead.
        /// </summary>
        async void lblbHamrah_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }
                int MyIndex = 0;
                TapGestureRecognizer labelTapped = (TapGestureRecognizer)((Label)sender).GestureRecognizers[0];
                if (labelTapped == null)
                {
                    return;
                }
                string MyIndexStr = labelTapped.CommandParameter.ToString();
                if (String.IsNullOrEmpty(MyIndexStr))
                {
                    return;
                }
                else
                {
                    MyIndex = int.Parse(MyIndexStr);
                }
                if (MyIndex < 1)
                {
                    return;
                }
                MyIndex--;

                if (davars[MyIndex].f_davarhamrah == 1)
                {
                    davars[MyIndex].f_davarhamrah = 0;
                }
                else
                {
                    davars[MyIndex].f_davarhamrah = 1;
                }

                await UpdateDavar(MyIndex);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Same steps as lblbStart_Tapped, flipping f_davarnazer instead.
        /// </summary>
        async void lblbNazer_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }
                int MyIndex = 0;
                TapGestureRecognizer labelTapped = (TapGestureRecognizer)((Label)sender).GestureRecognizers[0];
                if (labelTapped == null)
                {
                    return;
                }
                string MyIndexStr = labelTapped.CommandParameter.ToString();
                if (String.IsNullOrEmpty(MyIndexStr))
                {
                    return;
                }
                else
                {
                    MyIndex = int.Parse(MyIndexStr);
                }
                if (MyIndex < 1)
                {
                    return;
                }
                MyIndex--;

                if (davars[MyIndex].f_davarnazer == 1)
                {
                    davars[MyIndex].f_davarnazer = 0;
                }
                else
                {
                    davars[MyIndex].f_davarnazer = 1;
                }

                await UpdateDavar(MyIndex);
            }
            catch
            {

            }
        }
        //UpdateDavar
        async Task<int> UpdateDavar(int iiID)
        {
            // iiID is a 0-based position in davars, not a record id. The request sends that
            // entry's f_id with all five flags as davars currently holds them, so each edit
            // carries the full set.
            if (MyClass.INTERNET() == false)
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return default;
            }

            this.ai1.IsVisible = true;
            this.part_view.IsVisible = false;
            this.part_add.IsVisible = this.part_view.IsVisible;

            try
            {
                Req r = new Req()
                {
                    req = "admindavaredit",
                    v0 = davars[iiID].f_id.ToString(),
                    v1 = davars[iiID].f_startrace.ToString(),
                    v2 = davars[iiID].f_endrace.ToString(),
                    v3 = davars[iiID].f_davarserial.ToString(),
                    v4 = davars[iiID].f_davarhamrah.ToString(),
                    v5 = davars[iiID].f_davarnazer.ToString()
                };
                string aa = await MyClass.SendRequestPostAsync(r);
                if (MyClass.vbStartsWith(aa, App.ErrorOfSendRequest))
                {
                    MyClass.ShowToast(Localization.Instance["server_con_err"]);

                    goto lproc;
                }
                // Colors are recomputed and the view reassigned only after a reply starting with
                // "edit,true".
                if (MyClass.vbStartsWith(aa, "edit,true"))
                {
                    MyClass.ShowToast(Localization.Instance["ref_edt_ok"]);
                    if (davars[iiID].f_startrace == 1)
                    {
                        davars[iiID].colorstart = "Blue";
                    }
                    else
                    {
                        davars[iiID].colorstart = "Gray";
                    }
                    if (davars[iiID].f_endrace == 1)
                    {
                        davars[iiID].colorend = "Blue";
                    }
                    else
                    {
                        davars[iiID].colorend = "Gray";
                    }
                    if (davars[iiID].f_davarserial == 1)
                    {
                        davars[iiID].colorserial = "Blue";
                    }
                    else
                    {
                        davars[iiID].colorserial = "Gray";
                    }
                    if (davars[iiID].f_davarhamrah == 1)
                    {
                        davars[iiID].colorhamrah = "Blue";
                    }
                    else
                    {
                        davars[iiID].colorhamrah = "Gray";
                    }
                    if (davars[iiID].f_davarnazer == 1)
                    {
                        davars[iiID].colornazer = "Blue";
                    }
                    else
                    {
                        davars[iiID].colornazer = "Gray";
                    }

                    // A new list copy is assigned so clv1 rebinds and shows the recomputed colors.
                    clv1.ItemsSource = davars.ToList();

                    goto lproc;
                }
                else
                {
                    MyClass.ShowToast(Localization.Instance["ref_edt_err"]);

                    goto lproc;
                }
            }
            catch
            {
                MyClass.ShowToast(Localization.Instance["ref_edt_err"]);

                goto lproc;
            }
        lproc:;

            this.ai1.IsVisible = false;
            this.part_view.IsVisible = true;
            this.part_add.IsVisible = this.part_view.IsVisible;


            return default;
        }
        //remove davar
        async void lblbDel_Tapped(System.Object sender, System.EventArgs e)
        {
            // The connection is checked before the tapped row is read. As in the toggle handlers,
            // the row number from CommandParameter is 1-based.
            if (MyClass.INTERNET() == false)
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            try
            {
                if (sender == null)
                {
                    return;
                }
                int MyIndex = 0;
                TapGestureRecognizer labelTapped = (TapGestureRecognizer)((Label)sender).GestureRecognizers[0];
                if (labelTapped == null)
                {
                    return;
                }
                string MyIndexStr = labelTapped.CommandParameter.ToString();
                if (String.IsNullOrEmpty(MyIndexStr))
                {
                    return;
                }
                else
                {
                    MyIndex = int.Parse(MyIndexStr);
                }
                if (MyIndex < 1)
                {
                    return;
                }
                MyIndex--;

                // The confirmation shows the entry's f_davartell and f_davarname on separate
                // lines. Answering no returns before the busy indicator appears, so nothing needs
                // restoring.
                bool ss = await this.DisplayAlert(Localization.Instance["rem_ref"],
                    Localization.Instance["q_rem_ref"] + Environment.NewLine
                    + davars[MyIndex].f_davartell + Environment.NewLine
                    + davars[MyIndex].f_davarname,
                    Localization.Instance["yes"], Localization.Instance["no"]);

                if (ss == false)
                {
                    return;
                }

                this.ai1.IsVisible = true;
                this.part_view.IsVisible = false;
                this.part_add.IsVisible = this.part_view.IsVisible;

                Req r = new Req()
                {
                    req = "admindavardel",
                    v0 = (davars[MyIndex].f_id).ToString()
                };
                string aa = await MyClass.SendRequestPostAsync(r);
                if (MyClass.vbStartsWith(aa, App.ErrorOfSendRequest))
                {
                    MyClass.ShowToast(Localization.Instance["server_con_err"]);

                    goto lproc;
                }
                // Only a reply starting with "del,true" counts as success. It triggers a full
                // race-list reload, which renumbers the remaining rows from 1.
                if (MyClass.vbStartsWith(aa, "del,true"))
                {
                    MyClass.ShowToast(Localization.Instance["rem_ref_ok"]);
                    await ShowRaceDavarList();

                    goto lproc;
                }
                else
                {
                    MyClass.ShowToast(Localization.Instance["rem_ref_err"]);

                    goto lproc;
                }
            }
            catch
            {
                MyClass.ShowToast(Localization.Instance["rem_ref_err"]);

                goto lproc;
            }
        lproc:;

            this.ai1.IsVisible = false;
            this.part_view.IsVisible = true;
            this.part_add.IsVisible = this.part_view.IsVisible;
        }
        //GetClubDavarList
        async Task<int> GetClubDavarList()
        {
            // txtMobile is cleared on every call, even before the connection check. For this
            // reason pikDavar_PropertyChanged saves and restores the text around its call.
            this.txtMobile.Text = "";
            if (MyClass.INTERNET() == false)
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return default;
            }

            this.ai1.IsVisible = true;
            this.part_view.IsVisible = false;
            this.part_add.IsVisible = this.part_view.IsVisible;

            try
            {
                // The race view is emptied here as well, which is why each caller loads the race
                // list afterwards.
                this.clv1.ItemsSource = null;

                Req r = new Req()
                {
                    req = "adminclubdavars"
                };

                // Unlike adminracedavars, this request sends no race id.
                string aa = await MyClass.SendRequestPostAsync(r);
                if (MyClass.vbStartsWith(aa, App.ErrorOfSendRequest))
                {
                    MyClass.ShowToast(Localization.Instance["get_clb_refs_err"]);

                    goto lproc;
                }

                // Uses the same ten-character threshold as the race list. A short reply leaves
                // davars2 and the picker unchanged and shows clb_ref_not_ext.
                if (MyClass.vbLength(aa) > 10)
                {
                    davars2 = JsonSerializer.Deserialize<List<DavarType>>(aa);

                    for (int i = 0; i < davars2.Count; i++)
                    {
                        // name_tell, such as "Name (09123456789)", is the text the picker displays
                        // through ItemDisplayBinding.
                        davars2[i].name_tell = davars2[i].f_davarname + " (" + davars2[i].f_davartell + ")";
                    }

                    pikDavar.ItemsSource = davars2;
                    pikDavar.ItemDisplayBinding = new Binding("name_tell");

                    goto lproc;
                }
                else
                {
                    MyClass.ShowToast(Localization.Instance["clb_ref_not_ext"]);
                    goto lproc;
                }
            }
            catch
            {
                MyClass.ShowToast(Localization.Instance["get_clb_refs_err"]);

                goto lproc;
            }
        lproc:;

            this.ai1.IsVisible = false;
            this.part_view.IsVisible = true;
            this.part_add.IsVisible = this.part_view.IsVisible;

            return default;
        }

        async void pikDavar_PropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Acts only when IsFocused has changed and the picker now has focus, so focus loss and
            // other property changes are ignored. Each time the picker gains focus, both lists are
            // refreshed and the typed mobile is put back after GetClubDavarList clears it.
            if (e.PropertyName != VisualElement.IsFocusedProperty.PropertyName || !pikDavar.IsFocused) return;
            string typedMobile = this.txtMobile.Text;
            await GetClubDavarList();
            this.txtMobile.Text = typedMobile;
            await ShowRaceDavarList();
        }

        async void lblLoadDavarTap_Tapped(System.Object sender, System.EventArgs e)
        {
            // Manual reload of both lists in the required order: club list, then race list.
            await GetClubDavarList();
            await ShowRaceDavarList();
        }

        void buttonStart_Clicked(System.Object sender, System.EventArgs e)
        {
            // The five duty buttons only flip their own color here. Nothing is sent until an add
            // succeeds and SetDavarDuties reads them.
            ToggleDuty(buttonStart);
        }

        void buttonEnd_Clicked(System.Object sender, System.EventArgs e)
        {
            ToggleDuty(buttonEnd);
        }

        void buttonSerial_Clicked(System.Object sender, System.EventArgs e)
        {
            ToggleDuty(buttonSerial);
        }

        void buttonHamrah_Clicked(System.Object sender, System.EventArgs e)
        {
            ToggleDuty(buttonHamrah);
        }

        void buttonNazer_Clicked(System.Object sender, System.EventArgs e)
        {
            ToggleDuty(buttonNazer);
        }

        /// <summary>
        /// The button's background color is its on/off state. Blue switches to Gray, and any other
        /// color switches to Blue.
        /// </summary>
        void ToggleDuty(Button iiButton)
        {
            if (iiButton.BackgroundColor == Color.Blue)
            {
                iiButton.BackgroundColor = Color.Gray;
            }
            else
            {
                iiButton.BackgroundColor = Color.Blue;
            }
        }

        /// <summary>
        /// Reads that state back as a flag: 1 for Blue, 0 for any other color.
        /// </summary>
        int DutyFlag(Button iiButton)
        {
            if (iiButton.BackgroundColor == Color.Blue)
            {
                return 1;
            }
            return 0;
        }
        //SetDavarDuties
        async Task<int> SetDavarDuties(int iiDavarID, string iiMobile)
        {
            // Returns quietly if no race list has been loaded yet.
            if (davars == null)
            {
                return default;
            }

            for (int i = 0; i < davars.Count; i++)
            {
                // Picks the first entry whose f_davarid equals the picked davar's id, or whose
                // f_davartell equals the typed mobile. The loop stops after that entry whether or
                // not anything changed.
                if (davars[i].f_davarid == iiDavarID || davars[i].f_davartell == iiMobile)
                {
                    // An edit is sent only if at least one of the five button flags differs from
                    // the entry; if all match, no request is made.
                    if (davars[i].f_startrace != DutyFlag(buttonStart)
                        || davars[i].f_endrace != DutyFlag(buttonEnd)
                        || davars[i].f_davarserial != DutyFlag(buttonSerial)
                        || davars[i].f_davarhamrah != DutyFlag(buttonHamrah)
                        || davars[i].f_davarnazer != DutyFlag(buttonNazer))
                    {
                        davars[i].f_startrace = DutyFlag(buttonStart);
                        davars[i].f_endrace = DutyFlag(buttonEnd);
                        davars[i].f_davarserial = DutyFlag(buttonSerial);
                        davars[i].f_davarhamrah = DutyFlag(buttonHamrah);
                        davars[i].f_davarnazer = DutyFlag(buttonNazer);
                        // UpdateDavar shows its own busy indicator and toasts. It receives i, the
                        // entry's position in davars, which is the index it expects.
                        await UpdateDavar(i);
                    }
                    break;
                }
            }

            return default;
        }
    }
}

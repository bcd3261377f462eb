/*
 * An admin screen that lists, adds and removes "davar" records held on a server, open only to a
 * logged-in user whose roleid is "2". Each time the page appears it loads the list through
 * ShowDavarList. That method deserializes the JSON reply into the davars field, numbers each row
 * from 1, copies shared layout values into every item and binds the result to clv1. The add and
 * delete handlers post their own requests and reload the list on success. Delete finds its record
 * by turning the tapped row's number back into an index into davars, so davars must match what
 * clv1 shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using MELVOTIX.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminEditDavar : ContentPage
    {
        private bool isfirsttime = true;
        /// <summary>
        /// Holds the most recently loaded list. The delete handler reads it by row number minus
        /// one, so it is only replaced by a successful load.
        /// </summary>
        private List<DavarType> davars;
        /// <summary>
        /// These layout values are computed once per page and copied into every row item, so the
        /// item template can bind to them per row.
        /// </summary>
        private int fontsize = MyClass.DSFont(2.19);
        private int height1 = MyClass.DSW(12);
        private int widthax = MyClass.DSW(13);
        private int width1 = MyClass.DSW(12);
        private int width2 = MyClass.DSW(87);
        private Thickness margin1 = new Thickness() { Top = -MyClass.DSW(2) };
        private Thickness padding1 = new Thickness() { Top = MyClass.DSW(0.5), Left = MyClass.DSW(1.0), Bottom = MyClass.DSW(0.5), Right = MyClass.DSW(1.0) };
        private int frameedge = MyClass.DSW(6);
        private Thickness framemargin = new Thickness() { Left = MyClass.DSW(0.5), Right = MyClass.DSW(0.5) };

        public AdminEditDavar()
        {
            InitializeComponent();
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            var mg1w = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -mg1w, Left = mg1w, Right = mg1w };
            lblTitle.WidthRequest = MyClass.DSW(100);
            lblMobile.FontSize = MyClass.DSFont(2.5);
            lblMobile.WidthRequest = MyClass.DSW(43);
            txtMobile.FontSize = MyClass.DSFont(2.5);
            txtMobile.WidthRequest = MyClass.DSW(55);
            buttonAdd.CornerRadius = MyClass.DSW(2);
            buttonAdd.FontSize = MyClass.DSFont(2.5);
            slSpace.HeightRequest = MyClass.DSW(10);
        }
        /// <summary>
        /// Shows the list panels again and repeats the load. ShowDavarList then sets the final
        /// visibility for whichever outcome it reaches.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            part_view.IsVisible = true;
            part_add.IsVisible = part_view.IsVisible;
            part_retry.IsVisible = false;
            await ShowDavarList();
        }
        /// <summary>
        /// Runs on every appearance, so the list is reloaded each time, including after returning
        /// from the Login page. Users who are not logged in get the Login modal, and logged-in
        /// users of another role get the modal popped. In both cases the method returns before
        /// base.OnAppearing and before any load.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            else if (App.UserData.roleid != "2")
            {
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }
            base.OnAppearing();
            await ShowDavarList();
            if (!isfirsttime) { return; }
            isfirsttime = false;
        }
        /// <summary>
        /// Every path returns 0, so callers only await completion and never branch on the value.
        /// </summary>
        private async System.Threading.Tasks.Task<int> ShowDavarList()
        {
            // With no connection it returns before any visibility change, so whatever was on
            // screen stays.
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return 0;
            }
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            part_add.IsVisible = part_view.IsVisible;
            try
            {
                // The source is cleared before the request so old rows are not shown while loading
                // or after a failure.
                clv1.ItemsSource = null;
                var re = await MyClass.SendRequestPostAsync(new Req() { req = "adminclubdavars" });
                if (MyClass.vbStartsWith(re, App.ErrorOfSendRequest))
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_add.IsVisible = part_view.IsVisible;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"];
                    return 0;
                }
                else if (MyClass.vbLength(re) > 10)
                {
                    // A reply that is not a valid list throws here and ends in the catch, which
                    // shows get_ref_err.
                    davars = JsonSerializer.Deserialize<List<DavarType>>(re);
                    part_view.IsVisible = true;
                    part_add.IsVisible = part_view.IsVisible;
                    for (int i = 0; i < davars.Count; i++)
                    {
                        // Row ids start at 1: the first item gets 1 and the third gets 3. The
                        // delete handler subtracts 1 to get back the index, so id 3 maps to
                        // davars[2].
                        davars[i].id = i + 1;
                        davars[i].fontsize = fontsize;
                        davars[i].height1 = height1;
                        davars[i].width1 = width1;
                        davars[i].width2 = width2;
                        davars[i].margin1 = margin1;
                        davars[i].padding1 = padding1;
                        davars[i].frameedge = frameedge;
                        davars[i].framemargin = framemargin;
                        davars[i].widthax = widthax;
                        // Any image that is empty or lacks ".jpg" (checked in lower case) falls
                        // back to xprofile.png. For example, "Face.JPG" is kept and "face.png" is
                        // replaced.
                        if (string.IsNullOrEmpty(davars[i].img))
                        {
                            davars[i].img = "xprofile.png";
                        }
                        else
                        {
                            if (!davars[i].img.ToLower().Contains(".jpg"))
                            {
                                davars[i].img = "xprofile.png";
                            }
                        }
                    }
                    // ToList gives the view its own list object; the items inside are the same
                    // objects as in davars.
                    clv1.ItemsSource = davars.ToList();
                }
                else
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_add.IsVisible = part_view.IsVisible;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["ref_not_fnd"];
                    return 0;
                }
            }
            catch
            {
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                part_add.IsVisible = part_view.IsVisible;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_ref_err"];
                return 0;
            }
            // Only the successful parse path reaches here; each failure path has already returned
            // with the retry panel shown.
            part_retry.IsVisible = false;
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            part_add.IsVisible = part_view.IsVisible;
            return 0;
        }
        private async void buttonAdd_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            // The number must be non-empty, exactly 10 or 11 characters long and start with "09".
            // "09123456789" passes. "9123456789" has 10 characters but fails the prefix check.
            if (MyClass.vbLength(txtMobile.Text) == 0)
            {
                MyClass.ShowToast(Localization.Instance["input_tell"]);
                return;
            }
            else if (MyClass.vbLength(txtMobile.Text) != 11 && MyClass.vbLength(txtMobile.Text) != 10)
            {
                MyClass.ShowToast(Localization.Instance["tell_11_dig"]);
                return;
            }
            else if (!MyClass.vbStartsWith(txtMobile.Text, "09"))
            {
                MyClass.ShowToast(Localization.Instance["bad_tell"]);
                return;
            }
            // The form is hidden while the request runs. The lines at the end of this method show
            // it again after every outcome, including exceptions.
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            part_add.IsVisible = part_view.IsVisible;
            try
            {
                var re = await MyClass.SendRequestPostAsync(new Req() { req = "adminclubdavaradd", v0 = txtMobile.Text });
                if (MyClass.vbStartsWith(re, App.ErrorOfSendRequest))
                {
                    MyClass.ShowToast(Localization.Instance["server_con_err"]);
                }
                else if (MyClass.vbStartsWith(re, "add,true"))
                {
                    txtMobile.Text = "";
                    MyClass.ShowToast(Localization.Instance["add_ref_ok"]);
                    await ShowDavarList();
                }
                else if (MyClass.vbStartsWith(re, "add,exist"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["exist_ref_tel"], Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(re, "add,notfound"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["not_ext_ref_by_tel"], Localization.Instance["ok"]);
                }
                else
                {
                    MyClass.ShowToast(Localization.Instance["add_ref_err"]);
                }
            }
            catch
            {
                MyClass.ShowToast(Localization.Instance["add_ref_err"]);
            }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            part_add.IsVisible = part_view.IsVisible;
        }
        private async void lblbDel_Tapped(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            try
            {
                // The row number comes from the CommandParameter of the tapped Label's first
                // gesture recognizer. A sender that is not a Label, or a recognizer of another
                // type, throws on the cast and ends in the rem_ref_err toast.
                if (sender == null) { return; }
                var ddd = (TapGestureRecognizer)((Label)sender).GestureRecognizers[0];
                if (ddd == null) { return; }
                var mmm = ddd.CommandParameter.ToString();
                if (string.IsNullOrEmpty(mmm)) { return; }
                var ssID = int.Parse(mmm);
                // Numbers below 1 are ignored. A number past the end of davars throws on the index
                // and is caught like other failures.
                if (ssID < 1) { return; }
                ssID--;
                // The prompt shows the record's phone and name. Answering no returns before the
                // form is hidden, so nothing needs restoring.
                if (!await DisplayAlert(Localization.Instance["rem_ref"], Localization.Instance["q_rem_ref"] + Environment.NewLine + davars[ssID].f_davartell + Environment.NewLine + davars[ssID].f_davarname, Localization.Instance["yes"], Localization.Instance["no"]))
                {
                    return;
                }
                ai1.IsVisible = true;
                part_view.IsVisible = false;
                part_add.IsVisible = part_view.IsVisible;
                // The server receives the record's own f_id, not the on-screen row number.
                var re = await MyClass.SendRequestPostAsync(new Req() { req = "adminclubdavardel", v0 = davars[ssID].f_id.ToString() });
                if (MyClass.vbStartsWith(re, App.ErrorOfSendRequest))
                {
                    MyClass.ShowToast(Localization.Instance["server_con_err"]);
                }
                else if (MyClass.vbStartsWith(re, "del,true"))
                {
                    MyClass.ShowToast(Localization.Instance["rem_ref_ok"]);
                    await ShowDavarList();
                }
                else
                {
                    MyClass.ShowToast(Localization.Instance["rem_ref_err"]);
                }
            }
            catch
            {
                MyClass.ShowToast(Localization.Instance["rem_ref_err"]);
            }
            // This restore runs after every outcome that gets past the early returns, even when
            // ShowDavarList has already set the panels.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            part_add.IsVisible = part_view.IsVisible;
        }
    }
}

/*
 * Code-behind for a page that lets an admin review requests belonging to App.selectedmajma4admin
 * and accept or decline each one. OnAppearing checks login, role and payment state, then calls
 * ShowMajmaReqList, which posts "adminmajmareqlist", deserializes the JSON into rmajmas, stamps
 * each item with layout values and a 1-based iid, and binds the result to clv1. The YES and NO
 * handlers turn a button's CommandParameter into an index into rmajmas, post the decision for that
 * request's id, and reload the list when the reply starts with "accept,true". Progress and results
 * are shown only by toggling ai1, part_view and part_retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;
namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminReqListMajma : ContentPage
    {
        /// <summary>
        /// Shared between the loader and both button handlers, which index it with CommandParameter
        /// minus 1, so it must keep the same order as the list bound to clv1.
        /// </summary>
        List<MajmaReqType> rmajmas;
        bool isfirsttime = true;
        
        /// <summary>
        /// Computed once per page instance from MyClass.DSW and DSFont, then copied onto every
        /// loaded item so the item template can bind to them.
        /// </summary>
        int fontsize0 = MyClass.DSW(4.5);
        int fontsize = MyClass.DSFont(2.19);
        int btnheight = MyClass.DSW(10);
        int width1 = MyClass.DSW(12);
        int width2 = MyClass.DSW(86);
        int btnwidth = MyClass.DSW(47);
        /// <summary>
        /// Negative top margins pull the element up into the space of the one above it.
        /// </summary>
        Thickness margin1 = new Thickness() { Top = -MyClass.DSW(1.5) };
        Thickness margin2 = new Thickness() { Top = -MyClass.DSW(2) };
        int frameedge = MyClass.DSW(3);
        Thickness framemargin = new Thickness() { Left = MyClass.DSW(0.5), Right = MyClass.DSW(1), Top = MyClass.DSW(0.5), Bottom = MyClass.DSW(0.5) };
        Thickness textmargin = new Thickness() { Top = -MyClass.DSW(2.5) };
        public AdminReqListMajma()
        {
            InitializeComponent();
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int i = MyClass.DSW(1);
            // The same value i gives a negative bottom margin and equal left and right insets.
            lblTitle.Margin = new Thickness() { Bottom = -i, Left = i, Right = i };
            lblTitle.WidthRequest = MyClass.DSW(100);

        }
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // part_retry is hidden before reloading; ShowMajmaReqList shows it again on any
            // failure.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowMajmaReqList();
        }
        private async Task<int> ShowMajmaReqList()
        {
            // Every path in this method returns 0, so callers learn the outcome only from which
            // panels end up visible.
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
                // Cleared before the request so old rows do not stay on screen while the new list
                // loads.
                clv1.ItemsSource = null;
                string str0 = await MyClass.SendRequestPostAsync(new Req { req = "adminmajmareqlist", v0 = App.selectedmajma4admin.id.ToString() });
                // A reply starting with App.ErrorOfSendRequest marks a failed send rather than
                // server data.
                if (MyClass.vbStartsWith(str0, App.ErrorOfSendRequest))
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"];
                    return 0;
                }
                // Replies of 10 characters or fewer count as "no requests"; for example "[]" has
                // length 2 and falls through to the req_not_fnd message.
                if (MyClass.vbLength(str0) > 10)
                {
                    rmajmas = JsonSerializer.Deserialize<List<MajmaReqType>>(str0);
                    part_view.IsVisible = true;
                    if (rmajmas.Count > 0) { part_retry.IsVisible = false; }
                    for (int i = 0; i < rmajmas.Count; i++)
                    {
                        // iid is 1-based to match the handlers, which subtract 1: the third
                        // request gets iid 3 and maps back to rmajmas[2].
                        rmajmas[i].iid = i + 1;
                        rmajmas[i].fontsize0 = fontsize0;
                        rmajmas[i].fontsize = fontsize;
                        rmajmas[i].btnheight = btnheight;
                        rmajmas[i].width1 = width1;
                        rmajmas[i].width2 = width2;
                        rmajmas[i].margin1 = margin1;
                        rmajmas[i].margin2 = margin2;
                        rmajmas[i].frameedge = frameedge;
                        rmajmas[i].framemargin = framemargin;
                        rmajmas[i].textmargin = textmargin;
                        rmajmas[i].btnwidth = btnwidth;
                        // The accept code picks the label and its color: 0 unknown in black, 1
                        // accepted in green, 2 declined in red, any other value a generic status
                        // in gray.
                        if (rmajmas[i].accept == 0)
                        {
                            rmajmas[i].color1 = "Black";
                            rmajmas[i].strvaziat = Localization.Instance["unknow"];
                        }
                        else if (rmajmas[i].accept == 1)
                        {
                            rmajmas[i].color1 = "Green";
                            rmajmas[i].strvaziat = Localization.Instance["accepted"];
                        }
                        else if (rmajmas[i].accept == 2)
                        {
                            rmajmas[i].color1 = "Red";
                            rmajmas[i].strvaziat = Localization.Instance["declined"];
                        }
                        else
                        {
                            rmajmas[i].color1 = "Gray";
                            rmajmas[i].strvaziat = Localization.Instance["status"];
                        }
                    }
                    // ToList hands the view a new list instance holding the same item objects as
                    // rmajmas.
                    clv1.ItemsSource = rmajmas.ToList();
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    return 0;
                }
                // Reached only when the reply is short enough to mean no requests were returned.
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["req_not_fnd"];
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception here, such as a reply that is not valid JSON for
                // List<MajmaReqType>, ends in the get_req_err retry message.
                System.Console.WriteLine(ex.Message);
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_req_err"];
                return 0;
            }
        }
        /// <summary>
        /// Runs every time the page appears, so the list is reloaded on each return to it. The
        /// checks run in order: login, then role "2", then App.Paid equal to 0, then any other
        /// value except 1; each failure leaves the page before base.OnAppearing runs.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            { await Navigation.PushModalAsync(new Login(), App.animationTF); return; }
            if (App.UserData.roleid != "2")
            { await Navigation.PopModalAsync(App.animationTF); return; }
            if (App.Paid == 0)
            { await DisplayAlert(Localization.Instance["rech_alert"], Localization.Instance["t_rech_alert_text"] + Environment.NewLine + "09000000000", Localization.Instance["return"]); Application.Current.MainPage = new MainPage(); return; }
            if (App.Paid != 1)
            { await DisplayAlert(Localization.Instance["rech_alert"], Localization.Instance["tt_rech_alert_text_2"], Localization.Instance["return"]); Application.Current.MainPage = new MainPage(); return; }
            base.OnAppearing();
            await ShowMajmaReqList();
            // The list has already loaded above, so this flag affects only the final part_view
            // assignment, which happens once per instance.
            if (!(isfirsttime)) { return; }
            isfirsttime = false;
            part_view.IsVisible = true;
        }
        /// <summary>
        /// Declines a request by posting "majmareqaccept0" with the id of the selected item.
        /// </summary>
        private async void ButtonNO_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }
            try
            {
                // The button's CommandParameter holds a 1-based position in rmajmas.
                object obj = (sender as Button)?.CommandParameter;
                if (obj != null)
                {
                    int vi = int.Parse(obj.ToString());
                    // Returning here skips the restore lines, which is harmless because nothing
                    // has been hidden yet.
                    if (vi < 1) { return; }
                    vi -= 1;
                    ai1.IsVisible = true;
                    part_view.IsVisible = false;
                    string str0 = await MyClass.SendRequestPostAsync(new Req { req = "majmareqaccept0", v0 = rmajmas[vi].id.ToString() });
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    if (MyClass.vbStartsWith(str0, App.ErrorOfSendRequest))
                    {
                        MyClass.ShowToast(Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                    }
                    else if (MyClass.vbStartsWith(str0, "accept,true"))
                    {
                        MyClass.ShowToast(Localization.Instance["reject_ok"]);
                        // The list is cleared before reloading so indexes read from the old rows
                        // cannot be used against the new rmajmas.
                        clv1.ItemsSource = null;
                        await ShowMajmaReqList();
                    }
                    else
                    {
                        MyClass.ShowToast(Localization.Instance["reject_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                    }
                }
            }
            catch { }
            // Runs after both success and a caught exception, so the spinner never stays visible
            // once the handler ends.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
        /// <summary>
        /// Same flow as ButtonNO_Clicked, but posts "majmareqaccept1" to accept the selected
        /// request.
        /// </summary>
        private async void ButtonYES_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }
            try
            {
                object obj = (sender as Button)?.CommandParameter;
                if (obj != null)
                {
                    // Parsing and indexing follow the same rules as the decline handler:
                    // non-numeric or out-of-range values throw and are absorbed by the empty
                    // catch.
                    int vi = int.Parse(obj.ToString());
                    if (vi < 1) { return; }
                    vi -= 1;
                    ai1.IsVisible = true;
                    part_view.IsVisible = false;
                    string str0 = await MyClass.SendRequestPostAsync(new Req { req = "majmareqaccept1", v0 = rmajmas[vi].id.ToString() });
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    if (MyClass.vbStartsWith(str0, App.ErrorOfSendRequest))
                    { MyClass.ShowToast(Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"]); }
                    else if (MyClass.vbStartsWith(str0, "accept,true"))
                    {
                        MyClass.ShowToast(Localization.Instance["accet_req_ok"]);
                        // The reload rebuilds rmajmas, so this request's new accept code and color
                        // appear in the list.
                        clv1.ItemsSource = null;
                        await ShowMajmaReqList();
                    }
                    else
                    {
                        MyClass.ShowToast(Localization.Instance["accet_req_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                    }
                }
            }
            catch { }
            // Restores the view after any outcome, including an absorbed exception.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
    }
}

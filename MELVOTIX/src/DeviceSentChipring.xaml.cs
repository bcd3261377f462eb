/*
 * Loads, for the selected race, the list that the server returns for the "devicesentchip" request
 * and shows it in a list view. OnAppearing sends a user who is not logged in to the Login page and
 * closes the top modal page for any role other than "2"; otherwise it calls ShowChipringList,
 * which the retry button also calls. ShowChipringList switches among the spinner (ai1), the list
 * area (part_view) and the retry panel (part_retry). Before binding, it copies shared layout sizes
 * onto every item and sets color names from its flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using MELVOTIX.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class DeviceSentChipring : ContentPage
    {
        /// <summary>
        /// davars keeps the last list from the server after ShowChipringList has set layout and
        /// color values on each item.
        /// </summary>
        List<DavarType> davars, davars2;
        bool isfirsttime = true;
        /// <summary>
        /// Sizes are computed once per page instance and copied onto every item, so the item
        /// template binds to them per item.
        /// </summary>
        int fontsize = MyClass.DSFont(2.19);

        int height1 = MyClass.DSW(12);
        int widthax = MyClass.DSW(13);
        int width1 = MyClass.DSW(12);
        int width2 = MyClass.DSW(87);
        /// <summary>
        /// Negative top offset of 2 DSW units, assigned to each item's margin1.
        /// </summary>
        Thickness margin1 = new Thickness { Top = -MyClass.DSW(2) };
        Thickness padding1 = new Thickness { Top = MyClass.DSW(.5), Left = MyClass.DSW(1), Bottom = MyClass.DSW(.5), Right = MyClass.DSW(1) };

        int frameedge = MyClass.DSW(6);
        Thickness framemargin = new Thickness { Left = 1, Right = 1, Top = 1, Bottom = 1 };

        public DeviceSentChipring()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int m = MyClass.DSW(1);
            lblTitle.Margin = new Thickness { Bottom = -m, Left = m, Right = m };
            lblTitle.WidthRequest = MyClass.DSW(100);
            // The title joins the localized caption with the device in App.selected_device.
            lblTitle.Text = Localization.Instance["dev_snt_chp"] + " " + App.selected_device;

            slSpace.HeightRequest = MyClass.DSW(10);
        }
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // These flags are set before the reload, but ShowChipringList hides part_view again
            // while it is loading.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowChipringList();
        }
        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                // Returns before base.OnAppearing, so no loading happens until the page appears
                // again after login.
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            else if (App.UserData.roleid != "2")
            {
                // A logged-in user whose roleid is not "2" gets the top modal page popped.
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }
            base.OnAppearing();
            // Runs on every appearance; the isfirsttime check below comes after the load, so it
            // does not limit loading.
            await ShowChipringList();
            if (!isfirsttime) { return; }
            isfirsttime = false;
        }
        /// <summary>
        /// Returns 0 on every path, so callers learn the outcome only from which panels are
        /// visible.
        /// </summary>
        async Task<int> ShowChipringList()
        {

            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                // When offline, only a toast is shown and no panel visibility changes.
                return 0;
            }
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            try
            {
                // Clears the list first so that old rows are not shown if the request fails.
                clv1.ItemsSource = null;
                Req req = new Req
                {
                    req = "devicesentchip",
                    v0 = App.selectedrace4online.id.ToString()
                };
                string res = await MyClass.SendRequestPostAsync(req);
                if (MyClass.vbStartsWith(res, App.ErrorOfSendRequest))
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"];
                    return 0;
                }
                // A response whose vbLength is 10 or less, such as "[]", leads to the "not found"
                // message.
                if (MyClass.vbLength(res) > 10)
                {
                    davars = JsonSerializer.Deserialize<List<DavarType>>(res);
                    part_view.IsVisible = true;
                    for (int i = 0; i < davars.Count; i++)
                    {
                        // The id is the 1-based position, so the third item gets 3.
                        davars[i].id = i + 1;
                        davars[i].fontsize = fontsize;
                        davars[i].height1 = height1;
                        davars[i].width1 = width1;
                        davars[i].width2 = width2;
                        davars[i].margin1 = margin1;
                        davars[i].padding1 = padding1;

                        // A flag equal to 1 gives "Blue"; any other value gives "LightGray". The
                        // same rule applies to the four flags below.
                        if (davars[i].f_startrace == 1) { davars[i].colorstart = "Blue"; }
                        else { davars[i].colorstart = "LightGray"; }

                        if (davars[i].f_endrace == 1) { davars[i].colorend = "Blue"; }
                        else { davars[i].colorend = "LightGray"; }

                        if (davars[i].f_davarserial == 1) { davars[i].colorserial = "Blue"; }
                        else { davars[i].colorserial = "LightGray"; }

                        if (davars[i].f_davarhamrah == 1) { davars[i].colorhamrah = "Blue"; }
                        else { davars[i].colorhamrah = "LightGray"; }

                        if (davars[i].f_davarnazer == 1) { davars[i].colornazer = "Blue"; }
                        else { davars[i].colornazer = "LightGray"; }

                        davars[i].frameedge = frameedge;
                        davars[i].framemargin = framemargin;
                        davars[i].widthax = widthax;
                    }
                    // ToList binds a new list, not the davars field itself.
                    clv1.ItemsSource = davars.ToList();
                }
                else
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["chp_not_fnd"];
                    return 0;
                }
            }
            catch
            {
                // Catches any failure, including JSON that does not match List<DavarType>.
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_snt_chp_err"];
                return 0;
            }
            // Only the success path reaches here; it hides the retry panel and the spinner.
            part_retry.IsVisible = false;
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            return 0;
        }
    }
}

/*
 * Lets a logged-in user choose which of the selected club's devices to keep. It fetches the club's
 * device list from the server, shows it in clv1, and writes the chosen ones back to
 * App.StrDavariSelectedDevice. ShowDeviceList loads the list into the devices field, numbers each
 * entry from 1, and marks as selected those that MyClass.vbContain finds in the stored selection.
 * Tapping a row toggles its exist flag, and buttonOK_Clicked joins the tell values of flagged
 * entries with commas before closing the modal page. The page switches between a loading indicator
 * (ai1), the list (part_view) and a retry panel (part_retry) with a localized message.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using Xamarin.Forms;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using MELVOTIX.Models;
using System.Drawing;

namespace MELVOTIX
{
    public partial class SelectSerialDevice : ContentPage
    {
        /// <summary>
        /// Filled by ShowDeviceList and then indexed by both the tap handler and the OK handler.
        /// </summary>
        private List<DavariDeviceType> devices;
        bool isfirsttime = true;

        /// <summary>
        /// Layout values computed once per page from MyClass sizing helpers and copied into every
        /// device entry, so each item carries its own sizes.
        /// </summary>
        int fontsize = MyClass.DSFont(2.75);
        int framewidth = MyClass.DSW(26.6);
        int frameheigth = MyClass.DSW(20);
        int frameedge = MyClass.DSW(3);

        int col0 = MyClass.DSW(18);
        int col1 = MyClass.DSW(18);
        int col2 = MyClass.DSW(70);

        Thickness framemargin = new Thickness() {
            Left = MyClass.DSW(1),
            Right = MyClass.DSW(1),
            Top = MyClass.DSW(1),
            Bottom = MyClass.DSW(1)
        };

        /// <summary>
        /// The negative top pulls the text upward; textmargin1 below instead adds space above.
        /// </summary>
        Thickness textmargin = new Thickness()
        {
            Left = MyClass.DSW(1),
            Right = MyClass.DSW(1),
            Top = -MyClass.DSW(2)
        };

        Thickness textmargin1 = new Thickness()
        {
            Left = MyClass.DSW(1),
            Right = MyClass.DSW(1),
            Top = MyClass.DSW(1.5)
        };

        public SelectSerialDevice()
        {
            InitializeComponent();
            this.lblretrymsg.FontSize = MyClass.DSFont(3.13);
            this.btnretry.FontSize = MyClass.DSFont(2.5);
            this.btnretry.CornerRadius = MyClass.DSW(2);
            this.lblTitle.FontSize = MyClass.DSFont(2.8);
            int x = MyClass.DSW(1);
            this.lblTitle.Margin = new Thickness() { Bottom = -x, Left = x, Right = x };
            this.lblTitle.WidthRequest = MyClass.DSW(100);
            this.slFrame.Margin = new Thickness() {Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left=MyClass.DSW(1), Right=MyClass.DSW(1) };
            this.buttonOK.CornerRadius = MyClass.DSW(2);
            this.buttonOK.FontSize = MyClass.DSFont(3);
            this.slRow1.Margin = new Thickness() { Top = MyClass.DSW(1), Right = MyClass.DSW(1), Left = MyClass.DSW(1), Bottom = MyClass.DSW(1) };
        }

        /// <summary>
        /// When not logged in, pushes the modal Login page and skips loading. Otherwise the list
        /// reloads on every appearance, so coming back to this page refreshes it.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            base.OnAppearing();
            await ShowDeviceList();
            if (!isfirsttime)
                return;
            isfirsttime = false;
        }

        /// <summary>
        /// Always returns 0, so callers use it only to wait for completion. Each failure hides ai1
        /// and part_view, shows part_retry and sets its own message: no internet, a reply starting
        /// with App.ErrorOfSendRequest, a reply that vbLength rates at 10 or less (taken as no
        /// devices), or any exception, including a JSON parse failure.
        /// </summary>
        private async Task<int> ShowDeviceList()
        {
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
                // Cleared before the request so an old list is not shown while loading.
                clv1.ItemsSource = null;
                var res = await MyClass.SendRequestPostAsync(new Req() { req = "getclubdevices", v0 = App.selecteddavari.f_clubid });
                if (MyClass.vbStartsWith(res, App.ErrorOfSendRequest))
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = false;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["server_con_err"];
                    return 0;
                }

                if (MyClass.vbLength(res) > 10)
                {
                    devices = JsonSerializer.Deserialize<List<DavariDeviceType>>(res);
                    part_view.IsVisible = true;
                    for (int i = 0; i < devices.Count; i++)
                    {
                        // The tap handler subtracts 1 from its CommandParameter to index devices,
                        // so it expects this 1-based value. For example, the third entry (i = 2)
                        // gets iid 3.
                        devices[i].iid = i + 1;
                        devices[i].fontsize = fontsize;
                        devices[i].framewidth = framewidth;
                        devices[i].frameheigth = frameheigth;
                        devices[i].frameedge = frameedge;
                        devices[i].framemargin = framemargin;
                        devices[i].textmargin = textmargin;
                        devices[i].textmargin1 = textmargin1;

                        devices[i].col0 = col0;
                        devices[i].col1 = col1;
                        devices[i].col2 = col2;

                        // exist mirrors the stored selection, and the color string gives the row's
                        // starting background.
                        if (MyClass.vbContain(App.StrDavariSelectedDevice, devices[i].tell))
                        {
                            devices[i].exist = 1;
                            devices[i].color = "LightGreen";
                        }
                        else
                        {
                            devices[i].exist = 0;
                            devices[i].color = "WhiteSmoke";
                        }
                    }
                    // A new list is bound, but it holds the same entry objects, so toggling exist
                    // on devices changes the items that are shown.
                    clv1.ItemsSource = devices.ToList();
                }
                else
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = false;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["dev_not_fnd"];
                    return 0;
                }

            }
            catch
            {
                ai1.IsVisible = false;
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_dev_err"];
                return 0;
            }

            ai1.IsVisible = false;
            part_view.IsVisible = true;
            return 0;

        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Hides the retry panel and loads again.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowDeviceList();
        }

        /// <summary>
        /// Toggles one device's selection and repaints the tapped StackLayout directly. The
        /// CommandParameter of the first gesture recognizer gives the 1-based index. Null, empty or
        /// below-1 values are ignored, and any cast, parse or index exception is swallowed.
        /// </summary>
        private void slDevice_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null)
                    return;
                TapGestureRecognizer tgr = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (tgr == null)
                    return;
                string x = tgr.CommandParameter.ToString();
                if (string.IsNullOrEmpty(x))
                    return;

                int chkn = int.Parse(x);
                if (chkn < 1)
                    return;
                chkn = chkn - 1;

                StackLayout tmp = (StackLayout)sender;
                if (devices[chkn].exist == 1)
                {
                    devices[chkn].exist = 0;
                    tmp.BackgroundColor = System.Drawing.Color.WhiteSmoke;
                }
                else
                {
                    devices[chkn].exist = 1;
                    tmp.BackgroundColor = System.Drawing.Color.LightGreen ;
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a comma-separated string of tell values from entries with exist == 1, in list
        /// order; for example, flagged entries with tell A and B give "A,B". Only when vbLength
        /// rates it above 10 is it saved to App.StrDavariSelectedDevice and the page popped. In
        /// every other case, and on any exception, the alert at the end is shown.
        /// </summary>
        private async void buttonOK_Clicked(object sender, EventArgs e)
        {
            try
            {
                // An empty list gets its own alert and returns before the general one.
                if (devices.Count < 1)
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["no_dev_no_sel"], Localization.Instance["ok"] );
                    return;
                }
                string res = "";
                for (int i = 0; i < devices.Count; i++)
                {
                    if (devices[i].exist == 1)
                    {
                        if (res.Length == 0)
                        {
                            res = res + devices[i].tell;
                        }
                        else
                        {
                            res = res + "," + devices[i].tell;
                        }
                    }
                }

                if (MyClass.vbLength(res) > 10)
                {
                    App.StrDavariSelectedDevice = res;
                    MyClass.ShowToast(Localization.Instance["complete"]);
                    await Navigation.PopModalAsync(App.animationTF);
                    return;
                }

            }
            catch { }

            // Reached when the selection string is too short or something threw.
            await DisplayAlert(Localization.Instance["error"], Localization.Instance["acs_sel_dev_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);

        }
    }

}

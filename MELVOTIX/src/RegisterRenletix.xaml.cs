/*
 * Shows the user's registered devices fetched from a server and lets them remove one, open a move
 * page for one, or register a new one. Each action sends a Req naming the action through
 * MyClass.SendRequestPostAsync and matches the reply string by prefix: App.ErrorOfSendRequest
 * means the connection failed, and otherwise an action-specific marker. While a request runs, the
 * activity indicator ai1 is shown and part_view is hidden, and the handlers switch them back
 * afterwards. A successful delete or add reloads the list through ShowDeviceList.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterRenletix : ContentPage
    {
        /// <summary>
        /// True until the first OnAppearing finishes its load, and set back to true by the retry
        /// button before it re-runs OnAppearing.
        /// </summary>
        bool isfirsttime = true;
        List<DviceType> devices;

        /// <summary>
        /// Sizes are computed once per page and copied onto every DviceType after deserialization,
        /// so each list item carries the same layout values.
        /// </summary>
        int fontsize = MyClass.DSFont(2.19);
        int height1 = MyClass.DSW(12);
        int width1 = MyClass.DSW(12);
        int width2 = MyClass.DSW(87);
        /// <summary>
        /// The top margin is negative, MyClass.DSH(1) upward.
        /// </summary>
        Thickness margin1 = new Thickness { Top = -MyClass.DSH(1) };
        Thickness padding1 = new Thickness { Top = MyClass.DSW(.5), Left = MyClass.DSW(1), Bottom = MyClass.DSW(.5), Right = MyClass.DSW(1) };
        public RegisterRenletix()
        {
            // The named controls exist only after InitializeComponent, so the sizes set in code
            // below must come after it.
            InitializeComponent();

            this.lblretrymsg.FontSize = MyClass.DSFont(3.13);
            this.btnretry.FontSize = MyClass.DSFont(2.5);
            this.btnretry.CornerRadius = MyClass.DSW(2);
            this.lblTitle.FontSize = MyClass.DSFont(2.8);
            int side = MyClass.DSW(1);
            this.lblTitle.Margin = new Thickness { Bottom = -side, Left = side, Right = side };
            this.lblTitle.WidthRequest = MyClass.DSW(100);

            this.buttonAdd.CornerRadius = MyClass.DSW(2);
            this.buttonAdd.FontSize = MyClass.DSFont(2.5);
        }

        /// <summary>
        /// Runs the appearing logic directly. OnAppearing is async void, so this handler returns
        /// before the reload finishes.
        /// </summary>
        async void btnretry_Clicked(System.Object sender, System.EventArgs e)
        {
            this.isfirsttime = true;
            this.OnAppearing();
        }

        /// <summary>
        /// The device list is fetched again each time the page appears, not only on the first
        /// appearance.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await this.ShowDeviceList();
            if (!this.isfirsttime)
                return;
            this.isfirsttime = false;
        }

        /// <summary>
        /// Always returns 0, and the outcome is shown only through the UI: either the list is
        /// filled and part_retry hidden, or part_retry is shown with a message. Without internet it
        /// only shows a toast and leaves the current views unchanged.
        /// </summary>
        async Task<int> ShowDeviceList()
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return 0;
            }

            this.ai1.IsVisible = true;
            this.part_view.IsVisible = false;
            try
            {
                // The old items are cleared before the request, so a failed reload does not leave
                // a stale list visible.
                this.clv1.ItemsSource = null;

                var req1 = new Req() { req = "getdevicelist" };
                var o12 = await MyClass.SendRequestPostAsync(req1);

                System.Console.WriteLine(o12);
                if (MyClass.vbStartsWith(o12, App.ErrorOfSendRequest))
                {
                    this.ai1.IsVisible = false;
                    this.part_view.IsVisible = true;
                    this.part_retry.IsVisible = true;
                    this.lblretrymsg.Text = Localization.Instance["get_dev_lst_err"] + Environment.NewLine + Localization.Instance["try_again"];
                    return 0;
                }

                // A reply of 10 characters or fewer counts as "no devices". For example, "[]" has
                // length 2 and leads to the dev_not_fnd message.
                if (MyClass.vbLength(o12) > 10)
                {
                    // Invalid JSON throws here and ends in the catch below, which shows
                    // get_dev_err.
                    this.devices = System.Text.Json.JsonSerializer.Deserialize<List<DviceType>>(o12);

                    this.part_view.IsVisible = true;
                    for (int i = 0, loopTo = this.devices.Count - 1; i <= loopTo; i++)
                    {
                        this.devices[i].fontsize = this.fontsize;
                        this.devices[i].height1 = this.height1;
                        this.devices[i].width1 = this.width1;
                        this.devices[i].width2 = this.width2;
                        this.devices[i].margin1 = this.margin1;
                        this.devices[i].padding1 = this.padding1;
                    }

                    // ToList hands the view a new list instance on every reload.
                    this.clv1.ItemsSource = devices.ToList();
                }
                else
                {
                    this.ai1.IsVisible = false;
                    this.part_view.IsVisible = true;
                    this.part_retry.IsVisible = true;
                    this.lblretrymsg.Text = Localization.Instance["dev_not_fnd"];
                    return 0;
                }

                // Reached only when the devices were loaded, so the retry area is hidden again.
                this.part_retry.IsVisible = false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                this.ai1.IsVisible = false;
                this.part_view.IsVisible = true;
                this.part_retry.IsVisible = true;
                this.lblretrymsg.Text = Localization.Instance["get_dev_err"];
                return 0;
            }

            this.ai1.IsVisible = false;
            this.part_view.IsVisible = true;
            return 0;
        }

        /// <summary>
        /// The device key comes from the CommandParameter of the label's first gesture recognizer.
        /// If the sender is not a Label, has no recognizers, or the first one is not a
        /// TapGestureRecognizer, the exception is caught and shown as del_dev_err.
        /// </summary>
        async void lblbDel_Tapped(System.Object sender, System.EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            try
            {
                if (sender == null)
                    return;

                var tapGestureRecognizer = (TapGestureRecognizer)((Label)sender).GestureRecognizers[0];
                if (tapGestureRecognizer == null)
                    return;
                var ssKey = tapGestureRecognizer.CommandParameter.ToString();

                // Keys must be 3 to 16 characters long, inclusive. A 2- or 17-character key
                // returns silently without asking the user.
                if (MyClass.vbLength(ssKey) < 3 | MyClass.vbLength(ssKey) > 16)
                    return;

                // The user must confirm before anything is sent.
                bool t1 = await this.DisplayAlert(Localization.Instance["rem_ref"], Localization.Instance["q_del_dev_sur"] + Environment.NewLine + Localization.Instance["d_device"] + " " + ssKey, Localization.Instance["yes"], Localization.Instance["no"]);
                if (!t1) return;

                this.ai1.IsVisible = true;
                this.part_view.IsVisible = false;

                Req req1 = new Req() { req = "deldevice", v0 = ssKey };
                var o12 = await MyClass.SendRequestPostAsync(req1);

                if (MyClass.vbStartsWith(o12, App.ErrorOfSendRequest))
                {
                    MyClass.ShowToast(Localization.Instance["server_con_err"]);
                }
                else if (MyClass.vbStartsWith(o12, "del,true"))
                {
                    // A reply starting with "del,true" means success. ShowDeviceList then manages
                    // ai1 and part_view itself before the final lines below run.
                    MyClass.ShowToast(Localization.Instance["del_dev_ok"]);
                    await ShowDeviceList();
                }
                else
                {
                    MyClass.ShowToast(Localization.Instance["del_dev_err"]);
                }

            }
            catch (Exception)
            {
                MyClass.ShowToast(Localization.Instance["del_dev_err"]);
            }

            // Restores the normal view after every outcome that reached the request, including
            // exceptions.
            this.ai1.IsVisible = false;
            this.part_view.IsVisible = true;
        }

        /// <summary>
        /// Makes no internet check and sends no request. It stores the key in the shared
        /// App.selected_device field and then opens MoveDevice modally. Any exception, such as a
        /// failed cast, is swallowed without feedback.
        /// </summary>
        async void lblbMove_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (sender == null)
                    return;

                var tapGestureRecognizer = (TapGestureRecognizer)((Label)sender).GestureRecognizers[0];
                if (tapGestureRecognizer == null)
                    return;
                var ssKey = tapGestureRecognizer.CommandParameter.ToString();

                // Uses the same 3-to-16 character rule as delete.
                if (MyClass.vbLength(ssKey) < 3 | MyClass.vbLength(ssKey) > 16)
                    return;

                App.selected_device = ssKey;
                await Navigation.PushModalAsync(new MoveDevice(), App.animationTF);

            }
            catch (Exception) { }

        }

        /// <summary>
        /// Shows the registration instructions first. That alert has a single button, so the
        /// request is sent however it is dismissed.
        /// </summary>
        async void buttonAdd_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            await this.DisplayAlert(Localization.Instance["reg_new_dev"], Localization.Instance["reg_new_dev_art_111"] + Environment.NewLine + Localization.Instance["reg_new_dev_art_222"] + Environment.NewLine + Localization.Instance["reg_new_dev_art_333"] + Environment.NewLine + Localization.Instance["reg_new_dev_art_444"] + Environment.NewLine + Localization.Instance["reg_new_dev_art_555"] + Environment.NewLine + Localization.Instance["reg_new_dev_art_666"], Localization.Instance["do_reg"]);

            try
            {
                this.ai1.IsVisible = true;
                this.part_view.IsVisible = false;


                // Sends no device value; only the action name goes to the server.
                Req req1 = new Req() { req = "adddevice" };
                var o12 = await MyClass.SendRequestPostAsync(req1);

                if (MyClass.vbStartsWith(o12, App.ErrorOfSendRequest))
                {
                    MyClass.ShowToast(Localization.Instance["server_con_err"]);
                }
                else if (MyClass.vbStartsWith(o12, "add,true"))
                {
                    // "add,true" means the device was registered, so the list is reloaded to show
                    // it.
                    MyClass.ShowToast(Localization.Instance["reg_new_dev_ok"]);
                    await ShowDeviceList();
                }
                else if (MyClass.vbStartsWith(o12, "add,not"))
                {
                    // "add,not" and "add,exist" each get a blocking alert with their own message.
                    // Any other reply gets a generic toast.
                    await this.DisplayAlert(Localization.Instance["failed"], Localization.Instance["reg_new_dev_err"] + Environment.NewLine + Localization.Instance["dev_reg_atn_try"], Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(o12, "add,exist"))
                {
                    await this.DisplayAlert(Localization.Instance["failed"], Localization.Instance["reg_new_dev_err"] + Environment.NewLine + Localization.Instance["dv_for_reg_not_fnd"] + Environment.NewLine + Localization.Instance["dev_reg_atn_try"], Localization.Instance["ok"]);
                }
                else
                {
                    MyClass.ShowToast(Localization.Instance["err_reg_new_dev_err"]);
                }

            }
            catch (Exception)
            {
                MyClass.ShowToast(Localization.Instance["err_reg_new_dev_err"]);
            }

            // Restores the normal view after every outcome, including the reload path above.
            this.ai1.IsVisible = false;
            this.part_view.IsVisible = true;
        }
    }
}

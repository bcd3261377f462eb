/*
 * Polls a server for tag records of the device in App.StrDavariSelectedDevice under
 * App.selecteddavari, lists them in clv1 with a running count, and can post one tag with the
 * selected row's pelak and tell. The constructor sizes the controls and starts three System.Timers
 * timers. OnAppearing and OnDisappearing switch the timers on and off, and the back button stops
 * them. Timer3 drives the polling: while SendStep is 0 it calls GetLastPigeonAndCount, which moves
 * SendStep to 1 once rows arrive, and at step 2 it calls GetLastPigeonAndCountFINISH. The shared
 * InfoCounter limits how often failure text in lblInfo is rewritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using MELVOTIX.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class SerialByDevice : ContentPage
    {
        private bool disappeared;
        /// <summary>
        /// Rows from the last non-empty devicetag reply; SendPigeon reads tags[SelectedRow], so
        /// SelectedRow has to index into this list when a send happens.
        /// </summary>
        private List<MadarTagType> tags;
        /// <summary>
        /// -1 stands for no selected row.
        /// </summary>
        private int SelectedRow = -1;
        /// <summary>
        /// Gates repeated status text: a polling failure writes lblInfo only when this is at least
        /// InfoCounterCOUNT, then resets it to 0. Starting at InfoCounterCOUNT lets the first
        /// failure show at once.
        /// </summary>
        private int InfoCounter = InfoCounterCOUNT;
        /// <summary>
        /// Sent as v3 of every devicetag request and replaced by tags[0].ssnewid after a non-empty
        /// reply, so later polls carry the id the server last returned.
        /// </summary>
        private string LastId = "0";
        private bool DeviceImgTf = false;
        private System.Timers.Timer Timer1;
        private System.Timers.Timer Timer2;
        private System.Timers.Timer Timer3;
        /// <summary>
        /// True while a Timer3 tick is awaiting a request; ticks that reach the main thread in the
        /// meantime do nothing, so two polls never overlap.
        /// </summary>
        private bool Timer3ing = false;
        /// <summary>
        /// Stage read by OnTimer3Elapsed: 0 keeps polling, 1 is set when rows arrive and stops
        /// polling, 2 runs GetLastPigeonAndCountFINISH.
        /// </summary>
        private int SendStep = 0;
        private bool Sending = false;
        /// <summary>
        /// Lets OnAppearing reset the loading, retry and view panels only once, until
        /// btnretry_Clicked sets it back to true.
        /// </summary>
        private bool isfirsttime = true;
        private string Tag = "";
        /// <summary>
        /// Row sizes are computed once per page and copied onto every MadarTagType row in
        /// GetLastPigeonAndCount, so the item template can bind to them.
        /// </summary>
        private int fontsize = MyClass.DSFont(2.19);
        private int frameedge = MyClass.DSW(7.5);
        private Thickness framemargin = new Thickness
            {Left = MyClass.DSW(1), Right = MyClass.DSW(2), Top = MyClass.DSW(1), Bottom = MyClass.DSW(1)};
        private Thickness textmargin = new Thickness {Top = -MyClass.DSW(1.5)};
        private Thickness col2padding = new Thickness
            {Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Right = MyClass.DSW(1)};
        private int height1 = MyClass.DSW(15);
        private int width1 = MyClass.DSW(18);
        private int width2 = MyClass.DSW(18);
        private int width3 = MyClass.DSW(62);
        private Thickness margin1 = new Thickness {Top = -MyClass.DSW(2)};
        private Thickness padding1 = new Thickness
        {
            Top = MyClass.DSW(0.5), Left = MyClass.DSW(1), Bottom = MyClass.DSW(0.5), Right = MyClass.DSW(1)
        };

        public SerialByDevice()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            lblTitle.Margin = new Thickness
                {Bottom = -MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1)};
            lblTitle.WidthRequest = MyClass.DSW(100);
            lblTitle.Text = Localization.Instance["race_serials"] + " " + App.selecteddavari.onvanmosabeghe;
            buttonSelectDevice.FontSize = MyClass.DSFont(3);
            buttonSelectDevice.CornerRadius = MyClass.DSH(2);
            buttonSelectDevice.Margin = new Thickness
                {Top = MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1)};
            buttonClear.FontSize = MyClass.DSFont(2.5);
            buttonClear.CornerRadius = MyClass.DSW(3);
            // The timers start here, before the page is shown, and OnAppearing only toggles
            // Enabled, so Timer3 can poll as soon as the page is constructed.
            Timer1 = new System.Timers.Timer(500);
            Timer1.Elapsed += OnTimer1Elapsed;
            Timer1.Start();
            Timer2 = new System.Timers.Timer(1000);
            Timer2.Elapsed += OnTimer2Elapsed;
            Timer2.Start();
            Timer3 = new System.Timers.Timer(1000);
            Timer3.Elapsed += OnTimer3Elapsed;
            Timer3.Start();

            frmPigeonPop.CornerRadius = MyClass.DSW(3);
            frmPigeonPop.WidthRequest = MyClass.DSW(30);
            frmPigeonPop.HeightRequest = MyClass.DSW(22.5);
            // The popup images take the frame's requested size, so each picture fills its frame.
            imgPigeonPop.HeightRequest = frmPigeonPop.HeightRequest;
            imgPigeonPop.WidthRequest = frmPigeonPop.WidthRequest;
            frmUserPop.CornerRadius = MyClass.DSW(3);
            frmUserPop.WidthRequest = MyClass.DSW(30);
            frmUserPop.HeightRequest = MyClass.DSW(22.5);
            imgUserPop.HeightRequest = frmUserPop.HeightRequest;
            imgUserPop.WidthRequest = frmUserPop.WidthRequest;
            axFrame.Margin = new Thickness {Top = -MyClass.DSW(7)};
            popFrame.Margin = new Thickness {Bottom = -MyClass.DSW(4)};
            popFrame.Padding = new Thickness {Right = MyClass.DSW(1), Left = MyClass.DSW(1)};
            popFrame.CornerRadius = MyClass.DSW(5);
            btnPopClose.Margin = new Thickness {Right = MyClass.DSW(1), Top = MyClass.DSW(1)};
            lblPopPigeonName.FontSize = MyClass.DSFont(2.5);
            lblPopPigeonName.Margin = new Thickness {Top = -MyClass.DSW(2)};
            // The popup labels copy font size and margin from lblPopPigeonName, and the value
            // labels share lblPopPigeonName2's width, so the rows line up.
            lblPopPigeonName2.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonName2.Margin = lblPopPigeonName.Margin;
            lblPopPigeonName2.WidthRequest = MyClass.DSW(25);
            lblPopRotbe.FontSize = lblPopPigeonName.FontSize;
            lblPopRotbe.Margin = new Thickness {Top = MyClass.DSW(2)};
            lblPopRotbe2.Margin = lblPopRotbe.Margin;
            lblPopRotbe2.FontSize = lblPopPigeonName.FontSize;
            lblPopRotbe2.WidthRequest = lblPopPigeonName2.WidthRequest;
            lblPopMorabi.FontSize = lblPopPigeonName.FontSize;
            lblPopMorabi.Margin = lblPopPigeonName.Margin;
            lblPopMorabi2.FontSize = lblPopPigeonName.FontSize;
            lblPopMorabi2.Margin = lblPopPigeonName.Margin;
            lblPopMorabi2.WidthRequest = lblPopPigeonName2.WidthRequest;
            lblPopPigeonColor.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonColor.Margin = lblPopPigeonName.Margin;
            lblPopPigeonColor2.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonColor2.Margin = lblPopPigeonName.Margin;
            lblPopPigeonColor2.WidthRequest = lblPopPigeonName2.WidthRequest;
            lblPopPigeonGender.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonGender.Margin = lblPopPigeonName.Margin;
            lblPopPigeonGender2.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonGender2.Margin = lblPopPigeonName.Margin;
            lblPopPigeonGender2.WidthRequest = lblPopPigeonName2.WidthRequest;
            lblPopPigeonPelakA.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonPelakA.Margin = lblPopPigeonName.Margin;
            lblPopPigeonPelakB.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonPelakB.Margin = lblPopPigeonName.Margin;
            lblPopPigeonPelakC.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonPelakC.Margin = lblPopPigeonName.Margin;
            lblPopPigeonPelakD.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonPelakD.Margin = lblPopPigeonName.Margin;
            lblPopPigeonPelak2.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonPelak2.Margin = lblPopPigeonName.Margin;
            lblPopPigeonPelak2.WidthRequest = lblPopPigeonName2.WidthRequest;
            lblPopMasafat.FontSize = lblPopPigeonName.FontSize;
            lblPopMasafat.Margin = lblPopPigeonName.Margin;
            lblPopMasafat2.FontSize = lblPopPigeonName.FontSize;
            lblPopMasafat2.Margin = lblPopPigeonName.Margin;
            lblPopMasafat2.WidthRequest = lblPopPigeonName2.WidthRequest;
            lblPopInfo.FontSize = lblPopPigeonName.FontSize;
            lblPopInfo.WidthRequest = MyClass.DSW(98);

            lblInfo.FontSize = MyClass.DSFont(2.5);
            lblInfo.Margin = new Thickness {Top = MyClass.DSW(1)};
            lblCount.FontSize = MyClass.DSFont(2.75);
            imgDevice.WidthRequest = MyClass.DSW(20);
            imgDevice.HeightRequest = imgDevice.WidthRequest;
            imgDevice.Margin = new Thickness {Left = MyClass.DSW(39), Right = MyClass.DSW(39)};
        }

        /// <summary>
        /// Setting isfirsttime before calling OnAppearing directly re-runs the login and club
        /// checks and resets the panels without a navigation event.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            Console.WriteLine("████ BACK ████");
            // Each Stop sits in its own try block, so an exception from one timer does not leave
            // the others running.
            try
            {
                Timer1?.Stop();
            }
            catch
            {
                // ignored
            }

            try
            {
                Timer2?.Stop();
            }
            catch
            {
                // ignored
            }

            try
            {
                Timer3?.Stop();
            }
            catch
            {
                // ignored
            }

            return base.OnBackButtonPressed();
        }

        protected override async void OnAppearing()
        {
            // Returns before the timers are enabled, so nothing polls while the login page is on
            // top.
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            // An empty club id replaces the whole main page, and the timers are also left
            // untouched on this path.
            if (MyClass.vbLength(App.UserData.clubid) == 0)
            {
                Application.Current.MainPage = new MainPage();
                return;
            }

            disappeared = false;
            if (Timer1 != null)
            {
                Timer1.Enabled = true;
            }

            if (Timer2 != null)
            {
                Timer2.Enabled = true;
            }

            if (Timer3 != null)
            {
                Timer3.Enabled = true;
            }

            base.OnAppearing();
            // Timers are re-enabled on every appearance, but the panel reset below happens only on
            // the first one or after a retry.
            if (!isfirsttime)
            {
                return;
            }

            isfirsttime = false;
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Disabling rather than disposing the timers lets OnAppearing resume them when the
            // page comes back.
            disappeared = true;
            if (Timer1 != null)
            {
                Timer1.Enabled = false;
            }

            if (Timer2 != null)
            {
                Timer2.Enabled = false;
            }

            if (Timer3 != null)
            {
                Timer3.Enabled = false;
            }
        }

        private void OnTimer3Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, and the called methods set controls, so the
            // work is posted to the main thread; Task.Run lets the handler return immediately.
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Timer3ing is read and written only on the main thread, so the check and the
                    // set cannot interleave with another tick.
                    if (!Timer3ing)
                    {
                        if (SendStep == 0)
                        {
                            Timer3ing = true;
                            await GetLastPigeonAndCount();
                            Timer3ing = false;
                        }
                        else if (SendStep == 2)
                        {
                            Timer3ing = true;
                            await GetLastPigeonAndCountFINISH();
                            Timer3ing = false;
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Posts iiTag with the selected row's pelak and tell and the race id, and returns 1 only
        /// when the reply starts with "add,true"; every other outcome returns 0 and leaves the
        /// reason in lblInfo.
        /// </summary>
        private async Task<int> SendPigeon(string iiTag)
        {
            var ssR = 0;
            part_retry.IsVisible = false;
            // Offline returns before the loading indicator appears, and zeroing InfoCounter keeps
            // the next polling failure from overwriting this message straight away.
            if (!MyClass.INTERNET())
            {
                InfoCounter = 0;
                lblInfo.Text = Localization.Instance["no_internet"] + Environment.NewLine +
                               Localization.Instance["try_again"];
                return ssR;
            }

            // The view and the clear button are hidden during the request, so nothing else can be
            // tapped while the request is in flight.
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            buttonClear.IsVisible = false;
            try
            {
                // tags[SelectedRow] is read inside the try, so an index outside the list ends in
                // the catch and shows the send-error text.
                var ssx = await MyClass.SendRequestPostAsync(new Req {req = "madaroktag", v0 = iiTag, v1 = tags[SelectedRow].pelak, v2 = App.selecteddavari.f_racingid.ToString(), v3 = tags[SelectedRow].tell});
                if (MyClass.vbStartsWith(ssx, App.ErrorOfSendRequest))
                {
                    lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine +
                                   Localization.Instance["try_again"];
                }
                else if (MyClass.vbStartsWith(ssx, "add,true"))
                {
                    lblInfo.Text = Localization.Instance["add_pgn_rac_ok"] + Environment.NewLine +
                                   Localization.Instance["pgn_plk_no"] + " " + tags[SelectedRow].pelak +
                                   Environment.NewLine +
                                   Localization.Instance["user_tell"] + " " + tags[SelectedRow].tell +
                                   Environment.NewLine;
                    ssR = 1;
                }
                else if (MyClass.vbStartsWith(ssx, "add,false,"))
                {
                    // The server's reason text is shown as is; for example "add,false,duplicate"
                    // displays "duplicate".
                    lblInfo.Text = ssx.Replace("add,false,", "");
                }
                else
                {
                    {
                        lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine +
                                       Localization.Instance["try_again"];
                    }
                }
            }
            catch
            {
                lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine +
                               Localization.Instance["try_again"];
            }

            // Both success and failure end here, so the indicator is always hidden and the list
            // view comes back; buttonClear stays hidden after a send.
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
            return ssR;
        }

        /// <summary>
        /// Polls the devicetag request for the selected club, race and device, sending LastId as
        /// v3, and returns the number of rows shown, or 0 when there is no list. The reply is
        /// sorted by prefix: an error marker, a bare "count," update, a short reply treated as not
        /// found, or a JSON array of MadarTagType rows.
        /// </summary>
        private async Task<int> GetLastPigeonAndCount()
        {
            if (!MyClass.INTERNET())
            {
                // Offline ticks keep returning 0, but the message is rewritten only when the
                // counter allows it.
                if (InfoCounter >= InfoCounterCOUNT)
                {
                    lblInfo.Text = Localization.Instance["no_internet"];
                    InfoCounter = 0;
                }

                return 0;
            }

            try
            {
                // The list is cleared before the request, so any reply that is not a row list
                // leaves clv1 empty.
                clv1.ItemsSource = null;
                var tx = await MyClass.SendRequestPostAsync(new Req
                    {req = "devicetag", v0 = App.selecteddavari.f_clubid, v1 = App.selecteddavari.f_racingid.ToString(), v2 = App.StrDavariSelectedDevice, v3 = LastId});
                if (MyClass.vbStartsWith(tx, App.ErrorOfSendRequest))
                {
                    if (InfoCounter >= InfoCounterCOUNT)
                    {
                        lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine +
                                       Localization.Instance["try_again"];
                        InfoCounter = 0;
                    }
                }
                else if (MyClass.vbStartsWith(tx, "count,"))
                {
                    // Only the count label changes and SendStep stays 0, so polling goes on;
                    // "count,12" turns into " 12" after the replace.
                    lblCount.Text = Localization.Instance["serialed_count"] + " " + tx.Replace("count,", " ") + " " + Localization.Instance["pigeon1"];
                }
                else if (MyClass.vbLength(tx) < 10)
                {
                    // A reply of fewer than 10 characters, measured with vbLength, is treated as
                    // no matching record rather than parsed as JSON.
                    if (InfoCounter >= InfoCounterCOUNT)
                    {
                        lblInfo.Text = Localization.Instance["pgn_not_fnd"];
                        InfoCounter = 0;
                    }
                }
                else
                {
                    // A reply that is not a valid array makes Deserialize throw, which lands in
                    // the catch below and shows get_list_err.
                    tags = JsonSerializer.Deserialize<List<MadarTagType>>(tx);
                    if (tags.Count == 0)
                    {
                        if (InfoCounter >= InfoCounterCOUNT)
                        {
                            lblInfo.Text = Localization.Instance["pgn_not_fnd"];
                            InfoCounter = 0;
                        }
                    }
                    else
                    {
                        // The total count and the next LastId are taken from the first row only.
                        lblCount.Text = Localization.Instance["serialed_count"] + " " + tags[0].sscount + " " + Localization.Instance["pigeon1"];
                        LastId = tags[0].ssnewid;
                        for (var ssi = 0; ssi < tags.Count; ssi++)
                        {
                            // ids are numbered from 1 in reply order; three rows get 1, 2 and 3.
                            tags[ssi].id = ssi + 1;
                            tags[ssi].height1 = this.height1;
                            tags[ssi].width1 = this.width1;
                            tags[ssi].width2 = this.width2;
                            tags[ssi].width3 = this.width3;
                            tags[ssi].margin1 = this.margin1;
                            tags[ssi].padding1 = this.padding1;
                            tags[ssi].color1 = "DarkBlue";
                            tags[ssi].color2 = "Blue";
                            tags[ssi].fontsize = this.fontsize;
                            // Any image name without ".jpg", in any letter case, falls back to the
                            // bundled placeholder; "a.JPG" is kept, "a.png" and an empty name
                            // become "xprofile.png".
                            if (string.IsNullOrEmpty(tags[ssi].userimg))
                            {
                                tags[ssi].userimg = "xprofile.png";
                            }
                            else if (!tags[ssi].userimg.ToLower().Contains(".jpg"))
                            {
                                tags[ssi].userimg = "xprofile.png";
                            }

                            if (string.IsNullOrEmpty(tags[ssi].pigeonimg))
                            {
                                tags[ssi].pigeonimg = "xpigeon.png";
                            }
                            else if (!tags[ssi].pigeonimg.ToLower().Contains(".jpg"))
                            {
                                tags[ssi].pigeonimg = "xpigeon.png";
                            }
                        }

                        // ToList builds a new list, so the view gets its own list instance rather
                        // than the tags field itself.
                        clv1.ItemsSource = tags.ToList();
                        lblInfo.Text = "";
                        // A success restores the counter to its full value, so the next failure is
                        // reported at once.
                        InfoCounter = InfoCounterCOUNT;
                        buttonClear.IsVisible = true;
                        // Moving to step 1 makes later Timer3 ticks skip polling, so the shown
                        // rows stay in place for selection.
                        SendStep = 1;
                        return tags.Count;


                    }
                }
            }
            catch
            {
                // Any exception from the request, the parse or the row setup ends here with a
                // throttled message and a result of 0.
                if (InfoCounter >= InfoCounterCOUNT)
                {
                    lblInfo.Text = Localization.Instance["get_list_err"];
                    InfoCounter = 0;
                }
            }

            // Reached for every reply except a non-empty row list, including the "count," update.
            return 0;
        }
    }
}

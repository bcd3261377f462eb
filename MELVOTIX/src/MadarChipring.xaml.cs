/*
 * Screen for assigning a chip ring to the pigeon held in App.pelak_search_data: it shows that
 * bird's details, listens on TCP port 54123 for messages from a master device, and lets the user
 * send a chosen chip tag to the server. Incoming socket chunks are read on pool threads but
 * applied on the main thread, where a recognized 12-character tag is parked in Tag and any
 * recognized message resets IAmCounter. Two 500 ms timers read that shared state: one shows
 * whether the device has been heard recently, the other moves the parked tag into one of two
 * alternating slots and shows the Set button only when both slots hold the same tag. Appearing
 * starts the listener and timers, disappearing stops them, and the Set button posts the agreed tag
 * together with the plate number and phone value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadarChipring : ContentPage
    {
        private bool disappeared = false;
        /// <summary>
        /// Chooses which slot the next tag read fills: true writes lblInfo1/iTag1, false writes
        /// lblInfo2/iTag2; it flips after every read, so reads alternate between the two slots.
        /// </summary>
        private bool index_pointer = true;
        /// <summary>
        /// Tags currently shown in the two slots; the Set button appears only while iTag1 is 12
        /// characters long and equal to iTag2, that is, when the same chip was read twice in a row.
        /// </summary>
        private string iTag1 = "";
        private string iTag2 = "";
        /// <summary>
        /// Tag that SendSetChipring posts; it is taken from iTag1 when both slots agree.
        /// </summary>
        private string SelectedTag = "";
        private List<MadarTagType> tags;
        private int SelectedRow = -1;
        private static int InfoCounterCOUNT = 20;
        private int InfoCounter = MadarChipring.InfoCounterCOUNT;
        private static int InfoCounterMAX = 19;

        /// <summary>
        /// Cleared by the first OnAppearing that gets past the login and club checks; btnretry sets
        /// it again so the visibility reset at the end of OnAppearing runs once more.
        /// </summary>
        bool isfirsttime = true;

        private const int Port = 54123;
        /// <summary>
        /// True while the server should run; OnAppearing sets it before starting the accept loop,
        /// OnDisappearing clears it, and the accept and read loops check it after each await.
        /// </summary>
        private bool _isRunning;

        private System.Timers.Timer Timer3;
        private bool Timer3ing;
        private int Timer3ingC = 11;
        private int Timer3Counter;
        private int SendStep;
        private bool Sending;

        /// <summary>
        /// Timer1 ticks since the device was last heard: DisplayReceivedData sets it to 0, each
        /// tick adds 1 and clamps it at 20, and a value of 19 or 20 means the device is treated as
        /// absent. With a 500 ms tick, 19 ticks (about 9.5 s) of silence switch the label to the
        /// scanning text.
        /// </summary>
        private int IAmCounter = 20;
        /// <summary>
        /// Flipped on every Timer1 tick to alternate madar.png and madar0.png while the device is
        /// reported on, so the icon changes every 500 ms.
        /// </summary>
        private bool IAmTF = true;

        /// <summary>
        /// Listens on every local interface; this one instance is started in StartTcpServerAsync
        /// and stopped in OnDisappearing, so it is started again each time the page reappears.
        /// </summary>
        private System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Any, Port);

        /// <summary>
        /// Latest 12-character tag received from the device, waiting for Timer2 to move it into a
        /// slot; a newer tag arriving before the next tick replaces one that was not yet moved.
        /// </summary>
        private string Tag = "";
        private string Tag2 = "";
        /// <summary>
        /// Dot tail of the scanning text, one dot added per tick and emptied once it would exceed
        /// five, so the text shows 1 to 5 dots, then none, then starts over.
        /// </summary>
        private string SearchDot = "";

        /// <summary>
        /// Layout metrics computed once per page from MyClass.DSFont and MyClass.DSW; of these, the
        /// constructor applies textmargin to the four header stacks.
        /// </summary>
        private int fontsize = MyClass.DSFont(2.19d);
        private int frameedge = MyClass.DSW(7.50d);
        private Thickness framemargin = new Thickness(
            MyClass.DSW(1.00d),
            MyClass.DSW(1.00d),
            MyClass.DSW(2.00d),
            MyClass.DSW(1.00d));
        private Thickness textmargin = new Thickness(
            0.00d,
            -MyClass.DSW(1.50d),
            0.00d,
            0.00d);
        private Thickness col2padding = new Thickness(
            0.00d,
            MyClass.DSW(1.00d),
            MyClass.DSW(1.00d),
            MyClass.DSW(1.00d));
        private int height1 = MyClass.DSW(15.00d);
        private int width1 = MyClass.DSW(18.00d);
        private int width2 = MyClass.DSW(18.00d);
        private int width3 = MyClass.DSW(62.00d);
        private Thickness margin1 = new Thickness(
            0.00d,
            -MyClass.DSW(2.00d),
            0.00d,
            0.00d);
        private Thickness padding1 = new Thickness(
            MyClass.DSW(1.00d),
            MyClass.DSW(0.50d),
            MyClass.DSW(1.00d),
            MyClass.DSW(0.50d));


        /// <summary>
        /// Scales fonts, margins and sizes through MyClass.DSW and DSFont, fills the pigeon labels
        /// and image from App.pelak_search_data, and starts both 500 ms timers right away.
        /// </summary>
        public MadarChipring()
        {

            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13d);
            btnretry.FontSize = MyClass.DSFont(2.50d);
            btnretry.CornerRadius = MyClass.DSW(2.00d);
            
            lblTitle.FontSize = MyClass.DSFont(2.8d);

            {
                // s holds one DSW unit and is reused below with DSW(0.25) for the inner frame
                // margin; the negative bottom margin pulls the next element up by that same
                // amount.
                int s = MyClass.DSW(1.00d);
                lblTitle.Margin = new Thickness(
                    s,
                    0.00d,
                    s,
                    (double)-s);
                lblTitle.WidthRequest = MyClass.DSW(100.00d);

                lblMadar.FontSize = MyClass.DSFont(3.75d);
                lblMadar.Margin = new Thickness(0.00d, MyClass.DSW(2.00d), 0.00d, -MyClass.DSW(2.00d));
                imgMadar.WidthRequest = MyClass.DSW(14.00d);
                imgMadar.HeightRequest = imgMadar.WidthRequest;
                imgMadar.Margin = new Thickness(0.00d, (double)(s * 2), (double)(s * 2), 0.00d);
                slTexts.WidthRequest = MyClass.DSW(85.00d);

                imgPigeon.Source = App.pelak_search_data.ff_image;

                FrameProfileImage0.Margin = new Thickness(0.00d, MyClass.DSW(3.00d), MyClass.DSW(5.00d), MyClass.DSW(3.00d));
                FrameProfileImage0.CornerRadius = MyClass.DSW(5.00d);
                FrameProfileImage0.WidthRequest = MyClass.DSW(30.00d);
                FrameProfileImage0.HeightRequest = MyClass.DSW(23.00d);

                s = MyClass.DSW(0.25d);
                FrameProfileImage1.Margin = new Thickness(s, s, s, s);
                FrameProfileImage1.CornerRadius = FrameProfileImage0.CornerRadius;
                FrameProfileImage1.WidthRequest = MyClass.DSW(29.00d);
                FrameProfileImage0.HeightRequest = MyClass.DSW(22.00d);
                imgPigeon.WidthRequest = MyClass.DSW(29.00d);
                imgPigeon.HeightRequest = MyClass.DSW(22.00d);

                lblUser1.FontSize = MyClass.DSFont(2.5d);
                lblUser2.FontSize = lblUser1.FontSize;
                lblPigeon1.FontSize = lblUser1.FontSize;
                lblPigeon2.FontSize = lblUser1.FontSize;
                lblJensiat.FontSize = lblUser1.FontSize;
                lblRangKabotar.FontSize = lblUser1.FontSize;
                lblSpace.FontSize = lblUser1.FontSize;
                lblChipring.FontSize = lblUser1.FontSize;
                lblShomarPelak.FontSize = lblUser1.FontSize;
                lblKeshvarPelak.FontSize = lblUser1.FontSize;
                lblSalPelak.FontSize = lblUser1.FontSize;

                lblInfo0.FontSize = MyClass.DSFont(2.50d);
                toChip.Margin = new Thickness(0.00d, MyClass.DSW(2.00d), 0.00d, 0);
                lblInfo1.FontSize = MyClass.DSFont(4.00d);
                lblInfo2.FontSize = lblInfo1.FontSize;
                lblInfo2.Margin = new Thickness(0.00d, -MyClass.DSW(3.00d), 0.00d, 0);

                buttonSet.FontSize = MyClass.DSFont(2.50d);
                buttonSet.WidthRequest = MyClass.DSW(50.00d);
                buttonSet.CornerRadius = MyClass.DSW(3.00d);


                lblPigeon2.Text = App.pelak_search_data.namekabotar;
                lblUser2.Text = App.pelak_search_data.username;
                lblJensiat.Text = App.pelak_search_data.jensiat;
                lblRangKabotar.Text = App.pelak_search_data.rangkabotar;
                lblShomarPelak.Text = App.pelak_search_data.shomarpelak;
                lblKeshvarPelak.Text = App.pelak_search_data.keshvarpelak;
                lblSalPelak.Text = App.pelak_search_data.salpelak;
                // Plate number, country and year share the plate's background and text colors,
                // parsed by Color.FromHex from the strings in pelak_search_data.
                lblShomarPelak.BackgroundColor = Color.FromHex(App.pelak_search_data.pelakcolor);
                lblShomarPelak.TextColor = Color.FromHex(App.pelak_search_data.pelakcolor2);
                lblKeshvarPelak.BackgroundColor = Color.FromHex(App.pelak_search_data.pelakcolor);
                lblKeshvarPelak.TextColor = Color.FromHex(App.pelak_search_data.pelakcolor2);
                lblSalPelak.BackgroundColor = Color.FromHex(App.pelak_search_data.pelakcolor);
                lblSalPelak.TextColor = Color.FromHex(App.pelak_search_data.pelakcolor2);
                
                slHeader1.Margin = this.textmargin;
                slHeader2.Margin = this.textmargin;
                slHeader3.Margin = this.textmargin;
                slHeader4.Margin = this.textmargin;


                // Timer1 ------------------------------------------------
                Timer1 = new System.Timers.Timer(500.00d);
                
                // Timer1 drives the device status line and Timer2 moves received tags into the two
                // slots; both fire every 500 ms on a pool thread.
                Timer1.Elapsed += OnTimer1Elapsed;
                Timer1.Start();
                //
                Timer2 = new System.Timers.Timer(500.00d);
                Timer2.Elapsed += OnTimer2Elapsed;
                Timer2.Start();
            }

            
        }



        #region RetryMethods

        /// <summary>
        /// Sets isfirsttime again and reruns OnAppearing, which repeats the login and club checks
        /// and resets the view to its normal visible parts.
        /// </summary>
        async void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;

            OnAppearing();
        }

        #endregion RetryMethods


        // =================== Timer1 ========================
        System.Timers.Timer Timer1;
        System.Timers.Timer Timer2;

        /// <summary>
        /// Stops both timers when the hardware back button is pressed, ignoring any error from
        /// Stop, then lets the base page handle the press as usual.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Console.WriteLine("████ BACK ████");
            try
            {
                Timer1.Stop();
            }
            catch { }
            try
            {
                Timer2.Stop();
            }
            catch { }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Sends the user to Login if not logged in, or replaces the app root with MainPage when
        /// the user has no club id; in both cases nothing else runs. Otherwise it starts the TCP
        /// server when it is not already running and re-enables the timers paused by
        /// OnDisappearing.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            if (MyClass.vbLength(App.UserData.clubid) == 0)
            {
                Application.Current.MainPage = new MainPage();
                return;
            }

            disappeared = false;

            if (!_isRunning)
            {
                ai1.IsVisible = false;
                part_retry.IsVisible = false;
                part_view.IsVisible = true;
                part_madar.IsVisible = true;
                _isRunning = true;
                // The accept loop runs in the background and logs its own errors, so its task is
                // not awaited.
                _ = StartTcpServerAsync();
            }

            if (Timer1 != null)
            {
                Timer1.Enabled = true;
            }
            if (Timer2 != null)
            {
                Timer2.Enabled = true;
            }
            base.OnAppearing();


            if (!isfirsttime)
            {
                return;
            }
            isfirsttime = false;
            
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
            part_madar.IsVisible = true;
        }

        /// <summary>
        /// Timer callbacks run on a pool thread, so the body is posted to the main thread, where it
        /// may touch labels and where DisplayReceivedData also writes IAmCounter, keeping that
        /// counter on one thread.
        /// </summary>
        private void OnTimer1Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        IAmTF = !IAmTF;
                        IAmCounter++;
                        if (IAmCounter > 19) IAmCounter = 20;
                        // A counter of 19 or 20 means no heartbeat or tag for 19 ticks: show the
                        // scanning text with its dot tail and the idle image; otherwise show the
                        // device-on text and blink the icon. After a message resets it to 0, ticks
                        // 1 to 18 show the device as on and tick 19 switches to scanning.
                        if (IAmCounter > 18)
                        {
                            SearchDot = SearchDot + ".";
                            if (MyClass.vbLength(SearchDot) > 5)
                            {
                                SearchDot = "";
                            }

                            lblMadar.Text = Localization.Instance["scn_mas_dev"] + " " + SearchDot;
                            lblMadar.TextColor = Color.Black;
                            imgMadar.Source = "madar00.png";

                        }
                        else
                        {
                            lblMadar.Text = Localization.Instance["master_device_is_on"];
                            lblMadar.TextColor = Color.DarkBlue;
                            if (IAmTF)
                            {
                                imgMadar.Source = "madar.png";
                            }
                            else
                            {
                                imgMadar.Source = "madar0.png";
                            }
                        }
                    }
                    catch { }
                });
            });
        }

        /// <summary>
        /// Acts only when a 12-character tag is waiting. Example: read A goes to slot 1 and Set
        /// stays hidden; a second read A goes to slot 2 and Set appears; a read B then replaces
        /// slot 1 and hides Set until B is read again into slot 2.
        /// </summary>
        private void OnTimer2Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        if (MyClass.vbLength(Tag) == 12)
                        {
                            if (index_pointer)
                            {
                                lblInfo1.Text = Tag;
                                iTag1 = Tag;
                            }
                            else
                            {
                                lblInfo2.Text = Tag;
                                iTag2 = Tag;
                            }
                            // Clearing Tag keeps the same read from being placed again on later
                            // ticks.
                            Tag = "";
                            index_pointer = !index_pointer;

                            if (MyClass.vbLength(iTag1) == 12)
                            {
                                if (iTag1 == iTag2)
                                {
                                    buttonSet.IsVisible = true;
                                }
                                else
                                {
                                    buttonSet.IsVisible = false;
                                }
                            }
                            else
                            {
                                buttonSet.IsVisible = false;
                            }
                        }
                    }
                    catch { }
                });
            });
        }




        /// <summary>
        /// Accepts connections while _isRunning is true, giving each client its own pool task so
        /// one client does not hold up the next accept. Stopping the listener makes a pending
        /// accept throw; the exception is logged and the loop ends.
        /// </summary>
        async Task StartTcpServerAsync()
        {
            try
            {
                listener.Start();
                while (_isRunning)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => HandleClientAsync(client));
                    if (!_isRunning) return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Reads up to 1024 bytes at a time until the peer closes the connection (a read returning
        /// 0), decoding each chunk as UTF-8 and passing it on as it arrived, so DisplayReceivedData
        /// sees exactly what one read returned. The using block disposes the client when the loop
        /// ends.
        /// </summary>
        async Task HandleClientAsync(System.Net.Sockets.TcpClient client)
        {
            try
            {
                using (client)
                {
                    var buffer = new byte[1024];
                    var stream = client.GetStream();
                    int bytesRead;
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) != 0)
                    {
                        var dataReceived = System.Text.Encoding.UTF8.GetString(buffer, 0, bytesRead);
                        DisplayReceivedData(dataReceived);

                        if (!_isRunning) return;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Runs on the main thread. The exact text [renletix] counts as a heartbeat; a 14-character
        /// text containing both brackets counts as a tag if 12 characters remain after every
        /// bracket is removed, e.g. [0123456789AB] becomes 0123456789AB. Either form resets
        /// IAmCounter, and only the tag form sets Tag.
        /// </summary>
        void DisplayReceivedData(string data)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (data == "[renletix]")
                {
                    IAmCounter = 0;
                    return;
                }
                if (MyClass.vbLength(data) == 14 && MyClass.vbContain(data, "[") && MyClass.vbContain(data, "]"))
                {
                    data = data.Replace("[", "").Replace("]", "");
                    if (MyClass.vbLength(data) == 12)
                    {
                        IAmCounter = 0;
                        Tag = data;
                    }
                }
            });
        }


        private async void buttonSet_Clicked(object sender, EventArgs e)
        {
            this.buttonSet.IsEnabled = false;

            SendSetChipring();

            this.buttonSet.IsEnabled = true;
        }

        /// <summary>
        /// Checks connectivity, takes iTag1 only when both slots agree, and rejects a tag shorter
        /// than 12 characters before showing the spinner and posting. The reply is matched by
        /// prefix: true,set confirms and closes the modal page, false,exist reports the chip as
        /// already used, and anything else asks the user to try again.
        /// </summary>
        private async void SendSetChipring()
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            if (MyClass.vbLength(iTag1) == 12)
            {
                if (iTag1 == iTag2)
                {
                    SelectedTag = iTag1;
                }
                else
                {
                    SelectedTag = "";
                }
            }

            if (MyClass.vbLength(SelectedTag) < 12)
            {
                MyClass.ShowToast(Localization.Instance["sel_chp_err"] + Environment.NewLine + Localization.Instance["bad_chp_err"]);
                return;
            }

            part_madar.IsVisible = false;
            part_view.IsVisible = false;
            ai1.IsVisible = true;
            
            try
            {
                // v0 carries the tag, v1 the trimmed plate number and v2 the tell value of the
                // selected pigeon.
                var tts = await MyClass.SendRequestPostAsync(new Req
                {
                    req = "adminsetchipring",
                    v0 = SelectedTag,
                    v1 = App.pelak_search_data.shomarpelak.Trim(),
                    v2 = App.pelak_search_data.tell
                });
                if (MyClass.vbStartsWith(tts, "true,set"))
                {
                    await DisplayAlert(Localization.Instance["set_chipring"], Localization.Instance["complete"], Localization.Instance["return"]);
                    await Navigation.PopModalAsync(App.animationTF);
                }
                else if (MyClass.vbStartsWith(tts, "false,exist"))
                {
                    part_madar.IsVisible = true;
                    part_view.IsVisible = true;
                    ai1.IsVisible = false;
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["usd_chp_bef"], Localization.Instance["ok"]);
                }
                else
                {
                    part_madar.IsVisible = true;
                    part_view.IsVisible = true;
                    ai1.IsVisible = false;
                    MyClass.ShowToast(Localization.Instance["try_again_err"]);
                }
            }
            catch { }



            // Errors from the request are swallowed, and the view is restored here on every path,
            // including after the modal page was popped.
            part_madar.IsVisible = true;
            part_view.IsVisible = true;
            ai1.IsVisible = false;
        }

        /// <summary>
        /// Pauses both timers and stops the listener; clearing _isRunning lets a later OnAppearing
        /// start the server again, and open client loops return after their next read.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            disappeared = true;
            
            if (Timer1 != null)
            {
                Timer1.Enabled = false;
            }
            if (Timer2 != null)
            {
                Timer2.Enabled = false;
            }

            _isRunning = false;
            listener.Stop();
        }

    }
}

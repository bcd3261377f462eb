/*
 * Shows a race's serial-registration screen and receives tag readings from a reader over TCP on
 * port 54123. The constructor sizes the controls from screen-relative units and starts three
 * timers. Each Timer1 tick, while _isRunning is true, calls StartTcpServerAsync on the main
 * thread, which accepts clients and hands each to HandleClientAsync on the thread pool.
 * HandleClientAsync decodes each read as UTF-8 text and passes it to DisplayReceivedData, which on
 * the main thread stores a 12-character tag in Tag and resets IAmCounter. OnAppearing sets
 * _isRunning and enables the timers; OnDisappearing disables them, clears _isRunning and stops the
 * listener so the accept loop ends.
 */
using FFImageLoading.Forms;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;


namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Serial : ContentPage
    {
        /// <summary>
        /// False while the page is on screen: OnAppearing clears it and OnDisappearing sets it.
        /// </summary>
        private bool disappeared;
        private int SelectedRow = -1;
        private List<MadarTagType> tags;

        // local port the tag reader connects to
        private const int Port = 54123;

        // control flag for the receive loop
        private bool _isRunning = false;

        /// <summary>
        /// Bound to every local interface on Port; created once with the page, started by
        /// StartTcpServerAsync and stopped in OnDisappearing.
        /// </summary>
        private TcpListener listener = new TcpListener(IPAddress.Any, Port);

        /// <summary>
        /// Timer1 and Timer2 tick every 500 ms and Timer3 every 1000 ms. All three run from
        /// construction, are paused by OnDisappearing or the back button, and are re-enabled by
        /// OnAppearing.
        /// </summary>
        private Timer Timer1;
        private Timer Timer2;
        private Timer Timer3;
        /// <summary>
        /// Last 12-character tag accepted by DisplayReceivedData, written only on the main thread.
        /// </summary>
        private string Tag = "";
        private string Tag2 = "";
        private string SearchDot = "";

        int InfoCounter = InfoCounterCOUNT;

        int Timer3ingC = 11;
        private bool Timer3ing;
        private int Timer3Counter;

        /// <summary>
        /// Starts at 20 and is reset to 0 by DisplayReceivedData whenever a valid tag or the
        /// "[renletix]" frame arrives.
        /// </summary>
        private int IAmCounter = 20;
        private bool IAmTF = true;

        public Serial()
        {
            // InitializeComponent must run first, because the statements below configure controls
            // it creates from the XAML.
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.50);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.80);
            lblTitle.Margin = new Thickness()
            {
                Bottom = -MyClass.DSW(1),
                Left = MyClass.DSW(1),
                Right = MyClass.DSW(1),
            };
            lblTitle.WidthRequest = MyClass.DSW(100);
            // The title joins a localized label with the selected race's name, so
            // App.selecteddavari must already be set when the page is constructed.
            lblTitle.Text = Localization.Instance["race_serials"] + " " + App.selecteddavari.onvanmosabeghe;

            buttonClear.FontSize = MyClass.DSFont(2.50);
            buttonClear.CornerRadius = MyClass.DSW(3);

            // The timers start here, before the page appears, so a Timer1 tick can come before
            // OnAppearing has set _isRunning; such a tick does nothing.
            Timer1 = new Timer(500);
            Timer1.Elapsed += OnTimer1Elapsed;
            Timer1.Start();

            Timer2 = new Timer(500);
            Timer2.Elapsed += OnTimer2Elapsed;
            Timer2.Start();

            Timer3 = new Timer(1000);
            Timer3.Elapsed += OnTimer3Elapsed;
            Timer3.Start();

            // user frame pop & pigeon frame pop
            frmPigeonPop.CornerRadius = MyClass.DSW(3);
            frmPigeonPop.WidthRequest = MyClass.DSW(30);
            frmPigeonPop.HeightRequest = MyClass.DSW(22.5);
            // The image copies the frame's requested size, so it has to be set after the frame's
            // values.
            imgPigeonPop.HeightRequest = frmPigeonPop.HeightRequest;
            imgPigeonPop.WidthRequest = frmPigeonPop.WidthRequest;

            frmUserPop.CornerRadius = MyClass.DSW(3);
            frmUserPop.WidthRequest = MyClass.DSW(30);
            frmUserPop.HeightRequest = MyClass.DSW(22.5);
            imgUserPop.HeightRequest = frmUserPop.HeightRequest;
            imgUserPop.WidthRequest = frmUserPop.WidthRequest;

            axFrame.Margin = new Thickness()
            {
                Top = -MyClass.DSW(7),
            };

            popFrame.Margin = new Thickness()
            {
                Bottom = -MyClass.DSW(4),
            };

            popFrame.Padding = new Thickness()
            {
                Right = MyClass.DSW(1),
                Left = MyClass.DSW(1),
            };

            popFrame.CornerRadius = MyClass.DSW(5);

            btnPopClose.Margin = new Thickness()
            {
                Right = MyClass.DSW(1),
                Top = MyClass.DSW(1),
            };

            lblPopPigeonName.FontSize = MyClass.DSFont(2.50);
            lblPopPigeonName.Margin = new Thickness()
            {
                Top = -MyClass.DSW(2),
            };
            // Most pop-up labels copy font size and margin from lblPopPigeonName and width from
            // lblPopPigeonName2, so changing those two restyles most of the pop-up.
            lblPopPigeonName2.FontSize = lblPopPigeonName.FontSize;
            lblPopPigeonName2.Margin = lblPopPigeonName.Margin;
            lblPopPigeonName2.WidthRequest = MyClass.DSW(25);

            lblPopRotbe.FontSize = lblPopPigeonName.FontSize;
            lblPopRotbe.Margin = new Thickness()
            {
                Top = MyClass.DSW(2),
            };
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

            // info label
            lblInfo.FontSize = MyClass.DSFont(2.5);
            lblInfo.Margin = new Thickness()
            {
                Top = MyClass.DSW(1),
            };

            // serialed count label
            lblCount.FontSize = MyClass.DSFont(2.75);
            stL2.Margin = new Thickness()
            {
                Top = MyClass.DSW(7),
                Left = MyClass.DSW(7),
                Right = MyClass.DSW(7),
            };

            stL1.Margin = new Thickness()
            {
                Top = MyClass.DSH(2),
                Left = MyClass.DSW(7),
                Right = MyClass.DSW(7),
                Bottom = MyClass.DSH(2),
            };
            buttonSend.CornerRadius = MyClass.DSW(3);
            buttonSend.FontSize = MyClass.DSFont(2.50);
            buttonRegister.CornerRadius = MyClass.DSW(3);
            buttonRegister.FontSize = MyClass.DSFont(2.50);
            lblPelak.FontSize = MyClass.DSFont(2.50);
            lblPelak.WidthRequest = MyClass.DSW(30);
            txtPelak.FontSize = MyClass.DSFont(2.50);
            txtPelak.WidthRequest = MyClass.DSW(55);
            lblPreCode.FontSize = MyClass.DSFont(2.50);
            lblPreCode.WidthRequest = MyClass.DSW(30);
            txtPreCode.FontSize = MyClass.DSFont(2.50);
            txtPreCode.WidthRequest = MyClass.DSW(55);
            lblCode.FontSize = MyClass.DSFont(2.50);
            lblCode.WidthRequest = MyClass.DSW(30);
            txtCode.FontSize = MyClass.DSFont(2.50);
            txtCode.WidthRequest = MyClass.DSW(55);
        }

        /// <summary>
        /// These layout values are instance field initializers, so they run before the constructor
        /// body even though they appear after it.
        /// </summary>
        int fontsize = MyClass.DSFont(2.19);
        int frameedge = MyClass.DSW(7.5);
        Thickness framemargin = new Thickness()
        {
            Left = MyClass.DSW(1),
            Right = MyClass.DSW(2),
            Top = MyClass.DSW(1),
            Bottom = MyClass.DSW(1),
        };
        Thickness textmargin = new Thickness()
        {
            Top = -MyClass.DSW(1.5),
        };
        Thickness col2padding = new Thickness()
        {
            Top = MyClass.DSW(1),
            Bottom = MyClass.DSW(1),
            Right = MyClass.DSW(1),
        };
        int height1 = MyClass.DSW(15);
        int width1 = MyClass.DSW(18);
        int width2 = MyClass.DSW(18);
        int width3 = MyClass.DSW(62);
        Thickness margin1 = new Thickness()
        {
            Top = -MyClass.DSW(2),
        };
        Thickness padding1 = new Thickness()
        {
            Top = MyClass.DSW(0.5),
            Left = MyClass.DSW(1),
            Bottom = MyClass.DSW(0.5),
            Right = MyClass.DSW(1),
        };
        /// <summary>
        /// Lets OnAppearing run its panel setup only once; btnretry_Clicked sets it back to true to
        /// force another pass.
        /// </summary>
        bool isfirsttime = true;

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            // Calls OnAppearing directly, which repeats the login and club checks, re-enables the
            // timers and resets the view panels.
            OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            Console.WriteLine("████ BACK ████");
            // Each Stop has its own try so a failure on one timer does not leave the others
            // running. The timers are stopped, not disposed, so OnAppearing can enable them again.
            try
            {
                Timer1?.Stop();
            }
            catch { }
            try
            {
                Timer2?.Stop();
            }
            catch { }
            try
            {
                Timer3?.Stop();
            }
            catch { }
            return base.OnBackButtonPressed();
        }

        protected override async void OnAppearing()
        {
            // Without a login the login page is pushed modally and nothing below runs.
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            // An empty club id sends the app back to MainPage by replacing the root page.
            if (MyClass.vbLength(App.UserData.clubid) == 0)
            {
                Xamarin.Forms.Application.Current.MainPage = new MainPage();
                return;
            }

            disappeared = false;

            // _isRunning is turned on only here; once it is true, each Timer1 tick calls
            // StartTcpServerAsync.
            if (_isRunning == false)
            {
                ai1.IsVisible = false;
                part_retry.IsVisible = false;
                part_view.IsVisible = true;


                _isRunning = true;
            }

            if (Timer1 != null) Timer1.Enabled = true;
            if (Timer2 != null) Timer2.Enabled = true;
            if (Timer3 != null) Timer3.Enabled = true;
            base.OnAppearing();
            // On later appearances only the running flag and timers are restored, and the panel
            // setup below is skipped.
            if (!isfirsttime)
            {
                return;
            }
            isfirsttime = false;


            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

        }

        private async void OnTimer1Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the call is
            // marshalled to the main thread. StartTcpServerAsync runs there up to its first await
            // and is not awaited.
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (_isRunning == true)
                    {
                        _ = StartTcpServerAsync();  // start the listener
                    }
                });
            });
            return;
        }

        private async Task StartTcpServerAsync()
        {
            try
            {
                // Start is called on each entry to this method. Any exception is caught and
                // logged, which ends the loop; this includes the one raised when OnDisappearing
                // stops the listener during a pending accept.
                listener.Start();
                while (_isRunning)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    // Each client is handled on its own thread-pool task without awaiting it, so
                    // the loop goes back to accepting at once.
                    _ = Task.Run(() => HandleClientAsync(client));
                    // The flag is checked again after each accept, so a cleared _isRunning stops
                    // the loop even though the while test ran before the await.
                    if (_isRunning == false) return;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private async Task HandleClientAsync(TcpClient client)
        {
            try
            {
                // The using block closes the client when the read loop ends, whether the peer
                // closed the connection or an error was thrown.
                using (client)
                {
                    var buffer = new byte[1024];
                    var stream = client.GetStream();

                    int bytesRead;
                    // ReadAsync returns 0 only when the peer closes the connection. Each read is
                    // decoded on its own, with no framing, and holds at most 1024 bytes. A message
                    // split across two reads, or two messages in one read, therefore reaches
                    // DisplayReceivedData exactly as the bytes arrived.
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) != 0)
                    {
                        var receivedData = Encoding.UTF8.GetString(buffer, 0, bytesRead);
                        DisplayReceivedData(receivedData);
                        if (_isRunning == false) return;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        int SendStep = 0;
        bool Sending = false;

        private void DisplayReceivedData(string data)
        {
            // Runs on the main thread, so Tag and IAmCounter are only written there.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The exact frame "[renletix]" only resets IAmCounter and sets no tag.
                if (data == "[renletix]")
                {
                    IAmCounter = 0;
                    return;
                }

                // A tag frame is 14 characters with brackets, for example "[0123456789AB]", which
                // becomes "0123456789AB". Every bracket is removed wherever it sits, so
                // "[[0123456789A]" shrinks to 11 characters and is dropped.
                if (MyClass.vbLength(data) == 14 && MyClass.vbContain(data, "[") && MyClass.vbContain(data, "]"))
                {
                    var tag = data.Replace("[", "").Replace("]", "");
                    if (MyClass.vbLength(tag) == 12)
                    {
                        IAmCounter = 0;
                        Tag = tag;
                    }
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            disappeared = true;
            // Clearing _isRunning keeps Timer1 from calling StartTcpServerAsync again, and the
            // accept and read loops exit at their next check. Stopping the listener makes a
            // pending accept throw.
            if (Timer1 != null) Timer1.Enabled = false;
            if (Timer2 != null) Timer2.Enabled = false;
            if (Timer3 != null) Timer3.Enabled = false;
            _isRunning = false;  // stop listening
            listener.Stop();    // close the listener
        }

        /// <summary>
        /// Returns 1 on success and 0 otherwise. A count is taken only when the reply starts with
        /// "true,"; for example, "true,37" sets Timer3Counter to 37 and the label to show 37. No
        /// connection, a failed request or a non-numeric rest of the reply all give 0 and leave the
        /// count and label unchanged.
        /// </summary>
        private async Task<int> GetPigeonCount()
        {
            if (!MyClass.INTERNET())
                return 0;

            try
            {
                // The request names the action "racepigeoncount" and passes the selected race's
                // f_racingid as v0.
                var response = await MyClass.SendRequestPostAsync(new Req()
                {
                    req = "racepigeoncount",
                    v0 = App.selecteddavari.f_racingid.ToString(),
                });
                if (MyClass.vbStartsWith(response, "true,"))
                {
                    Timer3Counter = int.Parse(response.Replace("true,", ""));
                    lblCount.Text = Localization.Instance["serialed_count"] + " " + Timer3Counter.ToString() + " " + Localization.Instance["pigeon1"];
                    return 1;
                }
            }
            catch { }
            return 0;
        }
    }
}

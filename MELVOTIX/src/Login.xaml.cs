/*
 * Runs a two-step phone-number login page: the user enters a mobile number, the server is asked to
 * send an SMS code, and the code the user types is posted back in exchange for a 64-character
 * token. btnSendMobile_Clicked checks the number and, on a "true,ok" reply, swaps the mobile panel
 * for the SMS panel and starts a countdown. A one-second timer started in the constructor ticks
 * that countdown and calls CancelLogin when it runs out. btnSendSms_Clicked posts the code, saves
 * the mobile number and token to SecureStorage, sets App.LogedIn and replaces the main page.
 * CancelLogin is the shared reset back to the mobile step, and a tap sequence on the logo and
 * title sets BiSms to 4, which makes the next number request carry "test" in v0.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        bool IsTimerRunning = false; //تایمر شمارش معکوس
        int TimerCounter = 0;
        /// <summary>
        /// Set to 1 when the SMS step opens and back to 0 by CancelLogin.
        /// </summary>
        int LoginStep = 0;
        /// <summary>
        /// Tap-sequence state: 0 at start, 1 after a logo tap, 2 after a title tap, 3 after another
        /// logo tap, 4 after one more; any out-of-order tap sets 100, which only clkClear_Tapped
        /// resets to 0.
        /// </summary>
        int BiSms = 0;
        /// <summary>
        /// Lets OnAppearing get past its guard once; btnretry_Clicked sets it back to true.
        /// </summary>
        bool isfirsttime = true;
        string lastSMS = "x";
        public Login()
        {
            InitializeComponent();
           
            // Called before the sizing code so the page starts on the mobile step, with the SMS
            // panel hidden, the countdown stopped and part_view visible.
            CancelLogin();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = (MyClass.DSW(2));

            lblTitle.FontSize = MyClass.DSFont(2.8);
            var titwhspace = MyClass.DSW(1);
            lblTitle.Margin = new Thickness(titwhspace, 0, titwhspace, -titwhspace);
            lblTitle.WidthRequest = MyClass.DSW(100);

            lblMELVOTIX.FontSize = MyClass.DSFont(4);
            lblMELVOTIX.Margin = new Thickness(0, -MyClass.DSW(1), 0, 0);
            imgLogo.WidthRequest = MyClass.DSW(25);
            imgLogo.HeightRequest = MyClass.DSW(25);
            imgLogo.Margin = new Thickness(0, MyClass.DSW(5), 0, 0);

            frameMobile.WidthRequest = MyClass.DSW(80);
            frameMobile.HeightRequest = MyClass.DSW(14);
            frameMobile.CornerRadius = MyClass.DSW(4);
            txtMobile.Margin = new Thickness(0, MyClass.DSW(0.5), 0, 0);
            txtMobile.WidthRequest = frameMobile.WidthRequest - MyClass.DSW(4);
            txtMobile.HeightRequest = frameMobile.HeightRequest - MyClass.DSW(1);
            txtMobile.FontSize = MyClass.DSFont(3.13);
            btnSendMobile.WidthRequest = MyClass.DSW(80);
            btnSendMobile.FontSize = MyClass.DSFont(2.5);

            frameMobile.CornerRadius = frameMobile.CornerRadius;
            btnSendMobile.BorderWidth = (MyClass.DSW(0.5));
            btnSendMobile.CornerRadius = MyClass.DSW(4);


            // The SMS-step controls copy the sizes just assigned to the mobile-step controls, so
            // both steps share one layout; these lines depend on the mobile-step values being set
            // first.
            frameSms.WidthRequest = frameMobile.WidthRequest;
            frameSms.HeightRequest = frameMobile.HeightRequest;
            frameSms.CornerRadius = frameMobile.CornerRadius;
            txtSms.Margin = txtMobile.Margin;
            txtSms.WidthRequest = txtMobile.WidthRequest;
            txtSms.HeightRequest = txtMobile.HeightRequest;
            txtSms.FontSize = txtMobile.FontSize;
            btnSendSms.WidthRequest = btnSendMobile.WidthRequest;
            btnSendSms.FontSize = btnSendMobile.FontSize;
            frameSms.CornerRadius = frameMobile.CornerRadius;
            btnSendSms.BorderWidth = btnSendMobile.BorderWidth;
            btnSendSms.CornerRadius = btnSendMobile.CornerRadius;

            btnSendSmsCancel.WidthRequest = btnSendMobile.WidthRequest;
            btnSendSmsCancel.FontSize = btnSendMobile.FontSize;
            btnSendSmsCancel.BorderWidth = btnSendMobile.BorderWidth;
            btnSendSmsCancel.CornerRadius = btnSendMobile.CornerRadius;

            lblMsg.WidthRequest = MyClass.DSW(80);
            lblMsg.Padding = new Thickness(MyClass.DSW(2), MyClass.DSW(1), MyClass.DSW(2), MyClass.DSW(2));
            lblMsg.FontSize = MyClass.DSFont(2.5);

            // The callback always returns true, so the timer keeps firing every second for the
            // life of the page; ticks do nothing while IsTimerRunning is false.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (IsTimerRunning == false) return true;
                // The counter is decremented first and then shown, and a tick that finds it
                // already at 0 expires the login; with smstime 2, tick one shows 1 sec, tick two
                // shows 0 sec and tick three expires.
                if (TimerCounter > 0)
                {
                    TimerCounter--;

                }
                else
                {
                    // Expiry returns the page to the mobile step; CancelLogin clears lblMsg, so
                    // the expiry message has to be written after this call.
                    CancelLogin();
                    btnSendSmsCancel.Text = Localization.Instance["change_tell"];
                    lblMsg.Text = Localization.Instance["sms_expd"] + Environment.NewLine + Localization.Instance["try_again_login"];
                    return true;
                }
                if (TimerCounter < 60) //کمتر از یک دقیقه
                {
                    btnSendSmsCancel.Text = Localization.Instance["change_tell"] + String.Format(" : {0} ", TimerCounter) + Localization.Instance["sec"];
                }
                else if (TimerCounter == 60)
                {
                    btnSendSmsCancel.Text = Localization.Instance["change_tell"] + " : 1 " + Localization.Instance["min"];
                }
                else if (TimerCounter == 120)
                {
                    btnSendSmsCancel.Text = Localization.Instance["change_tell"] + " : 2 " + Localization.Instance["min"];
                }
                else if (TimerCounter == 180)
                {
                    btnSendSmsCancel.Text = Localization.Instance["change_tell"] + " : 3 " + Localization.Instance["min"];
                }
                else if (TimerCounter == 240)
                {
                    btnSendSmsCancel.Text = Localization.Instance["change_tell"] + " : 4 " + Localization.Instance["min"];
                }
                else if (TimerCounter == 300)
                {
                    btnSendSmsCancel.Text = Localization.Instance["change_tell"] + " : 5 " + Localization.Instance["min"];
                }
                else
                {
                    // Seconds are not zero-padded: 125 gives 125/60 = 2 and 125%60 = 5, shown as "
                    // : 2:5 ".
                    btnSendSmsCancel.Text = Localization.Instance["change_tell"] + String.Format(" : {0}:{1} ", TimerCounter / 60, TimerCounter % 60) + Localization.Instance["min"];
                }
                return true;
            });

        }

        protected async override void OnAppearing()
        {
            // A user who is already logged in is taken off this modal page at once, and
            // base.OnAppearing is skipped in that case.
            if (App.LogedIn)
            {
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }
            base.OnAppearing();
            // After the first appearance, later appearances return here; the first-time path only
            // clears the flag.
            if (!isfirsttime)
            {
                return;
            }
            isfirsttime = false;


        }


        private void btnretry_Clicked(object sender, EventArgs e)
        {
            // Re-arms the first-time flag and calls OnAppearing directly, which also re-checks
            // App.LogedIn.
            isfirsttime = true;
            OnAppearing();
        }

        private async void btnSendSms_Clicked(object sender, EventArgs e)
        {
            lblMsg.Text = "";

            // The code must be non-empty and at least 3 characters long before any network call is
            // made.
            if (String.IsNullOrEmpty(txtSms.Text))
            {
                lblMsg.Text = Localization.Instance["input_sms"];
                return;
            }
            else if (txtSms.Text.Length < 3)
            {
                lblMsg.Text = Localization.Instance["short_sms_code_err"];
                return;
            }

            if (!MyClass.INTERNET())
            {
                lblMsg.Text = Localization.Instance["no_internet"];
                return;
            }

            try
            {
                // ai1 is shown and part_view hidden while the request is in flight; the lines
                // after the try/catch set both back on every path.
                ai1.IsVisible = true;
                part_view.IsVisible = false;

                var rq = new Req();
                rq.req = "smsreply";

                // App.Mobile is refreshed from the number box before posting, in the same way the
                // number request does.
                App.Mobile = txtMobile.Text;
                rq.v0 = txtSms.Text; //sms code
                string response = await MyClass.SendRequestPostAsync(rq);
                part_view.IsVisible = true;
                // A response that starts with App.ErrorOfSendRequest gets the generic retry
                // message; anything else is matched by its prefix below.
                if (!MyClass.vbStartsWith(response, App.ErrorOfSendRequest))
                {
                    ai1.IsVisible = false;
                    if (MyClass.vbStartsWith(response, "true,")) //ok
                    {
                        // Because the response starts with "true,", Split yields at least two
                        // parts, so tmpv[1] exists; the token is accepted only if it is exactly 64
                        // characters long.
                        var tmpv = response.Split(',');
                        if (tmpv[1].Length == 64)
                        {
                            // Stops the countdown before leaving the page, so the timer no longer
                            // rewrites the cancel button.
                            CancelLogin();

                            lblMsg.Text = "";

                            App.Mobile = txtMobile.Text;
                            App.Token = tmpv[1];
                            // The mobile number and token are saved under App.MobileKey and
                            // App.TokenKey first; only then is the login flag set and the main
                            // page replaced.
                            await SecureStorage.SetAsync(App.MobileKey, txtMobile.Text);
                            await SecureStorage.SetAsync(App.TokenKey, tmpv[1]);
                            App.LogedIn = true;
                            App.BadTokenCounter = 0;
                            Application.Current.MainPage = new MainPage();

                        }
                        else
                        {
                            lblMsg.Text = Localization.Instance["token_err"] + Environment.NewLine + Localization.Instance["try_again"];
                        }

                    }
                    else if (MyClass.vbStartsWith(response, "false,sms")) //bad sms
                    {
                        // Here "false,sms" means a wrong code, while in the number request the
                        // same prefix means an SMS system error.
                        lblMsg.Text = Localization.Instance["bad_sms_cod"];
                    }
                    else if (MyClass.vbStartsWith(response, "false,sql")) //database err
                    {
                        lblMsg.Text = Localization.Instance["database_err"] + Environment.NewLine + Localization.Instance["try_again"];
                    }
                    else if (MyClass.vbStartsWith(response, "false,mobilelimit")) //too much tries
                    {
                        lblMsg.Text = Localization.Instance["try_limited"] + Environment.NewLine + Localization.Instance["wait_a_min"];
                    }
                    else if (MyClass.vbStartsWith(response, "false,iplimited")) //too much tries
                    {
                        lblMsg.Text = Localization.Instance["ip_limited"] + Environment.NewLine + Localization.Instance["wait_a_min"];
                    }
                    else
                    {
                        lblMsg.Text = Localization.Instance["try_again_err"];
                    }
                }
                else
                {
                    lblMsg.Text = Localization.Instance["try_again_err"];
                }


            }
            catch (Exception e1)
            {
                // Any exception, including one from SecureStorage, restores the view and shows the
                // generic message.
                Console.WriteLine(e1.Message);
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                lblMsg.Text = Localization.Instance["try_again_err"];
            }

            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }

        private async void btnSendMobile_Clicked(object sender, EventArgs e)
        {
            lblMsg.Text = "";

            // The number must be non-empty, start with "09" and be 10 or 11 characters long,
            // checked in that order, so only the first failing rule is reported.
            if (String.IsNullOrEmpty(txtMobile.Text))
            {
                lblMsg.Text = Localization.Instance["input_tell"];
                return;
            }
            else if (!MyClass.vbStartsWith(txtMobile.Text, "09"))
            {
                lblMsg.Text = Localization.Instance["tell_str_09_err"];
                return;
            }
            else if (txtMobile.Text.Length != 11 && txtMobile.Text.Length != 10)
            {
                lblMsg.Text = Localization.Instance["tell_11_dig"];
                return;
            }


            if (!MyClass.INTERNET())
            {
                lblMsg.Text = Localization.Instance["no_internet"];
                return;
            }
            else
            {
                try
                {
                    ai1.IsVisible = true;
                    part_view.IsVisible = false;
                    var rq = new Req();
                    rq.req = "smsreq";
                    // When the tap sequence has reached 4, this request carries v0 = "test"; the
                    // state is used up here, reset to 0 and the button colour restored, even if
                    // the request then fails.
                    if (BiSms == 4)
                    {
                        rq.v0 = "test";
                        BiSms = 0;
                        btnSendMobile.BackgroundColor = Color.SteelBlue;
                    }
                    App.Mobile = txtMobile.Text;
                    string response = await MyClass.SendRequestPostAsync(rq);
                    part_view.IsVisible = true;
                    ai1.IsVisible = false;
                    if (!MyClass.vbStartsWith(response, App.ErrorOfSendRequest))
                    {
                        ai1.IsVisible = false;

                        // Only "true,ok" moves to the SMS step: the code box is cleared, the
                        // panels are swapped and the countdown is started with App.smstime
                        // seconds.
                        if (MyClass.vbStartsWith(response, "true,ok"))
                        {
                            App.BadTokenCounter = 0;
                            txtSms.Text = "";
                            lblMsg.Text = "";
                            LoginStep = 1;
                            slMobile.IsVisible = false;
                            slSms.IsVisible = true;
                            TimerCounter = App.smstime;
                            IsTimerRunning = true;
                        }
                        else if (MyClass.vbStartsWith(response, "false,mobilelimit")) //too much tries
                        {
                            lblMsg.Text = Localization.Instance["tell_sms_limited"] + Environment.NewLine + Localization.Instance["wait_a_min"];
                        }
                        else if (MyClass.vbStartsWith(response, "false,iplimited")) //too much tries
                        {
                            lblMsg.Text = Localization.Instance["ip_sms_limited"] + Environment.NewLine + Localization.Instance["wait_a_min"];
                        }
                        else if (MyClass.vbStartsWith(response, "false,sql")) //database err
                        {
                            lblMsg.Text = Localization.Instance["database_err"] + Environment.NewLine + Localization.Instance["try_again"];
                        }
                        else if (MyClass.vbStartsWith(response, "false,try")) //request err
                        {
                            lblMsg.Text = Localization.Instance["server_err"] + Environment.NewLine + Localization.Instance["try_again"];
                        }
                        else if (MyClass.vbStartsWith(response, "false,sms")) //sms system err
                        {
                            lblMsg.Text = Localization.Instance["sms_system_err"] + Environment.NewLine + Localization.Instance["try_again"];
                        }
                        else
                        {
                            lblMsg.Text = Localization.Instance["try_again_err"];
                        }


                    }
                    else
                    {
                        lblMsg.Text = Localization.Instance["try_again_err"];
                    }
                }
                catch (Exception e1)
                {
                    Console.WriteLine(e1.Message);
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    lblMsg.Text = Localization.Instance["try_again_err"];
                }
            }
        }

        private async void btnSendSmsCancel_Clicked(object sender, EventArgs e)
        {
            // Returns to the mobile step and then shows change_tell; the order matters because
            // CancelLogin clears lblMsg.
            CancelLogin();
            lblMsg.Text = Localization.Instance["change_tell"];
        }


        private void CancelLogin()
        {
            // Shared reset called from the constructor, timer expiry, the cancel button and a
            // successful login; the timer keeps firing afterwards but idles while this flag is
            // false.
            IsTimerRunning = false;
            LoginStep = 0;
            lblMsg.Text = "";
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            slMobile.IsVisible = true;
            slSms.IsVisible = false;

        }

        private void clkLogo_Tapped(object sender, EventArgs e)
        {
            // Only the exact order logo, title, logo, logo reaches 4, and the send button turns
            // Blue at that point.
            if (BiSms == 0) BiSms = 1;
            else if (BiSms == 2) BiSms = 3;
            else if (BiSms == 3)
            {

                BiSms = 4;
                btnSendMobile.BackgroundColor = Color.Blue;
            }
            else BiSms = 100;


        }

        private void clkTitle_Tapped(object sender, EventArgs e)
        {
            // A title tap advances only from state 1; from any other state it moves to 100.
            if (BiSms == 1) BiSms = 2;
            else BiSms = 100;


        }

        private void clkClear_Tapped(object sender, EventArgs e)
        {
            // The only way out of state 100; it also restores the send button's SteelBlue colour.
            BiSms = 0;
            btnSendMobile.BackgroundColor = Color.SteelBlue;

        }
    }
}

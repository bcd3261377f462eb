/*
 * Runs the timed visual feedback on the device-serial page and a single tag check against the
 * server. A timer callback marshals to the main thread to run Report, which blinks the
 * select-device button until a device string longer than ten characters is selected and hides the
 * info label once InfoCounter passes its limit. Report2 toggles the count label's background and
 * the device image. TestTag posts the tag, club, race, device and LastId, and on a matching
 * "test," reply calls SendPigeon and stores the returned id as LastId.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using MELVOTIX.Models;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class SerialByDevice : ContentPage
    {
        /// <summary>
        /// Resetting to 20, one above InfoCounterMAX, keeps the label hidden on every later tick
        /// until something sets InfoCounter back to 0.
        /// </summary>
        private static int InfoCounterCOUNT = 20;
        private static int InfoCounterMAX = 19;

        async void Report()
        {
            try
            {
                if (MyClass.vbLength(App.StrDavariSelectedDevice)>10)
                  buttonSelectDevice.TextColor = Color.White;
                else if (buttonSelectDevice.TextColor == Color.White)
                    buttonSelectDevice.TextColor = Color.Yellow;
                else buttonSelectDevice.TextColor = Color.White;
                InfoCounter++;
                // Starting from 0, ticks that bring the counter to 1 through 19 show the label and
                // the 20th hides it.
                if (InfoCounter > InfoCounterMAX)
                {
                    InfoCounter = InfoCounterCOUNT;
                    lblInfo.IsVisible = false;
                }
                else lblInfo.IsVisible = true;
            }
            catch
            {
            }
        }
        async void Report2()
        {
            try
            {
                if (lblCount.BackgroundColor == Color.Transparent) lblCount.BackgroundColor = Color.LightYellow;
                else lblCount.BackgroundColor = Color.Transparent;
                // With a selected device the image alternates on each call; otherwise a fixed
                // image is shown.
                if (MyClass.vbLength(App.StrDavariSelectedDevice) > 10)
                {
                    DeviceImgTf = !DeviceImgTf;
                    if (DeviceImgTf) imgDevice.Source = "madar.png";
                    else imgDevice.Source = "madar0.png";
                }
                else imgDevice.Source = "madar00.png";
            }
            catch
            {
            }
        }

        void OnTimer1Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Task.Run(() =>
            {
                // The timer fires off the UI thread, so the label and button changes are posted to
                // the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Report();
                });
            });
        }


        async Task<int> TestTag(string input0)
        {
            // The break at the end ends the loop after one attempt, and it is skipped when there
            // is no connection.
            while (true && MyClass.INTERNET())
            {
                try
                {
                    string s = await MyClass.SendRequestPostAsync(new MELVOTIX.Models.Req()
                    {
                        req = "testdevicetag",
                        v0 = App.selecteddavari.f_clubid,
                        v1 = App.selecteddavari.f_racingid.ToString(),
                        v2 = App.StrDavariSelectedDevice,
                        v3 = LastId
                    });
                    if (MyClass.vbStartsWith(s, "test,"))
                    {
                        clv1.ItemsSource = null;
                        part_madar.IsVisible = true;
                        PigeonPopup.IsVisible = false;
                        boxDOD2.IsVisible = false;
                        string[] ids = s.Split(',');
                        // A reply such as "test,ABC123,57" with Tag "ABC123" passes: it has three
                        // fields, an id longer than five characters, a non-empty next id, and the
                        // id matches Tag.
                        if (ids.Length > 2 && MyClass.vbLength(ids[1]) > 5 && MyClass.vbLength(ids[2]) > 0 && Tag == ids[1])
                        {
                            int i = await SendPigeon(Tag);
                            // A zero result from SendPigeon shows the info text in red; any other
                            // result shows it in green.
                            if (i == 0)  lblInfo.TextColor = Color.Red;
                            else lblInfo.TextColor = Color.Green;
                            LastId = ids[2];
                            InfoCounter = 0;
                            SendStep = 0;
                            return 0;
                        }
                        else
                        {
                            { InfoCounter = 0; lblInfo.Text = Localization.Instance["reg_rac_pgn_err"] + Environment.NewLine + Localization.Instance["def_chp_red_err"] + Environment.NewLine + Localization.Instance["try_again"]; lblInfo.TextColor = Color.Red; SendStep = 0; ids = null; }
                        }
                    }
                }
                catch { }
                break;
            }
            return 0;
        }


    }

}

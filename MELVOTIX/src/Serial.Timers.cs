/*
 * Runs the page's periodic work from two timer callbacks. Timer2 ticks consume a 12-character Tag
 * in steps tracked by SendStep: step 0 lists matches with ShowPigeonList, and step 2 calls
 * SendPigeon if the tag equals the selected row's code. Timer2 also counts InfoCounter up to time
 * out lblInfo. Timer3 ticks blink lblCount and poll GetPigeonCount less often. The Sending and
 * Timer3ing flags stop a new tick from repeating async work that an earlier tick is still
 * awaiting.
 */
using MELVOTIX.Models;
using System;
using System.Text.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class Serial : ContentPage
    {
        /// <summary>
        /// InfoCounter set to 0 keeps lblInfo shown for 20 ticks (1 through 19, then 20 hides it).
        /// InfoCounterCOUNT hides it on the next tick, because 21 exceeds 19 and the counter is
        /// pinned back at 20.
        /// </summary>
        private static int InfoCounterCOUNT = 20;
        private static int InfoCounterMAX = 19;

        private void OnTimer2Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            HandleScannedTag();
            Device.BeginInvokeOnMainThread(() =>
            {
                InfoCounter++;
                if (InfoCounter > InfoCounterMAX)
                {
                    InfoCounter = InfoCounterCOUNT;
                    lblInfo.IsVisible = false;
                }
                else
                {
                    lblInfo.IsVisible = true;
                }
            });
        }

        private void OnTimer3Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            BlinkCounterAndRefresh();
        }

        private void HandleScannedTag()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // This flag is read and set on the main thread, so later ticks skip their work
                    // while this one awaits ShowPigeonList or SendPigeon.
                    if (Sending == false)
                    {
                        if (MyClass.vbLength(Tag) == 12)
                        {
                            Sending = true;
                            Tag2 = Tag;
                            // Clearing Tag means each scan is handled once. A tag read while
                            // SendStep is 1 is consumed with no other effect.
                            Tag = "";
                            if (SendStep == 0)
                            {
                                int sx = await ShowPigeonList(Tag2);
                                if (sx == 0)
                                {
                                    InfoCounter = 0;
                                    lblInfo.TextColor = Color.Red;
                                }
                                else
                                {
                                    lblInfo.TextColor = Color.Blue;
                                    SendStep = 1;
                                    // The blue result hides on the next tick, while a red failure
                                    // stays visible for the full display time.
                                    InfoCounter = Serial.InfoCounterCOUNT;
                                }
                            }
                            else if (SendStep == 2)
                            {
                                clv1.ItemsSource = null;
                                PigeonPopup.IsVisible = false;
                                boxDOD2.IsVisible = false;


                                // A mismatch shows the error and restarts at SendStep 0.
                                if (Tag2 != tags[SelectedRow].code)
                                {
                                    InfoCounter = 0;
                                    lblInfo.Text = Localization.Instance["reg_rac_pgn_err"] + Environment.NewLine + Localization.Instance["def_chp_red_err"] + Environment.NewLine + Localization.Instance["try_again"];
                                    lblInfo.TextColor = Color.Red;
                                    SendStep = 0;
                                }
                                else
                                {
                                    int sx = await SendPigeon(Tag2);
                                    InfoCounter = 0;
                                    SendStep = 0;
                                    if (sx == 0)
                                    {
                                        lblInfo.TextColor = Color.Red;
                                    }
                                    else
                                    {
                                        lblInfo.TextColor = Color.Green;
                                    }

                                }



                            }

                            Sending = false;
                        }
                    }
                }
                catch
                {
                    // Resetting the flag after an exception lets a later scan be processed.
                    Sending = false;
                }
            });
        }

        private void BlinkCounterAndRefresh()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (lblCount.BackgroundColor == Color.Transparent)
                {
                    lblCount.BackgroundColor = Color.LightYellow;
                }
                else
                {
                    lblCount.BackgroundColor = Color.Transparent;
                }



                // This guard stops ticks that arrive while GetPigeonCount is awaited from starting
                // a second poll.
                if (!Timer3ing)
                {
                    Timer3ing = true;
                    Timer3ingC++;

                    if (Timer3ingC > 10)
                    {
                        // The clamp holds the counter at 11, so polling repeats on every tick
                        // until a call returns 1. Example: after a return of 1, ticks raise it
                        // from 2 to 11, so the next poll comes ten ticks later.
                        Timer3ingC = 11;
                    }

                    if (Timer3ingC > 10)
                    {

                        int a = await GetPigeonCount();
                        switch (a)
                        {
                            case 1:
                                Timer3ingC = 1;
                                break;

                        }


                    }




                    Timer3ing = false;
                }

            });

        }
    }
}

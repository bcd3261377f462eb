/*
 * Drives a two-scan tag workflow and the page's periodic status displays. A 12-character value in
 * Tag is taken only while Sending is clear. In SendStep 0 it opens the pigeon list and moves to
 * step 1 if ShowPigeonList returns nonzero. In step 2 the scan must equal the code of
 * tags[SelectedRow] before SendPigeon runs, and every outcome in step 2 returns to step 0.
 * ProcessTagOnMainThread and ProcessTag follow the same flow, the first posting it to the UI
 * thread; the blink methods flash labels, pace GetPigeonCount through Timer3ingC, and read
 * InfoCounter, which the tag flow sets, to decide how long lblInfo stays shown.
 */
using FFImageLoading.Forms;
using MELVOTIX.Models;
using Plugin.SimpleAudioPlayer;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MELVOTIX
{
    public partial class Madar : ContentPage
    {
        /// <summary>
        /// Loading InfoCounter with 20 makes the next BlinkMadarStatus call push it past
        /// InfoCounterMAX (19) and hide lblInfo at once. Loading 0 keeps it shown for 19 calls.
        /// </summary>
        private static int InfoCounterCOUNT = 20;
        private static int InfoCounterMAX = 19;

        private void ProcessTagOnMainThread() 
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Sending keeps a second tag out while an awaited call is in flight. Only
                    // values whose MyClass.vbLength is exactly 12 are handled; anything else stays
                    // in Tag.
                    if (!Sending && MyClass.vbLength(Tag) == 12)
                    {
                        Sending = true;
                        // Tag is copied and then cleared, so the scan being handled stays fixed in
                        // Tag2 across the awaits while Tag can collect the next one.
                        Tag2 = Tag;
                        Tag = "";
                        
                        if (SendStep == 0)
                        {
                            // A zero result keeps the step at 0 and shows the message in red with
                            // InfoCounter 0, so it stays visible.
                            if (await ShowPigeonList(Tag2) == 0)
                            {
                                InfoCounter = 0;
                                lblInfo.TextColor = Color.Red;
                            }
                            else
                            {
                                lblInfo.TextColor = Color.Blue;
                                SendStep = 1;
                                // InfoCounterCOUNT hides lblInfo on the next blink while the list
                                // waits for a row to be chosen.
                                InfoCounter = InfoCounterCOUNT;
                            }
                        }
                        else if (SendStep == 1)
                        {
                            //wait for press on a row
                        }
                        else if (SendStep == 2)
                        {
                            // The list and its overlay are closed before the comparison, so they
                            // close whether or not the second scan matches.
                            clv1.ItemsSource = null;
                            PigeonPopup.IsVisible = false;
                            boxDOD2.IsVisible = false;
                            // The second scan must be the same code as the chosen row. A mismatch
                            // shows a three-line error and restarts at step 0 without sending.
                            if (Tag2 != tags[SelectedRow].code) 
                            {
                                InfoCounter = 0;

                                lblInfo.Text = Localization.Instance["reg_rac_pgn_err"] + Environment.NewLine + Localization.Instance["def_chp_red_err"] + Environment.NewLine + Localization.Instance["try_again"];

                                lblInfo.TextColor = Color.Red;
                                SendStep = 0;
                            }
                            else
                            {
                                int s = await SendPigeon(Tag2);
                                InfoCounter = 0;
                                SendStep = 0;
                                // SendPigeon returning 0 is shown in red and any other value in
                                // green; either way the flow is back at step 0.
                                if (s==0)
                                    lblInfo.TextColor = Color.Red;
                                else
                                    lblInfo.TextColor = Color.Green;
                            }
                        }


                        Sending = false;
                    }
                } catch (Exception ex) {
                    // Sending is also cleared on failure, otherwise every later tag would be
                    // ignored.
                    System.Diagnostics.Debug.WriteLine(ex);
                    Sending = false;
                }
            });
        }

        async private void ProcessTag()
        {
            try
            {
                if (Sending || MyClass.vbLength(Tag) != 12)
                    return;

                Sending = true;
                Tag2 = Tag;
                Tag = "";

                // SendStep 1 has no case, so a scan arriving then is consumed from Tag and dropped
                // while a row press is awaited.
                switch (SendStep)
                {
                    case 0:
                        bool found = await ShowPigeonList(Tag2) != 0;
                        if (found)
                        {
                            lblInfo.TextColor = Color.Blue;
                            SendStep = 1;
                            InfoCounter = InfoCounterCOUNT;
                        }
                        else
                        {
                            InfoCounter = 0;
                            lblInfo.TextColor = Color.Red;
                        }
                        break;

                    case 2:
                        clv1.ItemsSource = null;
                        PigeonPopup.IsVisible = false;
                        boxDOD2.IsVisible = false;

                        bool sameTag = Tag2 == tags[SelectedRow].code;
                        if (sameTag)
                        {
                            int sent = await SendPigeon(Tag2);
                            InfoCounter = 0;
                            SendStep = 0;
                            lblInfo.TextColor = sent == 0 ? Color.Red : Color.Green;
                        }
                        else
                        {
                            InfoCounter = 0;
                            string[] lines =
                            {
                                Localization.Instance["reg_rac_pgn_err"],
                                Localization.Instance["def_chp_red_err"],
                                Localization.Instance["try_again"]
                            };
                            // Builds the same three localized lines as the UI-thread method,
                            // separated by newlines.
                            lblInfo.Text = string.Join(Environment.NewLine, lines);
                            lblInfo.TextColor = Color.Red;
                            SendStep = 0;
                        }
                        break;
                }

                Sending = false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
                Sending = false;
            }
        }

        private void BlinkCountOnMainThread() 
        {

            Device.BeginInvokeOnMainThread(async () =>
            {
                // The highlight toggles on every call, even while a count refresh is still
                // pending.
                if (lblCount.BackgroundColor == Color.Transparent)
                    lblCount.BackgroundColor = Color.LightYellow;
                else 
                    lblCount.BackgroundColor = Color.Transparent;
            
                // Timer3ing keeps a second refresh from starting while GetPigeonCount is awaited.
                if (!Timer3ing)
                {
                    Timer3ing = true;
                    Timer3ingC = Timer3ingC + 1;
                    // Timer3ingC is capped at 11, so once it passes 10 every call retries
                    // GetPigeonCount until one returns 1. That resets it to 1, and the tenth call
                    // after that refreshes again.
                    if (Timer3ingC > 10)
                        Timer3ingC = 11;
                    if (Timer3ingC > 10) 
                    {
                        int s = await GetPigeonCount();
                        if (s == 1)
                            Timer3ingC = 1;
                    }
                    Timer3ing = false;
                }
            });
        }

        async private void BlinkCount()
        {
            lblCount.BackgroundColor = lblCount.BackgroundColor == Color.Transparent
                ? Color.LightYellow
                : Color.Transparent;

            if (Timer3ing)
                return;

            Timer3ing = true;
            // Math.Min gives the same cap at 11 and the same pacing as BlinkCountOnMainThread.
            Timer3ingC = Math.Min(Timer3ingC + 1, 11);
            if (Timer3ingC > 10 && await GetPigeonCount() == 1)
                Timer3ingC = 1;
            Timer3ing = false;
        }

        void BlinkMadarStatus() 
        {
            try
            {
                // IAmTF alternates on each call and drives both the bold flashing of lblInfo and
                // the icon flip.
                IAmTF = !IAmTF;
                InfoCounter = InfoCounter + 1;
                // Starting from 0, the message is shown while the counter is 1 to 19. The call
                // that reaches 20 hides it and pins the counter at 20, so it stays hidden.
                if (InfoCounter > InfoCounterMAX)
                {
                    InfoCounter = InfoCounterCOUNT;
                    lblInfo.IsVisible = false;
                }
                else
                {
                    lblInfo.IsVisible = true;
                    if (IAmTF)
                        lblInfo.FontAttributes = FontAttributes.Bold;
                    else 
                        lblInfo.FontAttributes = FontAttributes.None;
                }
                IAmCounter = IAmCounter + 1;
                // IAmCounter is capped at 20. Once it reaches 19 the label switches to the
                // scanning text and stays there until the counter is lowered.
                if (IAmCounter > 19)
                    IAmCounter = 20; 
                
                if (IAmCounter > 18)
                {
                    SearchDot = SearchDot + ".";
                    // Dots grow by one per call, and a sixth dot clears the string, so the text
                    // cycles through one to five dots and then empty.
                    if (MyClass.vbLength(SearchDot) > 5)
                        SearchDot = "";

                    lblMadar.Text = Localization.Instance["scn_mas_dev"] + " " + SearchDot;
                    lblMadar.TextColor = Color.Black;
                    imgMadar.Source = "madar00.png";
                }
                else
                {
                    lblMadar.Text = Localization.Instance["master_device_is_on"];
                    lblMadar.TextColor = Color.DarkBlue;
                    // While the device is shown as on, the icon alternates between two images in
                    // step with IAmTF.
                    if (IAmTF)
                        imgMadar.Source = "madar.png";
                    else 
                        imgMadar.Source = "madar0.png";
                    
                }
            }
            catch 
            {
            }
        }
    }
}

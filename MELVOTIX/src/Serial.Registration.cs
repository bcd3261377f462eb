/*
 * Runs a two-step lookup-and-register flow on this page. The user types a tag, and ShowPigeonList
 * posts it and loads the JSON reply into tags and the list. Tapping a row fills the popup from
 * that record and sets SendStep to 2. Register then posts the typed code with the selected
 * record's fields through SendPigeon. SendStep (0 idle, 1 list shown, 2 popup open), SelectedRow
 * and the Sending flag are shared by all handlers, and Sending blocks overlapping requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using MELVOTIX.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MELVOTIX
{
    public partial class Serial : ContentPage
    {
        /// <summary>
        /// Returns 1 only when the reply starts with "add,true", and otherwise returns 0. The
        /// request carries the code, the selected row's pelak and tell, and the race id. An
        /// out-of-range SelectedRow throws inside the try and is reported as a send error.
        /// </summary>
        private async Task<int> SendPigeon(string iiCode)
        {
            int ssR = 0;

            part_retry.IsVisible = false;
            // With no connection it returns 0 before the busy indicator is shown, so no visibility
            // needs restoring.
            if (MyClass.INTERNET() != true) { InfoCounter = 0; lblInfo.Text = Localization.Instance["no_internet"] + Environment.NewLine + Localization.Instance["try_again"]; return ssR; }

            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            buttonClear.IsVisible = false;
            // stL2 is always the opposite of buttonClear, so exactly one of the two is visible.
            stL2.IsVisible = !buttonClear.IsVisible;

            try
            {
                Req x = new Req();
                x.req = "davarokcode";
                x.v0 = iiCode;
                x.v1 = tags[SelectedRow].pelak;
                x.v2 = App.selecteddavari.f_racingid.ToString();
                x.v3 = tags[SelectedRow].tell;

                var y = await MyClass.SendRequestPostAsync(x);
                // The error prefix is checked first. For "add,false,X" the server text "X" is
                // shown as is, with the prefix removed.
                if (MyClass.vbStartsWith(y, App.ErrorOfSendRequest) == true) { lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine + Localization.Instance["try_again"]; }
                else if (MyClass.vbStartsWith(y, "add,true") == true) { Timer3Counter++; lblCount.Text = Localization.Instance["serialed_count"] + " " + Timer3Counter.ToString() + " " + Localization.Instance["pigeon1"]; lblInfo.Text = Localization.Instance["add_pgn_rac_ok"] + Environment.NewLine + Localization.Instance["pgn_plk_no"] + " " + tags[SelectedRow].pelak + Environment.NewLine + Localization.Instance["rac_cod"] + " " + iiCode + Environment.NewLine + Localization.Instance["user_tell"] + " " + tags[SelectedRow].tell + Environment.NewLine; ssR = 1; }
                else if (MyClass.vbStartsWith(y, "add,false,") == true) { lblInfo.Text = y.Replace("add,false,", ""); }
                else lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine + Localization.Instance["try_again"];
            }
            catch
            {
                lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine + Localization.Instance["try_again"];
            }

            // Reached on both success and failure because the catch swallows exceptions, so the
            // busy state is always cleared.
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;

            return ssR;
        }

        /// <summary>
        /// Returns the number of records received, or 0 on no connection, an error, a short reply
        /// or an exception.
        /// </summary>
        private async Task<int> ShowPigeonList(string iiPelak)
        {
            int ssR = 0;

            part_retry.IsVisible = false;
            if (MyClass.INTERNET() != true) { InfoCounter = 0; lblInfo.Text = Localization.Instance["no_internet"] + Environment.NewLine + Localization.Instance["try_again"]; return ssR; }

            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            buttonClear.IsVisible = false;
            stL2.IsVisible = !buttonClear.IsVisible;

            try
            {
                // The list is cleared before the request, so stale rows disappear even when the
                // lookup fails.
                clv1.ItemsSource = null;

                Req x = new Req();
                x.req = "serialtag";
                x.v0 = iiPelak;
                x.v1 = App.selecteddavari.f_clubid;
                x.v2 = App.selecteddavari.f_racingid.ToString();


                var y = await MyClass.SendRequestPostAsync(x);
                if (MyClass.vbStartsWith(y, App.ErrorOfSendRequest) == true) { lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine + Localization.Instance["try_again"]; }
                else if (MyClass.vbLength(y) < 10) { lblInfo.Text = Localization.Instance["pgn_not_fnd_plk"]; }
                else
                {
                    // This replaces tags, so a SelectedRow from an earlier search now indexes the
                    // new list.
                    tags = JsonSerializer.Deserialize<List<MadarTagType>>(y);
                    part_view.IsVisible = true;

                    for (int ax = 0; ax < tags.Count; ax++)
                    {
                        // id is the 1-based position. slTag_Tapped subtracts one from the tapped
                        // row's parameter to index tags.
                        tags[ax].id = ax + 1;
                        tags[ax].height1 = height1;
                        tags[ax].width1 = width1;
                        tags[ax].width2 = width2;
                        tags[ax].width3 = width3;
                        tags[ax].margin1 = margin1;
                        tags[ax].padding1 = padding1;
                        tags[ax].color1 = "DarkBlue";
                        tags[ax].color2 = "Blue";
                        tags[ax].fontsize = fontsize;

                        // An image value without ".jpg" (case-insensitive) falls back to a bundled
                        // default. For example, "a.PNG" becomes "xprofile.png". The popup image
                        // taps later reject that default because it lacks ".jpg".
                        if (string.IsNullOrEmpty(tags[ax].userimg) == true) { tags[ax].userimg = "xprofile.png"; }
                        else
                        {
                            if (tags[ax].userimg.ToLower().Contains(".jpg") != true) { tags[ax].userimg = "xprofile.png"; }
                        }

                        if (string.IsNullOrEmpty(tags[ax].pigeonimg) == true) { tags[ax].pigeonimg = "xpigeon.png"; }
                        else
                        {
                            if (tags[ax].pigeonimg.ToLower().Contains(".jpg") != true) { tags[ax].pigeonimg = "xpigeon.png"; }
                        }
                    }

                    // ToList hands the view a new list object holding the same records.
                    clv1.ItemsSource = tags.ToList();
                    if (tags.Count > 0) { buttonClear.IsVisible = true; }
                    stL2.IsVisible = !buttonClear.IsVisible;

                    ssR = tags.Count;
                }
            }
            catch
            {
                lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine + Localization.Instance["try_again"];
            }

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            // The result area is shown even after a failure, so lblInfo stays visible.
            part_view.IsVisible = true;

            return ssR;
        }

        /// <summary>
        /// Reads the CommandParameter of the first gesture recognizer on the tapped StackLayout. A
        /// parameter of "3" shows "3" and sets SelectedRow to 2. A non-numeric value, a failed cast
        /// or a bad index lands in the empty catch and nothing happens.
        /// </summary>
        private async void slTag_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) return;
                var ssS = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (ssS == null) return;
                string ssC = ssS.CommandParameter.ToString();
                if (string.IsNullOrEmpty(ssC) == true) return;

                int ssA = int.Parse(ssC);
                // Values below 1 would give a negative index, so they are ignored.
                if (ssA < 1) return;
                lblPopRotbe.Text = ssA.ToString();
                ssA = ssA - 1;
                SelectedRow = ssA;

                imgPigeonPop.Source = tags[ssA].pigeonimg;
                imgUserPop.Source = tags[ssA].userimg;
                lblPopPigeonName.Text = tags[ssA].namekabotar;
                lblPopPigeonPelakA.Text = tags[ssA].salpelak;
                lblPopPigeonPelakB.Text = tags[ssA].keshvarpelak;
                lblPopPigeonPelakC.Text = tags[ssA].pelak;
                lblPopPigeonPelakD.Text = tags[ssA].rangpelak;
                lblPopPigeonColor.Text = tags[ssA].rangkabotar;
                lblPopPigeonGender.Text = tags[ssA].jensiat;
                lblPopMorabi.Text = tags[ssA].username;
                lblPopMasafat.Text = tags[ssA].tell;

                // Step 2 is the only state in which buttonRegister_Clicked proceeds.
                SendStep = 2;
                boxDOD2.IsVisible = true;
                PigeonPopup.IsVisible = true;
                // The overlay fades in over 50 ms, then the frame over 300 ms. The close handlers
                // reverse this order.
                await PigeonPopup.FadeTo(1, 50);
                await popFrame.FadeTo(1, 300);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Resets to step 0 and empties the list. tags and SelectedRow keep their old values.
        /// </summary>
        private void buttonClear_Clicked(object sender, EventArgs e)
        {
            SendStep = 0;
            clv1.ItemsSource = null;
            buttonClear.IsVisible = false;
            stL2.IsVisible = !buttonClear.IsVisible;
            txtPelak.Text = "";
        }

        private async void buttonSend_Clicked(object sender, EventArgs e)
        {
            // The length check runs before the Sending guard, so a short tag shows its toast even
            // while a request is in flight.
            if (MyClass.vbLength(txtPelak.Text) < 3) { MyClass.ShowToast(Localization.Instance["error"] + Environment.NewLine + Localization.Instance["inp_plk_err"]); return; }
            if (Sending == true) return;

            Sending = true;
            // Sending stays true across the await, so repeated taps during the request are
            // ignored.
            int ssR = await ShowPigeonList(txtPelak.Text);
            // Zero results reset InfoCounter and colour the message red. Any results set step 1
            // and start InfoCounter from InfoCounterCOUNT.
            if (ssR == 0) { InfoCounter = 0; lblInfo.TextColor = Color.Red; }
            else { lblInfo.TextColor = Color.Blue; SendStep = 1; InfoCounter = InfoCounterCOUNT; }
            Sending = false;
        }

        private async void buttonRegister_Clicked(object sender, EventArgs e)
        {
            // Works only after a row was tapped (step 2) with a non-negative SelectedRow.
            if (SendStep != 2 || SelectedRow < 0) return;
            if (MyClass.vbLength(txtCode.Text) < 3) { MyClass.ShowToast(Localization.Instance["error"] + Environment.NewLine + Localization.Instance["inp_rc_cod_err"]); return; }
            if (Sending == true) return;

            Sending = true;
            clv1.ItemsSource = null;
            // The popup is hidden at once, without the fade used by the close handlers.
            PigeonPopup.IsVisible = false;
            boxDOD2.IsVisible = false;
            int ssR = await SendPigeon(txtCode.Text);
            InfoCounter = 0;
            // The step returns to 0 whatever the outcome, so the user must search again before
            // registering another record.
            SendStep = 0;
            if (ssR == 0) lblInfo.TextColor = Color.Red;
            else { lblInfo.TextColor = Color.Green; txtCode.Text = ""; }
            Sending = false;
        }

        private async void btnPopClose_Clicked(object sender, EventArgs e)
        {
            // Going back to step 1 makes Register a no-op until another row is tapped.
            SendStep = 1;
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD2.IsVisible = false;
        }

        /// <summary>
        /// Same close sequence as btnPopClose_Clicked, wired to a different tap target.
        /// </summary>
        private async void TapGestureRecognizer1_Tapped(object sender, EventArgs e)
        {
            SendStep = 1;
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD2.IsVisible = false;
        }

        /// <summary>
        /// Same close sequence again, for a third tap target.
        /// </summary>
        private async void TapGestureRecognizer2_Tapped(object sender, EventArgs e)
        {
            SendStep = 1;
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD2.IsVisible = false;
        }

        /// <summary>
        /// Opens the full-size viewer only for a ".jpg" source. Title and source are passed through
        /// App.ImgAxTitle and App.ImgAxSource before AxView is pushed.
        /// </summary>
        private async void TapimgPigeonPop(object sender, EventArgs e)
        {
            if (SelectedRow < 0) MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
            else
            {
                if (string.IsNullOrEmpty(tags[SelectedRow].pigeonimg) == true) MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
                else
                {
                    if (tags[SelectedRow].pigeonimg.ToLower().Contains(".jpg") != true) MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
                    else
                    {
                        App.ImgAxTitle = tags[SelectedRow].namekabotar;
                        App.ImgAxSource = tags[SelectedRow].pigeonimg;
                        await Navigation.PushModalAsync(new AxView(), App.animationTF); return;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors TapimgPigeonPop for the user image, using username as the title.
        /// </summary>
        private async void TapimgUserPop(object sender, EventArgs e)
        {
            if (SelectedRow < 0) MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
            else
            {
                if (string.IsNullOrEmpty(tags[SelectedRow].userimg) == true) MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                else
                {
                    if (tags[SelectedRow].userimg.ToLower().Contains(".jpg") != true) MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                    else
                    {
                        App.ImgAxTitle = tags[SelectedRow].username;
                        App.ImgAxSource = tags[SelectedRow].userimg;
                        await Navigation.PushModalAsync(new AxView(), App.animationTF); return;
                    }
                }
            }
        }
    }
}

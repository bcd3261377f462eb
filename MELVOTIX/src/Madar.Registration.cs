/*
 * Handles a pigeon lookup-and-register flow on this page. ShowPigeonList posts a "madartag"
 * request with a tag value and the club id, and deserializes the JSON reply into the shared tags
 * list. It then numbers each entry from 1, stamps layout values and placeholder images on it, and
 * binds it to clv1. Tapping a row fills a popup from that entry and sets SelectedRow. SendPigeon
 * and the image taps read tags[SelectedRow], so a list must be loaded and a row tapped before they
 * run. SendStep records the stage: 0 after clearing, 2 while the popup is open, and 1 after it
 * closes.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class Madar : ContentPage
    {
        /// <summary>
        /// Stores a fixed string in the page's Tag property; Button_Clicked below stores a
        /// different fixed string.
        /// </summary>
        private void Button_Clicked_1(object sender, EventArgs e)
        {
            Tag = "0000004e3876";
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            Tag = "0000004e3a74";
        }

        /// <summary>
        /// Posts a "madaroktag" request for the selected row and returns 1 if the server accepts
        /// it, otherwise 0; the outcome is shown in lblInfo.
        /// </summary>
        private async Task<int> SendPigeon(string iiTag)
        {
            int ssR = 0;

            part_retry.IsVisible = false;

            // Without a connection it returns 0 before the spinner is shown or any part is hidden,
            // and only InfoCounter and lblInfo change.
            if (!MyClass.INTERNET())
            {
                InfoCounter = 0;

                lblInfo.Text = Localization.Instance["no_internet"] + Environment.NewLine + Localization.Instance["try_again"];

                return ssR;
            }

            // The spinner is shown and the result parts are hidden while the request runs; the
            // steps after the try block undo this on every outcome.
            ai1.IsVisible = true;

            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            part_madar.IsVisible = false;
            buttonClear.IsVisible = false;

            try
            {
                // v1 and v3 come from the tapped row and v2 from the selected race. A bad
                // SelectedRow throws here and ends in the catch below.
                var tagR = await MyClass.SendRequestPostAsync(new Req { req = "madaroktag", v0 = iiTag, v1 = tags[SelectedRow].pelak, v2 = App.selecteddavari.f_racingid.ToString(), v3 = tags[SelectedRow].tell });
                if (MyClass.vbStartsWith(tagR, App.ErrorOfSendRequest))
                {
                    lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine + Localization.Instance["try_again"];
                }
                else if (MyClass.vbStartsWith(tagR, "add,true"))
                {
                    // Timer3Counter counts accepted sends on this page instance and feeds the
                    // running total in lblCount.
                    Timer3Counter++;
                    lblCount.Text = Localization.Instance["serialed_count"] + " " + Timer3Counter.ToString() + " " + Localization.Instance["pigeon1"];
                    lblInfo.Text = Localization.Instance["add_pgn_rac_ok"] + Environment.NewLine + Localization.Instance["pgn_plk_no"] + " " + tags[SelectedRow].pelak + Environment.NewLine + Localization.Instance["user_tell"] + " " + tags[SelectedRow].tell + Environment.NewLine;
                    ssR = 1;
                }
                else if (MyClass.vbStartsWith(tagR, "add,false,"))
                {
                    // The server's own message follows the prefix, so a reply of "add,false,xyz"
                    // shows just "xyz".
                    lblInfo.Text = tagR.Replace("add,false,", "");
                }
                else
                {
                    lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine + Localization.Instance["try_again"];
                }
            }
            catch
            {
                lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine + Localization.Instance["try_again"];
            }

            // The parts are restored on success, rejection and exception alike; part_retry stays
            // hidden.
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
            part_madar.IsVisible = true;

            return ssR;
        }

        /// <summary>
        /// Opens the detail popup for a tapped row. Any failure, including a non-numeric parameter,
        /// is swallowed by the catch.
        /// </summary>
        private async void slTag_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender is null)
                { return; }

                TapGestureRecognizer tapGestureRecognizer = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (tapGestureRecognizer is null)
                { return; }

                string cp = tapGestureRecognizer.CommandParameter.ToString();
                if (string.IsNullOrEmpty(cp))
                { return; }

                // The parameter is the 1-based id that ShowPigeonList assigned, so "3" selects
                // tags[2] while the popup rank label still shows 3.
                int id = int.Parse(cp);
                if (id < 1)
                { return; }

                lblPopRotbe.Text = id.ToString();

                id -= 1;

                SelectedRow = id;

                imgPigeonPop.Source = tags[id].pigeonimg;
                imgUserPop.Source = tags[id].userimg;

                lblPopPigeonName.Text = tags[id].namekabotar;
                lblPopPigeonPelakA.Text = tags[id].salpelak;
                lblPopPigeonPelakB.Text = tags[id].keshvarpelak;
                lblPopPigeonPelakC.Text = tags[id].pelak;
                lblPopPigeonPelakD.Text = tags[id].rangpelak;
                lblPopPigeonColor.Text = tags[id].rangkabotar;
                lblPopPigeonGender.Text = tags[id].jensiat;
                lblPopMorabi.Text = tags[id].username;
                lblPopMasafat.Text = tags[id].tell;

                // Marks the popup as open; each close handler sets SendStep back to 1.
                SendStep = 2;

                boxDOD2.IsVisible = true;
                PigeonPopup.IsVisible = true;

                // The overlay fades in first and the frame second; the close handlers reverse this
                // order.
                await PigeonPopup.FadeTo(1, 50);
                await popFrame.FadeTo(1, 300);

            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Empties the list view and sets SendStep to 0. The tags list and SelectedRow keep their
        /// values.
        /// </summary>
        private void buttonClear_Clicked(object sender, EventArgs e)
        {
            SendStep = 0;

            clv1.ItemsSource = null;

            buttonClear.IsVisible = false;
        }

        /// <summary>
        /// This and the two tap handlers below close the popup the same way: frame first, then
        /// overlay, then both are hidden.
        /// </summary>
        private async void btnPopClose_Clicked(object sender, EventArgs e)
        {
            SendStep = 1;

            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);

            PigeonPopup.IsVisible = false;
            boxDOD2.IsVisible = false;
        }

        private async void TapGestureRecognizer1_Tapped(object sender, EventArgs e)
        {
            SendStep = 1;

            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);

            PigeonPopup.IsVisible = false;
            boxDOD2.IsVisible = false;
        }

        private async void TapGestureRecognizer2_Tapped(object sender, EventArgs e)
        {
            SendStep = 1;

            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);

            PigeonPopup.IsVisible = false;
            boxDOD2.IsVisible = false;
        }

        /// <summary>
        /// Opens the pigeon image full-screen, but only when its path contains ".jpg" in any case.
        /// Entries that ShowPigeonList replaced with "xpigeon.png" fail this test and show the
        /// toast instead.
        /// </summary>
        private async void TapimgPigeonPop(object sender, EventArgs e)
        {
            if (SelectedRow < 0)
            {
                MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
                return;
            }
            if (string.IsNullOrEmpty(tags[SelectedRow].pigeonimg))
            {
                MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
                return;
            }

            if (!tags[SelectedRow].pigeonimg.ToLower().Contains(".jpg"))
            {
                MyClass.ShowToast(Localization.Instance["pgn_ax_emt"]);
                return;
            }

            // The title and source reach AxView through static App fields, so both are set before
            // the push.
            App.ImgAxTitle = tags[SelectedRow].namekabotar;
            App.ImgAxSource = tags[SelectedRow].pigeonimg;
            await this.Navigation.PushModalAsync(new AxView(), App.animationTF);
        }

        /// <summary>
        /// Same as TapimgPigeonPop but for the user image and name; the "xprofile.png" placeholder
        /// also fails the ".jpg" test.
        /// </summary>
        private async void TapimgUserPop(object sender, EventArgs e)
        {
            if (SelectedRow < 0)
            {
                MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                return;
            }
            if (string.IsNullOrEmpty(tags[SelectedRow].userimg))
            {
                MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                return;
            }

            if (!tags[SelectedRow].userimg.ToLower().Contains(".jpg"))
            {
                MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                return;
            }

            App.ImgAxTitle = tags[SelectedRow].username;
            App.ImgAxSource = tags[SelectedRow].userimg;
            await this.Navigation.PushModalAsync(new AxView(), App.animationTF);
        }

        /// <summary>
        /// Loads the list for a tag value and returns the number of entries. It returns 0 when
        /// there is no connection, on a request error, on a short reply, or on an exception.
        /// </summary>
        private async Task<int> ShowPigeonList(string iiTag)
        {
            int ssR = 0;

            part_retry.IsVisible = false;

            if (!MyClass.INTERNET())
            {
                InfoCounter = 0;

                lblInfo.Text = Localization.Instance["no_internet"] + Environment.NewLine + Localization.Instance["try_again"];

                return ssR;
            }

            ai1.IsVisible = true;

            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            part_madar.IsVisible = false;
            buttonClear.IsVisible = false;

            try
            {
                // The view is cleared before the request, so a failed lookup leaves it empty
                // rather than showing the previous results.
                clv1.ItemsSource = null;

                var tagR = await MyClass.SendRequestPostAsync(new Req { req = "madartag", v0 = iiTag, v1 = App.selecteddavari.f_clubid });
                if (MyClass.vbStartsWith(tagR, App.ErrorOfSendRequest))
                {
                    lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine + Localization.Instance["try_again"];
                }
                else if (MyClass.vbLength(tagR) < 10)
                {
                    lblInfo.Text = Localization.Instance["pgn_chp_not_fnd"];
                }
                else
                {
                    // The new list replaces tags entirely; a JSON parse failure falls to the
                    // catch, which shows the send-error text.
                    tags = JsonSerializer.Deserialize<List<MadarTagType>>(tagR);

                    part_view.IsVisible = true;

                    for (int i = 0; i < tags.Count; i++)
                    {
                        // Ids start at 1 so that slTag_Tapped can subtract 1 to get the index
                        // back, e.g. i = 0 gives id 1.
                        tags[i].id = i + 1;

                        tags[i].height1 = height1;
                        tags[i].width1 = width1;
                        tags[i].width2 = width2;
                        tags[i].width3 = width3;

                        tags[i].margin1 = margin1;
                        tags[i].padding1 = padding1;

                        tags[i].color1 = "DarkBlue";
                        tags[i].color2 = "Blue";

                        tags[i].fontsize = fontsize;

                        // Missing paths and non-".jpg" paths both fall back to a bundled
                        // placeholder, e.g. "a.png" becomes "xprofile.png".
                        if (string.IsNullOrEmpty(tags[i].userimg))
                        {
                            tags[i].userimg = "xprofile.png";
                        }
                        else if (!tags[i].userimg.ToLower().Contains(".jpg"))
                        {
                            tags[i].userimg = "xprofile.png";
                        }

                        if (string.IsNullOrEmpty(tags[i].pigeonimg))
                        {
                            tags[i].pigeonimg = "xpigeon.png";
                        }
                        else if (!tags[i].pigeonimg.ToLower().Contains(".jpg"))
                        {
                            tags[i].pigeonimg = "xpigeon.png";
                        }
                    }

                    // ToList hands the view a new list object holding the same entries as tags.
                    clv1.ItemsSource = tags.ToList();

                    // The clear button appears only for a non-empty result; an empty JSON array
                    // binds an empty view and returns 0.
                    if (tags.Count > 0)
                    {
                        buttonClear.IsVisible = true;
                    }

                    ssR = tags.Count;
                }
            }
            catch
            {
                lblInfo.Text = Localization.Instance["sebd_req_err"] + Environment.NewLine + Localization.Instance["try_again"];
            }

            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
            part_madar.IsVisible = true;

            return ssR;
        }
    }
}

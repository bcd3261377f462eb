/*
 * Event handlers for a pigeon list page. Tapping a row fills a popup from the matching `tags`
 * entry and records that row in `SelectedRow` and its code in `Tag`. The close handlers fade the
 * popup out. The image taps read `SelectedRow` again to open a full-screen image view. `SendStep`
 * is set to 2 while the popup is open, 1 after it closes and 0 on clear. A timer callback sends
 * `Report2` to the main thread.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MELVOTIX.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SQLite.SQLite3;
using Device = Xamarin.Forms.Device;

namespace MELVOTIX
{
    public partial class SerialByDevice : ContentPage
    {
        /// <summary>
        /// The tapped row carries a 1-based row number as its command parameter. For example, "3"
        /// shows 3 in `lblPopRotbe` and reads `tags[2]`. Any exception is swallowed by the empty
        /// catch, so a non-numeric parameter or an index past the end of `tags` leaves the popup
        /// closed.
        /// </summary>
        async void slTag_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (sender == null)
                    return;

                // A sender that is not a `StackLayout`, or has no gesture recognizers, throws into
                // the catch. A first recognizer of another type gives null and returns quietly.
                var tapp = ((StackLayout)sender).GestureRecognizers[0] as TapGestureRecognizer;
                if (tapp == null)
                    return;

                // A null `CommandParameter` makes `ToString` throw, which also ends in the catch.
                string sHolder = tapp.CommandParameter.ToString();
                if (string.IsNullOrEmpty(sHolder))
                {
                    return;
                }

                int tgindex = int.Parse(sHolder);
                if (tgindex < 1)
                {
                    return;
                }

                lblPopRotbe.Text = tgindex.ToString();
                // The index becomes zero-based before it is stored, because `TapimgPigeonPop` and
                // `TapimgUserPop` index `tags` with `SelectedRow` directly.
                tgindex--;
                SelectedRow = tgindex;

                imgPigeonPop.Source = tags[tgindex].pigeonimg;
                imgUserPop.Source = tags[tgindex].userimg;
                lblPopPigeonName.Text = tags[tgindex].namekabotar;
                lblPopPigeonPelakA.Text = tags[tgindex].salpelak;
                lblPopPigeonPelakB.Text = tags[tgindex].keshvarpelak;
                lblPopPigeonPelakC.Text = tags[tgindex].pelak;
                lblPopPigeonPelakD.Text = tags[tgindex].rangpelak;
                lblPopPigeonColor.Text = tags[tgindex].rangkabotar;
                lblPopPigeonGender.Text = tags[tgindex].jensiat;
                lblPopMorabi.Text = tags[tgindex].username;
                lblPopMasafat.Text = tags[tgindex].tell;
                // This code is what `GetLastPigeonAndCountFINISH` later passes to `TestTag`.
                Tag = tags[tgindex].code;

                SendStep = 2;

                boxDOD2.IsVisible = true;
                part_madar.IsVisible = false;
                PigeonPopup.IsVisible = true;
                // The outer popup fades in before the frame, and the close handlers reverse this
                // order.
                await PigeonPopup.FadeTo(1, 50);
                await popFrame.FadeTo(1, 300);

            }
            catch (Exception ex)
            {



            }

        }

        /// <summary>
        /// Resets `SendStep` and the counter, and detaches the list's item source so the list shows
        /// nothing.
        /// </summary>
        void buttonClear_Clicked(System.Object sender, System.EventArgs e)
        {
            SendStep = 0;
            InfoCounter = InfoCounterCOUNT;
            clv1.ItemsSource = null;
            buttonClear.IsVisible = false;
        }

        /// <summary>
        /// These three close handlers are identical. Visibility is turned off only after both fades
        /// have been awaited, so the fade-out can still be seen.
        /// </summary>
        async void btnPopClose_Clicked(System.Object sender, System.EventArgs e)
        {
            part_madar.IsVisible = true;
            SendStep = 1;
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD2.IsVisible = false;
        }

        async void TapGestureRecognizer1_Tapped(System.Object sender, System.EventArgs e)
        {
            part_madar.IsVisible = true;
            SendStep = 1;
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD2.IsVisible = false;
        }

        async void TapGestureRecognizer2_Tapped(System.Object sender, System.EventArgs e)
        {
            part_madar.IsVisible = true;
            SendStep = 1;
            await popFrame.FadeTo(0, 300);
            await PigeonPopup.FadeTo(0, 50);
            PigeonPopup.IsVisible = false;
            boxDOD2.IsVisible = false;
        }

        /// <summary>
        /// Three cases give the same toast: no row selected, an empty path, or a path without
        /// ".jpg" in any letter case.
        /// </summary>
        async void TapimgPigeonPop(System.Object sender, System.EventArgs e)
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
            // `AxView` gets its title and source from these `App` statics, so they must be set
            // before the page is pushed.
            App.ImgAxTitle = tags[SelectedRow].namekabotar;
            App.ImgAxSource = tags[SelectedRow].pigeonimg;

            await Navigation.PushModalAsync(new AxView(), App.animationTF);
        }

        /// <summary>
        /// Mirrors `TapimgPigeonPop` but uses the owner's image, the owner's name and its own toast
        /// key.
        /// </summary>
        async void TapimgUserPop(System.Object sender, System.EventArgs e)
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

            await Navigation.PushModalAsync(new AxView(), App.animationTF);
        }
        async void buttonSelectDevice_Clicked(System.Object sender, System.EventArgs e)
        {
            await base.Navigation.PushModalAsync(new SelectSerialDevice(), App.animationTF);
        }

        /// <summary>
        /// Uses the `Tag` stored by the last row tap.
        /// </summary>
        async Task<int> GetLastPigeonAndCountFINISH()
        {
            return await TestTag(Tag);
        }

        /// <summary>
        /// The timer fires off the UI thread, so `Report2` is posted to the main thread, where
        /// Xamarin.Forms views may be changed.
        /// </summary>
        void OnTimer2Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Report2();
                });
            });




        }







    }

}

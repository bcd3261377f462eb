/*
 * A page where a logged-in user views, uploads, marks and deletes profile images, all through
 * MyClass.SendRequestPostAsync. Each time the page appears it loads the list through
 * ViewProfileImages, which deserializes the server JSON into ProfileImageType items, copies layout
 * values onto each one and binds them to clv1. Picking a photo stores the FileResult and shows a
 * preview. Upload opens the file again, sends it base64-encoded and turns the reply prefix into a
 * localized alert. The mark and delete handlers send the clicked button's CommandParameter and
 * reload the list when the reply prefix shows success.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading;
using FFImageLoading.Forms;
using System.IO;
using Xamarin.Essentials;
using MELVOTIX.Models;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageUser : ContentPage
    {
        /// <summary>
        /// Set by btnOpen_Clicked as soon as the picker returns a file, and read by
        /// btnUpload_Clicked, which opens the file again to read its bytes.
        /// </summary>
        private FileResult _fileResult;
        /// <summary>
        /// Holds the list from the most recent successful deserialization in ViewProfileImages and
        /// is replaced on every load.
        /// </summary>
        private List<ProfileImageType> images;

        public ImageUser()
        {
            InitializeComponent();

            // Font sizes, widths and corner radii are all computed through MyClass helpers when
            // the page is built, not set in markup.
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int ww = MyClass.DSW(1);
            // The negative bottom margin of one ww unit pulls the content below the title up by
            // that amount, while the left and right margins indent the title by the same unit.
            lblTitle.Margin = new Thickness() { Bottom = -ww, Left = ww, Right = ww };
            lblTitle.WidthRequest = MyClass.DSW(100);

            FramePhotoImage.WidthRequest = MyClass.DSW(96);
            FramePhotoImage.Margin = new Thickness() { Bottom = MyClass.DSW(3), Left = MyClass.DSW(2), Right = MyClass.DSW(2), Top = MyClass.DSW(2) };
            FramePhotoImage.CornerRadius = MyClass.DSW(2);
            PhotoImage.WidthRequest = MyClass.DSW(96);
            PhotoImage.HeightRequest = MyClass.DSW(72);

            btnOpen.FontSize = MyClass.DSFont(2.5);
            btnOpen.CornerRadius = MyClass.DSW(2);
            btnOpen.Margin = new Thickness() { Top = ww * 2, Bottom = ww };

            btnCancel.FontSize = MyClass.DSFont(2.5);
            // Cancel and Upload each get half the frame width, so together they span the same
            // width as the preview frame.
            btnCancel.WidthRequest = FramePhotoImage.WidthRequest / 2;
            btnUpload.FontSize = MyClass.DSFont(2.5);
            btnUpload.WidthRequest = FramePhotoImage.WidthRequest / 2;

            // Starting state: only the open button is visible. The preview frame and its two
            // buttons appear after a photo is picked, and cancel or a finished upload returns
            // here.
            btnOpen.IsVisible = true;
            FramePhotoImage.IsVisible = false;
            btnCancel.IsVisible = false;
            btnUpload.IsVisible = false;

        } // ImageUser

        #region menu

        /// <summary>
        /// Keeps the default back behaviour by returning the base result unchanged.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        #endregion

        #region dataconnect

        /// <summary>
        /// Set back to true by btnretry_Clicked before it re-runs OnAppearing.
        /// </summary>
        private bool isfirsttime = true;
        protected async override void OnAppearing()
        {
            // Without a login, the Login page is pushed modally and the method stops, so
            // base.OnAppearing and the image load are skipped until the page appears again.
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            base.OnAppearing();

            // Runs on every appearance, not only the first, so the list is fetched again after
            // returning from the login page or any other page.
            await ViewProfileImages();

            if (!isfirsttime) return;
            isfirsttime = false;

        } // OnApp

        #endregion

        #region show

        /// <summary>
        /// Returns an empty string on every path. Callers await it only for completion and for its
        /// side effects on the list and on the visibility of ai1, part_view and part_retry.
        /// </summary>
        private async Task<string> ViewProfileImages()
        {
            // Offline, only a toast is shown, and the indicator and views keep their current
            // visibility.
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return "";
            }

            ai1.IsVisible = true;
            part_view.IsVisible = false;

            // Asks for this user's images, identified by App.Mobile.
            string json = await MyClass.SendRequestPostAsync(new Req { req = "userimages", v0 = App.Mobile });

            // A reply starting with App.ErrorOfSendRequest skips parsing and falls through to the
            // fallback at the end.
            if (!MyClass.vbStartsWith(json, App.ErrorOfSendRequest))
            {
                try
                {
                    part_view.IsVisible = true;

                    images = JsonSerializer.Deserialize<List<ProfileImageType>>(json);

                    // Only index 0 gets isfirst = false. With three images: item 0 has isfirst
                    // false and isnotfirst true, and items 1 and 2 have isfirst true and
                    // isnotfirst false.
                    for (int i = 0; i < images.Count; i++)
                    {
                        if (i == 0) images[i].isfirst = false;
                        else images[i].isfirst = true;
                        images[i].isnotfirst = !images[i].isfirst;

                        // The bound items carry their own sizes, so the item template can read
                        // them from each item.
                        images[i].buttonfontsize = buttonfontsize;
                        images[i].delbuttonwidth = delbuttonwidth;
                        images[i].markbuttonwidth = markbuttonwidth;
                        images[i].widthsize = widthsize;
                        images[i].heightsize = heightsize;
                        images[i].frameedge = frameedge;

                        // Even indexes get FrameThickness0 (left 2, right 1) and odd indexes get
                        // FrameThickness1 (left 1, right 2), so margins alternate from item to
                        // item.
                        if ((i % 2) == 0) images[i].framemargin = FrameThickness0;
                        else images[i].framemargin = FrameThickness1;
                    }

                    // ToList gives the view a new list holding the same item objects, so clv1 does
                    // not share the images list instance itself.
                    clv1.ItemsSource = images.ToList();
                    ai1.IsVisible = false;
                    part_retry.IsVisible = false;
                    return "";
                }
                catch (Exception ex) { Console.WriteLine(ex.Message); }
            }

            // Reached after a send error or a parse exception: the indicator is hidden and
            // part_view is shown again, while part_retry keeps its current visibility.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            return "";

        } // ViewProfileImages

        /// <summary>
        /// Retrying goes back through OnAppearing, so the login check runs again before the list is
        /// reloaded.
        /// </summary>
        private void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            OnAppearing();
        }

        #endregion

        #region selimage

        private async void btnOpen_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The picker returns null when the user cancels, and the page then stays as it is.
                _fileResult = await MediaPicker.PickPhotoAsync();
                if (_fileResult == null) return;

                // The extension is lower-cased before the check, so "photo.JPG" yields ".jpg" and
                // passes, while ".webp" is rejected with an alert.
                var ext = Path.GetExtension(_fileResult.FullPath).ToLower();
                if (ext != ".jpg" &&
                    ext != ".jpeg" &&
                    ext != ".png" &&
                    ext != ".gif" &&
                    ext != ".bmp")
                {
                    await DisplayAlert(Localization.Instance["error"],
                        Localization.Instance["bad_sel_ax"] + Environment.NewLine +
                        Localization.Instance["allowed_type"] + Environment.NewLine +
                        "jpg , png , gif , bmp", Localization.Instance["ok"]);
                    return;
                }

                var fileStream = await _fileResult.OpenReadAsync();

                // The lambda below returns this same stream instance every time the image source
                // invokes it.
                var stream = fileStream;

                PhotoImage.Source = ImageSource.FromStream(() => stream);

                // Switches to the preview state: the open button is hidden, and the frame, Cancel
                // and Upload are shown.
                btnOpen.IsVisible = false;
                FramePhotoImage.IsVisible = true;
                btnCancel.IsVisible = true;
                btnUpload.IsVisible = true;
            }
            catch (Exception ex)
            {
                // Exceptions from the picker or from opening the file are shown to the user in an
                // alert rather than propagated.
                await DisplayAlert(Localization.Instance["error"], ex.Message, Localization.Instance["ok"]);
            }

        } // btnOpen_Clicked

        /// <summary>
        /// Copies the whole stream into memory and decodes it as UTF-8 text. The Seek back to 0 is
        /// needed because CopyTo leaves the memory stream positioned at its end.
        /// </summary>
        public string ConvertFormStreamToString(Stream stream)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                stream.CopyTo(memStream);
                memStream.Seek(0, SeekOrigin.Begin);

                using (StreamReader reader = new StreamReader(memStream, System.Text.Encoding.UTF8))
                {
                    string fileContents = reader.ReadToEnd();
                    return fileContents;
                }
            }
        }

        /// <summary>
        /// Reads the whole stream and returns it as Base64. Any exception gives "", which the
        /// caller then sends as the file content.
        /// </summary>
        private async Task<string> ConvertStreamToStringAsync(Stream stream)
        {
            try
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    await stream.CopyToAsync(memStream);
                    return Convert.ToBase64String(memStream.ToArray());
                }
            }
            catch { return ""; }
        }

        private async void btnUpload_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The connection and a picked file are checked before any busy state is shown, so
                // a failed check leaves the preview in place.
                if (!MyClass.INTERNET())
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["no_internet"], Localization.Instance["ok"]);
                    return;
                }
                if (_fileResult == null)
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["ax_not_sel"], Localization.Instance["ok"]);
                    return;
                }

                // Busy state: only the activity indicator is visible while the file is read and
                // sent.
                ai1.IsVisible = true;
                part_retry.IsVisible = false;
                part_view.IsVisible = false;

                // The file name travels in v0 and the Base64 content in fil.
                var ssData = new Req { req = "upuser", v0 = _fileResult.FileName };

                // Open a stream to read the file
                using (var stream = await _fileResult.OpenReadAsync())
                    ssData.fil = await ConvertStreamToStringAsync(stream);

                string ss = await MyClass.SendRequestPostAsync(ssData);

                // The page goes back to its starting state before the reply is inspected, so every
                // reply outcome ends with the open button visible.
                ai1.IsVisible = false;
                part_view.IsVisible = true;

                btnOpen.IsVisible = true;
                FramePhotoImage.IsVisible = false;
                btnCancel.IsVisible = false;
                btnUpload.IsVisible = false;

                // Success reloads the image list so the new image appears.
                if (MyClass.vbStartsWith(ss, "true,upload"))
                {
                    await ViewProfileImages();
                    return;
                }

                // Each known reply prefix maps to its own localized message, and the first
                // matching prefix wins. For example, "false,count" tells the user to delete an
                // image before sending more.
                if (MyClass.vbStartsWith(ss, "false,save"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["sav_fil_err"], Localization.Instance["ok"]);
                    return;
                }
                if (MyClass.vbStartsWith(ss, "false,database"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["sav_fil_nam_in_db_err"], Localization.Instance["ok"]);
                    return;
                }
                if (MyClass.vbStartsWith(ss, "false,watermark"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["water_ser_err"], Localization.Instance["ok"]);
                    return;
                }
                if (MyClass.vbStartsWith(ss, "false,resize"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["resize_ser_err"], Localization.Instance["ok"]);
                    return;
                }
                if (MyClass.vbStartsWith(ss, "false,length"))
                {
                    await DisplayAlert(Localization.Instance["error"],
                        Localization.Instance["large_ax_siz_err"] + Environment.NewLine +
                        Localization.Instance["max_10_mb"], Localization.Instance["ok"]);
                    return;
                }
                if (MyClass.vbStartsWith(ss, "false,extension"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_ax_type"] +
                        Localization.Instance["allowed_type"] + Environment.NewLine +
                        "jpg , png , gif , bmp", Localization.Instance["ok"]);
                    return;
                }
                if (MyClass.vbStartsWith(ss, "false,tell"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_tell_up"], Localization.Instance["ok"]);
                    return;
                }
                if (MyClass.vbStartsWith(ss, "false,count"))
                {
                    await DisplayAlert(Localization.Instance["error"],
                        Localization.Instance["max_ax_count"] + Environment.NewLine +
                        Localization.Instance["cant_snd_mor_ax"] + Environment.NewLine +
                        Localization.Instance["need_to_del_ax"], Localization.Instance["ok"]);
                    return;
                }
                if (MyClass.vbStartsWith(ss, "false,width"))
                {
                    await DisplayAlert(Localization.Instance["error"],
                        Localization.Instance["small_ax_err"], Localization.Instance["ok"]);
                    return;
                }
                if (MyClass.vbStartsWith(ss, "false,wh"))
                {
                    await DisplayAlert(Localization.Instance["error"],
                        Localization.Instance["bad_ax_size"] + Environment.NewLine +
                        Localization.Instance["sel_nrm_siz_ax"], Localization.Instance["ok"]);
                    return;
                }
                // Any reply matching none of the prefixes, including a send error, gets the
                // generic failure message.
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["send_failed"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                return;
            }
            catch
            {
                // Exceptions from reading the file, encoding it or sending it all show the same
                // generic failure message.
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["send_failed"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }

        } // btnUpload_Clicked

        /// <summary>
        /// Returns the page to the starting state without sending anything.
        /// </summary>
        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            btnOpen.IsVisible = true;
            FramePhotoImage.IsVisible = false;
            btnCancel.IsVisible = false;
            btnUpload.IsVisible = false;

        } // btnCancel_Clicked

        #endregion

        #region 2button

        /// <summary>
        /// Asks the server to make the clicked image the main one and treats a reply starting with
        /// "true,mark" as success.
        /// </summary>
        private async void Button_Clicked_Markmain(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["no_internet"], Localization.Instance["ok"]);
                return;
            }

            ai1.IsVisible = true;
            part_view.IsVisible = false;

            if (sender is not Button btn) return;

            // The clicked button's CommandParameter, converted with ToString, identifies which
            // image is meant.
            string json = await MyClass.SendRequestPostAsync(new Req { req = "markuserimage", v0 = btn.CommandParameter.ToString() });

            if (MyClass.vbStartsWith(json, "true,mark"))
            {
                MyClass.ShowToast(Localization.Instance["complete"]);
                // On success, the list reload also refreshes the isfirst flags computed in
                // ViewProfileImages.
                await ViewProfileImages();
            }
            else
            {
                MyClass.ShowToast(Localization.Instance["set_main_ax_err"]);
            }

            // Restores the normal view after both success and failure.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }

        /// <summary>
        /// Same flow as marking, but it sends "deluserimage" and expects a reply starting with
        /// "true,delete".
        /// </summary>
        private async void Button_Clicked_Delete(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["no_internet"], Localization.Instance["ok"]);
                return;
            }

            ai1.IsVisible = true;
            part_view.IsVisible = false;

            if (sender is not Button btn) return;

            string json = await MyClass.SendRequestPostAsync(new Req { req = "deluserimage", v0 = btn.CommandParameter.ToString() });

            if (MyClass.vbStartsWith(json, "true,delete"))
            {
                MyClass.ShowToast(Localization.Instance["rem_complete"]);
                await ViewProfileImages();
            }
            else
            {
                MyClass.ShowToast(Localization.Instance["rem_err"]);
            }

            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }

        #endregion

        #region size
        /// <summary>
        /// Margin for items at even indexes, wider on the left. FrameThickness1 mirrors it for odd
        /// indexes.
        /// </summary>
        Thickness FrameThickness0 = new Thickness()
        {
            Top = MyClass.DSW(1),
            Right = MyClass.DSW(1),
            Left = MyClass.DSW(2),
            Bottom = MyClass.DSW(1.5),
        };
        Thickness FrameThickness1 = new Thickness()
        {
            Top = MyClass.DSW(1),
            Right = MyClass.DSW(2),
            Left = MyClass.DSW(1),
            Bottom = MyClass.DSW(1.5),
        };
        /// <summary>
        /// These sizes are computed once per page instance and copied onto every ProfileImageType
        /// item in ViewProfileImages.
        /// </summary>
        readonly int widthsize = MyClass.DSW(48);
        readonly int heightsize = MyClass.DSW(36);
        readonly int frameedge = MyClass.DSW(2);
        readonly int buttonfontsize = MyClass.DSW(3);
        readonly int delbuttonwidth = MyClass.DSW(20);
        readonly int markbuttonwidth = MyClass.DSW(28);
        int buttonedge = MyClass.DSW(.5);
        #endregion

    } // ImageUser

} // MELVOTIX

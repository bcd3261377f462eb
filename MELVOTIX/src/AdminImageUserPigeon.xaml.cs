/*
 * Admin page that shows one user's pigeon images and lets the admin upload a new photo for them,
 * mark an image as main, or delete one. On appearing it checks login and role, then fetches the
 * list with a "pigeonimages" request, adds layout sizes to each item and binds the list to clv1.
 * Picking a photo stores the pick in _fileResult and swaps the open button for a preview with
 * cancel and upload buttons. Upload reopens that file, base64-encodes it and sends it; the
 * server's reply prefix then selects an error message or a reload. Mark and delete send the tapped
 * button's CommandParameter as the image id, and every request toggles ai1 and part_view around
 * the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using System.Text.Json;
using static MELVOTIX.Models.MyClass;
using MELVOTIX.Models;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminImageUserPigeon : ContentPage
    {
        /// <summary>
        /// Set by btnOpen_Clicked and read again by btnUpload_Clicked to reopen the file; it stays
        /// null until a pick returns a file.
        /// </summary>
        FileResult _fileResult = null;
        /// <summary>
        /// Mirrored margins: even-indexed items get DSW(2) on the left and DSW(1) on the right, and
        /// odd-indexed items get the reverse.
        /// </summary>
        Thickness FrameThickness0 = new Thickness() { Left = DSW(2), Right = DSW(1), Top = DSW(1), Bottom = DSW(1.5) };
        Thickness FrameThickness1 = new Thickness() { Left = DSW(1), Right = DSW(2), Top = DSW(1), Bottom = DSW(1.5) };
        /// <summary>
        /// These sizes are copied onto every item in ViewPigeonImages, so each bound item carries
        /// its own dimensions.
        /// </summary>
        int widthsize = DSW(48), heightsize = DSW(36),
            frameedge = DSW(2),
            buttonfontsize = DSW(3),
            delbuttonwidth= DSW(20),
            markbuttonwidth= DSW(28),
            buttonedge=DSW(0.5);
        /// <summary>
        /// Sizes and styles the controls from DSW/DSFont values, then sets the initial state: only
        /// btnOpen is visible, and the preview frame, cancel and upload buttons stay hidden until a
        /// photo is picked.
        /// </summary>
        public AdminImageUserPigeon()
        {
            InitializeComponent();
            lblretrymsg.FontSize = DSFont(3.13);
            btnretry.FontSize = DSFont(2.5);
            btnretry.CornerRadius = DSW(2);
            lblTitle.FontSize = DSFont(2.8);
            int  k1 = DSW(1);
            // The negative bottom margin pulls the next element up by one DSW(1) step, toward the
            // title.
            lblTitle.Margin = new Thickness() { Left = k1, Right = k1, Bottom = -k1 }; lblTitle.WidthRequest = DSW(100);
            FramePhotoImage.WidthRequest = DSW(96);
            FramePhotoImage.Margin = new Thickness() { Left = DSW(2), Right = DSW(2), Top = DSW(2), Bottom = DSW(3) };
            FramePhotoImage.CornerRadius = DSW(2);
            PhotoImage.WidthRequest = DSW(96); PhotoImage.HeightRequest = DSW(72);
            btnOpen.FontSize = DSFont(2.5); btnOpen.CornerRadius = DSW(2);
            btnOpen.Margin = new Thickness() { Top = k1 * 2 , Bottom = k1};
            // Cancel and upload each take half of the frame's DSW(96) width, so the two buttons
            // together match the frame.
            btnCancel.FontSize = DSFont(2.5); btnCancel.WidthRequest = FramePhotoImage.WidthRequest / 2;
            btnUpload.FontSize = DSFont(2.5); btnUpload.WidthRequest = FramePhotoImage.WidthRequest / 2;
            btnOpen.IsVisible = true; FramePhotoImage.IsVisible = false;
            btnCancel.IsVisible = false; btnUpload.IsVisible = false;
        }
        
        /// <summary>
        /// Replaced with a new deserialized list on each successful reload.
        /// </summary>
        List<ProfileImageType> images;
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// Guards run in order: with no login a Login modal is pushed and loading stops; a
        /// logged-in user whose roleid is not "2" has this modal popped. Only then is the list
        /// loaded. The list reloads on every call, but the title is built only while isfirsttime is
        /// true.
        /// </summary>
        protected async override void OnAppearing()
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            if (App.UserData.roleid != "2")
            {
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }
            base.OnAppearing();
            await ViewPigeonImages();
            if (!isfirsttime) return;
            isfirsttime = false;
            lblTitle.Text = Localization.Instance["man_usr_pgn_ax"] + " " + App.selecteduser4admingps.tell;
        }
        bool isfirsttime = true;
         async Task<string> ViewPigeonImages()
        {
            if (!INTERNET())
            {
                ShowToast(Localization.Instance["no_internet"]);
                return "";
            }
            ai1.IsVisible = true; part_view.IsVisible = false;
            string ss = await SendRequestPostAsync( new Req() { req = "pigeonimages", v0 = App.pigeon_user_data.id.ToString() });
            if (!vbStartsWith(ss, App.ErrorOfSendRequest))
            {
                try
                {
                    part_view.IsVisible = true;
                    images = JsonSerializer.Deserialize<List<ProfileImageType>>(ss);
                    int ii;
                    for (ii = 0; ii < images.Count; ii++)
                    {
                        // Index 0 gets isfirst = false and isnotfirst = true, and every later item
                        // gets the opposite values, so bindings can tell the first item apart from
                        // the rest.
                        if (ii == 0)
                            images[ii].isfirst = false;
                        else
                            images[ii].isfirst = true;
                        images[ii].isnotfirst = !images[ii].isfirst;
                        images[ii].buttonfontsize = buttonfontsize;
                        images[ii].delbuttonwidth = delbuttonwidth;
                        images[ii].markbuttonwidth = markbuttonwidth;
                        images[ii].widthsize = widthsize;
                        images[ii].heightsize = heightsize;
                        images[ii].frameedge = frameedge;
                        // Example: items 0, 2 and 4 get FrameThickness0, while items 1 and 3 get
                        // FrameThickness1.
                        if ((ii % 2) == 0)
                            images[ii].framemargin = FrameThickness0;
                        else
                            images[ii].framemargin = FrameThickness1;
                    }
                    // ToList hands the view a new list instance on each reload rather than the
                    // images field itself.
                    clv1.ItemsSource = images.ToList();
                    ai1.IsVisible = false;
                    // part_retry is hidden only on this success path.
                    part_retry.IsVisible = false;
                }
                catch { }
            }
            ai1.IsVisible = false; part_view.IsVisible = true;
            return "";
        }

        /// <summary>
        /// Resetting isfirsttime makes the login check, role check, reload and title run again;
        /// OnAppearing is async void here and is not awaited.
        /// </summary>
        private void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            OnAppearing();
        }

        /// <summary>
        /// Picks a photo, rejects unsupported extensions, and previews it. The file is kept in
        /// _fileResult so upload can read it later.
        /// </summary>
        private async void btnOpen_Clicked(object sender, EventArgs e)
        {
            try
            {
                _fileResult = await MediaPicker.PickPhotoAsync();
                // A null result means the picker was dismissed, so the page stays unchanged.
                if (_fileResult == null)
                    return;
                // Lower-casing makes the check case-insensitive. For example, "IMG_01.JPG" gives
                // ".jpg" and passes, while ".heic" is rejected with the allowed-type list.
                string ext = Path.GetExtension(_fileResult.FullPath).ToLower();
                if (ext != ".jpg" && ext != ".jpeg" && ext != ".png" && ext != ".gif" && ext != ".bmp")
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_sel_ax_4_pgn"] + Environment.NewLine + Localization.Instance["allowed_type"] + Environment.NewLine + "jpg , png , gif , bmp", Localization.Instance["ok"]);
                    return;
                }
                // This stream only feeds the preview; upload opens a separate stream from
                // _fileResult.
                var stream = await _fileResult.OpenReadAsync();
                PhotoImage.Source = ImageSource.FromStream(() => stream);
                btnOpen.IsVisible = false;
                FramePhotoImage.IsVisible = true;
                btnCancel.IsVisible = true;
                btnUpload.IsVisible = true;
            }
            catch (Exception ex)
            {
                // Any failure from the picker or from opening the file is shown as its exception
                // message.
                await DisplayAlert(Localization.Instance["error"], ex.Message, Localization.Instance["ok"]);
            }
        }

        /// <summary>
        /// Reads the whole stream as UTF-8 text. The Seek rewinds the copy, because after CopyTo
        /// its position is at the end and the reader would return an empty string.
        /// </summary>
        public string ConvertFormStreamToString(Stream stream)
        {
            string strs = "";
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(memoryStream, System.Text.Encoding.UTF8))
                {
                    strs = reader.ReadToEnd();
                }
            }
            return strs;
        }
        /// <summary>
        /// Returns the whole stream as base64. For example, 3 bytes become 4 characters, so a 3 MB
        /// photo becomes about 4 MB of text. On any exception it returns "", and that empty string
        /// is then sent as fil.
        /// </summary>
        private async Task<string> ConvertStreamToStringAsync(Stream stream)
        {
            string str1 = "";
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    await stream.CopyToAsync(memoryStream);
                    str1 = Convert.ToBase64String(memoryStream.ToArray());
                }
            }
            catch { }
            return str1;
        }
        /// <summary>
        /// Uploads the picked photo for the selected user. It needs internet access and a picked
        /// file, checked in that order, and each missing condition gets its own alert.
        /// </summary>
        async private void btnUpload_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!INTERNET())
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["no_internet"], Localization.Instance["ok"]);
                    return;
                }
                if (_fileResult == null)
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["ax_not_sel"], Localization.Instance["ok"]);
                    return;
                }
                ai1.IsVisible = true; part_retry.IsVisible = false; part_view.IsVisible=false;
                // v0 carries the file name, v1 the pigeon id, v2 the selected user's tell value,
                // and fil the base64 content.
                Req ssData = new Req();
                ssData.req = "adminupuserpigeon";
                ssData.v0 = _fileResult.FileName;
                ssData.v1 = App.pigeon_user_data.id.ToString();
                ssData.v2 = App.selecteduser4admingps.tell;
                using (Stream stream = await _fileResult.OpenReadAsync())
                {
                    ssData.fil = await ConvertStreamToStringAsync(stream);
                }
                var ret = await SendRequestPostAsync( ssData);
                // The form returns to its initial state before the reply is examined, so it resets
                // on success and failure alike.
                ai1.IsVisible = false; part_view.IsVisible = true;
                btnOpen.IsVisible = true; FramePhotoImage.IsVisible = false;
                btnCancel.IsVisible = false; btnUpload.IsVisible = false;
                // Order matters for the prefix tests: a reply beginning "false,width" also begins
                // "false,wh", so width has to be tested before wh to get its own message.
                if (vbStartsWith(ret, "true,upload"))
                {
                    await ViewPigeonImages();
                }
                else if (vbStartsWith(ret, "false,save"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["sav_fil_err"], Localization.Instance["ok"]);
                }
                else if (vbStartsWith(ret, "false,database"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["sav_fil_nam_in_db_err"], Localization.Instance["ok"]);
                }
                else if (vbStartsWith(ret, "false,watermark"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["water_ser_err"], Localization.Instance["ok"]);
                }
                else if (vbStartsWith(ret, "false,resize"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["resize_ser_err"], Localization.Instance["ok"]);
                }
                else if (vbStartsWith(ret, "false,length"))
                {
                    // Reported by the server when the file exceeds its size limit; the message
                    // names 10 MB.
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["large_ax_siz_err"] + Environment.NewLine + Localization.Instance["max_10_mb"], Localization.Instance["ok"]);
                }
                else if (vbStartsWith(ret, "false,extension"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_ax_type"] + Localization.Instance["allowed_type"] + Environment.NewLine + "jpg , png , gif , bmp", Localization.Instance["ok"]);
                }
                else if (vbStartsWith(ret, "false,tell"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_tell_up"], Localization.Instance["ok"]);
                }
                else if (vbStartsWith(ret, "false,count"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["max_ax_count"] + Environment.NewLine + Localization.Instance["cant_snd_mor_ax"] + Environment.NewLine + Localization.Instance["need_to_del_ax"], Localization.Instance["ok"]);
                }
                else if (vbStartsWith(ret, "false,width"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["small_ax_err"], Localization.Instance["ok"]);
                }
                else if (vbStartsWith(ret, "false,wh"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_ax_size"] + Environment.NewLine + Localization.Instance["sel_nrm_siz_ax"], Localization.Instance["ok"]);
                }
                else
                {
                    // Any reply that matches none of the prefixes above, including an empty one,
                    // gets the generic send-failed message.
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["send_failed"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                }
            }
            catch
            {
                // Catches exceptions from opening, encoding or sending the file.
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["send_failed"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
        }

        /// <summary>
        /// Restores the initial visibility so another photo can be picked.
        /// </summary>
        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            btnOpen.IsVisible = true; FramePhotoImage.IsVisible = false;
            btnCancel.IsVisible = false; btnUpload.IsVisible = false;
        }

        /// <summary>
        /// Marks the tapped image as the user's main image. The button's CommandParameter carries
        /// the image id, and the tell value identifies the user.
        /// </summary>
        private async  void Button_Clicked_Markmain(object sender, EventArgs e)
        {
            if (!INTERNET())
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["no_internet"], Localization.Instance["ok"]);
                return;
            }
            ai1.IsVisible = true; part_view.IsVisible = false;
            Button b = sender as Button;
            if (b == null)
                return;
            string f_id = b.CommandParameter.ToString();
            Req ssReq = new Req(); ssReq.req = "adminmarkuserpigeonimage";
            ssReq.v0 = f_id; ssReq.v1 = App.selecteduser4admingps.tell;
            string ss = await SendRequestPostAsync( ssReq);
            // On success the list reloads, so the item flags and layout are rebuilt from the
            // server's new state.
            if (vbStartsWith(ss, "true,mark"))
            {
                ShowToast(Localization.Instance["complete"]);
                await ViewPigeonImages();
            }
            else
            {
                ShowToast(Localization.Instance["set_main_ax_err"]);
            }
            // Set again after ViewPigeonImages, which also toggles these panels, so the view ends
            // up shown whichever branch ran.
            ai1.IsVisible = false; part_view.IsVisible = true;
        }

        /// <summary>
        /// Deletes the tapped image and uses the same id and tell fields as the mark handler; only
        /// the request name and reply prefix differ.
        /// </summary>
        private async void Button_Clicked_Delete(object sender, EventArgs e)
        {
            if (!INTERNET())
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["no_internet"], Localization.Instance["ok"]);
                return;
            }
            ai1.IsVisible = true; part_view.IsVisible = false;
            Button b = sender as Button;
            if (b == null)
                return;
            string f_id = b.CommandParameter.ToString();
            Req ssReq = new Req() { req= "admindeluserpigeonimage", v0=f_id ,v1=App.selecteduser4admingps.tell};
            string ss = await SendRequestPostAsync( ssReq);
            // On success the list reloads; because index-based flags and margins are reassigned,
            // the items after the deleted one get new positions and margins.
            if (vbStartsWith(ss, "true,delete"))
            {
                ShowToast(Localization.Instance["rem_complete"]);
                await ViewPigeonImages();
            }
            else
            {
                ShowToast(Localization.Instance["rem_err"]);
            }
            ai1.IsVisible = false; part_view.IsVisible = true;
        }
    }
}

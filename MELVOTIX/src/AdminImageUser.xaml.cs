/*
 * Lets an admin manage the profile images of the user held in App.selecteduser4admingps.
 * OnAppearing checks login and role, then ViewProfileImages fetches that user's images by tell,
 * stamps layout values on each one and binds the list to clv1. btnOpen_Clicked picks a photo into
 * _fileResult and shows a preview with Cancel and Upload. btnUpload_Clicked reopens that file,
 * sends it Base64-encoded, turns the server's reply prefix into a message and reloads the list on
 * success. The mark-main and delete buttons send the clicked item's CommandParameter and also
 * reload on success, with ai1 and part_view toggled around each request as a busy state.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using MELVOTIX.Models;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminImageUser : ContentPage
    {
        /// <summary>
        /// Set to false after the first OnAppearing so the title is built only once, while the
        /// image list still reloads on every appearing; btnretry_Clicked sets it back to true.
        /// </summary>
        bool isfirsttime = true;
        /// <summary>
        /// Holds the photo picked in btnOpen_Clicked; btnUpload_Clicked reopens it for sending and
        /// refuses to send while it is null.
        /// </summary>
        FileResult _fileResult;
        /// <summary>
        /// Holds the last list deserialized from the server; each successful reload replaces it.
        /// </summary>
        List<ProfileImageType> images;

        /// <summary>
        /// Always returns an empty string, so callers await it only for completion. Without
        /// internet it shows a toast and returns before touching any view.
        /// </summary>
        async Task<string> ViewProfileImages()
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return "";
            }
            ai1.IsVisible = true;
            part_view.IsVisible = false;

            // The selected user's tell tells the server whose images to list. A reply that
            // vbStartsWith matches against App.ErrorOfSendRequest skips all parsing and leaves the
            // current list in place.
            string jstring = await MyClass.SendRequestPostAsync(new Req() { req = "userimages", v0 = App.selecteduser4admingps.tell});
            if (!MyClass.vbStartsWith(jstring, App.ErrorOfSendRequest))
            {
                try
                {
                    part_view.IsVisible = true;
                    images = JsonSerializer.Deserialize<List<ProfileImageType>>(jstring);
                    // Copies the page's layout values onto every item so the item template can
                    // bind to them row by row.
                    for (var i = 0; i < images.Count; i++)
                    {
                        // Item 0 gets isfirst false and every later item gets isfirst true;
                        // isnotfirst is always the opposite value.
                        if (i == 0)
                            images[i].isfirst = false;
                        else
                            images[i].isfirst = true;
                        images[i].isnotfirst = !images[i].isfirst;
                        images[i].buttonfontsize = buttonfontsize;
                        images[i].delbuttonwidth = delbuttonwidth;
                        images[i].markbuttonwidth = markbuttonwidth;
                        // image.. for image sizing
                        images[i].widthsize = widthsize;
                        images[i].heightsize = heightsize;
                        images[i].frameedge = frameedge;
                        // Even indexes (0, 2, 4...) take FrameThickness0 with the wider left edge,
                        // and odd indexes take FrameThickness1 with the wider right edge.
                        if (i % 2 == 0)
                            images[i].framemargin = FrameThickness0;
                        else
                            images[i].framemargin = FrameThickness1;
                    }
                    // ToList hands the view a new list object holding the same items, so the
                    // assignment replaces the source even when the same data comes back.
                    clv1.ItemsSource = images.ToList();
                    ai1.IsVisible = false;
                    part_retry.IsVisible = false;
                }
#pragma warning disable RECS0022
                catch(Exception ex)
#pragma warning restore RECS0022
                {
                    // A malformed reply only reaches the console, and the last bound list stays on
                    // screen.
                    Console.WriteLine(ex.Message);
                }
            }
            // This runs after success, after a parse exception and after an error reply alike, so
            // the spinner is cleared whatever the server returned.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            return "";
        }
        /// <summary>
        /// Field initializers run before the constructor body, so these values are set well before
        /// OnAppearing reaches ViewProfileImages. FrameThickness0 and FrameThickness1 mirror each
        /// other, using DSW(2) on one side and DSW(1) on the other.
        /// </summary>
        private Thickness FrameThickness0 = new Thickness()
        {
            Top = MyClass.DSW(1),
            Right = MyClass.DSW(1),
            Left = MyClass.DSW(2),
            Bottom = MyClass.DSW(1.50)
        };
        private Thickness FrameThickness1 = new Thickness()
        {
            Top = MyClass.DSW(1),
            Right = MyClass.DSW(2),
            Left = MyClass.DSW(1),
            Bottom = MyClass.DSW(1.50)
        };
        /// <summary>
        /// These per-item sizes, each passed through MyClass.DSW, are copied into every
        /// ProfileImageType by ViewProfileImages.
        /// </summary>
        private int widthsize = MyClass.DSW(48);
        private int heightsize = MyClass.DSW(36);
        private int frameedge = MyClass.DSW(2);
        private int buttonfontsize = MyClass.DSW(3);
        private int delbuttonwidth = MyClass.DSW(20);
        private int markbuttonwidth = MyClass.DSW(28);
        private int buttonedge = MyClass.DSW(0.5);
        /// <summary>
        /// Sets fonts, margins and widths of the fixed controls, then starts in picker state: only
        /// btnOpen is visible, and the preview frame and its two buttons are hidden.
        /// </summary>
        public AdminImageUser()
        {
            InitializeComponent();
            //---- view fonts
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            this.lblTitle.FontSize = MyClass.DSFont(2.8);
            var d1 = MyClass.DSW(1);
            this.lblTitle.Margin = new Thickness()
            {
                Bottom = -d1,
                Left = d1,
                Right = d1
            };
            this.lblTitle.WidthRequest = MyClass.DSW(100);
            this.FramePhotoImage.WidthRequest = MyClass.DSW(96);
            this.FramePhotoImage.Margin = new Thickness()
            {
                Bottom = MyClass.DSW(3),
                Left = MyClass.DSW(2),
                Right = MyClass.DSW(2),
                Top = MyClass.DSW(2)
            };
            this.FramePhotoImage.CornerRadius = MyClass.DSW(2);
            this.PhotoImage.WidthRequest = MyClass.DSW(96);
            this.PhotoImage.HeightRequest = MyClass.DSW(72);
            this.btnOpen.FontSize = MyClass.DSFont(2.5);
            this.btnOpen.CornerRadius = MyClass.DSW(2);
            this.btnOpen.Margin = new Thickness()
            {
                Top = d1 * 2,
                Bottom = d1
            };
            this.btnCancel.FontSize = MyClass.DSFont(2.5);
            // Cancel and Upload each take half of the preview frame's requested width.
            btnCancel.WidthRequest = this.FramePhotoImage.WidthRequest / 2;
            this.btnUpload.FontSize = MyClass.DSFont(2.5);
            this.btnUpload.WidthRequest = this.FramePhotoImage.WidthRequest / 2;
            this.btnOpen.IsVisible = true;
            this.FramePhotoImage.IsVisible = false;
            this.btnCancel.IsVisible = false;
            this.btnUpload.IsVisible = false;
        }
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
        protected override async void OnAppearing()
        {
            // A logged-out visitor gets the Login page pushed modally, and nothing is loaded.
            if (!App.LogedIn)
            {
                await this.Navigation.PushModalAsync(new Login(),
                App.animationTF);
                return;
            }
            // Any role other than "2" pops this modal page before anything is fetched or
            // base.OnAppearing runs.
            if(App.UserData.roleid != "2")
            {
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }
            base.OnAppearing();

            // The list is fetched on every appearing, including the return from a modal page; only
            // the title below waits on isfirsttime.
            await ViewProfileImages();
            if (!isfirsttime)
                return;
            isfirsttime = false;
            lblTitle.Text = Localization.Instance["man_user_ax"]+" "+ App.selecteduser4admingps.tell;
        }
        /// <summary>
        /// Resetting isfirsttime and calling OnAppearing directly repeats the login and role
        /// checks, refetches the list and rebuilds the title.
        /// </summary>
        private void btnretry_Clicked(object sender, EventArgs e)
        {
            this.isfirsttime = true;
            this.OnAppearing();
        }        
        private async void btnOpen_Clicked(object sender, EventArgs e)
        {
            try
            {
                // PickPhotoAsync yields null when the user backs out, which leaves the page
                // unchanged.
                _fileResult = await MediaPicker.PickPhotoAsync();
                if (_fileResult != null)
                {
                    // The check goes by the lowercased extension of the full path. For example,
                    // "IMG_1.JPG" gives ".jpg" and passes, while ".webp" is refused with the list
                    // of allowed types.
                    var extension = System.IO.Path.GetExtension(_fileResult.FullPath).ToLower();
                    if (!(extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".gif" || extension == ".bmp"))
                    {
                        await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_sel_ax"] + Environment.NewLine + Localization.Instance["allowed_type"] + Environment.NewLine + "jpg , png , gif , bmp", Localization.Instance["ok"]);
                        return;
                    }
                    // The lambda hands the image loader this one opened stream; the upload later
                    // opens a fresh stream of its own.
                    var stream = await _fileResult.OpenReadAsync();
                    PhotoImage.Source = ImageSource.FromStream(() => stream);
                    // Switches to preview state: the picker button is hidden, and the preview with
                    // Cancel and Upload is shown.
                    btnOpen.IsVisible = false;
                    FramePhotoImage.IsVisible = true;
                    btnCancel.IsVisible = true;
                    btnUpload.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // Picker and file errors are shown to the user instead of escaping the async void
                // handler.
                await DisplayAlert(Localization.Instance["error"], ex.Message, Localization.Instance["ok"]);
            }
        }
        /// <summary>
        /// Buffers the whole stream, rewinds to the start and decodes the bytes as UTF-8 text; it
        /// is not the encoder used for uploads.
        /// </summary>
        public string ConvertFormStreamToString(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                using (var streamReader = new StreamReader(memoryStream, System.Text.Encoding.UTF8))
                    return streamReader.ReadToEnd();
            }
        }
        /// <summary>
        /// Reads the stream to its end and returns the bytes as Base64, which grows the data by
        /// 4/3. For example, bytes 01 02 03 give "AQID", and a 3 MB photo becomes about 4 MB of
        /// text. Any read error yields an empty string, which is then sent as the file field.
        /// </summary>
        private async Task<string> ConvertStreamToStringAsync(Stream stream)
        {
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    await stream.CopyToAsync(memoryStream);
                    return Convert.ToBase64String(memoryStream.ToArray());
                }
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Runs in this order: internet check, selection check, busy state, request, then a return
        /// to picker state before the reply is read. Every reply therefore ends with btnOpen shown
        /// again.
        /// </summary>
        private async void btnUpload_Clicked(object sender, EventArgs e)
        {
#pragma warning disable RECS0022
            try
#pragma warning restore RECS0022
            {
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
                ai1.IsVisible = true;
                part_retry.IsVisible = false;
                part_view.IsVisible = false;
                // v0 carries the picked file's name and v1 the selected user's tell. fil is filled
                // next from a freshly opened stream, which the using block disposes once it is
                // encoded.
                var reqdata = new Req
                {
                    req = "adminupuser",
                    v0 = _fileResult.FileName,
                    v1 = App.selecteduser4admingps.tell
                };
                using (var stream = await _fileResult.OpenReadAsync())
                {
                    reqdata.fil = await ConvertStreamToStringAsync(stream);
                }
                string s = await MyClass.SendRequestPostAsync(reqdata);
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                btnOpen.IsVisible = true;
                FramePhotoImage.IsVisible = false;
                btnCancel.IsVisible = false;
                btnUpload.IsVisible = false;
                // Only a "true,upload" reply reloads the list. Each false reply is matched by its
                // prefix to a specific message, and anything unmatched falls through to the
                // generic send failure.
                if (MyClass.vbStartsWith(s, "true,upload"))
                {
                    await ViewProfileImages();
                }
                else if (MyClass.vbStartsWith(s, "false,save"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["sav_fil_err"], Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(s, "false,database"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["sav_fil_nam_in_db_err"], Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(s, "false,watermark"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["water_ser_err"], Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(s, "false,resize"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["resize_ser_err"], Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(s, "false,length"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["large_ax_siz_err"] + Environment.NewLine + Localization.Instance["max_10_mb"], Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(s, "false,extension"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_ax_type"] + Localization.Instance["allowed_type"] + Environment.NewLine + "jpg , png , gif , bmp", Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(s, "false,tell"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_tell_up"], Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(s, "false,count"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["max_ax_count"] + Environment.NewLine + Localization.Instance["cant_snd_mor_ax"] + Environment.NewLine + Localization.Instance["need_to_del_ax"], Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(s, "false,width"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["small_ax_err"], Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(s, "false,wh"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_ax_size"] + Environment.NewLine + Localization.Instance["sel_nrm_siz_ax"], Localization.Instance["ok"]);
                }
                else
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["send_failed"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                }
            }
            catch
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["send_failed"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
        }        
        /// <summary>
        /// Returns to picker state; _fileResult keeps the last pick, but Upload stays hidden until
        /// a new photo is opened.
        /// </summary>
        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            btnOpen.IsVisible = true;
            FramePhotoImage.IsVisible = false;
            btnCancel.IsVisible = false;
            btnUpload.IsVisible = false;
        }
        /// <summary>
        /// Asks the server to make the clicked image the user's main one. The button's
        /// CommandParameter, as text, names the image, and v1 names the user.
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
            if (!(sender is Button b))
                return;
            var jstring = await MyClass.SendRequestPostAsync(new Req() { req = "adminmarkuserimage", v0 = b.CommandParameter.ToString(),v1= App.selecteduser4admingps.tell});
            if (MyClass.vbStartsWith(jstring, "true,mark"))
            {
                MyClass.ShowToast(Localization.Instance["complete"]);
                // ViewProfileImages toggles the busy views itself; the two lines after this branch
                // also restore them when the request fails.
                await ViewProfileImages();
            }
            else
            {
                MyClass.ShowToast(Localization.Instance["set_main_ax_err"]);
            }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
        /// <summary>
        /// Follows the same flow as Button_Clicked_Markmain but sends the delete request; success
        /// is matched on "true,delete", and then the list is fetched again.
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
            if (!(sender is Button b))
                return;
            var jstring = await MyClass.SendRequestPostAsync(new Req() { req = "admindeluserimage", v0 = b.CommandParameter.ToString(),v1= App.selecteduser4admingps.tell});
            if (MyClass.vbStartsWith(jstring, "true,delete"))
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
    }
}

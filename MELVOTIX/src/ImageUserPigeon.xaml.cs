/*
 * Shows the server's pictures for the pigeon in App.pigeon_user_data, lets the user pick a photo
 * from the device and upload it, and lets them mark a listed picture as main or delete it. Each
 * server action fills a Models.Req with a request name and string arguments, posts it with
 * Models.MyClass.SendRequestPostAsync, and reacts to the reply by its prefix. A successful upload,
 * mark or delete reloads the list through ViewPigeonImages. The ai1 indicator and the part_view
 * panel are switched around each request. The picked file is kept in _fileResult from
 * btnOpen_Clicked until btnUpload_Clicked reads it.
 */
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

    public partial class ImageUserPigeon : ContentPage
    {
        /// <summary>
        /// Set by btnOpen_Clicked and read by btnUpload_Clicked; btnCancel_Clicked only hides the
        /// preview and leaves this value in place.
        /// </summary>
        private FileResult _fileResult = null;
        /// <summary>
        /// Last list deserialized from the server, with layout values written onto each item before
        /// it is bound to clv1.
        /// </summary>
        List<Models.ProfileImageType> images;

        /// <summary>
        /// Set to false after the first appearance that reaches the image load, and set back to
        /// true by the retry button.
        /// </summary>
        private bool isfirsttime = true;

        /// <summary>
        /// Margin for even-index items, with a wider left side (2 units) than right (1 unit);
        /// FrameThickness1 is its mirror for odd-index items.
        /// </summary>
        private Thickness FrameThickness0 = new Thickness
        {
            Bottom = Models.MyClass.DSW(1.5),
            Right = Models.MyClass.DSW(1),
            Top = Models.MyClass.DSW(1),
            Left = Models.MyClass.DSW(2),
        };

        private Thickness FrameThickness1 = new Thickness
        {
            Bottom = Models.MyClass.DSW(1.5),
            Right = Models.MyClass.DSW(2),
            Top = Models.MyClass.DSW(1),
            Left = Models.MyClass.DSW(1),
        };

        /// <summary>
        /// Sizes are computed once through DSW when the page is built and then copied onto every
        /// image item on each reload.
        /// </summary>
        private int widthsize = Models.MyClass.DSW(48);
        private int heightsize = Models.MyClass.DSW(36);
        private int frameedge = Models.MyClass.DSW(2);
        private int buttonfontsize = Models.MyClass.DSW(3);
        private int delbuttonwidth = Models.MyClass.DSW(20);
        private int markbuttonwidth = Models.MyClass.DSW(28);
        private int buttonedge = Models.MyClass.DSW(0.5);
        /// <summary>
        /// Loads the list: it posts "pigeonimages" with the pigeon id, deserializes the JSON reply
        /// and sets per-item layout values before binding. The returned string is always empty.
        /// </summary>
        async Task<string> ViewPigeonImages()
        {
            // When offline it shows a toast and returns before any visibility changes, so the
            // current list stays on screen.
            if (Models.MyClass.INTERNET() == false
)
            {
                Models.MyClass.ShowToast(Localization.Instance["no_internet"]);
                return "";
            }
            // The spinner replaces the list while the request is running.
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            Models.Req ssData = new Models.Req();
            ssData.req = "pigeonimages";
            ssData.v0 = App.pigeon_user_data.id.ToString();
            string s = await Models.MyClass.SendRequestPostAsync(ssData);
            // A reply that starts with App.ErrorOfSendRequest skips parsing, and clv1 keeps its
            // previous items.
            if (Models.MyClass.vbStartsWith(s, App.ErrorOfSendRequest) == false)
            {
                try
                {
                    part_view.IsVisible = true;
                    // A reply that is not a JSON array of ProfileImageType throws here and is
                    // caught below, so clv1 keeps its previous items.
                    images = JsonSerializer.Deserialize<List<Models.ProfileImageType>>(s);

                    for (int i = 0; i < images.Count; i++)
                    {
                        // The first item gets isfirst false and isnotfirst true, and every later
                        // item gets the reverse; for three items isfirst is false, true, true.
                        if (i == 0)
                        {
                            images[i].isfirst = false;
                        }
                        else
                        {
                            images[i].isfirst = true;
                        }

                        images[i].isnotfirst = !images[i].isfirst;

                        images[i].buttonfontsize = buttonfontsize;
                        images[i].delbuttonwidth = delbuttonwidth;
                        images[i].markbuttonwidth = markbuttonwidth;
                        images[i].widthsize = widthsize;
                        images[i].heightsize = heightsize;
                        images[i].frameedge = frameedge;

                        // Indexes 0, 2, 4… get FrameThickness0 and indexes 1, 3, 5… get
                        // FrameThickness1.
                        if (i % 2 == 0)
                        {
                            images[i].framemargin = FrameThickness0;
                        }
                        else
                        {
                            images[i].framemargin = FrameThickness1;
                        }
                    }

                    // ToList hands clv1 a new list instance on every reload rather than the same
                    // images reference.
                    clv1.ItemsSource = images.ToList();

                    ai1.IsVisible = false;
                    part_retry.IsVisible = false;
                }
                catch (Exception ezx)
                {
                    Console.WriteLine(ezx.Message);
                }
            }
            // Reached on every path past the offline check, including error replies and parse
            // failures; part_retry is not changed here.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            return "";
        }
        /// <summary>
        /// Scales fonts, widths and corner radii through DSFont and DSW, then starts in picking
        /// mode with only btnOpen visible.
        /// </summary>
        public ImageUserPigeon()
        {
            InitializeComponent();
            lblretrymsg.FontSize = Models.MyClass.DSFont(3.13);
            btnretry.FontSize = Models.MyClass.DSFont(2.5);
            btnretry.CornerRadius = Models.MyClass.DSW(2);
            lblTitle.FontSize = Models.MyClass.DSFont(2.8);
            int dsw1 = Models.MyClass.DSW(1);
            // The negative bottom margin pulls the element below one unit closer to the title.
            lblTitle.Margin = new Thickness { Bottom = -dsw1, Left = dsw1, Right = dsw1 };

            lblTitle.WidthRequest = Models.MyClass.DSW(100);
            FramePhotoImage.WidthRequest = Models.MyClass.DSW(96);
            FramePhotoImage.Margin = new Thickness { Bottom = Models.MyClass.DSW(3), Left = Models.MyClass.DSW(2), Right = Models.MyClass.DSW(2), Top = Models.MyClass.DSW(2) };
            FramePhotoImage.CornerRadius = Models.MyClass.DSW(2);
            PhotoImage.WidthRequest = Models.MyClass.DSW(96);
            PhotoImage.HeightRequest = Models.MyClass.DSW(72);
            btnOpen.FontSize = Models.MyClass.DSFont(2.5);
            btnOpen.CornerRadius = Models.MyClass.DSW(2);
            btnOpen.Margin = new Thickness { Top = dsw1 * 2, Bottom = dsw1 };
            btnCancel.FontSize = Models.MyClass.DSFont(2.5);
            // Cancel and Upload each take half the frame width, so from the 96-unit frame each
            // gets 48.
            btnCancel.WidthRequest = FramePhotoImage.WidthRequest / 2;
            btnUpload.FontSize = Models.MyClass.DSFont(2.5);
            btnUpload.WidthRequest = FramePhotoImage.WidthRequest / 2;
            btnOpen.IsVisible = true;
            FramePhotoImage.IsVisible = false;
            btnCancel.IsVisible = false;
            btnUpload.IsVisible = false;
        }
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// Without a login it pushes the Login page modally and skips base.OnAppearing; otherwise
        /// it reloads the images every time the page appears.
        /// </summary>
        protected async override void OnAppearing()
        {
            if (App.LogedIn == false)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            else
            {
                base.OnAppearing();
                await ViewPigeonImages();
                if (isfirsttime == false)
                {
                    return;
                }
                isfirsttime = false;
            }
        }

        /// <summary>
        /// Resets the flag and calls OnAppearing directly, which repeats the login check and the
        /// reload.
        /// </summary>
        void btnretry_Clicked(System.Object sender, System.EventArgs e)
        {
            isfirsttime = true;
            this.OnAppearing();
        }
        /// <summary>
        /// Lets the user pick a photo and previews it; on success it switches the buttons to
        /// preview mode. Any exception, such as one from the picker, is shown in an alert.
        /// </summary>
        private async void btnOpen_Clicked(object sender, EventArgs e)
        {
            try
            {
                _fileResult = await MediaPicker.PickPhotoAsync();
                // A null result means nothing was picked, and the page stays as it was.
                if (_fileResult == null)
                    return;
                // The extension is lowercased, so ".JPG" passes; a path without an extension gives
                // "" and is rejected.
                string extension = Path.GetExtension(_fileResult.FullPath).ToLower();
                if (extension != ".jpg" && extension != ".jpeg" && extension != ".png" && extension != ".gif" && extension != ".bmp")
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_sel_ax_4_pgn"] + Environment.NewLine + Localization.Instance["allowed_type"] + Environment.NewLine + "jpg , png , gif , bmp", Localization.Instance["ok"]);
                    return;
                }

                // This stream stays open for the preview, and the factory lambda returns this same
                // stream object each time it is invoked.
                var stream = await _fileResult.OpenReadAsync();
                PhotoImage.Source = ImageSource.FromStream(() => stream);
                btnOpen.IsVisible = false;
                FramePhotoImage.IsVisible = true;
                btnCancel.IsVisible = true;
                btnUpload.IsVisible = true;
            }
            catch (Exception ex)
            {
                await DisplayAlert(Localization.Instance["error"], ex.Message, Localization.Instance["ok"]);
            }
        }
        /// <summary>
        /// Copies the rest of the stream into memory, rewinds that copy to its start and decodes
        /// all of it as UTF-8 text.
        /// </summary>
        public string ConvertFormStreamToString(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);

                using (var reader = new StreamReader(memoryStream, System.Text.Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Reads the whole stream and returns it as Base64; for example 3 bytes become 4
        /// characters. Any exception returns "", and the caller then posts that empty content.
        /// </summary>
        private async Task<string> ConvertStreamToStringAsync(Stream stream)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    await stream.CopyToAsync(ms);
                    return (Convert.ToBase64String(ms.ToArray()));
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Posts "upuserpigeon" with the file name, the pigeon id and the Base64 content, then
        /// returns the page to picking mode whatever the reply, and maps the reply prefix to a
        /// message.
        /// </summary>
        private async void btnUpload_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Models.MyClass.INTERNET() == false
    )
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["no_internet"], Localization.Instance["ok"]);
                    return;
                }
                // Guards against an upload before any photo has been picked.
                if(_fileResult == null)
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["ax_not_sel"], Localization.Instance["ok"]);
                    return;
                }
                ai1.IsVisible = true;
                part_retry.IsVisible = false;
                part_view.IsVisible = false;
                Models.Req ssData = new Models.Req();
                ssData.req = "upuserpigeon";
                ssData.v0 = _fileResult.FileName;
                ssData.v1 = App.pigeon_user_data.id.ToString();
                // Reopens the picked file instead of reusing the preview stream, and disposes it
                // once it has been encoded.
                using (var stream = await _fileResult.OpenReadAsync())
                {
                    ssData.fil = await ConvertStreamToStringAsync(stream);
                }
                string s = await Models.MyClass.SendRequestPostAsync(ssData);
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                btnOpen.IsVisible = true;
                FramePhotoImage.IsVisible = false;
                btnCancel.IsVisible = false;
                btnUpload.IsVisible = false;
                // Prefixes are tested in order and the first match wins; "false,width" does not
                // start with "false,wh", so those two cases do not overlap.
                if (Models.MyClass.vbStartsWith(s, "true,upload"))
                {
                    // On success, reloading shows the new picture in the list without a message.
                    await ViewPigeonImages();
                    return;
                }
                if (Models.MyClass.vbStartsWith(s, "false,save"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["sav_fil_err"], Localization.Instance["ok"]);
                    return;
                }
                if (Models.MyClass.vbStartsWith(s, "false,database"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["sav_fil_nam_in_db_err"], Localization.Instance["ok"]);
                    return;
                }
                if (Models.MyClass.vbStartsWith(s, "false,watermark"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["water_ser_err"], Localization.Instance["ok"]);
                    return;
                }
                if (Models.MyClass.vbStartsWith(s, "false,resize"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["resize_ser_err"], Localization.Instance["ok"]);
                    return;
                }
                if (Models.MyClass.vbStartsWith(s, "false,length"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["large_ax_siz_err"] + Environment.NewLine + Localization.Instance["max_10_mb"], Localization.Instance["ok"]);
                    return;
                }
                if (Models.MyClass.vbStartsWith(s, "false,extension"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_ax_type"] + Localization.Instance["allowed_type"] + Environment.NewLine + "jpg , png , gif , bmp", Localization.Instance["ok"]);
                    return;
                }
                if (Models.MyClass.vbStartsWith(s, "false,tell"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_tell_up"], Localization.Instance["ok"]);
                    return;
                }
                if (Models.MyClass.vbStartsWith(s, "false,count"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["max_ax_count"] + Environment.NewLine + Localization.Instance["cant_snd_mor_ax"] + Environment.NewLine + Localization.Instance["need_to_del_ax"], Localization.Instance["ok"]);
                    return;
                }
                if (Models.MyClass.vbStartsWith(s, "false,width"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["small_ax_err"], Localization.Instance["ok"]);
                    return;
                }
                if (Models.MyClass.vbStartsWith(s, "false,wh"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["bad_ax_size"] + Environment.NewLine + Localization.Instance["sel_nrm_siz_ax"], Localization.Instance["ok"]);
                    return;
                }
                // Any reply that matches none of the prefixes, including a send error, ends here
                // with a generic failure.
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["send_failed"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                return;
            }
            catch
            {
                // Any exception, such as one from opening the file or sending the request, gets
                // the generic failure message, and the visibility settings stay as they were when
                // it was thrown.
                await DisplayAlert(Localization.Instance["error"],Localization.Instance["send_failed"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
        }
        /// <summary>
        /// Returns to picking mode without clearing _fileResult, so btnOpen_Clicked replaces it on
        /// the next pick.
        /// </summary>
        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            btnOpen.IsVisible = true;
            FramePhotoImage.IsVisible = false;
            btnCancel.IsVisible = false;
            btnUpload.IsVisible = false;
        }
        /// <summary>
        /// Posts "markuserpigeonimage" with the pressed button's CommandParameter as its only
        /// argument. On "true,mark" it shows a toast and reloads; on any other reply it shows an
        /// error toast.
        /// </summary>
        async void Button_Clicked_Markmain(System.Object sender, System.EventArgs e)
        {
            if (Models.MyClass.INTERNET() == false
)
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["no_internet"], Localization.Instance["ok"]);
                return;
            }
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            var a = sender as Button;
            if (a == null)
            {
                return;
            }
            Models.Req ssData = new Models.Req();
            ssData.req = "markuserpigeonimage";
            // The bound CommandParameter is converted to text, and that text is the only
            // identifier the server gets.
            ssData.v0 = a.CommandParameter.ToString();
            string s = await Models.MyClass.SendRequestPostAsync(ssData);
            if (Models.MyClass.vbStartsWith(s, "true,mark"))
            {
                Models.MyClass.ShowToast(Localization.Instance["complete"]);
                await ViewPigeonImages();
            }
            else
            {
                Models.MyClass.ShowToast(Localization.Instance["set_main_ax_err"]);
            }
            // Runs after both outcomes; on success ViewPigeonImages has already set the same
            // visibility.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
        /// <summary>
        /// Same flow as Button_Clicked_Markmain, but with "deluserpigeonimage" and a "true,delete"
        /// success prefix.
        /// </summary>
        async void Button_Clicked_Delete(System.Object sender, System.EventArgs e)
        {
            if (Models.MyClass.INTERNET() == false
)
            {
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["no_internet"], Localization.Instance["ok"]);
                return;
            }
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            var a = sender as Button;
            if (a == null)
            {
                return;
            }
            Models.Req ssData = new Models.Req();
            ssData.req = "deluserpigeonimage";
            ssData.v0 = a.CommandParameter.ToString();
            string s = await Models.MyClass.SendRequestPostAsync(ssData);
            // Only a reply starting with "true,delete" counts as removed, and only then is the
            // list reloaded.
            if (Models.MyClass.vbStartsWith(s, "true,delete"))
            {
                Models.MyClass.ShowToast(Localization.Instance["rem_complete"]);
                await ViewPigeonImages();
            }
            else
            {
                Models.MyClass.ShowToast(Localization.Instance["rem_err"]);
            }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
    }
}

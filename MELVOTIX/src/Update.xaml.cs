using MELVOTIX.Models;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Update : ContentPage
    {
        /// <summary>
        /// The update check runs only on the first appearance. Later appearances only refresh the
        /// version label and the Later button.
        /// </summary>
        bool isfirsttime = true;
        bool downloading;
        /// <summary>
        /// Empty means there is no usable download link. The Download button is enabled only while
        /// this holds a link.
        /// </summary>
        string ApkUrl = "";
        /// <summary>
        /// The name is fixed, so each download overwrites the previous file in the same folder.
        /// </summary>
        const string ApkFileName = "MELVOTIX.apk";

        public Update()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int m = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -m, Left = m, Right = m };
            lblTitle.WidthRequest = MyClass.DSW(100);

            slFrame.Margin = new Thickness() { Top = MyClass.DSW(4), Bottom = MyClass.DSW(1), Left = MyClass.DSW(3), Right = MyClass.DSW(3) };
            slFrame.Spacing = MyClass.DSW(3);
            imgUpdate.WidthRequest = MyClass.DSW(25);
            imgUpdate.HeightRequest = MyClass.DSW(25);
            lblVersion.FontSize = MyClass.DSFont(2.8);
            lblMessage.FontSize = MyClass.DSFont(2.8);
            lblProgress.FontSize = MyClass.DSFont(3.13);
            buttonDownload.FontSize = MyClass.DSFont(2.5);
            buttonDownload.CornerRadius = MyClass.DSW(2);
            buttonLater.FontSize = MyClass.DSFont(2.5);
            buttonLater.CornerRadius = MyClass.DSW(2);
        }

        /// <summary>
        /// Returning true swallows the back press. The page cannot be left while the update is
        /// mandatory or a download is running.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (App.UpdateMst || downloading)
                return true;
            return base.OnBackButtonPressed();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            lblVersion.Text = Localization.Instance["cur_ver"] + " " + App.Version;
            // Later is hidden for a mandatory update, so the page can only be left by updating.
            buttonLater.IsVisible = !App.UpdateMst;

            if (!isfirsttime) return;
            isfirsttime = false;

            await GetUpdateLink();
        }

        /// <summary>
        /// Returns 1 when the server gave either update reply, and 0 when the retry panel is shown
        /// instead.
        /// </summary>
        private async Task<int> GetUpdateLink()
        {
            if (!MyClass.INTERNET())
            {
                lblretrymsg.Text = Localization.Instance["no_internet"];
                ai1.IsVisible = false;
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                return 0;
            }

            ai1.IsVisible = true;
            part_view.IsVisible = false;
            part_retry.IsVisible = false;

            try
            {
                // An exception, or a reply matching neither prefix, falls through to the server
                // error panel below.
                string x = await MyClass.SendRequestPostAsync(new Req { req = "davupdate" });
                if (MyClass.vbStartsWith(x, "update,true"))
                {
                    // The expected form is "update,true,<link>". The prefix and any leading commas
                    // are stripped, so "update,true,,<link>" gives the same link.
                    string link = x.Substring("update,true".Length).TrimStart(',').Trim();
                    // A link not starting with "http" is dropped, which leaves Download disabled
                    // and shows the not-found message.
                    ApkUrl = MyClass.vbStartsWith(link, "http") ? link : "";
                    if (App.UpdateMst)
                        lblMessage.Text = Localization.Instance["fnd_new_update"] + Environment.NewLine + Localization.Instance["upd_mst_txt"];
                    else
                        lblMessage.Text = Localization.Instance["fnd_new_update"];
                    buttonDownload.IsVisible = true;
                    buttonDownload.IsEnabled = ApkUrl != "";
                    lblProgress.IsVisible = ApkUrl == "";
                    // A single space keeps the label non-empty while it is hidden, ready for
                    // progress text.
                    lblProgress.Text = ApkUrl == "" ? Localization.Instance["lnk_not_fnd"] : " ";
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    return 1;
                }
                if (MyClass.vbStartsWith(x, "update,false"))
                {
                    ApkUrl = "";
                    lblMessage.Text = Localization.Instance["no_new_update"];
                    buttonDownload.IsVisible = false;
                    lblProgress.IsVisible = false;
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    return 1;
                }
            }
            catch
            {
            }

            lblretrymsg.Text = Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"];
            ai1.IsVisible = false;
            part_view.IsVisible = false;
            part_retry.IsVisible = true;
            return 0;
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            part_retry.IsVisible = false;
            await GetUpdateLink();
        }

        private async void buttonLater_Clicked(object sender, EventArgs e)
        {
            if (App.UpdateMst || downloading) return;
            await Navigation.PopModalAsync(App.animationTF);
        }

        private async void buttonDownload_Clicked(object sender, EventArgs e)
        {
            // Stops a second tap from starting another download over the same file.
            if (downloading) return;
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            // With no link yet, the check is repeated once. If it still yields none, nothing is
            // downloaded.
            if (ApkUrl == "")
            {
                await GetUpdateLink();
                if (ApkUrl == "") return;
            }

            downloading = true;
            buttonDownload.IsEnabled = false;
            buttonLater.IsEnabled = false;
            lblProgress.IsVisible = true;
            lblProgress.Text = Localization.Instance["downloading"] + " 0%";

            // DownloadApk returns null for every failure, including a zero-length file.
            string path = await DownloadApk();

            if (path == null)
            {
                downloading = false;
                buttonDownload.IsEnabled = true;
                buttonLater.IsEnabled = true;
                lblProgress.IsVisible = false;
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["dl_upd_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
                return;
            }

            lblProgress.Text = Localization.Instance["dl_upd_ok"];
            // Set only when an installer is registered and InstallApk returns without throwing.
            bool installed = false;
            try
            {
                var installer = DependencyService.Get<IApkInstaller>();
                if (installer != null)
                {
                    installer.InstallApk(path);
                    installed = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // The buttons are re-enabled whether or not installation started, so the user can try
            // again.
            downloading = false;
            buttonDownload.IsEnabled = true;
            buttonLater.IsEnabled = true;
            if (!installed)
            {
                // The path is shown so the downloaded file can still be found by hand.
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["apk_ins_err"] + Environment.NewLine + path, Localization.Instance["ok"]);
            }
        }

        /// <summary>
        /// Streams the file at ApkUrl into the download folder, or into the temp folder when none
        /// is available. Returns its path, or null on any failure.
        /// </summary>
        private async Task<string> DownloadApk()
        {
            try
            {
                string folder = null;
                try
                {
                    folder = DependencyService.Get<IFileHelper>()?.GetDownloadFolderPath();
                }
                catch
                {
                }
                if (string.IsNullOrEmpty(folder))
                    folder = Path.GetTempPath();
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, ApkFileName);

                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromMinutes(10);
                    // ResponseHeadersRead returns before the body arrives, so the body is read in
                    // chunks and progress can be shown as it comes in.
                    using (var response = await client.GetAsync(ApkUrl, HttpCompletionOption.ResponseHeadersRead))
                    {
                        if (!response.IsSuccessStatusCode)
                            return null;
                        long? total = response.Content.Headers.ContentLength;
                        using (var input = await response.Content.ReadAsStreamAsync())
                        using (var output = File.Create(path))
                        {
                            byte[] buffer = new byte[81920];
                            long done = 0;
                            int lastPercent = -1;
                            int read;
                            while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                await output.WriteAsync(buffer, 0, read);
                                done += read;
                                if (total.HasValue && total.Value > 0)
                                {
                                    // Example: 30,000,000 of 120,000,000 bytes gives 25. The label
                                    // is rewritten only when the whole percent changes, so at most
                                    // 101 times.
                                    int percent = (int)(done * 100 / total.Value);
                                    if (percent != lastPercent)
                                    {
                                        lastPercent = percent;
                                        lblProgress.Text = Localization.Instance["downloading"] + " " + percent + "%";
                                    }
                                }
                                else
                                {
                                    // Without a Content-Length the total is unknown, so the
                                    // received size in KB is shown instead.
                                    lblProgress.Text = Localization.Instance["downloading"] + " " + (done / 1024) + " KB";
                                }
                            }
                        }
                    }
                }
                // An empty body counts as a failure even after a success status.
                if (new FileInfo(path).Length == 0)
                    return null;
                return path;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }
    }
}

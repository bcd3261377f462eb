/*
 * Runs a page that checks a stored storage-permission flag when it appears and, while that flag is
 * false, leads the user through modal popups and a storage-write permission request. On a grant it
 * writes three bundled sound resources to disk, then either opens a result view or calls restart.
 * When the flag is already true it skips the popups and goes straight to that same choice. The
 * result view is opened with a list cut out of Config.OfflinePigons and decrypted. The send button
 * checks two entries and submits them joined together, and the clear button wipes the entries and
 * stored settings after a confirmation popup. Most handlers share static Config fields, the
 * BtnHandler flags, and the stL1/ai1 pair, which is swapped while work is in progress.
 */
using FFImageLoading.Work;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MELVOTIX
{
    /// <summary>
    /// EX Page. its using for get info about a registered pigeon using life code
    /// </summary>
    public partial class Serial : ContentPage
    {
        #region --> DECLEARE
        /// <summary>
        /// String value indicate name of page
        /// </summary>
        private string PageName = "Serial";
        /// <summary>
        /// In order to report non loaded stack views, this variable has been created
        /// </summary>
        private bool hasError = false;
        #endregion

        #region --> INIT PAGE
        /// <summary>
        /// Construct page, non default
        /// </summary>
        public Serial()
        {
            // The work runs inside Try, tagged with the page name and constructor name so its
            // reports can be told apart from other handlers' reports.
            Try($"{PageName}|Serial", () =>
            {
                ///Force ltr flow direction. since is need becuse of arabic/persian ext
                this.FlowDirection = FlowDirection.LeftToRight;
                ///Call page initial component
                InitializeComponent();
                ///Needs to change status bar color product specific
                aspectrum2.SetStatusBarColor(Color.FromHex("#0000C0"));
            });
        }
        /// <summary>
        /// Its called when onhistory return or force page reloaded
        /// </summary>
        protected override void OnAppearing()
        {
            ///Call base class implementation
            base.OnAppearing();
            ///Needs to change status bar color product specific
            aspectrum2.SetStatusBarColor(Color.FromHex("#0000C0"));
            ///Show popup if no permission
            if (Config.storagePermission == false)
            {
                // The first popup only explains the need for storage access. The system permission
                // dialog comes later, after the user taps its yes button.
                popupml popp = new popupml
                {
                    lblTitleQ2 = Loc["permission_y"],
                    lblBody = Loc["permission_x"],
                    lblYes = Loc["part_allow"],
                    lblcancel = Loc["permission_x2"]
                };
                // The push is not awaited, so the cancel and yes handlers below are attached while
                // the popup may still be opening. They only fire on a user tap.
                Navigation.PushModalAsync(popp);
                popp.cancel += delegate
                {
                    // Cancel just closes the popup and leaves Config.storagePermission false, so
                    // the same popup comes back the next time the page appears.
                    Thread.BeginInvokeOnMainThread(() => { Navigation.PopModalAsync(); });
                };
                popp.yes += delegate
                {
                    // The explaining popup is closed first, so the system dialog or the next popup
                    // is not stacked under it.
                    Thread.BeginInvokeOnMainThread(() => { Navigation.PopModalAsync(); });
                    // StartNew with an async lambda returns a task that is not awaited. The yes
                    // handler returns at once, and the permission work continues in the
                    // background.
                    System.Threading.Tasks.Task.Factory.StartNew(async () =>
                    {
                        // This only reads the current status without prompting. The prompt itself
                        // happens later in the platform branches.
                        var permission = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                        System.Diagnostics.Debug.WriteLine(permission.ToString());
                        // Unknown is accepted along with Granted, so a status the platform cannot
                        // report still leads on to an actual request.
                        if (permission == PermissionStatus.Granted || permission == PermissionStatus.Unknown)
                        {
                            // Android asks for permission straight away. Other platforms go
                            // through the Config.trypermiss counter in the else branch below.
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(async () =>
                                {
                                    System.Diagnostics.Debug.WriteLine("try permiss 0");
                                    // This is the real prompt. Its result alone decides whether
                                    // the files are written or the denied popup is shown.
                                    var perm = await Permissions.RequestAsync<Permissions.StorageWrite>();
                                    if (perm == PermissionStatus.Granted)
                                    {
                                        // The flag is set before the files are written, so a later
                                        // OnAppearing takes the no-popup path even if a write
                                        // below throws.
                                        Config.storagePermission = true;

                                        // Each target directory is created if needed before its
                                        // file is written, because WriteAllBytes does not create
                                        // missing folders.
                                        if (!Directory.Exists(Direcories.Audio))
                                        Directory.CreateDirectory(Direcories.Audio);
                                        // Each resource's ByteArray is written out as is, under a
                                        // fixed file name in either the Audio or the Music
                                        // directory.
                                        var DecodedPicture = Loader.AppResources["beep"].ByteArray;
                                        File.WriteAllBytes(Path.Combine(Direcories.Audio, "beep.mp3"), DecodedPicture);

                                        if (!Directory.Exists(Direcories.Music))
                                        Directory.CreateDirectory(Direcories.Music);
                                        DecodedPicture = Loader.AppResources["alarm"].ByteArray;
                                        File.WriteAllBytes(Path.Combine(Direcories.Music, "alarm.wav"), DecodedPicture);

                                        if (!Directory.Exists(Direcories.Audio))
                                        Directory.CreateDirectory(Direcories.Audio);
                                        DecodedPicture = Loader.AppResources["finish"].ByteArray;
                                        File.WriteAllBytes(Path.Combine(Direcories.Audio, "finish.mp3"), DecodedPicture);
                                        // UI work is sent to the main thread, because this code
                                        // runs inside a background task started by StartNew.
                                        Device.BeginInvokeOnMainThread(delegate {
                                            // InitializeComponent runs again here to rebuild the
                                            // page's XAML content now that permission is in place.
                                            InitializeComponent();
                                            string pigeonList;
                                            // The list is taken only when MapKey1 appears in
                                            // Config.OfflinePigons. Otherwise the page resets
                                            // through restart.
                                            if (Config.OfflinePigons.Contains(Config.MapKey1))
                                            {
                                                /// Resolve saved list code . its connect universal track ids of open pigeons
                                                pigeonList = Config.OfflinePigons.Substring(Config.OfflinePigons.IndexOf(Config.MapKey1) + Config.MapKey1.Length);
                                                // This keeps the text between the two markers. For
                                                // example, with "abK1xyzK2q", MapKey1 "K1" and
                                                // MapKey2 "K2", the previous step leaves "xyzK2q"
                                                // and this step leaves "xyz". MapKey2 must follow
                                                // MapKey1, because IndexOf returning -1 makes
                                                // Substring throw.
                                                pigeonList = pigeonList.Substring(0, pigeonList.IndexOf(Config.MapKey2));
                                                // The cut-out segment is decrypted with MapKey3
                                                // before it is passed on. Only the decrypted text
                                                // reaches GoTo.
                                                pigeonList = Cryptology.DecrypteImage(pigeonList, Config.MapKey3);
                                                /// Call show result list page by passing pigeonlist
                                                GoTo("showResult:" + pigeonList);
                                            }
                                            else
                                            {
                                                // The counter is cleared so the non-Android retry
                                                // logic starts again from zero.
                                                Config.trypermiss = 0;
                                                restart(true);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        // The denied popup gives the user two choices: cancel,
                                        // which restarts the page, or yes, which asks the system
                                        // again.
                                        popupml popDenied = new popupml
                                        {
                                            lblTitleQ2 = Loc["permission_y"],
                                            lblBody = Loc["permission_x1"],
                                            lblYes = Loc["exit"],
                                            lblcancel = Loc["permission_x2"]
                                        };
                                        Navigation.PushModalAsync(popDenied);
                                        popDenied.cancel += delegate
                                        {
                                            Thread.BeginInvokeOnMainThread(() => { Navigation.PopModalAsync(); });
                                            // After closing, restart runs with the default silence
                                            // value of false. This is unlike the grant path, which
                                            // passes true.
                                            restart();
                                        };
                                        // The popup closes only when the repeated request comes
                                        // back Granted. On another denial it stays open, so the
                                        // user can tap again or cancel.
                                        popDenied.yes += async delegate
                                        {
                                            // The result goes into the page-level Status member
                                            // rather than a local, so it is shared with the
                                            // non-Android branch, which also writes Status.
                                            Status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                                            if (Status == PermissionStatus.Granted)
                                            {
                                                Thread.BeginInvokeOnMainThread(() => { Navigation.PopModalAsync(); });
                                                restart();
                                            }
                                        };
                                    }

                                });
                            }
                            else
                            {
                                // Config.trypermiss controls this branch. With 0, it prompts, and
                                // a grant sets it to 1. With 1, it skips the prompt, sets 2 and
                                // restarts. With 2, it prompts again.
                                System.Threading.Tasks.Task.Factory.StartNew(async () =>
                                {
                                    System.Diagnostics.Debug.WriteLine("try permiss 00  " + Config.trypermiss);
                                    // A value of 1 means permission was just granted and the files
                                    // already written, so the page only restarts.
                                    if (Config.trypermiss == 1)
                                    {
                                        Config.trypermiss = 2;
                                        // The counter moves to 2, so the next pass through this
                                        // branch prompts again instead of restarting again.
                                        restart(true);
                                    }
                                    else
                                    {
                                        // For any value other than 1, including 0 and 2, the user
                                        // is asked for permission here.
                                        Status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                                        System.Diagnostics.Debug.WriteLine("try permiss 001 " + Status.ToString());
                                        if (Status == PermissionStatus.Granted)
                                        {
                                            Config.storagePermission = true;

                                            // Directory.CreateDirectory does nothing when the
                                            // folder already exists, so no Exists check is needed
                                            // on this path.
                                            Directory.CreateDirectory(Direcories.Audio);
                                            var DecodedPicture = Loader.AppResources["beep"].ByteArray;
                                            File.WriteAllBytes(Path.Combine(Direcories.Audio, "beep.mp3"), DecodedPicture);

                                            Directory.CreateDirectory(Direcories.Music);
                                            DecodedPicture = Loader.AppResources["alarm"].ByteArray;
                                            File.WriteAllBytes(Path.Combine(Direcories.Music, "alarm.wav"), DecodedPicture);

                                            // finish.mp3 goes into the Audio directory, which was
                                            // created a few lines above.
                                            DecodedPicture = Loader.AppResources["finish"].ByteArray;
                                            File.WriteAllBytes(Path.Combine(Direcories.Audio, "finish.mp3"), DecodedPicture);
                                            // Setting the counter to 1 makes the next run of this
                                            // branch restart without prompting.
                                            Config.trypermiss = 1;
                                            restart(true);
                                        }
                                        else
                                        {
                                            // This is the same denied popup and the same handler
                                            // pair as on Android: cancel restarts, and yes asks
                                            // again and closes only on a grant.
                                            popupml popDenied = new popupml
                                            {
                                                lblTitleQ2 = Loc["permission_y"],
                                                lblBody = Loc["permission_x1"],
                                                lblYes = Loc["exit"],
                                                lblcancel = Loc["permission_x2"]
                                            };
                                            Navigation.PushModalAsync(popDenied);
                                            popDenied.cancel += delegate
                                            {
                                                Thread.BeginInvokeOnMainThread(() => { Navigation.PopModalAsync(); });
                                                restart();
                                            };
                                            popDenied.yes += async delegate
                                            {
                                                Status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                                                if (Status == PermissionStatus.Granted)
                                                {
                                                    Thread.BeginInvokeOnMainThread(() => { Navigation.PopModalAsync(); });
                                                    restart();
                                                }
                                            };
                                        }
                                    }
                                });

                            }
                        }
                        else
                        {
                            // This path is reached when the first status check returns neither
                            // Granted nor Unknown. Android shows the denied popup, and other
                            // platforms restart right away.
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                popupml popDenied = new popupml
                                {
                                    lblTitleQ2 = Loc["permission_y"],
                                    lblBody = Loc["permission_x1"],
                                    lblYes = Loc["exit"],
                                    lblcancel = Loc["permission_x2"]
                                };
                                Navigation.PushModalAsync(popDenied);
                                popDenied.cancel += delegate
                                {
                                    Thread.BeginInvokeOnMainThread(() => { Navigation.PopModalAsync(); });
                                    restart();
                                };
                                popDenied.yes += async delegate
                                {
                                    // Here the request result is kept in a local instead of the
                                    // shared Status member.
                                    var perm = await Permissions.RequestAsync<Permissions.StorageWrite>();
                                    if (perm == PermissionStatus.Granted)
                                    {
                                        Thread.BeginInvokeOnMainThread(() => { Navigation.PopModalAsync(); });
                                        restart();
                                    }
                                };
                            }
                            else
                                restart();
                        }
                    });
                };
            }
            else
            {
                // This path runs when the permission flag is already true. It makes the same
                // list-or-restart choice as the grant path, but leaves Config.trypermiss
                // unchanged.
                Device.BeginInvokeOnMainThread(delegate {
                    InitializeComponent();
                    string pigeonList;
                    if (Config.OfflinePigons.Contains(Config.MapKey1))
                    {
                        pigeonList = Config.OfflinePigons.Substring(Config.OfflinePigons.IndexOf(Config.MapKey1) + Config.MapKey1.Length);
                        // As on the grant path, MapKey2 must appear after MapKey1, or the length
                        // passed to Substring becomes -1 and the call throws.
                        pigeonList = pigeonList.Substring(0, pigeonList.IndexOf(Config.MapKey2));
                        pigeonList = Cryptology.DecrypteImage(pigeonList, Config.MapKey3);
                        GoTo("showResult:" + pigeonList);
                    }
                    else
                    {
                        // With no MapKey1 in the stored list, the page resets silently and stays
                        // where it is.
                        restart(true);
                    }
                });
            }
        }
        /// <summary>
        /// Construct page again and load all views and informations
        /// </summary>
        private void restart(bool silence = false)
        {
            ///change lang
            Cls_Loc Loc2 = new Cls_Loc(Config.L_code);
            // The culture and the localizer object both come from the same Cls_Loc instance, built
            // from Config.L_code, so the two stay consistent with each other.
            Config.Lang = Loc2.CultureInf_Default;
            Config.Loc = Loc2;

            ///flow dir
            this.FlowDirection = FlowDirection.LeftToRight;
        }
        #endregion

        #region --> ADDITIONAL EVENTS
        /// <summary>
        /// It called when clicked on button send
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSend_Clicked(object sender, EventArgs e)
        {
            // The entry row stL1 is hidden and ai1 is shown while the request runs. Every branch
            // below sets them back before returning.
            popButtonPressedAnimation(buttonSend);
            stL1.IsVisible = false;
            ai1.IsVisible = true;
            Try("Serial|btnsend", () =>
            {
                // The code entry is stored before any check runs, so even a rejected entry
                // replaces the earlier value. The clear handler later reads this value back.
                c.apiKey = txtCode.Text;
                /// validate for entryx
                if (!c.validateCode(txtCode.Text, GetAppSetting(GetAppSettings(), AppSettingKey.lcode, "2"), 0))
                {
                    // Each failure branch uses its own toast tag, from Error10 to Error13, but
                    // shows the same localized message text.
                    Toast(4, "Serial_Send_Error10", Loc["search_error10"]);
                    DIL(200, Loc["search_error10"], 1, "openurl;#f;*");
                    stL1.IsVisible = true;
                    ai1.IsVisible = false;
                    // Returning early skips the emptiness check and the API call. The lambda
                    // returns true on every path in this handler.
                    return true;

                }
                /// validate for entryx
                if (!c.validateCode(txtPreCode.Text, GetAppSetting(GetAppSettings(), AppSettingKey.lcode, "2"), 1))
                {
                    Toast(4, "Serial_Send_Error11", Loc["search_error10"]);
                    DIL(200, Loc["search_error10"], 1, "openurl;#f;*");
                    stL1.IsVisible = true;
                    ai1.IsVisible = false;
                    return true;
                }
                /// if nullable entryx
                if ((txtCode.Text == "") || (txtPreCode.Text == ""))
                {
                    Toast(4, "Serial_Send_Error12", Loc["search_error10"]);
                    DIL(200, Loc["search_error10"], 1, "openurl;#f;*");
                    stL1.IsVisible = true;
                    ai1.IsVisible = false;
                }
                else
                {
                    /// Appending all code entryx and prenumb entryx
                    /// Send code and prenumb to the api to get universal live code
                    DataSet pcode = api_parvaz_data.Send_Universal_Code(txtPreCode.Text + txtCode.Text);
                    // The reply must have at least three tables with a row in each of the ones
                    // used. Row 0 of table 2 holds err and code: err 1 or code 0 counts as
                    // failure, and anything else counts as success.
                    if ((Convert.ToInt16(pcode.Tables[2].Rows[0]["err"]) == 1) || (Convert.ToInt16(pcode.Tables[2].Rows[0]["code"]) == 0))
                    {
                        /// api error show it toast & dil
                        Toast(4, "Serial_Send_Error13", Loc["search_error10"]);
                        DIL(200, Loc["search_error10"], 1, "openurl;#f;*");
                        stL1.IsVisible = true;
                        ai1.IsVisible = false;
                    }
                    else
                    {
                        /// api successful
                        string pcode_txt = FinglishToPersian(pcode.Tables[1].Rows[0]["txt"].ToString());
                        string UniHashCode = pcode.Tables[2].Rows[0]["code"].ToString();
                        // The code is stored in Config.UniqueHashCode for every successful reply,
                        // whichever status branch follows.
                        Config.UniqueHashCode = UniHashCode;

                        ///--------------------------------------

                        if (Convert.ToInt16(pcode.Tables[2].Rows[0]["code"]) == 200)
                        {
                            /// Text changed
                            Toast(4, "Serial_Snd_SetNewCode200Y", Loc["search_error3"]);
                            // Messages are appended after a newline, so lblInfo keeps a running
                            // history of results.
                            lblInfo.Text += "\n " + Loc["search_error3"];
                            DIL(200, Loc["search_error3"], 1, "openurl;#f;*");
                            stL1.IsVisible = true;
                            ai1.IsVisible = false;

                        }
                        else if (Convert.ToInt16(pcode.Tables[2].Rows[0]["code"]) == 208)
                        {
                            /// Text changed
                            Toast(4, "Serial_Snd_SetNewCode208Y", Loc["search_error3"]);
                            lblInfo.Text += "\n " + Loc["search_error3"];
                            DIL(208, Loc["search_error3"], 1, "openurl;#f;*");
                            stL1.IsVisible = true;
                            ai1.IsVisible = false;

                        }
                        else
                        {
                            // For any other code, the reply text decides the message. A text
                            // matching neither localized string shows nothing and only restores
                            // the controls below.
                            if (pcode_txt == Loc["search_error2"].ToString())
                            {
                                /// Text changed? code incomplete
                                Toast(4, "Serial_Snd_SetNewCode2444", Loc["search_error10"]);
                                lblInfo.Text += "\n " + Loc["search_error10"];
                                DIL(200, Loc["search_error10"], 1, "openurl;#f;*");
                                stL1.IsVisible = true;
                                ai1.IsVisible = false;
                            }
                            else if (pcode_txt == Loc["search_error3"].ToString())
                            {
                                /// Text changed
                                Toast(4, "Serial_Snd_CodeIsSent", Loc["search_error3"]);
                                lblInfo.Text += "\n " + Loc["search_error3"];
                                DIL(200, Loc["search_error3"], 1, "openurl;#f;*");
                                stL1.IsVisible = true;
                                ai1.IsVisible = false;
                            }
                            // This restore covers the case where neither text matched, because
                            // those two branches restore the controls only for themselves.
                            stL1.IsVisible = true;
                            ai1.IsVisible = false;
                            // Only this branch clears ErrConfigxmode. The branches for 200, 208
                            // and failure leave it as it was.
                            ErrConfigxmode = false;
                            return true;
                        }
                    }
                }

                return true;
            });
        }
        /// <summary>
        /// It called when clicked on button clear
        /// p@ Page name(string), Exception generate class(string)
        /// p@ ex(Exception)
        /// p@ code(int)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonClear_Clicked(object sender, EventArgs e)
        {
            // The clear button changes nothing until the user confirms. All resets happen inside
            // the yes handler.
            Try("Serial|buttonClear_Clicked", () =>
            {
                popButtonPressedAnimation(buttonClear);

                /// warning
                popupm pop = new popupm
                {
                    lblTitleQ2 = Loc["warning"],
                    lblBody = Loc["serial_warn"],
                    lblYes = Loc["part_yes"],
                    lblcancel = Loc["part_no"]
                };
                Navigation.PushModalAsync(pop);
                // Cancel only closes the confirmation and keeps the entries and stored settings.
                pop.cancel += delegate
                {
                    Thread.BeginInvokeOnMainThread(() => { Navigation.PopModalAsync(); });
                };
                pop.yes += async delegate
                {
                    // The prefix entry goes back to "0000" rather than to empty text.
                    txtCode.Text = "";
                    txtPreCode.Text = "0000";
                    // All three BtnHandler flags are reset here, before they are read into the
                    // offline record below.
                    BtnHandler[0] = false;
                    BtnHandler[1] = false;
                    BtnHandler[2] = false;

                    // Both stored preference keys are removed outright, not overwritten.
                    Preferences.Clear(AppSettingKey.perCode);
                    Preferences.Clear(AppSettingKey.ofPigeons);

                    // An offline record is rewritten only when MapKey1's counterpart, Map_Key1,
                    // appears in Config.offlineMode. Otherwise Config.OfflinePigons is left
                    // untouched.
                    if (Config.offlineMode.Contains(Config.Map_Key1))
                    {
                        // The order differs from the OfflinePigons path: here the whole tail after
                        // Map_Key1 is decrypted with Decrypte2 first, and only then cut at
                        // Map_Key2.
                        string offlineUser = Cryptology.Decrypte2(Config.offlineMode.Substring(Config.offlineMode.IndexOf(Config.Map_Key1) + Config.Map_Key1.Length));
                        offlineUser = offlineUser.Substring(0, offlineUser.IndexOf(Config.Map_Key2));
                        offlineUser = Cryptology.DecrypteImage(offlineUser, Config.Map_Key3);
                        // BtnHandler[1] and [2] were just set to false, so the three flags passed
                        // here always come out as "n", "n", "y". The first row of the result
                        // becomes the new Config.OfflinePigons.
                        Config.OfflinePigons = DB.sql_first(DB.DB_Set_Offline(c.apiKey, offlineUser, BtnHandler[1] == true ? "y" : "n", BtnHandler[2] == true ? "y" : "n", "y"));
                    }
                    Toast(4, "Serial_ClearCode", Loc["serial_succ_clean"]);
                    lblInfo.Text = Loc["serial_succ_clean"];
                    // The clear button hides itself after a clear, and both entry rows are shown
                    // again.
                    buttonClear.IsVisible = false;

                    stL2.IsVisible = true;
                    stL1.IsVisible = true;

                    lblCount.Text = "";

                    // A new empty collection replaces the list, which removes any shown pigeon
                    // records.
                    clv1.ItemsSource = new ObservableCollection<pigeonRecord>();

                    // Each map key is stored under its own name, with its own value as the
                    // setting.
                    SetAppSetting(Config.MapKey1, Config.MapKey1);
                    SetAppSetting(Config.MapKey2, Config.MapKey2);
                    SetAppSetting(Config.MapKey3, Config.MapKey3);

                    // The confirmation closes only after all resets and settings writes are done.
                    Thread.BeginInvokeOnMainThread(() => { Navigation.PopModalAsync(); });
                };
                return true;
            });
        }
        #endregion

        #region --> PIGEON INFO POPUP
        /// <summary>
        /// Its called when tap on popup background
        /// p@ Page name(string), Exception generate class(string)
        /// p@ ex(Exception)
        /// p@ code(int)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TapGestureRecognizer2_Tapped(object sender, EventArgs e)
        {
            Try("Serial|tap02", () =>
            {
                // The frame's scale is reset to 1 on every tap, whether the popup is opening or
                // closing.
                popFrame.Scale = 1;
                // Tapping the background toggles the popup, so the same gesture both opens and
                // closes it.
                PigeonPopup.IsVisible = !PigeonPopup.IsVisible;
                return true;
            });
        }

        /// <summary>
        /// Its call for pigeon image popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TapimgPigeonPop(object sender, EventArgs e)
        {
            Try("Tapimgpigeonpop", () =>
            {
                // The first tap requests the image through GoTo and caches the Source. Later taps
                // reuse the cached Source without calling GoTo.
                if (Config.inImgV == null)
                {
                    GoTo("GetPigeonImage:" + lblPopPigeonName.Text);
                    // The temporary Image only carries the Source across into Config.inImgV. It is
                    // never added to the page.
                    Image InitImgV = new Image();
                    InitImgV.Source = imgPigeonPop.Source;
                    // Whatever Source imgPigeonPop has right after GoTo returns is what gets
                    // cached.
                    Config.inImgV = InitImgV.Source;
                }
                else
                    imgPigeonPop.Source = Config.inImgV;

                // MainDisplayInfo.Width is the screen width in pixels. It becomes the image's
                // requested height.
                var width = DeviceDisplay.MainDisplayInfo.Width;

                this.imgPigeonPop.HeightRequest = width;
                // The page marker is switched to ImageView after the image is sized.
                ConfigxmodxPageMarker = PageMarker.ImageView;
                return true;
            });
        }
        /// <summary>
        /// Background color of the image frame
        /// </summary>
        Color C1;

        #endregion

        /// <summary>
        /// Its call for user popup
        /// Sysmsg= 7
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TapimgUserPop(object sender, EventArgs e)
        {
            Try("Serial|tapp;", () =>
            {
                // The frame color is read on the main thread. The call only queues the work, so C1
                // may be set after the rest of this handler has run.
                Thread.BeginInvokeOnMainThread(() => {
                    C1 = axFrame.BackgroundColor;
                });
                // The user image uses its own cache, Config.inImgVU, and is keyed by lblPopRotbe
                // text instead of the pigeon name.
                if (Config.inImgVU == null)
                {
                    GoTo("GetUserImage:" + lblPopRotbe.Text);
                    Image InitImgV = new Image();
                    InitImgV.Source = imgUserPop.Source;
                    Config.inImgVU = InitImgV.Source;
                }
                else
                    imgUserPop.Source = Config.inImgVU;



                var width = DeviceDisplay.MainDisplayInfo.Width;

                this.imgUserPop.HeightRequest = width;
                ConfigxmodxPageMarker = PageMarker.ImageView;
                return true;
            });
        }

        #region --> BUTTON PROP EVENTS
        /// <summary>
        /// Its called when clicked on button close for popup
        /// p@ Page name(string), Exception generate class(string)
        /// p@ ex(Exception)
        /// p@ code(int)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPopClose_Clicked(object sender, EventArgs e)
        {
            Try("Serial|btb00", () =>
            {
                popButtonPressedAnimation(btnPopClose);
                PigeonPopup.IsVisible = false;
                // Only the pigeon image's height is set back to 500, undoing the width-based
                // height from TapimgPigeonPop.
                imgPigeonPop.HeightRequest = 500;
                return true;
            });
        }
        #endregion
    }
}

/*
 * Loads the current user's list of races from the server and shows it, or sends a user who is not
 * logged in to the login page instead. Each time the page appears it posts a "mydavarilist"
 * request, deserializes the JSON reply and gives each item a 1-based id, shared layout sizes, a
 * status label with colours, and visibility flags. The page switches between three panels: a busy
 * indicator, the list, and a retry panel with a message. Tapping an item maps its id back to its
 * list position, stores that item in App state and opens Davar2 modally.
 */
using FFImageLoading.Forms;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Internals;
using static MELVOTIX.Models.MyClass;
using System.Timers;
using System.Runtime;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Davar : ContentPage
    {
        /// <summary>
        /// Replaced on each successful load and kept so the tap handler can index into it by the id
        /// given to each item.
        /// </summary>
        List<DavarType> davars;
        bool isfirsttime = true;
        /// <summary>
        /// Computed once per page and copied onto every item, so the item template can bind sizes
        /// per item.
        /// </summary>
        int fontsize = MyClass.DSFont(2.19);
        int height1 = MyClass.DSW(10);
        int width1 = MyClass.DSW(10);
        int width2 = MyClass.DSW(89);
        Thickness margin1 = new Thickness { Top = -MyClass.DSW(2) };
        Thickness padding1 = new Thickness { Top = MyClass.DSW(0.5), Left = MyClass.DSW(1), Bottom = MyClass.DSW(0.5), Right = MyClass.DSW(1) };
            
        public Davar()
        {
            InitializeComponent();
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int x = MyClass.DSW(1);
            lblTitle.Margin = new Thickness { Bottom = -x, Left = x, Right = x };
            lblTitle.WidthRequest = MyClass.DSW(100);
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // The view panel is shown only briefly, because ShowDavarList hides it and shows the
            // busy indicator before fetching.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowDavarList();
        }
        protected async override void OnAppearing()
        {
            // Returns before base.OnAppearing and before any fetch, so no request is sent while
            // logged out.
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            base.OnAppearing();

            // Runs on every appearance, so the list is fetched again each time the page is shown.
            await ShowDavarList();

            if (isfirsttime == false) 
            {
                return; 
            }
            isfirsttime = false;
        }

        /// <summary>
        /// Every path returns 0, so callers learn the outcome only from which panel is visible.
        /// </summary>
        private async Task<int> ShowDavarList()
        {
            part_retry.IsVisible = false;
            // With no connection, no request is sent and the retry panel explains why.
            if (!MyClass.INTERNET())
            {
                ai1.IsVisible = false;
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["no_internet"];
                return 0;
            }

            ai1.IsVisible = true;
            part_view.IsVisible = false;

            try
            {                
                // Clears the old items so that a failed load leaves an empty list rather than
                // stale rows.
                clv1.ItemsSource = null;
                Req req = new Req
                {
                    req = "mydavarilist",
                };
                string d = await MyClass.SendRequestPostAsync(req);
                // A reply counts as data only if it lacks the error prefix and is over 10
                // characters, so a short reply such as "[]" (2 characters) shows the not-found
                // message.
                if (!MyClass.vbStartsWith(d, App.ErrorOfSendRequest) && MyClass.vbLength(d) > 10)
                {
                    // Malformed JSON throws here and is reported by the catch block as a load
                    // error.
                    davars = JsonSerializer.Deserialize<List<DavarType>>(d);
                    part_view.IsVisible = true;
                    for (int i = 0; i < davars.Count; i++)
                    {
                        // A 1-based position; for example, the third item gets id 3, and the tap
                        // handler maps it back to davars[2].
                        davars[i].id = i + 1;

                        davars[i].fontsize = fontsize;
                        davars[i].height1 = height1;
                        davars[i].width1 = width1;
                        davars[i].width2 = width2;
                        davars[i].margin1 = margin1;
                        davars[i].padding1 = padding1;

                        // Status 0 is new and 1 is running; any other value, such as 2 or -1, is
                        // treated as finished.
                        if (davars[i].vaziat == 0)
                        {
                            davars[i].strvaziat = Localization.Instance["new_race"];
                            davars[i].color1 = "DarkBlue";
                            davars[i].color2 = "Blue";
                        }
                        else if (davars[i].vaziat == 1)
                        {
                            davars[i].strvaziat = Localization.Instance["running"];
                            davars[i].color1 = "DarkGreen";
                            davars[i].color2 = "Green";
                        }
                        else
                        {
                            davars[i].strvaziat = Localization.Instance["finished"];
                            davars[i].color1 = "Gray";
                            davars[i].color2 = "Black";
                        }
                        // Only a flag equal to exactly 1 shows its element; every other value
                        // hides it.
                        if (davars[i].f_startrace == 1) { davars[i].visible_startrace = true; } else { davars[i].visible_startrace = false; }
                        if (davars[i].f_endrace == 1) { davars[i].visible_endrace = true; } else { davars[i].visible_endrace = false; }
                        if (davars[i].f_davarserial == 1) { davars[i].visible_davarserial = true; } else { davars[i].visible_davarserial = false; }
                        if (davars[i].f_davarhamrah == 1) { davars[i].visible_davarhamrah = true; } else { davars[i].visible_davarhamrah = false; }
                        if (davars[i].f_davarnazer == 1) { davars[i].visible_davarnazer = true; } else { davars[i].visible_davarnazer = false; }
                    }
                    // Binds a new list built by ToList, while davars remains the list that taps
                    // index into.
                    clv1.ItemsSource = davars.ToList();
                }
                else
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = false;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["rac_not_fnd"];
                    return 0;
                }


            }
            catch
            {
                ai1.IsVisible = false;
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_rac_err"];
                return 0;
            }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            return 0;
        }
        private async void slDavari_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) { return; }
                // Expects a StackLayout whose first gesture recognizer is a tap carrying the item
                // id; a bad cast, a null parameter or a non-numeric id throws and is swallowed
                // below, so the tap does nothing.
                var tapRecognizer = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (tapRecognizer == null) { return; }
                string s = tapRecognizer.CommandParameter.ToString();
                if (string.IsNullOrEmpty(s)) { return; }
                int i = int.Parse(s);
                // Ids start at 1, so values below 1 are ignored; an id past the end of davars
                // throws and is swallowed.
                if (i < 1) { return; }
                i--;
                // Davar2 gets the chosen item through App state, and davarmapresult is reset
                // before each opening.
                App.selecteddavari = davars[i];
                App.davarmapresult = false;
                
                await Navigation.PushModalAsync(new Davar2(), App.animationTF);
            }
            catch
            {
            }
        }
        
    }
}

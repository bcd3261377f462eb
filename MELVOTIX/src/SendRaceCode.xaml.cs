/*
 * Shows the logged-in user's races. It fetches them from the server with a "getuserraces" request,
 * adds display sizes, icons, colors and visibility flags to each record, and binds them to clv1.
 * Loading runs on OnAppearing and again from the retry button. No internet, an error or short
 * reply, or an exception each hide part_view and show part_retry with a localized message. Tapping
 * a row turns its 1-based display id back into an index into davars, so a tap relies on the last
 * load having filled that list.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MELVOTIX
{
    public partial class SendRaceCode : ContentPage
    {
        /// <summary>
        /// Holds the list from the last successful load, with each id rewritten to its 1-based
        /// position; it stays null until a load succeeds.
        /// </summary>
        List<DavarType> davars;
        bool isfirsttime = true;

        /// <summary>
        /// Sizes are computed once per page instance and copied onto every race item in
        /// ShowDavarList.
        /// </summary>
        int fontsize = MyClass.DSFont(2.19);
        int height1 = MyClass.DSW(10);
        int width1 = MyClass.DSW(10);
        int width2 = MyClass.DSW(89);
        /// <summary>
        /// The negative top value pulls the element up by DSW(2).
        /// </summary>
        Thickness margin1 = new Thickness() { Top = -MyClass.DSW(2) };
        Thickness padding1 = new Thickness()
        {
            Top = MyClass.DSW(0.5),
            Left = MyClass.DSW(1),
            Bottom = MyClass.DSW(0.5),
            Right = MyClass.DSW(1)
        };

        public SendRaceCode()
        {
            InitializeComponent();

            this.lblretrymsg.FontSize = MyClass.DSFont(3.13);
            this.btnretry.FontSize = MyClass.DSFont(2.5);
            this.btnretry.CornerRadius = MyClass.DSW(2);

            this.lblTitle.FontSize = MyClass.DSFont(2.8);
            int mar = MyClass.DSW(1);
            this.lblTitle.Margin = new Thickness()
            {
                Bottom = -mar,
                Left = mar,
                Right = mar
            };
            this.lblTitle.WidthRequest = MyClass.DSW(100);
        }

        /// <summary>
        /// ShowDavarList resets part_retry at once and decides the final visibility of part_view
        /// itself.
        /// </summary>
        async void btnretry_Clicked(System.Object sender, System.EventArgs e)
        {
            this.part_view.IsVisible = true;
            this.part_retry.IsVisible = false;

            await ShowDavarList();
        }

        protected override async void OnAppearing()
        {
            // When not logged in, the page opens Login modally and returns before base.OnAppearing
            // and before any loading.
            if (!App.LogedIn)
            {
                await this.Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            base.OnAppearing();

            // The list is reloaded every time OnAppearing passes the login check, not only the
            // first time.
            await ShowDavarList();

            
            if (!isfirsttime)
                return;
            isfirsttime = false;
        }

        /// <summary>
        /// Every path returns 0, so callers only await it. ai1 is shown while the request runs, and
        /// each exit sets part_view and part_retry.
        /// </summary>
        async System.Threading.Tasks.Task<int> ShowDavarList()
        {
            this.part_retry.IsVisible = false;

            if (!MyClass.INTERNET())
            {
                this.ai1.IsVisible = false;
                this.part_view.IsVisible = false;
                this.part_retry.IsVisible = true;
                this.lblretrymsg.Text = Localization.Instance["no_internet"];

                return 0;
            }

            this.ai1.IsVisible = true;
            this.part_view.IsVisible = false;

            try
            {
                // Clearing the source first keeps old rows from remaining bound if this load
                // fails.
                this.clv1.ItemsSource = null;

                Req req = new Req()
                {
                    req = "getuserraces"
                };

                var s = await MyClass.SendRequestPostAsync(req);
                // A reply counts as data only if it does not start with App.ErrorOfSendRequest and
                // is longer than 10 characters. For example, an empty JSON array "[]" has 2
                // characters and falls to the rac_not_fnd branch.
                if (!MyClass.vbStartsWith(s, App.ErrorOfSendRequest) && MyClass.vbLength(s) > 10)
                {
                    // Malformed JSON throws here and is handled by the catch, which shows
                    // get_rac_err.
                    davars = System.Text.Json.JsonSerializer.Deserialize<System.Collections.Generic.List<DavarType>>(s);


                    this.part_view.IsVisible = true;

                    for (int i = 0; i < davars.Count; i++)
                    {
                        // The server id is kept in f_id, and id becomes the position. The third
                        // item gets id 3, which slDavari_Tapped turns back into index 2.
                        davars[i].f_id = davars[i].id;
                        davars[i].id = i + 1;
                        davars[i].fontsize = fontsize;
                        davars[i].height1 = height1;
                        davars[i].width1 = width1;
                        davars[i].width2 = width2;
                        davars[i].margin1 = margin1;
                        davars[i].padding1 = padding1;
                        // Status 1 gets race.png, blue colors and the dove mark. Status 0 and
                        // every other value share the gray style.
                        if (davars[i].vaziat == 0)
                        {
                            davars[i].icon = "race0.png";
                            davars[i].strvaziat = " ";
                            davars[i].color1 = "Gray";
                            davars[i].color2 = "Black";
                        }
                        else if (davars[i].vaziat == 1)
                        {
                            davars[i].icon = "race.png";
                            davars[i].strvaziat = "🕊";
                            davars[i].color1 = "DarkBlue";
                            davars[i].color2 = "Blue";
                        }
                        else
                        {
                            davars[i].icon = "race0.png";
                            davars[i].strvaziat = " ";
                            davars[i].color1 = "Gray";
                            davars[i].color2 = "Black";
                        }

                        // Each f_ flag equal to 1 sets its visible_ counterpart to true; any other
                        // value sets it to false.
                        if(davars[i].f_startrace == 1)
                        {
                            davars[i].visible_startrace = true;
                        }
                        else
                        {
                            davars[i].visible_startrace = false;
                        }

                        if (davars[i].f_endrace == 1)
                        {
                            davars[i].visible_endrace = true;
                        }
                        else
                        {
                            davars[i].visible_endrace = false;
                        }

                        if (davars[i].f_davarserial == 1)
                        {
                            davars[i].visible_davarserial = true;
                        }
                        else
                        {
                            davars[i].visible_davarserial = false;
                        }

                        if (davars[i].f_davarhamrah == 1)
                        {
                            davars[i].visible_davarhamrah = true;
                        }
                        else
                        {
                            davars[i].visible_davarhamrah = false;
                        }

                        if (davars[i].f_davarnazer == 1)
                        {
                            davars[i].visible_davarnazer = true;
                        }
                        else
                        {
                            davars[i].visible_davarnazer = false;
                        }

                    }

                    // ToList binds a new list holding the same item objects that davars
                    // references.
                    this.clv1.ItemsSource = davars.ToList();
                }
                else
                {
                    this.ai1.IsVisible = false;
                    this.part_view.IsVisible = false;
                    this.part_retry.IsVisible = true;
                    this.lblretrymsg.Text = Localization.Instance["rac_not_fnd"];
                    return 0;
                }
            }
            catch
            {
                this.ai1.IsVisible = false;
                this.part_view.IsVisible = false;
                this.part_retry.IsVisible = true;
                this.lblretrymsg.Text = Localization.Instance["get_rac_err"];
                return 0;
            }

            this.ai1.IsVisible = false;
            this.part_view.IsVisible = true;

            return 0;
        }


        /// <summary>
        /// The tapped StackLayout's first gesture recognizer must carry the item's 1-based id as
        /// its CommandParameter.
        /// </summary>
        async void slDavari_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {

                if (sender == null)
                    return;

                var sl = (StackLayout)sender;
                var tap = (TapGestureRecognizer)sl.GestureRecognizers[0];
                if (tap == null)
                    return;
                var s = tap.CommandParameter.ToString();
                if (string.IsNullOrEmpty(s))
                    return;

                // A parameter of "3" gives index 2. A non-numeric or out-of-range value throws
                // here or at the indexing below, the empty catch swallows it, and the tap does
                // nothing.
                int i = int.Parse(s) - 1;
                if (i < 0)
                    return;

                // Only races whose status is 1 may continue; any other status gets a localized
                // alert.
                if (davars[i].vaziat != 1)
                {
                    await this.DisplayAlert(Localization.Instance["error"], Localization.Instance["snd_cod_oly_4_run_ing"], Localization.Instance["ok"]);
                    return;
                }

                // The selection is handed over through App static fields, and davarmapresult is
                // reset to false before SendRaceCode2 opens.
                App.selecteddavari = davars[i];
                App.davarmapresult = false;

                await this.Navigation.PushModalAsync(new SendRaceCode2(), App.animationTF);
            }
            catch { }
        }
    }
}

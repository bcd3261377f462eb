/*
 * Loads the pigeon list for the currently selected race from the server and shows it in a
 * collection view, switching between a loading indicator, the list panel and a retry panel. Each
 * time the page appears it either pushes the login page or reloads the list, and the retry button
 * reloads it as well.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RacePigeonList : ContentPage
    {
        /// <summary>
        /// Holds the last deserialized list; its items are changed in place with the page's size
        /// values before binding.
        /// </summary>
        private List<DavariRacePigeonsType> pigeons;
        bool isfirsttime = true;
        /// <summary>
        /// Sizes are computed once per page instance and copied onto every item in ShowPigeonList.
        /// </summary>
        int fontsize = MyClass.DSFont(2.5);
        int height1 = MyClass.DSW(5.5);
        int width1 = MyClass.DSW(0.1);

        public RacePigeonList()
        {
            InitializeComponent();
            this.lblretrymsg.FontSize = MyClass.DSFont(3.13);
            this.btnretry.FontSize = MyClass.DSFont(2.5);
            this.btnretry.CornerRadius = MyClass.DSW(2.0);
            this.lblTitle.FontSize = MyClass.DSFont(2.8);
            // The negative bottom margin pulls the following content up by the same amount as the
            // side margins.
            this.lblTitle.Margin = new Thickness(MyClass.DSW(1.0), 0, MyClass.DSW(1.0), -1 * MyClass.DSW(1.0));
            this.lblTitle.WidthRequest = MyClass.DSW(100);
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            this.part_view.IsVisible = true;
            this.part_retry.IsVisible = false;
            await ShowPigeonList();
        }

        /// <summary>
        /// Returns 0 on every path, so callers learn the outcome only from which panel ends up
        /// visible.
        /// </summary>
        private async Task<int> ShowPigeonList()
        {
            this.part_retry.IsVisible = false;
            // When offline, no request is sent and the retry panel shows the no-internet message.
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
                this.clv1.ItemsSource = null;
                Req xx = new Req();
                xx.req = "racepigeonlist";
                xx.v0 = App.selecteddavari.f_racingid.ToString();
                var response = await MyClass.SendRequestPostAsync(xx);
                // A response counts as a list only if it lacks the send-error prefix and has more
                // than 10 characters; for example "[]" (2 characters) shows the not-found message.
                if (!MyClass.vbStartsWith(response, App.ErrorOfSendRequest) && MyClass.vbLength(response) > 10)
                {
                    this.pigeons = JsonSerializer.Deserialize<List<DavariRacePigeonsType>>(response);
                    this.part_view.IsVisible = true;

                    for (int i = 0; i < this.pigeons.Count; i++)
                    {
                        this.pigeons[i].fontsize = fontsize;
                        this.pigeons[i].height1 = height1;
                        this.pigeons[i].width1 = width1;
                    }
                    this.clv1.ItemsSource = this.pigeons.ToList();
                }
                else
                {
                    this.ai1.IsVisible = false;
                    this.part_view.IsVisible = false;
                    this.part_retry.IsVisible = true;
                    this.lblretrymsg.Text = Localization.Instance["pgn_not_fnd"];
                    return 0;
                }
            }
            catch
            {
                this.ai1.IsVisible = false;
                this.part_view.IsVisible = false;
                this.part_retry.IsVisible = true;
                this.lblretrymsg.Text = Localization.Instance["pgn_not_fnd"];
                return 0;
            }

            this.ai1.IsVisible = false;
            this.part_view.IsVisible = true;
            return 0;

        }
        protected override async void OnAppearing()
        {
            // When not logged in, base.OnAppearing and loading are both skipped.
            if (!App.LogedIn)
                await this.Navigation.PushModalAsync(new Login(), App.animationTF);
            else
            {
                base.OnAppearing();
                await ShowPigeonList();
                if (isfirsttime)
                {
                    isfirsttime = false;
                }
            }
        }
    }
}

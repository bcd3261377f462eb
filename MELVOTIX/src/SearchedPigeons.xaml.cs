/*
 * Loads the user's pigeon search history from the server and shows it as a list. OnAppearing sends
 * a user who is not logged in to a modal Login page; otherwise it calls ShowInbox every time the
 * page appears, and the retry button calls ShowInbox too. ShowInbox switches among the part_view
 * panel, the part_retry panel and the ai1 indicator. It fetches the history, styles each row and
 * binds the rows to clv1, or puts a localized message in lblretrymsg when there is no connection,
 * no data or an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;

namespace MELVOTIX
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SearchedPigeons : ContentPage
    {
        /// <summary>
        /// Holds the last deserialized history; its rows are changed in place before a ToList copy
        /// is bound to clv1.
        /// </summary>
        List<SearchedPigeonType> AllSearch;
        Boolean isfirsttime = true;
        /// <summary>
        /// Computed once for each page instance and copied onto every row in ShowInbox.
        /// </summary>
        int fontsize = MyClass.DSFont(2.5);
        public SearchedPigeons()
		{
			InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(2.75);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int a1 = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -a1, Left = a1, Right = a1};
            lblTitle.WidthRequest = MyClass.DSW(100);
            slFrame.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1)};
        }
        protected async override void OnAppearing()
        {
            // Returns before base.OnAppearing and before loading, so nothing is fetched until the
            // user is logged in.
            if (!App.LogedIn) { await Navigation.PushModalAsync(new Login(), App.animationTF); return; }
            base.OnAppearing();
            await ShowInbox();
            if (!isfirsttime) { return; }
            isfirsttime = false;
        }
        
        /// <summary>
        /// Returns 1 only when at least one row was bound to clv1; every other path sets a message
        /// and returns 0.
        /// </summary>
        private async Task<int> ShowInbox()
        {
            if (!MyClass.INTERNET())
            {
                lblretrymsg.Text = Localization.Instance["no_internet"];
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                return 0;
            }

            ai1.IsVisible = true;
            part_view.IsVisible = false;
            part_retry.IsVisible = false;

            String REPLYS;
            String lang = Preferences.Get("language", "fa");
            try
            {

                Req r1 = new Req()
                {
                    req = "pelaksearchhistory",
                };

                REPLYS = await MyClass.SendRequestPostAsync(r1);

                // A reply shorter than 10 characters counts as an empty history and shows the
                // searched_pigeons message rather than an error.
                if (MyClass.vbLength(REPLYS) < 10)
                {
                    lblretrymsg.Text = Localization.Instance["searched_pigeons"];
                    part_view.IsVisible = true;
                    part_retry.IsVisible = false;
                    ai1.IsVisible = false;
                    return 0;
                }

                // A reply starting with App.ErrorOfSendRequest is not parsed and falls through to
                // the get_dat_err message, as does any exception from the request or the
                // deserializer.
                if (!MyClass.vbStartsWith(REPLYS, App.ErrorOfSendRequest))
                {
                    AllSearch = JsonSerializer.Deserialize<List<SearchedPigeonType>>(REPLYS);
                    part_view.IsVisible = true;

                    for (int i = 0; i < AllSearch.Count; i++)
                    {
                        AllSearch[i].width1 = MyClass.DSW(33);
                        AllSearch[i].fontsize = fontsize;

                        // Alternates row shades: index 0 gets gray 221, index 1 gets 238, and
                        // index 2 gets 221 again.
                        if ((i + 1) % 2 == 0) { AllSearch[i].color1 = Color.FromRgb(238, 238, 238); }
                        else { AllSearch[i].color1 = Color.FromRgb(221, 221, 221); }
                        // For example, with language "en" a value "a b" keeps only "a", the text
                        // before the first space; with "fa", unless App.Mobile starts with "07",
                        // the whole value goes through ConvertToPersianDate.
                        if (lang != "fa" || MyClass.vbStartsWith(App.Mobile, "07"))
                        {
                            AllSearch[i].f_datetime = AllSearch[i].f_datetime.Split(' ')[0];
                        }
                        else
                        {
                            AllSearch[i].f_datetime = MyClass.ConvertToPersianDate(AllSearch[i].f_datetime);
                        }
                    }
                    if (AllSearch.Count > 0)
                    {
                        clv1.ItemsSource = AllSearch.ToList();
                        clv1.IsVisible = true;
                        ai1.IsVisible = false;
                        part_view.IsVisible = true;
                        part_retry.IsVisible = false;
                        return 1;
                    }
                    else
                    {
                        lblretrymsg.Text = Localization.Instance["searched_pigeons"];
                        part_view.IsVisible = true;
                        part_retry.IsVisible = false;
                        ai1.IsVisible = false;
                        return 0;
                    }
                }
            }
            catch { }

            lblretrymsg.Text = Localization.Instance["get_dat_err"];
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            ai1.IsVisible = false;
            return 0;
        }
        /// <summary>
        /// Shows the view panel before reloading; when there is a connection, ShowInbox hides it
        /// again until the result is known.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            part_view.IsVisible = true;
            part_retry.IsVisible = false;

            await ShowInbox();
        }

        private async void slPigeonItem_Tapped(object sender, EventArgs e)
        {
        }
    }
}

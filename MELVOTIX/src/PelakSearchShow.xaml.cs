/*
 * Shows the search result for one ring (pelak) held in the shared App.pelak_search_data and the
 * race history loaded for it from the server. The constructor scales fonts, margins and sizes
 * through the MyClass.DS* helpers and fills the header labels straight from that shared object. On
 * the first appearance after login, OnAppearing runs ShowPigeonInfo, which posts a request, turns
 * the JSON reply into PigeonRaces records, adds display fields to each one and binds them to clv1.
 * When there is no connection, a failed request, a short reply or no records, a red message is
 * shown instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;
using Xamarin.Essentials;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PelakSearchShow : ContentPage
    {
        /// <summary>
        /// Lets the server request run only on the first OnAppearing that gets past the login
        /// check, so later appearances keep the list already shown.
        /// </summary>
        bool isfirsttime = true;
        List<PigeonRaces> races;
        /// <summary>
        /// Worked out once and copied into every race record, so the item template can bind to
        /// them; textmargin is also used for the four header stacks.
        /// </summary>
        int fontsize = MyClass.DSFont(2.5);
        Thickness textmargin = new Thickness { Bottom = MyClass.DSW(-1.5) };
        public PelakSearchShow()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);




            lblTitle.FontSize = MyClass.DSFont(2.8);
            int margins = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -(margins), Left = margins, Right = margins };
            lblTitle.WidthRequest = MyClass.DSW(100);


            slFrame.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1) };
            slTexts.WidthRequest = MyClass.DSW(85);
            // App.pelak_search_data must already be set before this page is built, because the
            // constructor reads its fields with no null check.
            imgPigeon.Source = App.pelak_search_data.ff_image;
            lblNotFound.FontSize = MyClass.DSFont(3);
            lblNotFound.Margin = new Thickness() { Top = MyClass.DSW(10) };

            FrameProfileImage0.Margin = new Thickness() { Top = MyClass.DSW(3), Right = MyClass.DSW(5), Bottom = MyClass.DSW(3) };
            FrameProfileImage0.CornerRadius = MyClass.DSW(5);
            FrameProfileImage0.WidthRequest = MyClass.DSW(30);
            FrameProfileImage0.HeightRequest = MyClass.DSW(23);

            int margin = MyClass.DSW(0.25);
            FrameProfileImage1.Margin = new Thickness() { Top = margin, Bottom = margin, Left = margin, Right = margin };
            FrameProfileImage1.CornerRadius = FrameProfileImage0.CornerRadius;
            FrameProfileImage1.WidthRequest = MyClass.DSW(29);
            FrameProfileImage0.HeightRequest = MyClass.DSW(22);
            imgPigeon.WidthRequest = MyClass.DSW(29);
            imgPigeon.HeightRequest = MyClass.DSW(22);



            lblState1.FontSize = MyClass.DSFont(2.5);
            lblState2.FontSize = lblState1.FontSize;
            lblUser1.FontSize = lblState1.FontSize;
            lblUser2.FontSize = lblState1.FontSize;
            lblClub1.FontSize = lblState1.FontSize;
            lblClub2.FontSize = lblState1.FontSize;
            lblPigeon1.FontSize = lblState1.FontSize;
            lblPigeon2.FontSize = lblState1.FontSize;
            lblJensiat.FontSize = lblState1.FontSize;
            lblRangKabotar.FontSize = lblState1.FontSize;
            lblSpace.FontSize = lblState1.FontSize;
            lblChipring.FontSize = lblState1.FontSize;
            lblShomarPelak.FontSize = lblState1.FontSize;
            lblKeshvarPelak.FontSize = lblState1.FontSize;
            lblSalPelak.FontSize = lblState1.FontSize;
            lblInfo.FontSize = MyClass.DSFont(3);

            lblState2.Text = App.pelak_search_data.statename;
            lblClub2.Text = App.pelak_search_data.clubname;
            lblPigeon2.Text = App.pelak_search_data.namekabotar;
            lblUser2.Text = App.pelak_search_data.username;
            lblJensiat.Text = App.pelak_search_data.jensiat;
            lblRangKabotar.Text = App.pelak_search_data.rangkabotar;
            lblShomarPelak.Text = App.pelak_search_data.shomarpelak;
            lblKeshvarPelak.Text = App.pelak_search_data.keshvarpelak;
            lblSalPelak.Text = App.pelak_search_data.salpelak;

            // The three ring labels share one background and text colour pair, both parsed from
            // hex strings in the search data.
            lblShomarPelak.BackgroundColor = Color.FromHex(App.pelak_search_data.pelakcolor);
            lblShomarPelak.TextColor = Color.FromHex(App.pelak_search_data.pelakcolor2);
            lblKeshvarPelak.BackgroundColor = Color.FromHex(App.pelak_search_data.pelakcolor);
            lblKeshvarPelak.TextColor = Color.FromHex(App.pelak_search_data.pelakcolor2);
            lblSalPelak.BackgroundColor = Color.FromHex(App.pelak_search_data.pelakcolor);
            lblSalPelak.TextColor = Color.FromHex(App.pelak_search_data.pelakcolor2);
            // Loading text that stays until ShowPigeonInfo replaces it with a result or an error.
            lblNotFound.Text = Localization.Instance["get_dat_ing"];
            slHeader1.Margin = textmargin;
            slHeader2.Margin = textmargin;
            slHeader3.Margin = textmargin;
            slHeader4.Margin = textmargin;

        }

        protected async override void OnAppearing()
        {

            // Returns before isfirsttime is cleared, so the fetch still runs when the page appears
            // again after the Login modal closes.
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            base.OnAppearing();
            if (!isfirsttime) return;
            isfirsttime = false;
            await ShowPigeonInfo();
        }
        /// <summary>
        /// Returns 1 when at least one race is bound and 0 in every other case.
        /// </summary>
        private async Task<int> ShowPigeonInfo()
        {
            clv1.IsVisible = false;

            //check the internet status
            if (!MyClass.INTERNET())
            {
                // On the no-internet path slNotFound keeps its current visibility, and only the
                // message and the activity indicator change.
                lblNotFound.TextColor = Color.Red;
                lblNotFound.Text = Localization.Instance["no_internet"];
                ai2.IsVisible = false;
                ai2.IsEnabled = false;
                return 0;
            }

            try
            {

                string lang = Preferences.Get("language", "fa");
                // Sends the trimmed ring number and year along with tell; if either is null, Trim
                // throws and the catch below leads to the not-found state.
                var strJson = await MyClass.SendRequestPostAsync(new Req() { req = "pelaksearchshow", v0 = App.pelak_search_data.shomarpelak.Trim(), v1 = App.pelak_search_data.salpelak.Trim(), v2 = App.pelak_search_data.tell });
                // A reply that starts with App.ErrorOfSendRequest or has 10 characters or fewer
                // counts as no data.
                if (!MyClass.vbStartsWith(strJson, App.ErrorOfSendRequest) && MyClass.vbLength(strJson) > 10)
                {
                    races = JsonSerializer.Deserialize<List<PigeonRaces>>(strJson);
                    part_view.IsVisible = true;
                    for (int i = 0; i < races.Count; i++)
                    {
                        races[i].fontsize = fontsize;
                        // Speed keeps three decimals, so 1234.5 becomes "1234.500".
                        races[i].strspeed = races[i].speed.ToString("F3");
                        races[i].textmargin = textmargin;



                        // Keeps only the first 10 characters, for example "yyyy-MM-dd" out of a
                        // longer timestamp; a shorter value throws and ends in the not-found
                        // state.
                        races[i].enddate = races[i].enddate.Substring(0, 10);
                        var ssdatetime = races[i].enddate + " " + races[i].endtime;
                        // When App.Mobile starts with "07", the Gregorian date is kept and the
                        // time is shifted by App.defiqtime minutes whatever the language;
                        // otherwise a Persian date is used only when the language is "fa". Dashes
                        // become slashes at the end.
                        if (lang == "fa" && !MyClass.vbStartsWith(App.Mobile, "07"))
                            ssdatetime = MyClass.ConvertToPersianDate(races[i].enddate) + " " + races[i].endtime;
                        if (MyClass.vbStartsWith(App.Mobile, "07"))
                            ssdatetime = MyClass.SubtractMinutes(ssdatetime, App.defiqtime);
                        races[i].enddatetime = ssdatetime.Replace("-", "/");
                    }

                    if (races.Count > 0)
                    {
                        // Both totals come from the first record only and fill the #1# and #2#
                        // placeholders of the localized text.
                        lblInfo.Text = Localization.Instance["pgn_rac_his"].Replace("#1#", races[0].allracecount.ToString()).Replace("#2#", races[0].okracecount.ToString());
                        slNotFound.IsVisible = false;
                        clv1.ItemsSource = races.ToList();
                        clv1.IsVisible = true;
                        return 1;
                    }
                }
                lang = null;
            }
            catch { }

            // Reached after an exception, an error or short reply, or an empty list; it hides the
            // indicator and shows the no_log message.
            ai2.IsVisible = false;
            ai2.IsEnabled = false;
            slNotFound.IsVisible = true;
            lblNotFound.TextColor = Color.Red;
            lblNotFound.Text = Localization.Instance["no_log"];
            clv1.ItemsSource = null;
            clv1.IsVisible = false;
            return 0;
        }

        async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Only switches panel visibility and does not call ShowPigeonInfo again.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
        }

    }
}

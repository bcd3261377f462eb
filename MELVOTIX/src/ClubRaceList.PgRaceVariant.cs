/*
 * Lists a club's races and opens a race on tap. Each time the page appears, the list is fetched
 * through App._client and parsed from JSON, and each race gets its start and end times rewritten
 * as display text and one row in MainGrid. Tapping a row fetches that race and replaces the
 * application's main page.
 */
using ContentPage = Xamarin.Forms.ContentPage;

using System;
using MELVOTIX.Message;
using MELVOTIX.Message.Request;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubRaceList : ContentPage
    {
        public ClubRaceList()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // fillsendint contains no await, so it finishes before IsBusy is reset.
            IsBusy = true;

            fillsendint();
            IsBusy = false;

        }
        private async void fillsendint()
        {
            scclub.Content = MainGrid;
            var ss = App._client.Messgae.ClubRaceList(App.path15);
            // The list is rebuilt on every appearance, so clearing first keeps rows from piling
            // up.
            MainGrid.Children.Clear();
            var data = JsonParse.JSON2Object<PigeonRaceList>(
                StringResources.ConvertToHtml(ss));
            foreach (var item in data.plist)
            {
                // Formatting and reparsing gives a UTC time with Kind Unspecified and fractional
                // seconds dropped.
                DateTime start = DateTime.Parse(item.f_startdatetime.ToUniversalTime()
                      .ToString("yyyy-MM-dd HH:mm:ss"));
                item.startdatetime = start.ToPersianDate() +
                    " | از ساعت : " + start.ToPersianTime();

                DateTime end = DateTime.Parse(item.f_enddatetime.ToUniversalTime()
                      .ToString("yyyy-MM-dd HH:mm:ss"));
                item.enddatetime = end.ToPersianDate() + " | " + "تا ساعت " + end.ToPersianTime();
                MainGrid.Children.Add(GetRowDefinition(item));
            }
        }

        private async void raceitemrun_Tapped(object sender, System.EventArgs e)
        {
            RacePageParam p = new RacePageParam();
            // An empty UserNumber sets the guest flag sent with the request.
            var guesterandsingleview = App.UserNumber == "";
            var item = (PigeonRaceItem)((TappedEventArgs)e).Parameter;
            var param = ModelReqParam.Get(p.RacePage, guesterandsingleview,
                item.f_id);
            var results = App._client.Messgae.RacePage(param);

            var ss = JsonParse.JSON2Object<CommandResPublicInfo>(results);
            Application.Current.MainPage = new PgRacePage(ss);
        }
    }
}

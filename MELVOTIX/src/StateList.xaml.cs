/*
 * Shows the states of the selected country, first from locally stored JSON text and then from a
 * server request that can replace it. OnAppearing does the loading, guarded by the isfirsttime
 * flag; the retry button and pull-to-refresh set the flag back to true and call it again. Each
 * deserialized item gets the page's precomputed font size, column widths and margins before the
 * list is given to clv1. Tapping an item stores its id and title in static App fields and opens
 * ClubList modally.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StateList : ContentPage
    {
        /// <summary>
        /// Keeps OnAppearing from reloading each time the page reappears, such as on return from
        /// ClubList.
        /// </summary>
        bool isfirsttime = true;
        List<StateListType> states;
        TimedTextData MyData = new TimedTextData();
        /// <summary>
        /// These sizes are computed once per page and copied onto every item in both load paths.
        /// </summary>
        int fontsize = MyClass.DSFont(1.88);
        Thickness FrameThickness = new Thickness()
        {
            Top = MyClass.DSW(1),
            Right = MyClass.DSW(1),
            Left = MyClass.DSW(1),
            Bottom = MyClass.DSW(1)
        };
        Thickness LabelThickness = new Thickness()
        {
            Top = -MyClass.DSH(0.5),
            Right = MyClass.DSW(1),
            Left = MyClass.DSW(1),
            Bottom = MyClass.DSW(1)
        };
        int frameedge = MyClass.DSW(3);
        int col0 = MyClass.DSW(23);
        int col1 = MyClass.DSW(31);
        public StateList()
        {
            InitializeComponent();
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int sidemargin = MyClass.DSW(1);
            lblTitle.Margin = new Thickness()
            {
                Bottom = -sidemargin,
                Left = sidemargin,
                Right = sidemargin,
            };
            lblTitle.WidthRequest = MyClass.DSW(100);
        }
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // Without resetting the flag, OnAppearing would return at once and nothing would
            // reload.
            isfirsttime = true;
            OnAppearing();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if(!isfirsttime)
            {
                return;
            }
            isfirsttime =false;

            // The key includes the country so each country's list is stored separately; a country
            // value of 5 gives "statelist5".
            string ssReqKey = "statelist" + App.selectedcountry;
            string ssRes = string.Empty;
            string ssCache = string.Empty;
            bool ssItsCached = false;
            bool ssItsNew = false;
            ai1.IsVisible = false;
            part_retry.IsVisible = false;
            part_view.IsVisible = true;
            MyData = await App.Database.GetTextByIdAsync(ssReqKey);
            if (MyData == null)
            {
                ssCache = string.Empty;
            }
            else
            {
                ssCache = MyData.Content;
            }

            // Stored content is shown first, so the list appears without waiting for the network.
            // A parse failure is swallowed and leaves ssItsCached false.
            if (MyClass.vbLength(ssCache) > 0)
            {
                try
                {
                    states = JsonSerializer.Deserialize<List<StateListType>>(ssCache);
                    for (int p = 0; p < states.Count; p++)
                    {
                        states[p].fontsize = fontsize;
                        states[p].col0 = col0;
                        states[p].col1 = col1;
                        states[p].frameedge = frameedge;
                        states[p].framemargin = FrameThickness;
                        states[p].labelmargin = LabelThickness;
                    }

                    // An empty stored list does not count as cached, so the spinner is shown
                    // during the request.
                    if (states.Count > 0)
                    {
                        clv1.ItemsSource = states.ToList();
                        ssItsCached = true;
                    }
                }
                catch
                {
                    ;
                }
            }

            // When offline, whatever the stored data showed stays on screen and no request is
            // made.
            if (!MyClass.INTERNET())
            {
                return;
            }

            if (ssItsCached)
            {
                // With stored data already visible, the request starts after two seconds. Without
                // it, the spinner is shown instead.
                await System.Threading.Tasks.Task.Delay(2000);
            }
            else
            {
                ai1.IsVisible = true;
            }
            Req re = new Req();
            re.req = "statelist";
            re.v0 = App.selectedcountry;
            ssRes = await MyClass.SendRequestPostAsync(re);

            // A response identical to the stored text changes nothing. This includes an empty
            // response when nothing was stored.
            if (ssRes == ssCache)
            {
                ai1.IsVisible = false;
                return;
            }

            if (MyClass.vbLength(ssRes) == 0)
            {
                ai1.IsVisible = false;
                return;
            }

            // A response starting with App.ErrorOfSendRequest counts as a failed request and
            // leaves the current list in place.
            if(MyClass.vbStartsWith(ssRes, App.ErrorOfSendRequest))
            {
                ai1.IsVisible = false;
                return;
            }

            try
            {
                states = JsonSerializer.Deserialize<List<StateListType>>(ssRes);
                for (int p = 0; p < states.Count; p++)
                {
                    states[p].fontsize = fontsize;
                    states[p].col0 = col0;
                    states[p].col1 = col1;
                    states[p].frameedge = frameedge;
                    states[p].framemargin = FrameThickness;
                    states[p].labelmargin = LabelThickness;
                }
                // Only a non-empty parsed list replaces the display. It is saved under the same
                // key, so the next load starts from it.
                if (states.Count > 0)
                {
                    ssItsNew = true;
                    clv1.ItemsSource = states.ToList();
                    await App.Database.SaveOrUpdateTextAsync(ssReqKey, ssRes);
                }
            }
            catch
            {
                ;
            }

            ai1.IsVisible = false;

            // When neither the stored data nor the server gave a list, the view is cleared.
            if ((!ssItsCached) && (!ssItsNew))
            {
                clv1.ItemsSource = null;
            }
        }
        private async void slStateItem_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }
                var stackLayout = (StackLayout)sender;
                // Takes the first gesture recognizer as the tap carrying the item id in
                // CommandParameter. A failed cast, a null parameter or a non-numeric id ends in
                // the catch, which only writes the message.
                var targetGestureRecognizer = (TapGestureRecognizer)stackLayout.GestureRecognizers[0];
                if (targetGestureRecognizer == null)
                {
                    return;
                }

                string idvalue = targetGestureRecognizer.CommandParameter.ToString();

                if (string.IsNullOrEmpty(idvalue))
                {
                    return;
                }


                int id = int.Parse(idvalue);

                if (id == 0)
                {
                    return;
                }

                // The id is looked up in the list loaded last; if it matches no item, the tap does
                // nothing.
                foreach (var item in states)
                {
                    if (id == item.id)
                    {
                        App.statelist_id = id;
                        App.statelist_title = item.title;
                        await Navigation.PushModalAsync(new ClubList(), App.animationTF);
                        break;
                    }
                }
                return;
            }
            catch (Exception ce)
            {
                Console.WriteLine(ce.Message);
            }
        }

        private async void part_view_Refreshing(object sender, EventArgs e)
        {
            isfirsttime = true;
            OnAppearing();
            // OnAppearing is not awaited, so the refresh indicator is cleared as soon as loading
            // reaches its first await, not when loading finishes.
            part_view.IsRefreshing=false;
        }
    }
}

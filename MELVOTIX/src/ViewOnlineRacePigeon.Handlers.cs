/*
 * Backs the online race pigeon page with its load, tap, scroll and refresh handlers.
 * LoadMaghamMorabian fetches the user ranking for App.selectedrace4online and fills raceusers,
 * decorating each entry with page layout values and a cup or number badge. The row tap handler
 * later indexes raceusers by the 1-based rank stored on each entry. Modal pages get their input
 * through static App fields, which are set before each push. The scroll handlers hide part_view
 * behind ai1 while clv1 or xpart_view moves, and pull-to-refresh reloads through LoadPigeons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;
using System.Text.Json;
using System.ComponentModel;
using Animation = Xamarin.Forms.Animation;
using TextAlignment = Xamarin.Forms.TextAlignment;
using Thickness = Xamarin.Forms.Thickness;

namespace MELVOTIX
{
    public partial class ViewOnlineRacePigeon : ContentPage
    {
        /// <summary>
        /// Shows sttab3 while posting a "raceuserrate" request with the race id, and returns 0 on
        /// every path. Any failure leaves clv2 showing whatever it had before.
        /// </summary>
        async Task<int> LoadMaghamMorabian()
        {
            try
            {
             
                sttab3.IsVisible = true;
                string resp1 = await MyClass.SendRequestPostAsync(new Req { req = "raceuserrate", v0 = App.selectedrace4online.id.ToString() });
                // A reply that starts with App.ErrorOfSendRequest is treated as a failed request,
                // and nothing is parsed.
                if (!MyClass.vbStartsWith(resp1, App.ErrorOfSendRequest))
                {
                    try
                    {

                        // If deserialization throws, the assignment doesn't happen, so raceusers
                        // keeps its previous list.
                        raceusers = JsonSerializer.Deserialize<List<OnlineRaceUserType>>(resp1);
                        for (int i = 0; i < raceusers.Count; i++)
                        {
                            // Page-level sizes, margins and column values are copied onto every
                            // item so the row template can bind to them per item.
                            raceusers[i].fontsize = fontsize;
                            raceusers[i].fontsize2 = fontsize2;
                            raceusers[i].frameedge = frameedge;
                            raceusers[i].framemargin = framemargin;
                            raceusers[i].textmargin = textmargin;
                            raceusers[i].col2padding = col2padding;
                            raceusers[i].height1 = height1;
                            raceusers[i].col1 = col1;
                            raceusers[i].col2 = col22;
                            raceusers[i].col3 = col33;
                            // id and rotbe are the 1-based position in server order, so the third
                            // item gets "3". The tap handler turns this back into a list index.
                            raceusers[i].id = (i + 1).ToString();
                            raceusers[i].rotbe = raceusers[i].id;
                            raceusers[i].numberpadding = numberpadding;
                            raceusers[i].medalmargin = medalmargin;
                            raceusers[i].cupwidth = cupwidth;


                          

                            // Indexes 0, 1 and 2 show cup1, cup2 and cup3 instead of a number.
                            // Every later row shows its number and no cup.
                            if(i == 0)
                            {
                                raceusers[i].cupimg = "cup1.png";
                                raceusers[i].showcup = true;
                                raceusers[i].shownumber = false;
                            }
                            else if(i==1)
                            {
                                raceusers[i].cupimg = "cup2.png";
                                raceusers[i].showcup = true;
                                raceusers[i].shownumber = false;
                            }
                            else if(i==2)
                            {
                                raceusers[i].cupimg = "cup3.png";
                                raceusers[i].showcup = true;
                                raceusers[i].shownumber = false;
                            }
                            else
                            {
                                raceusers[i].cupimg = "";
                                raceusers[i].showcup = false;
                                raceusers[i].shownumber = true;
                            }

                            // An image survives only if it contains ".jpg" in any letter case.
                            // Otherwise it becomes the placeholder xprofile.png, which the tap
                            // handler rejects.
                            if (string.IsNullOrEmpty(raceusers[i].img))
                                raceusers[i].img = "xprofile.png";
                            else if (!raceusers[i].img.ToLower().Contains(".jpg"))
                                raceusers[i].img = "xprofile.png";
                        
                           


                        }

#pragma warning disable CS4014 
                        // ToList gives clv2 its own list, so adding or removing items in raceusers
                        // afterwards doesn't change what is shown.
                        clv2.ItemsSource = raceusers.ToList();
#pragma warning restore CS4014 

                    }
                    catch (Exception ec)
                    {
                        Console.WriteLine(ec.Message);

                    }

                }

            }
            catch
            {

            }

            sttab3.IsVisible = false;
            return 0;
        }

        /// <summary>
        /// Parses the rank from the tapped row's recognizer, so "3" selects raceusers[2]. A bad
        /// cast, non-numeric text or out-of-range rank throws and is silently swallowed.
        /// </summary>
        private async void itemClickMaghameMorabian_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == null)
                    return;

                StackLayout stack1 = (StackLayout)sender;
                // Assumes the first gesture recognizer on the row is the TapGestureRecognizer
                // carrying the rank.
                TapGestureRecognizer status1 = (TapGestureRecognizer)stack1.GestureRecognizers[0];

                if (status1 == null)
                    return;

                string commandParameter = status1.CommandParameter.ToString(); 

                if (string.IsNullOrEmpty(commandParameter))
                    return;



                int rotbe = int.Parse(commandParameter);

                if (rotbe < 1)
                    return;


                rotbe = rotbe - 1;

                if (string.IsNullOrEmpty(raceusers[rotbe].img))
                {
                    MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                    return;
                    }

                // Rows holding the placeholder, or any non-jpg path, get a toast instead of the
                // viewer.
                if (!raceusers[rotbe].img.ToLower().Contains(".jpg") || raceusers[rotbe].img == "xprofile.png")
                {
                    MyClass.ShowToast(Localization.Instance["usr_ax_emt"]);
                    return;
                }

                // AxView is given no arguments, so these fields must be set before the push.
                App.ImgAxTitle = raceusers[rotbe].name;
                App.ImgAxSource = raceusers[rotbe].img;
                await Navigation.PushModalAsync(new AxView(), App.animationTF);

            }
            catch
            {

            }



        }

        /// <summary>
        /// Pushes ViewOnlineRaceDavar modally using the app-wide animation flag, passing nothing to
        /// it.
        /// </summary>
        private async void grViewDavar_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ViewOnlineRaceDavar(), App.animationTF);
        }

        private async void grViewUser_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ViewOnlineRaceUser(), App.animationTF);
        }

        /// <summary>
        /// Swaps part_view and part_retry for the ai1 indicator and yields 50 ms before scrolling.
        /// The view comes back even if scrolling fails, but part_retry stays hidden.
        /// </summary>
        private async void xLabelDown_Tapped(object sender, EventArgs e)
        {
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            await Task.Delay(50);
            try
            {
                await ScrollToEndAsync();

                // Scrolls the outer xpart_view down by part_view's full height, which brings its
                // bottom into view.
                await xpart_view.ScrollToAsync(0, part_view.Height, false);

            }
            catch
            {
            }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
        /// <summary>
        /// Only queues the scroll on the main thread, so awaiting this returns before the scroll
        /// runs. A null ItemsSource throws inside the lambda and is swallowed there. An empty list
        /// passes null to ScrollTo.
        /// </summary>
        async Task ScrollToEndAsync()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    clv1.ScrollTo(clv1.ItemsSource.Cast<object>().LastOrDefault(), position: ScrollToPosition.End, animate: false);
                }
                catch
                {
                }
            });
        }
        private async void xLabelUp_Tapped(object sender, EventArgs e)
        {
            ai1.IsVisible = true; 
            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            await Task.Delay(50);
            try
            {
                await ScrollToStartAsync();
                await xpart_view.ScrollToAsync(0, 0, false);
            }
            catch
            {
            }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
        /// <summary>
        /// Works like ScrollToEndAsync but targets the first item. Queuing on the main thread means
        /// the caller's following xpart_view scroll may run first.
        /// </summary>
        async Task ScrollToStartAsync()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    clv1.ScrollTo(clv1.ItemsSource.Cast<object>().FirstOrDefault(),position: ScrollToPosition.Start, animate: false);
                }
                catch
                {
                }
            });
        }

        private async void xLabelMiddle_Tapped(object sender, EventArgs e)
        {
            ai1.IsVisible = true;
            part_retry.IsVisible = false;
            part_view.IsVisible = false;
            await Task.Delay(50);
            try
            {
                await ScrollToMiddleAsync();
            }
            catch
            {
            }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }

        /// <summary>
        /// The middle index is Count / 2: 7 items give index 3, and 6 items also give index 3. An
        /// empty list makes ElementAt throw, and the lambda swallows it.
        /// </summary>
        async Task ScrollToMiddleAsync()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    clv1.ScrollTo(clv1.ItemsSource.Cast<object>().ElementAt(clv1.ItemsSource.Cast<object>().Count() / 2),position: ScrollToPosition.Center, animate: false);
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Sets RefreshAgain only for SelectedItem changes while IsUserSelected is true. This
        /// handler never clears the flag.
        /// </summary>
        private void pikPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {

                if (IsUserSelected == true)
                {
                    RefreshAgain = true;
                    Console.WriteLine("SelectedItem");
                }
            }
        }

        /// <summary>
        /// WebViewForm reads its title and address from App. The title is the localized "race" text
        /// plus the race name, and the URL carries the race id and club id as query values. Any
        /// exception shows the "lnk_not_fnd" toast.
        /// </summary>
        private async void grViewSamane_Tapped(object sender, EventArgs e)
        {
            try
            {
                App.WebViewFormTitle = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe;
                App.WebViewFormUrl = "http://race.example/Public/LiveRacedisplay.aspx?raceid=" + App.selectedrace4online.id.ToString() + "&clubid=" + App.selectedrace4online.clubid;
                await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
            }
            catch
            {
                MyClass.ShowToast(Localization.Instance["lnk_not_fnd"]);
            }

        }

        /// <summary>
        /// Same as grViewSamane_Tapped but over https, and failures show the "try_again" toast.
        /// </summary>
        private async void btnSamane_Clicked(object sender, EventArgs e)
        {
            try
            {
                App.WebViewFormTitle = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe;
                App.WebViewFormUrl = "https://race.example/Public/LiveRacedisplay.aspx?raceid=" + App.selectedrace4online.id.ToString() + "&clubid=" + App.selectedrace4online.clubid;
                await Navigation.PushModalAsync(new WebViewForm(), App.animationTF);
            }
            catch
            {
                MyClass.ShowToast(Localization.Instance["try_again"]);
            }
        }

        /// <summary>
        /// Pull-to-refresh awaits LoadPigeons and only then clears the spinner, so the spinner
        /// stays up for the whole reload.
        /// </summary>
        private async void part_view_Refreshing(object sender, EventArgs e)
        {
            await LoadPigeons();
            part_view.IsRefreshing = false;
        }
    }
}

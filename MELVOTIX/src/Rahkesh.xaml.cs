/*
 * Loads a list of RahkeshType records from the server with a "rahkeshlist" POST request and shows
 * them in clv1. Each record gets layout values, a status text and colour names before it is bound.
 * Three UI states are switched by visibility: the activity indicator ai1 while loading, part_view
 * for the list, and part_retry with a message when loading fails. OnAppearing sends a logged-out
 * user to a Login modal; otherwise it reloads the list each time it runs. A tap looks up the
 * record by id in the rahkeshs field, stores it in App.selectedrahkesh4online and opens
 * ViewOnlineRahkesh.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Rahkesh : ContentPage
    {
        /// <summary>
        /// Replaced on each successful load and searched by slRahkesh_Tapped; it stays null until
        /// the first load succeeds.
        /// </summary>
        List<RahkeshType> rahkeshs;
        bool isfirsttime = true;

        /// <summary>
        /// Computed once per page instance, then copied onto every list item in ShowRahkeshList.
        /// </summary>
        int fontsize = MyClass.DSFont(2.19);
        int height1 = MyClass.DSW(10);
        int width1 = MyClass.DSW(10);
        int width2 = MyClass.DSW(89);
        /// <summary>
        /// A negative top value, so this margin pulls the element up rather than spacing it down.
        /// </summary>
        Thickness margin1 = new Thickness { Top = -MyClass.DSW(2) };
        Thickness padding1 = new Thickness { Top = MyClass.DSW(0.5), Left = MyClass.DSW(1), Bottom = MyClass.DSW(0.5), Right = MyClass.DSW(1) };


        /// <summary>
        /// Sizing has to come after InitializeComponent, because the XAML-named controls are only
        /// assigned there.
        /// </summary>
        public Rahkesh()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            var m111 = MyClass.DSW(1);
            lblTitle.Margin = new Thickness { Bottom = -m111, Left = m111, Right = m111 };
            lblTitle.WidthRequest = MyClass.DSW(100);

            buttonNew.FontSize = MyClass.DSFont(2.5);
            buttonNew.CornerRadius = MyClass.DSW(2);
            buttonNew.Margin = new Thickness { Top = MyClass.DSW(1), Right = MyClass.DSW(1), Left = MyClass.DSW(1) };
        }

        /// <summary>
        /// ShowRahkeshList hides part_view again as soon as a request starts, so showing it here is
        /// brief.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowRahkeshList();
        }

        /// <summary>
        /// Always returns 0, so callers learn the outcome only from which panels are visible. It
        /// ends in one of four states: offline, list shown, no usable data, or exception.
        /// </summary>
        private async Task<int> ShowRahkeshList()
        {
            part_retry.IsVisible = false;
            // The offline check comes before any request, so the indicator is never shown and
            // buttonNew stays hidden.
            if (!MyClass.INTERNET())
            {
                ai1.IsVisible = false;
                buttonNew.IsVisible = false;
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["no_internet"];
                return 0;
            }

            ai1.IsVisible = true;
            // buttonNew is shown only while the indicator is hidden, so no new record can be
            // started during a load.
            buttonNew.IsVisible = !ai1.IsVisible;
            part_view.IsVisible = false;
            try
            {

                // Clearing the source first keeps an earlier list from showing while the request
                // is pending.
                clv1.ItemsSource = null;

                string rahkesh_s = await MyClass.SendRequestPostAsync(new Req() { req = "rahkeshlist" });

                // A reply counts as data only if it does not start with App.ErrorOfSendRequest and
                // is longer than 10 characters. A short reply such as "[]" gets the not-found
                // message instead.
                if (!MyClass.vbStartsWith(rahkesh_s, App.ErrorOfSendRequest) && MyClass.vbLength(rahkesh_s) > 10)
                {
                    // A deserialization failure lands in the outer catch and shows the get_rks_err
                    // message.
                    rahkeshs = JsonSerializer.Deserialize<List<RahkeshType>>(rahkesh_s);
                    part_view.IsVisible = true;

                    for (int i = 0; i < rahkeshs.Count; i++)
                    {
                        // Dashes become slashes, so "x-y-z" becomes "x/y/z". Empty or missing
                        // values are left as they are.
                        if (MyClass.vbLength(rahkeshs[i].startdate) > 0)
                            rahkeshs[i].startdate = rahkeshs[i].startdate.Replace("-", "/");

                        if (MyClass.vbLength(rahkeshs[i].enddate) > 0)
                            rahkeshs[i].enddate = rahkeshs[i].enddate.Replace("-", "/");

                        rahkeshs[i].fontsize = fontsize;
                        rahkeshs[i].height1 = height1;
                        rahkeshs[i].width1 = width1;
                        rahkeshs[i].width2 = width2;
                        rahkeshs[i].margin1 = margin1;
                        rahkeshs[i].padding1 = padding1;
                        // Values 0 and 1 share the same colours and differ only in their status
                        // text.
                        if (rahkeshs[i].vaziat == 0)
                        {
                            rahkeshs[i].strvaziat = Localization.Instance["new"];

                            rahkeshs[i].color1 = "DarkBlue";
                            rahkeshs[i].color2 = "Blue";

                        }
                        else if (rahkeshs[i].vaziat == 1)
                        {
                            rahkeshs[i].strvaziat = Localization.Instance["running"];

                            rahkeshs[i].color1 = "DarkBlue";
                            rahkeshs[i].color2 = "Blue";

                        }
                        else if (rahkeshs[i].vaziat == 2)
                        {
                            try
                            {
                                // The combined date and time text is parsed with the current
                                // culture. Any parse failure falls back to the plain "finished"
                                // text.
                                var day = DateTime.Parse(rahkeshs[i].enddate + " " + rahkeshs[i].endtime);
                                var pc = new PersianCalendar();
                                // The Persian calendar parts are not zero-padded, so month 5 and
                                // day 9 come out as "5/9" rather than "05/09".
                                rahkeshs[i].strvaziat = Localization.Instance["finished"] + " " + pc.GetYear(day) + "/" + pc.GetMonth(day) + "/" + pc.GetDayOfMonth(day);
                            }
                            catch
                            {
                                rahkeshs[i].strvaziat = Localization.Instance["finished"];
                            }

                            rahkeshs[i].color1 = "Black";
                            rahkeshs[i].color2 = "DarkGray";

                        }
                        else
                        {
                            rahkeshs[i].strvaziat = Localization.Instance["unknow_status"];

                            rahkeshs[i].color1 = "Black";
                            rahkeshs[i].color2 = "DarkGray";
                        }
                    }
                    // ToList hands the view a new list holding the same items, while rahkeshs
                    // keeps its own list for the tap lookup.
                    clv1.ItemsSource = rahkeshs.ToList();


                    ai1.IsVisible = false;
                    buttonNew.IsVisible = !ai1.IsVisible;


                    part_view.IsVisible = true;

                    return 0;

                }
                else
                {
                    ai1.IsVisible = false;
                    buttonNew.IsVisible = !ai1.IsVisible;


                    part_view.IsVisible = false;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["rks_not_fnd"];
                    return 0;
                }


            }
            catch
            {
                // Any exception during the request or the per-item loop ends here with the
                // get_rks_err message.
                ai1.IsVisible = false;
                buttonNew.IsVisible = !ai1.IsVisible;


                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_rks_err"];
                return 0;
            }
        }

        protected override async void OnAppearing()
        {
            // Set before the login check, so it is reset even when the user is sent to Login.
            App.SelectedYear = "*";
            if (!App.LogedIn)
            {
                // Returning early skips base.OnAppearing and the load until the page appears while
                // logged in.
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            base.OnAppearing();
            // Runs each time OnAppearing gets past the login check, so the list is fetched again
            // on every such appearance.
            await ShowRahkeshList();
            if (isfirsttime)
            {
                isfirsttime = false;
            }
        }

        private async void buttonNew_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NewRahkesh(), App.animationTF);
        }

        /// <summary>
        /// The id comes from the CommandParameter of the tapped StackLayout's first gesture
        /// recognizer. A failed cast, null or non-numeric parameter, or rahkeshs still being null
        /// is swallowed by the empty catch.
        /// </summary>
        private async void slRahkesh_Tapped(object sender, EventArgs e)
        {
            Console.WriteLine("errrrrrrrrrrrrrrr111111111111111111111");

            try
            {
                if (sender == null)
                    return;

                var slRahkesh = (StackLayout)sender;
                if (slRahkesh == null)
                    return;
                TapGestureRecognizer gr = (TapGestureRecognizer)slRahkesh.GestureRecognizers[0];
                if (gr == null)
                    return;
                string Parameter = gr.CommandParameter.ToString();
                if (string.IsNullOrEmpty(Parameter))
                    return;

                int idrahkesh = int.Parse(Parameter);
                // Id 0 is treated as no selection.
                if (idrahkesh == 0)
                    return;

                Console.WriteLine("errrrrrrrrrrrrrrrr22222222222222222222222222");
                foreach (var item in rahkeshs)
                {
                    if (idrahkesh == item.id)
                    {
                        Console.WriteLine("errrrrrrrrrrrrrrrr333333333333333333333333333");
                        // The item is stored before the page is pushed, and break stops at the
                        // first match, so at most one page opens per tap.
                        App.selectedrahkesh4online = item;
                        await Navigation.PushModalAsync(new ViewOnlineRahkesh(), App.animationTF);
                        break;
                    }
                }
                return;

            }
            catch
            {

            }
        }
    }
}

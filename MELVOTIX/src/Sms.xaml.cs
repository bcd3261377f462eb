/*
 * Shows a club's SMS list to logged-in users whose role id is "2", and sends anyone else to the
 * Login page modally. On first appearance OnAppearing creates a 5-second timer, loads the list
 * from the server and then reveals the list view. Each timer tick is posted to the main thread and
 * reloads the list unless the page has disappeared. Leaving the page or pressing back pauses the
 * timer, and returning re-enables it. The disappeared flag and RefreshTimer are shared between
 * these handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using MELVOTIX.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Sms : ContentPage
    {
        /// <summary>
        /// Set by OnDisappearing and cleared by OnAppearing; timer callbacks check it on the main
        /// thread and skip reloading while it is true.
        /// </summary>
        private bool disappeared;
        private System.Timers.Timer RefreshTimer;
        /// <summary>
        /// Guards the one-time setup in OnAppearing; the retry button sets it back to true so the
        /// setup, including a new timer, runs again.
        /// </summary>
        private bool isfirsttime = true;
        /// <summary>
        /// Computed once per page and copied onto every loaded item.
        /// </summary>
        int fontsize = MyClass.DSFont(2.5);
        int fontsize2 = MyClass.DSFont(3.3);

        public Sms()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int M = MyClass.DSW(1);
            // A bottom margin of minus one width unit pulls the title toward what follows it.
            lblTitle.Margin = new Thickness() { Bottom = -M, Left = M, Right = M };
            lblTitle.WidthRequest = MyClass.DSW(100);

            // Returning true keeps this callback rescheduled every half second.
            Device.StartTimer(TimeSpan.FromSeconds(0.5), () => {
                return true;
            });
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            isfirsttime = true;
            OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            disappeared = true;
            // Disabling rather than disposing lets OnAppearing resume the same timer.
            if (RefreshTimer != null)
            {
                RefreshTimer.Enabled = false;
            }
        }
        protected override bool OnBackButtonPressed()
        {
            Console.WriteLine("████ BACK ████");
            try
            {
                if (RefreshTimer != null)
                {
                    RefreshTimer.Stop();
                }
            }
            catch{}
            return base.OnBackButtonPressed();
        }

        protected async override void OnAppearing()
        {
            // When this check fails, Login is pushed and nothing else here runs, including
            // base.OnAppearing.
            if (App.LogedIn == false)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            if (App.UserData.roleid != "2")
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            base.OnAppearing();
            disappeared = false;

            // On a return visit this restarts polling; on the first visit RefreshTimer is still
            // null here.
            if (RefreshTimer != null)
            {
                RefreshTimer.Enabled = true;
            }

            if (isfirsttime == true)
            {
                isfirsttime = false;
                // The timer is disabled right after starting so no tick fires during the initial
                // load, then re-enabled once that load completes.
                RefreshTimer = new System.Timers.Timer(5000);
                RefreshTimer.Elapsed += OnRefreshTimerElapsed;
                RefreshTimer.Start();
                if (RefreshTimer != null)
                {
                    RefreshTimer.Enabled = false;
                }
                await LoadChipringList();
                if (RefreshTimer != null)
                {
                    RefreshTimer.Enabled = true;
                }
                ai1.IsVisible = false;
                part_retry.IsVisible = false;
                part_view.IsVisible = true;
            }
        }


        /// <summary>
        /// Elapsed fires on a thread-pool thread, so the work is posted to the main thread, where
        /// it touches the flag and the list view.
        /// </summary>
        private void OnRefreshTimerElapsed(Object source, ElapsedEventArgs e)
        {
            Task.Run(() => {
                Device.BeginInvokeOnMainThread(() => {
                    if (disappeared == true)
                    {
                        return;
                    }
                    if (RefreshTimer != null)
                    {
                        RefreshTimer.Enabled = false;
                    }
                    LoadChipringList();
                    // Polling resumes only if the page is still visible.
                    if (RefreshTimer != null && disappeared == false)
                    {
                        RefreshTimer.Enabled = true;
                    }
                });
            });
        }

        List<SmsType> smss;
        async Task<int> LoadChipringList()
        {
            // With no connection, a toast is shown and the list keeps its previous items.
            if (MyClass.INTERNET() == false)
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return 0;
            }

            string json = await MyClass.SendRequestPostAsync(new Req() { req = "adminclubsms", v0 = App.UserData.clubid, v1 = App.UserData.tell });

            // Responses that begin with App.ErrorOfSendRequest, or are 10 characters or shorter,
            // are ignored and leave the list unchanged.
            if (MyClass.vbStartsWith(json, App.ErrorOfSendRequest) == false && MyClass.vbLength(json) > 10)
            {
                try
                {
                    smss = System.Text.Json.JsonSerializer.Deserialize<List<SmsType>>(json);
                    for (int i = 0; i < smss.Count; i++)
                    {
                        smss[i].fontsize = fontsize;
                        smss[i].fontsize2 = fontsize2;
                        // Rows alternate by index: rows 0, 2, 4 get #cccccc and rows 1, 3 get
                        // #dddddd.
                        if (i % 2 == 0)
                        {
                            smss[i].color = "#cccccc";
                        }
                        else
                        {
                            smss[i].color = "#dddddd";
                        }
                    }
                    // A new list instance is assigned so the view receives a fresh source on each
                    // refresh.
                    clv1.ItemsSource = smss.ToList();
                }
                catch
                {}
            }
            // Every path returns 0, so the result does not tell a load from a skipped one.
            return 0;
        }
        bool CanAutoChangeChipring = true;
    }
}

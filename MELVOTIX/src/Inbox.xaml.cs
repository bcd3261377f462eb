using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Inbox : ContentPage
    {
        List<InboxMessageType> Messages;
        bool isfirsttime = true;
        /// <summary>
        /// Computed once per page instance and copied onto every message.
        /// </summary>
        int fontsize = MyClass.DSFont(2.5);

        public Inbox()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(2.75);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int a1 = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -a1, Left = a1, Right = a1 };
            lblTitle.WidthRequest = MyClass.DSW(100);
            slFrame.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1) };
        }

        /// <summary>
        /// The inbox is reloaded on every appearance, so read states change after returning from a
        /// message.
        /// </summary>
        protected async override void OnAppearing()
        {
            if (!App.LogedIn) { await Navigation.PushModalAsync(new Login(), App.animationTF); return; }
            base.OnAppearing();
            await ShowInbox();
            if (!isfirsttime) { return; }
            isfirsttime = false;
        }

        /// <summary>
        /// Returns 1 only when a non-empty list is shown. Every other outcome returns 0 and leaves
        /// a message in lblretrymsg.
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

            string lang = Preferences.Get("language", "fa");
            try
            {
                string res = await MyClass.SendRequestPostAsync(new Req { req = "inboxlist" });

                // The transport error prefix is checked before the length test, so a failed
                // request shows the retry panel rather than "no messages".
                if (MyClass.vbStartsWith(res, App.ErrorOfSendRequest))
                {
                    lblretrymsg.Text = Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"];
                    part_view.IsVisible = false;
                    part_retry.IsVisible = true;
                    ai1.IsVisible = false;
                    return 0;
                }

                // Any reply under 10 characters counts as an empty inbox and clears the
                // new-message flag. Both panels stay visible so the no_msg label shows alongside
                // the empty list.
                if (MyClass.vbLength(res) < 10)
                {
                    clv1.ItemsSource = null;
                    App.inbox_new_msg = false;
                    lblretrymsg.Text = Localization.Instance["no_msg"];
                    part_view.IsVisible = true;
                    part_retry.IsVisible = true;
                    ai1.IsVisible = false;
                    return 0;
                }

                Messages = JsonSerializer.Deserialize<List<InboxMessageType>>(res);
                bool unread = false;
                for (int i = 0; i < Messages.Count; i++)
                {
                    Messages[i].fontsize = fontsize;
                    Messages[i].width1 = MyClass.DSW(40);
                    // f_status 0 marks an unread message; any other value is shown as read.
                    if (Messages[i].f_status == 0)
                    {
                        unread = true;
                        Messages[i].icon = "📩";
                        Messages[i].fontatr = FontAttributes.Bold;
                        Messages[i].status = Localization.Instance["new_msg"];
                    }
                    else
                    {
                        Messages[i].icon = "✉️";
                        Messages[i].fontatr = FontAttributes.None;
                        Messages[i].status = "";
                    }
                    // For a language other than "fa", or a mobile starting with "07", only the
                    // text before the first space of f_datetime is kept. An empty value stays
                    // empty.
                    if (lang != "fa" || MyClass.vbStartsWith(App.Mobile, "07"))
                    {
                        Messages[i].f_datetime = MyClass.vbLength(Messages[i].f_datetime) > 0 ? Messages[i].f_datetime.Split(' ')[0] : "";
                    }
                    else
                    {
                        Messages[i].f_datetime = MyClass.ConvertToPersianDate(Messages[i].f_datetime);
                    }
                }
                // True if at least one message is unread, false for an all-read list.
                App.inbox_new_msg = unread;

                if (Messages.Count > 0)
                {
                    // Messages itself is kept so a tap can find the full item by f_id.
                    clv1.ItemsSource = Messages.ToList();
                    clv1.IsVisible = true;
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_retry.IsVisible = false;
                    return 1;
                }
                else
                {
                    clv1.ItemsSource = null;
                    lblretrymsg.Text = Localization.Instance["no_msg"];
                    part_view.IsVisible = true;
                    part_retry.IsVisible = true;
                    ai1.IsVisible = false;
                    return 0;
                }
            }
            catch { }

            // Reached only when an exception is thrown above, including a reply that does not
            // deserialize.
            lblretrymsg.Text = Localization.Instance["get_dat_err"];
            part_view.IsVisible = false;
            part_retry.IsVisible = true;
            ai1.IsVisible = false;
            return 0;
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            part_view.IsVisible = true;
            part_retry.IsVisible = false;

            await ShowInbox();
        }

        private async void slMessageItem_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The message id comes from the first gesture recognizer's CommandParameter. Any
                // cast or parse failure is swallowed and the tap does nothing.
                if (sender == null || Messages == null) return;
                var tgr = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
                if (tgr == null || tgr.CommandParameter == null) return;
                string mid = tgr.CommandParameter.ToString();
                if (string.IsNullOrEmpty(mid)) return;
                int i_mid = int.Parse(mid);
                foreach (var item in Messages)
                    if (item.f_id == i_mid)
                    {
                        // Set before pushing InboxShow, which reads it in its OnAppearing.
                        App.inbox_selected_message = item;
                        await Navigation.PushModalAsync(new InboxShow(), App.animationTF);
                        return;
                    }
            }
            catch { }
        }
    }
}

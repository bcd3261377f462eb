/*
 * Shows one inbox message, the one held in App.inbox_selected_message, as an HTML page in a
 * WebView. When the page appears, a logged-out user is sent to Login modally. Otherwise the title
 * is set and ShowMSG fetches the body with an "inboxmsg" request that carries the message id.
 * ShowMSG switches between three areas: the ai1 indicator, part_view with the WebView, and
 * part_retry with a message and button. A short reply or an empty list shows a blank page. No
 * internet, an error-prefixed reply or any exception shows the retry panel, whose button calls
 * ShowMSG again.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

using System.Text.Json;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InboxShow : ContentPage
    {
        private List<InboxMessageType> Messages;
        bool isfirsttime = true;

        public InboxShow()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(2.75);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.2);
            int p = MyClass.DSW(1);
            // The negative bottom margin pulls the next element up by the same amount p that is
            // used for the side margins.
            lblTitle.Margin = new Thickness() { Bottom = -p, Left = p, Right = p };
            lblTitle.WidthRequest = MyClass.DSW(100);

            WebViewText.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1) };
        }

        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }

            base.OnAppearing();

            lblTitle.Text = App.inbox_selected_message.f_subject;
            await ShowMSG();

            isfirsttime = false;
        }

        /// <summary>
        /// Returns 1 whenever part_view ends up visible, even with a blank page, and 0 when the
        /// retry panel is shown; the callers here ignore the value.
        /// </summary>
        private async Task<int> ShowMSG()
        {

            if (MyClass.INTERNET() == false)
            {
                lblretrymsg.Text = Localization.Instance["no_internet"];
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                return 0;
            }

            ai1.IsVisible = true;
            part_view.IsVisible = false;
            part_retry.IsVisible = false;

            try
            {
                Req r = new Req() { req = "inboxmsg", v0 = App.inbox_selected_message.f_id.ToString() };

                string json = await MyClass.SendRequestPostAsync(r);

                // A reply shorter than 10 characters counts as no message, so a blank page is
                // shown instead of an error.
                if (MyClass.vbLength(json) < 10)
                {
                    ShowText(" ");
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_retry.IsVisible = false;
                    return 1;
                }

                if (MyClass.vbStartsWith(json, App.ErrorOfSendRequest) == false)
                {
                    // Only the first element's f_body is used below.
                    Messages = System.Text.Json.JsonSerializer.Deserialize<List<InboxMessageType>>(json);

                    if (Messages.Count < 1)
                    {
                        ShowText(" ");
                        ai1.IsVisible = false;
                        part_view.IsVisible = true;
                        part_retry.IsVisible = false;
                        return 1;
                    }
                    else
                    {
                        // Header fields are encoded through HtmlText. The body is encoded before
                        // CRLF pairs become <br>, so markup in the body shows as text while the
                        // added <br> tags still work.
                        string mytext = "<!DOCTYPE html><html><head><title></title><meta charset=\"\"utf-8\"\"></head><body dir=\"rtl\">" +
                                         "<strong><center>" + HtmlText(App.inbox_selected_message.f_from) + "<br>" +
                                         HtmlText(App.inbox_selected_message.f_subject) + "<br>" +
                                         HtmlText(App.inbox_selected_message.f_datetime) + "<br>" +
                                         "</center></strong>" +
                                         "<br>" +
                                         WebUtility.HtmlEncode(Messages[0].f_body).Replace("\r\n", "<br>") +
                                         "</body></html>";
                        ShowText(mytext);
                        ai1.IsVisible = false;
                        part_view.IsVisible = true;
                        part_retry.IsVisible = false;
                        return 1;
                    }
                }
            }
            catch
            {
            }

            // Reached on an error-prefixed reply or on any exception, such as a failed
            // deserialization; the blank page clears any earlier content.
            ShowText(" ");

            lblretrymsg.Text = Localization.Instance["get_dat_err"];
            part_view.IsVisible = false;
            part_retry.IsVisible = true;
            ai1.IsVisible = false;
            return 0;
        }

        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            // ShowMSG hides part_view again right away while it loads, or at once if there is no
            // internet.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowMSG();
        }

        private static string HtmlText(object value)
        {
            // Convert.ToString gives an empty string for null, so a missing field is rendered as
            // nothing.
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        private void ShowText(string iiText)
        {

            HtmlWebViewSource html = new HtmlWebViewSource();
            html.Html = iiText;
            WebViewText.Source = html;
        }
    }
}

using Xamarin.Essentials;
using Xamarin.Forms;
using System.Windows;
using System.Text.Json;
using System.Net;
using MELVOTIX.Models;
using FFImageLoading.Forms;
using FFImageLoading;
using WebClient = System.Net.WebClient;
using Plugin.SimpleAudioPlayer;

namespace MELVOTIX
{
    /// <summary>
    /// نمایش جزئیات مسابقات در زمان برگزاری مسابقه و تایید شده از کش یا لود اجباری
    /// </summary>
    public partial class ViewOnlineMajma3 : ContentPage
    {
        /// <summary>
        /// Flips lblVaziatR between green and dark blue. Any color other than green, including the
        /// starting one, becomes green.
        /// </summary>
        private void ToggleStateColor()
        {

            if (lblVaziatR.TextColor == Color.Green)
            {
                lblVaziatR.TextColor = Color.DarkBlue;
            }
            else
            {
                lblVaziatR.TextColor = Color.Green;
            }

        }

    }
}

/*
 * Extends WebView with a PageLoaded event that carries a URL string to subscribers.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public class CustomWebView : WebView
    {
        public event EventHandler<string> PageLoaded;

        /// <summary>
        /// The event fires only when this method is called.
        /// </summary>
        public void OnPageLoaded(string url)
        {
            PageLoaded?.Invoke(this, url);
        }
        public CustomWebView()
        {
        }
    }
}

// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): WebView, its sources and navigation events.
using System;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public abstract class WebViewSource : BindableObject
	{
		public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };

		public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
	}

	public class UrlWebViewSource : WebViewSource
	{
		public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource), null);

		public string Url
		{
			get => (string)GetValue(UrlProperty);
			set => SetValue(UrlProperty, value);
		}

		public override string ToString() => Url;
	}

	public class HtmlWebViewSource : WebViewSource
	{
		public static readonly BindableProperty HtmlProperty = BindableProperty.Create(nameof(Html), typeof(string), typeof(HtmlWebViewSource), null);
		public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(HtmlWebViewSource), null);

		public string Html
		{
			get => (string)GetValue(HtmlProperty);
			set => SetValue(HtmlProperty, value);
		}

		public string BaseUrl
		{
			get => (string)GetValue(BaseUrlProperty);
			set => SetValue(BaseUrlProperty, value);
		}
	}

	public enum WebNavigationEvent
	{
		NewPage = 3,
	}

	public enum WebNavigationResult
	{
		Success = 1,
		Failure = 4,
	}

	public class WebNavigationEventArgs : EventArgs
	{
		protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
		{
			NavigationEvent = navigationEvent;
			Source = source;
			Url = url;
		}

		public WebNavigationEvent NavigationEvent { get; }
		public WebViewSource Source { get; }
		public string Url { get; }
	}

	public class WebNavigatingEventArgs : WebNavigationEventArgs
	{
		public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url)
		{
		}

		public bool Cancel { get; set; }
	}

	public class WebNavigatedEventArgs : WebNavigationEventArgs
	{
		public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url)
		{
			Result = result;
		}

		public WebNavigationResult Result { get; }
	}

	public class WebView : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView), null);

		public WebViewSource Source
		{
			get => (WebViewSource)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		public event EventHandler<WebNavigatingEventArgs> Navigating;
		public event EventHandler<WebNavigatedEventArgs> Navigated;

		public Task<string> EvaluateJavaScriptAsync(string script)
		{
			var handler = Internals.PlatformServices.EvaluateJavaScript;
			return handler == null ? Task.FromResult<string>(null) : handler(this, script);
		}

		public void Eval(string script) => EvaluateJavaScriptAsync(script);

		public void SendNavigating(WebNavigatingEventArgs args) => Navigating?.Invoke(this, args);

		public void SendNavigated(WebNavigatedEventArgs args) => Navigated?.Invoke(this, args);
	}
}

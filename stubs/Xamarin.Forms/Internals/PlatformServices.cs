// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the hooks through which the console platform and tests answer for the phone.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
	public sealed class DisplayedAlert
	{
		public DisplayedAlert(Page page, string title, string message, string accept, string cancel)
		{
			Page = page;
			Title = title;
			Message = message;
			Accept = accept;
			Cancel = cancel;
		}

		public Page Page { get; }
		public string Title { get; }
		public string Message { get; }
		public string Accept { get; }
		public string Cancel { get; }

		public override string ToString() => $"[{Title}] {Message} ({(Accept == null ? "" : Accept + " / ")}{Cancel})";
	}

	public static class PlatformServices
	{
		static readonly List<DisplayedAlert> alerts = new List<DisplayedAlert>();

		public static Func<Page, string, string, string, string, Task<bool>> DisplayAlert { get; set; }
		public static Func<WebView, string, Task<string>> EvaluateJavaScript { get; set; }
		public static Action<string> OpenUri { get; set; }
		public static Action<Page> PageChanged { get; set; }
		public static string RuntimePlatform { get; set; } = Device.Android;
		public static double ScreenWidth { get; set; } = 1080;
		public static double ScreenHeight { get; set; } = 2340;
		public static double ScreenDensity { get; set; } = 2.75;

		public static IReadOnlyList<DisplayedAlert> Alerts
		{
			get
			{
				lock (alerts)
					return alerts.ToArray();
			}
		}

		public static Page TopPage => PageStack.Top;
		public static IReadOnlyList<Page> ModalStack => PageStack.Navigation.ModalStack;
		public static IReadOnlyList<Page> NavigationStack => PageStack.Navigation.NavigationStack;

		public static void ClearAlerts()
		{
			lock (alerts)
				alerts.Clear();
		}

		internal static Task<bool> ShowAlert(Page page, string title, string message, string accept, string cancel)
		{
			lock (alerts)
				alerts.Add(new DisplayedAlert(page, title, message, accept, cancel));
			var handler = DisplayAlert;
			if (handler == null)
				return Task.FromResult(false);
			return handler(page, title, message, accept, cancel);
		}
	}
}

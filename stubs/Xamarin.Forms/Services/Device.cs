// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Device (platform name, main-thread calls and timers on the UI loop, named sizes).
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Device
	{
		public const string Android = "Android";
		public const string iOS = "iOS";
		public const string UWP = "UWP";

		public static string RuntimePlatform => PlatformServices.RuntimePlatform;

		public static bool IsInvokeRequired => !UiLoop.IsOnLoopThread;

		public static void BeginInvokeOnMainThread(Action action) => UiLoop.Post(action);

		public static Task InvokeOnMainThreadAsync(Action action) => UiLoop.InvokeAsync(action);

		public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => UiLoop.InvokeAsync(func);

		public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => UiLoop.InvokeAsync(funcTask).Unwrap();

		public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => UiLoop.InvokeAsync(funcTask).Unwrap();

		public static void StartTimer(TimeSpan interval, Func<bool> callback) => UiLoop.StartTimer(interval, callback);

		public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());

		public static double GetNamedSize(NamedSize size, Type targetElementType)
		{
			switch (size)
			{
				case NamedSize.Micro:
					return 10;
				case NamedSize.Small:
					return 14;
				case NamedSize.Medium:
					return 17;
				case NamedSize.Large:
					return 22;
				case NamedSize.Body:
					return 16;
				case NamedSize.Header:
					return 96;
				case NamedSize.Title:
					return 24;
				case NamedSize.Subtitle:
					return 16;
				case NamedSize.Caption:
					return 12;
				default:
					return 14;
			}
		}
	}
}

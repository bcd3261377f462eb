// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): INavigation and the one page stack (main page, pushed pages, modal pages) with its lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public interface INavigation
	{
		IReadOnlyList<Page> ModalStack { get; }
		IReadOnlyList<Page> NavigationStack { get; }

		void InsertPageBefore(Page page, Page before);
		Task<Page> PopAsync();
		Task<Page> PopAsync(bool animated);
		Task<Page> PopModalAsync();
		Task<Page> PopModalAsync(bool animated);
		Task PopToRootAsync();
		Task PopToRootAsync(bool animated);
		Task PushAsync(Page page);
		Task PushAsync(Page page, bool animated);
		Task PushModalAsync(Page page);
		Task PushModalAsync(Page page, bool animated);
		void RemovePage(Page page);
	}

	internal static class PageStack
	{
		sealed class StackNavigation : INavigation
		{
			public IReadOnlyList<Page> ModalStack
			{
				get
				{
					lock (gate)
						return modal.ToArray();
				}
			}

			public IReadOnlyList<Page> NavigationStack
			{
				get
				{
					lock (gate)
					{
						var root = Base;
						return (root == null ? new Page[0] : new[] { root }).Concat(pushed).ToArray();
					}
				}
			}

			public void InsertPageBefore(Page page, Page before)
			{
				lock (gate)
				{
					int index = pushed.IndexOf(before);
					if (index < 0)
						throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
					pushed.Insert(index, page);
				}
				page.Parent = PushedParent;
			}

			public Task<Page> PopAsync() => PopAsync(true);

			public Task<Page> PopAsync(bool animated)
			{
				Page popped;
				Page before, after;
				lock (gate)
				{
					if (pushed.Count == 0)
						return Task.FromResult<Page>(null);
					before = TopCore;
					popped = pushed[pushed.Count - 1];
					pushed.RemoveAt(pushed.Count - 1);
					after = TopCore;
				}
				Transition(before, after);
				return Task.FromResult(popped);
			}

			public Task<Page> PopModalAsync() => PopModalAsync(true);

			public Task<Page> PopModalAsync(bool animated)
			{
				Page popped;
				Page before, after;
				lock (gate)
				{
					if (modal.Count == 0)
						throw new InvalidOperationException("PopModal must not be called if no modals are on the modal stack.");
					before = TopCore;
					popped = modal[modal.Count - 1];
					modal.RemoveAt(modal.Count - 1);
					after = TopCore;
				}
				Transition(before, after);
				return Task.FromResult(popped);
			}

			public Task PopToRootAsync() => PopToRootAsync(true);

			public Task PopToRootAsync(bool animated)
			{
				Page before, after;
				lock (gate)
				{
					if (pushed.Count == 0)
						return Task.CompletedTask;
					before = TopCore;
					pushed.Clear();
					after = TopCore;
				}
				Transition(before, after);
				return Task.CompletedTask;
			}

			public Task PushAsync(Page page) => PushAsync(page, true);

			public Task PushAsync(Page page, bool animated)
			{
				if (page == null)
					throw new ArgumentNullException(nameof(page));
				Page before, after;
				lock (gate)
				{
					if (pushed.Contains(page))
						throw new InvalidOperationException("Page must not already have a parent.");
					before = TopCore;
					pushed.Add(page);
					page.Parent = PushedParent;
					after = TopCore;
				}
				Transition(before, after);
				return Task.CompletedTask;
			}

			public Task PushModalAsync(Page page) => PushModalAsync(page, true);

			public Task PushModalAsync(Page page, bool animated)
			{
				if (page == null)
					throw new ArgumentNullException(nameof(page));
				Page before, after;
				lock (gate)
				{
					before = TopCore;
					modal.Add(page);
					page.Parent = Application.Current;
					after = TopCore;
				}
				Transition(before, after);
				return Task.CompletedTask;
			}

			public void RemovePage(Page page)
			{
				Page before, after;
				lock (gate)
				{
					before = TopCore;
					if (!pushed.Remove(page))
						throw new ArgumentException("Page to remove must be contained on this Navigation Page", nameof(page));
					after = TopCore;
				}
				Transition(before, after);
			}
		}

		static readonly object gate = new object();
		static readonly List<Page> modal = new List<Page>();
		static readonly List<Page> pushed = new List<Page>();
		static Page mainPage;

		public static INavigation Navigation { get; } = new StackNavigation();

		public static Page MainPage => mainPage;

		public static Page Top
		{
			get
			{
				lock (gate)
					return TopCore;
			}
		}

		static Page Base => mainPage is NavigationPage navigationPage ? navigationPage.RootPage : mainPage;

		static Page TopCore => modal.LastOrDefault() ?? pushed.LastOrDefault() ?? Base;

		static Element PushedParent => (Element)(mainPage as NavigationPage) ?? Application.Current;

		public static IEnumerable<Page> NavigationStackFor(NavigationPage navigationPage)
		{
			lock (gate)
				return ReferenceEquals(mainPage, navigationPage) ? pushed.ToArray() : new Page[0];
		}

		public static void Reset()
		{
			lock (gate)
			{
				modal.Clear();
				pushed.Clear();
				mainPage = null;
			}
		}

		public static void SetMainPage(Application application, Page page)
		{
			Page before, after;
			lock (gate)
			{
				if (ReferenceEquals(mainPage, page))
					return;
				before = TopCore;
				modal.Clear();
				pushed.Clear();
				if (mainPage != null && ReferenceEquals(mainPage.Parent, application))
					mainPage.Parent = null;
				mainPage = page;
				if (page != null)
					page.Parent = application;
				after = TopCore;
			}
			Transition(before, after);
		}

		public static bool PopAfterBackButton(Page page)
		{
			bool hasModal, hasPushed;
			lock (gate)
			{
				hasModal = modal.Count > 0;
				hasPushed = pushed.Count > 0;
			}
			if (hasModal)
				Navigation.PopModalAsync(true);
			else if (hasPushed)
				Navigation.PopAsync(true);
			return hasModal || hasPushed;
		}

		static void Transition(Page before, Page after)
		{
			if (ReferenceEquals(before, after))
				return;
			UiLoop.Post(() =>
			{
				before?.SendDisappearing();
				after?.SendAppearing();
				PlatformServices.PageChanged?.Invoke(after);
			});
		}
	}
}

// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Page, ContentPage and NavigationPage with lifecycle and alerts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public class Page : VisualElement
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
		public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
		public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page), null);

		bool hasAppeared;

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public Thickness Padding
		{
			get => (Thickness)GetValue(PaddingProperty);
			set => SetValue(PaddingProperty, value);
		}

		public bool IsBusy
		{
			get => (bool)GetValue(IsBusyProperty);
			set => SetValue(IsBusyProperty, value);
		}

		public ImageSource BackgroundImageSource
		{
			get => (ImageSource)GetValue(BackgroundImageSourceProperty);
			set => SetValue(BackgroundImageSourceProperty, value);
		}

		public bool HasAppeared => hasAppeared;

		public event EventHandler Appearing;
		public event EventHandler Disappearing;

		public Task DisplayAlert(string title, string message, string cancel)
		{
			return Internals.PlatformServices.ShowAlert(this, title, message, null, cancel);
		}

		public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
		{
			return Internals.PlatformServices.ShowAlert(this, title, message, accept, cancel);
		}

		public Task DisplayAlert(string title, string message, string cancel, FlowDirection flowDirection)
		{
			return Internals.PlatformServices.ShowAlert(this, title, message, null, cancel);
		}

		public Task<bool> DisplayAlert(string title, string message, string accept, string cancel, FlowDirection flowDirection)
		{
			return Internals.PlatformServices.ShowAlert(this, title, message, accept, cancel);
		}

		public bool SendBackButtonPressed()
		{
			if (OnBackButtonPressed())
				return true;
			return PageStack.PopAfterBackButton(this);
		}

		public void SendAppearing()
		{
			if (hasAppeared)
				return;
			hasAppeared = true;
			OnAppearing();
			Appearing?.Invoke(this, EventArgs.Empty);
		}

		public void SendDisappearing()
		{
			if (!hasAppeared)
				return;
			hasAppeared = false;
			OnDisappearing();
			Disappearing?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnAppearing()
		{
		}

		protected virtual void OnDisappearing()
		{
		}

		protected virtual bool OnBackButtonPressed() => false;
	}

	public abstract class TemplatedPage : Page
	{
	}

	[ContentProperty(nameof(Content))]
	public class ContentPage : TemplatedPage
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
			propertyChanged: (bindable, oldValue, newValue) => ((Element)bindable).Reparent(oldValue as Element, newValue as Element));

		public View Content
		{
			get => (View)GetValue(ContentProperty);
			set => SetValue(ContentProperty, value);
		}

		internal override IEnumerable<Element> ChildrenForTree => new Element[] { Content };
	}

	public class NavigationPage : Page
	{
		public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
		public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(Page), true);
		public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
		public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

		public NavigationPage()
		{
		}

		public NavigationPage(Page root)
		{
			RootPage = root ?? throw new ArgumentNullException(nameof(root));
			Adopt(root);
		}

		public Page RootPage { get; }

		public Page CurrentPage => PageStack.NavigationStackFor(this).LastOrDefault() ?? RootPage;

		public Color BarBackgroundColor
		{
			get => (Color)GetValue(BarBackgroundColorProperty);
			set => SetValue(BarBackgroundColorProperty, value);
		}

		public Color BarTextColor
		{
			get => (Color)GetValue(BarTextColorProperty);
			set => SetValue(BarTextColorProperty, value);
		}

		public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);

		public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

		public static bool GetHasBackButton(BindableObject page) => (bool)page.GetValue(HasBackButtonProperty);

		public static void SetHasBackButton(BindableObject page, bool value) => page.SetValue(HasBackButtonProperty, value);

		public Task PushAsync(Page page) => Navigation.PushAsync(page);

		public Task<Page> PopAsync() => Navigation.PopAsync();

		internal override IEnumerable<Element> ChildrenForTree => new Element[] { RootPage };
	}
}

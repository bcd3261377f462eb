// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): single-child layouts: TemplatedView, ContentView, Frame, ScrollView, RefreshView.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public class TemplatedView : Layout
	{
	}

	[ContentProperty(nameof(Content))]
	public class ContentView : TemplatedView
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((Element)bindable).Reparent(oldValue as Element, newValue as Element));

		public View Content
		{
			get => (View)GetValue(ContentProperty);
			set => SetValue(ContentProperty, value);
		}

		internal override IEnumerable<Element> ChildrenForTree => base.ChildrenForTree.Concat(new Element[] { Content });
	}

	public class Frame : ContentView
	{
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
		public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

		public Frame()
		{
			Padding = new Thickness(20);
		}

		public Color BorderColor
		{
			get => (Color)GetValue(BorderColorProperty);
			set => SetValue(BorderColorProperty, value);
		}

		public float CornerRadius
		{
			get => (float)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}

		public bool HasShadow
		{
			get => (bool)GetValue(HasShadowProperty);
			set => SetValue(HasShadowProperty, value);
		}
	}

	public class ScrolledEventArgs : EventArgs
	{
		public ScrolledEventArgs(double x, double y)
		{
			ScrollX = x;
			ScrollY = y;
		}

		public double ScrollX { get; }
		public double ScrollY { get; }
	}

	[ContentProperty(nameof(Content))]
	public class ScrollView : Layout
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((Element)bindable).Reparent(oldValue as Element, newValue as Element));
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
		public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);
		public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);
		static readonly BindablePropertyKey ScrollXPropertyKey = BindableProperty.CreateReadOnly(nameof(ScrollX), typeof(double), typeof(ScrollView), 0d);
		static readonly BindablePropertyKey ScrollYPropertyKey = BindableProperty.CreateReadOnly(nameof(ScrollY), typeof(double), typeof(ScrollView), 0d);
		public static readonly BindableProperty ScrollXProperty = ScrollXPropertyKey.BindableProperty;
		public static readonly BindableProperty ScrollYProperty = ScrollYPropertyKey.BindableProperty;

		public View Content
		{
			get => (View)GetValue(ContentProperty);
			set => SetValue(ContentProperty, value);
		}

		public ScrollOrientation Orientation
		{
			get => (ScrollOrientation)GetValue(OrientationProperty);
			set => SetValue(OrientationProperty, value);
		}

		public ScrollBarVisibility VerticalScrollBarVisibility
		{
			get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
			set => SetValue(VerticalScrollBarVisibilityProperty, value);
		}

		public ScrollBarVisibility HorizontalScrollBarVisibility
		{
			get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
			set => SetValue(HorizontalScrollBarVisibilityProperty, value);
		}

		public double ScrollX => (double)GetValue(ScrollXProperty);
		public double ScrollY => (double)GetValue(ScrollYProperty);

		public event EventHandler<ScrolledEventArgs> Scrolled;

		public Task ScrollToAsync(double x, double y, bool animated)
		{
			SetValue(ScrollXPropertyKey, Math.Max(0, x));
			SetValue(ScrollYPropertyKey, Math.Max(0, y));
			Scrolled?.Invoke(this, new ScrolledEventArgs(ScrollX, ScrollY));
			return Task.CompletedTask;
		}

		public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
		{
			Scrolled?.Invoke(this, new ScrolledEventArgs(ScrollX, ScrollY));
			return Task.CompletedTask;
		}

		internal override IEnumerable<Element> ChildrenForTree => base.ChildrenForTree.Concat(new Element[] { Content });
	}

	public class RefreshView : ContentView
	{
		public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				if ((bool)newValue)
					((RefreshView)bindable).Refreshing?.Invoke(bindable, EventArgs.Empty);
			});
		public static readonly BindableProperty RefreshColorProperty = BindableProperty.Create(nameof(RefreshColor), typeof(Color), typeof(RefreshView), Color.Default);

		public bool IsRefreshing
		{
			get => (bool)GetValue(IsRefreshingProperty);
			set => SetValue(IsRefreshingProperty, value);
		}

		public Color RefreshColor
		{
			get => (Color)GetValue(RefreshColorProperty);
			set => SetValue(RefreshColorProperty, value);
		}

		public event EventHandler Refreshing;
	}
}

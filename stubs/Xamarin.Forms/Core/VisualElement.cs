// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): VisualElement, View and focus events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
	public class FocusEventArgs : EventArgs
	{
		public FocusEventArgs(VisualElement visualElement, bool isFocused)
		{
			VisualElement = visualElement;
			IsFocused = isFocused;
		}

		public VisualElement VisualElement { get; }
		public bool IsFocused { get; }
	}

	public class VisualElement : NavigableElement
	{
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
		public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Create(nameof(FlowDirection), typeof(FlowDirection), typeof(VisualElement), FlowDirection.MatchParent);
		public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
		public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
		public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
		public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
		public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
		public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
		static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
		public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;

		ResourceDictionary resources;

		public Color BackgroundColor
		{
			get => (Color)GetValue(BackgroundColorProperty);
			set => SetValue(BackgroundColorProperty, value);
		}

		public FlowDirection FlowDirection
		{
			get => (FlowDirection)GetValue(FlowDirectionProperty);
			set => SetValue(FlowDirectionProperty, value);
		}

		public double WidthRequest
		{
			get => (double)GetValue(WidthRequestProperty);
			set => SetValue(WidthRequestProperty, value);
		}

		public double HeightRequest
		{
			get => (double)GetValue(HeightRequestProperty);
			set => SetValue(HeightRequestProperty, value);
		}

		public double MinimumWidthRequest
		{
			get => (double)GetValue(MinimumWidthRequestProperty);
			set => SetValue(MinimumWidthRequestProperty, value);
		}

		public double MinimumHeightRequest
		{
			get => (double)GetValue(MinimumHeightRequestProperty);
			set => SetValue(MinimumHeightRequestProperty, value);
		}

		public bool IsEnabled
		{
			get => (bool)GetValue(IsEnabledProperty);
			set => SetValue(IsEnabledProperty, value);
		}

		public bool IsVisible
		{
			get => (bool)GetValue(IsVisibleProperty);
			set => SetValue(IsVisibleProperty, value);
		}

		public bool InputTransparent
		{
			get => (bool)GetValue(InputTransparentProperty);
			set => SetValue(InputTransparentProperty, value);
		}

		public double Opacity
		{
			get => (double)GetValue(OpacityProperty);
			set => SetValue(OpacityProperty, value);
		}

		public double Scale
		{
			get => (double)GetValue(ScaleProperty);
			set => SetValue(ScaleProperty, value);
		}

		public double Rotation
		{
			get => (double)GetValue(RotationProperty);
			set => SetValue(RotationProperty, value);
		}

		public double TranslationX
		{
			get => (double)GetValue(TranslationXProperty);
			set => SetValue(TranslationXProperty, value);
		}

		public double TranslationY
		{
			get => (double)GetValue(TranslationYProperty);
			set => SetValue(TranslationYProperty, value);
		}

		public bool IsFocused => (bool)GetValue(IsFocusedProperty);

		public double Width => WidthRequest >= 0 ? WidthRequest : (Parent as VisualElement)?.Width ?? Internals.PlatformServices.ScreenWidth;

		public double Height => HeightRequest >= 0 ? HeightRequest : (Parent as VisualElement)?.Height ?? Internals.PlatformServices.ScreenHeight;

		public ResourceDictionary Resources
		{
			get => resources ?? (resources = new ResourceDictionary());
			set => resources = value;
		}

		internal ResourceDictionary ResourcesIfCreated => resources;

		public event EventHandler<FocusEventArgs> Focused;
		public event EventHandler<FocusEventArgs> Unfocused;

		public bool Focus()
		{
			if (!IsEnabled || !IsVisible)
				return false;
			if (IsFocused)
				return true;
			SetValue(IsFocusedPropertyKey, true);
			Focused?.Invoke(this, new FocusEventArgs(this, true));
			return true;
		}

		public void Unfocus()
		{
			if (!IsFocused)
				return;
			SetValue(IsFocusedPropertyKey, false);
			Unfocused?.Invoke(this, new FocusEventArgs(this, false));
		}
	}

	public class View : VisualElement
	{
		public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
		public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
		public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

		readonly ObservableCollection<IGestureRecognizer> gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

		public View()
		{
			gestureRecognizers.CollectionChanged += OnGestureRecognizersChanged;
		}

		public IList<IGestureRecognizer> GestureRecognizers => gestureRecognizers;

		public LayoutOptions HorizontalOptions
		{
			get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
			set => SetValue(HorizontalOptionsProperty, value);
		}

		public LayoutOptions VerticalOptions
		{
			get => (LayoutOptions)GetValue(VerticalOptionsProperty);
			set => SetValue(VerticalOptionsProperty, value);
		}

		public Thickness Margin
		{
			get => (Thickness)GetValue(MarginProperty);
			set => SetValue(MarginProperty, value);
		}

		internal override IEnumerable<Element> ChildrenForTree => gestureRecognizers.OfType<Element>();

		void OnGestureRecognizersChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (var old in e.OldItems.OfType<Element>())
					Release(old);
			if (e.NewItems != null)
				foreach (var added in e.NewItems.OfType<Element>())
					Adopt(added);
		}
	}
}

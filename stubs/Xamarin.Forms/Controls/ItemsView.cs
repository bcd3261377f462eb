// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): ItemsView, CollectionView and items layouts; rows are built from the template per item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
	public enum ItemsLayoutOrientation
	{
		Vertical,
		Horizontal,
	}

	public enum SelectionMode
	{
		None,
	}

	public interface IItemsLayout
	{
	}

	public abstract class ItemsLayout : BindableObject, IItemsLayout
	{
		public static readonly BindableProperty SnapPointsAlignmentProperty = BindableProperty.Create(nameof(SnapPointsAlignment), typeof(int), typeof(ItemsLayout), 0);

		protected ItemsLayout(ItemsLayoutOrientation orientation)
		{
			Orientation = orientation;
		}

		public ItemsLayoutOrientation Orientation { get; set; }

		public int SnapPointsAlignment
		{
			get => (int)GetValue(SnapPointsAlignmentProperty);
			set => SetValue(SnapPointsAlignmentProperty, value);
		}
	}

	public class LinearItemsLayout : ItemsLayout
	{
		public static readonly IItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
		public static readonly IItemsLayout Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
		public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing), typeof(double), typeof(LinearItemsLayout), 0d);

		public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation)
		{
		}

		public double ItemSpacing
		{
			get => (double)GetValue(ItemSpacingProperty);
			set => SetValue(ItemSpacingProperty, value);
		}
	}

	public class GridItemsLayout : ItemsLayout
	{
		public static readonly BindableProperty SpanProperty = BindableProperty.Create(nameof(Span), typeof(int), typeof(GridItemsLayout), 1);
		public static readonly BindableProperty VerticalItemSpacingProperty = BindableProperty.Create(nameof(VerticalItemSpacing), typeof(double), typeof(GridItemsLayout), 0d);
		public static readonly BindableProperty HorizontalItemSpacingProperty = BindableProperty.Create(nameof(HorizontalItemSpacing), typeof(double), typeof(GridItemsLayout), 0d);

		public GridItemsLayout() : base(ItemsLayoutOrientation.Vertical)
		{
		}

		public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation)
		{
		}

		public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation)
		{
			Span = span;
		}

		public int Span
		{
			get => (int)GetValue(SpanProperty);
			set => SetValue(SpanProperty, value);
		}

		public double VerticalItemSpacing
		{
			get => (double)GetValue(VerticalItemSpacingProperty);
			set => SetValue(VerticalItemSpacingProperty, value);
		}

		public double HorizontalItemSpacing
		{
			get => (double)GetValue(HorizontalItemSpacingProperty);
			set => SetValue(HorizontalItemSpacingProperty, value);
		}
	}

	public class ScrollToRequestEventArgs : EventArgs
	{
		public ScrollToRequestEventArgs(int index, object item, ScrollToPosition position, bool isAnimated)
		{
			Index = index;
			Item = item;
			ScrollToPosition = position;
			IsAnimated = isAnimated;
		}

		public int Index { get; }
		public object Item { get; }
		public ScrollToPosition ScrollToPosition { get; }
		public bool IsAnimated { get; }
	}

	public abstract class ItemsView : View
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ItemsView)bindable).OnItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue));
		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ItemsView)bindable).Rebuild());
		public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((Element)bindable).Reparent(oldValue as Element, newValue as Element));
		public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);
		public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);

		readonly List<View> rows = new List<View>();

		internal ItemsView()
		{
		}

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public DataTemplate ItemTemplate
		{
			get => (DataTemplate)GetValue(ItemTemplateProperty);
			set => SetValue(ItemTemplateProperty, value);
		}

		public object EmptyView
		{
			get => GetValue(EmptyViewProperty);
			set => SetValue(EmptyViewProperty, value);
		}

		public ScrollBarVisibility HorizontalScrollBarVisibility
		{
			get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
			set => SetValue(HorizontalScrollBarVisibilityProperty, value);
		}

		public ScrollBarVisibility VerticalScrollBarVisibility
		{
			get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
			set => SetValue(VerticalScrollBarVisibilityProperty, value);
		}

		public IReadOnlyList<View> Rows => rows.ToArray();

		public event EventHandler<ScrollToRequestEventArgs> ScrollToRequested;
		public event EventHandler RowsChanged;

		public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
		{
			var items = ItemsSource?.Cast<object>().ToList();
			object item = items != null && index >= 0 && index < items.Count ? items[index] : null;
			ScrollToRequested?.Invoke(this, new ScrollToRequestEventArgs(index, item, position, animate));
		}

		public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
		{
			int index = ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;
			ScrollToRequested?.Invoke(this, new ScrollToRequestEventArgs(index, item, position, animate));
		}

		internal override IEnumerable<Element> ChildrenForTree => base.ChildrenForTree.Concat(rows).Concat(ExtraChildren);

		internal virtual IEnumerable<Element> ExtraChildren => new[] { EmptyView as Element };

		internal static View CreateItemView(DataTemplate template, object item)
		{
			object content = template == null ? new Label { Text = item?.ToString() } : template.CreateContentWithValues();
			var view = content as View ?? (content as ViewCell)?.View;
			if (view == null)
				throw new InvalidOperationException("The ItemTemplate must return a View or a ViewCell.");
			view.BindingContext = item;
			return view;
		}

		void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			if (oldValue is INotifyCollectionChanged oldNotifier)
				oldNotifier.CollectionChanged -= OnCollectionChanged;
			if (newValue is INotifyCollectionChanged newNotifier)
				newNotifier.CollectionChanged += OnCollectionChanged;
			Rebuild();
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (Internals.UiLoop.IsRunning && !Internals.UiLoop.IsOnLoopThread)
				Internals.UiLoop.Post(Rebuild);
			else
				Rebuild();
		}

		void Rebuild()
		{
			foreach (var row in rows)
				Release(row);
			rows.Clear();
			var source = ItemsSource;
			if (source != null)
			{
				var template = ItemTemplate;
				foreach (var item in source.Cast<object>().ToList())
				{
					var view = CreateItemView(template, item);
					rows.Add(view);
					Adopt(view);
				}
			}
			RowsChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public class StructuredItemsView : ItemsView
	{
		public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(StructuredItemsView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((Element)bindable).Reparent(oldValue as Element, newValue as Element));
		public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(StructuredItemsView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((Element)bindable).Reparent(oldValue as Element, newValue as Element));
		public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(StructuredItemsView), null,
			defaultValueCreator: bindable => new LinearItemsLayout(ItemsLayoutOrientation.Vertical));

		public object Header
		{
			get => GetValue(HeaderProperty);
			set => SetValue(HeaderProperty, value);
		}

		public object Footer
		{
			get => GetValue(FooterProperty);
			set => SetValue(FooterProperty, value);
		}

		public IItemsLayout ItemsLayout
		{
			get => (IItemsLayout)GetValue(ItemsLayoutProperty);
			set => SetValue(ItemsLayoutProperty, value);
		}

		internal override IEnumerable<Element> ExtraChildren => base.ExtraChildren.Concat(new[] { Header as Element, Footer as Element });
	}

	public class SelectionChangedEventArgs : EventArgs
	{
		public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection)
		{
			PreviousSelection = previousSelection;
			CurrentSelection = currentSelection;
		}

		public IReadOnlyList<object> PreviousSelection { get; }
		public IReadOnlyList<object> CurrentSelection { get; }
	}

	public class SelectableItemsView : StructuredItemsView
	{
		public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) => ((SelectableItemsView)bindable).SelectionChanged?.Invoke(bindable,
				new SelectionChangedEventArgs(oldValue == null ? new object[0] : new[] { oldValue }, newValue == null ? new object[0] : new[] { newValue })));

		public SelectionMode SelectionMode
		{
			get => (SelectionMode)GetValue(SelectionModeProperty);
			set => SetValue(SelectionModeProperty, value);
		}

		public object SelectedItem
		{
			get => GetValue(SelectedItemProperty);
			set => SetValue(SelectedItemProperty, value);
		}

		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
	}

	public class GroupableItemsView : SelectableItemsView
	{
		public static readonly BindableProperty IsGroupedProperty = BindableProperty.Create(nameof(IsGrouped), typeof(bool), typeof(GroupableItemsView), false);

		public bool IsGrouped
		{
			get => (bool)GetValue(IsGroupedProperty);
			set => SetValue(IsGroupedProperty, value);
		}
	}

	public class CollectionView : GroupableItemsView
	{
	}
}

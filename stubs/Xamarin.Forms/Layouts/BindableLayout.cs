// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): BindableLayout, which fills a layout with one templated child per item.
using System.Collections;
using System.Collections.Specialized;

namespace Xamarin.Forms
{
	public static class BindableLayout
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout<View>), null,
			propertyChanged: (bindable, oldValue, newValue) => GetController(bindable)?.SetItemsSource((IEnumerable)oldValue, (IEnumerable)newValue));
		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout<View>), null,
			propertyChanged: (bindable, oldValue, newValue) => GetController(bindable)?.Rebuild());
		public static readonly BindableProperty EmptyViewProperty = BindableProperty.CreateAttached("EmptyView", typeof(object), typeof(Layout<View>), null,
			propertyChanged: (bindable, oldValue, newValue) => GetController(bindable)?.Rebuild());
		static readonly BindableProperty ControllerProperty = BindableProperty.CreateAttached("BindableLayoutController", typeof(Controller), typeof(Layout<View>), null);

		public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);

		public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);

		public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);

		public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);

		public static object GetEmptyView(BindableObject b) => b.GetValue(EmptyViewProperty);

		public static void SetEmptyView(BindableObject b, object value) => b.SetValue(EmptyViewProperty, value);

		static Controller GetController(BindableObject bindable)
		{
			if (!(bindable is Layout<View> layout))
				return null;
			var controller = (Controller)layout.GetValue(ControllerProperty);
			if (controller == null)
			{
				controller = new Controller(layout);
				layout.SetValue(ControllerProperty, controller);
			}
			return controller;
		}

		sealed class Controller
		{
			readonly Layout<View> layout;

			public Controller(Layout<View> layout)
			{
				this.layout = layout;
			}

			public void SetItemsSource(IEnumerable oldSource, IEnumerable newSource)
			{
				if (oldSource is INotifyCollectionChanged oldNotifier)
					oldNotifier.CollectionChanged -= OnCollectionChanged;
				if (newSource is INotifyCollectionChanged newNotifier)
					newNotifier.CollectionChanged += OnCollectionChanged;
				Rebuild();
			}

			public void Rebuild()
			{
				layout.Children.Clear();
				var source = GetItemsSource(layout);
				var template = GetItemTemplate(layout);
				bool any = false;
				if (source != null)
					foreach (var item in source)
					{
						any = true;
						layout.Children.Add(ItemsView.CreateItemView(template, item));
					}
				if (!any && source != null)
				{
					var empty = GetEmptyView(layout);
					if (empty is View emptyView)
						layout.Children.Add(emptyView);
					else if (empty != null)
						layout.Children.Add(new Label { Text = empty.ToString() });
				}
			}

			void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
			{
				if (Internals.UiLoop.IsRunning && !Internals.UiLoop.IsOnLoopThread)
					Internals.UiLoop.Post(Rebuild);
				else
					Rebuild();
			}
		}
	}
}

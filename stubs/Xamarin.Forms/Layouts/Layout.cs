// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Layout, Layout<T> and the child collection that parents its items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
	public abstract class Layout : View
	{
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
		public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);

		public Thickness Padding
		{
			get => (Thickness)GetValue(PaddingProperty);
			set => SetValue(PaddingProperty, value);
		}

		public bool IsClippedToBounds
		{
			get => (bool)GetValue(IsClippedToBoundsProperty);
			set => SetValue(IsClippedToBoundsProperty, value);
		}

		public event EventHandler LayoutChanged;

		protected void InvalidateLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);
	}

	[ContentProperty(nameof(Children))]
	public abstract class Layout<T> : Layout where T : View
	{
		readonly ElementCollection<T> children;

		protected Layout()
		{
			children = new ElementCollection<T>(this);
		}

		public IList<T> Children => children;

		internal ElementCollection<T> InternalChildren => children;

		internal override IEnumerable<Element> ChildrenForTree => base.ChildrenForTree.Concat(children);

		internal protected virtual void OnChildAdded(T view)
		{
		}

		internal protected virtual void OnChildRemoved(T view)
		{
		}
	}

	internal class ElementCollection<T> : IList<T>, IReadOnlyList<T> where T : Element
	{
		readonly List<T> items = new List<T>();
		readonly Element owner;

		public ElementCollection(Element owner)
		{
			this.owner = owner;
		}

		public event EventHandler Changed;

		public T this[int index]
		{
			get => items[index];
			set
			{
				var old = items[index];
				owner.Release(old);
				items[index] = value;
				owner.Adopt(value);
				Changed?.Invoke(this, EventArgs.Empty);
			}
		}

		public int Count => items.Count;
		public bool IsReadOnly => false;

		public void Add(T item) => Insert(items.Count, item);

		public void Insert(int index, T item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			items.Insert(index, item);
			owner.Adopt(item);
			(owner as Layout<View>)?.OnChildAdded(item as View);
			Changed?.Invoke(this, EventArgs.Empty);
		}

		public bool Remove(T item)
		{
			int index = items.IndexOf(item);
			if (index < 0)
				return false;
			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			var item = items[index];
			items.RemoveAt(index);
			owner.Release(item);
			(owner as Layout<View>)?.OnChildRemoved(item as View);
			Changed?.Invoke(this, EventArgs.Empty);
		}

		public void Clear()
		{
			var old = items.ToArray();
			items.Clear();
			foreach (var item in old)
			{
				owner.Release(item);
				(owner as Layout<View>)?.OnChildRemoved(item as View);
			}
			Changed?.Invoke(this, EventArgs.Empty);
		}

		public bool Contains(T item) => items.Contains(item);

		public int IndexOf(T item) => items.IndexOf(item);

		public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);

		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class StackLayout : Layout<View>
	{
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
		public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

		public StackOrientation Orientation
		{
			get => (StackOrientation)GetValue(OrientationProperty);
			set => SetValue(OrientationProperty, value);
		}

		public double Spacing
		{
			get => (double)GetValue(SpacingProperty);
			set => SetValue(SpacingProperty, value);
		}
	}
}

// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Grid with its row/column definitions and attached properties.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xamarin.Forms
{
	public interface IGridList<T> : IList<T> where T : View
	{
		void Add(View view, int left, int top);
		void Add(View view, int left, int right, int top, int bottom);
		void AddHorizontal(View view);
		void AddVertical(View view);
	}

	public sealed class RowDefinition : BindableObject
	{
		public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

		public RowDefinition()
		{
		}

		public RowDefinition(GridLength height)
		{
			Height = height;
		}

		public GridLength Height
		{
			get => (GridLength)GetValue(HeightProperty);
			set => SetValue(HeightProperty, value);
		}
	}

	public sealed class ColumnDefinition : BindableObject
	{
		public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

		public ColumnDefinition()
		{
		}

		public ColumnDefinition(GridLength width)
		{
			Width = width;
		}

		public GridLength Width
		{
			get => (GridLength)GetValue(WidthProperty);
			set => SetValue(WidthProperty, value);
		}
	}

	public class DefinitionCollection<T> : IList<T> where T : BindableObject
	{
		readonly List<T> items = new List<T>();

		internal DefinitionCollection()
		{
		}

		internal DefinitionCollection(params T[] definitions)
		{
			items.AddRange(definitions);
		}

		public T this[int index]
		{
			get => items[index];
			set => items[index] = value;
		}

		public int Count => items.Count;
		public bool IsReadOnly => false;

		public void Add(T item) => items.Add(item);

		public void Clear() => items.Clear();

		public bool Contains(T item) => items.Contains(item);

		public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);

		public int IndexOf(T item) => items.IndexOf(item);

		public void Insert(int index, T item) => items.Insert(index, item);

		public bool Remove(T item) => items.Remove(item);

		public void RemoveAt(int index) => items.RemoveAt(index);

		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
	{
		public RowDefinitionCollection()
		{
		}

		public RowDefinitionCollection(params RowDefinition[] definitions) : base(definitions)
		{
		}
	}

	public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
	{
		public ColumnDefinitionCollection()
		{
		}

		public ColumnDefinitionCollection(params ColumnDefinition[] definitions) : base(definitions)
		{
		}
	}

	public class Grid : Layout<View>
	{
		public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
		public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
		public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
		public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
		public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
		public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);
		public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
			defaultValueCreator: bindable => new RowDefinitionCollection());
		public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
			defaultValueCreator: bindable => new ColumnDefinitionCollection());

		readonly GridChildren gridChildren;

		public Grid()
		{
			gridChildren = new GridChildren(this);
		}

		public new IGridList<View> Children => gridChildren;

		public RowDefinitionCollection RowDefinitions
		{
			get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty);
			set => SetValue(RowDefinitionsProperty, value);
		}

		public ColumnDefinitionCollection ColumnDefinitions
		{
			get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty);
			set => SetValue(ColumnDefinitionsProperty, value);
		}

		public double RowSpacing
		{
			get => (double)GetValue(RowSpacingProperty);
			set => SetValue(RowSpacingProperty, value);
		}

		public double ColumnSpacing
		{
			get => (double)GetValue(ColumnSpacingProperty);
			set => SetValue(ColumnSpacingProperty, value);
		}

		public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);

		public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);

		public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);

		public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);

		public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);

		public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);

		public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);

		public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

		sealed class GridChildren : IGridList<View>
		{
			readonly Grid grid;

			public GridChildren(Grid grid)
			{
				this.grid = grid;
			}

			IList<View> Inner => grid.InternalChildren;

			public View this[int index]
			{
				get => Inner[index];
				set => Inner[index] = value;
			}

			public int Count => Inner.Count;
			public bool IsReadOnly => false;

			public void Add(View view, int left, int top)
			{
				if (left < 0)
					throw new ArgumentOutOfRangeException(nameof(left));
				if (top < 0)
					throw new ArgumentOutOfRangeException(nameof(top));
				Add(view, left, left + 1, top, top + 1);
			}

			public void Add(View view, int left, int right, int top, int bottom)
			{
				if (right <= left)
					throw new ArgumentOutOfRangeException(nameof(right));
				if (bottom <= top)
					throw new ArgumentOutOfRangeException(nameof(bottom));
				SetRow(view, top);
				SetRowSpan(view, bottom - top);
				SetColumn(view, left);
				SetColumnSpan(view, right - left);
				Inner.Add(view);
			}

			public void AddHorizontal(View view)
			{
				int column = 0;
				foreach (var child in Inner)
					column = Math.Max(column, GetColumn(child) + GetColumnSpan(child));
				Add(view, column, 0);
			}

			public void AddVertical(View view)
			{
				int row = 0;
				foreach (var child in Inner)
					row = Math.Max(row, GetRow(child) + GetRowSpan(child));
				Add(view, 0, row);
			}

			public void Add(View item) => Inner.Add(item);

			public void Clear() => Inner.Clear();

			public bool Contains(View item) => Inner.Contains(item);

			public void CopyTo(View[] array, int arrayIndex) => Inner.CopyTo(array, arrayIndex);

			public int IndexOf(View item) => Inner.IndexOf(item);

			public void Insert(int index, View item) => Inner.Insert(index, item);

			public bool Remove(View item) => Inner.Remove(item);

			public void RemoveAt(int index) => Inner.RemoveAt(index);

			public IEnumerator<View> GetEnumerator() => Inner.GetEnumerator();

			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		}
	}
}

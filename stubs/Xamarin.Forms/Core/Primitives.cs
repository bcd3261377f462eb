// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Thickness, LayoutOptions, GridLength, Keyboard, Easing and the enums the app uses.
using System;

namespace Xamarin.Forms
{
	public struct Thickness : IEquatable<Thickness>
	{
		public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
		{
		}

		public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
		{
		}

		public Thickness(double left, double top, double right, double bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }
		public double HorizontalThickness => Left + Right;
		public double VerticalThickness => Top + Bottom;

		public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

		public static bool operator ==(Thickness left, Thickness right) => left.Equals(right);

		public static bool operator !=(Thickness left, Thickness right) => !left.Equals(right);

		public bool Equals(Thickness other) => Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;

		public override bool Equals(object obj) => obj is Thickness other && Equals(other);

		public override int GetHashCode() => (Left, Top, Right, Bottom).GetHashCode();

		public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
	}

	public enum LayoutAlignment
	{
		Start,
		Center,
		End,
		Fill,
	}

	public struct LayoutOptions : IEquatable<LayoutOptions>
	{
		public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
		public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
		public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
		public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
		public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
		public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
		public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
		public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

		public LayoutOptions(LayoutAlignment alignment, bool expands)
		{
			Alignment = alignment;
			Expands = expands;
		}

		public LayoutAlignment Alignment { get; set; }
		public bool Expands { get; set; }

		public bool Equals(LayoutOptions other) => Alignment == other.Alignment && Expands == other.Expands;

		public override bool Equals(object obj) => obj is LayoutOptions other && Equals(other);

		public override int GetHashCode() => (Alignment, Expands).GetHashCode();

		public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
	}

	public enum GridUnitType
	{
		Absolute,
		Star,
		Auto,
	}

	public struct GridLength : IEquatable<GridLength>
	{
		public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
		public static GridLength Star => new GridLength(1, GridUnitType.Star);

		public GridLength(double value) : this(value, GridUnitType.Absolute)
		{
		}

		public GridLength(double value, GridUnitType type)
		{
			if (value < 0 || double.IsNaN(value))
				throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
			Value = value;
			GridUnitType = type;
		}

		public double Value { get; }
		public GridUnitType GridUnitType { get; }
		public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
		public bool IsAuto => GridUnitType == GridUnitType.Auto;
		public bool IsStar => GridUnitType == GridUnitType.Star;

		public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

		public bool Equals(GridLength other) => Value == other.Value && GridUnitType == other.GridUnitType;

		public override bool Equals(object obj) => obj is GridLength other && Equals(other);

		public override int GetHashCode() => (Value, GridUnitType).GetHashCode();

		public override string ToString() => GridUnitType == GridUnitType.Auto ? "Auto" : GridUnitType == GridUnitType.Star ? Value + "*" : Value.ToString();
	}

	public class Keyboard
	{
		internal Keyboard(string name)
		{
			Name = name;
		}

		internal string Name { get; }

		public static Keyboard Default { get; } = new Keyboard(nameof(Default));
		public static Keyboard Plain { get; } = new Keyboard(nameof(Plain));
		public static Keyboard Chat { get; } = new Keyboard(nameof(Chat));
		public static Keyboard Email { get; } = new Keyboard(nameof(Email));
		public static Keyboard Numeric { get; } = new Keyboard(nameof(Numeric));
		public static Keyboard Telephone { get; } = new Keyboard(nameof(Telephone));
		public static Keyboard Text { get; } = new Keyboard(nameof(Text));
		public static Keyboard Url { get; } = new Keyboard(nameof(Url));

		public override string ToString() => Name;
	}

	public class Easing
	{
		readonly Func<double, double> easingFunc;

		public Easing(Func<double, double> easingFunc)
		{
			this.easingFunc = easingFunc ?? throw new ArgumentNullException(nameof(easingFunc));
		}

		public static readonly Easing Linear = new Easing(x => x);
		public static readonly Easing SinIn = new Easing(x => 1 - Math.Cos(x * Math.PI / 2));
		public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI / 2));
		public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2 + 0.5);
		public static readonly Easing CubicIn = new Easing(x => x * x * x);
		public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1, 3) + 1);

		public double Ease(double v) => easingFunc(v);

		public static implicit operator Easing(Func<double, double> func) => func == null ? null : new Easing(func);
	}

	public enum Aspect
	{
		AspectFit,
		AspectFill,
		Fill,
	}

	public enum FlowDirection
	{
		MatchParent,
		LeftToRight,
		RightToLeft,
	}

	[Flags]
	public enum FontAttributes
	{
		None = 0,
		Bold = 1,
	}

	public enum NamedSize
	{
		Micro,
		Small,
		Medium,
		Large,
		Body,
		Header,
		Title,
		Subtitle,
		Caption,
	}

	public enum ReturnType
	{
		Default,
		Done,
		Next,
	}

	public enum ScrollToPosition
	{
		MakeVisible,
		Start,
		Center,
		End,
	}

	public enum ScrollBarVisibility
	{
		Default,
	}

	public enum ScrollOrientation
	{
		Vertical,
	}

	public enum StackOrientation
	{
		Vertical,
		Horizontal,
	}

	public enum TextAlignment
	{
		Start,
		Center,
		End,
	}

	[Flags]
	public enum TextDecorations
	{
		None = 0,
		Underline = 1,
	}

	public enum LineBreakMode
	{
		WordWrap,
	}
}

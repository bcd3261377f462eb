// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the Color struct with its named colours and hex parsing.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
	public struct Color : IEquatable<Color>
	{
		readonly bool isDefault;

		Color(double r, double g, double b, double a, bool isDefault)
		{
			R = isDefault ? r : Clamp(r);
			G = isDefault ? g : Clamp(g);
			B = isDefault ? b : Clamp(b);
			A = isDefault ? a : Clamp(a);
			this.isDefault = isDefault;
		}

		public Color(double r, double g, double b, double a) : this(r, g, b, a, false)
		{
		}

		public Color(double r, double g, double b) : this(r, g, b, 1, false)
		{
		}

		public Color(double value) : this(value, value, value, 1, false)
		{
		}

		public double R { get; }
		public double G { get; }
		public double B { get; }
		public double A { get; }
		public bool IsDefault => isDefault;

		public static Color Default => new Color(-1, -1, -1, -1, true);

		public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
		public static readonly Color Black = FromRgb(0, 0, 0);
		public static readonly Color Blue = FromRgb(0, 0, 255);
		public static readonly Color DarkBlue = FromRgb(0, 0, 139);
		public static readonly Color DarkGray = FromRgb(169, 169, 169);
		public static readonly Color DarkGreen = FromRgb(0, 100, 0);
		public static readonly Color DarkRed = FromRgb(139, 0, 0);
		public static readonly Color Gold = FromRgb(255, 215, 0);
		public static readonly Color Gray = FromRgb(128, 128, 128);
		public static readonly Color Green = FromRgb(0, 128, 0);
		public static readonly Color IndianRed = FromRgb(205, 92, 92);
		public static readonly Color LightBlue = FromRgb(173, 216, 230);
		public static readonly Color LightGray = FromRgb(211, 211, 211);
		public static readonly Color LightGreen = FromRgb(144, 238, 144);
		public static readonly Color LightYellow = FromRgb(255, 255, 224);
		public static readonly Color Orange = FromRgb(255, 165, 0);
		public static readonly Color Red = FromRgb(255, 0, 0);
		public static readonly Color Silver = FromRgb(192, 192, 192);
		public static readonly Color SteelBlue = FromRgb(70, 130, 180);
		public static readonly Color White = FromRgb(255, 255, 255);
		public static readonly Color WhiteSmoke = FromRgb(245, 245, 245);
		public static readonly Color Yellow = FromRgb(255, 255, 0);

		public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

		public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);

		public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255d, g / 255d, b / 255d, a / 255d);

		public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

		public static Color FromHex(string hex)
		{
			if (hex == null)
				return Default;
			hex = hex.Trim();
			if (hex.StartsWith("#", StringComparison.Ordinal))
				hex = hex.Substring(1);
			if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
				return Default;
			switch (hex.Length)
			{
				case 3:
					return FromRgb((int)((v >> 8) & 0xF) * 17, (int)((v >> 4) & 0xF) * 17, (int)(v & 0xF) * 17);
				case 4:
					return FromRgba((int)((v >> 8) & 0xF) * 17, (int)((v >> 4) & 0xF) * 17, (int)(v & 0xF) * 17, (int)((v >> 12) & 0xF) * 17);
				case 6:
					return FromRgb((int)((v >> 16) & 0xFF), (int)((v >> 8) & 0xFF), (int)(v & 0xFF));
				case 8:
					return FromRgba((int)((v >> 16) & 0xFF), (int)((v >> 8) & 0xFF), (int)(v & 0xFF), (int)((v >> 24) & 0xFF));
				default:
					return Default;
			}
		}

		public string ToHex()
		{
			return "#" + ToByte(A).ToString("X2") + ToByte(R).ToString("X2") + ToByte(G).ToString("X2") + ToByte(B).ToString("X2");
		}

		public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);

		public Color WithAlpha(double alpha) => new Color(R, G, B, alpha);

		public static implicit operator Color(System.Drawing.Color color)
		{
			if (color.IsEmpty)
				return Default;
			return FromRgba(color.R, color.G, color.B, color.A);
		}

		public static implicit operator System.Drawing.Color(Color color)
		{
			if (color.IsDefault)
				return System.Drawing.Color.Empty;
			return System.Drawing.Color.FromArgb(ToByte(color.A), ToByte(color.R), ToByte(color.G), ToByte(color.B));
		}

		public static bool operator ==(Color color1, Color color2) => color1.Equals(color2);

		public static bool operator !=(Color color1, Color color2) => !color1.Equals(color2);

		public bool Equals(Color other)
		{
			if (isDefault || other.isDefault)
				return isDefault == other.isDefault;
			return R == other.R && G == other.G && B == other.B && A == other.A;
		}

		public override bool Equals(object obj) => obj is Color other && Equals(other);

		public override int GetHashCode() => isDefault ? -1 : (R, G, B, A).GetHashCode();

		public override string ToString()
		{
			if (isDefault)
				return "[Color: Default]";
			return ToName();
		}

		string ToName()
		{
			foreach (var field in typeof(Color).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
				if (field.FieldType == typeof(Color) && Equals((Color)field.GetValue(null)))
					return field.Name;
			return ToHex();
		}

		static double Clamp(double value) => value < 0 ? 0 : value > 1 ? 1 : value;

		static int ToByte(double value) => (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
	}
}

// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): conversion of strings and bound values to property types (the XAML type converters).
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Internals
{
	public static class ValueConverters
	{
		static readonly char[] Separators = { ',', ' ' };

		public static object Convert(object value, Type targetType) => Convert(value, targetType, null);

		public static object Convert(object value, Type targetType, ICustomAttributeProvider member)
		{
			if (targetType == null)
				throw new ArgumentNullException(nameof(targetType));
			if (value == null || targetType.IsInstanceOfType(value))
				return value;

			var memberConverter = member?.GetCustomAttributes(typeof(System.ComponentModel.TypeConverterAttribute), true)
				.OfType<System.ComponentModel.TypeConverterAttribute>().FirstOrDefault();
			if (memberConverter != null && TryTypeConverter(memberConverter, value, targetType, out object converted))
				return converted;

			var underlying = Nullable.GetUnderlyingType(targetType);
			if (underlying != null)
			{
				if (value is string empty && string.IsNullOrWhiteSpace(empty))
					return null;
				return Convert(value, underlying, null);
			}

			var typeConverter = targetType.GetCustomAttribute<System.ComponentModel.TypeConverterAttribute>(true);
			if (typeConverter != null && TryTypeConverter(typeConverter, value, targetType, out converted))
				return converted;

			if (targetType == typeof(string))
				return value.ToString();

			if (value is string text)
				return FromString(text.Trim(), targetType);

			if (TryImplicit(value, targetType, out converted))
				return converted;

			if (targetType.IsEnum)
			{
				if (value is IConvertible)
					return Enum.ToObject(targetType, System.Convert.ChangeType(value, Enum.GetUnderlyingType(targetType), CultureInfo.InvariantCulture));
			}

			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(targetType))
				return System.Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);

			if (targetType == typeof(Thickness) && IsNumber(value))
				return new Thickness(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
			if (targetType == typeof(GridLength) && IsNumber(value))
				return new GridLength(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
			if (targetType == typeof(ImageSource) && value is Uri uri)
				return ImageSource.FromUri(uri);

			return FromString(value.ToString().Trim(), targetType);
		}

		static object FromString(string text, Type targetType)
		{
			if (targetType == typeof(object))
				return text;
			if (targetType == typeof(bool))
				return bool.Parse(text);
			if (targetType == typeof(double))
				return double.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
			if (targetType == typeof(float))
				return float.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
			if (targetType == typeof(int))
				return (int)double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
			if (targetType == typeof(long))
				return long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
			if (targetType == typeof(decimal))
				return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
			if (targetType == typeof(uint))
				return uint.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
			if (targetType == typeof(char))
				return text.Length > 0 ? text[0] : '\0';
			if (targetType.IsEnum)
				return ParseEnum(text, targetType);
			if (targetType == typeof(Color))
				return ParseColor(text);
			if (targetType == typeof(Thickness))
				return ParseThickness(text);
			if (targetType == typeof(LayoutOptions))
				return ParseStatic(text, typeof(LayoutOptions));
			if (targetType == typeof(GridLength))
				return ParseGridLength(text);
			if (targetType == typeof(Keyboard))
				return ParseStatic(text, typeof(Keyboard));
			if (targetType == typeof(Easing))
				return ParseStatic(text, typeof(Easing));
			if (targetType == typeof(ImageSource))
				return (ImageSource)text;
			if (targetType == typeof(WebViewSource))
				return (WebViewSource)text;
			if (targetType == typeof(TimeSpan))
			{
				if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double days))
					return TimeSpan.FromDays(days);
				return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
			}
			if (targetType == typeof(DateTime))
				return DateTime.Parse(text, CultureInfo.InvariantCulture);
			if (targetType == typeof(Uri))
				return new Uri(text, UriKind.RelativeOrAbsolute);
			if (targetType == typeof(Type))
				return Type.GetType(text, true);
			if (TryImplicit(text, targetType, out object converted))
				return converted;
			var parse = targetType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
			if (parse != null && parse.ReturnType == targetType)
				return parse.Invoke(null, new object[] { text });
			throw new InvalidCastException($"Cannot convert \"{text}\" into {targetType}");
		}

		static object ParseEnum(string text, Type enumType)
		{
			if (text.Contains(","))
			{
				long flags = 0;
				foreach (var part in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					flags |= System.Convert.ToInt64(Enum.Parse(enumType, part.Trim(), true), CultureInfo.InvariantCulture);
				return Enum.ToObject(enumType, flags);
			}
			return Enum.Parse(enumType, text, true);
		}

		static Color ParseColor(string text)
		{
			if (text.StartsWith("#", StringComparison.Ordinal))
			{
				var color = Color.FromHex(text);
				if (color.IsDefault)
					throw new InvalidCastException($"Cannot convert \"{text}\" into Xamarin.Forms.Color");
				return color;
			}
			if (text.StartsWith("Color.", StringComparison.Ordinal))
				text = text.Substring(6);
			if (string.Equals(text, "Default", StringComparison.OrdinalIgnoreCase))
				return Color.Default;
			var field = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(f => f.FieldType == typeof(Color) && string.Equals(f.Name, text, StringComparison.OrdinalIgnoreCase));
			if (field != null)
				return (Color)field.GetValue(null);
			var known = System.Drawing.Color.FromName(text);
			if (known.ToArgb() != 0)
				return known;
			throw new InvalidCastException($"Cannot convert \"{text}\" into Xamarin.Forms.Color");
		}

		static Thickness ParseThickness(string text)
		{
			var parts = text.Split(Separators, StringSplitOptions.RemoveEmptyEntries)
				.Select(p => double.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
			switch (parts.Length)
			{
				case 1:
					return new Thickness(parts[0]);
				case 2:
					return new Thickness(parts[0], parts[1]);
				case 4:
					return new Thickness(parts[0], parts[1], parts[2], parts[3]);
				default:
					throw new InvalidCastException($"Cannot convert \"{text}\" into Xamarin.Forms.Thickness");
			}
		}

		static GridLength ParseGridLength(string text)
		{
			if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase))
				return GridLength.Auto;
			if (text.EndsWith("*", StringComparison.Ordinal))
			{
				string number = text.Substring(0, text.Length - 1).Trim();
				double value = number.Length == 0 ? 1 : double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
				return new GridLength(value, GridUnitType.Star);
			}
			return new GridLength(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
		}

		static object ParseStatic(string text, Type type)
		{
			string name = text.StartsWith(type.Name + ".", StringComparison.Ordinal) ? text.Substring(type.Name.Length + 1) : text;
			var field = type.GetFields(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(f => f.FieldType == type && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
			if (field != null)
				return field.GetValue(null);
			var prop = type.GetProperties(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(p => p.PropertyType == type && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
			if (prop != null)
				return prop.GetValue(null);
			throw new InvalidCastException($"Cannot convert \"{text}\" into {type}");
		}

		static bool TryTypeConverter(System.ComponentModel.TypeConverterAttribute attribute, object value, Type targetType, out object converted)
		{
			converted = null;
			var converterType = Type.GetType(attribute.ConverterTypeName, false);
			if (converterType == null)
				return false;
			var converter = Activator.CreateInstance(converterType);
			if (converter is System.ComponentModel.TypeConverter componentConverter)
			{
				if (!componentConverter.CanConvertFrom(value.GetType()) && !(value is string))
					return false;
				converted = value is string text ? componentConverter.ConvertFromInvariantString(text) : componentConverter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
				return true;
			}
			var method = converterType.GetMethod("ConvertFromInvariantString", new[] { typeof(string) });
			if (method == null)
				return false;
			converted = method.Invoke(converter, new object[] { value.ToString() });
			return true;
		}

		static bool TryImplicit(object value, Type targetType, out object converted)
		{
			converted = null;
			var sourceType = value.GetType();
			foreach (var type in new[] { targetType, sourceType })
				foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
				{
					if ((method.Name != "op_Implicit" && method.Name != "op_Explicit") || method.ReturnType != targetType)
						continue;
					var parameters = method.GetParameters();
					if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(sourceType))
					{
						converted = method.Invoke(null, new[] { value });
						return true;
					}
				}
			return false;
		}

		static bool IsNumber(object value) => value is double || value is float || value is int || value is long || value is decimal || value is short;
	}
}

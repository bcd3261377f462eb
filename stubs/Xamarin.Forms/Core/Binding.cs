// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): BindingBase, Binding and the value converter interface.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
	public interface IValueConverter
	{
		object Convert(object value, Type targetType, object parameter, CultureInfo culture);
	}

	public abstract class BindingBase
	{
		internal BindingBase()
		{
		}

		public BindingMode Mode { get; set; } = BindingMode.Default;
		public string StringFormat { get; set; }
		public object FallbackValue { get; set; }
		public object TargetNullValue { get; set; }

		internal object ApplyStringFormat(object value)
		{
			string format = StringFormat;
			if (format == null)
				return value;
			if (format.StartsWith("{}", StringComparison.Ordinal))
				format = format.Substring(2);
			try
			{
				return string.Format(CultureInfo.CurrentCulture, format, value);
			}
			catch (FormatException)
			{
				return value;
			}
		}
	}

	public sealed class Binding : BindingBase
	{
		public const string SelfPath = ".";

		public Binding()
		{
		}

		public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
			string stringFormat = null, object source = null)
		{
			Path = path;
			Mode = mode;
			Converter = converter;
			ConverterParameter = converterParameter;
			StringFormat = stringFormat;
			Source = source;
		}

		public string Path { get; set; } = SelfPath;
		public object Source { get; set; }
		public IValueConverter Converter { get; set; }
		public object ConverterParameter { get; set; }
	}
}

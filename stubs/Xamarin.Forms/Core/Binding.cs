// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): BindingBase and Binding.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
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

		public Binding(string path, BindingMode mode = BindingMode.Default, string stringFormat = null, object source = null)
		{
			Path = path;
			Mode = mode;
			StringFormat = stringFormat;
			Source = source;
		}

		public string Path { get; set; } = SelfPath;
		public object Source { get; set; }
	}
}

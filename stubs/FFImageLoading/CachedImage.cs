// Stand-in for Xamarin.FFImageLoading.Forms: CachedImage keeps its source and options; there is no screen to draw on.
using System;
using System.ComponentModel;
using System.Globalization;
using FFImageLoading.Cache;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
	public class CachedImage : View
	{
		public static readonly BindableProperty SourceProperty =
			BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null);
		public static readonly BindableProperty AspectProperty =
			BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);
		public static readonly BindableProperty LoadingPlaceholderProperty =
			BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);
		public static readonly BindableProperty ErrorPlaceholderProperty =
			BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);
		public static readonly BindableProperty CacheDurationProperty =
			BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage), null);
		public static readonly BindableProperty DownsampleToViewSizeProperty =
			BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

		[TypeConverter(typeof(ImageSourceConverter))]
		public ImageSource Source
		{
			get => (ImageSource)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		public Aspect Aspect
		{
			get => (Aspect)GetValue(AspectProperty);
			set => SetValue(AspectProperty, value);
		}

		[TypeConverter(typeof(ImageSourceConverter))]
		public ImageSource LoadingPlaceholder
		{
			get => (ImageSource)GetValue(LoadingPlaceholderProperty);
			set => SetValue(LoadingPlaceholderProperty, value);
		}

		[TypeConverter(typeof(ImageSourceConverter))]
		public ImageSource ErrorPlaceholder
		{
			get => (ImageSource)GetValue(ErrorPlaceholderProperty);
			set => SetValue(ErrorPlaceholderProperty, value);
		}

		public TimeSpan? CacheDuration
		{
			get => (TimeSpan?)GetValue(CacheDurationProperty);
			set => SetValue(CacheDurationProperty, value);
		}

		public bool DownsampleToViewSize
		{
			get => (bool)GetValue(DownsampleToViewSizeProperty);
			set => SetValue(DownsampleToViewSizeProperty, value);
		}

		public CacheType? CacheType { get; set; }
		public bool? BitmapOptimizations { get; set; }
		public bool? FadeAnimationEnabled { get; set; }
		public int? LoadingDelay { get; set; }
		public int RetryCount { get; set; }
		public int RetryDelay { get; set; }
	}

	public class ImageSourceConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var text = (value as string)?.Trim();
			if (string.IsNullOrEmpty(text)) return null;
			if (Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
				return ImageSource.FromUri(uri);
			return ImageSource.FromFile(text);
		}
	}
}

namespace FFImageLoading.Cache
{
	public enum CacheType { Memory }
}

namespace FFImageLoading.Work
{
	internal static class WorkNamespace { }
}

namespace FFImageLoading.Config
{
	internal static class ConfigNamespace { }
}

namespace FFImageLoading.Svg.Forms
{
	internal static class SvgFormsNamespace { }
}

namespace FFImageLoading.Transformations
{
	internal static class TransformationsNamespace { }
}

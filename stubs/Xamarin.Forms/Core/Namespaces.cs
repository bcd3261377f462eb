// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): one type in each namespace the app imports without using it.
namespace Xamarin.Forms.PlatformConfiguration
{
	public interface IConfigPlatform
	{
	}
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
	public enum WindowSoftInputModeAdjust
	{
		Pan,
		Resize,
		Unspecified,
	}
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
	public enum UIModalPresentationStyle
	{
		FullScreen,
		FormSheet,
		Automatic,
		OverFullScreen,
		PageSheet,
	}
}

namespace Xamarin.Forms.PlatformConfiguration.WindowsSpecific
{
	public enum ToolbarPlacement
	{
		Default,
		Top,
		Bottom,
	}
}

namespace Xamarin.Forms.Shapes
{
	public enum PenLineCap
	{
		Flat,
		Square,
		Round,
	}
}

namespace Xamarin.Forms.StyleSheets
{
	public sealed class StyleSheet
	{
		StyleSheet()
		{
		}
	}
}

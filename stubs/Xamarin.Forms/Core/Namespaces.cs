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
	}
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
	public enum UIModalPresentationStyle
	{
	}
}

namespace Xamarin.Forms.PlatformConfiguration.WindowsSpecific
{
	public enum ToolbarPlacement
	{
	}
}

namespace Xamarin.Forms.Shapes
{
	public enum PenLineCap
	{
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

// Stand-in for Rg.Plugins.Popup: the library's Android initialisation, which keeps the head's Context.
using Android.Content;

namespace Rg.Plugins.Popup
{
	public static class Popup
	{
		public static Context Context { get; private set; }

		public static void Init(Context context) { Context = context; }
	}
}

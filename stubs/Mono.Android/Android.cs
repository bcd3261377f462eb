// Stand-in for Mono.Android (Xamarin.Android): the Context a head hands to libraries, and the resource id fix-up of generated Resource classes.
namespace Android.Content
{
	public class Context
	{
		public Context(string packageName) { PackageName = packageName; }

		public string PackageName { get; }
	}
}

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		public static bool IdsUpdated { get; private set; }

		public static void UpdateIdValues() { IdsUpdated = true; }
	}
}

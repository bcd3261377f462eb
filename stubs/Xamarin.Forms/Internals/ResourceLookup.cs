// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): resource lookup from an element up its parents to the application.
namespace Xamarin.Forms.Internals
{
	internal static class ResourceLookup
	{
		public static bool TryFind(Element start, string key, out object value)
		{
			for (var element = start; element != null; element = element.Parent)
			{
				if (element is VisualElement visual && visual.ResourcesIfCreated != null && visual.ResourcesIfCreated.TryGetValue(key, out value))
					return true;
				if (element is Application application && application.ResourcesIfCreated != null && application.ResourcesIfCreated.TryGetValue(key, out value))
					return true;
			}
			var current = Application.Current;
			if (current?.ResourcesIfCreated != null && current.ResourcesIfCreated.TryGetValue(key, out value))
				return true;
			value = null;
			return false;
		}
	}
}

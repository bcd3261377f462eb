#pragma warning disable 1591

namespace MELVOTIX.Droid {
	
	
	/// <summary>
	/// Auto-generated class containing references to app resources. Do not edit this class manually.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}

// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Application (current instance, main page, resources, start/sleep/resume).
using System.Collections.Generic;

namespace Xamarin.Forms
{
	public class Application : Element
	{
		ResourceDictionary resources;

		public Application()
		{
			Current = this;
			PageStack.Reset();
		}

		public static Application Current { get; set; }

		public Page MainPage
		{
			get => PageStack.MainPage;
			set => PageStack.SetMainPage(this, value);
		}

		public ResourceDictionary Resources
		{
			get => resources ?? (resources = new ResourceDictionary());
			set => resources = value;
		}

		internal ResourceDictionary ResourcesIfCreated => resources;

		public void SendStart() => OnStart();

		public void SendSleep() => OnSleep();

		public void SendResume() => OnResume();

		protected virtual void OnStart()
		{
		}

		protected virtual void OnSleep()
		{
		}

		protected virtual void OnResume()
		{
		}

		internal override IEnumerable<Element> ChildrenForTree => new Element[] { MainPage };
	}
}

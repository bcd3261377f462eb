// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): ContentPropertyAttribute, naming the property a XAML element's children fill.
using System;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class ContentPropertyAttribute : Attribute
	{
		public ContentPropertyAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}

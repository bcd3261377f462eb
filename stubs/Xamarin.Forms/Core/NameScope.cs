// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): name scopes (x:Name) and FindByName.
using System;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
	public interface INameScope
	{
		object FindByName(string name);
		void RegisterName(string name, object scopedElement);
		void UnregisterName(string name);
	}

	public class NameScope : INameScope
	{
		public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

		readonly Dictionary<string, object> names = new Dictionary<string, object>();

		public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

		public static void SetNameScope(BindableObject bindable, INameScope value)
		{
			if (bindable.GetValue(NameScopeProperty) == null)
				bindable.SetValue(NameScopeProperty, value);
		}

		public object FindByName(string name) => names.TryGetValue(name, out object value) ? value : null;

		public void RegisterName(string name, object scopedElement)
		{
			if (names.ContainsKey(name))
				throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope", nameof(name));
			names[name] = scopedElement;
		}

		public void UnregisterName(string name) => names.Remove(name);
	}
}

namespace Xamarin.Forms
{
	public static class NameScopeExtensions
	{
		public static T FindByName<T>(this Element element, string name)
		{
			for (var current = element; current != null; current = current.Parent)
			{
				var scope = NameScope.GetNameScope(current);
				if (scope != null)
					return (T)scope.FindByName(name);
			}
			throw new InvalidOperationException("this element is not in a namescope");
		}
	}
}

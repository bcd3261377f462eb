// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): ElementTemplate and DataTemplate.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
	public class ElementTemplate
	{
		internal ElementTemplate()
		{
		}

		internal ElementTemplate(Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));
			LoadTemplate = () => Activator.CreateInstance(type);
		}

		internal ElementTemplate(Func<object> loadTemplate)
		{
			LoadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
		}

		public Func<object> LoadTemplate { get; set; }

		public object CreateContent()
		{
			if (LoadTemplate == null)
				throw new InvalidOperationException("LoadTemplate should not be null");
			return LoadTemplate();
		}
	}

	public class DataTemplate : ElementTemplate
	{
		public DataTemplate()
		{
		}

		public DataTemplate(Type type) : base(type)
		{
		}

		public DataTemplate(Func<object> loadTemplate) : base(loadTemplate)
		{
		}

		public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
		public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();

		public void SetBinding(BindableProperty property, BindingBase binding)
		{
			Values.Remove(property);
			Bindings[property] = binding;
		}

		public void SetValue(BindableProperty property, object value)
		{
			Bindings.Remove(property);
			Values[property] = value;
		}

		internal object CreateContentWithValues()
		{
			var content = CreateContent();
			if (content is BindableObject bindable)
			{
				foreach (var pair in Values)
					bindable.SetValue(pair.Key, pair.Value);
				foreach (var pair in Bindings)
					bindable.SetBinding(pair.Key, pair.Value);
			}
			return content;
		}
	}
}

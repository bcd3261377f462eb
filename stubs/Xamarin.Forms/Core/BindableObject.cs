// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): BindableObject value store, bindings and BindingContext inheritance.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
	public abstract class BindableObject : INotifyPropertyChanged
	{
		sealed class Slot
		{
			public object Value;
			public bool IsSet;
			public BindingExpression Binding;
		}

		public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
			typeof(BindableObject), null, propertyChanged: (bindable, oldValue, newValue) => bindable.BindingContextChangedCore());

		readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();
		object inheritedBindingContext;
		bool bindingContextSetLocally;

		public event PropertyChangedEventHandler PropertyChanged;
		public event PropertyChangingEventHandler PropertyChanging;
		public event EventHandler BindingContextChanged;

		public object BindingContext
		{
			get => GetValue(BindingContextProperty);
			set => SetValue(BindingContextProperty, value);
		}

		internal object InheritedBindingContext => inheritedBindingContext;

		public object GetValue(BindableProperty property)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));
			var slot = GetSlot(property, false);
			if (slot != null && slot.IsSet)
				return slot.Value;
			if (property.DefaultValueCreator != null)
			{
				slot = GetSlot(property, true);
				slot.Value = property.DefaultValueCreator(this);
				slot.IsSet = true;
				return slot.Value;
			}
			return property.DefaultValue;
		}

		public void SetValue(BindableProperty property, object value)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));
			if (property.IsReadOnly)
				throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
			SetValueCore(property, value, false);
		}

		public void SetValue(BindablePropertyKey propertyKey, object value)
		{
			if (propertyKey == null)
				throw new ArgumentNullException(nameof(propertyKey));
			SetValueCore(propertyKey.BindableProperty, value, false);
		}

		public void ClearValue(BindableProperty property)
		{
			var slot = GetSlot(property, false);
			if (slot == null || !slot.IsSet)
				return;
			object oldValue = slot.Value;
			slot.IsSet = false;
			slot.Value = null;
			if (property == BindingContextProperty)
			{
				bindingContextSetLocally = false;
				SetValueActual(property, inheritedBindingContext, oldValue);
				return;
			}
			object newValue = GetValue(property);
			if (!Equals(oldValue, newValue))
				RaiseChanged(property, oldValue, newValue);
		}

		public void ClearValue(BindablePropertyKey propertyKey) => ClearValue(propertyKey.BindableProperty);

		public bool IsSet(BindableProperty targetProperty)
		{
			var slot = GetSlot(targetProperty, false);
			return slot != null && slot.IsSet;
		}

		public void SetBinding(BindableProperty targetProperty, BindingBase binding)
		{
			if (targetProperty == null)
				throw new ArgumentNullException(nameof(targetProperty));
			if (binding == null)
				throw new ArgumentNullException(nameof(binding));
			var slot = GetSlot(targetProperty, true);
			slot.Binding?.Detach();
			var expression = new BindingExpression(this, targetProperty, binding);
			slot.Binding = expression;
			expression.Apply(ContextFor(targetProperty));
		}

		public void RemoveBinding(BindableProperty property)
		{
			var slot = GetSlot(property, false);
			if (slot?.Binding == null)
				return;
			slot.Binding.Detach();
			slot.Binding = null;
		}

		public static void SetInheritedBindingContext(BindableObject bindable, object value)
		{
			if (bindable == null)
				return;
			bindable.inheritedBindingContext = value;
			var slot = bindable.GetSlot(BindingContextProperty, false);
			if (slot?.Binding != null)
			{
				slot.Binding.Apply(value);
				return;
			}
			if (bindable.bindingContextSetLocally)
				return;
			object oldValue = bindable.GetValue(BindingContextProperty);
			bindable.SetValueActual(BindingContextProperty, value, oldValue);
		}

		protected void ApplyBindings()
		{
			foreach (var pair in slots.ToArray())
				if (pair.Value.Binding != null)
					pair.Value.Binding.Apply(ContextFor(pair.Key));
		}

		protected virtual void OnBindingContextChanged()
		{
			BindingContextChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
		{
			PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
		}

		protected void UnapplyBindings()
		{
			foreach (var slot in slots.Values)
				slot.Binding?.Detach();
		}

		internal BindingBase GetBinding(BindableProperty property) => GetSlot(property, false)?.Binding?.Binding;

		internal void SetValueFromBinding(BindableProperty property, object value)
		{
			if (value != null && !property.ReturnType.IsInstanceOfType(value))
			{
				try
				{
					value = Internals.ValueConverters.Convert(value, property.ReturnType);
				}
				catch (Exception)
				{
					return;
				}
			}
			if (value == null && property.ReturnType.IsValueType && Nullable.GetUnderlyingType(property.ReturnType) == null)
				value = property.DefaultValue;
			SetValueCore(property, value, true);
		}

		object ContextFor(BindableProperty property)
		{
			return property == BindingContextProperty ? inheritedBindingContext : BindingContext;
		}

		Slot GetSlot(BindableProperty property, bool create)
		{
			if (slots.TryGetValue(property, out var slot) || !create)
				return slot;
			slot = new Slot();
			slots.Add(property, slot);
			return slot;
		}

		void SetValueCore(BindableProperty property, object value, bool fromBinding)
		{
			if (value != null && !property.ReturnType.IsInstanceOfType(value))
				value = Internals.ValueConverters.Convert(value, property.ReturnType);
			if (value == null && property.ReturnType.IsValueType && Nullable.GetUnderlyingType(property.ReturnType) == null)
				throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
			if (property.ValidateValue != null && !property.ValidateValue(this, value))
				throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
			if (property.CoerceValue != null)
				value = property.CoerceValue(this, value);

			var slot = GetSlot(property, true);
			if (!fromBinding && slot.Binding != null)
			{
				var mode = slot.Binding.Mode;
				if (mode == BindingMode.OneWay || mode == BindingMode.OneTime)
				{
					slot.Binding.Detach();
					slot.Binding = null;
				}
			}
			if (property == BindingContextProperty && !fromBinding)
				bindingContextSetLocally = true;

			object oldValue = GetValue(property);
			SetValueActual(property, value, oldValue);
		}

		void SetValueActual(BindableProperty property, object value, object oldValue)
		{
			var slot = GetSlot(property, true);
			if (Equals(oldValue, value))
			{
				slot.Value = value;
				slot.IsSet = true;
				return;
			}
			property.PropertyChanging?.Invoke(this, oldValue, value);
			OnPropertyChanging(property.PropertyName);
			slot.Value = value;
			slot.IsSet = true;
			RaiseChanged(property, oldValue, value);
		}

		void RaiseChanged(BindableProperty property, object oldValue, object newValue)
		{
			OnPropertyChanged(property.PropertyName);
			property.PropertyChanged?.Invoke(this, oldValue, newValue);
		}

		void BindingContextChangedCore()
		{
			foreach (var pair in slots.ToArray())
				if (pair.Key != BindingContextProperty && pair.Value.Binding != null)
					pair.Value.Binding.Apply(BindingContext);
			OnBindingContextChanged();
		}
	}

	public static class BindableObjectExtensions
	{
		public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
			string stringFormat = null)
		{
			if (self == null)
				throw new ArgumentNullException(nameof(self));
			self.SetBinding(targetProperty, new Binding(path, mode, stringFormat));
		}
	}
}

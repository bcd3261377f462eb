// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the live link between a binding, its source path and the target property.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	internal sealed class BindingExpression
	{
		readonly BindableObject target;
		readonly BindableProperty property;
		readonly List<PathObserver> observers = new List<PathObserver>();
		object context;
		bool detached;

		public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
		{
			this.target = target;
			this.property = property;
			Binding = binding;
			if (binding is Binding single)
				observers.Add(new PathObserver(single.Path, OnSourceChanged));
			else if (binding is MultiBinding multi)
				foreach (var child in multi.Bindings)
					observers.Add(new PathObserver((child as Binding)?.Path, OnSourceChanged));
		}

		public BindingBase Binding { get; }

		public BindingMode Mode => Binding.Mode == BindingMode.Default ? property.DefaultBindingMode : Binding.Mode;

		public void Apply(object newContext)
		{
			if (detached)
				return;
			context = newContext;
			if (Mode == BindingMode.OneWayToSource)
			{
				Evaluate(0, out _);
				UpdateSource(target.GetValue(property));
				return;
			}
			if (Binding is Binding single)
			{
				object source = single.Source ?? context;
				if (source == null)
				{
					observers[0].Detach();
					return;
				}
				object value = Evaluate(0, out bool resolved);
				if (!resolved)
				{
					target.SetValueFromBinding(property, Binding.FallbackValue ?? property.DefaultValue);
					return;
				}
				if (single.Converter != null)
					value = single.Converter.Convert(value, property.ReturnType, single.ConverterParameter, CultureInfo.CurrentUICulture);
				if (value == null && Binding.TargetNullValue != null)
					value = Binding.TargetNullValue;
				value = Binding.ApplyStringFormat(value);
				target.SetValueFromBinding(property, value);
			}
			else if (Binding is MultiBinding multi)
			{
				var values = new object[observers.Count];
				for (int i = 0; i < observers.Count; i++)
				{
					values[i] = Evaluate(i, out bool resolved);
					var child = multi.Bindings[i] as Binding;
					if (resolved && child?.Converter != null)
						values[i] = child.Converter.Convert(values[i], typeof(object), child.ConverterParameter, CultureInfo.CurrentUICulture);
					if (resolved && child != null)
						values[i] = child.ApplyStringFormat(values[i]);
				}
				object value;
				if (multi.Converter != null)
					value = multi.Converter.Convert(values, property.ReturnType, multi.ConverterParameter, CultureInfo.CurrentUICulture);
				else if (multi.StringFormat != null)
				{
					string format = multi.StringFormat.StartsWith("{}", StringComparison.Ordinal) ? multi.StringFormat.Substring(2) : multi.StringFormat;
					value = string.Format(CultureInfo.CurrentCulture, format, values);
				}
				else
					value = values.Length > 0 ? values[0] : null;
				target.SetValueFromBinding(property, value);
			}
		}

		public void UpdateSource(object value)
		{
			if (detached || !(Binding is Binding single))
				return;
			var mode = Mode;
			if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)
				return;
			if (single.Converter != null)
				value = single.Converter.ConvertBack(value, typeof(object), single.ConverterParameter, CultureInfo.CurrentUICulture);
			observers[0].SetLast(single.Source ?? context, value);
		}

		public void Detach()
		{
			detached = true;
			foreach (var observer in observers)
				observer.Detach();
		}

		object Evaluate(int index, out bool resolved)
		{
			object source = context;
			if (Binding is Binding single)
				source = single.Source ?? context;
			else if (Binding is MultiBinding multi && multi.Bindings[index] is Binding child)
				source = child.Source ?? context;
			return observers[index].Evaluate(source, out resolved);
		}

		void OnSourceChanged()
		{
			if (detached)
				return;
			if (UiLoop.IsRunning && !UiLoop.IsOnLoopThread)
				UiLoop.Post(() => Apply(context));
			else
				Apply(context);
		}
	}

	internal sealed class PathObserver
	{
		sealed class Part
		{
			public string Name;
			public string IndexKey;
			public bool IsIndexer => IndexKey != null;
		}

		readonly Part[] parts;
		readonly Action changed;
		readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> subscriptions =
			new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();

		public PathObserver(string path, Action changed)
		{
			this.changed = changed;
			parts = Parse(path);
		}

		public object Evaluate(object source, out bool resolved)
		{
			Detach();
			object current = source;
			resolved = true;
			for (int i = 0; i < parts.Length; i++)
			{
				if (current == null)
				{
					resolved = false;
					return null;
				}
				Subscribe(current, parts[i]);
				if (!TryGetPart(current, parts[i], out current))
				{
					resolved = false;
					return null;
				}
			}
			return current;
		}

		public void SetLast(object source, object value)
		{
			if (parts.Length == 0 || source == null)
				return;
			object current = source;
			for (int i = 0; i < parts.Length - 1; i++)
				if (current == null || !TryGetPart(current, parts[i], out current))
					return;
			if (current == null)
				return;
			var last = parts[parts.Length - 1];
			if (last.IsIndexer)
			{
				var indexer = FindIndexer(current.GetType(), out Type keyType);
				if (indexer != null && indexer.CanWrite)
					indexer.SetValue(current, ConvertForMember(value, indexer.PropertyType), new[] { ConvertKey(last.IndexKey, keyType) });
				return;
			}
			var prop = FindProperty(current.GetType(), last.Name);
			if (prop != null && prop.CanWrite)
			{
				prop.SetValue(current, ConvertForMember(value, prop.PropertyType));
				return;
			}
			var field = current.GetType().GetField(last.Name, BindingFlags.Public | BindingFlags.Instance);
			if (field != null)
				field.SetValue(current, ConvertForMember(value, field.FieldType));
		}

		public void Detach()
		{
			foreach (var (source, handler) in subscriptions)
				source.PropertyChanged -= handler;
			subscriptions.Clear();
		}

		void Subscribe(object current, Part part)
		{
			if (!(current is INotifyPropertyChanged notifier))
				return;
			PropertyChangedEventHandler handler = (sender, e) =>
			{
				string name = e.PropertyName;
				bool matches = string.IsNullOrEmpty(name) || (part.IsIndexer
					? name == "Item" || name == "Item[]" || name == "Item[" + part.IndexKey + "]"
					: name == part.Name);
				if (matches)
					changed();
			};
			notifier.PropertyChanged += handler;
			subscriptions.Add((notifier, handler));
		}

		static object ConvertForMember(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
				return value;
			return ValueConverters.Convert(value, type);
		}

		static bool TryGetPart(object current, Part part, out object value)
		{
			value = null;
			if (part.Name == null && !part.IsIndexer)
			{
				value = current;
				return true;
			}
			if (part.IsIndexer)
				return TryIndex(current, part.IndexKey, out value);

			var type = current.GetType();
			var prop = FindProperty(type, part.Name);
			if (prop != null)
			{
				value = prop.GetValue(current);
				return true;
			}
			var field = type.GetField(part.Name, BindingFlags.Public | BindingFlags.Instance);
			if (field != null)
			{
				value = field.GetValue(current);
				return true;
			}
			return TryDictionary(current, part.Name, out value);
		}

		static bool TryIndex(object current, string key, out object value)
		{
			value = null;
			var indexer = FindIndexer(current.GetType(), out Type keyType);
			if (indexer != null)
			{
				object typedKey;
				try
				{
					typedKey = ConvertKey(key, keyType);
				}
				catch (FormatException)
				{
					return false;
				}
				try
				{
					value = indexer.GetValue(current, new[] { typedKey });
					return true;
				}
				catch (TargetInvocationException e) when (e.InnerException is KeyNotFoundException || e.InnerException is ArgumentOutOfRangeException)
				{
					return false;
				}
			}
			if (current is IList list && int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index))
			{
				if (index < 0 || index >= list.Count)
					return false;
				value = list[index];
				return true;
			}
			return TryDictionary(current, key, out value);
		}

		static bool TryDictionary(object current, string key, out object value)
		{
			value = null;
			if (current is IDictionary dictionary)
			{
				if (!dictionary.Contains(key))
					return false;
				value = dictionary[key];
				return true;
			}
			foreach (var iface in current.GetType().GetInterfaces())
			{
				if (!iface.IsGenericType || iface.GetGenericTypeDefinition() != typeof(IDictionary<,>) || iface.GetGenericArguments()[0] != typeof(string))
					continue;
				var args = new object[] { key, null };
				bool found = (bool)iface.GetMethod("TryGetValue").Invoke(current, args);
				value = args[1];
				return found;
			}
			return false;
		}

		static PropertyInfo FindProperty(Type type, string name)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				var prop = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
					.FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
				if (prop != null)
					return prop;
			}
			if (type.IsInterface)
				foreach (var iface in type.GetInterfaces())
				{
					var prop = iface.GetProperty(name);
					if (prop != null && prop.GetIndexParameters().Length == 0)
						return prop;
				}
			return null;
		}

		static PropertyInfo FindIndexer(Type type, out Type keyType)
		{
			PropertyInfo best = null;
			keyType = null;
			foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				var parameters = prop.GetIndexParameters();
				if (parameters.Length != 1)
					continue;
				var parameterType = parameters[0].ParameterType;
				if (parameterType == typeof(string) || parameterType == typeof(object))
				{
					keyType = parameterType;
					return prop;
				}
				if (parameterType == typeof(int) && best == null)
				{
					best = prop;
					keyType = parameterType;
				}
			}
			return best;
		}

		static object ConvertKey(string key, Type keyType)
		{
			if (keyType == typeof(int))
				return int.Parse(key, NumberStyles.Integer, CultureInfo.InvariantCulture);
			return key;
		}

		static Part[] Parse(string path)
		{
			var result = new List<Part>();
			if (string.IsNullOrWhiteSpace(path))
				return result.ToArray();
			path = path.Trim();
			if (path == ".")
				return result.ToArray();
			foreach (var raw in SplitDots(path))
			{
				string segment = raw.Trim();
				if (segment.Length == 0)
					continue;
				int bracket = segment.IndexOf('[');
				if (bracket < 0)
				{
					result.Add(new Part { Name = segment });
					continue;
				}
				if (bracket > 0)
					result.Add(new Part { Name = segment.Substring(0, bracket).Trim() });
				while (bracket >= 0)
				{
					int end = segment.IndexOf(']', bracket);
					if (end < 0)
						throw new ArgumentException($"Invalid binding path \"{path}\"");
					result.Add(new Part { IndexKey = segment.Substring(bracket + 1, end - bracket - 1).Trim() });
					bracket = segment.IndexOf('[', end);
				}
			}
			return result.ToArray();
		}

		static IEnumerable<string> SplitDots(string path)
		{
			int depth = 0, start = 0;
			for (int i = 0; i < path.Length; i++)
			{
				char c = path[i];
				if (c == '[')
					depth++;
				else if (c == ']')
					depth--;
				else if (c == '.' && depth == 0)
				{
					yield return path.Substring(start, i - start);
					start = i + 1;
				}
			}
			yield return path.Substring(start);
		}
	}
}

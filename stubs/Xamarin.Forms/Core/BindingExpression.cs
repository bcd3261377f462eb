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
		readonly Binding binding;
		readonly PathObserver observer;
		object context;
		bool detached;

		public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
		{
			this.target = target;
			this.property = property;
			this.binding = (Binding)binding;
			observer = new PathObserver(this.binding.Path, OnSourceChanged);
		}

		public BindingBase Binding => binding;

		public BindingMode Mode => binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;

		public void Apply(object newContext)
		{
			if (detached)
				return;
			context = newContext;
			object source = binding.Source ?? context;
			if (source == null)
			{
				observer.Detach();
				return;
			}
			object value = observer.Evaluate(source, out bool resolved);
			if (!resolved)
			{
				target.SetValueFromBinding(property, binding.FallbackValue ?? property.DefaultValue);
				return;
			}
			if (value == null && binding.TargetNullValue != null)
				value = binding.TargetNullValue;
			value = binding.ApplyStringFormat(value);
			target.SetValueFromBinding(property, value);
		}

		public void Detach()
		{
			detached = true;
			observer.Detach();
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

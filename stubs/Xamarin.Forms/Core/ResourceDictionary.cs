// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): ResourceDictionary.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
	public class ResourceDictionary : IDictionary<string, object>
	{
		readonly Dictionary<string, object> inner = new Dictionary<string, object>();

		public ICollection<ResourceDictionary> MergedDictionaries { get; } = new Collection<ResourceDictionary>();

		public object this[string index]
		{
			get
			{
				if (TryGetValue(index, out object value))
					return value;
				throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
			}
			set => inner[index] = value;
		}

		public ICollection<string> Keys => inner.Keys;
		public ICollection<object> Values => inner.Values;
		public int Count => inner.Count;
		public bool IsReadOnly => false;

		public void Add(string key, object value)
		{
			if (inner.ContainsKey(key))
				throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
			inner.Add(key, value);
		}

		public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);

		public bool TryGetValue(string key, out object value)
		{
			if (inner.TryGetValue(key, out value))
				return true;
			foreach (var merged in MergedDictionaries)
				if (merged != null && merged.TryGetValue(key, out value))
					return true;
			value = null;
			return false;
		}

		public bool ContainsKey(string key) => TryGetValue(key, out _);

		public bool Remove(string key) => inner.Remove(key);

		public bool Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)inner).Remove(item);

		public void Clear() => inner.Clear();

		public bool Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)inner).Contains(item);

		public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)inner).CopyTo(array, arrayIndex);

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => inner.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

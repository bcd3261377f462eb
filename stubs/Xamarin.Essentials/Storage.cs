// Stand-in for Xamarin.Essentials: Preferences and SecureStorage, kept as key/value files in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	internal sealed class KeyValueFile
	{
		readonly string fileName;
		Dictionary<string, string> values;

		public KeyValueFile(string fileName) { this.fileName = fileName; }

		string FilePath => Path.Combine(EssentialsPlatform.DataFolder, fileName);

		Dictionary<string, string> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (var line in File.ReadAllLines(FilePath))
					{
						var cut = line.IndexOf('\t');
						if (cut > 0)
							values[Decode(line.Substring(0, cut))] = Decode(line.Substring(cut + 1));
					}
				return values;
			}
		}

		public void Reload() { lock (this) values = null; }

		public string Get(string key)
		{
			lock (this) return Values.TryGetValue(key, out var value) ? value : null;
		}

		public void Set(string key, string value)
		{
			lock (this)
			{
				if (value == null) Values.Remove(key);
				else Values[key] = value;
				Save();
			}
		}

		public bool Remove(string key)
		{
			lock (this)
			{
				var removed = Values.Remove(key);
				Save();
				return removed;
			}
		}

		public void Clear()
		{
			lock (this)
			{
				Values.Clear();
				Save();
			}
		}

		void Save()
		{
			var lines = new List<string>();
			foreach (var pair in Values)
				lines.Add(Encode(pair.Key) + "\t" + Encode(pair.Value));
			File.WriteAllLines(FilePath, lines);
		}

		static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		static string Decode(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));
	}

	public static class Preferences
	{
		internal static readonly KeyValueFile Store = new KeyValueFile("preferences.txt");
		static readonly Dictionary<string, KeyValueFile> shared = new Dictionary<string, KeyValueFile>();

		public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;

		public static int Get(string key, int defaultValue) =>
			int.TryParse(Store.Get(key), out var value) ? value : defaultValue;

		public static void Set(string key, string value) => Store.Set(key, value);

		public static void Clear(string sharedName)
		{
			lock (shared)
			{
				if (!shared.TryGetValue(sharedName, out var container))
					shared[sharedName] = container = new KeyValueFile("preferences." + sharedName + ".txt");
				container.Clear();
			}
		}
	}

	public static class SecureStorage
	{
		internal static readonly KeyValueFile Store = new KeyValueFile("securestorage.txt");

		public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

		public static Task SetAsync(string key, string value)
		{
			Store.Set(key, value);
			return Task.CompletedTask;
		}

		public static bool Remove(string key) => Store.Remove(key);
	}
}

using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Xamarin.Essentials;

namespace MELVOTIX
{
    /// <summary>
    /// Process-wide string lookup from embedded JSON tables, one per language, with change
    /// notification for XAML bindings.
    /// </summary>
    public class Localization : INotifyPropertyChanged
    {
        public const string DefaultLanguage = "fa";

        public static Localization Instance { get; } = new Localization();

        readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
        Dictionary<string, string> current;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Language { get; private set; }

        /// <summary>
        /// Lookup order is the current language, then "fa", then the key itself, so a missing entry
        /// shows its key. A null key gives "", and null values count as missing.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (key == null)
                {
                    return string.Empty;
                }
                var table = current;
                // The first lookup loads the language saved in Preferences.
                if (table == null)
                {
                    Language = Preferences.Get("language", DefaultLanguage);
                    current = table = Table(Language);
                }
                string value;
                if (table.TryGetValue(key, out value) && value != null)
                {
                    return value;
                }
                if (Table(DefaultLanguage).TryGetValue(key, out value) && value != null)
                {
                    return value;
                }
                return key;
            }
        }

        /// <summary>
        /// A null or empty lang falls back to "fa". With save false, the choice lasts only until
        /// restart.
        /// </summary>
        public void SetLanguage(string lang, bool save)
        {
            if (string.IsNullOrEmpty(lang))
            {
                lang = DefaultLanguage;
            }
            current = Table(lang);
            Language = lang;
            if (save)
            {
                Preferences.Set("language", lang);
            }
            // "Item[]" and "Item" both signal an indexer change, so bound texts re-read their
            // keys.
            OnPropertyChanged("Item[]");
            OnPropertyChanged("Item");
            OnPropertyChanged(nameof(Language));
        }

        Dictionary<string, string> Table(string lang)
        {
            lock (tables)
            {
                Dictionary<string, string> table;
                if (tables.TryGetValue(lang, out table))
                {
                    return table;
                }
                // A missing resource or a JSON null yields an empty table. That table is cached
                // too, so every key then falls back.
                table = Load(lang);
                tables[lang] = table;
                return table;
            }
        }

        static Dictionary<string, string> Load(string lang)
        {
            var table = new Dictionary<string, string>();
            var assembly = typeof(Localization).GetTypeInfo().Assembly;
            using (var stream = assembly.GetManifestResourceStream("MELVOTIX.Strings." + lang + ".json"))
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        table = JsonSerializer.Deserialize<Dictionary<string, string>>(reader.ReadToEnd()) ?? table;
                    }
                }
            }
            return table;
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

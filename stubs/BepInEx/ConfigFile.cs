// Stand-in for BepInEx's ConfigFile (not BepInEx's code): settings bound in code, read from and written to a .cfg file; unbound ones are kept as raw text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// This class can only bind, look up and enumerate, and it takes no lock. BepInEx's ConfigFile
    /// is a full IDictionary with Add, Remove and Clear, and it guards binding, reloading and
    /// saving with a lock.
    /// </summary>
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly List<ConfigEntryBase> order = new List<ConfigEntryBase>();
        private readonly BepInPlugin owner;
        private int noSave;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public bool GenerateSettingDescriptions { get; set; } = true;

        // What the file holds that nothing has bound (read by the mod through reflection).
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        public event EventHandler ConfigReloaded;

        public int Count => order.Count;
        public ICollection<ConfigDefinition> Keys => order.Select(e => e.Definition).ToList();
        public ICollection<ConfigEntryBase> Values => order.ToList();
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];
        public ConfigEntryBase this[string section, string key] => entries[new ConfigDefinition(section, key)];
        public bool ContainsKey(ConfigDefinition key) => entries.ContainsKey(key);

        public bool TryGetEntry<T>(ConfigDefinition configDefinition, out ConfigEntry<T> entry)
        {
            entry = entries.TryGetValue(configDefinition, out var e) ? e as ConfigEntry<T> : null;
            return entry != null;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry) =>
            TryGetEntry(new ConfigDefinition(section, key), out entry);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description ?? ""));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T)))
                throw new ArgumentException("Type " + typeof(T) + " is not supported by the config system.");
            if (entries.TryGetValue(configDefinition, out var existing))
                return existing as ConfigEntry<T> ?? throw new InvalidOperationException(
                    "The setting " + configDefinition + " is already bound as " + existing.SettingType);

            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            entries[configDefinition] = entry;
            order.Add(entry);
            if (OrphanedEntries.TryGetValue(configDefinition, out var raw))
            {
                noSave++;
                try { entry.SetSerializedValue(raw); }
                finally { noSave--; }
                OrphanedEntries.Remove(configDefinition);
            }

            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Reload()
        {
            var read = new List<KeyValuePair<ConfigDefinition, string>>();
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                try { read.Add(new KeyValuePair<ConfigDefinition, string>(new ConfigDefinition(section, line.Substring(0, eq).Trim()), line.Substring(eq + 1).Trim())); }
                catch (ArgumentException) { }
            }

            OrphanedEntries.Clear();
            noSave++;
            try
            {
                foreach (var kv in read)
                {
                    if (entries.TryGetValue(kv.Key, out var entry)) entry.SetSerializedValue(kv.Value);
                    else OrphanedEntries[kv.Key] = kv.Value;
                }
            }
            finally { noSave--; }

            ConfigReloaded?.Invoke(this, EventArgs.Empty);
        }

        public void Save()
        {
            var dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var w = new StringWriter { NewLine = "\n" };
            if (owner != null)
            {
                w.WriteLine("## Settings file was created by plugin " + owner.Name + " v" + owner.Version);
                w.WriteLine("## Plugin GUID: " + owner.GUID);
                w.WriteLine();
            }

            var all = order.Select(e => new { e.Definition, Entry = e, Raw = (string) null })
                .Concat(OrphanedEntries.Select(o => new { Definition = o.Key, Entry = (ConfigEntryBase) null, Raw = o.Value }));
            foreach (var group in all.GroupBy(x => x.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                w.WriteLine("[" + group.Key + "]");
                w.WriteLine();
                foreach (var x in group)
                {
                    if (x.Entry != null && GenerateSettingDescriptions) x.Entry.WriteDescription(w);
                    w.WriteLine(x.Definition.Key + " = " + (x.Entry != null ? x.Entry.GetSerializedValue() : x.Raw));
                    w.WriteLine();
                }
            }

            File.WriteAllText(ConfigFilePath, w.ToString(), new UTF8Encoding(false));
        }

        internal void OnSettingChanged(object sender, ConfigEntryBase changedEntry)
        {
            // A handler that throws here stops the handlers after it and skips the save. BepInEx
            // calls each SettingChanged and ConfigReloaded handler on its own and logs any
            // exception that handler throws.
            SettingChanged?.Invoke(sender, new SettingChangedEventArgs(changedEntry));
            if (SaveOnConfigSet && noSave == 0) Save();
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() =>
            order.Select(e => new KeyValuePair<ConfigDefinition, ConfigEntryBase>(e.Definition, e)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

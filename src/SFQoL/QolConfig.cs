using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;

namespace SFQoL
{
    // small helpers for writing the settings file: an Enabled switch for every feature
    internal static class QolConfig
    {
        // An Enabled switch for every feature.
        public static ConfigEntry<bool> Enabled(ConfigFile config, string section, string description)
        {
            // Defaults to true, so a feature with no line in the file yet starts switched on.
            return config.Bind(section, "Enabled", true, description);
        }

        // The file's entries nothing claims any more, which is how an old
        // menu's settings stay in it. Looked up through Harmony's Traverse
        // because the table is not public.
        private static Dictionary<ConfigDefinition, string> Orphans(ConfigFile config)
        {
            // Callers treat a null table as having nothing orphaned.
            return Traverse.Create(config).Property("OrphanedEntries").GetValue<Dictionary<ConfigDefinition, string>>();
        }

        // The raw text an old section held, or null.
        public static string Old(ConfigFile config, string section, string key)
        {
            var o = Orphans(config);
            return o != null && o.TryGetValue(new ConfigDefinition(section, key), out var v) ? v : null;
        }

        // Rewrites the raw text an old entry holds.
        public static void SetOld(ConfigFile config, string section, string key, string value)
        {
            var o = Orphans(config);
            // Only the in-memory table changes here. It reaches disk with the next Save.
            if (o != null) o[new ConfigDefinition(section, key)] = value;
        }

        // The file's entries nothing claims any more: settings of a feature
        // that was taken out.
        public static void DropOld(ConfigFile config)
        {
            var o = Orphans(config);
            // Returns without saving when the table is empty, so the file is not rewritten for
            // nothing.
            if (o == null || o.Count == 0) return;
            o.Clear();
            config.Save();
        }

        // The same, except what sits under one of the given sections.
        public static void DropOld(ConfigFile config, params string[] keep)
        {
            var o = Orphans(config);
            if (o == null || o.Count == 0) return;
            // Collected first, removed after: the enumerator must not lose
            // its place to the removal.
            var drop = new List<ConfigDefinition>();
            foreach (var d in o.Keys)
            {
                // Section names must match exactly and case counts. An empty keep list drops
                // everything.
                if (System.Array.IndexOf(keep, d.Section) < 0) drop.Add(d);
            }
            // As above, nothing is saved unless something was removed.
            if (drop.Count == 0) return;
            foreach (var d in drop) o.Remove(d);
            config.Save();
        }
    }
}

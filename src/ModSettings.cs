/*
 * Gathers the config entries of each loaded BepInEx plugin, except a hidden set, into per-mod
 * lists grouped by section, and lets a menu show and adjust their values. Collect builds one
 * ModInfo per mod, with ModItem rows that interleave section headers and settings. Show formats a
 * boxed value for display. Step and Reset change a value through Set, which writes it and saves
 * the file. Both check Editable first, so every edit is blocked while Locked reports a network
 * match. Value lists, ranges and ConfigurationManagerAttributes are found by reflection on type
 * and member names.
 */
namespace MenuOverhaul
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using BepInEx;
    using BepInEx.Bootstrap;
    using BepInEx.Configuration;
    using UnityEngine;

    // Discovers the settings every installed plugin registered with its BepInEx config file and
    // turns a boxed TOML value into something showable and steppable.
    internal sealed class ModInfo
    {
        public string Name;
        public string Version;
        public int SettingCount;          // page headers don't count
        /// <summary>
        /// Rows in display order: a header row before each section when the mod has more than one
        /// section, followed by that section's settings.
        /// </summary>
        public readonly List<ModItem> Items = new List<ModItem>();
    }

    internal sealed class ModItem
    {
        public string Label;       // already pretty-printed (and a section name for page headers)
        public ConfigEntryBase Entry; // null for a page header
        public bool ReadOnly;

        /// <summary>
        /// A header row is marked only by its missing Entry, so every caller must check this before
        /// touching Entry.
        /// </summary>
        public bool IsHeader { get { return Entry == null; } }
    }

    internal static class ModSettings
    {
        // Plugins whose settings are not listed.
        private static readonly HashSet<string> Hidden = new HashSet<string>
        {
            Plugin.Guid, "stickfight.spawnratechanger", Pages.FrameworkGuid,
        };

        /// <summary>
        /// Returns mods sorted by name, ignoring case. Plugins with no instance or config, hidden
        /// GUIDs, and mods whose entries are all hidden (SettingCount 0) are left out.
        /// </summary>
        public static List<ModInfo> Collect()
        {
            List<ModInfo> infos = new List<ModInfo>();
            foreach (PluginInfo p in Chainloader.PluginInfos.Values)
            {
                BaseUnityPlugin plugin = p.Instance;
                if (plugin == null || plugin.Config == null || Hidden.Contains(p.Metadata.GUID)) continue;

                ModInfo info = new ModInfo { Name = p.Metadata.Name, Version = p.Metadata.Version.ToString() };

                // Group by the entry's Section (a single page needs no header).
                List<string> order = new List<string>();
                // The dictionary gives no order guarantee, so order records each section when it
                // is first seen and drives the output.
                Dictionary<string, List<ModItem>> pages = new Dictionary<string, List<ModItem>>();
                foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> kv in plugin.Config)
                {
                    ConfigEntryBase e = kv.Value;
                    if (e == null) continue;
                    Attrs a = Attrs.Read(e);
                    // Only an explicit false hides an entry; with no attribute, Browsable stays
                    // null and the entry is listed.
                    if (a.Browsable == false) continue;

                    // A null section becomes "" so it can still key the dictionary.
                    string section = e.Definition.Section ?? "";
                    List<ModItem> page;
                    if (!pages.TryGetValue(section, out page)) { page = new List<ModItem>(); pages[section] = page; order.Add(section); }
                    // DispName is already upper-cased by Attrs.Read. ReadOnly is set only when the
                    // attribute says true, because null means unset.
                    page.Add(new ModItem { Label = a.DispName ?? Pretty(e.Definition.Key), Entry = e, ReadOnly = a.ReadOnly == true });
                }

                foreach (string page in order)
                {
                    List<ModItem> items = pages[page];

                    // Higher Order attribute first; equal ones keep the order the plugin listed them in.
                    List<KeyValuePair<int, ModItem>> by = new List<KeyValuePair<int, ModItem>>();
                    // Each item is paired with its original index so the tie-break can keep plugin
                    // order, since List.Sort is not stable.
                    for (int i = 0; i < items.Count; i++) by.Add(new KeyValuePair<int, ModItem>(i, items[i]));
                    by.Sort((x, y) =>
                    {
                        // Comparing y to x gives descending Order, so Order 5 sorts before an
                        // entry with no attribute, which has Order 0. Attrs are re-read on every
                        // comparison.
                        int n = Attrs.Read(y.Value.Entry).Order.CompareTo(Attrs.Read(x.Value.Entry).Order);
                        return n != 0 ? n : x.Key.CompareTo(y.Key);
                    });

                    // order.Count is the number of sections, so a mod with a single section gets
                    // no header row.
                    if (order.Count > 1) info.Items.Add(new ModItem { Label = Pretty(page) });
                    foreach (KeyValuePair<int, ModItem> x in by) info.Items.Add(x.Value);
                    // Counts settings only; header rows are added to Items but never counted.
                    info.SettingCount += items.Count;
                }
                if (info.SettingCount > 0) infos.Add(info);
            }
            infos.Sort((x, y) => string.Compare(x.Name, y.Name, System.StringComparison.OrdinalIgnoreCase));
            return infos;
        }

        // PlayerMovementSpeed -> PLAYER MOVEMENT SPEED, up-/down-case runs counted as words
        // (ESPPlayer -> ESP PLAYER).
        public static string Pretty(string s)
        {
            // Null and empty both give "".
            if (string.IsNullOrEmpty(s)) return "";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '_') c = ' ';
                // A space is considered only when the output does not already end in one, so an
                // underscore followed by a capital letter gives one space, not two.
                if (i > 0 && c != ' ' && sb.Length > 0 && sb[sb.Length - 1] != ' ')
                {
                    char prev = s[i - 1];
                    bool next = i + 1 < s.Length && char.IsLower(s[i + 1]);
                    // Breaks before an upper after a lower or digit, before the last upper of a
                    // run followed by a lower, and before a digit after a letter. Traced:
                    // "ESPPlayer" breaks at index 3 ('P', prev 'P', next 'l') to give "ESP
                    // Player". "Speed2X" becomes "Speed 2 X".
                    if ((char.IsUpper(c) && (char.IsLower(prev) || char.IsDigit(prev) || (char.IsUpper(prev) && next))) || (char.IsDigit(c) && char.IsLetter(prev))) sb.Append(' ');
                }
                sb.Append(c);
            }
            // Trim drops spaces that came from leading or trailing underscores.
            return sb.ToString().Trim().ToUpperInvariant();
        }

        // Settings can't be changed on either side of a network session.
        public static bool Locked { get { return MatchmakingHandler.IsNetworkMatch; } }

        // Everything here is adjusted with left/right (toggles, steps, cycled lists).
        public static bool Editable(ModItem item)
        {
            // Headers, read-only rows and network matches are never editable.
            if (item == null || item.IsHeader || item.ReadOnly || Locked) return false;
            Type t = item.Entry.SettingType;
            // A fixed value list makes any setting type editable, because Step cycles it whatever
            // the type.
            if (t == typeof(bool) || IsNumber(t) || ListValues(item.Entry) != null) return true;
            // Enums are cycled, except KeyCode.
            return t.IsEnum && t != typeof(KeyCode);
        }

        /// <summary>
        /// Only these four numeric types are stepped. Other numeric types are editable only through
        /// a value list.
        /// </summary>
        private static bool IsNumber(Type t) { return t == typeof(int) || t == typeof(long) || t == typeof(float) || t == typeof(double); }
        private static bool IsWhole(Type t)  { return t == typeof(int) || t == typeof(long); }

        public static string Show(ConfigEntryBase e) { return Show(e.BoxedValue, e.SettingType); }

        public static string Show(object v, Type t)
        {
            if (v == null) return "-";
            if (t == typeof(bool)) return (bool)v ? "ON" : "OFF";
            // Up to three decimals, trailing zeros dropped: 0.12345 shows "0.123" and 2.0 shows
            // "2".
            if (t == typeof(float) || t == typeof(double)) return System.Convert.ToDouble(v, CultureInfo.InvariantCulture).ToString("0.###", CultureInfo.InvariantCulture);
            if (t.IsEnum) return Pretty(v.ToString());
            string s;
            // If the TOML converter throws, the value's own ToString is used instead.
            try { s = TomlTypeConverter.ConvertToString(v, t); } catch { s = v.ToString(); }
            return string.IsNullOrEmpty(s) ? "-" : s.ToUpperInvariant();
        }

        // Left/right: toggle; step numbers across their range (or by a tenth of the default
        // when the range is open-ended); cycle the value list when there is one — the plugin's own
        // AcceptableValues, else its enum. Holding a direction ramps the step up so long ranges can
        // be walked quickly.
        public static void Step(ModItem item, int dir, int repeats)
        {
            if (!Editable(item)) return;
            ConfigEntryBase e = item.Entry;
            Type t = e.SettingType;
            object cur = e.BoxedValue;

            Array values = ListValues(e);
            // Checks run in this order, so a value list overrides the bool, enum and number
            // handling.
            if (values != null) { Set(e, Cycle(values, cur, dir)); return; }
            if (t == typeof(bool)) { Set(e, !(bool)cur); return; }
            if (t.IsEnum)           { Set(e, Cycle(Enum.GetValues(t), cur, dir)); return; }

            double v = System.Convert.ToDouble(cur, CultureInfo.InvariantCulture);
            double min, max;
            bool ranged = Range(e, out min, out max);
            // Worked examples: int range 0..100 spans over 50, so Nice(10) = 10. Float range 0..1
            // gives Nice(0.05) = 0.05. An unranged float with default 3 gives Nice(0.3) = 0.5.
            double step = ranged
                ? (IsWhole(t) ? (max - min <= 50 ? 1 : Nice((max - min) / 10)) : Nice((max - min) / 20))
                : Nice(System.Math.Abs(System.Convert.ToDouble(e.DefaultValue, CultureInfo.InvariantCulture)) / 10);
            // Nice returns 0 for a default of zero, so this fallback supplies a step.
            if (step <= 0) step = IsWhole(t) ? 1 : 0.1;
            // Whole-number steps are rounded and kept at 1 or more.
            if (IsWhole(t)) step = System.Math.Max(1, System.Math.Round(step));

            // After 12 repeats, ten times the step unless the range is short.
            if (repeats >= 12 && (!ranged || (max - min) / step > 40)) step *= 10;

            double n = v + dir * step;
            // Decimals are one more than the step needs. Step 0.05: -log10 is 1.30, rounded up to
            // 2, plus 1 gives 3. Rounding to these decimals removes floating drift such as
            // 0.15000000000000002.
            int decimals = Mathf.Clamp((int)System.Math.Ceiling(-System.Math.Log10(step)), 0, 6) + 1;
            n = IsWhole(t) ? System.Math.Round(n) : System.Math.Round(n, decimals);
            // Clamping comes after rounding, so the result never leaves the range.
            if (ranged) n = System.Math.Max(min, System.Math.Min(max, n));
            // Converts back to the entry's own type, because BoxedValue needs an int, long, float
            // or double, not always a double.
            Set(e, System.Convert.ChangeType(n, t, CultureInfo.InvariantCulture));
        }

        public static void Reset(ModItem item)
        {
            if (!Editable(item)) return;
            Set(item.Entry, item.Entry.DefaultValue);
        }

        private static void Set(ConfigEntryBase e, object v)
        {
            // Skips the write and the save when nothing changes, such as stepping at a range edge.
            if (Equals(e.BoxedValue, v)) return;
            try
            {
                e.BoxedValue = v;
                // Saves only when the file does not already save itself on every set.
                if (!e.ConfigFile.SaveOnConfigSet) e.ConfigFile.Save();
            }
            catch (System.Exception ex) { Plugin.Log.LogWarning("Couldn't set " + e.Definition + ": " + ex.Message); }
        }

        private static object Cycle(Array values, object cur, int dir)
        {
            if (values.Length == 0) return cur;
            // An unknown current value jumps to the first element whatever the direction.
            // Otherwise the index wraps: with 3 values, index 0 and dir -1 gives (0 - 1 + 3) % 3 =
            // 2.
            int i = System.Array.IndexOf(values, cur);
            if (i < 0) i = 0; else i = (i + dir + values.Length) % values.Length;
            return values.GetValue(i);
        }

        /// <summary>
        /// Rounds up to 1, 2 or 5 times a power of ten: 0.3 gives 0.5, 7 gives 10, 12 gives 20.
        /// Non-positive, NaN or infinite input gives 0.
        /// </summary>
        private static double Nice(double x)
        {
            double[] m = { 1, 2, 5, 10 };
            if (x <= 0 || double.IsNaN(x) || double.IsInfinity(x)) return 0;
            double pow = System.Math.Pow(10, System.Math.Floor(System.Math.Log10(x)));
            double f = x / pow;
            return (f <= 1 ? m[0] : f <= 2 ? m[1] : f <= 5 ? m[2] : m[3]) * pow;
        }

        // The plugin's acceptable values, when they come as a fixed list.
        private static Array ListValues(ConfigEntryBase e)
        {
            AcceptableValueBase a = e.Description != null ? e.Description.AcceptableValues : null;
            // Matched by type-name prefix, so any generic AcceptableValueList counts. The values
            // are read from its AcceptableValues property as an Array.
            if (a == null || !a.GetType().Name.StartsWith("AcceptableValueList")) return null;
            PropertyInfo p = a.GetType().GetProperty("AcceptableValues");
            return p == null ? null : p.GetValue(a, null) as Array;
        }

        private static bool Range(ConfigEntryBase e, out double min, out double max)
        {
            min = max = 0;
            AcceptableValueBase a = e.Description != null ? e.Description.AcceptableValues : null;
            if (a == null || !a.GetType().Name.StartsWith("AcceptableValueRange")) return false;
            PropertyInfo mn = a.GetType().GetProperty("MinValue"), mx = a.GetType().GetProperty("MaxValue");
            if (mn == null || mx == null) return false;
            min = System.Convert.ToDouble(mn.GetValue(a, null), CultureInfo.InvariantCulture);
            max = System.Convert.ToDouble(mx.GetValue(a, null), CultureInfo.InvariantCulture);
            // A range with max not above min counts as open-ended, and Step then bases its step on
            // the default.
            return max > min;
        }

        // ConfigurationManagerAttributes as plugins attach it, read as fields or properties.
        private struct Attrs
        {
            /// <summary>
            /// Nullable, so "not set" stays apart from an explicit false.
            /// </summary>
            public bool? Browsable, ReadOnly;
            public string DispName;
            public int Order;

            public static Attrs Read(ConfigEntryBase e)
            {
                Attrs a = new Attrs();
                object[] tags = e != null && e.Description != null ? e.Description.Tags : null;
                if (tags == null) return a;
                foreach (object t in tags)
                {
                    // Matched by type name only, so a class with this name from any assembly is
                    // read. If several tags match, the last one wins.
                    if (t == null || t.GetType().Name != "ConfigurationManagerAttributes") continue;
                    Type ct = t.GetType();
                    a.Browsable = Field(ct, t, "Browsable") as bool?;
                    a.ReadOnly = Field(ct, t, "ReadOnly") as bool?;
                    a.DispName = Field(ct, t, "DispName") as string;
                    object o = Field(ct, t, "Order");
                    // Order is taken only when it is a boxed int; otherwise it stays 0.
                    if (o is int) a.Order = (int)o;
                }
                if (a.DispName != null) a.DispName = a.DispName.ToUpperInvariant();
                return a;
            }

            private static object Field(Type t, object o, string name)
            {
                // A public field is preferred, then a public property. The result is null when
                // neither exists.
                FieldInfo f = t.GetField(name);
                if (f != null) return f.GetValue(o);
                PropertyInfo p = t.GetProperty(name);
                return p == null ? null : p.GetValue(o, null);
            }
        }
    }
}

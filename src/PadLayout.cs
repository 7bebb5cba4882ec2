/*
 * Keeps a button layout for each of four player slots and writes it into each gamepad player's
 * action bindings. Load reads lines such as "P1 Jump:A+LB" from a text file in the BepInEx config
 * folder into one string per slot. If that file is missing, Load copies old per-player values from
 * the config and saves them. Get parses a slot's string into one button array per action, and Put
 * turns an edited array back into text. Put then saves and rebinds every player through Set, and a
 * postfix on CreatePlayer binds each new player. The Name helpers give button labels in each
 * controller family's own terms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using InControl;
using UnityEngine;

namespace MenuOverhaul;

// Lets each controller use its own layout. Applied at the point a player joins.
internal static class PadLayout
{
    /// <summary>
    /// FamilyOf picks the family; any style it doesn't list counts as Xbox.
    /// </summary>
    public enum Family
    {
        Xbox = 0,
        PlayStation = 1,
        Nintendo = 2
    }

    /// <summary>
    /// This order sets the index for Labels, Defaults, Fields and every layout array, so all of
    /// them must stay aligned with it.
    /// </summary>
    public static readonly string[] Actions = new[] {"Jump", "Attack", "Block", "Throw"};
    // Names the game gives them.
    public static readonly string[] Labels = new[] {"JUMP", "ATTACK", "BLOCK", "THROW"};
    /// <summary>
    /// These are the game's buttons per action, and Jump has two. Put compares against these to
    /// decide when to store an empty string.
    /// </summary>
    private static readonly InputControlType[][] Defaults = new[]
    {
        new[] {InputControlType.Action1, InputControlType.LeftBumper},
        new[] {InputControlType.RightTrigger, InputControlType.Action3},
        new[] {InputControlType.LeftTrigger},
        new[] {InputControlType.Action4}
    };
    /// <summary>
    /// These are the CharacterActions field names read by reflection in Action, in the same order
    /// as Actions, so Attack binds the field PunchOrFire.
    /// </summary>
    private static readonly string[] Fields = new[] {"Jump", "PunchOrFire", "Block", "Throw"};

    // What you can use on a pad.
    public static readonly InputControlType[] Bindable = new[]
    {
        InputControlType.Action1, InputControlType.Action2, InputControlType.Action3, InputControlType.Action4,
        InputControlType.LeftBumper, InputControlType.RightBumper, InputControlType.LeftTrigger, InputControlType.RightTrigger,
        InputControlType.LeftStickButton, InputControlType.RightStickButton
    };

    /// <summary>
    /// Load sets this, and Save writes to it, so Load has to run before any Put.
    /// </summary>
    private static string file;
    /// <summary>
    /// The index is the player slot, which is playerID in Apply. An empty string leaves Get
    /// returning the defaults unchanged.
    /// </summary>
    private static readonly string[] layouts = new[] {"", "", "", ""};

    public static void Load(ConfigFile config)
    {
        file = Path.Combine(Paths.ConfigPath, "MenuOverhaul.controllers.txt");
        try
        {
            if (File.Exists(file))
            {
                foreach (var raw in File.ReadAllLines(file))
                {
                    var line = raw.Trim();
                    // Only lines that start with P1 to P4 count, so '#' header lines and anything
                    // else are skipped. For example, "P2 Jump:A" stores "Jump:A" in slot 1, and a
                    // repeated slot line replaces the earlier one.
                    if (line.Length >= 2 && line[0] == 'P' && line[1] >= '1' && line[1] <= '4')
                        layouts[line[1] - '1'] = line.Substring(2).Trim();
                }

                // Once the file exists, the old config values are never read again.
                return;
            }

            // Old settings were stored in BepInEx's config file; move them over once.
            var any = false;
            for (var i = 0; i < 4; i++)
            {
                var old = SFQoL.QolConfig.Old(config, "Controller", "P" + (i + 1));
                if (!string.IsNullOrEmpty(old))
                {
                    layouts[i] = old.Trim();
                    any = true;
                }
            }

            // The file is written only if at least one old value was found, and after that the
            // file is what Load reads.
            if (any) Save();
        }
        catch (Exception ex)
        {
            // Slots parsed before the failure keep their values.
            Plugin.Log.LogWarning("Couldn't read the controller layouts: " + ex.Message);
        }
    }

    private static void Save()
    {
        try
        {
            // Header lines start with '#', so Load ignores them when reading back.
            var w = new StringBuilder("# Controller layouts per player, set from KEYBINDINGS in the pause menu. Empty = the game's.\n");
            w.Append("# Format: P1 Jump:A+LB Attack:RT+X Block:LT Throw:Y (buttons: A, B, X, Y, LB, RB, LT, RT, LS, RS)\n");
            // All four slots are written every time, and an empty slot becomes a bare "P3 " line.
            for (var p = 0; p < 4; p++)
                w.Append('P').Append(p + 1).Append(' ').Append(layouts[p]).Append('\n');
            File.WriteAllText(file, w.ToString());
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning("Couldn't save the controller layouts: " + ex.Message);
        }
    }

    private static void Set(int slot, string value)
    {
        // An unchanged value skips both the file write and the rebinding.
        if (layouts[slot] == value) return;
        layouts[slot] = value;
        Save();
        // This rebinds every current player, not only the slot that changed.
        ApplyAll();
    }

    // A layout is one set of buttons per action, same order as Actions.
    public static InputControlType[][] Default()
    {
        // Each row is cloned, so callers can edit the result without touching Defaults.
        var l = new InputControlType[Actions.Length][];
        for (var i = 0; i < l.Length; i++) l[i] = (InputControlType[]) Defaults[i].Clone();
        return l;
    }

    public static InputControlType[][] Copy(InputControlType[][] l)
    {
        var c = new InputControlType[l.Length][];
        for (var i = 0; i < l.Length; i++) c[i] = (InputControlType[]) l[i].Clone();
        return c;
    }

    /// <summary>
    /// Rows are compared in order, so {A, LB} and {LB, A} count as different. b needs at least as
    /// many rows as a.
    /// </summary>
    public static bool Same(InputControlType[][] a, InputControlType[][] b)
    {
        for (var i = 0; i < a.Length; i++)
        {
            if (a[i].Length != b[i].Length) return false;
            for (var j = 0; j < a[i].Length; j++) if (a[i][j] != b[i][j]) return false;
        }

        return true;
    }

    /// <summary>
    /// An entry is Action:Button+Button. The action name ignores case, and buttons match either a
    /// short name or an enum name. At most two distinct buttons are kept, and a later entry for the
    /// same action overwrites an earlier one. For example, "Jump:A+A+RB+LB" gives {A, RB}.
    /// </summary>
    public static InputControlType[][] Get(int slot)
    {
        var l = Default();
        if (slot < 0 || slot >= 4) return l;
        // Jump:A+LB
        foreach (var entry in (layouts[slot] ?? "").Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries))
        {
            var kv = entry.Split(':');
            if (kv.Length != 2) continue;
            var a = -1;
            for (var i = 0; i < Actions.Length; i++)
                if (string.Equals(Actions[i], kv[0].Trim(), StringComparison.OrdinalIgnoreCase)) a = i;
            if (a < 0) continue;
            var bs = new List<InputControlType>();
            var any = false;
            foreach (var name in kv[1].Split('+'))
            {
                if (name.Trim().Length == 0) continue;
                any = true;
                InputControlType b;
                if (Parse(name.Trim(), out b) && !bs.Contains(b) && bs.Count < 2) bs.Add(b);
            }

            // "Jump:Q" names buttons but none parse, so the default stays. "Jump:" names none, so
            // Jump ends up with no buttons.
            if (any && bs.Count == 0) continue;
            l[a] = bs.ToArray();
        }

        return l;
    }

    private static bool Parse(string s, out InputControlType t)
    {
        foreach (var c in Bindable)
        {
            if (string.Equals(Name(c), s, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(c.ToString(), s, StringComparison.OrdinalIgnoreCase))
            {
                t = c;
                return true;
            }
        }

        t = InputControlType.None;
        return false;
    }

    // Stores a player's layout; the game's own is stored as empty.
    public static void Put(int slot, InputControlType[][] l)
    {
        if (slot < 0 || slot >= 4) return;
        // A layout equal to the defaults is stored as an empty string, so its line in the file
        // stays blank.
        if (Same(l, Defaults))
        {
            Set(slot, "");
            return;
        }

        var parts = new List<string>();
        for (var i = 0; i < Actions.Length; i++)
        {
            var n = new List<string>();
            foreach (var b in l[i]) n.Add(Name(b));
            // An action with no buttons is written as "Block:", which Get reads back as unbound.
            parts.Add(Actions[i] + ":" + string.Join("+", n.ToArray()));
        }

        Set(slot, string.Join(" ", parts.ToArray()));
    }

    // Gives an action up to two buttons and takes them off every other action.
    public static void Assign(InputControlType[][] l, int action, IList<InputControlType> buttons)
    {
        // Each given button is removed from every other action first, so a button drives only one
        // action. From the defaults, assigning [A] to Block leaves Jump with {LB} and Block with
        // {A}.
        for (var i = 0; i < l.Length; i++)
        {
            if (i == action) continue;
            var rest = new List<InputControlType>(l[i]);
            foreach (var b in buttons) rest.Remove(b);
            l[i] = rest.ToArray();
        }

        var bs = new List<InputControlType>();
        foreach (var b in buttons)
            if (!bs.Contains(b) && bs.Count < 2) bs.Add(b);
        l[action] = bs.ToArray();
    }

    public static string Name(InputControlType t)
    {
        switch (t)
        {
            case InputControlType.Action1: return "A";
            case InputControlType.Action2: return "B";
            case InputControlType.Action3: return "X";
            case InputControlType.Action4: return "Y";
            case InputControlType.LeftBumper: return "LB";
            case InputControlType.RightBumper: return "RB";
            case InputControlType.LeftTrigger: return "LT";
            case InputControlType.RightTrigger: return "RT";
            case InputControlType.LeftStickButton: return "LS";
            case InputControlType.RightStickButton: return "RS";
            // Types outside Bindable get "-".
            default: return "-";
        }
    }

    // Each controller usually has its own words for the same button — the Switch Pro's
    // B is the button below it, not the one to its right.
    public static string Name(InputControlType t, InputDeviceStyle style)
    {
        // The PlayStation names cover all ten bindable buttons. Nintendo swaps the face letters
        // and has no names for the stick buttons, so those fall through to LS and RS.
        switch (FamilyOf(style))
        {
            case Family.PlayStation:
                switch (t)
                {
                    case InputControlType.Action1: return "CROSS";
                    case InputControlType.Action2: return "CIRCLE";
                    case InputControlType.Action3: return "SQUARE";
                    case InputControlType.Action4: return "TRIANGLE";
                    case InputControlType.LeftBumper: return "L1";
                    case InputControlType.RightBumper: return "R1";
                    case InputControlType.LeftTrigger: return "L2";
                    case InputControlType.RightTrigger: return "R2";
                    case InputControlType.LeftStickButton: return "L3";
                    case InputControlType.RightStickButton: return "R3";
                }

                break;
            case Family.Nintendo:
                switch (t)
                {
                    case InputControlType.Action1: return "B";
                    case InputControlType.Action2: return "A";
                    case InputControlType.Action3: return "Y";
                    case InputControlType.Action4: return "X";
                    case InputControlType.LeftBumper: return "L";
                    case InputControlType.RightBumper: return "R";
                    case InputControlType.LeftTrigger: return "ZL";
                    case InputControlType.RightTrigger: return "ZR";
                }

                break;
        }

        return Name(t);
    }

    public static string Names(InputControlType[] buttons)
    {
        return Names(buttons, InputDeviceStyle.Unknown);
    }

    public static string Names(InputControlType[] buttons, InputDeviceStyle style)
    {
        // A null or empty array shows as "-".
        if (buttons == null || buttons.Length == 0) return "-";
        var n = new List<string>();
        foreach (var b in buttons) n.Add(Name(b, style));
        return string.Join(" / ", n.ToArray());
    }

    public static Family FamilyOf(InputDeviceStyle s)
    {
        switch (s)
        {
            case InputDeviceStyle.PlayStation2:
            case InputDeviceStyle.PlayStation3:
            case InputDeviceStyle.PlayStation4:
            case InputDeviceStyle.PlayStationVita:
            case InputDeviceStyle.PlayStationMove:
                return Family.PlayStation;
            case InputDeviceStyle.NintendoNES:
            case InputDeviceStyle.NintendoSNES:
            case InputDeviceStyle.NintendoWii:
            case InputDeviceStyle.NintendoWiiU:
            case InputDeviceStyle.NintendoSwitch:
                return Family.Nintendo;
            default:
                // Unknown and every unlisted style use the Xbox names.
                return Family.Xbox;
        }
    }

    // START on a pad is the Options button on PlayStation.
    public static string StartName(InputDeviceStyle style)
    {
        switch (FamilyOf(style))
        {
            // Only the PlayStation 4 style says OPTIONS, and only the Switch style says PLUS.
            case Family.PlayStation: return style == InputDeviceStyle.PlayStation4 ? "OPTIONS" : "START";
            case Family.Nintendo: return style == InputDeviceStyle.NintendoSwitch ? "PLUS" : "START";
            default: return "START";
        }
    }

    /// <summary>
    /// This caches field accessors by field name and is filled lazily in Action, so each accessor
    /// is built once.
    /// </summary>
    private static readonly Dictionary<string, AccessTools.FieldRef<CharacterActions, PlayerAction>> refs =
        new Dictionary<string, AccessTools.FieldRef<CharacterActions, PlayerAction>>();

    private static PlayerAction Action(CharacterActions a, int i)
    {
        AccessTools.FieldRef<CharacterActions, PlayerAction> r;
        if (!refs.TryGetValue(Fields[i], out r)) refs[Fields[i]] = r = AccessTools.FieldRefAccess<CharacterActions, PlayerAction>(Fields[i]);
        return r(a);
    }

    public static bool IsPad(Controller c)
    {
        if (c == null || c.PlayerActions == null) return false;
        var a = c.PlayerActions;
        // A keyboard player, a player without a device, or a device that SFQoL.Compat flags as a
        // bot keeps its existing bindings.
        return a.Device != null && !SFQoL.Compat.IsBotDevice(a.Device) && a.InputType == InputType.Controller;
    }

    public static void Apply(Controller c)
    {
        if (!IsPad(c)) return;
        // playerID is the slot, and Get returns the defaults for any ID outside 0 to 3.
        var l = Get(c.playerID);
        for (var i = 0; i < Actions.Length; i++)
        {
            var a = Action(c.PlayerActions, i);
            if (a == null) continue;
            // The action's bindings are replaced by the layout's buttons, so an empty row leaves
            // the action with no binding.
            a.ClearBindings();
            foreach (var b in l[i]) a.AddDefaultBinding(b);
        }
    }

    public static void ApplyAll()
    {
        var ch = ControllerHandler.Instance;
        if (ch == null) return;
        // A null entry in players is skipped because IsPad returns false for it.
        foreach (var p in ch.players) Apply(p);
    }

    [HarmonyPatch(typeof(ControllerHandler), "CreatePlayer")]
    private static class CreatePatch
    {
        /// <summary>
        /// Priority.Last runs this after other postfixes on CreatePlayer, so this layout is the one
        /// applied last.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(Controller __result)
        {
            // A null result means no player was created, so there is nothing to bind.
            if (__result != null) Apply(__result);
        }
    }
}

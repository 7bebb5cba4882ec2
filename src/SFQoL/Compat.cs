using System.Reflection;
using BepInEx.Bootstrap;
using UnityEngine;

namespace SFQoL
{
    // Reads state out of another mod when it is loaded, by reflection only,
    // so this mod loads whether or not that one is there.
    internal static class Compat
    {
        // The other mod's plugin id and two of its type names, each byte
        // XOR-ed with 90.
        private static readonly byte[] OtherMod = new byte[] { 41, 46, 51, 57, 49, 60, 51, 61, 50, 46, 116, 41, 46, 51, 57, 49, 40, 53, 47, 52, 62, 41 };
        private static readonly byte[] ModeType = new byte[] { 9, 46, 51, 57, 49, 8, 53, 47, 52, 62, 41, 116, 8, 53, 47, 52, 62, 41, 23, 53, 62, 63 };
        private static readonly byte[] PickType = new byte[] { 9, 46, 51, 57, 49, 8, 53, 47, 52, 62, 41, 116, 25, 59, 40, 62, 10, 51, 57, 49 };

        /// <summary>
        /// XOR with 90 undoes itself, so this one step turns a stored table back into text, one
        /// char per byte.
        /// </summary>
        private static string Name(byte[] b)
        {
            char[] c = new char[b.Length];
            for (var i = 0; i < b.Length; i++) c[i] = (char)(b[i] ^ 90);
            return new string(c);
        }

        // The search stops once the type is found, or after the first frame
        // if it is not there.
        private static bool searched;
        private static FieldInfo modeActive;
        private static PropertyInfo modeArmed;

        // A type in the other mod's assembly, or null while that mod is not loaded.
        private static System.Type OtherType(byte[] name)
        {
            // An absent plugin id and a plugin whose Instance is still null both read as not
            // loaded.
            if (!Chainloader.PluginInfos.TryGetValue(Name(OtherMod), out var other) || other.Instance == null)
            {
                return null;
            }
            // Passing false makes a missing type come back as null instead of throwing.
            return other.Instance.GetType().Assembly.GetType(Name(name), false);
        }

        private static void Find()
        {
            if (searched) return;
            var t = OtherType(ModeType);
            // Misses during the first two frames are retried, since the other mod may still be
            // loading. After that a miss is final, so a mod that turns up later is never seen.
            searched = t != null || Time.frameCount > 1;
            if (t == null) return;
            modeActive = t.GetField("Active", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            modeArmed = t.GetProperty("Armed", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public static bool Rounds
        {
            get
            {
                Find();
                try
                {
                    // Armed is checked before Active, and either one counts. A failing read or
                    // cast inside the try reads as false.
                    if (modeArmed != null && (bool)modeArmed.GetValue(null, null)) return true;
                    if (modeActive != null && (bool)modeActive.GetValue(null)) return true;
                }
                catch { }
                return false;
            }
        }

        // True while that mod's own pick screen is up.
        private static FieldInfo cardPicking;
        private static bool cardSearched;

        public static bool CardScreen
        {
            get
            {
                if (!cardSearched)
                {
                    var t = OtherType(PickType);
                    // Same rule as Find: retried only until the first frames are over.
                    cardSearched = t != null || Time.frameCount > 1;
                    if (t != null) cardPicking = t.GetField("Picking",
                        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                }
                try
                {
                    return cardPicking != null && (bool)cardPicking.GetValue(null);
                }
                catch { return false; }
            }
        }

        // Rounds is on and a fight is running.
        public static bool RoundsMatch
        {
            get
            {
                Find();
                try
                {
                    // Only Active counts here. Armed alone does not make a match.
                    return modeActive != null && (bool)modeActive.GetValue(null) && !GameManager.stillInMenu;
                }
                catch { return false; }
            }
        }

        // The game's bot device, told apart by its type's name.
        public static bool IsBotDevice(InControl.InputDevice d)
        {
            // The name must match exactly, so a subtype with another name is not a bot.
            return d != null && d.GetType().Name == "BotDevice";
        }
    }
}

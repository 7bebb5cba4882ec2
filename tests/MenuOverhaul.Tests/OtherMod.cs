/*
 * A stand-alone test plug-in that binds settings for the MODS page to show: a bool, an enum, a
 * ranged int, a float, a string list and a KeyCode. Three more carry ConfigurationManager-style
 * attributes that make one read-only, one hidden, and one renamed and reordered.
 */
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace MenuOverhaul.Tests
{
    /// <summary>
    /// Three values let the tests show an enum wrapping from Fast to Slow.
    /// </summary>
    public enum Pace { Slow, Normal, Fast }

    // Another plug-in that hands its settings, one of each kind, to the MODS page.
    [BepInPlugin("tests.othermod", "Other Mod", "2.1.0")]
    public class OtherMod : BaseUnityPlugin
    {
        /// <summary>
        /// These are static and reassigned by each Awake, so the tests that change them must
        /// restore them.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<int> Lives;
        internal static ConfigEntry<string> Team;

        private void Awake()
        {
            Enabled = Config.Bind("General", "Enabled", true, "Turns the mod on.");
            Config.Bind("General", "GameSpeed", Pace.Normal, "How fast rounds run.");
            Lives = Config.Bind("General", "Lives", 3, new ConfigDescription("Lives each.", new AcceptableValueRange<int>(1, 10)));
            Config.Bind("General", "GravityScale", 2.5f, "Gravity. Bigger numbers pull every player down faster, which makes each jump shorter and lower, so rounds end sooner.");
            Team = Config.Bind("Look", "TeamColour", "Red", new ConfigDescription("Colour of your team.", new AcceptableValueList<string>("Red", "Blue", "Green")));
            Config.Bind("Look", "MenuKey", KeyCode.F1, "Opens its menu.");
            // A read-only setting is listed last in LOOK and can't be stepped.
            Config.Bind("Look", "Build", 7, new ConfigDescription("Build number.", null, new ConfigurationManagerAttributes { ReadOnly = true }));
            // Browsable false keeps this setting off the page and out of the setting count.
            Config.Bind("Look", "Secret", false, new ConfigDescription("Not shown.", null, new ConfigurationManagerAttributes { Browsable = false }));
            // Order and DispName move this setting to the head of LOOK and show it as HUD SIZE.
            Config.Bind("Look", "HUD_Scale", 1f, new ConfigDescription("Size of the HUD.", null, new ConfigurationManagerAttributes { Order = 5, DispName = "Hud size" }));
        }
    }

    /// <summary>
    /// The fields are nullable, so an attribute object can set only the ones it needs.
    /// </summary>
    internal sealed class ConfigurationManagerAttributes
    {
        public int? Order;
        public string DispName;
        public bool? Browsable, ReadOnly;
    }
}

/*
 * Binds the mod's config entries, wires the graphics ones to a shared change event, then applies
 * every Harmony patch in the assembly. A change to any of the eight graphics entries raises
 * Changed, which reapplies the graphics and refreshes the graphics menu. The config binding and
 * hook-up happen first in Awake, and the patching comes after them.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MenuOverhaul;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "stickfight.menuoverhaul";
    public const string Name = "Menu Overhaul";
    public const string Version = "1.0.5";

    /// <summary>
    /// Set in Awake from the plugin's logger; other classes, such as PausePage, report their
    /// failures through it.
    /// </summary>
    internal static ManualLogSource Log;
    internal static ConfigEntry<Level> Bloom, Vignette, Aberration;
    internal static ConfigEntry<bool> PauseBlur;
    internal static ConfigEntry<int> Brightness, Contrast, Saturation;
    internal static ConfigEntry<Amount> Grain;
    internal static ConfigEntry<bool> LockPause, ShowWhoPaused;

    /// <summary>Fires when any graphics setting changes.</summary>
    internal static event Action Changed;

    private void Awake()
    {
        Log = Logger;
        Bloom = Config.Bind("Graphics", "Bloom", Level.Default, "The glow around bright things (weapons, effects, menus).");
        Vignette = Config.Bind("Graphics", "Vignette", Level.Default, "The darkening around the edges of the screen.");
        Aberration = Config.Bind("Graphics", "ChromaticAberration", Level.Default, "The colour fringes toward the edges of the screen.");
        PauseBlur = Config.Bind("Graphics", "PauseBlur", true, "The blur, darkening and fringes behind the pause menu. Off = the game stays sharp behind the menu.");
        // The AcceptableValueRange keeps the value within 0 to 100, with 50 standing for the
        // game's unchanged look.
        Brightness = Config.Bind("Graphics", "Brightness", 50, new ConfigDescription("Brightness of the game (not the menus). 50 = the game's own.", new AcceptableValueRange<int>(0, 100)));
        Contrast = Config.Bind("Graphics", "Contrast", 50, new ConfigDescription("Contrast of the game (not the menus). 50 = the game's own.", new AcceptableValueRange<int>(0, 100)));
        Saturation = Config.Bind("Graphics", "Saturation", 50, new ConfigDescription("Colour strength of the game (not the menus). 50 = the game's own, 0 = black and white.", new AcceptableValueRange<int>(0, 100)));
        Grain = Config.Bind("Graphics", "FilmGrain", Amount.Off, "Film grain over the game.");
        LockPause = Config.Bind("Menu", "OnlyPauserControlsMenu", true, "Only the player who paused can use the pause menu (and resume); everyone else's buttons do nothing until it's closed.");
        ShowWhoPaused = Config.Bind("Menu", "ShowWhoPaused", true, "Shows who paused (\"P2 PAUSED\" in their colour) above the pause menu when 2 or more players are in.");
        PadLayout.Load(Config);
        SFQoL.QolConfig.DropOld(Config);

        // Only these eight entries are hooked, so changing LockPause or ShowWhoPaused does not
        // raise Changed.
        foreach (var e in new ConfigEntryBase[] { Bloom, Vignette, Aberration, PauseBlur, Brightness, Contrast, Saturation, Grain })
        {
            Hook(e);
        }

        // One subscriber serves every hooked entry, so any graphics change reapplies all the
        // settings at once.
        Changed += delegate
        {
            Graphics.Apply();
            GraphicsMenu.Refresh();
        };

        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
        LobbyLeak.Init();
        Logger.LogInfo(Name + " " + Version + " loaded.");
    }

    private static void Hook(ConfigEntryBase e)
    {
        // The event is looked up on the entry's runtime type by reflection, so one handler works
        // for entries of every value type.
        e.GetType().GetEvent("SettingChanged").AddEventHandler(e, new EventHandler(delegate
        {
            // Changed has no subscribers until Awake adds its handler, so it is checked for null
            // before it is raised.
            if (Changed != null)
            {
                Changed();
            }
        }));
    }
}

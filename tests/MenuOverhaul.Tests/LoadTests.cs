/*
 * Checks what loading the plug-in does. It binds ten settings with their defaults, writes each key
 * to the config file and patches a list of game methods under the plug-in's Harmony id. The load
 * log must end with the loaded message and hold no warnings. A second test checks the menu parts
 * the game starts with.
 */
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace MenuOverhaul.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadingBindsTheSettingsWritesThemPatchesTheGameAndSaysSo()
        {
            Host.Start();
            var config = Chainloader.PluginInfos[Plugin.Guid].Instance.Config;
            Assert.Equal(10, config.Count);
            Assert.Equal(Level.Default, Plugin.Bloom.DefaultValue);
            Assert.Equal(50, Plugin.Brightness.DefaultValue);
            Assert.Equal(Amount.Off, Plugin.Grain.DefaultValue);
            Assert.True((bool)Plugin.LockPause.DefaultValue);
            string file = File.ReadAllText(Host.ConfigFile);
            // Each key must begin a line in the written file, so the leading newline keeps a key
            // from matching inside another.
            foreach (var key in new[] { "Bloom", "Vignette", "ChromaticAberration", "PauseBlur", "Brightness", "Contrast",
                "Saturation", "FilmGrain", "OnlyPauserControlsMenu", "ShowWhoPaused" })
                Assert.Contains("\n" + key + " = ", file);

            // Collects "Type.Method" for every patched method whose patch owners include the
            // plug-in's GUID.
            var ours = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.Guid)).Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            foreach (var m in new[] { "PauseManager.Start", "PauseManager.CheckControllerInput", "KeybindingButtonHandler.GetInput",
                "ControllerHandler.CreatePlayer", "ControllerHandler.OnDeviceDetached", "MapSelectionHandler.Start", "TreadMill.Update" })
                Assert.Contains(m, ours);
            // Lower BepInEx log levels are more severe, so <= Warning catches warnings, errors and
            // fatal entries.
            Assert.DoesNotContain(Host.LoadLog, e => e.Level <= LogLevel.Warning);
            Assert.Contains(Host.LoadLog, e => e.Data.ToString() == "Menu Overhaul 1.0.5 loaded.");
        }

        [Fact]
        public void TheGameStartsWithEveryPartInstalled()
        {
            PauseManager pm = Host.Start();
            Assert.Empty(Host.Problems);
            Transform buttons = pm.transform.Find("Menu/Mask/Buttons");
            Assert.True(buttons.Find("Mods").gameObject.activeSelf);
            Assert.Equal("MODS", Host.Text(buttons.Find("Mods")));
            // The panel's Keybindings button is hidden. KEYBINDINGS shows up as a row of the
            // options grid, after GRAPHICS.
            Assert.False(buttons.Find("Keybindings").gameObject.activeSelf);
            Transform grid = pm.transform.Find("Menu/OptionsMask/Options/Grid");
            Assert.Equal("GRAPHICS", Host.Text(grid.Find("MenuOverhaul.Graphics/Text (1)")));
            Assert.Equal("KEYBINDINGS", Host.Text(grid.Find("MenuOverhaul.Keybindings/Text (1)")));
            Assert.NotNull(WeaponListPage.Instance);
            Assert.NotNull(MapPage.Instance);
        }
    }
}

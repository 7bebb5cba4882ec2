using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace MenuOverhaul.Tests
{
    // Stick Fight's spawn-rate mod, cut down to fixed rates: the Revolver (1) never drops, the Snake Pistol (24) gets nine more tickets.
    [BepInPlugin(Guid, "Spawn Rate Changer", "1.0.0")]
    public class SpawnRates : BaseUnityPlugin
    {
        public const string Guid = "stickfight.spawnratechanger";

        private void Awake()
        {
            new Harmony(Guid).Patch(AccessTools.Method(typeof(WeaponSelectionHandler), "GenerateWeaponRarityArray"),
                postfix: new HarmonyMethod(typeof(SpawnRates), nameof(Rates)));
        }

        /// <summary>
        /// Harmony fills this from the private field m_WeaponRaritiesArray by the name after the
        /// three underscores. Renaming the field breaks the patch.
        /// </summary>
        private static void Rates(List<byte> ___m_WeaponRaritiesArray)
        {
            // As a postfix, this edits the finished array, one byte per ticket.
            ___m_WeaponRaritiesArray.RemoveAll(b => b == 1);
            // Only a weapon already present gains tickets, so one 24 becomes ten.
            if (___m_WeaponRaritiesArray.Contains(24)) for (int i = 0; i < 9; i++) ___m_WeaponRaritiesArray.Add(24);
        }
    }

    // Stick Fight's poison-guns mod, as far as others see it: its setting.
    [BepInPlugin("stickfight.poisonguns", "Poison Guns", "1.0.0")]
    public class PoisonGuns : BaseUnityPlugin
    {
        internal static ConfigEntry<bool> Replace;

        private void Awake()
        {
            Replace = Config.Bind("General", "ReplaceSnakeGuns", true, "Offline, poison guns take the snake guns' places.");
        }
    }
}

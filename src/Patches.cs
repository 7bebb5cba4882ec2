/*
 * Harmony prefixes on OptionsButton's left and right steps send the keybinding row to
 * KeybindPage.Toggle and graphics rows to GraphicsMenu.Move, returning false so the game's own
 * step is skipped; any other button runs the game's step. A Start postfix then puts the stored
 * values back.
 */
using HarmonyLib;

namespace MenuOverhaul;

[HarmonyPatch(typeof(OptionsButton), nameof(OptionsButton.MoveIndexRight))]
static class MoveRightPatch
{
   static bool Prefix(OptionsButton __instance)
   {
      if (KeybindPage.IsOurs(__instance)) { KeybindPage.Toggle(); return false; }
      // This runs before the graphics check, so when AtEnd is true the step is skipped for any
      // button, ours or the game's.
      if (Sliders.AtEnd(__instance, 100)) return false;
      if (!GraphicsMenu.IsOurs(__instance)) return true;
      GraphicsMenu.Move(__instance, 1);
      return false;
   }
}

[HarmonyPatch(typeof(OptionsButton), nameof(OptionsButton.MoveIndexLeft))]
static class MoveLeftPatch
{
   static bool Prefix(OptionsButton __instance)
   {
      if (KeybindPage.IsOurs(__instance)) { KeybindPage.Toggle(); return false; }
      if (Sliders.AtEnd(__instance, 0)) return false;
      if (!GraphicsMenu.IsOurs(__instance)) return true;
      GraphicsMenu.Move(__instance, -1);
      return false;
   }
}

/// <summary>The game fills in each button when it starts, over what Build set;
/// put our values back afterwards.</summary>
[HarmonyPatch(typeof(OptionsButton), "Start")]
static class ButtonStartPatch
{
   static void Postfix(OptionsButton __instance)
   {
      // Refresh rewrites every graphics row, not just this button.
      if (GraphicsMenu.IsOurs(__instance)) GraphicsMenu.Refresh();
   }
}

namespace MenuOverhaul
{
    using System;
    using System.Collections.Generic;
    using System.Reflection.Emit;
    using HarmonyLib;

    // Lowers the loop bound in KeybindingButtonHandler.GetInput from 9 to 7: the first constant 9
    // that feeds a less-than comparison is replaced; if none is found the method is left alone.
    [HarmonyPatch(typeof(KeybindingButtonHandler), "GetInput")]
    internal static class MouseButtonFix
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> code)
        {
            List<CodeInstruction> ins = new List<CodeInstruction>(code);
            bool found = false;
            // i + 1 bound keeps ins[i + 1] valid, and the loop stops after the first replacement.
            for (int i = 0; i + 1 < ins.Count && !found; i++)
            {
                CodeInstruction c = ins[i];
                // The constant 9 may be stored in the short or the long load form.
                bool nine = (c.opcode == OpCodes.Ldc_I4_S || c.opcode == OpCodes.Ldc_I4) && Convert.ToInt32(c.operand) == 9;
                OpCode next = ins[i + 1].opcode;
                if (!nine || (next != OpCodes.Blt && next != OpCodes.Blt_S && next != OpCodes.Clt)) continue;

                // Labels and blocks move to the new instruction so branches and exception blocks
                // that pointed at it still work.
                ins[i] = new CodeInstruction(OpCodes.Ldc_I4_7) { labels = c.labels, blocks = c.blocks };
                found = true;
            }
            if (!found) Plugin.Log.LogWarning("KEYBINDINGS mouse button fix: the game's loop wasn't found; left as it is.");
            return ins;
        }
    }
}

/*
 * Clears departed people from each treadmill's private person list, which is read through a
 * Harmony field reference. Remove drops the entries matching one controller's character
 * information from every treadmill. An Update prefix drops entries that are null or have lost
 * their information or rigidbodies, and it runs before each treadmill update.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace MenuOverhaul
{
    // The treadmill fails to remove a departing person.

    internal static class TreadMillFix
    {
        private static readonly AccessTools.FieldRef<TreadMill, List<TreadmillPerson>> people =
            AccessTools.FieldRefAccess<TreadMill, List<TreadmillPerson>>("treadmillPeople");

        public static void Remove(Controller c)
        {
            if (c == null)
                return;

            CharacterInformation info = c.GetComponent<CharacterInformation>();
            foreach (TreadMill tm in Object.FindObjectsOfType<TreadMill>())
            {
                List<TreadmillPerson> list = people(tm);
                // Null entries are dropped as well; if the controller has no CharacterInformation,
                // entries whose info is null also match.
                if (list != null && list.Count > 0)
                    list.RemoveAll(p => p == null || p.info == info);
            }
        }

        private static bool Gone(TreadmillPerson p)
        {
            // An entry counts as gone if its info is missing, its rig array is empty, or any of
            // its rigidbodies has been destroyed.
            if (p == null || p.info == null || p.rigs == null || p.rigs.Length == 0)
                return true;
            foreach (Rigidbody rig in p.rigs)
                if (rig == null)
                    return true;
            return false;
        }

        [HarmonyPatch(typeof(TreadMill), "Update")]
        private static class UpdatePatch
        {
            private static void Prefix(TreadMill __instance)
            {
                List<TreadmillPerson> list = people(__instance);
                if (list == null || list.Count == 0)
                    return;
                list.RemoveAll(TreadMillFix.Gone);
            }
        }
    }
}

/*
 * Keeps TextMeshPro label meshes current. Set writes only changed text, and Sync notices outside
 * changes against a string the caller holds; both rebuild the mesh only on active, enabled labels.
 */
using TMPro;
using UnityEngine;

namespace MenuOverhaul
{
    internal static class Texts
    {
        public static void Set(TMP_Text t, string s)
        {
            if (t == null)
                return;
            if (s == null)
                s = "";
            if (t.text == s)
                return;
            t.text = s;
            if (t.isActiveAndEnabled)
                t.ForceMeshUpdate();
        }

        public static void Sync(TMP_Text t, ref string seen)
        {
            if (t == null)
                return;
            string s = t.text;
            // The check compares references, so an equal string in a new instance still counts as
            // a change.
            if ((object)s == (object)seen)
                return;
            seen = s;
            if (t.isActiveAndEnabled)
                t.ForceMeshUpdate();
        }
    }
}

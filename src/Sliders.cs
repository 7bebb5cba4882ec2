/*
 * Tracks option buttons along with their label text, so percentage-style options can be recognized
 * and their shown value compared with an end value. Clear empties the list, and Add registers each
 * button once.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MenuOverhaul
{
    internal static class Sliders
    {
        private sealed class Row
        {
            public GameObject Button;
            public TMP_Text Text;
        }

        private static readonly List<Row> rows = new List<Row>();

        public static void Clear()
        {
            rows.Clear();
        }

        public static void Add(OptionsButton b)
        {
            if (b == null)
                return;
            foreach (Row r in rows)
                if (r.Button == b.gameObject)
                    return;
            rows.Add(new Row { Button = b.gameObject, Text = b.GetComponentInChildren<TMP_Text>(true) });
        }

        /// <summary>
        /// Needs at least three values, each an integer from 0 to 100; for example {"0","50","100"}
        /// passes, and {"0","100"} fails on count.
        /// </summary>
        public static bool IsPercent(OptionsButton b)
        {
            if (b == null || b.values == null || b.values.Length < 3)
                return false;
            foreach (string v in b.values)
            {
                int n;
                if (!int.TryParse(v, out n) || n < 0 || n > 100)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the label's current text rather than the values array; an unregistered button or a
        /// missing label gives false.
        /// </summary>
        public static bool AtEnd(OptionsButton b, int end)
        {
            foreach (Row r in rows)
                if (r.Button == b.gameObject && r.Text != null)
                {
                    int n;
                    return int.TryParse(r.Text.text, out n) && n == end;
                }
            return false;
        }
    }
}

/*
 * Re-wraps text for a TextMeshPro label into lines of similar width. Balance splits the text on
 * newlines and then into sentences, and Split breaks each sentence by measuring candidate lines
 * with the label itself. Balance and Height set the font size and turn auto-sizing off only for
 * the measurement, then restore both.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MenuOverhaul
{
    internal static class TextWrap
    {
        public static string Balance(TMP_Text t, string text, float size, float width)
        {
            if (t == null || string.IsNullOrEmpty(text) || width <= 0)
                return text;

            // Measurement goes through the label's own settings, so the size is forced and
            // auto-sizing is disabled, then both are restored in finally even if measuring throws.
            float savedSize = t.fontSize;
            bool auto = t.enableAutoSizing;
            t.enableAutoSizing = false;
            t.fontSize = size;

            try
            {
                List<string> lines = new List<string>();
                foreach (string line in text.Split('\n'))
                    foreach (string s in Sentences(line))
                        lines.AddRange(Split(t, s, width));
                return string.Join("\n", lines.ToArray());
            }
            finally
            {
                t.fontSize = savedSize;
                t.enableAutoSizing = auto;
            }
        }

        // Break after a full stop or question or exclamation mark.

        private static List<string> Sentences(string text)
        {
            List<string> list = new List<string>();
            int start = 0;

            // The loop stops one short, so a mark at the very end goes to the tail; a break also
            // needs a space after the mark.
            for (int i = 0; i + 1 < text.Length; i++)
            {
                char c = text[i];
                if (c != '.' && c != '!' && c != '?')
                    continue;
                if (text[i + 1] != ' ')
                    continue;

                // The word before the mark is checked: a single letter, or a word holding another
                // dot such as "e.g", is not taken as a sentence end.
                int sp = text.LastIndexOf(' ', i) + 1;
                string word = text.Substring(sp, i - sp);
                if (word.Length <= 1 || word.IndexOf('.') >= 0)
                    continue;

                Add(list, text.Substring(start, i + 1 - start));
                // Skips both the mark and the space that follows it.
                start = i + 2;
            }

            if (start < text.Length)
                Add(list, text.Substring(start));
            return list;
        }

        private static void Add(List<string> list, string s)
        {
            s = s.Trim();
            if (s.Length > 0)
                list.Add(s);
        }

        private static List<string> Split(TMP_Text t, string s, float width)
        {
            List<string> list = new List<string>();
            string[] w = s.Split(' ');
            // A sentence that already fits, or that is a single word, is returned unsplit.
            float one = Width(t, s);

            if (one <= width || w.Length < 2)
            {
                list.Add(s);
                return list;
            }

            // Line counts are tried from the least the width allows up to one word per line; for
            // example, text 300 wide in 250 starts at k = 2. The first layout whose last line fits
            // is returned.
            for (int k = Mathf.CeilToInt(one / width); k <= w.Length; k++)
            {
                list.Clear();
                // This is the ideal width for each line when the sentence is spread over k lines.
                float each = one / k;
                int i = 0;

                int split;
                for (int line = 0; line < k - 1 && i < w.Length; i = split, line++)
                {
                    split = i + 1;
                    float best = float.MaxValue;
                    string built = "";

                    for (int j = i; j < w.Length; j++)
                    {
                        built = built.Length == 0 ? w[j] : built + " " + w[j];
                        float wd = Width(t, built);
                        // A line stops growing once it overflows, but it always takes at least one
                        // word, even if that word alone is too wide.
                        if (wd > width && j > i)
                            break;

                        float d = Mathf.Abs(wd - each);
                        char c = w[j].Length > 0 ? w[j][w[j].Length - 1] : ' ';
                        // Ending a line after a comma, colon or semicolon earns a bonus of 30% of
                        // the target width, except on the final word.
                        if (c == ',' || c == ':' || c == ';')
                            if (j < w.Length - 1)
                                d -= each * 0.3f;
                        if (d < best)
                        {
                            best = d;
                            split = j + 1;
                        }
                    }

                    list.Add(string.Join(" ", w, i, split - i));
                }

                // The remaining words form the last line; if that line is too wide, the next
                // larger k is tried.
                if (i < w.Length)
                {
                    string last = string.Join(" ", w, i, w.Length - i);
                    if (Width(t, last) > width)
                        continue;
                    list.Add(last);
                }
                return list;
            }

            // When no line count works, the sentence is kept whole.
            list.Clear();
            list.Add(s);
            return list;
        }

        public static float Height(TMP_Text t, string text, float size)
        {
            float savedSize = t.fontSize;
            bool auto = t.enableAutoSizing;
            t.enableAutoSizing = false;
            t.fontSize = size;
            try
            {
                return t.GetPreferredValues(text).y;
            }
            finally
            {
                t.fontSize = savedSize;
                t.enableAutoSizing = auto;
            }
        }

        private static float Width(TMP_Text t, string s)
        {
            return t.GetPreferredValues(s).x;
        }
    }
}

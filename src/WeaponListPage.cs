/*
 * Builds a replacement weapon page from the game's own category rows and hides those rows once the
 * page is built. Create finds the rows under the handler and reads each row's toggle and weapon
 * toggles into Cat and Item lists. It then builds the page and conceals the game's rows. Every
 * override answers the base page by reading or flipping the game's own Toggle components, so a
 * change here is a change to the game's selection. Snapshot counts how many copies of each weapon
 * index the handler's bag holds, and ItemRight and Describe turn those counts into drop shares.
 * DrawExtra hands the highlighted weapon to WeaponStats for the preview model and figures.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using HarmonyLib;

namespace MenuOverhaul
{
    // Replaces the pause menu's weapon screen with a page that lists every weapon under the game's category rows. X switches every weapon in a category.
    internal sealed class WeaponListPage : TwoPanePage
    {
        /// <summary>
        /// Weapon may stay null when no weapon record matches the toggle's label; Name is the
        /// trimmed, upper-cased label.
        /// </summary>
        private sealed class Item { public UnityEngine.UI.Toggle Toggle; public WeaponSelectionHandler.SingleWeaponUI Weapon; public string Name; }
        /// <summary>
        /// Items keep the row's grid order, which is the index the base page uses for i.
        /// </summary>
        private sealed class Cat { public UnityEngine.UI.Toggle Toggle; public string Name; public readonly List<Item> Items = new List<Item>(); }

        /// <summary>
        /// These delegates read private fields by name: the weapon records, the bag of weapon
        /// indices the draw uses, and the pause menu's weapon-screen animation.
        /// </summary>
        private static readonly AccessTools.FieldRef<WeaponSelectionHandler, List<WeaponSelectionHandler.SingleWeaponUI>> weaponsRef =
            AccessTools.FieldRefAccess<WeaponSelectionHandler, List<WeaponSelectionHandler.SingleWeaponUI>>("m_Weapons");
        private static readonly AccessTools.FieldRef<WeaponSelectionHandler, List<byte>> bagRef =
            AccessTools.FieldRefAccess<WeaponSelectionHandler, List<byte>>("m_WeaponRaritiesArray");
        private static readonly AccessTools.FieldRef<PauseManager, CodeStateAnimation> weaponAnimRef =
            AccessTools.FieldRefAccess<PauseManager, CodeStateAnimation>("weaponAnim");

        // How many tickets each weapon index holds in the game's weapon bag.
        private static readonly Dictionary<byte, int> odds = new Dictionary<byte, int>();
        /// <summary>
        /// Equals the bag's length, so a weapon's share is its count over this. For example, a bag
        /// of [3, 3, 7] gives {3: 2, 7: 1} and a total of 3.
        /// </summary>
        private static int oddsTotal;

        // Counts the tickets of every weapon in the handler's bag.
        public static void Snapshot(WeaponSelectionHandler handler)
        {
            List<byte> bag = bagRef(handler);
            // Clearing first makes a new snapshot replace the old counts. A null bag leaves both
            // empty, which blanks the odds column.
            odds.Clear();
            oddsTotal = 0;
            if (bag == null) return;
            foreach (byte b in bag) { int n; odds.TryGetValue(b, out n); odds[b] = n + 1; oddsTotal++; }
        }

        /// <summary>
        /// Set only after a build succeeds, and cleared only by that same page's OnDestroy.
        /// </summary>
        internal static WeaponListPage Instance;
        /// <summary>
        /// DrawExtra rebuilds the preview only when the highlighted item differs from this one.
        /// </summary>
        private Item previewed;

        public static void Create(WeaponSelectionHandler handler)
        {
            // The first tag's parent is taken as the frame that holds every row. With no tags
            // there is nothing to attach to, so creation throws.
            WeaponCategoryTAG[] tags = handler.GetComponentsInChildren<WeaponCategoryTAG>();
            if (tags.Length == 0) throw new Exception("the game's weapon rows weren't found");
            Transform frame = tags[0].transform.parent;
            // The handler's root is tried first, then the whole scene.
            PauseManager pause = handler.transform.root.GetComponent<PauseManager>();
            if (pause == null) pause = UnityEngine.Object.FindObjectOfType<PauseManager>();
            if (pause == null) throw new Exception("the pause menu wasn't found");

            // The close button is the frame's child named "Button", or else the first child with a
            // Button. It may stay null and is passed to Init as is.
            Button close = null;
            Transform possible = frame.Find("Button");
            if (possible != null) close = possible.GetComponent<Button>();
            if (close == null) foreach (Transform tr in frame) if (tr.GetComponent<Button>() != null) { close = tr.GetComponent<Button>(); break; }
            // Passing false to SetParent keeps local values, so the page is laid out inside the
            // frame and drawn on the frame's layer.
            GameObject page = new GameObject("MenuOverhaul.WeaponPage", typeof(RectTransform));
            page.layer = frame.gameObject.layer;
            page.transform.SetParent(frame, false);
            WeaponListPage p = page.AddComponent<WeaponListPage>();
            // If building fails, the game's rows come back and the page goes.
            try
            {
                // Read must fill cats before Build, because Build goes through the overrides that
                // index cats. The rows are hidden last.
                p.Read(handler, tags);
                p.UsePreview();
                p.Init((RectTransform)page.transform, close, pause);
                p.Build();
                foreach (WeaponCategoryTAG t in tags) p.Hide(t.transform);
                p.Hide(frame.Find("Selector"));
            }
            catch
            {
                // Destroying the CanvasGroups that Hide recorded brings the rows back. Rethrowing
                // leaves Instance at its previous value.
                foreach (CanvasGroup cg in p.concealed) if (cg != null) UnityEngine.Object.DestroyImmediate(cg);
                p.RestoreBack();
                UnityEngine.Object.DestroyImmediate(page);
                throw;
            }
            Instance = p;
        }

        // Hides one of the game's rows or its selector and keeps the canvas group that does it.
        private void Hide(Transform t) { if (t == null) return; Conceal(t.gameObject); concealed.Add(t.GetComponent<CanvasGroup>()); }

        private readonly List<Cat> cats = new List<Cat>();
        private readonly List<CanvasGroup> concealed = new List<CanvasGroup>();
        /// <summary>
        /// Checked on every call. It is true only while the chainloader lists a plugin with this
        /// id.
        /// </summary>
        private static bool ShowOdds { get { return BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("stickfight.spawnratechanger"); } }

        private void Read(WeaponSelectionHandler handler, WeaponCategoryTAG[] tags)
        {
            // A missing list is treated as empty, so every Item's Weapon stays null.
            List<WeaponSelectionHandler.SingleWeaponUI> all = weaponsRef(handler) ?? new List<WeaponSelectionHandler.SingleWeaponUI>();
            foreach (WeaponCategoryTAG tag in tags)
            {
                Transform t = tag.transform.Find("Toggle"), g = tag.transform.Find("Grid");
                // A row needs a child named Toggle that holds a Toggle, and a child named Grid;
                // any other row is skipped.
                if (t == null || g == null || t.GetComponent<UnityEngine.UI.Toggle>() == null) continue;
                Cat c = new Cat { Toggle = t.GetComponent<UnityEngine.UI.Toggle>() };
                TextMeshProUGUI label = t.GetComponentInChildren<TextMeshProUGUI>();
                // The label's text is used, or the tag object's name when the label is missing or
                // empty, then trimmed and upper-cased.
                c.Name = (label != null && !string.IsNullOrEmpty(label.text) ? label.text : tag.name).Trim().ToUpperInvariant();
                foreach (UnityEngine.UI.Toggle tg in g.GetComponentsInChildren<UnityEngine.UI.Toggle>())
                {
                    TextMeshProUGUI name = tg.GetComponentInChildren<TextMeshProUGUI>();
                    string wname = name != null ? name.text : "";
                    // The match is by case-insensitive name, preferring a record whose Category
                    // equals the tag object's name, then any record with that name. Otherwise it
                    // is null, which gives zero tickets and a preview index of -1.
                    WeaponSelectionHandler.SingleWeaponUI ui = all.Find(x => string.Equals(x.WeaponName, wname, StringComparison.OrdinalIgnoreCase) && x.Category == tag.name)
                                                         ?? all.Find(x => string.Equals(x.WeaponName, wname, StringComparison.OrdinalIgnoreCase));
                    c.Items.Add(new Item { Toggle = tg, Weapon = ui, Name = wname.Trim().ToUpperInvariant() });
                }
                // Empty rows are dropped, so c counts only the rows kept.
                if (c.Items.Count > 0) cats.Add(c);
            }
        }

        protected override bool IsOpen
        {
            get
            {
                // The page counts as open only while the game is paused and the weapon animation's
                // state1 is false.
                if (pause == null || !PauseManager.isPaused) return false;
                CodeStateAnimation a = weaponAnimRef(pause);
                return a != null && !a.state1;
            }
        }
        protected override int CategoryCount { get { return cats.Count; } }
        protected override string CategoryName(int c) { return cats[c].Name; }
        protected override bool CategoryOn(int c) { return cats[c].Toggle.isOn; }
        /// <summary>
        /// Only c is bounds-checked here; i must already be in range.
        /// </summary>
        protected override int ItemCount(int c) { return c >= 0 && c < cats.Count ? cats[c].Items.Count : 0; }
        protected override string ItemName(int c, int i) { return cats[c].Items[i].Name; }
        protected override bool ItemOn(int c, int i) { return c >= 0 && c < cats.Count && cats[c].Items[i].Toggle.isOn; }
        /// <summary>
        /// The right column is empty unless odds are shown and the snapshot holds tickets.
        /// </summary>
        protected override string ItemRight(int c, int i) { return ShowOdds && oddsTotal > 0 ? Percent(Chance(cats[c].Items[i])) : ""; }

        /// <summary>
        /// With the bag above, weapon 3 has 2 tickets and a Chance of 2/3. A null Weapon, or an
        /// index absent from the bag, gives 0.
        /// </summary>
        private static int Tickets(Item it) { int n = 0; if (it.Weapon != null) odds.TryGetValue(it.Weapon.WeaponIndex, out n); return n; }
        private static float Chance(Item it) { return oddsTotal <= 0 ? 0f : (float)Tickets(it) / oddsTotal; }

        protected override void ToggleCategory(int c) { cats[c].Toggle.isOn = !cats[c].Toggle.isOn; }
        protected override void ToggleItem(int c, int i) { UnityEngine.UI.Toggle tg = cats[c].Items[i].Toggle; tg.isOn = !tg.isOn; }
        protected override void SetItems(int c, bool on)
        {
            List<Item> items = cats[c].Items;
            // Only toggles whose state differs from on are written.
            foreach (Item it in items) if (it.Toggle.isOn != on) it.Toggle.isOn = on;
        }

        protected override void Describe(int c, int item, out string title, out string line)
        {
            Cat cat = cats[c];
            // A negative item describes the category itself.
            if (item < 0)
            {
                title = cat.Name;
                int on = 0; float share = 0f;
                // share sums every weapon's chance, whether on or off. on counts the toggles that
                // are on, for example "2 OF 3 ON".
                foreach (Item i in cat.Items) { if (i.Toggle.isOn) on++; share += Chance(i); }
                // An off category shows only SWITCHED OFF, whatever its weapons' states.
                line = cat.Toggle.isOn ? Join(on + " OF " + cat.Items.Count + " ON", ShowOdds ? Percent(share) + " OF DROPS" : "") : "SWITCHED OFF"; return;
            }
            Item it = cat.Items[item];
            // The category name trails the weapon's name in smaller grey rich text.
            title = it.Name + "  <size=70%><color=#999999>" + cat.Name + "</color></size>";
            // The weapon's own toggle is checked first, then its category, then its tickets.
            // Tickets is checked before ShowOdds, so a weapon absent from the last snapshot reads
            // NEVER DROPS even when odds are hidden.
            if (!it.Toggle.isOn) line = "OFF";
            else if (!cat.Toggle.isOn) line = "ITS CATEGORY IS OFF";
            else if (Tickets(it) == 0) line = "NEVER DROPS";
            else if (!ShowOdds) line = "ON";
            else line = Percent(Chance(it)) + " OF DROPS  -  " + Tickets(it) + (Tickets(it) == 1 ? " TICKET" : " TICKETS") + " IN THE DRAW";
        }
        protected override string Hints(bool inList)
        {
            // inList selects the hints for the weapon list; otherwise the category hints are
            // returned.
            return inList ? "A ON/OFF     X ALL ON/OFF     LB/RB CATEGORY     B BACK"
                          : "A CATEGORY ON/OFF     X ALL ON/OFF     > WEAPONS     LB/RB CATEGORY     B CLOSE";
        }
        // The highlighted weapon's model and figures in the preview.
        protected override void DrawExtra(int c, int item)
        {
            // item is clamped into the category's range. An empty or out-of-range category yields
            // null.
            Item it = c >= 0 && c < cats.Count && cats[c].Items.Count > 0 ? cats[c].Items[Mathf.Clamp(item, 0, cats[c].Items.Count - 1)] : null;
            if (it == previewed) return;
            previewed = it;
            // -1 makes PrefabWeapon return null, so the model gets null and Lines returns empty
            // text.
            int index = it == null || it.Weapon == null ? -1 : it.Weapon.WeaponIndex;
            GameObject prefab = WeaponStats.PrefabWeapon(index);
            ShowModel(prefab);
            Weapon w = prefab != null ? prefab.GetComponent<Weapon>() : null;
            PreviewText.text = PreviewBlock(WeaponStats.Lines(w, index), WeaponStats.Note(index, w));
        }

        /// <summary>
        /// Clearing only when Instance is this page keeps an older page's destruction from clearing
        /// a newer page.
        /// </summary>
        private void OnDestroy() { if (Instance == this) Instance = null; }
    }
}

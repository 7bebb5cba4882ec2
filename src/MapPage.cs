/*
 * Builds a replacement page inside the game's map selection screen and feeds it the game's own
 * category and map objects. Create reads the handler's category list, finds the pause menu, adds
 * the page as a child of the handler's transform, and runs the base class's Init and Build. Only
 * then does it hide the game's other children, leaving the close button visible. The overrides
 * answer the base page by index straight from those category and map objects, so the page and the
 * game's screen share one state. Map changes write IsLocallyActive and then call the game's
 * UpdateSavedData. Instance points at the page only after a build that did not throw, and it is
 * cleared when that page is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace MenuOverhaul
{
    // Replaces the pause menu's paged map screen with a page that lists every map under the game's map categories. X switches every map in a category.
    internal sealed class MapPage : TwoPanePage
    {
        /// <summary>
        /// Gives the handler's own list object rather than a copy, so the page reads and changes
        /// the same MapCategoryUI entries the game's screen uses.
        /// </summary>
        private static readonly AccessTools.FieldRef<MapSelectionHandler, List<MapSelectionHandler.MapCategoryUI>> categoriesRef =
            AccessTools.FieldRefAccess<MapSelectionHandler, List<MapSelectionHandler.MapCategoryUI>>("m_Categories");
        /// <summary>
        /// IsOpen reads this animation's state1 to tell whether the map screen is showing.
        /// </summary>
        private static readonly AccessTools.FieldRef<PauseManager, CodeStateAnimation> mapAnimRef =
            AccessTools.FieldRefAccess<PauseManager, CodeStateAnimation>("mapAnim");
        /// <summary>
        /// Invoked with no arguments after every map change made through this page.
        /// </summary>
        private static readonly MethodInfo saveM = AccessTools.Method(typeof(MapSelectionHandler), "UpdateSavedData");

        /// <summary>
        /// Set only at the end of a Create that did not throw; OnDestroy clears it.
        /// </summary>
        internal static MapPage Instance;
        private MapSelectionHandler handler;
        private List<MapSelectionHandler.MapCategoryUI> cats;

        public static void Create(MapSelectionHandler handler)
        {
            // An absent or empty list throws before any object is made, so this failure leaves the
            // scene untouched.
            List<MapSelectionHandler.MapCategoryUI> cats = categoriesRef(handler);
            if (cats == null || cats.Count == 0) throw new Exception("the game's map categories weren't found");
            Transform frame = handler.transform;
            // The pause menu is looked for on the root of the handler's hierarchy first, then
            // anywhere in the scene.
            PauseManager pause = frame.root.GetComponent<PauseManager>();
            if (pause == null) pause = UnityEngine.Object.FindObjectOfType<PauseManager>();
            if (pause == null) throw new Exception("the pause menu wasn't found");

            // A child named Button that holds a Button stays visible and is handed to Init;
            // without one, close is null and every other child is hidden.
            Transform possible = frame.Find("Button");
            Button close = possible != null ? possible.GetComponent<Button>() : null;
            GameObject page = new GameObject("MenuOverhaul.MapPage", typeof(RectTransform));
            // The page takes the frame's layer, and SetParent with false keeps its local
            // RectTransform values instead of preserving a world position.
            page.layer = frame.gameObject.layer;
            page.transform.SetParent(frame, false);
            MapPage p = page.AddComponent<MapPage>();
            p.handler = handler;
            // Both are set before Init and Build, so any override those call already has the
            // handler and its categories.
            p.cats = cats;
            // If building fails, the game's screen comes back and the page goes.
            try
            {
                p.Init((RectTransform)page.transform, close, pause);
                p.Build();
                // Hiding runs last and inside the try, so a failure part-way through still reaches
                // the catch, which removes the canvas groups gathered so far.
                foreach (Transform t in frame)
                    if (t != page.transform && (close == null || t != close.transform)) p.Hide(t);
            }
            catch
            {
                // Null entries, where Hide found no canvas group, are skipped; DestroyImmediate
                // removes the groups and the page before the exception is rethrown, rather than at
                // frame end.
                foreach (CanvasGroup cg in p.concealed) if (cg != null) UnityEngine.Object.DestroyImmediate(cg);
                p.RestoreBack();
                UnityEngine.Object.DestroyImmediate(page);
                // The exception goes on unchanged, and Instance keeps whatever it held before this
                // call.
                throw;
            }
            Instance = p;
        }

        // Hides one of the game's parts of the screen and keeps the canvas group that does it.
        private void Hide(Transform t) { Conceal(t.gameObject); concealed.Add(t.GetComponent<CanvasGroup>()); }

        private readonly List<CanvasGroup> concealed = new List<CanvasGroup>();

        // The game keeps the map choices itself.
        private void Save() { saveM.Invoke(handler, null); }

        /// <summary>
        /// A missing pause menu or animation counts as closed; otherwise the page is open while the
        /// game is paused and state1 is false.
        /// </summary>
        protected override bool IsOpen
        {
            get
            {
                if (pause == null || !PauseManager.isPaused) return false;
                CodeStateAnimation a = mapAnimRef(pause);
                return a != null && !a.state1;
            }
        }
        protected override int CategoryCount { get { return cats.Count; } }
        /// <summary>
        /// Names are trimmed and upper-cased, so a category named " Arena " shows as ARENA.
        /// </summary>
        protected override string CategoryName(int c) { return cats[c].CategoryName.Trim().ToUpperInvariant(); }
        protected override bool CategoryOn(int c) { return cats[c].IsActive; }
        /// <summary>
        /// For c outside 0 to Count-1, ItemCount gives 0 and ItemOn gives false, while the other
        /// overrides index cats directly.
        /// </summary>
        protected override int ItemCount(int c) { return c >= 0 && c < cats.Count ? cats[c].CategoryMaps.Count : 0; }
        protected override string ItemName(int c, int i) { return cats[c].CategoryMaps[i].MapName.Trim().ToUpperInvariant(); }
        protected override bool ItemOn(int c, int i) { return c >= 0 && c < cats.Count && cats[c].CategoryMaps[i].IsLocallyActive; }

        // The game's toggle sets the category and saves.
        protected override void ToggleCategory(int c) { cats[c].CategoryToggle.isOn = !cats[c].CategoryToggle.isOn; }
        /// <summary>
        /// Flips the map's own flag and saves at once; the category's switch is not touched.
        /// </summary>
        protected override void ToggleItem(int c, int i)
        {
            MapSelectionHandler.SingleMapUI m = cats[c].CategoryMaps[i];
            m.IsLocallyActive = !m.IsLocallyActive;
            Save();
        }
        /// <summary>
        /// Every map in the category gets the same value, whatever each held before, and the save
        /// runs once for the whole category.
        /// </summary>
        protected override void SetItems(int c, bool on)
        {
            foreach (MapSelectionHandler.SingleMapUI m in cats[c].CategoryMaps) m.IsLocallyActive = on;
            Save();
        }

        protected override void Describe(int c, int item, out string title, out string line)
        {
            MapSelectionHandler.MapCategoryUI cat = cats[c];
            string name = CategoryName(c);
            // A negative item describes the category itself; otherwise item indexes that
            // category's maps.
            if (item < 0)
            {
                title = name;
                int on = 0;
                foreach (MapSelectionHandler.SingleMapUI m in cat.CategoryMaps) if (m.IsLocallyActive) on++;
                // For a switched-on category with 3 of its 5 maps on, the line reads "3 OF 5 ON";
                // a switched-off category reads "SWITCHED OFF" whatever its maps say.
                line = cat.IsActive ? on + " OF " + cat.CategoryMaps.Count + " ON" : "SWITCHED OFF";
                return;
            }
            MapSelectionHandler.SingleMapUI map = cat.CategoryMaps[item];
            // The category name follows the map name as smaller grey rich text.
            title = ItemName(c, item) + "  <size=70%><color=#999999>" + name + "</color></size>";
            // The map's own flag is checked first: an off map reads OFF even in an off category,
            // and an on map in an off category reads ITS CATEGORY IS OFF.
            line = !map.IsLocallyActive ? "OFF" : !cat.IsActive ? "ITS CATEGORY IS OFF" : "ON";
        }
        protected override string Hints(bool inList)
        {
            return inList ? "A ON/OFF     X ALL ON/OFF     LB/RB CATEGORY     B BACK"
                          : "A CATEGORY ON/OFF     X ALL ON/OFF     > MAPS     LB/RB CATEGORY     B CLOSE";
        }

        /// <summary>
        /// Clears Instance only if it still points here, so destroying an older page does not drop
        /// a newer one.
        /// </summary>
        private void OnDestroy() { if (Instance == this) Instance = null; }
    }
}

/*
 * Builds and runs a two-pane menu page on a 1920 by 1080 root: a masked, scrolling category list
 * on the left, a masked item list beside it, an info title and line below them, a hint row, and
 * optionally a preview frame with wrapped text. A derived page supplies all content through the
 * abstract and virtual members, such as names, counts, on/off state, toggles, descriptions and
 * values, while this class owns the row objects, their navigation and their drawing. A page calls
 * Init, then UsePreview if wanted, then Build; after that, Opened schedules a rebuild and a
 * selection. Each frame, Update rebuilds when dirty, follows the EventSystem selection, handles
 * bumper, wheel, toggle-all and value input, scrolls both panes and redraws every row. Item rows
 * are pooled and reused across categories, while category rows are destroyed and recreated on
 * every rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SFQoL;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MenuOverhaul
{
    // Shared base for pages laid out as a category list on the left and an item list on
    // the right with a details panel underneath.
    public abstract class TwoPanePage : MonoBehaviour
    {
        /// <summary>
        /// Pane geometry in canvas units, measured from the root's centre. LeftX and LeftW place
        /// the category pane; PaneY and PaneH are shared by both panes.
        /// </summary>
        protected const float LeftX = -720f;
        protected const float LeftW = 440f;
        /// <summary>
        /// Not const because UsePreview moves the item pane to x -35 and narrows it to 870, which
        /// leaves room for the preview column at PreviewX.
        /// </summary>
        protected float ListX = 235f;
        protected float ListW = 1410f;
        protected const float PaneY = -10f;
        protected const float PaneH = 640f;
        /// <summary>
        /// Category rows are 46 tall on a 52 pitch and item rows are 50 tall on a 56 pitch, which
        /// leaves a 6-unit gap between rows. The step values also set content heights and drive
        /// Scroll.
        /// </summary>
        private const float CatH = 46f;
        private const float CatStep = 52f;
        private const float RowH = 50f;
        private const float RowStep = 56f;
        /// <summary>
        /// Centre x and size of the preview frame. PreviewW is also the width that preview text is
        /// wrapped to.
        /// </summary>
        protected const float PreviewX = 685f;
        protected const float PreviewW = 510f;
        protected const float PreviewH = 268f;
        // Inset from the item list's edges to its content
        private const float Inset = 20f;
        // Info panel
        private const float InfoLeft = -470f;
        /// <summary>
        /// The info panel spans 1410 units (940 minus -470), so Build centres its texts at x 235,
        /// which matches the unnarrowed item list.
        /// </summary>
        private const float InfoRight = 940f;
        private const float InfoTitleY = -388f;
        private const float InfoLineY = -438f;
        /// <summary>
        /// Vertical centre used by PlaceBack for the Back button, level with the space between the
        /// info title and info line.
        /// </summary>
        private const float BackY = -412f;
        /// <summary>
        /// Dark is used for text and ticks on a white selected row, Dim for off or inactive
        /// entries, and SelBox for the tick box of the selected item.
        /// </summary>
        protected static readonly Color Dark = new Color(0.169f, 0.169f, 0.169f);
        protected static readonly Color Dim = new Color(0.45f, 0.45f, 0.45f);
        private static readonly Color SelBox = new Color(0.78f, 0.78f, 0.78f);

        /// <summary>
        /// Assigned by Init; every pane, text and preview element is parented under it, so Init
        /// must run before Build.
        /// </summary>
        protected RectTransform root;
        // Pages using a preview narrow the item list and show a framed preview on the
        // right for the selected item's model and description
        private bool usePreview;
        protected Image PreviewFrame;
        protected TextMeshProUGUI PreviewText;
        /// <summary>
        /// Created lazily by ShowModel. Update switches it to running only while the page is open.
        /// </summary>
        private ModelView modelView;
        // Per-frame repeat state for value spinners so holding a direction keeps stepping
        private int repeatDir;
        /// <summary>
        /// repeatAt is the unscaled time of the next repeat step. waitRelease blocks stepping after
        /// a selection change until the direction is let go.
        /// </summary>
        private float repeatAt;
        private bool waitRelease;

        private RectTransform catContent;
        private RectTransform rowContent;
        private CanvasGroup rowFade;
        private TextMeshProUGUI infoTitle;
        private TextMeshProUGUI infoLine;
        private TextMeshProUGUI hints;
        private TextMeshProUGUI emptyNote;
        protected Button back;
        protected PauseManager pause;

        /// <summary>
        /// cats holds one entry per category in display order. rows holds the visible item rows for
        /// the shown category, and pool holds hidden rows kept for reuse.
        /// </summary>
        private readonly List<CatRow> cats = new List<CatRow>();
        private readonly List<ItemRow> rows = new List<ItemRow>();
        private readonly List<ItemRow> pool = new List<ItemRow>();
        /// <summary>
        /// Position in cats of the category whose items are listed, not the page's category number;
        /// -1 means none is shown.
        /// </summary>
        private int shown = -1;
        /// <summary>
        /// Starts true so the first open builds the lists.
        /// </summary>
        private bool dirty = true;
        // Last selection seen, so a change of selection can reset the value repeat
        private GameObject lastSelected;
        /// <summary>
        /// Passed by reference to Texts.Sync each frame for the preview text.
        /// </summary>
        private string previewSeen;
        private bool backMoved;
        /// <summary>
        /// Original anchors, position and size of Back, saved by PlaceBack so that RestoreBack can
        /// put the button back exactly.
        /// </summary>
        private Vector2 backAnchorMin, backAnchorMax, backPos, backSize;
        /// <summary>
        /// Progress of the item fade and slide from 0 to 1; at 1 no animation runs.
        /// </summary>
        private float rowAnim = 1f;

        private sealed class CatRow
        {
            /// <summary>
            /// Category number passed to the page's members. Rebuild creates rows in order, so it
            /// equals the row's position in cats.
            /// </summary>
            public int Index;
            public GameObject Go;
            public Button Button;
            public Image Bg;
            public TextMeshProUGUI Name, Count;
            // Count text is cached and only reformatted when the state or counts change
            public bool Counted, CountOn;
            public int CountN, CountTotal;
            public string CountText;
        }

        private sealed class ItemRow
        {
            /// <summary>
            /// Item number within the shown category. MakeRow reassigns it whenever a pooled row is
            /// reused.
            /// </summary>
            public int Index;
            public GameObject Go;
            public Button Button;
            /// <summary>
            /// Box is the check box and Tick its inner square. Tick is shown only while the item is
            /// on.
            /// </summary>
            public Image Bg, Box, Tick;
            public TextMeshProUGUI Name, Right;
            // Extra column for pages whose items carry an adjustable value (bars, speeds)
            public TextMeshProUGUI Value;
        }

        /// <summary>
        /// Contract a page fills in: c is a category number from 0 to CategoryCount - 1, and i is
        /// an item number from 0 to ItemCount(c) - 1.
        /// </summary>
        protected abstract int CategoryCount { get; }
        protected abstract string CategoryName(int c);
        protected abstract bool CategoryOn(int c);
        protected abstract int ItemCount(int c);
        protected abstract string ItemName(int c, int i);
        protected virtual string ItemRight(int c, int i) { return ""; }
        protected abstract bool ItemOn(int c, int i);
        protected abstract void ToggleCategory(int c);
        protected abstract void ToggleItem(int c, int i);
        protected abstract void SetItems(int c, bool on);
        /// <summary>
        /// Called with item -1 when a category row rather than an item is selected. Its results
        /// fill the info title and line.
        /// </summary>
        protected abstract void Describe(int c, int item, out string title, out string line);
        /// <summary>
        /// inList is true while an item row is selected and false while a category row is selected.
        /// </summary>
        protected abstract string Hints(bool inList);
        /// <summary>
        /// Gates everything Update does and cancels SelectFirst when the page has closed in the
        /// meantime.
        /// </summary>
        protected abstract bool IsOpen { get; }
        /// <summary>
        /// Called during Rebuild, after the old category rows are destroyed and before
        /// CategoryCount is read, so a page can recompute its data here.
        /// </summary>
        protected virtual void Refresh() { }
        /// <summary>
        /// Runs last in HandleInput each frame, unless a bumper, Backspace or wheel action returned
        /// first.
        /// </summary>
        protected virtual void ExtraInput(InControl.InputDevice d) { }
        // Called every frame with the current selection
        protected virtual void DrawExtra(int c, int item) { }
        /// <summary>
        /// Runs at the end of Build, after the preview elements exist and before Back is
        /// repositioned.
        /// </summary>
        protected virtual void BuildExtra() { }
        // Value column; left/right steps it when implemented by the page
        protected virtual bool HasValueColumn { get { return false; } }
        protected virtual string ItemValue(int c, int i) { return ""; }
        // Live items read white, others read dim. Overridable for pages whose per-item
        // state is not a single on/off
        protected virtual Color ItemValueColor(int c, int i, bool live)
        {
            return live ? Color.white : Dim;
        }
        /// <summary>
        /// Receives -1 or 1 from arrow or d-pad input, or the mouse wheel value itself when Shift
        /// is held in WheelInput.
        /// </summary>
        protected virtual void StepItemValue(int c, int i, int dir) { }
        protected virtual void ResetItemValue(int c, int i) { }

        /// <summary>
        /// Centres the root on its parent and sizes it to 1920 by 1080, so all layout constants are
        /// offsets from the screen centre.
        /// </summary>
        protected void Init(RectTransform r, Button back, PauseManager pause)
        {
            r.anchorMin = r.anchorMax = r.pivot = new Vector2(0.5f, 0.5f);
            r.anchoredPosition = Vector2.zero;
            r.sizeDelta = new Vector2(1920f, 1080f);
            root = r;
            this.back = back;
            this.pause = pause;
        }

        // Call before Build to give this page the preview/details right column
        protected void UsePreview()
        {
            // Must be called before Build. Build reads usePreview, Pane reads ListX and ListW, and
            // MakeRow sizes new item rows from ListW.
            usePreview = true;
            ListX = -35f;
            ListW = 870f;
        }

        protected void Build()
        {
            // Each call returns the scrolling content inside a masked viewport. The left pane
            // holds category rows and the right pane holds item rows.
            catContent = Pane("Categories", LeftX, LeftW);
            rowContent = Pane("Items", ListX, ListW);
            // Items fade and slide in when the selected category changes
            rowFade = rowContent.gameObject.AddComponent<CanvasGroup>();

            // Parented to the item pane rather than its scrolling content, so the note neither
            // scrolls nor fades with rowFade.
            emptyNote = Ui.Text(rowContent.parent, "Empty", "NOTHING HERE", 40f, Dim, TextAlignmentOptions.Center);
            emptyNote.rectTransform.sizeDelta = new Vector2(ListW, 60f);
            emptyNote.gameObject.SetActive(false);

            // Width is 1410 and the centre is -470 + 705 = 235, so both info texts start at the
            // panel's left edge.
            float infoW = InfoRight - InfoLeft;
            infoTitle = Ui.Text(root, "InfoTitle", "", 44f, Color.white, TextAlignmentOptions.Left);
            Place(infoTitle.rectTransform, InfoLeft + infoW / 2f, InfoTitleY, infoW, 70f);
            infoLine = Ui.Text(root, "InfoLine", "", 30f, Ui.Grey, TextAlignmentOptions.Left);
            Place(infoLine.rectTransform, InfoLeft + infoW / 2f, InfoLineY, infoW, 60f);
            hints = Ui.Text(root, "Hints", "", 26f, Dim, TextAlignmentOptions.Right);
            Place(hints.rectTransform, 130f, -492f, 1620f, 36f);

            if (usePreview)
            {
                // 16:9 preview panel on the right of the content area. The text window
                // starts just below the preview's bottom edge and ends above the hint row
                const float PreviewCenterY = 310f, PreviewBottomPad = 20f, HintsGap = -330f;
                PreviewFrame = Ui.Box(root, "PreviewFrame", Ui.Strip,
                    new Vector2(PreviewX, PreviewCenterY - PreviewH / 2f), new Vector2(PreviewW, PreviewH), false);
                PreviewText = Ui.Text(root, "PreviewText", "", 30f, Ui.Grey, TextAlignmentOptions.TopLeft);
                PreviewText.enableWordWrapping = true;
                // Text window trace: infoTop = 310 - 268 - 20 = 22, infoH = 22 + 330 = 352, so the
                // text is centred at y -154 and runs down to -330.
                float infoTop = PreviewCenterY - PreviewH - PreviewBottomPad;
                float infoH = infoTop - HintsGap;
                Place(PreviewText.rectTransform, PreviewX, infoTop - infoH / 2f, PreviewW, infoH);
            }
            // Runs after the preview elements are created, so a page's BuildExtra can use
            // PreviewFrame and PreviewText.
            BuildExtra();
            PlaceBack();
        }

        // Points the preview frame at the given model, creating the renderer on demand
        protected void ShowModel(GameObject source)
        {
            // Does nothing on pages that never called UsePreview.
            if (PreviewFrame == null) return;
            if (modelView == null)
            {
                // With no renderer yet and nothing to show, no renderer is created. Once one
                // exists, Show is called even with a null source.
                if (source == null) return;
                modelView = PreviewFrame.gameObject.AddComponent<ModelView>();
                modelView.Init(PreviewFrame.transform as RectTransform);
            }
            modelView.Show(source);
        }

        // Arranges preview text so each line fills the panel and the last line never hangs
        // alone below a full one
        protected string WrapPreview(string text)
        {
            if (PreviewText == null || string.IsNullOrEmpty(text)) return text;
            // Balances line breaks for the preview's current font size across the full preview
            // width.
            return TextWrap.Balance(PreviewText, text, PreviewText.fontSize, PreviewW);
        }

        // Assembles the preview body: stats on their own line, then the note in caps with
        // a smaller blank line between the two
        protected string PreviewBlock(string stats, string note)
        {
            // With no note the result is the stats alone, or an empty string when stats is also
            // null.
            if (string.IsNullOrEmpty(note)) return stats ?? "";
            string wrapped = WrapPreview(note.Trim().ToUpperInvariant());
            // Example: stats "SPEED 4" and note "fast" give "SPEED 4", a 45%-height blank line,
            // then the balanced "FAST".
            return string.IsNullOrEmpty(stats) ? wrapped : stats + "\n<size=45%> </size>\n" + wrapped;
        }

        // Rebuild the lists on next open
        public void MarkDirty() { dirty = true; }

        /// <summary>
        /// Saves Back's layout and then re-anchors the button to the centre while keeping its
        /// current size. Its left edge ends up at x -940 and its vertical centre at BackY, whatever
        /// its pivot is. For example, a 200-wide button with pivot x 0.5 gets anchored x -840.
        /// </summary>
        private void PlaceBack()
        {
            if (back == null) return;
            RectTransform rt = back.transform as RectTransform;
            backAnchorMin = rt.anchorMin;
            backAnchorMax = rt.anchorMax;
            backPos = rt.anchoredPosition;
            backSize = rt.sizeDelta;
            backMoved = true;
            // Size is read before the anchors change, because with stretched anchors sizeDelta is
            // not the button's real size.
            Vector2 size = rt.rect.size;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = new Vector2(-940f + rt.pivot.x * size.x,
                BackY + (rt.pivot.y - 0.5f) * size.y);
        }

        /// <summary>
        /// Undoes PlaceBack for a page that hands Back back to another menu. The backMoved flag
        /// makes repeated calls harmless.
        /// </summary>
        protected void RestoreBack()
        {
            if (!backMoved || back == null) return;
            RectTransform rt = back.transform as RectTransform;
            rt.anchorMin = backAnchorMin;
            rt.anchorMax = backAnchorMax;
            rt.sizeDelta = backSize;
            rt.anchoredPosition = backPos;
            backMoved = false;
        }

        /// <summary>
        /// The viewport is PaneH tall at (x, PaneY) and clips with RectMask2D. The content is
        /// anchored and pivoted at its top centre, so raising its y offset scrolls rows up into
        /// view.
        /// </summary>
        private RectTransform Pane(string name, float x, float w)
        {
            RectTransform pane = Ui.Rect(root, name);
            Place(pane, x, PaneY, w, PaneH);
            pane.gameObject.AddComponent<RectMask2D>();
            RectTransform content = Ui.Rect(pane, "Content");
            content.anchorMin = content.anchorMax = new Vector2(0.5f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.sizeDelta = new Vector2(w, PaneH);
            content.anchoredPosition = Vector2.zero;
            return content;
        }

        /// <summary>
        /// Sets only position and size; anchors and pivot are left as they are.
        /// </summary>
        protected static void Place(RectTransform rt, float x, float y, float w, float h)
        {
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(w, h);
        }

        // Hides a game object through a zero-alpha CanvasGroup and stops it taking input
        protected static void Conceal(GameObject go)
        {
            if (go == null) return;
            CanvasGroup g = go.GetComponent<CanvasGroup>();
            if (g == null) g = go.AddComponent<CanvasGroup>();
            g.alpha = 0f;
            g.interactable = false;
            g.blocksRaycasts = false;
        }

        /// <summary>
        /// Recreates every category row and shows the same category again. The current selection is
        /// recorded first, because once the rows are destroyed the old objects no longer match
        /// anything.
        /// </summary>
        private void Rebuild()
        {
            dirty = false;
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            // Only restore a selection afterwards if it was inside the lists
            bool selectedInLists = CatAt(selected) >= 0;
            ItemRow selRow = SelectedRow();
            int selRowIndex = selRow != null ? rows.IndexOf(selRow) : -1;
            // Kept by name because Refresh may change how many categories there are and their
            // order.
            string selectedCategory = shown >= 0 && shown < cats.Count ? CategoryName(cats[shown].Index) : null;
            foreach (CatRow c in cats) Destroy(c.Go);
            cats.Clear();
            Refresh();
            // Both arguments are k here: the category number and the display position coincide.
            for (int k = 0; k < CategoryCount; k++) cats.Add(MakeCat(k, cats.Count));
            // A count rebuild must not jump the user to a different category: find the
            // same category again by name and keep its item selection
            int index = -1;
            if (selectedCategory != null)
                for (int k = 0; k < cats.Count && index < 0; k++)
                    if (CategoryName(cats[k].Index) == selectedCategory) index = k;
            // Resetting shown and clearing rows stops Show from returning early on an unchanged
            // index, so the item rows are rebuilt for the new counts.
            shown = -1;
            ClearRows();
            // If the category is no longer found by name, the first one is shown.
            Show(index >= 0 ? index : 0, false);
            WireCategories();
            if (EventSystem.current == null) return;
            // A selection outside the lists, such as Back or nothing at all, is left untouched.
            if (!selectedInLists && selRowIndex < 0) return;
            // An item selection returns to the same row position, clamped to the new count: row 7
            // with only 5 items left becomes row 4. Otherwise focus goes to the shown category.
            GameObject target = selRowIndex >= 0 && rows.Count > 0
                ? rows[Mathf.Min(selRowIndex, rows.Count - 1)].Go
                : shown >= 0 && shown < cats.Count ? cats[shown].Go : null;
            if (target != null) EventSystem.current.SetSelectedGameObject(target);
        }

        private int CatAt(GameObject go)
        {
            if (go == null) return -1;
            for (int i = 0; i < cats.Count; i++) if (cats[i].Go == go) return i;
            return -1;
        }

        /// <summary>
        /// index is the category number and i is the display slot. The centre of slot i sits at -23
        /// - 52i, so slot 0's 46-tall row touches the top of the pane.
        /// </summary>
        private CatRow MakeCat(int index, int i)
        {
            CatRow row = new CatRow();
            row.Index = index;
            RectTransform rt = Ui.Rect(catContent, "Category " + i);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            Place(rt, 0f, -23f - i * CatStep, LeftW, CatH);
            row.Go = rt.gameObject;
            row.Bg = rt.gameObject.AddComponent<Image>();
            row.Bg.color = Ui.Strip;
            row.Button = rt.gameObject.AddComponent<Button>();
            row.Button.transition = Selectable.Transition.None;
            row.Button.targetGraphic = row.Bg;
            // The lambda reads row.Index when clicked, so a click always toggles this row's
            // current category.
            row.Button.onClick.AddListener(() => ToggleCategory(row.Index));

            row.Name = Ui.Text(rt, "Name", "", 38f, Color.white, TextAlignmentOptions.Left);
            Place(row.Name.rectTransform, PaneY, 0f, LeftW - 60f, CatH);
            row.Count = Ui.Text(rt, "Count", "", 30f, Ui.Grey, TextAlignmentOptions.Right);
            Place(row.Count.rectTransform, 0f, 0f, LeftW - 40f, CatH);

            // Content grows past the viewport once there are enough rows; for example, 15
            // categories make it 780 tall instead of 640.
            catContent.sizeDelta = new Vector2(LeftW, Mathf.Max(PaneH, (i + 1) * CatStep));
            return row;
        }

        /// <summary>
        /// index is a position in cats. Showing the category that is already shown returns early,
        /// so reselecting it neither rebuilds rows nor restarts the animation. With no categories
        /// at all, only the empty note is shown.
        /// </summary>
        private void Show(int index, bool animate)
        {
            if (cats.Count == 0)
            {
                ClearRows();
                shown = -1;
                emptyNote.gameObject.SetActive(true);
                return;
            }
            index = Mathf.Clamp(index, 0, cats.Count - 1);
            if (index == shown) return;
            shown = index;
            ClearRows();
            int count = ItemCount(cats[index].Index);
            // Rows are built in order, so each row's item number equals its display slot.
            for (int i = 0; i < count; i++) rows.Add(MakeRow(i, i));
            // Content height covers every row, for example 12 items give 672; the list is also
            // scrolled back to the top.
            rowContent.sizeDelta = new Vector2(ListW, Mathf.Max(PaneH, count * RowStep));
            rowContent.anchoredPosition = Vector2.zero;
            // Only visible when the category has no items
            emptyNote.gameObject.SetActive(rows.Count == 0);
            WireRows();
            WireCategories();
            // An animated show starts the fade at 0 and Update advances it. A non-animated show
            // forces full alpha in case a fade was interrupted.
            rowAnim = animate ? 0f : 1f;
            if (!animate) rowFade.alpha = 1f;
        }

        private void ClearRows()
        {
            // Rows are hidden and pooled rather than destroyed, and MakeRow takes them back from
            // the end of the pool.
            foreach (ItemRow row in rows) { row.Go.SetActive(false); pool.Add(row); }
            rows.Clear();
        }

        /// <summary>
        /// A reused row keeps the layout it was created with, from ListW and HasValueColumn. Only
        /// its item number, name and vertical slot are updated here.
        /// </summary>
        private ItemRow MakeRow(int index, int i)
        {
            ItemRow row;
            if (pool.Count > 0)
            {
                row = pool[pool.Count - 1]; pool.RemoveAt(pool.Count - 1);
                row.Go.SetActive(true);
            }
            else
            {
                row = new ItemRow();
                RectTransform rt = Ui.Rect(rowContent, "Item");
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
                row.Go = rt.gameObject;
                row.Bg = rt.gameObject.AddComponent<Image>();
                row.Button = rt.gameObject.AddComponent<Button>();
                row.Button.transition = Selectable.Transition.None;
                row.Button.targetGraphic = row.Bg;
                ItemRow captured = row;
                // The click reads the shown category at click time, so a pooled row toggles items
                // correctly in whichever category it is displaying.
                row.Button.onClick.AddListener(() =>
                {
                    if (shown >= 0 && shown < cats.Count) ToggleItem(cats[shown].Index, captured.Index);
                });
                // The box centre sits 35 units in from the row's left edge; with ListW 1410 that
                // is x -670.
                row.Box = Ui.Box(rt, "Box", Ui.Item, new Vector2(-ListW / 2f + Inset + 15f, 0f), new Vector2(30f, 30f), false);
                row.Tick = Ui.Box(row.Box.transform, "Tick", Color.white, Vector2.zero, new Vector2(18f, 18f), false);
                row.Name = Ui.Text(rt, "Name", "", 38f, Color.white, TextAlignmentOptions.Left);
                // The name column leaves 300 units for the box and right-hand texts. With ListW
                // 1410, nameW is 1110, centred at -80, so its left edge is at -635.
                float nameW = ListW - 300f;
                Place(row.Name.rectTransform, -ListW / 2f + 40f + 30f + nameW / 2f, 0f, nameW, RowH);
                // Right-hand window shrinks on pages with a value column so long
                // estimates never run under the values
                float rightEdge = ListW / 2f - Inset - (HasValueColumn ? 170f : 0f);
                row.Right = Ui.Text(rt, "Right", "", 30f, Ui.Grey, TextAlignmentOptions.Right);
                Place(row.Right.rectTransform, rightEdge - 100f, 0f, 200f, RowH);
                row.Value = Ui.Text(rt, "Value", "", 34f, Color.white, TextAlignmentOptions.Center);
                // The value column is centred 90 units in from the row's right edge, so its
                // 140-unit width ends 20 units in, at the Inset.
                Place(row.Value.rectTransform, ListW / 2f - Inset - 70f, 0f, ValueW, RowH);
                // Hidden on pages without values, but created on every row regardless.
                row.Value.gameObject.SetActive(HasValueColumn);
            }
            row.Index = index;
            row.Go.name = "Item " + index;
            Place(row.Go.transform as RectTransform, 0f, -25f - i * RowStep, ListW, RowH);
            return row;
        }

        private const float ValueW = 140f;

        /// <summary>
        /// Explicit navigation: up and down walk the categories, and down from the last one reaches
        /// Back. Right leads into the items only from the shown category, and only when it has any.
        /// </summary>
        private void WireCategories()
        {
            for (int i = 0; i < cats.Count; i++)
            {
                Navigation nav = new Navigation();
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnUp = i > 0 ? cats[i - 1].Button : null;
                nav.selectOnDown = i < cats.Count - 1 ? cats[i + 1].Button : back;
                nav.selectOnRight = rows.Count > 0 && i == shown ? rows[0].Button : null;
                cats[i].Button.navigation = nav;
            }
            if (back != null)
            {
                Navigation nav = back.navigation;
                nav.mode = Navigation.Mode.Explicit;
                // From Back, up returns to the shown category and right jumps to the last item
                // row.
                nav.selectOnUp = shown >= 0 && shown < cats.Count ? cats[shown].Button : null;
                nav.selectOnRight = rows.Count > 0 ? rows[rows.Count - 1].Button : null;
                // Nothing below or to the left of Back
                nav.selectOnDown = null;
                nav.selectOnLeft = null;
                back.navigation = nav;
            }
        }

        /// <summary>
        /// Down from the last row reaches Back. Left returns to the category except on value pages,
        /// where left and right step the value instead.
        /// </summary>
        private void WireRows()
        {
            Selectable backCat = shown >= 0 && shown < cats.Count ? cats[shown].Button : null;
            for (int i = 0; i < rows.Count; i++)
            {
                Navigation nav = new Navigation();
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnUp = i > 0 ? rows[i - 1].Button : null;
                nav.selectOnDown = i < rows.Count - 1 ? rows[i + 1].Button : back;
                nav.selectOnLeft = HasValueColumn ? null : backCat;
                rows[i].Button.navigation = nav;
            }
        }

        /// <summary>
        /// StopAllCoroutines cancels a SelectFirst still pending from an earlier open, so only one
        /// selection is applied.
        /// </summary>
        public void Opened()
        {
            // Rebuild the lists and select the shown category once the menu has settled
            dirty = true;
            StopAllCoroutines();
            StartCoroutine(SelectFirst());
        }

        /// <summary>
        /// Waits two end-of-frame points so the menu's own activation and selection settle first.
        /// It then rebuilds if Update has not already done so, and focuses the shown category, or
        /// the first one when shown is -1.
        /// </summary>
        private IEnumerator SelectFirst()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            if (!IsOpen) yield break;
            if (dirty) Rebuild();
            int index = Mathf.Clamp(shown, 0, cats.Count - 1);
            if (cats.Count > 0 && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(cats[index].Go);
        }

        /// <summary>
        /// Returns true when it consumed a back press. It acts only while an item row is selected,
        /// and yields when Escape is pressed this frame so Escape goes to whatever else handles it.
        /// Action2 counts only from a device the pause lock owns and only without the Command
        /// button.
        /// </summary>
        public bool BackToCategories()
        {
            if (Input.GetKeyDown(KeyCode.Escape) || !IsOpen) return false;
            if (SelectedRow() == null) return false;
            bool pressed = false;
            foreach (InControl.InputDevice d in InControl.InputManager.Devices)
                if (PauseLock.Owns(d) && d.Action2.WasPressed && !d.CommandWasPressed) pressed = true;
            // Right click backs out only while the keyboard owns the pause menu
            if (PauseLock.KeyboardOwns && Input.GetMouseButtonDown(1)) pressed = true;
            if (!pressed) return false;
            SelectCategory();
            return true;
        }

        private void SelectCategory()
        {
            if (shown >= 0 && shown < cats.Count && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(cats[shown].Go);
        }

        protected virtual void Update()
        {
            // The model renderer runs only while the page is open.
            if (modelView != null) modelView.Running = IsOpen;
            // Clearing lastSelected makes the first frame after reopening count as a selection
            // change, which sets waitRelease.
            if (!IsOpen) { lastSelected = null; return; }
            if (dirty) Rebuild();
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            int cat = CatAt(selected);
            // Moving the selection onto another category shows that category's items with the
            // fade.
            if (cat >= 0 && cat != shown) Show(cat, true);
            if (selected != lastSelected)
            {
                // Changing items mid-hold must not carry one item's repeat onto another
                lastSelected = selected;
                repeatDir = 0;
                // A direction still held when the selection arrives does not step the new item
                // until it is released.
                waitRelease = true;
            }
            // Gamepad input only moves a selection while a visible control owns one, so
            // with nothing selected the lists never react to the stick or the d-pad
            if (selected == null && cats.Count > 0)
            {
                InControl.InputDevice device = MenuDevice();
                // Any button, or a stick or d-pad push past 0.5, restores focus to the shown
                // category; the rest of this frame's input is skipped.
                if (device != null && (device.AnyButton.IsPressed || device.Direction.Vector.magnitude > 0.5f))
                {
                    SelectCategory();
                    return;
                }
            }
            HandleInput(cat);
            if (rowAnim < 1f)
            {
                // Lasts 0.16 seconds of unscaled time, so it still plays while Time.timeScale is
                // 0. The curve is an ease-out cubic: at rowAnim 0.5, e is 0.875, alpha is 0.875
                // and the x offset is 5.
                rowAnim = Mathf.Min(1f, rowAnim + Time.unscaledDeltaTime / 0.16f);
                float e = 1f - (1f - rowAnim) * (1f - rowAnim) * (1f - rowAnim);
                rowFade.alpha = e;
                // Settles at the page's resting position instead of drifting right
                Vector2 p = rowContent.anchoredPosition;
                p.x = (1f - e) * 40f;
                rowContent.anchoredPosition = p;
            }
            // Follows a selected category, otherwise the shown one. The item pane is only scrolled
            // while an item row is selected.
            Scroll(catContent, cat >= 0 ? cat : shown, CatStep);
            ItemRow row = SelectedRow();
            Scroll(rowContent, row != null ? rows.IndexOf(row) : -1, RowStep);
            Draw(selected);
        }

        /// <summary>
        /// Keyboard keys count only while the keyboard owns the pause menu, so another player's
        /// keys do not drive this page.
        /// </summary>
        internal static bool KeyDown(KeyCode k)
        {
            return PauseLock.KeyboardOwns && Input.GetKeyDown(k);
        }

        private static bool KeyHeld(KeyCode k)
        {
            return PauseLock.KeyboardOwns && Input.GetKey(k);
        }

        /// <summary>
        /// Order matters: a bumper switch returns at once, toggle-all then Backspace come next, the
        /// wheel returns when it acts, and only then do value stepping and the page's extra input
        /// run.
        /// </summary>
        private void HandleInput(int cat)
        {
            InControl.InputDevice device = MenuDevice();
            // Bumpers jump between categories
            bool prev = (device != null && device.LeftBumper.WasPressed) || KeyDown(KeyCode.Q);
            bool next = (device != null && device.RightBumper.WasPressed) || KeyDown(KeyCode.E);
            bool toggleAll = (device != null && device.Action3.WasPressed) || KeyDown(KeyCode.X);
            ItemRow row = SelectedRow();
            if ((prev || next) && cats.Count > 0)
            {
                // Clamped rather than wrapped, so Q on the first category or E on the last one
                // keeps it shown.
                int index = Mathf.Clamp(shown + (next ? 1 : -1), 0, cats.Count - 1);
                Show(index, true);
                // When an item row was selected, focus stays in the list on the first row of the
                // new category; otherwise it goes to the category row.
                GameObject target = row != null && rows.Count > 0 ? rows[0].Go : cats[index].Go;
                if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(target);
                return;
            }
            else if (toggleAll && (row != null || cat >= 0))
            {
                AllOnOff();
            }
            // Backspace from an item row returns focus to its category.
            if (row != null && KeyDown(KeyCode.Backspace))
            {
                SelectCategory();
                return;
            }
            if (WheelInput(row, cat)) return;
            if (HasValueColumn) ValueInput(device, row, cat);
            ExtraInput(device);
        }

        // Mouse wheel moves the selection one step at a time; over the category pane, or
        // with a category selected, it moves between categories. With Shift held on a
        // selected value row it steps that row's value instead
        private bool WheelInput(ItemRow row, int ci)
        {
            // A positive wheel value moves toward earlier entries, since indices are reduced by w.
            // Shift with a selected value row sends w to StepItemValue instead.
            int w = MouseNav.Wheel;
            if (w == 0 || EventSystem.current == null) return false;
            int cat = shown >= 0 && shown < cats.Count ? cats[shown].Index : -1;
            if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                && HasValueColumn && row != null && cat >= 0)
            {
                StepItemValue(cat, row.Index, w);
                return true;
            }
            // Read as: over the category pane, or a category (not an item) is selected. The &&
            // binds tighter than ||.
            if (catContent != null && MouseNav.Over(catContent.parent as RectTransform)
                || (row == null && ci >= 0))
            {
                if (cats.Count == 0) return false;
                // For example, category 3 selected and w = 1 moves to category 2, clamped to the
                // list's ends.
                int index = Mathf.Clamp((ci >= 0 ? ci : shown) - w, 0, cats.Count - 1);
                Show(index, true);
                EventSystem.current.SetSelectedGameObject(cats[index].Go);
                return true;
            }
            if (rows.Count == 0) return false;
            int current = row != null ? rows.IndexOf(row) : -1;
            // With no row selected the wheel always lands on the first row; otherwise it moves by
            // -w, clamped to the list.
            int target = Mathf.Clamp(current < 0 ? 0 : current - w, 0, rows.Count - 1);
            EventSystem.current.SetSelectedGameObject(rows[target].Go);
            return true;
        }

        // Reset restores defaults; left/right steps the selected row's value, repeating
        // after a delay while held
        private void ValueInput(InControl.InputDevice d, ItemRow row, int ci)
        {
            // Reset applies to the selected item, or to every item of a selected category row.
            // Stepping needs a selected item row.
            int cat = shown >= 0 && shown < cats.Count ? cats[shown].Index : -1;
            if ((d != null && d.Action4.WasPressed) || KeyDown(KeyCode.R))
            {
                if (row != null && cat >= 0) ResetItemValue(cat, row.Index);
                else if (ci >= 0)
                    // On a category row, reset every item in that category
                    for (int i = 0; i < ItemCount(cats[ci].Index); i++) ResetItemValue(cats[ci].Index, i);
            }
            if (row == null || cat < 0)
            {
                repeatDir = 0;
                return;
            }
            int move = 0;
            // Left wins when both directions are held.
            if ((d != null && d.Direction.Left.IsPressed) || KeyHeld(KeyCode.LeftArrow)) move = -1;
            else if ((d != null && d.Direction.Right.IsPressed) || KeyHeld(KeyCode.RightArrow)) move = 1;
            float now = Time.unscaledTime;
            if (move == 0)
            {
                // Releasing the direction also lifts the wait set by a selection change.
                repeatDir = 0;
                waitRelease = false;
            }
            else if (waitRelease)
            {
                // Input still held from before this item was selected
            }
            else if (move != repeatDir)
            {
                // A new press or a change of direction steps at once, then after a 0.38 s pause
                // repeats every 0.07 s. Holding from t = 0 steps at 0, 0.38, 0.45, 0.52 and so on.
                repeatDir = move;
                repeatAt = now + 0.38f;
                StepItemValue(cat, row.Index, move);
            }
            else if (now >= repeatAt)
            {
                repeatAt = now + 0.07f;
                StepItemValue(cat, row.Index, move);
            }
        }

        protected static InControl.InputDevice MenuDevice()
        {
            // The input module's device, falling back to the active device; nothing
            // when that is the null device
            InControl.InControlInputModule module = EventSystem.current != null
                ? EventSystem.current.currentInputModule as InControl.InControlInputModule : null;
            // A module without a device also falls back to the active device.
            InControl.InputDevice device = module != null ? module.Device : InControl.InputManager.ActiveDevice;
            if (device == null) device = InControl.InputManager.ActiveDevice;
            return device != InControl.InputDevice.Null ? device : null;
        }

        /// <summary>
        /// Returns the item row holding the EventSystem selection, or null when a category, Back or
        /// anything else holds it.
        /// </summary>
        private ItemRow SelectedRow()
        {
            GameObject go = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (go == null) return null;
            foreach (ItemRow row in rows) if (row.Go == go) return row;
            return null;
        }

        // Keeps the row at index (or a category) inside the visible pane
        private void Scroll(RectTransform content, int index, float step)
        {
            // Trace: step 56, index 12 gives top 672 and bottom 728. From view 0 the target
            // becomes 88, clamped to content height - 640. The pane eases there by 1 - exp(-18 dt)
            // of the gap each frame, about 26% at 60 frames per second.
            if (index < 0) return;
            float top = index * step, bottom = top + step;
            float view = content.anchoredPosition.y;
            if (top < view) view = top;
            if (bottom > view + PaneH) view = bottom - PaneH;
            view = Mathf.Clamp(view, 0f, Mathf.Max(0f, content.sizeDelta.y - PaneH));
            Vector2 p = content.anchoredPosition;
            p.y = Mathf.Lerp(p.y, view, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 18f));
            content.anchoredPosition = p;
        }

        // Turns every item in the shown category on, or off when they are all on
        private void AllOnOff()
        {
            if (shown < 0 || shown >= cats.Count) return;
            int cat = cats[shown].Index;
            bool all = true;
            // A category with no items counts as all on, so toggle-all turns it off.
            for (int i = 0; i < ItemCount(cat); i++) if (!ItemOn(cat, i)) all = false;
            SetItems(cat, !all);
            // Turning items on also turns their category on
            if (!all && !CategoryOn(cat)) ToggleCategory(cat);
        }

        /// <summary>
        /// Runs every frame and re-reads all names, states, counts and values from the page, so
        /// changes made by the page show without a rebuild.
        /// </summary>
        private void Draw(GameObject sel)
        {
            for (int i = 0; i < cats.Count; i++)
            {
                CatRow row = cats[i];
                bool on = CategoryOn(row.Index);
                bool isSel = row.Go == sel;
                // The selected row is white, the shown but unselected category uses the item
                // colour, and the rest use the strip colour.
                row.Bg.color = isSel ? Color.white : i == shown ? Ui.Item : Ui.Strip;
                Texts.Set(row.Name, CategoryName(row.Index));
                row.Name.color = isSel ? Dark : on ? Color.white : Dim;
                int total = ItemCount(row.Index);
                int count = 0;
                for (int j = 0; j < total; j++) if (ItemOn(row.Index, j)) count++;
                if (!row.Counted || row.CountOn != on || row.CountN != count || row.CountTotal != total)
                {
                    row.Counted = true;
                    row.CountOn = on;
                    row.CountN = count;
                    row.CountTotal = total;
                    // Reads like "3/7" while the category is on, or "OFF" while it is off.
                    row.CountText = on ? count + "/" + total : "OFF";
                }
                Texts.Set(row.Count, row.CountText);
                row.Count.color = isSel ? Dark : on ? Ui.Grey : Dim;
            }
            int shownCat = shown >= 0 && shown < cats.Count ? cats[shown].Index : -1;
            bool catOn = shownCat >= 0 && CategoryOn(shownCat);
            foreach (ItemRow row in rows)
            {
                bool isSel = row.Go == sel;
                bool rowOn = ItemOn(shownCat, row.Index);
                // An item is live only when both it and its category are on. In an off category,
                // ticks still show but the names dim and the Right text is blank.
                bool live = rowOn && catOn;
                row.Bg.color = isSel ? Color.white : Ui.Strip;
                row.Box.color = isSel ? SelBox : Ui.Item;
                row.Tick.gameObject.SetActive(rowOn);
                row.Tick.color = isSel ? Dark : live ? Color.white : Dim;
                Texts.Set(row.Name, ItemName(shownCat, row.Index));
                row.Name.color = isSel ? Dark : live ? Color.white : Dim;
                Texts.Set(row.Right, live ? ItemRight(shownCat, row.Index) : "");
                row.Right.color = isSel ? Dark : Ui.Grey;
                if (HasValueColumn)
                {
                    string v = ItemValue(shownCat, row.Index) ?? "";
                    // The selected row's value is wrapped in arrows, such as "<  50%  >", to show
                    // that left and right change it; an empty value stays empty.
                    Texts.Set(row.Value, isSel && v.Length > 0 ? "<  " + v + "  >" : v);
                    row.Value.color = isSel ? Dark : ItemValueColor(shownCat, row.Index, live);
                }
            }
            ItemRow selRow = SelectedRow();
            int selCat = CatAt(sel);
            string title, line;
            // The info panel describes the selected item, or the selected category with item -1.
            // When neither is selected it clears the texts and hints but still calls DrawExtra
            // with -1.
            if (selRow != null && shownCat >= 0)
            {
                Describe(shownCat, selRow.Index, out title, out line);
                Texts.Set(hints, Hints(true));
                DrawExtra(shownCat, selRow.Index);
            }
            else if (selCat >= 0)
            {
                Describe(cats[selCat].Index, -1, out title, out line);
                Texts.Set(hints, Hints(false));
                DrawExtra(cats[selCat].Index, -1);
            }
            else
            {
                title = line = "";
                Texts.Set(hints, "");
                DrawExtra(shownCat, -1);
            }
            Texts.Set(infoTitle, title);
            Texts.Set(infoLine, line);
            // Called every frame, even on pages where PreviewText was never created.
            Texts.Sync(PreviewText, ref previewSeen);
        }

        protected static string Percent(float p)
        {
            // Values under a tenth of a percent read as <0.1% instead of 0.0%
            float percent = p * 100f;
            // p is a fraction. Examples: 0.0005 gives "<0.1%", 0.0523 gives "5.2%", 0.5 gives
            // "50%" and 0 gives "0.0%".
            return (percent > 0f && percent < 0.1f ? "<0.1" : percent.ToString(percent < 10f ? "0.0" : "0")) + "%";
        }

        // Joins the parts that are set with a spaced hyphen between them
        protected static string Join(params string[] parts)
        {
            // Null and empty parts are dropped: Join("A", null, "B") gives "A  -  B", and all
            // empty parts give an empty string.
            List<string> kept = new List<string>();
            foreach (string p in parts) if (!string.IsNullOrEmpty(p)) kept.Add(p);
            return string.Join("  -  ", kept.ToArray());
        }
    }
}

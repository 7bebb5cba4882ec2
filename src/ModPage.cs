/*
 * Adds a MODS entry to the game's pause menu and a page, cloned from the options screen, that
 * lists the mods with settings and edits each one. Install copies the Keybindings button and the
 * options screen, strips the game's behaviours from the copies and rewires their buttons; Current
 * is set only when both builds succeed. After Open fills the list from ModSettings.Collect, a
 * cursor and a scroll offset drive nine fixed row slots: Move, Change, Submit, Keep and the mouse
 * handling update them, and Show redraws slots, title and info text from them. Update keeps the
 * EventSystem selection on the lit row, handles the reset inputs and redraws every quarter second.
 * LateUpdate places the scroll bar and arrows after layout, and Back leaves a mod's editor before
 * it hides the page.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MenuOverhaul
{
    /// <summary>
    /// The MODS menu in the pause screen: a list of mods with settings, and an editor
    /// page for each of them.
    /// </summary>
    class ModPage : MonoBehaviour
    {
        /// <summary>
        /// Number of fixed row objects on the page; longer lists scroll through them, so data row r
        /// appears in slot r - offset.
        /// </summary>
        const int Slots = 9;
        readonly List<Slot> slots = new List<Slot>();
        static readonly Color ReadOnlyColor = new Color(0.55f, 0.55f, 0.55f);
        /// <summary>
        /// Replaced in BuildPage by the colours read from the copied options rows; white is only
        /// what they hold before that.
        /// </summary>
        Color labelColor = Color.white, valueColor = Color.white, backColor = Color.white;

        PauseManager pause;
        CodeStateAnimation anim;
        Button modsButton;
        TextMeshProUGUI title, info;
        Slot back;
        RectTransform arrows;
        RectTransform barRoot, scrollBar, scrollThumb;
        CodeAnimation leftBump, rightBump;
        /// <summary>
        /// Harmony accessor to the animation's private baseY, so BuildButton can move the pause
        /// panel's rest position together with its size.
        /// </summary>
        static readonly AccessTools.FieldRef<CodeStateAnimation, float> baseY = AccessTools.FieldRefAccess<CodeStateAnimation, float>("baseY");

        /// <summary>
        /// Assigned only once both builds in Install succeed, so a failed build leaves Showing
        /// false.
        /// </summary>
        internal static ModPage Current;
        public static bool Showing { get { return Current != null && Current.IsOpen; } }
        public GameObject ModsButton { get { return modsButton != null ? modsButton.gameObject : null; } }
        public bool IsOpen { get; private set; }

        List<ModInfo> mods = new List<ModInfo>();
        ModInfo current;
        /// <summary>
        /// cursor is a data row index, where the value RowCount stands for the Back button; offset
        /// is the data row shown in slot 0; listCursor keeps the mod-list position across editing a
        /// mod and across reopening the page.
        /// </summary>
        int cursor, offset, listCursor;
        /// <summary>
        /// lastStepAt starts far in the past so the first Change is never counted as a repeat.
        /// </summary>
        float refreshAt, lastStepAt = -10f;
        int repeats;
        bool dragging;

        public static void Install(PauseManager pm)
        {
            // Installing twice on the same pause manager does nothing.
            if (pm.GetComponent<ModPage>() != null) return;
            if (pm.pauseAnim == null || pm.optionsAnim == null) { Plugin.Log.LogWarning("Pause menu not found; no MODS button."); return; }
            var c = pm.gameObject.AddComponent<ModPage>();
            c.pause = pm;
            Current = null;           // nothing is showing; the page is still being built
            // If either build throws, the catch removes the MODS button, the copied page and this
            // component again, so the pause menu keeps its old layout.
            try { c.BuildButton(); c.BuildPage(); Current = c; }
            catch (Exception e)
            {
                Plugin.Log.LogError("Building the MODS menu failed: " + e);
                if (c.modsButton != null) { PauseButtons.Remove(pm, "Mods"); Destroy(c.modsButton.gameObject); }
                if (c.anim != null) Destroy(c.anim.gameObject);
                Destroy(c);
            }
        }

        // ----- building --------------------------------------------------------------------

        static GameObject Copy(GameObject src, string name, out GameObject holder)
        {
            // The copy is created under an inactive holder, so its scripts do not wake up before
            // Strip has removed the game's own behaviours.
            holder = new GameObject("ModMenuHolder");
            holder.SetActive(false);
            holder.transform.SetParent(src.transform.parent, false);
            var go = Instantiate(src, holder.transform, false);
            go.name = name;
            Strip(go);
            return go;
        }

        /// <summary>
        /// Moves a finished copy to its real parent at the given sibling index and discards the
        /// emptied holder.
        /// </summary>
        static void Place(GameObject c, GameObject holder, Transform parent, int sibling)
        {
            c.transform.SetParent(parent, false);
            c.transform.SetSiblingIndex(sibling);
            Destroy(holder);
        }

        /// <summary>
        /// A copied screen must not drive anything: of the game's own behaviours only the
        /// animation and text ones stay, and every button loses its clicks and navigation.
        /// </summary>
        static void Strip(GameObject g)
        {
            // Game behaviours are recognised by coming from PauseManager's assembly; UI and
            // TextMeshPro components from other assemblies are kept.
            var core = typeof(PauseManager).Assembly;
            foreach (var b in g.GetComponentsInChildren<MonoBehaviour>(true))
                if (b != null && b.GetType().Assembly == core && !(b is CodeStateAnimation || b is CodeAnimation || b is OrigoMeBro))
                    DestroyImmediate(b);
            foreach (var b in g.GetComponentsInChildren<Button>(true))
            {
                // A new event replaces all listeners copied from the source, so clicking the copy
                // can never trigger the original's action.
                b.onClick = new Button.ButtonClickedEvent();
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
        }

        /// <summary>Adds a MODS button right below Keybindings and makes room for it.</summary>
        void BuildButton()
        {
            var panel = (RectTransform)pause.pauseAnim.transform;
            var buttons = panel.Find("Buttons");
            var keybindings = buttons != null ? buttons.Find("Keybindings") : null;
            // Throwing lets Install's catch undo the half-built menu.
            if (keybindings == null) throw new Exception("no Keybindings button");

            GameObject holder;
            var go = Copy(keybindings.gameObject, "Mods", out holder);
            var text = go.GetComponentInChildren<TextMeshProUGUI>(true);
            if (text != null) text.text = "MODS";
            modsButton = go.GetComponent<Button>();
            modsButton.onClick.AddListener(Open);

            // Keybindings and everything above it move up, everything below moves down,
            // and the new button takes the gap under Keybindings.
            float gapY = ((RectTransform)keybindings).anchoredPosition.y;
            // Buttons at or above Keybindings move 40 up, the rest 40 down; with a spacing of 80
            // and Keybindings at 0, it goes to 40, the one below from -80 to -120, and Mods fits
            // at -40. The 1-unit tolerance keeps Keybindings in the upper group despite float
            // error.
            foreach (Transform t in buttons)
            {
                var r = t as RectTransform;
                if (r == null) continue;
                var p = r.anchoredPosition;
                p.y += p.y >= gapY - 1f ? 40f : -40f;
                r.anchoredPosition = p;
            }
            // Placed right after Keybindings in sibling order; its position is set next because
            // the copy still carries Keybindings' old y.
            Place(go, holder, buttons, keybindings.GetSiblingIndex() + 1);
            ((RectTransform)go.transform).anchoredPosition = new Vector2(((RectTransform)keybindings).anchoredPosition.x, gapY - 40f);

            // The panel grows by one row, and the pause animation's positions shift with it.
            panel.sizeDelta += new Vector2(0, 80);
            var a = pause.pauseAnim;
            // The step carries the sign of multiplier, so its magnitude grows by 80 whichever way
            // it points; the panel's position and baseY are lowered by the same amount to keep
            // them in line.
            float step = 80 * Mathf.Sign(a.multiplier);
            a.multiplier += step;
            a.multiplier2 += step;
            var pos = panel.anchoredPosition;
            pos.y -= step;
            panel.anchoredPosition = pos;
            baseY(a) -= step;

            // Put Mods in the navigation chain between Keybindings and the button below it.
            var kb = keybindings.GetComponent<Button>();
            var old = kb.navigation;
            // The button that used to follow Keybindings downward now follows Mods.
            var last = old.selectOnDown;
            foreach (var other in buttons.GetComponentsInChildren<Button>(true))
            {
                if (other == modsButton || other == kb) continue;
                var n = other.navigation;
                // Buttons that pointed up to Keybindings now point up to Mods, completing the
                // chain in both directions.
                if (n.selectOnUp == kb) { n.selectOnUp = modsButton; other.navigation = n; }
            }
            old.selectOnDown = modsButton;
            kb.navigation = old;
            modsButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = kb, selectOnDown = last };
        }

        /// <summary>Copies the options screen and turns it into the mod page.</summary>
        void BuildPage()
        {
            var optionsGo = pause.optionsAnim.gameObject;
            GameObject holder;
            var maskGo = Copy(optionsGo, "ModsMask", out holder);
            anim = maskGo.GetComponent<CodeStateAnimation>();
            // True is this page's hidden state: Open sets it false to slide the page in and
            // HideNow sets it true again.
            anim.state1 = true;

            var options = maskGo.transform.Find("Options");
            var grid = options.Find("Grid");
            // One title line that shrinks to fit.
            var titleT = options.Find("GameObject/Text");
            title = titleT != null ? titleT.GetComponent<TextMeshProUGUI>() : null;
            // The title keeps one line and may shrink to 40% of its size for long mod names.
            if (title != null) { title.enableWordWrapping = false; title.enableAutoSizing = true; title.fontSizeMax = title.fontSize; title.fontSizeMin = title.fontSize * 0.4f; }

            Transform opt = null, spacing = null, backItem = null;
            foreach (Transform child in grid)
            {
                // Option rows are recognised by an OptionsButton child; the first one found is the
                // template unless a row named Shake appears, which wins.
                if (child.name == "Back") backItem = child;
                else if (child.name.StartsWith("Spacing")) spacing = child;
                else if (child.Find("OptionsButton") != null && (opt == null || child.name == "Shake")) opt = child;
            }
            if (opt == null || backItem == null) throw new Exception("options page layout changed");

            // Keep one option row as the template, the spacing and Back; drop the rest.
            foreach (var child in new List<Transform>(EnumerateChildren(grid)))
                if (child != opt && child != backItem && child != spacing) DestroyImmediate(child.gameObject);

            // The fixed rows, copied from the template.
            var src = opt.Find("Text (1)").GetComponent<TextMeshProUGUI>();
            // Colours are read from the template so the new rows match the game's options screen.
            labelColor = src.color;
            valueColor = opt.Find("OptionsButton").GetComponentInChildren<TextMeshProUGUI>(true).color;
            for (int i = 0; i < Slots; i++)
            {
                // Each slot is cloned at sibling index i, so the nine slots come first in the
                // grid, ahead of spacing, Back and the template.
                var row = Instantiate(opt.gameObject, grid, false);
                row.name = "Slot " + i;
                row.transform.SetSiblingIndex(i);
                var s = new Slot { Root = row };
                s.Label = row.transform.Find("Text (1)").GetComponent<TextMeshProUGUI>();
                var btn = row.transform.Find("OptionsButton");
                s.Button = btn.GetComponent<Button>();
                s.Value = btn.GetChild(0).GetComponent<TextMeshProUGUI>();
                Fit(s.Label); Fit(s.Value);
                // The loop variable is copied so each click handler submits its own slot index
                // rather than the final value of i.
                int index = i;
                s.Button.onClick.AddListener(() => Submit(index));
                s.Button.gameObject.AddComponent<SlotInput>().Page = this;
                slots.Add(s);
            }

            // Back keeps its own row from the options screen; clicking it returns to the pause
            // screen through the pause manager.
            back = new Slot { Root = backItem.gameObject, Button = backItem.GetComponentInChildren<Button>(true) };
            back.Value = back.Button.GetComponentInChildren<TextMeshProUGUI>(true);
            if (back.Value != null) backColor = back.Value.color;
            back.Button.onClick.AddListener(() => pause.BackToPause());
            back.Button.gameObject.AddComponent<SlotInput>().Page = this;

            // The description of the selected item, in the space under the list.
            var infoRow = Instantiate((spacing ?? backItem).gameObject, grid, false);
            // Cloned from the spacing row when there is one, else from Back, emptied of children
            // and made 150 units tall; a copy of the label text then fills it, 60 units wider on
            // each side and 40 short of the top.
            infoRow.name = "Info";
            foreach (Transform c in new List<Transform>(EnumerateChildren(infoRow.transform))) DestroyImmediate(c.gameObject);
            var infoRect = (RectTransform)infoRow.transform; infoRect.sizeDelta = new Vector2(infoRect.sizeDelta.x, 150f);
            var infoT = Instantiate(src.gameObject, infoRow.transform, false);
            var ir = (RectTransform)infoT.transform;
            ir.anchorMin = Vector2.zero; ir.anchorMax = Vector2.one; ir.pivot = new Vector2(.5f, .5f);
            ir.offsetMin = new Vector2(-60f, 0); ir.offsetMax = new Vector2(60f, -40f);
            info = infoT.GetComponent<TextMeshProUGUI>();
            info.alignment = TextAlignmentOptions.Top;
            info.enableWordWrapping = true;
            // Smaller than the rows, and shrinking further when the text runs long.
            info.enableAutoSizing = true;
            // The info text ranges from 62% down to 35% of the row label size, so long
            // descriptions shrink before they overflow.
            info.fontSizeMax = src.fontSize * 0.62f;
            info.fontSizeMin = src.fontSize * 0.35f;
            info.color = SFQoL.Ui.Grey;
            info.richText = true;

            // The template is removed only now, after the slots and the info text were cloned from
            // it.
            DestroyImmediate(opt.gameObject);

            // The arrows step the lit option, each with its bump animation.
            var arrowsT = options.Find("Arrows");
            // The arrows are optional; without them, stepping still works through the keys and
            // Move.
            if (arrowsT != null)
            {
                arrows = (RectTransform)arrowsT;
                var right = arrowsT.Find("Right");
                var left = arrowsT.Find("Left");
                if (right != null) { rightBump = right.GetComponent<CodeAnimation>(); right.GetComponent<Button>().onClick.AddListener(() => Change(1)); }
                if (left != null) { leftBump = left.GetComponent<CodeAnimation>(); left.GetComponent<Button>().onClick.AddListener(() => Change(-1)); }
            }
            // The bar borrows the first row's sprite; the page is then inserted right after the
            // real options screen.
            BuildScrollBar((RectTransform)options, slots[0].Root.GetComponent<Image>());
            Place(maskGo, holder, optionsGo.transform.parent, optionsGo.transform.GetSiblingIndex() + 1);
        }

        /// <summary>A dim bar with a bright thumb, hidden until it is placed.</summary>
        void BuildScrollBar(RectTransform root, Image rowImage)
        {
            barRoot = root;
            scrollBar = NewBar("ScrollBar", root, new Color(1, 1, 1, 0.1f), rowImage);
            scrollThumb = NewBar("Thumb", scrollBar, new Color(1, 1, 1, 0.55f), rowImage);
            scrollThumb.anchorMin = new Vector2(0, 1); scrollThumb.anchorMax = new Vector2(1, 1);
            scrollThumb.pivot = new Vector2(0.5f, 1);
            // Stays hidden until PlaceScrollBar finds a list longer than the page.
            scrollBar.gameObject.SetActive(false);
        }

        static RectTransform NewBar(string name, Transform parent, Color colour, Image like)
        {
            // Same layer as its parent, so the canvas renders it with the rest of the page.
            var go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
            var r = (RectTransform)go.transform;
            r.SetParent(parent, false);
            r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
            r.pivot = new Vector2(0.5f, 1);
            var img = go.AddComponent<Image>();
            // The bar never takes clicks itself; MouseInput detects a press on it by position.
            img.raycastTarget = false;
            if (like != null && like.sprite != null) { img.sprite = like.sprite; img.type = Image.Type.Sliced; }
            img.color = colour;
            return r;
        }

        /// <summary>
        /// One shared buffer for GetWorldCorners, reused every frame without allocating.
        /// </summary>
        static readonly Vector3[] corners = new Vector3[4];
        const float BarWidth = 8f, BarGap = 24f;

        /// <summary>Shown only when the list is longer than the page: dim strip, bright thumb.</summary>
        void PlaceScrollBar()
        {
            if (scrollBar == null) return;
            int rows = RowCount;
            // Requiring all nine slots guards against indexing slots that were never built.
            bool show = IsOpen && rows > Slots && slots.Count == Slots;
            if (scrollBar.gameObject.activeSelf != show) scrollBar.gameObject.SetActive(show);
            if (!show) return;

            // In the panel's space, right of the rows, from the first row's top to the
            // last row's bottom.
            ((RectTransform)slots[0].Root.transform).GetWorldCorners(corners);
            var top = barRoot.InverseTransformPoint(corners[2]);       // top-right of the first row
            ((RectTransform)slots[Slots - 1].Root.transform).GetWorldCorners(corners);
            var bottom = barRoot.InverseTransformPoint(corners[3]);    // bottom-right of the last
            float h = Mathf.Max(top.y - bottom.y, 1f);

            // The bar sits BarGap plus 4 units right of the rows' right edge and spans their
            // height.
            scrollBar.localPosition = new Vector3(top.x + BarGap + 4f, top.y, 0);
            scrollBar.sizeDelta = new Vector2(BarWidth, h);
            // With h = 360 and 18 rows, the thumb is 360 * 9 / 18 = 180 tall with 180 of travel;
            // at the largest offset, 9, it sits 180 down, at the bottom. It never gets shorter
            // than 24.
            float thumb = Mathf.Max(h * Slots / rows, BarGap);
            float travel = h - thumb;
            scrollThumb.sizeDelta = new Vector2(0, thumb);
            scrollThumb.anchoredPosition = new Vector2(0, -travel * offset / Mathf.Max(1, rows - Slots));
        }

        static IEnumerable<Transform> EnumerateChildren(Transform t)
        {
            // Indexed on purpose; callers copy the result to a list before destroying children,
            // since destroying shifts the indices.
            for (int i = 0; i < t.childCount; i++) yield return t.GetChild(i);
        }

        static void Fit(TextMeshProUGUI t)
        {
            if (t == null) return;
            t.enableWordWrapping = false;
            t.enableAutoSizing = true;
            t.fontSizeMax = t.fontSize;
            // Row labels and values may shrink to half their size to stay on one line.
            t.fontSizeMin = t.fontSize * 0.5f;
        }

        /// <summary>Opens the mod list: the pause screen slides out and this page in.</summary>
        public void Open()
        {
            // Opens only while the game is paused and the page is not already open.
            if (!PauseManager.isPaused || IsOpen) return;
            mods = ModSettings.Collect();
            current = null;
            // Clamped to mods.Count, which is Back, in case the list got shorter since the last
            // visit.
            cursor = Mathf.Clamp(listCursor, 0, mods.Count);
            offset = 0;
            Keep();
            Show();
            IsOpen = true;
            pause.isInOptionsMenu = true;
            pause.sinceTransition = 0f;
            pause.pauseAnim.state1 = true;       // pause out …
            anim.state1 = false;                 // … this page in
        }

        /// <summary>Back leaves a submenu first; the animation only starts at the top.</summary>
        public bool Back()
        {
            // Inside a mod's editor, Back returns to the list at the remembered mod and returns
            // false so the caller stays on the page; at the list it hides the page and returns
            // true.
            if (current != null) { current = null; cursor = listCursor; offset = 0; Keep(); Show(); return false; }
            listCursor = cursor;      // remembered for the next open
            HideNow();
            return true;
        }

        /// <summary>Hides the page at once.</summary>
        public void HideNow()
        {
            IsOpen = false;
            if (anim != null) anim.state1 = true;
        }

        // ----- list -------------------------------------------------------------------------

        int RowCount { get { return current != null ? current.Items.Count : mods.Count; } }

        /// <summary>
        /// The Back position is always selectable; header rows never are.
        /// </summary>
        bool CanSelect(int row)
        {
            return row == RowCount || (row >= 0 && row < RowCount && (current == null || !current.Items[row].IsHeader));
        }

        ModItem ItemAt(int row)
        {
            return current != null && row >= 0 && row < current.Items.Count ? current.Items[row] : null;
        }

        public void Move(MoveDirection dir)
        {
            if (!IsOpen) return;
            if (dir == MoveDirection.Left) { Change(-1); return; }
            if (dir == MoveDirection.Right) { Change(1); return; }
            int step = dir == MoveDirection.Down ? 1 : dir == MoveDirection.Up ? -1 : 0;
            if (step == 0) return;
            // The ring includes Back: with 3 rows, n = 4, and Down from Back gives (3 + 1 + 4) % 4
            // = 0. The loop tries at most n positions, so a run of headers cannot make it spin
            // forever.
            int n = RowCount + 1;
            for (int i = 0; i < n; i++)
            {
                cursor = (cursor + step + n) % n;
                if (CanSelect(cursor)) break;
            }
            Keep();
            Show();
        }

        /// <summary>
        /// Steps the lit option. Steps that follow each other within a quarter second
        /// count as repeats, which the settings use to go faster.
        /// </summary>
        void Change(int dir)
        {
            var item = ItemAt(cursor);
            if (!ModSettings.Editable(item)) return;
            // Steps at 1.00 and 1.20 seconds give repeats 1; a further step at 1.60 resets it to
            // 0.
            repeats = Time.unscaledTime - lastStepAt < 0.25f ? repeats + 1 : 0;
            lastStepAt = Time.unscaledTime;
            ModSettings.Step(item, dir, repeats);
            // Plays the bump of the arrow matching the direction, if that arrow exists and is
            // active.
            var b = dir > 0 ? rightBump : leftBump;
            if (b != null && b.isActiveAndEnabled) b.Play();
            Show();
        }

        void Submit(int slot)
        {
            if (!IsOpen) return;
            // Slot index plus scroll offset gives the data row.
            int row = offset + slot;
            // At the list, confirming a mod opens its editor: the list position is saved and the
            // cursor moves to the first row that is not a header.
            if (current == null) { if (row >= 0 && row < mods.Count) { listCursor = row; current = mods[row]; cursor = 0; offset = 0; while (cursor < RowCount && !CanSelect(cursor)) cursor++; Keep(); Show(); } return; }
            cursor = row;
            // Confirm steps anything that isn't a number one forward.
            var item = ItemAt(row);
            // Numbers are left to the arrows; any other setting type is stepped forward once on
            // confirm.
            if (item != null && item.Entry.SettingType != typeof(float) && item.Entry.SettingType != typeof(double)
                && item.Entry.SettingType != typeof(int) && item.Entry.SettingType != typeof(long))
                Change(1);
        }

        /// <summary>
        /// Scrolls only as far as needed: cursor 12 at offset 0 gives offset 12 - 9 + 1 = 4,
        /// showing rows 4 to 12. On Back, a long list scrolls to its end.
        /// </summary>
        void Keep()
        {
            int rows = RowCount;
            if (cursor < rows)
            {
                // When the row above the cursor is a header, it is kept in view too.
                int top = cursor > 0 && current != null && current.Items[cursor - 1].IsHeader ? cursor - 1 : cursor;
                if (top < offset) offset = top;
                if (cursor >= offset + Slots) offset = cursor - Slots + 1;
            }
            else if (rows > Slots) offset = Mathf.Max(offset, rows - Slots);
            // The final clamp keeps offset between 0 and the last full page, and at 0 for lists
            // that fit.
            offset = Mathf.Clamp(offset, 0, Mathf.Max(0, rows - Slots));
        }

        void Show()
        {
            int rows = RowCount;
            for (int i = 0; i < slots.Count; i++)
            {
                var s = slots[i];
                int r = offset + i;
                bool used = r < rows;
                // Slots past the end of the list are hidden.
                if (s.Root.activeSelf != used) s.Root.SetActive(used);
                if (!used) continue;
                if (current == null)
                {
                    SetText(s.Label, mods[r].Name.ToUpperInvariant());
                    s.Label.color = labelColor;
                    // Every mod-list row shows EDIT and is drawn as editable.
                    s.Button.gameObject.SetActive(true);
                    SetText(s.Value, "EDIT");
                    s.Value.color = ValueColor(i, true);
                }
                else
                {
                    var it = current.Items[r];
                    SetText(s.Label, it.Label);
                    s.Label.color = it.IsHeader ? SFQoL.Ui.Grey : labelColor;
                    // Header rows hide their button so they can neither be clicked nor selected.
                    s.Button.gameObject.SetActive(!it.IsHeader);
                    if (!it.IsHeader)
                    {
                        SetText(s.Value, ModSettings.Show(it.Entry));
                        s.Value.color = ValueColor(i, ModSettings.Editable(it));
                    }
                }
            }
            // Back turns white when the cursor is on it.
            if (back.Value != null) back.Value.color = cursor >= rows ? Color.white : backColor;
            if (title != null) SetText(title, current == null ? "MODS" : current.Name.ToUpperInvariant());
            if (info != null) SetText(info, InfoText());
            // Schedules Update's periodic redraw, so values changed elsewhere appear within a
            // quarter second.
            refreshAt = Time.unscaledTime + .25f;
        }

        /// <summary>The selected row is white, everything else keeps its own colour.</summary>
        Color ValueColor(int slot, bool editable)
        {
            // The lit value is white when editable and light grey when read-only.
            if (offset + slot == cursor) return editable ? Color.white : new Color(.8f, .8f, .8f);
            return editable ? valueColor : ReadOnlyColor;
        }

        static void SetText(TextMeshProUGUI t, string s) { Texts.Set(t, s); }

        /// <summary>
        /// Cache for Wrap: the last input key, the area it was measured for and the result.
        /// </summary>
        string wrapIn, wrapOut; Vector2 wrapArea;

        /// <summary>Position in the list when it scrolls, then the details of the lit row.</summary>
        string InfoText()
        {
            int rows = RowCount;
            // The n / total line appears only when the list scrolls and a data row is lit.
            string count = rows > Slots && cursor < rows ? (cursor + 1) + " / " + rows + "\n" : "";
            if (current == null)
            {
                if (rows == 0) return "NO MODS WITH SETTINGS";
                return cursor >= rows ? count
                    : count + "VERSION " + mods[cursor].Version + "   -   " + mods[cursor].SettingCount + (mods[cursor].SettingCount == 1 ? " SETTING" : " SETTINGS");
            }
            var item = ItemAt(cursor);
            if (item == null || item.IsHeader) return count;
            var desc = item.Entry.Description != null ? item.Entry.Description.Description : "";
            // Online matches lock settings; otherwise an editable item names its reset button and
            // shows the default value, and anything else reads as read-only.
            string line = ModSettings.Locked ? "LOCKED IN ONLINE MATCHES"
                : ModSettings.Editable(item) ? "PRESS " + PadLayout.Name(InControl.InputControlType.Action4, PauseLock.PauserStyle)
                  + " FOR DEFAULT (" + ModSettings.Show(item.Entry.DefaultValue, item.Entry.SettingType) + ")" : "READ ONLY";
            string after = "<color=#FFFFFF>" + line + "</color>";
            return !string.IsNullOrEmpty(desc) ? Wrap(count, desc.Trim().ToUpperInvariant(), after) : count + after;
        }

        /// <summary>The area can change shape between reads (the page is being opened), so the break is kept for as long as both the text and the area are unchanged.</summary>
        string Wrap(string before, string desc, string after)
        {
            // The area is the text rect minus its left/right and top/bottom margins.
            var r = info.rectTransform.rect;
            var area = new Vector2(r.width - info.margin.x - info.margin.z, r.height - info.margin.y - info.margin.w);
            string key = before + "|" + desc + "|" + after;
            // Half a unit of change in width or height still counts as the same area.
            if (key == wrapIn && (area - wrapArea).sqrMagnitude < 0.25f) return wrapOut;
            wrapIn = key; wrapArea = area;
            // Shrink until the balanced text fits the area, or the size reaches the minimum.
            for (float size = info.fontSizeMax; ; size *= .95f)
            {
                // Each try is 5% smaller; the loop ends when the text fits or the next size would
                // fall below the minimum, so the last size tried is returned even if it does not
                // fit.
                string s = before + TextWrap.Balance(info, desc, size, area.x) + "\n" + after;
                if (size * .95f < info.fontSizeMin || TextWrap.Height(info, s, size) <= area.y)
                    return wrapOut = s;
            }
        }

        // ----- input ----------------------------------------------------------------------

        GameObject Selected()
        {
            // The Back button is selected when the cursor is on Back or, as a fallback, off the
            // visible page.
            if (cursor >= RowCount) return back.Button.gameObject;
            int row = cursor - offset;
            return row >= 0 && row < slots.Count ? slots[row].Button.gameObject : back.Button.gameObject;
        }

        void Update()
        {
            if (!IsOpen) return;
            // If the game was unpaused some other way, the page hides itself.
            if (!PauseManager.isPaused) { HideNow(); return; }
            MouseInput();
            var es = EventSystem.current;
            var want = Selected();
            // Pins the EventSystem selection to the lit row every frame, so UI navigation and the
            // drawn highlight always agree.
            if (es != null && es.currentSelectedGameObject != want) es.SetSelectedGameObject(want);

            // Action4 on the pausing player's device resets the lit option to its default.
            foreach (var d in InControl.InputManager.Devices)
            {
                // Only devices the pausing player owns count, never bots; the first press found is
                // handled.
                if (d == null || d.GetType().Name == "BotDevice" || !PauseLock.Owns(d) || !d.Action4.WasPressed) continue;
                var item = ItemAt(cursor);
                // Stops at the first press even when the lit item cannot be reset, so one frame
                // handles at most one device.
                if (!ModSettings.Editable(item)) break;
                ModSettings.Reset(item);
                Show();
                break;
            }

            // R and Delete reset it too.
            if (TwoPanePage.KeyDown(KeyCode.R) || TwoPanePage.KeyDown(KeyCode.Delete))
            {
                var item = ItemAt(cursor);
                if (ModSettings.Editable(item)) { ModSettings.Reset(item); Show(); }
            }

            if (Time.unscaledTime >= refreshAt) Show();
        }

        /// <summary>Hovering picks a row, the wheel scrolls, and the bar can be dragged.</summary>
        void MouseInput()
        {
            // Without mouse navigation, any drag in progress ends.
            if (!MouseNav.Allowed) { dragging = false; return; }

            var es = EventSystem.current;
            var selected = es != null ? es.currentSelectedGameObject : null;
            // Hover only moves the cursor after the mouse has moved, so a still pointer does not
            // undo keyboard navigation.
            if (MouseNav.Moved && selected != null && selected != Selected())
            {
                // Either a slot or Back. Anything else is left alone.
                for (int i = 0; i < slots.Count; i++)
                    if (slots[i].Button.gameObject == selected && CanSelect(offset + i))
                        { cursor = offset + i; Show(); break; }
                if (selected == back.Button.gameObject) { cursor = RowCount; Show(); }
            }

            int rows = RowCount;
            int clicks = MouseNav.Wheel;
            if (clicks != 0 && rows > Slots)
            {
                // The wheel scrolls the page, not the cursor: one click up on offset 5 gives 4,
                // clamped to the list's range.
                offset = Mathf.Clamp(offset - clicks, 0, rows - Slots);
                // After scrolling, the cursor is pulled back onto the visible rows.
                ClampCursor();
                Show();
            }

            if (scrollBar == null || !scrollBar.gameObject.activeSelf) { dragging = false; return; }
            // A drag starts only with a press over the bar and ends when the button is released.
            if (Input.GetMouseButtonDown(0) && MouseNav.Over(scrollBar)) dragging = true;
            if (!Input.GetMouseButton(0)) dragging = false;
            if (!dragging) return;

            var cv = scrollBar.GetComponentInParent<Canvas>();
            // Screen-space overlay canvases need a null camera for the conversion.
            var cam = cv != null && cv.renderMode != RenderMode.ScreenSpaceOverlay ? cv.rootCanvas.worldCamera : null;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(scrollBar, Input.mousePosition, cam, out var p)) return;
            var rect = scrollBar.rect;
            // The pointer's height maps top to offset 0 and bottom to rows - Slots; with 18 rows,
            // a quarter of the way down gives round(0.25 * 9) = 2.
            int want = Mathf.Clamp(Mathf.RoundToInt(Mathf.InverseLerp(rect.yMax, rect.yMin, p.y) * (rows - Slots)), 0, Mathf.Max(0, rows - Slots));
            if (want != offset) { offset = want; ClampCursor(); Show(); }
        }

        void ClampCursor()
        {
            int rows = RowCount;
            if (cursor >= rows) return;
            // Moves a data row cursor into the visible window; Back is left as it is.
            int c = Mathf.Clamp(cursor, offset, Mathf.Min(rows, offset + Slots) - 1);
            for (int i = 0; i < Slots && !CanSelect(c); i++)
                c = c + 1 < Mathf.Min(rows, offset + Slots) ? c + 1 : c - 1;
            cursor = c;
        }

        void LateUpdate()
        {
            // The bar first, then the arrows, which follow the lit value.
            PlaceScrollBar();
            if (arrows == null) return;
            // The arrows show only for an editable lit row inside the visible slots.
            bool show = IsOpen && ModSettings.Editable(ItemAt(cursor)) && cursor - offset >= 0 && cursor - offset < slots.Count;
            if (arrows.gameObject.activeSelf != show) arrows.gameObject.SetActive(show);
            // They track the lit value's position each frame, after layout has placed it.
            if (show) arrows.position = slots[cursor - offset].Value.transform.position;
        }

        /// <summary>One fixed row of the page.</summary>
        sealed class Slot
        {
            /// <summary>
            /// References into one cloned row: the row object, its label and value texts, and its
            /// button.
            /// </summary>
            public GameObject Root;
            public TextMeshProUGUI Label, Value;
            public Button Button;
        }
    }
}

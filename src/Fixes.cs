/*
 * Reworks the game's pause menu through Harmony patches on PauseManager. StartPatch creates the
 * persistent Runner host once, then on every PauseManager Start it renames labels, links
 * navigation, collects bumper hints and installs the added pages in a fixed order. Runner's Update
 * drives the per-frame ticks of those pages, and its LateUpdate turns the text of dark highlighted
 * buttons white, restoring the old colours whenever that set changes. The Pause, Resume,
 * BackToPause and close-list patches decide what to hide and which button to reselect, deferring
 * selection through Fixes.SelectLater, which needs Fixes.Host to exist. Graphics scales
 * post-processing profiles from their first-seen values and keeps the blur profile in step with
 * pausing.
 */
using BepInEx.Logging;
using HarmonyLib;
using InControl;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

namespace MenuOverhaul
{
    internal static class Fixes
    {
        /// <summary>
        /// MonoBehaviour created by StartPatch and kept across scene loads; SelectLater and Setup
        /// start their coroutines on it, so both depend on StartPatch having run first.
        /// </summary>
        internal static Runner Host;

        /// <summary>
        /// Each entry pairs a hint label with true when its text was "LB" and false when it was
        /// "RB", so the right bumper name can be written even after the text itself has changed.
        /// </summary>
        private static readonly List<KeyValuePair<TMP_Text, bool>> bumperHints = new List<KeyValuePair<TMP_Text, bool>>();
        /// <summary>
        /// Setup resets this to the same cast value so that the next TickHints does not skip on a
        /// style it remembered from an earlier menu.
        /// </summary>
        private static InputDeviceStyle hintStyle = (InputDeviceStyle)(-1);

        public static void TickHints()
        {
            // Labels are rewritten only when the pausing player's device style changes, not every
            // frame; while unpaused they keep whatever text they last had.
            if (!PauseManager.isPaused || bumperHints.Count == 0) return;
            InputDeviceStyle style = PauseLock.PauserStyle;
            if (style == hintStyle) return;
            hintStyle = style;
            foreach (KeyValuePair<TMP_Text, bool> h in bumperHints)
                if (h.Key != null) h.Key.text = PadLayout.Name(h.Value ? InputControlType.LeftBumper : InputControlType.RightBumper, style);
        }

        // Select something once the current frame has finished.
        public static void SelectLater(GameObject go)
        {
            // Without a host or a target nothing is scheduled, and the call simply does nothing.
            if (Host != null && go != null) Host.StartCoroutine(Select(go));
        }

        private static IEnumerator Select(GameObject go)
        {
            // Selecting at the end of the frame lets the patched PauseManager method finish its
            // own selection first, so this one wins.
            yield return new WaitForEndOfFrame();
            // The target is checked again because it may have been destroyed or hidden during the
            // frame that was waited out.
            if (go != null && go.activeInHierarchy && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(go);
        }

        /// <summary>
        /// Null-safe wrapper so chained lookups such as Find(Find(...)) pass null through instead
        /// of throwing.
        /// </summary>
        internal static Transform Find(Transform root, string path) { return root == null ? null : root.Find(path); }

        // Rows move around in the layout, and can hide in unexpected places.
        // Find one of these by name rather than by where we hope it is.
        internal static Transform Grid(Transform root, string row)
        {
            if (root == null) return null;
            // Inactive children are searched too, and the first Grid with a direct child named row
            // is returned; for example Grid(menu, "Maps") finds whichever Grid holds a Maps row.
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == "Grid" && t.Find(row) != null) return t;
            return null;
        }

        public static void Setup(PauseManager pm)
        {
            Transform menu = pm.transform.Find("Menu");
            if (menu == null) { Plugin.Log.LogWarning("Pause menu not found."); return; }

            // Trims every label, including inactive ones. "Game Options" becomes "GAME OPTIONS",
            // and "GAME SETTINGS" is renamed only when it sits two levels under Options inside
            // GameSettingsMask, so the main GameSettings button keeps its text.
            foreach (TMP_Text label in menu.GetComponentsInChildren<TMP_Text>(true))
            {
                if (label.text == null) continue;
                string s = label.text.Trim();
                if (s == "Game Options") s = "GAME OPTIONS";
                if (s == "GAME SETTINGS" &&
                    label.transform.parent != null && label.transform.parent.parent != null &&
                    label.transform.parent.parent.name == "Options" &&
                    label.transform.parent.parent.parent != null &&
                    label.transform.parent.parent.parent.name == "GameSettingsMask")
                    s = "GAME OPTIONS";
                // Text is written back only when it actually differs.
                if (s != label.text) label.text = s;
            }
            // Started before the LB and RB labels are collected; the coroutine itself waits two
            // frames before it touches any text.
            Host.StartCoroutine(MatchButtonText(menu));
            // Setup runs for each PauseManager that starts, so hints from an earlier menu are
            // dropped first; matching is on the exact untrimmed text.
            bumperHints.Clear();
            hintStyle = (InputDeviceStyle)(-1);
            foreach (TMP_Text t in menu.GetComponentsInChildren<TMP_Text>(true))
                if (t.text == "LB" || t.text == "RB") bumperHints.Add(new KeyValuePair<TMP_Text, bool>(t, t.text == "LB"));

            Transform confirm = Find(menu, "Mask/Buttons/EditorConfirmation");
            Transform editor = Find(menu, "Mask/Buttons/Editor");
            // The component is added only once per confirmation button and is told which Editor
            // button to bring back when it loses selection.
            if (confirm != null && editor != null && confirm.GetComponent<EditorUnconfirm>() == null)
                confirm.gameObject.AddComponent<EditorUnconfirm>().Editor = editor.gameObject;

            // Link MAPS and BACK on the Game page to each other.
            Transform opt = Find(menu, "GameSettingsMask/Options/Grid");
            // Both lookups go through the null-safe helpers, so a missing Grid or row leaves
            // navigation as it was.
            Selectable maps = Sel(Find(opt, "Maps/OptionsButton"));
            Selectable back = Sel(Find(opt, "Back/Button"));
            if (maps != null && back != null)
            {
                // MAPS goes up to BACK, and BACK goes down to MAPS, so the list wraps round in
                // both directions.
                Link(maps, back, null, null);
                Link(back, null, maps, null);
            }
        }

        public static void AddSliders(PauseManager pm)
        {
            Transform menu = pm.transform.Find("Menu");
            if (menu == null) return;
            // Inactive buttons are included, so pages not yet shown also get their sliders;
            // StartPatch clears Sliders before this runs.
            foreach (OptionsButton b in menu.GetComponentsInChildren<OptionsButton>(true))
                if (Sliders.IsPercent(b)) Sliders.Add(b);
        }

        // Give GAME SETTINGS and KEYBINDINGS the same, smaller of the two font sizes.
        private static IEnumerator MatchButtonText(Transform menu)
        {
            // Waits two frames so that auto-sizing has produced a size to read; ForceMeshUpdate
            // then refreshes fontSize before comparing.
            yield return null;
            yield return null;
            TMP_Text a = Text(Find(menu, "Mask/Buttons/GameSettings"));
            TMP_Text b = Text(Find(menu, "Mask/Buttons/Keybindings"));
            if (a == null || b == null) yield break;
            a.ForceMeshUpdate();
            b.ForceMeshUpdate();
            // If auto-sizing gave 36 and 30, both labels are fixed at 30; auto-sizing is turned
            // off so the shared size stays put.
            float f = Mathf.Min(a.fontSize, b.fontSize);
            a.enableAutoSizing = false;
            b.enableAutoSizing = false;
            a.fontSize = f;
            b.fontSize = f;
        }

        /// <summary>
        /// Searches inactive children as well, since the buttons may be hidden when measured.
        /// </summary>
        private static TMP_Text Text(Transform t) { return t == null ? null : t.GetComponentInChildren<TMP_Text>(true); }
        private static Selectable Sel(Transform t) { return t == null ? null : t.GetComponent<Selectable>(); }

        // Only name a link on the sides if it is given or the sides are to be cleared.
        private static void Link(Selectable s, Selectable up = null, Selectable down = null, Selectable left = null, Selectable right = null, bool clearSides = false)
        {
            // Navigation is a struct, so it is copied, changed and assigned back as a whole; the
            // mode becomes Explicit so the stored targets are used.
            Navigation n = s.navigation;
            n.mode = Navigation.Mode.Explicit;
            if (up != null) n.selectOnUp = up;
            if (down != null) n.selectOnDown = down;
            // Side links are left as they were unless given; Link(back, null, maps, null)
            // therefore changes only BACK's down link.
            if (left != null || clearSides) n.selectOnLeft = left;
            if (right != null || clearSides) n.selectOnRight = right;
            s.navigation = n;
        }

        /// <summary>
        /// Runs before Pause so that a confirmation left showing from the last pause goes back to
        /// the plain Editor button before the menu appears.
        /// </summary>
        [HarmonyPatch(typeof(PauseManager), "Pause")]
        private static class ResetEditorButton
        {
            private static void Prefix(PauseManager __instance)
            {
                Transform root = __instance.pauseMenu != null ? __instance.pauseMenu.transform : null;
                if (root == null) return;
                // Looks for Buttons at pauseMenu itself, otherwise anywhere below its parent, or
                // below pauseMenu when it has no parent.
                Transform buttons = root.name == "Buttons" ? root : FindDeep(root.parent != null ? root.parent : root, "Buttons");
                if (buttons == null) return;
                Transform editor = buttons.Find("Editor");
                Transform confirm = buttons.Find("EditorConfirmation");
                // Nothing changes unless both buttons exist and the confirmation is the one
                // currently active.
                if (editor == null || confirm == null || !confirm.gameObject.activeSelf) return;
                confirm.gameObject.SetActive(false);
                editor.gameObject.SetActive(true);
            }

            /// <summary>
            /// Depth-first search that checks the node itself first and returns the first match in
            /// child order.
            /// </summary>
            private static Transform FindDeep(Transform t, string name)
            {
                if (t.name == name) return t;
                foreach (Transform c in t) { Transform r = FindDeep(c, name); if (r != null) return r; }
                return null;
            }
        }
    }

    internal class Runner : MonoBehaviour
    {
        /// <summary>
        /// Harmony field reference to Selectable's private backing field for isPointerInside, read
        /// every LateUpdate to find the buttons under the mouse.
        /// </summary>
        private static readonly AccessTools.FieldRef<Selectable, bool> pointerInside =
            AccessTools.FieldRefAccess<Selectable, bool>("<isPointerInside>k__BackingField");
        /// <summary>
        /// Original colours of the text now shown white; lit is the set of objects whose text was
        /// whitened, and want is rebuilt every frame to compare against lit.
        /// </summary>
        private readonly Dictionary<TMP_Text, Color> recoloured = new Dictionary<TMP_Text, Color>();
        private readonly HashSet<GameObject> lit = new HashSet<GameObject>();
        private readonly HashSet<GameObject> want = new HashSet<GameObject>();

        private void Update()
        {
            // Drives the per-frame work of the other menu parts from the one persistent host, in a
            // fixed order.
            PauseLock.Tick();
            GraphicsMenu.Tick();
            KeybindPage.Tick();
            Label.Tick(GraphicsMenu.Pause);
            Fixes.TickHints();
            DropOut.Hint.Tick();
        }

        private void LateUpdate()
        {
            EventSystem es = EventSystem.current;
            GameObject current = es != null ? es.currentSelectedGameObject : null;

            // An arrow row shows white text on its own, and these can run in
            // either order, so leave its row alone either way.
            if (current != null && current.GetComponent<ArrowHandler>() != null) return;

            want.Clear();
            if (PauseManager.isPaused)
            {
                if (current != null && NeedsLight(current)) want.Add(current);
                // Hovered buttons count as well as the selected one, so the mouse and a pad can
                // each light one row at once.
                foreach (Selectable s in Selectable.allSelectables)
                    if (s != null && pointerInside(s) && s.interactable && NeedsLight(s.gameObject)) want.Add(s.gameObject);
            }
            // When the set is unchanged nothing is redone; recolouring again would record the
            // white as the original colour.
            if (want.SetEquals(lit)) return;

            // Every recoloured label is put back first, then the wanted rows are whitened afresh;
            // when unpaused want is empty, so this only restores.
            Restore();
            foreach (GameObject go in want)
            {
                lit.Add(go);
                foreach (TMP_Text t in go.GetComponentsInChildren<TMP_Text>())
                {
                    recoloured[t] = t.color;
                    // Alpha is kept so fades of the text still work.
                    t.color = new Color(1f, 1f, 1f, t.color.a);
                }
            }
        }

        private void Restore()
        {
            // Labels destroyed since they were whitened are skipped.
            foreach (KeyValuePair<TMP_Text, Color> r in recoloured)
                if (r.Key != null) r.Key.color = r.Value;
            recoloured.Clear();
            lit.Clear();
        }

        // Judged from the brightness of the plate rather than from which object
        // we think we are looking at, and only when it is a highlight on this
        // pause menu.
        private static bool NeedsLight(GameObject go)
        {
            // Only objects under GraphicsMenu.Pause qualify, and rows already handling their own
            // text colour are left out.
            if (GraphicsMenu.Pause == null || !go.transform.IsChildOf(GraphicsMenu.Pause.transform)) return false;
            if (go.GetComponent<WhiteTextOnHover>() != null || go.GetComponent<SlotInput>() != null) return false;
            Selectable s = go.GetComponent<Selectable>();
            // Requires a colour-tint transition whose target graphic is an Image on the same
            // object, since the tint colour is then the plate's colour.
            if (s == null || s.transition != Selectable.Transition.ColorTint || !(s.targetGraphic is Image) || s.targetGraphic.gameObject != go) return false;
            // Colour times colour multiplies channel by channel: a white Image with a highlight of
            // (0.3, 0.3, 0.3) and multiplier 1 gives 0.3.
            Color c = s.targetGraphic.color * s.colors.highlightedColor * s.colors.colorMultiplier;
            // Relative luminance with Rec. 709 weights; 0.3 is below 0.4, so that plate counts as
            // dark and its text is turned white.
            return 0.2126f * c.r + 0.7152f * c.g + 0.0722f * c.b < 0.4f;
        }
    }

    [HarmonyPatch(typeof(PauseManager), "Start")]
    internal static class StartPatch
    {
        /// <summary>
        /// The host is made only once, but the rest runs for every PauseManager. Sliders are
        /// cleared before AddSliders, Setup needs Host, and the Keybindings button is removed only
        /// after GraphicsMenu.Build has set KeysRow.
        /// </summary>
        private static void Postfix(PauseManager __instance)
        {
            if (Fixes.Host == null)
            {
                GameObject host = new GameObject("MenuOverhaul");
                Object.DontDestroyOnLoad(host);
                // Kept out of the hierarchy view and out of saved scenes.
                host.hideFlags = HideFlags.HideAndDontSave;
                Fixes.Host = host.AddComponent<Runner>();
            }
            PauseLock.Release();
            Sliders.Clear();
            Graphics.Find(__instance);
            Fixes.Setup(__instance);
            GraphicsMenu.Build(__instance);
            Label.Build(__instance);
            // Each step that can throw is wrapped on its own, so one failure is logged and the
            // later steps still run.
            try { KeybindPage.Build(__instance); }
            catch (System.Exception e) { Plugin.Log.LogError("Couldn't rebuild KEYBINDINGS: " + e); }
            ModPage.Install(__instance);
            MouseNav.Install(__instance.gameObject);
            PausePage.InstallAll(__instance);

            // The KEYBINDINGS button is taken away only when OPTIONS has a row that leads to it.
            if (GraphicsMenu.KeysRow != null)
                try { PauseButtons.Remove(__instance, "Keybindings"); }
                catch (System.Exception e) { Plugin.Log.LogError("Couldn't fold KEYBINDINGS into OPTIONS: " + e); }

            Fixes.AddSliders(__instance);
            try { QuitConfirm.Install(__instance); }
            catch (System.Exception e) { Plugin.Log.LogError("Couldn't add the QUIT GAME confirm: " + e); }
            try { DropOut.Install(__instance); }
            catch (System.Exception e) { Plugin.Log.LogError("Couldn't add DROP OUT: " + e); }
        }
    }

    // Leaving a map or weapon list returns to its Maps/Weapons button.
    [HarmonyPatch(typeof(PauseManager), "CloseMapSelect")]
    internal static class CloseMapPatch
    {
        private static void Postfix(PauseManager __instance, bool __runOriginal)
        {
            // Skipped when another prefix stopped the original method, and for keyboard users, who
            // are not given a selected button.
            if (!__runOriginal || PauseManager.usedKeyboard) return;
            // The Grid is found by the row it holds rather than by a fixed path, since rows can
            // move.
            Transform op = Fixes.Grid(__instance.gameOptionsMenu.transform, "Maps");
            Transform b = Fixes.Find(op, "Maps/OptionsButton");
            if (b != null) Fixes.SelectLater(b.gameObject);
        }
    }

    [HarmonyPatch(typeof(PauseManager), "CloseWeaponSelect")]
    internal static class CloseWeaponPatch
    {
        private static void Postfix(PauseManager __instance, bool __runOriginal)
        {
            if (!__runOriginal || PauseManager.usedKeyboard) return;
            Transform op = Fixes.Grid(__instance.gameOptionsMenu.transform, "Weapons");
            Transform b = Fixes.Find(op, "Weapons/OptionsButton");
            if (b != null) Fixes.SelectLater(b.gameObject);
        }
    }

    [HarmonyPatch(typeof(PauseManager), "Pause")]
    internal static class PausePatch
    {
        private static void Postfix()
        {
            // Every time the game pauses, the custom pages are hidden so the menu opens on its own
            // buttons.
            GraphicsMenu.Hide();
            if (ModPage.Current != null) ModPage.Current.HideNow();
            PausePage.HideAll();
        }
    }

    [HarmonyPatch(typeof(PauseManager), "Resume")]
    internal static class ResumePatch
    {
        /// <summary>
        /// Hides the graphics page only if Resume really left the paused state.
        /// </summary>
        private static void Postfix() { if (!PauseManager.isPaused) GraphicsMenu.Hide(); }
    }

    // Back the same way it came in, each of these is a sub-menu that came
    // from buttons of its own.
    [HarmonyPatch(typeof(PauseManager), "BackToPause")]
    internal static class BackPatch
    {
        /// <summary>
        /// Button to reselect once BackToPause has run; the prefix sets it and the postfix uses it
        /// and then clears it.
        /// </summary>
        private static GameObject from;

        /// <summary>
        /// Checked from the innermost state outward: a key being waited for, the graphics page, the
        /// mod page, another added page, then the keybinding page. Returning false skips the
        /// original, and from stays null, so the postfix selects nothing.
        /// </summary>
        private static bool Prefix(PauseManager __instance)
        {
            from = null;
            if (!PauseManager.isPaused) return true;
            KeybindingButtonHandler kb = __instance.keybindingMenu != null
                ? __instance.keybindingMenu.GetComponent<KeybindingButtonHandler>() : null;
            if (kb != null && kb.WaitingForInput) { kb.ExitWaitingState(); return false; }
            if (GraphicsMenu.Open) { GraphicsMenu.ClosePage(); return false; }
            if (ModPage.Showing)
            {
                // A page's Back returning false means it handled back itself and the menu should
                // stay where it is.
                if (!ModPage.Current.Back()) return false;
                from = ModPage.Current.ModsButton;
                return true;
            }
            PausePage page = PausePage.Showing;
            if (page != null)
            {
                if (!page.Back()) return false;
                from = page.OpenButton;
                return true;
            }
            KeybindPage.Closed();
            // When keybindingAnim.state1 is false and a KEYBINDINGS row exists in OPTIONS, back
            // reopens Options and selects that row rather than going to the main buttons.
            if (!__instance.keybindingAnim.state1 && GraphicsMenu.KeysRow != null)
            {
                __instance.isInKeybindingMenu = false;
                __instance.Options();
                if (!PauseManager.usedKeyboard) Fixes.SelectLater(GraphicsMenu.KeysRow.gameObject);
                return false;
            }
            Transform buttons = __instance.transform.Find("Menu/Mask/Buttons");
            if (buttons == null) return true;
            // The first animation whose state1 is false, in this order, decides which main button
            // is reselected.
            if (!__instance.optionsAnim.state1) from = Child(buttons, "Options");
            else if (!__instance.gameSettingsAnim.state1) from = Child(buttons, "GameSettings");
            else if (!__instance.keybindingAnim.state1) from = Child(buttons, "Keybindings");
            return true;
        }

        private static GameObject Child(Transform t, string name)
        {
            Transform c = t.Find(name);
            return c != null ? c.gameObject : null;
        }

        private static void Postfix()
        {
            // Runs after the original even when the prefix returned false; from is null then, so
            // nothing is selected.
            if (from != null && !PauseManager.usedKeyboard) Fixes.SelectLater(from);
            from = null;
        }
    }

    [HarmonyPatch(typeof(PauseManager), "Keybindings")]
    internal static class KeybindingsPatch
    {
        private static void Postfix() { if (PauseManager.isPaused) KeybindPage.Opened(); }
    }

    internal class EditorUnconfirm : MonoBehaviour, IDeselectHandler
    {
        public GameObject Editor;

        /// <summary>
        /// When the confirmation button loses selection it hides itself and shows the Editor button
        /// again; the activeSelf check stops this from running twice.
        /// </summary>
        public void OnDeselect(BaseEventData e)
        {
            if (Editor == null || !gameObject.activeSelf) return;
            gameObject.SetActive(false);
            Editor.SetActive(true);
        }
    }

    /// <summary>
    /// Applies the plugin's graphics settings to the play, paused and menu post-processing
    /// profiles.
    /// </summary>
    internal static class Graphics
    {
        internal static PostProcessingProfile Play, Paused, Menu;

        /// <summary>
        /// First-seen settings of each profile. Scaling always starts from these, so bloom 1.0 at
        /// High becomes 2.2 however many times Apply runs, rather than 2.2, 4.84 and so on.
        /// </summary>
        private static readonly Dictionary<PostProcessingProfile, Original> originals = new Dictionary<PostProcessingProfile, Original>();
        private sealed class Original
        {
            public BloomModel.Settings bloom; public bool bloomOn;
            public VignetteModel.Settings vignette; public bool vignetteOn;
            public ChromaticAberrationModel.Settings aberration; public bool aberrationOn;
            public ColorGradingModel.Settings grading;
            public DepthOfFieldModel.Settings dof; public bool dofOn;
            public MotionBlurModel.Settings motion; public bool motionOn;
            public GrainModel.Settings grain; public bool grainOn;
        }

        private static Original Keep(PostProcessingProfile p)
        {
            Original o;
            if (originals.TryGetValue(p, out o)) return o;
            o = new Original
            {
                bloom = p.bloom.settings, bloomOn = p.bloom.enabled,
                vignette = p.vignette.settings, vignetteOn = p.vignette.enabled,
                aberration = p.chromaticAberration.settings, aberrationOn = p.chromaticAberration.enabled,
                grading = p.colorGrading.settings,
                dof = p.depthOfField.settings, dofOn = p.depthOfField.enabled,
                motion = p.motionBlur.settings, motionOn = p.motionBlur.enabled,
                grain = p.grain.settings, grainOn = p.grain.enabled
            };
            originals[p] = o;
            return o;
        }

        public static void Find(PauseManager pm)
        {
            if (pm != null)
            {
                if (pm.standard != null) Play = pm.standard;
                if (pm.blur != null) Paused = pm.blur;
            }
            // Also searches inactive objects; the scene check keeps only cameras that belong to a
            // loaded scene, and the last match found wins.
            foreach (Camera c in Resources.FindObjectsOfTypeAll<Camera>())
                if (c.name == "Camera_Pause" && c.gameObject.scene.IsValid())
                {
                    PostProcessingBehaviour bp = c.GetComponent<PostProcessingBehaviour>();
                    if (bp != null && bp.profile != null) Menu = bp.profile;
                }
            Apply();
        }

        private static float LevelScale(Level l, float low, float high)
        {
            // Any other level, Off included, scales by 1; Off is handled through the enabled flags
            // instead.
            switch (l) { case Level.Low: return low; case Level.High: return high; default: return 1f; }
        }

        public static void Apply()
        {
            // The same profile may appear twice; Keep returns its stored values both times, so the
            // result is the same.
            foreach (PostProcessingProfile pp in new[] { Play, Paused, Menu })
            {
                if (pp == null) continue;
                Original o = Keep(pp);

            // A profile that is also the play profile is treated as the play profile, never as
            // background or menu.
            bool bg = pp == Paused && pp != Play;
            bool menu = pp == Menu && pp != Play;

            BloomModel.Settings bloom = o.bloom;
            bloom.bloom.intensity *= LevelScale(Plugin.Bloom.Value, .5f, 2.2f);
            pp.bloom.settings = bloom;
            pp.bloom.enabled = o.bloomOn && Plugin.Bloom.Value != Level.Off;

            // The paused background keeps its original vignette and aberration strength.
            Level v = bg ? Level.Default : Plugin.Vignette.Value;
            Level ab = bg ? Level.Default : Plugin.Aberration.Value;
            VignetteModel.Settings vig = o.vignette;
            vig.intensity *= LevelScale(v, .5f, 1.5f);
            pp.vignette.settings = vig;
            pp.vignette.enabled = o.vignetteOn && v != Level.Off;

            ChromaticAberrationModel.Settings ca = o.aberration;
            ca.intensity *= LevelScale(ab, .5f, 2.5f);
            pp.chromaticAberration.settings = ca;
            pp.chromaticAberration.enabled = o.aberrationOn && ab != Level.Off;

            ColorGradingModel.Settings grade = o.grading;
            if (!menu)
            {
                grade.basic.postExposure += Exposure();
                // With Contrast 100, Slider gives 1, so a base contrast of 1 becomes 1.5;
                // Brightness 0 adds an exposure of -0.8.
                grade.basic.contrast = Mathf.Clamp(grade.basic.contrast + Slider(Plugin.Contrast.Value) * .5f, 0f, 2f);
                grade.basic.saturation = Mathf.Clamp(grade.basic.saturation * ColourScale(Plugin.Saturation.Value), 0f, 2f);
            }
            pp.colorGrading.settings = grade;

            // Grain is set only on the play profile; Low gives 0.2, Medium 0.4 and any other value
            // 0.7, and Off disables it.
            if (!menu && !bg)
            {
                GrainModel.Settings grain = o.grain;
                grain.intensity = Plugin.Grain.Value == Amount.Low ? .2f : Plugin.Grain.Value == Amount.Medium ? .4f : .7f;
                grain.size = 1f;
                grain.colored = false;
                pp.grain.settings = grain;
                pp.grain.enabled = Plugin.Grain.Value != Amount.Off;
            }
            }
        }

        /// <summary>
        /// Maps 0 to 100 onto -1 to 1 with 50 as zero; values outside the range are clamped first.
        /// </summary>
        private static float Slider(int v) { return (Mathf.Clamp(v, 0, 100) - 50) / 50f; }
        private static float Exposure() { return Slider(Plugin.Brightness.Value) * .8f; }
        /// <summary>
        /// Above the middle it rises more slowly: 100 gives 1.8, 25 gives 0.5 and 0 gives 0.
        /// </summary>
        private static float ColourScale(int v) { float s = Slider(v); return s > 0 ? 1f + s * .8f : 1f + s; }

        // Keep the paused profile on while paused when the blur is wanted,
        // and the standard one when it is not.
        [HarmonyPatch(typeof(PauseManager), "Update")]
        private static class KeepSharp
        {
            /// <summary>
            /// Harmony reference to PauseManager's private post field, the behaviour whose profile
            /// is swapped.
            /// </summary>
            private static readonly AccessTools.FieldRef<PauseManager, PostProcessingBehaviour> post =
                AccessTools.FieldRefAccess<PauseManager, PostProcessingBehaviour>("post");
            private static void Postfix(PauseManager __instance)
            {
                PostProcessingBehaviour bp = post(__instance);
                // With blur wanted, standard is swapped to blur only while paused. Without it,
                // blur is replaced by standard whenever it is active, paused or not.
                if (Plugin.PauseBlur.Value)
                {
                    if (PauseManager.isPaused && bp != null && bp.profile == __instance.standard && __instance.blur != null)
                        bp.profile = __instance.blur;
                }
                else
                {
                    if (bp != null && bp.profile == __instance.blur && __instance.standard != null)
                        bp.profile = __instance.standard;
                }
            }
        }
    }
}

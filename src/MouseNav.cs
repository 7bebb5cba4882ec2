namespace MenuOverhaul
{
    using System.Collections.Generic;
    using HarmonyLib;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    // Mouse support for the pause menus: moving the pointer selects the button under it, the right
    // mouse button goes back one menu, and the wheel is offered as a one-notch step.
    [DefaultExecutionOrder(-100)]
    internal class MouseNav : MonoBehaviour
    {
        /// <summary>
        /// These private PauseManager fields are read through field refs.
        /// </summary>
        private static readonly AccessTools.FieldRef<PauseManager, CodeStateAnimation> mapAnim = AccessTools.FieldRefAccess<PauseManager, CodeStateAnimation>("mapAnim");
        private static readonly AccessTools.FieldRef<PauseManager, CodeStateAnimation> weaponAnim = AccessTools.FieldRefAccess<PauseManager, CodeStateAnimation>("weaponAnim");

        private static readonly List<RaycastResult> hits = new List<RaycastResult>();

        private Vector3 lastPos;

        // Whether the mouse moved since the last frame.
        public static bool Moved { get; private set; }

        // Only while the game is paused and the keyboard owns the menu.
        public static bool Allowed { get { return PauseManager.isPaused && PauseLock.KeyboardOwns; } }

        // The mouse wheel, one notch per frame it's moving: 1 up, -1 down, else 0.
        public static int Wheel
        {
            get
            {
                if (!Allowed) return 0;
                float dy = Input.mouseScrollDelta.y;
                // Tiny scroll deltas under 0.01 count as no movement.
                return dy > 0.01f ? 1 : dy < -0.01f ? -1 : 0;
            }
        }

        // Adds the component to the host once.
        public static void Install(GameObject host)
        {
            if (host.GetComponent<MouseNav>() == null) host.AddComponent<MouseNav>();
        }

        /// <summary>
        /// Runs early (execution order -100), so Moved and the selection are current before other
        /// scripts read them this frame.
        /// </summary>
        private void Update()
        {
            Vector3 pos = Input.mousePosition;
            Moved = (pos - lastPos).sqrMagnitude > 1f;
            // lastPos is updated even while not Allowed, so movement made while unpaused isn't
            // reported as a move once the menu opens.
            lastPos = pos;
            if (!Allowed) return;

            EventSystem es = EventSystem.current;
            if (es == null) return;

            // Selection follows the pointer only when it moves, so a still mouse doesn't override
            // keyboard navigation.
            if (Moved)
            {
                Selectable hovered = Hovered();
                if (hovered != null && hovered.gameObject != es.currentSelectedGameObject) es.SetSelectedGameObject(hovered.gameObject);
            }

            // Ignored while KeybindPage.Busy.
            if (Input.GetMouseButtonDown(1) && !KeybindPage.Busy)
            {
                PauseManager pm = Object.FindObjectOfType<PauseManager>();
                if (pm == null) return;
                // The map select is checked first, then weapon select, then options or
                // keybindings, so only the innermost open menu closes.
                if (!mapAnim.Invoke(pm).state1) { pm.CloseMapSelect(); return; }      // back one menu
                if (!weaponAnim.Invoke(pm).state1) { pm.CloseWeaponSelect(); return; }
                if (pm.isInOptionsMenu || pm.isInKeybindingMenu) pm.BackToPause();
            }
        }

        // The first live, interactable Selectable under the pointer; none when that is one of the
        // left/right arrows.
        public static Selectable Hovered()
        {
            EventSystem es = EventSystem.current;
            if (es == null) return null;
            PointerEventData d = new PointerEventData(es) { position = Input.mousePosition };
            hits.Clear();
            es.RaycastAll(d, hits);
            foreach (RaycastResult h in hits)
            {
                if (h.gameObject == null) continue;
                Selectable s = h.gameObject.GetComponentInParent<Selectable>();
                // Hits that are inactive or not interactable are passed over, so a button further
                // down can still be found.
                if (s == null || !s.IsInteractable() || !s.isActiveAndEnabled) continue;
                return IsArrow(s) ? null : s;   // topmost button wins, and an arrow stops the search
            }
            return null;
        }

        private static bool IsArrow(Selectable s)
        {
            // An arrow is known by its ArrowHandler or by a parent named "Arrows".
            return s.GetComponent<ArrowHandler>() != null || (s.transform.parent != null && s.transform.parent.name == "Arrows");
        }

        // Whether the pointer is within the rect, seen through its canvas's camera.
        public static bool Over(RectTransform rt)
        {
            if (rt == null) return false;
            Canvas cv = rt.GetComponentInParent<Canvas>();
            Camera cam = cv != null && cv.renderMode != RenderMode.ScreenSpaceOverlay ? cv.rootCanvas.worldCamera : null;  // overlay canvases take no camera
            return RectTransformUtility.RectangleContainsScreenPoint(rt, Input.mousePosition, cam);
        }
    }

    // While an arrow is selected, hands the selection back to the last options button and steps
    // it in the arrow's direction, in place of the arrow's own Update.
    [HarmonyPatch(typeof(ArrowHandler), "Update")]
    internal static class ArrowStepPatch
    {
        private static readonly AccessTools.FieldRef<ArrowHandler, OptionsButton> last = AccessTools.FieldRefAccess<ArrowHandler, OptionsButton>("lastOptionsButton");
        private static readonly AccessTools.FieldRef<ArrowHandler, CodeAnimation> anim = AccessTools.FieldRefAccess<ArrowHandler, CodeAnimation>("codeAnim");
        private static readonly AccessTools.FieldRef<ArrowHandler, PauseManager> pause = AccessTools.FieldRefAccess<ArrowHandler, PauseManager>("pause");

        private static bool Prefix(ArrowHandler __instance)
        {
            EventSystem es = EventSystem.current;
            // When anything else is selected, the arrow's own Update runs.
            if (es == null || es.currentSelectedGameObject != __instance.gameObject) return true;

            OptionsButton b = last.Invoke(__instance);
            if (b == null) return true;
            if (pause.Invoke(__instance) != null) pause.Invoke(__instance).sinceTransition = 0;

            es.SetSelectedGameObject(b.gameObject);
            // A locked button still gets the selection back but isn't stepped.
            if (!b.Locked)
            {
                if (__instance.right) b.MoveIndexRight(); else b.MoveIndexLeft();
                if (anim.Invoke(__instance) != null) anim.Invoke(__instance).Play();
            }
            // Returning false skips the original Update.
            return false;
        }
    }
}

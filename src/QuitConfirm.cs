/*
 * Adds a second confirming step to the pause menu's quit button by cloning the editor confirmation
 * button and intercepting PauseManager.Quit. Install must run first. It finds the buttons, places
 * a hidden clone beside the quit button, and wires the clone's click to call Quit with the
 * confirmed flag raised. The Quit prefix swaps the quit button for the clone and blocks Quit until
 * that flag is set. The Pause and Resume prefixes restore any confirmation left showing, and
 * Resume is held back for the press that does the restoring.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MenuOverhaul
{
    [HarmonyPatch(typeof(PauseManager), "Quit")]
    internal static class QuitConfirm
    {
        private static GameObject quit;
        private static GameObject sure;
        private static GameObject editor;
        private static GameObject editorSure;

        private static bool confirmed;

        public static void Install(PauseManager pm)
        {
            // All four are reset so that if a repeated install fails its lookup, Prefix sees sure
            // as null and lets Quit through instead of using stale objects.
            editorSure = editor = sure = quit = null;

            Button b = PauseButton(pm, "Quit");
            Transform panel = b != null ? b.transform.parent : null;
            Transform editorConfirm = panel != null ? panel.Find("EditorConfirmation") : null;
            Transform ed = panel != null ? panel.Find("Editor") : null;

            // The editor button itself is optional; when it is missing, Back skips the editor
            // pair.
            if (b == null || editorConfirm == null)
            {
                Plugin.Log.LogWarning("QUIT GAME confirm: buttons not found.");
                return;
            }

            quit = b.gameObject;
            editorSure = editorConfirm.gameObject;
            editor = ed != null ? ed.gameObject : null;

            GameObject template;
            GameObject go = PauseButtons.Copy(editorConfirm.gameObject, "QuitConfirmation", out template);

            go.SetActive(false);
            // The clone sits right after the quit button and at its position, so the swap in
            // Prefix looks like the button changing in place.
            PauseButtons.Place(go, template, panel, quit.transform.GetSiblingIndex() + 1);
            go.transform.GetComponent<RectTransform>().anchoredPosition =
                quit.transform.GetComponent<RectTransform>().anchoredPosition;

            Button button = go.GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                // The flag lets the patched Quit pass Prefix for this one call; finally clears it
                // even if Quit throws, so the next click asks again.
                confirmed = true;
                try { pm.Quit(); }
                finally { confirmed = false; }
            });
            button.navigation = b.navigation;
            (go.GetComponent<EditorUnconfirm>() ?? go.AddComponent<EditorUnconfirm>()).Editor = quit;
            sure = go;
        }

        private static bool Prefix()
        {
            if (!PauseManager.isPaused || confirmed || sure == null)
                return true;

            // Navigation and position are copied again on every request, because the quit button's
            // may have changed since Install.
            sure.GetComponent<Button>().navigation = quit.GetComponent<Button>().navigation;
            sure.transform.GetComponent<RectTransform>().anchoredPosition =
                quit.transform.GetComponent<RectTransform>().anchoredPosition;
            quit.SetActive(false);
            sure.SetActive(true);
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(sure);
            return false;
        }

        private static bool Unconfirm(bool select)
        {
            bool any = false;
            // Both pairs are restored, and the result is true if either confirmation was showing.
            if (Back(sure, quit, select)) any = true;
            if (Back(editorSure, editor, select)) any = true;
            return any;
        }

        private static bool Back(GameObject confirm, GameObject button, bool select)
        {
            if (confirm == null || button == null || !confirm.activeSelf)
                return false;
            confirm.SetActive(false);
            button.SetActive(true);
            if (select && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(button);
            return true;
        }

        public static Button PauseButton(PauseManager pm, string method)
        {
            // Buttons are matched by the method name of a persistent onClick target, including
            // inactive ones; the first match wins, and null means none was found.
            foreach (Button b in pm.GetComponentsInChildren<Button>(true))
                for (int i = 0; i < b.onClick.GetPersistentEventCount(); i++)
                    if (b.onClick.GetPersistentMethodName(i) == method)
                        return b;
            return null;
        }

        [HarmonyPatch(typeof(PauseManager), "Pause")]
        private static class OnPause
        {
            private static void Prefix()
            {
                Unconfirm(false);
            }
        }

        [HarmonyPatch(typeof(PauseManager), "Resume")]
        private static class OnResume
        {
            private static bool Prefix()
            {
                // While paused with a confirmation showing, Unconfirm closes it and selects the
                // original button, and Resume is skipped, so that press only cancels the
                // confirmation.
                return !(PauseManager.isPaused && Unconfirm(true));
            }
        }
    }
}

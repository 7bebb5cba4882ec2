using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SFQoL;

namespace MenuOverhaul
{
    // DROP OUT on the pause screen: takes the pauser's fighter off the match.
    // A press on that controller afterwards brings it back at the next round.
    internal static class DropOut
    {
        private sealed class Gone
        {
            public InputDevice Device;
            public int Id;
            public bool Wants;
            public float Since;
        }

        private static readonly List<Gone> gone = new List<Gone>();
        private static readonly MethodInfo removeM = AccessTools.Method(typeof(ControllerHandler), "RemovePlayer");
        private static readonly MethodInfo createM = AccessTools.Method(typeof(ControllerHandler), "CreatePlayer");
        private static readonly MethodInfo endM = AccessTools.Method(typeof(GameManager), "AllButOnePlayersDied");
        private static UnityEngine.UI.Button button;
        private static PauseManager pause;

        // true while the player on that pad is dropped out
        public static bool IsGone(InputDevice d)
        {
            // A null pad is never reported gone.
            return d != null && Find(d) != null;
        }

        // the entry for that pad, or null
        private static Gone Find(InputDevice d)
        {
            foreach (var g in gone)
            {
                if (g.Device == d) return g;
            }
            return null;
        }

        // adds DROP OUT next to RESTART; it stays hidden until a pause shows it
        public static void Install(PauseManager pm)
        {
            pause = pm;
            button = null;
            var at = QuitConfirm.PauseButton(pm, "Restart");
            // Both RESTART and QUIT must exist. Otherwise button stays null and OnPause shows
            // nothing.
            if (at == null || QuitConfirm.PauseButton(pm, "Quit") == null)
            {
                Plugin.Log.LogWarning("DROP OUT: RESTART / QUIT not found.");
                return;
            }
            button = PauseButtons.Add(pm, at.transform, "DropOut", "DROP OUT", Click);
            button.gameObject.SetActive(true);
            // OnPause puts it back when it applies.
            PauseButtons.Remove(pm, "DropOut");
        }

        // the local human who owns the pause, when at least two players are
        // in; null otherwise and in network matches
        private static Controller Pauser()
        {
            var d = PauseLock.Owner;
            var ch = ControllerHandler.Instance;
            if (d != null && ch != null && !MatchmakingHandler.IsNetworkMatch)
            {
                int humans = 0;
                Controller mine = null;
                // Every occupied slot counts toward the two, AI included, but only a human on the
                // pausing pad is returned.
                foreach (var c in ch.players)
                {
                    if (c == null) continue;
                    humans++;
                    if (!c.isAI && c.PlayerActions != null && c.PlayerActions.Device == d) mine = c;
                }
                if (humans >= 2) return mine;
            }
            return null;
        }

        private static void Click()
        {
            if (!PauseManager.isPaused) return;
            var c = Pauser();
            var ch = ControllerHandler.Instance;
            if (c == null || removeM == null) return;
            var d = c.PlayerActions.Device;
            // Keeps at most one entry per pad.
            gone.RemoveAll(g => g.Device == d);
            // Since uses unscaled time, so the half-second guard in Poll still runs while the game
            // is paused. Wants starts false, so even a pad dropped twice needs a fresh press.
            gone.Add(new Gone { Device = d, Id = c.playerID, Since = Time.unscaledTime });
            pause.Resume();
            Plugin.Log.LogInfo("P" + (c.playerID + 1) + " dropped out.");
            TreadMillFix.Remove(c);
            removeM.Invoke(ch, new object[] { c });
            Hint.Ping();
            // A fight left with one fighter is ended after a short wait.
            if (Fixes.Host != null) Fixes.Host.StartCoroutine(EndIfLast());
        }

        // Ends the fight when at most one fighter is left alive.
        private static IEnumerator EndIfLast()
        {
            // Real time, so a zero time scale does not hold the check back.
            yield return new WaitForSecondsRealtime(0.5f);
            var gm = GameManager.Instance;
            if (gm == null || endM == null || GameManager.stillInMenu || !GameManager.inFight
                || MatchmakingHandler.IsNetworkMatch) yield break;
            int alive = 0;
            foreach (var c in gm.playersAlive)
            {
                if (c == null) continue;
                var info = c.GetComponent<CharacterInformation>();
                if (info != null && !info.isDead) alive++;
            }
            // A fight with no fighter alive is ended as well.
            if (alive <= 1) endM.Invoke(gm, null);
        }

        // watches each dropped-out pad for a press, and brings it back while
        // the game is in the menu
        private static void Poll()
        {
            if (gone.Count == 0) return;
            // Drop-out is local only, so a network match forgets every entry.
            if (MatchmakingHandler.IsNetworkMatch)
            {
                gone.Clear();
                return;
            }
            // Walked backwards because both RemoveAt and Back take entries out of the list during
            // the walk.
            for (int i = gone.Count - 1; i >= 0; i--)
            {
                var g = gone[i];
                // An unplugged pad loses its entry, and with it the rejoin.
                if (!InputManager.Devices.Contains(g.Device))
                {
                    gone.RemoveAt(i);
                    continue;
                }
                // Half a second after the click, so the press that chose
                // DROP OUT cannot count as a wish to come back.
                if (!g.Wants && Time.unscaledTime - g.Since > 0.5f)
                {
                    if (g.Device.CommandWasPressed || g.Device.Action1.WasPressed)
                    {
                        g.Wants = true;
                        Plugin.Log.LogInfo("P" + (g.Id + 1) + " rejoins next round.");
                        Hint.Ping();
                    }
                }
                // Outside the menu, or while paused, a pad that wants back waits for RoundStart on
                // a new map.
                if (g.Wants && GameManager.stillInMenu && !PauseManager.isPaused) Back(g);
            }
        }

        private static void Back(Gone g)
        {
            var ch = ControllerHandler.Instance;
            if (ch == null || createM == null) return;
            // Out of the list first.
            gone.Remove(g);
            Plugin.Log.LogInfo("P" + (g.Id + 1) + " is back.");
            try
            {
                createM.Invoke(ch, new object[] { g.Device, false });
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Rejoin failed: " + e);
            }
        }

        // A dropped-out pad's join press does not add it back.
        [HarmonyPatch(typeof(ControllerHandler), nameof(ControllerHandler.JoinButtonWasPressedOnDevice))]
        private static class JoinPatch
        {
            private static void Postfix(InputDevice inputDevice, ref bool __result)
            {
                // Only a join the game would have accepted is turned down. The press itself is
                // read by Poll as a wish to come back.
                if (__result && gone.Count > 0 && Find(inputDevice) != null) __result = false;
            }
        }

        // When a new map starts, whoever asked to come back is put back in.
        [HarmonyPatch(typeof(GameManager), nameof(GameManager.ReviveAllPlayers))]
        private static class RoundStart
        {
            private static void Postfix(bool newMap)
            {
                // Only a new map brings players back; a revive on the same map does not.
                if (!newMap || gone.Count == 0) return;
                if (MatchmakingHandler.IsNetworkMatch)
                {
                    gone.Clear();
                    return;
                }
                // A copy is walked because Back removes entries from gone.
                var snap = gone.ToArray();
                foreach (var g in snap)
                {
                    if (g.Wants && InputManager.Devices.Contains(g.Device)) Back(g);
                }
                Hint.Ping();
            }
        }

        // Shows DROP OUT on a pause only when its owner could drop out.
        [HarmonyPatch(typeof(PauseManager), "Pause")]
        private static class OnPause
        {
            /// <summary>
            /// Priority 200 is below Harmony's default, so this runs after other postfixes on
            /// Pause.
            /// </summary>
            [HarmonyPriority(200)]
            private static void Postfix()
            {
                if (button == null || pause == null) return;
                bool canDrop = Pauser() != null;
                if (canDrop && !button.gameObject.activeSelf)
                    PauseButtons.Restore(pause, "DropOut");
                else if (!canDrop && button.gameObject.activeSelf)
                    PauseButtons.Remove(pause, "DropOut");
            }
        }

        // the rejoin hint in the bottom-left corner, one line per dropped-out
        // player in that slot's colour
        internal static class Hint
        {
            private static Canvas canvas;
            private static TextMeshProUGUI text;

            // shown for a moment after each ping, then again every cycle
            private static float cycleStart = -100f;
            private const float Every = 20f;    // one cycle
            private const float Shown = 2f;     // time fully visible
            private const float Fade = 0.3f;

            public static void Ping()
            {
                cycleStart = Time.unscaledTime;
            }

            public static void Tick()
            {
                // Rejoin presses are read only from here, once per Tick.
                Poll();
                float a = 0f;
                if (gone.Count > 0 && !PauseManager.isPaused && !MatchmakingHandler.IsNetworkMatch)
                {
                    float t = (Time.unscaledTime - cycleStart) % Every;
                    // With t seconds into a cycle, alpha rises over 0.3 s, holds at 1 until t = 2,
                    // and is back to 0 at t = 2.3. At t = 0.15 or 2.15 it is 0.5, and it stays 0
                    // until the cycle restarts at 20 s.
                    a = Mathf.Clamp01(Mathf.Min(t / Fade, (Shown + Fade - t) / Fade));
                }
                if (a <= 0f)
                {
                    // The hint is hidden through alpha alone; canvas and text are kept for the
                    // next cycle.
                    if (text != null && text.alpha != 0f) text.alpha = 0f;
                    return;
                }
                if (text == null)
                {
                    canvas = Ui.MakeCanvas("MenuOverhaul.RejoinHint", 50);
                    text = Ui.Text(canvas.transform, "Hint", "", 30f, Color.white, TextAlignmentOptions.BottomLeft);
                    var r = text.rectTransform;
                    r.anchorMin = r.anchorMax = r.pivot = Vector2.zero;
                    r.anchoredPosition = new Vector2(30f, 24f);
                    r.sizeDelta = new Vector2(900f, 200f);
                }
                Ui.Attach(canvas);

                var sb = new System.Text.StringBuilder();
                foreach (var g in gone)
                {
                    if (sb.Length > 0) sb.Append('\n');
                    sb.Append(Ui.Colored("P" + (g.Id + 1) + (g.Wants ? ": BACK NEXT ROUND" : ": PRESS START TO REJOIN"), Ui.SlotColor(g.Id)));
                }
                var s = sb.ToString();
                // Assigned only on change, so TextMeshPro does not rebuild the text every frame.
                if (text.text != s) text.text = s;
                text.alpha = a;
            }
        }
    }
}

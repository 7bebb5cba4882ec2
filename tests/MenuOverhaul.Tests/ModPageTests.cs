/*
 * Drives the pause menu's MODS page through the host and engine harness, and also tests the
 * ModSettings and TextWrap helpers directly. The page tests check that other plug-ins' settings
 * can be listed, stepped, reset, saved to their config file, scrolled and locked, using pad,
 * keyboard, wheel and scroll bar. Each page test starts the host and then the chain loader over
 * the test assembly. It reads the page back as text through Grid, Rows and Info. The config
 * entries it changes are static and shared with later tests, so each test restores them in a
 * finally block.
 */
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using InControl;
using TMPro;
using UnityEngine;
using Xunit;

namespace MenuOverhaul.Tests
{
    public class ModPageTests
    {
        /// <summary>
        /// The host must be started before the chain loader runs over the assembly that holds
        /// OtherMod. The returned pause manager is the root the helpers search for the page.
        /// </summary>
        private static PauseManager Start()
        {
            PauseManager pm = Host.Start();
            Chainloader.Start(typeof(OtherMod).Assembly);
            return pm;
        }

        /// <summary>
        /// Grid holds the Slot rows and the Info text, so every read of the page starts here.
        /// </summary>
        private static Transform Grid(PauseManager pm) => pm.transform.Find("Menu/ModsMask/Options/Grid");

        // The shown rows as LABEL=VALUE (headers without a value).
        private static string[] Rows(PauseManager pm) => Grid(pm).Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name.StartsWith("Slot"))
            .Select(t => Host.Text(t.Find("Text (1)")) + (t.Find("OptionsButton").gameObject.activeSelf ? "=" + Host.Text(t.Find("OptionsButton")) : "")).ToArray();

        /// <summary>
        /// Presses each key in turn, one Host.Press per key.
        /// </summary>
        private static void Keys(params KeyCode[] ks) { foreach (KeyCode k in ks) Host.Press(k); }

        /// <summary>
        /// Info shows a plug-in's version and setting count, a selected setting's description, or
        /// the empty-list message.
        /// </summary>
        private static string Info(PauseManager pm) => Host.Text(Grid(pm).Find("Info"));

        [Fact]
        public void APadOpensModsAndTheOtherPluginStepsAndResetsASettingInItsFileAndBacksOut()
        {
            // Start pauses, two downs reach the Mods button, and A opens the plug-in list.
            PauseManager pm = Start();
            InputDevice pad = Host.Join("Pad");
            void Press(params InputControlType[] cs) { foreach (var c in cs) Host.Press(pad, c); }
            try
            {
                Press(InputControlType.Start, InputControlType.DPadDown, InputControlType.DPadDown);
                Assert.Equal("Mods", Host.Selected.name);
                Press(InputControlType.Action1);
                // Presses down as many times as the OTHER MOD row's index, so the cursor lands on
                // it wherever it was sorted. If the row is missing, IndexOf gives -1 and nothing
                // is pressed.
                for (int i = System.Array.IndexOf(Rows(pm), "OTHER MOD=EDIT"); i > 0; i--) Press(InputControlType.DPadDown);
                // Nine settings are bound but Secret is not browsable, which leaves the 8 counted
                // here.
                Assert.Equal("VERSION 2.1.0   -   8 SETTINGS", Info(pm));

                Press(InputControlType.Action1);
                // Only nine rows fit, so the read-only Build row sits below them. HUD SIZE shows
                // its display name and leads LOOK even though it was bound last.
                Assert.Equal(new[] { "GENERAL", "ENABLED=ON", "GAME SPEED=NORMAL", "LIVES=3", "GRAVITY SCALE=2.5", "LOOK", "HUD SIZE=1", "TEAM COLOUR=RED", "MENU KEY=F 1" }, Rows(pm));
                // A flips the switch but doesn't step the number; right does.
                Press(InputControlType.Action1, InputControlType.DPadDown, InputControlType.DPadDown, InputControlType.Action1, InputControlType.DPadRight);
                // The cursor skips the GAME SPEED row's neighbour header, so two downs from
                // ENABLED land on LIVES, the fourth row. Right steps it from 3 to 4.
                Assert.Equal("LIVES=4", Rows(pm)[3]);
                // Both edits must already be in the file before any save is asked for.
                string file = File.ReadAllText(OtherMod.Lives.ConfigFile.ConfigFilePath);
                Assert.Contains("\nEnabled = false\n", file);
                Assert.Contains("\nLives = 4\n", file);
                // Action4, the Y of the page's hint, puts Lives back to its default of 3 and
                // writes that to the file too.
                Press(InputControlType.Action4);
                Assert.Contains("\nLives = 3\n", File.ReadAllText(OtherMod.Lives.ConfigFile.ConfigFilePath));

                // The first B returns to the plug-in list. The second leaves the page and, after
                // two frames, reselects the Mods button.
                Press(InputControlType.Action2);
                Assert.Contains("OTHER MOD=EDIT", Rows(pm));
                Press(InputControlType.Action2);
                Engine.Frames(2);
                Assert.Equal("Mods", Host.Selected.name);
            }
            finally { OtherMod.Enabled.Value = true; OtherMod.Lives.Value = 3; }
        }

        [Fact]
        public void TheListScrollsByKeysWheelAndBarWithTheDescriptionArrowsResetAndOnlineLock()
        {
            PauseManager pm = Start();
            // Keeps every other plug-in so they can be removed for the empty case and then put
            // back. The finally block also puts them back if an assert fails in between.
            var others = Chainloader.PluginInfos.Where(p => p.Key != Plugin.Guid).ToList();
            try
            {
                foreach (var p in others) Chainloader.PluginInfos.Remove(p.Key);
                Keys(KeyCode.Escape, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
                Assert.Equal("NO MODS WITH SETTINGS", Info(pm));
                foreach (var p in others) Chainloader.PluginInfos[p.Key] = p.Value;
                Keys(KeyCode.Escape, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
                // Finds the OTHER MOD row the same way as the pad test, but with the keyboard.
                for (int i = System.Array.IndexOf(Rows(pm), "OTHER MOD=EDIT"); i > 0; i--) Host.Press(KeyCode.DownArrow);
                Keys(KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
                // Headers are skipped, so three downs from ENABLED reach GRAVITY SCALE, the fifth
                // of ten rows counting headers. Its description is split at sentence ends and
                // evened out, followed by the default in white.
                Assert.Equal("5 / 10\nGRAVITY.\nBIGGER NUMBERS PULL EVERY PLAYER DOWN FASTER,\nWHICH MAKES EACH JUMP SHORTER AND LOWER, SO ROUNDS END SOONER.\n<color=#FFFFFF>PRESS Y FOR DEFAULT (2.5)</color>", Info(pm));
                // Four more downs pass HUD SIZE, TEAM COLOUR and MENU KEY to reach the read-only
                // Build row, tenth of ten. This scrolls the list one row, so ENABLED now tops it.
                Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
                Assert.Equal("ENABLED=ON", Rows(pm)[0]);
                Assert.EndsWith("READ ONLY</color>", Info(pm));
                Keys(KeyCode.UpArrow, KeyCode.UpArrow);
                Transform arrows = pm.transform.Find("Menu/ModsMask/Options/Arrows");
                // Two ups select TEAM COLOUR, now in Slot 6, and the left/right arrows follow that
                // row's button.
                Assert.Equal(Grid(pm).Find("Slot 6/OptionsButton").GetChild(0).position, arrows.position);
                Host.Press(KeyCode.RightArrow);
                Assert.Equal("TEAM COLOUR=BLUE", Rows(pm)[6]);
                // R resets to the default just as the pad's Y does.
                Host.Press(KeyCode.R);
                Assert.Equal("Red", OtherMod.Team.Value);
                // In a network match the step is refused and the description swaps to the lock
                // notice.
                MatchmakingHandler.IsNetworkMatch = true;
                Host.Press(KeyCode.RightArrow);
                Engine.Frames(15);      // the text refreshes every quarter second
                Assert.Equal("Red", OtherMod.Team.Value);
                Assert.Contains("LOCKED IN ONLINE MATCHES", Info(pm));

                // One wheel notch up scrolls back to the top, so the GENERAL header shows first
                // again.
                Input.SetScroll(new Vector2(0, 1));
                Engine.Frame();
                Assert.Equal("GENERAL", Rows(pm)[0]);
                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. Dragging
                // from the bar's middle down to c[0] scrolls to the end, one row down with ten
                // rows in nine slots.
                var c = new Vector3[4];
                ((RectTransform)pm.transform.Find("Menu/ModsMask/Options/ScrollBar")).GetWorldCorners(c);
                Input.SetMousePosition((c[0] + c[2]) / 2);
                Input.SetMouseButton(0, true);
                Engine.Frame();
                Input.SetMousePosition(c[0]);
                Engine.Frame();
                Input.SetMouseButton(0, false);
                Assert.Equal("ENABLED=ON", Rows(pm)[0]);
            }
            finally
            {
                foreach (var p in others) Chainloader.PluginInfos[p.Key] = p.Value;
                OtherMod.Team.Value = "Red";
            }
        }
        [Fact]
        public void SettingsAreNamedSteppedByKindWithinRangesRampedAndLeftAloneWhenNotEditable()
        {
            // Words are split at case changes and digits, underscores become spaces, and a run of
            // capitals stays one word until a capital starts a lowercase word.
            Assert.Equal("PLAYER MOVEMENT SPEED", ModSettings.Pretty("PlayerMovementSpeed"));
            Assert.Equal("ESP PLAYER 2", ModSettings.Pretty("ESPPlayer2"));
            Assert.Equal("HUD SCALE", ModSettings.Pretty("HUD_Scale"));
            string path = Path.Combine(Host.Root, "rules.cfg");
            try
            {
                // With SaveOnConfigSet off, Bind and plain sets don't write the file. The K0 line
                // checked at the end therefore shows that ModSettings.Step saves the file itself.
                var f = new ConfigFile(path, false) { SaveOnConfigSet = false };
                // Keys are K plus the current count (K0, K1, ...), so every Item gets its own
                // entry.
                ModItem Item<T>(T v, AcceptableValueBase a = null) => new ModItem { Entry = f.Bind("S", "K" + f.Count, v, new ConfigDescription("", a)) };
                object Step(ModItem it, int dir, int repeats = 0) { ModSettings.Step(it, dir, repeats); return it.Entry.BoxedValue; }

                // A bool flips, and the enum and list wrap at their ends: Fast plus one is Slow,
                // and Red minus one is Green.
                Assert.Equal(false, Step(Item(true), 1));
                ModItem pace = Item(Pace.Fast);
                Assert.Equal(Pace.Slow, Step(pace, 1));
                Assert.Equal(Pace.Fast, Step(pace, -1));
                Assert.Equal("Green", Step(Item("Red", new AcceptableValueList<string>("Red", "Blue", "Green")), -1));
                ModItem lives = Item(10, new AcceptableValueRange<int>(1, 10));
                // A held step at 12 repeats is still capped at the range's top of 10, and the step
                // back from the cap gives 9.
                Assert.Equal(10, Step(lives, 1, 12));
                Assert.Equal(9, Step(lives, -1, 12));
                // The step depends on the range and the hold. It is 100 on 0..1000, 1 on 0..50
                // rising to 10 after 12 repeats, and 0.05 on 0..1.
                Assert.Equal(100, Step(Item(0, new AcceptableValueRange<int>(0, 1000)), 1));
                ModItem fifty = Item(0, new AcceptableValueRange<int>(0, 50));
                Assert.Equal(1, Step(fifty, 1));
                Assert.Equal(11, Step(fifty, 1, 12));
                Assert.Equal(0.05f, Step(Item(0f, new AcceptableValueRange<float>(0f, 1f)), 1));
                ModItem open = Item(2.5f);
                // An unbounded float steps by its size: 2.5 becomes 3, a held step then adds 5 for
                // 8, and from 0 the step is 0.1.
                Assert.Equal(3f, Step(open, 1));
                Assert.Equal(8f, Step(open, 1, 12));
                Assert.Equal(0.1f, Step(Item(0f), 1));
                Assert.Contains("K0 = false", File.ReadAllText(path));

                // A key, a read-only entry, a string with no list of values and a header row with
                // only a Label are all not editable. Step leaves the first two unchanged.
                ModItem key = Item(KeyCode.F1), readOnly = Item(true), free = Item("x");
                readOnly.ReadOnly = true;
                foreach (ModItem it in new[] { key, readOnly, free, new ModItem { Label = "HEADER" } })
                    Assert.False(ModSettings.Editable(it));
                Assert.Equal(KeyCode.F1, Step(key, 1));
                Assert.Equal(true, Step(readOnly, 1));
                MatchmakingHandler.IsNetworkMatch = true;
                // During a network match even an editable bool is left as it was.
                Assert.Equal(false, Step(Item(false), 1));
            }
            finally
            {
                // The network flag is static, so it is cleared here before the next test runs.
                MatchmakingHandler.IsNetworkMatch = false;
                File.Delete(path);
            }
        }

        [Fact]
        public void BalanceBreaksAfterSentencesAndEvensLinesPreferringCommas()
        {
            // Balance must measure at the size it is given and then restore the component's own
            // font size and auto-sizing, which the last two asserts check.
            TextMeshProUGUI t = new GameObject("t", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            t.fontSize = 30f;
            t.enableAutoSizing = true;
            // At size 20 a character is 10 wide.
            Assert.Equal("aaaa bbbb\ncccc dddd", TextWrap.Balance(t, "aaaa bbbb cccc dddd", 20f, 150f));
            // Sixteen characters make 160, more than 120. Breaking after the comma (6 and 9) wins
            // over the equally uneven break after cc (9 and 6).
            Assert.Equal("aa bb,\ncc dddddd", TextWrap.Balance(t, "aa bb, cc dddddd", 20f, 120f));
            // The text breaks after full stops but not inside e.g. An existing newline is kept,
            // and a word wider than the width stands on its own line unbroken.
            Assert.Equal("One.\nTwo e.g. three.\nA. b\nlongerthanthewidth", TextWrap.Balance(t, "One. Two e.g. three. A. b\nlongerthanthewidth", 20f, 160f));
            Assert.Equal(30f, t.fontSize);
            Assert.True(t.enableAutoSizing);
        }
    }
}

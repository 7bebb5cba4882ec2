/*
 * Drives the game's pause menu through the test host, with pads and keyboard, to check controller
 * layouts. It covers editing layouts on the keybinding page, saving them to a text file, loading
 * that file or moving an old config section into it, and applying each layout to a player's
 * actions. Each test starts the game with Host.Start, joins pads with Host.Join, presses controls
 * and runs frames with Engine, then reads grid cell texts and action bindings. The layouts file is
 * shared between tests, so every test that can leave one behind ends in Reset.
 */
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using InControl;
using TMPro;
using UnityEngine;
using Xunit;

namespace MenuOverhaul.Tests
{
    public class KeybindTests
    {
        /// <summary>
        /// Short names for the pad controls, with Action1 to Action4 as the four face buttons; a
        /// pad's style changes only the words shown, so the PS4 pad shows A as CROSS and X as
        /// SQUARE.
        /// </summary>
        private const InputControlType A = InputControlType.Action1, B = InputControlType.Action2, X = InputControlType.Action3,
            Y = InputControlType.Action4, LB = InputControlType.LeftBumper, RB = InputControlType.RightBumper,
            RT = InputControlType.RightTrigger, Start = InputControlType.Start, Down = InputControlType.DPadDown;

        /// <summary>
        /// The asserts skip this file's first two lines and compare the P1 to P4 lines, each a tag
        /// followed by Action:buttons pairs joined with +.
        /// </summary>
        private static string Layouts => Path.Combine(Host.Root, "config", "MenuOverhaul.controllers.txt");

        [Fact]
        public void APadEditsAndSavesTheLayoutsOnTheKeybindingPageOfOptions()
        {
            PauseManager pm = Host.Start();
            // P2 is a Switch-style pad, so its cells use that style's names: its default jump of
            // A+LB reads "B / L", and the B it binds below reads "A".
            InputDevice p1 = Host.Join("P1"), p2 = Host.Join("P2", InputDeviceStyle.NintendoSwitch);
            try
            {
                // Start pauses, A opens OPTIONS, and one Down and A open the keybinding page,
                // which a pad opens straight into the grid.
                Host.Press(p1, Start);
                Host.Press(p1, A);
                Host.Press(p1, Down);
                Host.Press(p1, A);
                Transform table = pm.keybindingMenu.transform.Find("MenuOverhaul.PadGrid/Table");
                Assert.True(pm.isInKeybindingMenu && table.gameObject.activeInHierarchy);
                // Tag n heads player n's column and takes that player's colour from
                // ControllerHandler.colors, so Tag 1 is P2.
                Assert.Equal("P2", Text(table, "Tag 1"));
                Assert.Equal(ControllerHandler.Instance.colors[1].color, table.Find("Tag 1").GetComponent<TMP_Text>().color);
                // Cells are named "Cell action,player", with actions in the order jump, attack,
                // block, throw.
                Assert.Equal("B / L", Text(table, "Cell 0,1"));

                // P1 gives JUMP RB and Y, which leave THROW; P2 moves its own cursor to ATTACK.
                Host.Press(p1, A);
                // P1's A set the JUMP cell listening; holding RB and then Y binds both, and Y is
                // taken off THROW, which it held by default.
                Hold(p1, RB, Y);
                // Each pad has its own cursor, so P2's Down leaves P1's cell alone.
                Move(p2, Down, 1);
                Host.Press(p2, A);
                Host.Press(p2, B);
                Assert.Null(Host.Selected);
                // A trailing * marks a cell changed since the page opened; P1's throw shows "-*"
                // because it lost Y and is now empty.
                Assert.Equal(new[] { "RB / Y*", "-*", "A*" }, new[] { "Cell 0,0", "Cell 3,0", "Cell 1,1" }.Select(c => Text(table, c)));

                // Five Downs from the JUMP row reach the row whose A saves the layouts and closes
                // the page.
                Move(p1, Down, 5);
                p1.SetControl(A, true);
                Engine.Frames(3);
                Assert.False(pm.isInKeybindingMenu);
                Assert.Same(GraphicsMenu.KeysRow.gameObject, Host.Selected);
                // The saved lines give P1 the chord and an empty throw, and give P2 a B attack; P3
                // and P4 were never edited and keep bare tags.
                Assert.Equal(new[] { "P1 Jump:RB+Y Attack:RT+X Block:LT Throw:", "P2 Jump:A+LB Attack:B Block:LT Throw:Y", "P3 ", "P4 " },
                    File.ReadAllLines(Layouts).Skip(2));
                CharacterActions a1 = Actions(0);
                Assert.Equal(new[] { RB, Y }, a1.Jump.Bindings);
                Assert.Equal(new[] { B }, Actions(1).PunchOrFire.Bindings);
                // The saved layout is live at once: Y now presses jump and no longer throws.
                p1.SetControl(Y, true);
                Engine.Frame();
                Assert.True(a1.Jump.IsPressed && !a1.Throw.IsPressed);

                // The menu is the pad's again once A is let go.
                p1.ReleaseAll();
                // One frame with nothing held lets the page see A go up before the next press.
                Engine.Frame();
                Host.Press(p1, A);
                Assert.True(pm.isInKeybindingMenu);
                Assert.Empty(Host.Problems);
            }
            finally { Reset(); }
        }

        [Fact]
        public void AKeyboardPauseOpensTheKeysAndThePadViewSwitchesBackCancelsResetsAndLeavesUnsaved()
        {
            PauseManager pm = Host.Start();
            InputDevice p1 = Host.Join("P1", InputDeviceStyle.PlayStation4);
            // The keyboard's Escape, Return, Down and Return open the keybinding page in its
            // keyboard view rather than the pad grid.
            foreach (KeyCode k in new[] { KeyCode.Escape, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return }) Host.Press(k);
            Transform hud = pm.keybindingMenu.transform.Find("KeybindHud"), table = pm.keybindingMenu.transform.Find("MenuOverhaul.PadGrid/Table");
            Assert.True(hud.gameObject.activeInHierarchy && !table.gameObject.activeInHierarchy);
            // Return on the selected button swaps to the pad grid.
            Host.Press(KeyCode.Return);
            Assert.True(table.gameObject.activeInHierarchy && !hud.gameObject.activeInHierarchy);
            // Five Downs and one Left reach the button whose A shows the keyboard view again.
            Move(p1, Down, 5);
            Move(p1, InputControlType.DPadLeft, 1);
            Host.Press(p1, A);
            Assert.True(hud.gameObject.activeInHierarchy);

            // The pad that paused: its Start stops the listening (and leaves the page open), so X binds nothing.
            foreach (KeyCode k in new[] { KeyCode.Escape, KeyCode.Escape, KeyCode.Escape }) Host.Press(k);
            // The pad pauses and opens the grid, A sets P1's JUMP cell listening, and Start then
            // ends the listening, so the X after it changes nothing.
            foreach (InputControlType t in new[] { Start, A, Down, A, A, Start, X }) Host.Press(p1, t);
            Assert.True(pm.isInKeybindingMenu);
            Assert.Equal("CROSS / L1", Text(table, "Cell 0,0"));
            Host.Press(p1, A);
            Host.Press(p1, X);
            // X on this PS4-style pad reads SQUARE, and the * marks the change.
            Assert.Equal("SQUARE*", Text(table, "Cell 0,0"));
            Move(p1, Down, 4);
            // Four rows below JUMP, A puts the cells back to the layout they had when the page
            // opened, which clears the *.
            Host.Press(p1, A);
            Assert.Equal("CROSS / L1", Text(table, "Cell 0,0"));

            // B leaves without saving.
            Move(p1, Down, 2);
            Host.Press(p1, A);
            Host.Press(p1, X);
            Engine.Frame();
            // B closes the page with the edit to X still pending; no file is written and P1's jump
            // keeps the default A+LB.
            Host.Press(p1, B);
            Assert.False(pm.isInKeybindingMenu);
            Assert.False(File.Exists(Layouts));
            Assert.Equal(new[] { A, LB }, Actions(0).Jump.Bindings);
        }

        [Fact]
        public void ASavedLayoutIsLoadedAndGivenToThePadThatJoinsInItsSlot()
        {
            Host.Start();
            // Only P2 has a line, so every other slot keeps its default.
            File.WriteAllText(Layouts, "P2 Jump:RB Attack:RT Block:LT Throw:A\n");
            try
            {
                // Loading before the pads join shows that each layout is held by slot and applied
                // when a player is created in it.
                PadLayout.Load(Config);
                Host.Join("P1");
                InputDevice p2 = Host.Join("P2");
                Assert.Equal(new[] { A, LB }, Actions(0).Jump.Bindings);
                p2.SetControl(RB, true);
                Engine.Frame();
                Assert.True(Actions(1).Jump.IsPressed);
                Assert.Equal(new[] { A }, Actions(1).Throw.Bindings);
            }
            finally { Reset(); }
        }

        [Fact]
        public void TheOldConfigsLayoutsMoveIntoTheFileOnlyWhenThereIsNoneAndLeaveTheConfig()
        {
            string old = Path.Combine(Host.Root, "old.cfg");
            // An old-style [Controller] section gives P1 and P3 layouts, with P2 and P4 absent.
            File.WriteAllText(old, "[Controller]\nP1 = Jump:X Attack:RT\nP3 = Throw:RB\n");
            try
            {
                // The false keeps BepInEx from saving the file when it opens, so it is changed
                // only by what DropOld removes.
                ConfigFile config = new ConfigFile(old, false);
                // No layouts file exists yet, so Load writes one from the old section; absent
                // players get bare tags.
                PadLayout.Load(config);
                SFQoL.QolConfig.DropOld(config);
                Assert.Equal(new[] { "P1 Jump:X Attack:RT", "P2 ", "P3 Throw:RB", "P4 " }, File.ReadAllLines(Layouts).Skip(2));
                Assert.DoesNotContain("Controller", File.ReadAllText(old));
                // Get(slot) returns the actions in the order jump, attack, block, throw, so index
                // 3 of slot 2 is P3's throw, RB.
                Assert.Equal(new[] { RB }, PadLayout.Get(2)[3]);

                // With the file there, the file wins.
                File.WriteAllText(old, "[Controller]\nP1 = Jump:Y\n");
                // The old config now asks for a Y jump, but the file written above exists, so P1's
                // jump stays X.
                PadLayout.Load(new ConfigFile(old, false));
                Assert.Equal(new[] { X }, PadLayout.Get(0)[0]);
            }
            finally
            {
                File.Delete(old);
                Reset();
            }
        }

        [Fact]
        public void AJoystickButtonIsNotTakenAsAMouseButtonWhileAKeyIsAwaited()
        {
            PauseManager pm = Host.Start();
            // Opens the keybinding page from the keyboard, then Down and Return start listening on
            // the UP row, whose key is W before the presses.
            foreach (KeyCode k in new[] { KeyCode.Escape, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return }) Host.Press(k);
            KeybindingButtonHandler handler = pm.keybindingMenu.GetComponent<KeybindingButtonHandler>();
            KeybindingText up = Host.Selected.GetComponent<KeybindingText>();
            Assert.True(handler.WaitingForInput);
            // Joystick buttons pressed while a key is awaited are ignored, so UP keeps W and the
            // wait goes on.
            Host.Press(KeyCode.JoystickButton0);
            Host.Press(KeyCode.JoystickButton1);
            Assert.Equal(KeyCode.W, up.Key);
            // A real mouse button such as Mouse6 is taken and ends the wait.
            Host.Press(KeyCode.Mouse6);
            Assert.Equal(KeyCode.Mouse6, up.Key);
            Assert.False(handler.WaitingForInput);

            // A game without the loop is left alone, and says so.
            Harmony h = new Harmony("h5.test");
            try
            {
                // NoLoop has none of the code MouseButtonFix's transpiler looks for, so patching
                // it should change nothing and add a "mouse button fix" message to Host.Problems.
                h.Patch(AccessTools.Method(typeof(KeybindTests), nameof(NoLoop)),
                    transpiler: new HarmonyMethod(AccessTools.Method(typeof(MouseButtonFix), "Transpiler")));
                Assert.Contains(Host.Problems, p => p.Contains("mouse button fix"));
            }
            finally { h.UnpatchAll("h5.test"); }
        }

        [Fact]
        public void LayoutLinesParseLenientlyAndAssignTakesTheButtonsOffTheOtherActions()
        {
            // Each part tests leniency: a # line, lower-case names, Q as an unknown button, an
            // empty list, Action4 by its enum name, an unknown action, a stray word, leading
            // spaces and a repeated button.
            File.WriteAllText(Layouts, "# note\nP1 jump:a+lb+x Attack:Q Block: Throw:action4 Dance:B junk\n  P2 Jump:Y+Y\n");
            try
            {
                PadLayout.Load(Config);
                InputControlType[][] l = PadLayout.Get(0);
                // Jump keeps A and LB but not X. Attack:Q names no known button, so attack falls
                // back to the default RT+X, and X stays there.
                Assert.Equal(new[] { A, LB }, l[0]);
                Assert.Equal(new[] { RT, X }, l[1]);
                // "Block:" with nothing after it gives an empty list rather than the default LT.
                Assert.Empty(l[2]);
                Assert.Equal(new[] { Y }, l[3]);
                // Y+Y counts once, and slot 7 has no line, so it gets the default A+LB jump.
                Assert.Equal(new[] { Y }, PadLayout.Get(1)[0]);
                Assert.Equal(new[] { A, LB }, PadLayout.Get(7)[0]);

                l = PadLayout.Default();
                // Assign sets jump to X and Y and takes them off the other actions of the same
                // layout: attack goes from RT+X to RT, and throw goes from Y to empty.
                PadLayout.Assign(l, 0, new[] { X, Y });
                Assert.Equal(new[] { new[] { X, Y }, new[] { RT }, new[] { InputControlType.LeftTrigger }, new InputControlType[0] }, l);
            }
            finally { Reset(); }
        }

        /// <summary>
        /// The patch target for the transpiler check above, with a body that has no loop.
        /// </summary>
        private static int NoLoop(int n) => n + 1;

        /// <summary>
        /// The plug-in's own BepInEx config, which PadLayout.Load reads for any old [Controller]
        /// section.
        /// </summary>
        private static ConfigFile Config => Chainloader.PluginInfos[Plugin.Guid].Instance.Config;

        /// <summary>
        /// Finds a player's actions by playerID rather than by list position.
        /// </summary>
        private static CharacterActions Actions(int id) => ControllerHandler.Instance.players.First(c => c.playerID == id).PlayerActions;

        private static string Text(Transform table, string name) => Host.Text(table.Find(name));

        // A short wait after moving, as the page takes no A or B straight after a move.
        private static void Move(InputDevice d, InputControlType dir, int times)
        {
            for (int i = 0; i < times; i++) Host.Press(d, dir);
            Engine.Frames(30);
        }

        /// <summary>
        /// Each button goes down on its own frame while the earlier ones stay held, and all come up
        /// together, so a listening cell sees one held chord.
        /// </summary>
        private static void Hold(InputDevice d, params InputControlType[] buttons)
        {
            foreach (InputControlType t in buttons)
            {
                d.SetControl(t, true);
                Engine.Frame();
            }
            foreach (InputControlType t in buttons) d.SetControl(t, false);
            Engine.Frame();
        }

        // The game's layouts again, and no file.
        private static void Reset()
        {
            // Bare P1 to P4 lines put every slot back to its default. The file is deleted
            // afterwards, so the next test starts with no layouts file.
            File.WriteAllText(Layouts, "P1\nP2\nP3\nP4\n");
            PadLayout.Load(Config);
            File.Delete(Layouts);
        }
    }
}

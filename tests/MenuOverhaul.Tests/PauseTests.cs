/*
 * Checks who may work the pause menu, through the host harness. With LockPause on, the pad that
 * paused works the menu alone until it resumes or is detached, while a keyboard pause keeps pads
 * out. It also covers the who-paused label, the DropOut button with its rejoin hint and the
 * next-map return, and how the treadmill and a reloaded lobby handle players who leave. Choose,
 * Click and Hint are shared helpers. Settings the tests change are restored in finally blocks.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using InControl;
using TMPro;
using UnityEngine;
using Xunit;

namespace MenuOverhaul.Tests
{
    public class PauseTests
    {
        private const InputControlType Start = InputControlType.Start, A = InputControlType.Action1,
            B = InputControlType.Action2, Down = InputControlType.DPadDown;

        [Fact]
        public void ThePadThatPausesAloneWorksTheMenuUntilItResumesOrIsPulledOut()
        {
            // p2 pauses, and thirty frames let the menu settle on its first selection.
            PauseManager pm = Host.Start();
            InputDevice p1 = Host.Join("P1"), p2 = Host.Join("P2");
            Host.Press(p2, Start);
            Engine.Frames(30);
            GameObject first = Host.Selected;
            Assert.NotNull(first);

            // p1's pad, the keyboard, a mouse click and p1's Start and B are all ignored, so the
            // menu stays paused, unmoved and out of Options.
            Host.Press(p1, Down);
            Host.Press(KeyCode.DownArrow);
            Click(pm, "Options");
            foreach (InputControlType t in new[] { Start, B }) Host.Press(p1, t);
            Host.Press(KeyCode.Escape);
            Assert.True(PauseManager.isPaused);
            Assert.Same(first, Host.Selected);
            Assert.False(pm.isInOptionsMenu);

            // The pausing pad alone moves the selection and resumes with B.
            Host.Press(p2, Down);
            Assert.NotSame(first, Host.Selected);
            Host.Press(p2, B);
            Assert.False(PauseManager.isPaused);

            // Pulled out, the pauser frees the menu for the rest.
            Host.Press(p2, Start);
            InputManager.DetachDevice(p2);
            Engine.Frames(30);
            first = Host.Selected;
            Host.Press(KeyCode.DownArrow);
            Assert.NotSame(first, Host.Selected);
            Click(pm, "Options");
            Assert.True(pm.isInOptionsMenu);
            // Nothing went to Host.Problems while the device was detached with the menu open.
            Assert.Empty(Host.Problems);
        }

        [Fact]
        public void AKeyboardPauseLeavesThePadsOutAndWithoutTheLockEveryoneWorksIt()
        {
            Host.Start();
            InputDevice p1 = Host.Join("P1");
            Host.Press(KeyCode.Escape);
            GameObject first = Host.Selected;
            // After a keyboard pause the pad's down and B do nothing, and only Escape resumes.
            Host.Press(p1, Down);
            Host.Press(p1, B);
            Assert.Same(first, Host.Selected);
            Assert.True(PauseManager.isPaused);
            Host.Press(KeyCode.Escape);
            Assert.False(PauseManager.isPaused);

            InputDevice p2 = Host.Join("P2");
            // With the lock off, p1 works and closes a menu that p2's pad opened.
            Plugin.LockPause.Value = false;
            try
            {
                Host.Press(p2, Start);
                Host.Press(p1, Down);
                Assert.NotSame(first, Host.Selected);
                Host.Press(p1, B);
                Assert.False(PauseManager.isPaused);
            }
            finally { Plugin.LockPause.Value = true; }
        }

        [Fact]
        public void WhoPausedShowsAboveThePanelInTheirColourWhileItIsOpen()
        {
            PauseManager pm = Host.Start();
            TMP_Text label = pm.transform.Find("Menu/MenuOverhaul.PausedBy").GetComponent<TMP_Text>();
            InputDevice p1 = Host.Join("P1");
            Host.Press(p1, Start);
            Engine.Frames(30);
            // With a single player the label stays hidden.
            Assert.Equal(0f, label.alpha);
            Host.Press(p1, Start);

            InputDevice p2 = Host.Join("P2");
            Host.Press(p2, Start);
            Engine.Frames(30);
            // With two players it names the pauser in their colour and is fully shown, then hides
            // once they resume.
            Assert.Equal("<color=#4C8CFF>P2</color> PAUSED", label.text);
            Assert.Equal(1f, label.alpha);
            Host.Press(p2, Start);
            Engine.Frames(30);
            Assert.Equal(0f, label.alpha);

            // With ShowWhoPaused off the label stays hidden even with two players.
            Plugin.ShowWhoPaused.Value = false;
            try
            {
                Host.Press(p1, Start);
                Engine.Frames(30);
                Assert.Equal(0f, label.alpha);
            }
            finally { Plugin.ShowWhoPaused.Value = true; }
        }

        [Fact]
        public void DroppingOutOfAThreePlayerFightRejoinsAtTheNextMap()
        {
            Host.Start();
            InputDevice p1 = Host.Join("P1"), p2 = Host.Join("P2"), p3 = Host.Join("P3");
            GameManager.Instance.StartFight();
            Host.Press(p2, Start);
            Choose(p2, "DropOut");
            Assert.False(PauseManager.isPaused);
            // p2's controller leaves the list while players 0 and 2 stay.
            Assert.Equal(new[] { 0, 2 }, ControllerHandler.Instance.players.Select(c => c.playerID));
            // Thirty-two frames on, the fight with two left is still going and the hint invites p2
            // back.
            Engine.Frames(32);
            Assert.True(GameManager.inFight);
            TMP_Text hint = Hint();
            Assert.Equal("<color=#4C8CFF>P2: PRESS START TO REJOIN</color>", hint.text);
            Assert.True(hint.alpha > 0f);

            // A press during the fight only queues p2, so the count stays at 2 until NextMap.
            Host.Press(p2, A);
            Engine.Frames(5);
            Assert.Equal("<color=#4C8CFF>P2: BACK NEXT ROUND</color>", hint.text);
            Assert.Equal(2, ControllerHandler.Instance.players.Count);
            GameManager.Instance.NextMap();
            Controller back = ControllerHandler.Instance.players.Single(c => c.PlayerActions.Device == p2);
            // p2 returns with their old player ID 1 and counts as alive, and the hint hides a
            // frame later.
            Assert.Equal(1, back.playerID);
            Assert.Contains(back, GameManager.Instance.playersAlive);
            Engine.Frame();
            Assert.Equal(0f, hint.alpha);
            Assert.Empty(Host.Problems);
        }

        [Fact]
        public void DroppingOutOfATwoPlayerFightEndsItHalfASecondLater()
        {
            Host.Start();
            InputDevice p1 = Host.Join("P1"), p2 = Host.Join("P2");
            GameManager.Instance.StartFight();
            Host.Press(p2, Start);
            Choose(p2, "DropOut");
            // The fight doesn't end at once with one player left, only after thirty frames.
            Assert.Equal(0, GameManager.FightsEnded);
            Engine.Frames(30);
            Assert.Equal(1, GameManager.FightsEnded);
            Assert.False(GameManager.inFight);
        }

        [Fact]
        public void DropOutIsOfferedOnlyToAPadPauserAmongTwoOfflineAndANetworkMatchClearsIt()
        {
            PauseManager pm = Host.Start();
            GameObject drop = pm.transform.Find("Menu/Mask/Buttons/DropOut").gameObject;
            InputDevice p1 = Host.Join("P1");
            Host.Press(p1, Start);
            // DropOut is hidden when a pad pauses alone, when the keyboard pauses with two pads,
            // and in a network match.
            Assert.False(drop.activeSelf);
            Host.Press(p1, Start);
            InputDevice p2 = Host.Join("P2");
            Host.Press(KeyCode.Escape);
            Assert.False(drop.activeSelf);
            Host.Press(KeyCode.Escape);
            MatchmakingHandler.IsNetworkMatch = true;
            Host.Press(p2, Start);
            Assert.False(drop.activeSelf);
            Host.Press(p2, Start);
            MatchmakingHandler.IsNetworkMatch = false;

            // In the lobby a press brings the pad back at once.
            Host.Press(p2, Start);
            Choose(p2, "DropOut");
            Engine.Frames(32);
            // Outside a fight the A press brings the pad back at once, so the count is 2 again.
            Host.Press(p2, A);
            Assert.Equal(2, ControllerHandler.Instance.players.Count);

            GameManager.Instance.StartFight();
            Host.Press(p2, Start);
            Choose(p2, "DropOut");
            // A network match starting after the drop-out leaves two players after the press and
            // hides the hint.
            MatchmakingHandler.IsNetworkMatch = true;
            Engine.Frame();
            Host.Press(p2, A);
            Assert.Equal(2, ControllerHandler.Instance.players.Count);
            Assert.Equal(0f, Hint().alpha);
        }

        [Fact]
        public void TheTreadmillLetsGoOfWhoeverLeftAndKeepsPushingTheRest()
        {
            Host.Start();
            InputDevice p1 = Host.Join("P1"), p2 = Host.Join("P2"), p3 = Host.Join("P3");
            List<Controller> players = ControllerHandler.Instance.players.ToList();
            TreadMill tm = Object.FindObjectOfType<TreadMill>();
            foreach (Controller c in players) tm.AddPerson(c.GetComponent<CharacterInformation>());
            Host.Press(p2, Start);
            Choose(p2, "DropOut");
            // p2 drops out and p3's pad is detached, so only player 0 should stay on the
            // treadmill.
            InputManager.DetachDevice(p3);
            Engine.Frames(5);
            Assert.Empty(Host.Problems);
            Assert.Equal(players[0].GetComponent<CharacterInformation>(),
                Traverse.Create(tm).Field<List<TreadmillPerson>>("treadmillPeople").Value.Single().info);
            Transform torso = players[0].transform.Find("Torso");
            float x = torso.position.x;
            Engine.Frame();
            // The treadmill keeps pushing the remaining player towards negative x.
            Assert.True(torso.position.x < x);
        }

        [Fact]
        public void APadPulledOutAfterTheLobbyIsLoadedAgainLeavesTheLiveLobbyOnly()
        {
            Host.Start();
            InputDevice p1 = Host.Join("P1"), p2 = Host.Join("P2");
            // Game.Start loads the lobby again, and both pads join it with A before p1 is
            // detached.
            Game.Start();
            Host.Press(p1, A);
            Host.Press(p2, A);
            InputManager.DetachDevice(p1);
            Engine.Frame();
            Assert.Empty(Host.Problems);
            // Only p2 is left, and nothing went to Host.Problems.
            Assert.Same(p2, ControllerHandler.Instance.players.Single().PlayerActions.Device);
        }

        // Presses down on the pad until name is selected, then A.
        private static void Choose(InputDevice pad, string name)
        {
            // Presses down at most twelve times, so a missing button fails the assert instead of
            // looping forever.
            for (int i = 0; i < 12 && Host.Selected.name != name; i++) Host.Press(pad, Down);
            Assert.Equal(name, Host.Selected.name);
            Host.Press(pad, A);
        }

        /// <summary>
        /// Moves to the button's centre, then presses and releases on separate frames so each
        /// change is read. It finally moves the pointer to the origin so it no longer rests over
        /// the button.
        /// </summary>
        private static void Click(PauseManager pm, string button)
        {
            Vector3[] c = new Vector3[4];
            ((RectTransform)pm.transform.Find("Menu/Mask/Buttons/" + button)).GetWorldCorners(c);
            Input.SetMousePosition((c[0] + c[2]) / 2f);
            Engine.Frame();
            Input.SetMouseButton(0, true);
            Engine.Frame();
            Input.SetMouseButton(0, false);
            Engine.Frame();
            Input.SetMousePosition(Vector3.zero);
        }

        private static TMP_Text Hint()
        {
            // FindObjectsOfTypeAll also finds the hint while it is inactive. Single fails unless
            // exactly one Hint sits under MenuOverhaul.RejoinHint.
            return Resources.FindObjectsOfTypeAll<TMP_Text>().Single(t => t.name == "Hint" && t.transform.parent.name == "MenuOverhaul.RejoinHint");
        }
    }
}

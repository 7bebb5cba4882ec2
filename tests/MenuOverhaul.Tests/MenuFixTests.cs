/*
 * Checks the pause menu fixes with keyboard, mouse and pad input: the QUIT and EDITOR
 * confirmations, pointer hover and clicks, wheel steps and right-button backing out. It also
 * covers percent rows stopping at 0 and 100, pages other plug-ins register, and labels, links and
 * reselection for a pad. xUnit builds the class for each test, so the constructor registers
 * ExtraPage before every one. ExtraPage's static fields let a test count ticks, refuse one close
 * and reach the page's text. Point, Click and Down run frames between input changes so the menu
 * sees each one.
 */
using InControl;
using TMPro;
using UnityEngine;
using Xunit;

namespace MenuOverhaul.Tests
{
    public class MenuFixTests
    {
        // Another plug-in's page, registered as it would be at its Awake.
        private sealed class ExtraPage : PausePage
        {
            public static int Ticks;
            public static bool Refuse;
            public static TMP_Text Text;
            /// <summary>
            /// Build puts a centred "Hello" text of size 40 in the page's Content, and keeps it so
            /// tests can find the shell around it.
            /// </summary>
            protected override void Build() { Text = NewText("Hello", Content, 40f, TextAlignmentOptions.Center); }
            /// <summary>
            /// Refuse is cleared as it is used, so one refused Back is followed by a normal close.
            /// </summary>
            protected override bool OnBack() { bool close = !Refuse; Refuse = false; return close; }
            protected override void Tick() { Ticks++; }
        }

        public MenuFixTests() { PausePage.Register<ExtraPage>("Extra Page"); }

        private static Transform Buttons(PauseManager pm) => pm.transform.Find("Menu/Mask/Buttons");

        // Points the mouse at the centre of t and runs a frame.
        private static void Point(Transform t)
        {
            // Unity fills the corners from bottom-left clockwise, so c[0] and c[2] are opposite
            // corners and their midpoint is the centre.
            Vector3[] c = new Vector3[4];
            ((RectTransform)t).GetWorldCorners(c);
            Input.SetMousePosition((c[0] + c[2]) / 2f);
            Engine.Frame();
        }

        private static void Click(int button)
        {
            // Down and up on separate frames, so the menu sees a full click.
            Input.SetMouseButton(button, true);
            Engine.Frame();
            Input.SetMouseButton(button, false);
            Engine.Frame();
        }

        // Down the keyboard's way until the selection (or its row) is name.
        private static void Down(string name)
        {
            // At most twelve presses, and the assert then names the row that was not reached.
            for (int i = 0; i < 12 && !At(name); i++) Host.Press(KeyCode.DownArrow);
            Assert.True(At(name), name);
        }

        /// <summary>
        /// Some rows select a child object, so the parent's name counts as well.
        /// </summary>
        private static bool At(string name) => Host.Selected.name == name || Host.Selected.transform.parent.name == name;

        [Fact]
        public void QuitAsksFirstAndFallsBackWhenLeftOrResumed()
        {
            PauseManager pm = Host.Start();
            GameObject quit = Buttons(pm).Find("Quit").gameObject, sure = Buttons(pm).Find("QuitConfirmation").gameObject;
            try
            {
                Host.Press(KeyCode.Escape);
                Down("Editor");
                Host.Press(KeyCode.Return);
                // The first Return opens the editor's confirmation and the second confirms it,
                // which leaves the pause.
                Host.Press(KeyCode.Return);                 // the editor's own confirm leaves the menu
                Assert.False(PauseManager.isPaused);
                Host.Press(KeyCode.Escape);
                Down("Editor");
                Host.Press(KeyCode.Return);
                Assert.Equal("EditorConfirmation", Host.Selected.name);
                // Moving off the confirmation brings EDITOR back.
                Host.Press(KeyCode.DownArrow);
                Assert.True(Buttons(pm).Find("Editor").gameObject.activeSelf);
                Down("Quit");
                Host.Press(KeyCode.Return);
                Assert.Same(sure, Host.Selected);
                // QUIT is swapped for ARE YOU SURE?, and nothing quits until it is confirmed.
                Assert.False(quit.activeSelf);
                Assert.Equal("ARE YOU SURE?", Host.Text(sure.transform));
                Assert.False(Application.QuitRequested);
                Host.Press(KeyCode.UpArrow);                // moving off
                Assert.True(quit.activeSelf);
                Assert.False(sure.activeSelf);
                Down("Quit");
                Host.Press(KeyCode.Return);
                Host.Press(KeyCode.Escape);                 // resuming puts QUIT back first
                Assert.True(PauseManager.isPaused);
                Assert.Same(quit, Host.Selected);
                Host.Press(KeyCode.Return);
                Host.Press(KeyCode.Return);
                // The finally block clears the flag, so later tests start with no quit asked for.
                Assert.True(Application.QuitRequested);
                Assert.Empty(Host.Problems);
            }
            finally { Application.QuitRequested = false; }
        }

        [Fact]
        public void ThePointerSelectsAndLightsButtonsTheWheelStepsAndTheRightButtonBacksOut()
        {
            PauseManager pm = Host.Start();
            Transform options = Buttons(pm).Find("Options"), settings = Buttons(pm).Find("GameSettings");
            TMP_Text label = settings.GetComponentInChildren<TMP_Text>();
            Color grey = label.color;
            Host.Press(KeyCode.Escape);
            Engine.Frames(30);                              // the panel slides in
            Point(settings);
            Assert.Same(settings.gameObject, Host.Selected);
            // The hovered button is selected and its label turns white; moving on puts the earlier
            // grey back.
            Assert.Equal(Color.white, label.color);
            Point(options);
            Assert.Same(options.gameObject, Host.Selected);
            Assert.Equal(grey, label.color);

            Host.Press(KeyCode.Return);
            Engine.Frames(30);
            GameObject row = Host.Selected;
            string value = Host.Text(row.transform);
            Point(pm.optionsMenu.transform.Find("Options/Arrows/Right"));   // never an arrow
            Engine.Frame();
            Assert.Same(row, Host.Selected);
            Assert.Equal(value, Host.Text(row.transform));
            // The right button backs out of OPTIONS: the options animation goes to state1 and the
            // pause panel comes back.
            Click(1);
            Assert.True(pm.optionsAnim.state1);
            Assert.False(pm.pauseAnim.state1);

            Point(settings);
            Host.Press(KeyCode.Return);
            Host.Press(KeyCode.Return);                     // MAPS
            Engine.Frames(30);
            GameObject first = Host.Selected;
            // A wheel step down moves the selection to another row.
            Input.SetScroll(new Vector2(0f, -1f));
            Engine.Frame();
            Assert.NotSame(first, Host.Selected);
            // The first right click goes from MAPS back to GAME SETTINGS, and the second leaves
            // GAME SETTINGS for the pause panel.
            Click(1);
            Assert.False(pm.gameSettingsAnim.state1);
            Click(1);
            Assert.True(pm.gameSettingsAnim.state1);
            Assert.False(pm.pauseAnim.state1);
            Assert.Empty(Host.Problems);
        }

        [Fact]
        public void PercentRowsStopAtTheirEnds()
        {
            PauseManager pm = Host.Start();
            Host.Press(KeyCode.Escape);
            Host.Press(KeyCode.Return);
            Down("Volume");
            Transform value = Host.Selected.transform;
            Host.Press(KeyCode.RightArrow);             // through the arrow, which hands the row back
            Assert.Same(value.gameObject, Host.Selected);
            Assert.Equal("100", Host.Text(value));
            // From 100, in steps of 10, ten presses reach 0 and the eleventh stays there.
            for (int i = 0; i < 11; i++) Host.Press(KeyCode.LeftArrow);
            Assert.Equal("0", Host.Text(value));
            Host.Press(KeyCode.RightArrow);
            Assert.Equal("10", Host.Text(value));
        }

        [Fact]
        public void ARegisteredPageOpensFromThePanelTicksAndClosesUnlessItSaysNo()
        {
            PauseManager pm = Host.Start();
            Transform button = Buttons(pm).Find("ExtraPage");
            Assert.Equal("EXTRA PAGE", Host.Text(button));
            Host.Press(KeyCode.Escape);
            // The registered page's button comes right after MODS, with its name in capitals.
            Down("Mods");
            Host.Press(KeyCode.DownArrow);
            Assert.Same(button.gameObject, Host.Selected);
            Host.Press(KeyCode.Return);
            // The page is a component added to the PauseManager's object.
            ExtraPage page = pm.GetComponent<ExtraPage>();
            Assert.True(page.IsOpen);
            // Opening slides the pause panel out, and the page's shell is not in state1.
            Assert.True(pm.pauseAnim.state1);
            Transform shell = ExtraPage.Text.transform.parent.parent;
            Assert.False(shell.GetComponentInParent<CodeStateAnimation>().state1);
            Assert.Equal("EXTRA PAGE", Host.Text(shell.Find("GameObject")));
            int ticks = ExtraPage.Ticks;
            Engine.Frames(3);
            // Tick runs once per frame while the page is open.
            Assert.Equal(ticks + 3, ExtraPage.Ticks);
            ExtraPage.Refuse = true;
            Host.Press(KeyCode.Escape);
            Assert.True(page.IsOpen);
            Host.Press(KeyCode.Escape);
            Assert.False(page.IsOpen);
            Assert.True(shell.GetComponentInParent<CodeStateAnimation>().state1);
            Assert.False(pm.pauseAnim.state1);
            Assert.Empty(Host.Problems);
        }

        [Fact]
        public void TheWordsLinksAndReselectionsFollowThePad()
        {
            PauseManager pm = Host.Start();
            KeybindingButtonHandler keys = pm.keybindingMenu.GetComponent<KeybindingButtonHandler>();
            Host.Press(KeyCode.Escape);
            Host.Press(KeyCode.Return);
            Down("MenuOverhaul.Keybindings");
            Host.Press(KeyCode.Return);
            Down("UP");
            Host.Press(KeyCode.Return);
            Assert.True(keys.WaitingForInput);
            // The second Escape leaves the page, and the three after it close OPTIONS and the
            // pause.
            Host.Press(KeyCode.Escape);                     // only stops the wait
            Assert.False(keys.WaitingForInput);
            Assert.False(pm.keybindingAnim.state1);
            Host.Press(KeyCode.Escape);
            Host.Press(KeyCode.Escape);
            Host.Press(KeyCode.Escape);
            Assert.False(PauseManager.isPaused);

            InputDevice pad = Host.Join("pad", InputDeviceStyle.PlayStation4);
            Host.Press(pad, InputControlType.Command);
            Transform maps = pm.transform.Find("Menu/MapSelection");
            // On a PS4-style pad the map screen's bumper hints read L1 and R1.
            Assert.Equal("L1", Host.Text(maps.Find("LB")));
            Assert.Equal("R1", Host.Text(maps.Find("RB")));
            Host.Press(pad, InputControlType.DPadDown);
            Host.Press(pad, InputControlType.Action1);
            Assert.Equal("GAME OPTIONS", Host.Text(pm.gameOptionsMenu.transform.Find("Options/GameObject")));
            TMP_Text settings = pm.transform.Find("Menu/Mask/Buttons/GameSettings").GetComponentInChildren<TMP_Text>();
            TMP_Text keybindings = pm.transform.Find("Menu/Mask/Buttons/Keybindings").GetComponentInChildren<TMP_Text>(true);
            Assert.Equal(keybindings.fontSize, settings.fontSize);  // the smaller of the two
            Assert.True(settings.fontSize < 24f && !settings.enableAutoSizing);
            Host.Press(pad, InputControlType.DPadUp);       // MAPS and BACK link up
            Assert.Equal("Back", Host.Selected.transform.parent.name);
            Host.Press(pad, InputControlType.DPadDown);
            Assert.Equal("Maps", Host.Selected.transform.parent.name);
            // Back selects the panel button it came from: GAME SETTINGS, MODS, a registered page.
            Host.Press(pad, InputControlType.Action2);
            Assert.Equal("GameSettings", Host.Selected.name);
            // Down from the reselected panel button reaches MODS, then the registered page. A
            // opens each and B selects that button again.
            foreach (string from in new[] { "Mods", "ExtraPage" })
            {
                Host.Press(pad, InputControlType.DPadDown);
                Host.Press(pad, InputControlType.Action1);
                Host.Press(pad, InputControlType.Action2);
                Assert.Equal(from, Host.Selected.name);
            }
            Assert.Empty(Host.Problems);
        }
    }
}

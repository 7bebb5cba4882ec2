/*
 * Drives the game through the graphics options page with a pad, keys and the mouse, and checks
 * where each setting lands. The checks cover the config file, the row texts and three
 * post-processing profiles: the play profile, the pause blur profile and the profile on the
 * Camera_Pause object. Every test starts a fresh game with Host.Start and advances it with Engine
 * frames. In a finally block it puts the static Plugin settings it touched back to Default, Off,
 * 50 or true, because those settings outlive a single test.
 */
using System.IO;
using InControl;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

namespace MenuOverhaul.Tests
{
    public class GraphicsTests
    {
        [Fact]
        public void APadStepsBloomAndBrightnessOnTheGraphicsPageAndBacksOutToOptions()
        {
            Host.Start(); // loads the plug-in
            try
            {
                // This is set after the plug-in has loaded but before the second Start builds the
                // page, so the row must show 45. The left press below then moves it by 10, to 35,
                // rather than snapping to a multiple of 10.
                Plugin.Brightness.Value = 45; // between the row's own steps, when the page is built
                PauseManager pm = Host.Start();
                PostProcessingProfile menu = MenuProfile();
                InputDevice pad = Host.Join("P1");
                // After joining, Command, Action1 and two DPadDown presses lead to the row that
                // opens the graphics page.
                Host.Press(pad, InputControlType.Command);
                Host.Press(pad, InputControlType.Action1);
                Press(pad, InputControlType.DPadDown, 2);
                Assert.Same(GraphicsMenu.OpenRow.gameObject, Host.Selected);
                Host.Press(pad, InputControlType.Action1);
                // Opening the page swaps the two state1 flags, and the back press at the end
                // checks that they swap back.
                Assert.True(pm.optionsAnim.state1);
                Assert.False(GraphicsMenu.Page.state1);
                Assert.Equal("AA", Host.Selected.transform.parent.name);

                Press(pad, InputControlType.DPadUp, 5); // round the top: Back, FILM GRAIN ...
                Assert.Equal("BRIGHTNESS", Host.Text(Host.Selected.transform.parent));
                Assert.Equal("45", Host.Text(Host.Selected.transform)); // not the game's own pick from its Start
                Host.Press(pad, InputControlType.DPadLeft);
                Assert.Equal("35", Host.Text(Host.Selected.transform));
                Press(pad, InputControlType.DPadUp, 4);
                Host.Press(pad, InputControlType.DPadRight);
                Assert.Equal("BLOOM", Host.Text(Host.Selected.transform.parent));
                // One step right from Bloom's Default gives HIGH, the level whose 2.2 factor the
                // profile checks below use.
                Assert.Equal("HIGH", Host.Text(Host.Selected.transform));

                string file = File.ReadAllText(Host.ConfigFile);
                // The leading newline anchors each key at the start of a line. The file is read
                // straight after the presses, so both settings are already written by then.
                Assert.Contains("\nBloom = High", file);
                Assert.Contains("\nBrightness = 35", file);
                // Bloom High multiplies each profile's own intensity: 0.6 × 2.2 on the play
                // profile and 0.9 × 2.2 on the menu profile.
                Assert.Equal(0.6f * 2.2f, pm.standard.bloom.settings.bloom.intensity, 4);
                Assert.Equal(0.9f * 2.2f, menu.bloom.settings.bloom.intensity, 4);
                // The numbers fit 0.016 of postExposure per point away from 50: (35 − 50) × 0.016
                // = −0.24 on the pause blur profile, and (100 − 50) × 0.016 = 0.8 in the test
                // below. The menu profile keeps 0.
                Assert.Equal(-0.24f, pm.blur.colorGrading.settings.basic.postExposure, 4);
                Assert.Equal(0f, menu.colorGrading.settings.basic.postExposure);

                // Action2 backs out of the page. The game stays paused, focus returns to the row
                // that opened the page, and no warning, error or fatal entry was logged.
                Host.Press(pad, InputControlType.Action2);
                Assert.True(PauseManager.isPaused);
                Assert.True(GraphicsMenu.Page.state1);
                Assert.False(pm.optionsAnim.state1);
                Assert.Same(GraphicsMenu.OpenRow.gameObject, Host.Selected);
                Assert.Empty(Host.Problems);
            }
            finally
            {
                Plugin.Bloom.Value = Level.Default;
                Plugin.Brightness.Value = 50;
            }
        }

        [Fact]
        public void SettingsSetInTheConfigReachTheProfilesThePageAndTheCameraWhilePaused()
        {
            PauseManager pm = Host.Start();
            // The camera's profile is what the PauseBlur switch swaps between pm.standard and
            // pm.blur.
            PostProcessingBehaviour post = Camera.main.GetComponent<PostProcessingBehaviour>();
            Transform grid = GraphicsMenu.Page.transform.Find("Graphics/Grid");
            try
            {
                // Both values are set through the config entries rather than the page, while the
                // game runs.
                Plugin.Grain.Value = Amount.Medium;
                Plugin.PauseBlur.Value = false;
                // Grain, both row texts and the file already show the new values with no frame run
                // in between.
                Assert.True(pm.standard.grain.enabled);
                Assert.Equal(0.4f, pm.standard.grain.settings.intensity);
                Assert.Equal("MEDIUM", Host.Text(grid.Find("MenuOverhaul.FilmGrain/OptionsButton")));
                Assert.Equal("OFF", Host.Text(grid.Find("MenuOverhaul.PauseBlur/OptionsButton")));
                string file = File.ReadAllText(Host.ConfigFile);
                Assert.Contains("\nFilmGrain = Medium", file);
                Assert.Contains("\nPauseBlur = false", file);

                Host.Press(KeyCode.Escape);
                Assert.True(PauseManager.isPaused);
                // With PauseBlur off, pausing leaves the camera on the play profile.
                Assert.Same(pm.standard, post.profile);
                Plugin.PauseBlur.Value = true;
                // Turning the switch on while already paused moves the camera to the blur profile
                // within one frame.
                Engine.Frame();
                Assert.Same(pm.blur, post.profile);
            }
            finally
            {
                Plugin.Grain.Value = Amount.Off;
                Plugin.PauseBlur.Value = true;
            }
        }

        [Fact]
        public void ApplyScalesEachLevelFromTheOriginalsAndSparesTheProfilesEachSettingLeavesAlone()
        {
            PauseManager pm = Host.Start();
            // The bloom array below lists the three profiles' starting bloom intensities, in the
            // same order as the all array.
            PostProcessingProfile play = pm.standard, paused = pm.blur, menu = MenuProfile();
            PostProcessingProfile[] all = { play, paused, menu };
            float[] bloom = { 0.6f, 0.6f, 0.9f };
            try
            {
                // Bloom acts on all three; Default last shows the originals were kept, not compounded.
                foreach (var (level, scale) in new[] { (Level.Off, 1f), (Level.Low, 0.5f), (Level.High, 2.2f), (Level.Default, 1f) })
                {
                    Plugin.Bloom.Value = level;
                    for (int i = 0; i < 3; i++)
                    {
                        // Off keeps the unscaled intensity but disables the effect. Low halves it
                        // (0.6 → 0.3 on play), and High multiplies it by 2.2.
                        Assert.Equal(bloom[i] * scale, all[i].bloom.settings.bloom.intensity, 4);
                        Assert.Equal(level != Level.Off, all[i].bloom.enabled);
                    }
                }

                // Vignette and aberration spare the pause blur profile.
                Plugin.Vignette.Value = Level.Off;
                Plugin.Aberration.Value = Level.High;
                Assert.False(play.vignette.enabled);
                Assert.False(menu.vignette.enabled);
                // The pause blur profile keeps its vignette on and its aberration at 0.6. High
                // aberration multiplies the other two profiles by 2.5: 0.1 → 0.25 and 0.2 → 0.5.
                Assert.True(paused.vignette.enabled);
                Assert.Equal(0.1f * 2.5f, play.chromaticAberration.settings.intensity, 4);
                Assert.Equal(0.2f * 2.5f, menu.chromaticAberration.settings.intensity, 4);
                Assert.Equal(0.6f, paused.chromaticAberration.settings.intensity);
                Plugin.Vignette.Value = Level.Low;
                Assert.True(play.vignette.enabled);
                // Low turns vignette back on at 0.15 on the play profile, while the paused profile
                // stays at 0.45.
                Assert.Equal(0.15f, play.vignette.settings.intensity, 4);
                Assert.Equal(0.45f, paused.vignette.settings.intensity);

                // Brightness, contrast and saturation spare the menu profile.
                Plugin.Brightness.Value = 100;
                Plugin.Contrast.Value = 0;
                Plugin.Saturation.Value = 100;
                foreach (var (p, saturation) in new[] { (play, 1.8f), (paused, 0.9f) })
                {
                    // On both profiles, Brightness 100 gives postExposure 0.8 and Contrast 0 gives
                    // contrast 0.5. Saturation 100 ends at 1.8 on play but 0.9 on paused, so no
                    // single shared number is written.
                    Assert.Equal(0.8f, p.colorGrading.settings.basic.postExposure, 4);
                    Assert.Equal(0.5f, p.colorGrading.settings.basic.contrast, 4);
                    Assert.Equal(saturation, p.colorGrading.settings.basic.saturation, 4);
                }
                // The whole basic struct is compared, so every other color grading field of the
                // menu profile must still be at its zero default.
                Assert.Equal(new ColorGradingModel.BasicSettings { contrast = 1f, saturation = 1f }, menu.colorGrading.settings.basic);
                Plugin.Saturation.Value = 0;
                Assert.Equal(0f, play.colorGrading.settings.basic.saturation);

                // Film grain only on the play profile.
                foreach (var (amount, intensity) in new[] { (Amount.Low, 0.2f), (Amount.High, 0.7f), (Amount.Off, 0f) })
                {
                    Plugin.Grain.Value = amount;
                    Assert.Equal(amount != Amount.Off, play.grain.enabled);
                    // A disabled grain reads as 0 here, so the Off case needs no stored intensity,
                    // while Low and High set 0.2 and 0.7.
                    Assert.Equal(intensity, play.grain.enabled ? play.grain.settings.intensity : 0f);
                    Assert.False(play.grain.settings.colored);
                    Assert.False(paused.grain.enabled || menu.grain.enabled);
                    // The menu profile's own grain intensity of 0.5 is left untouched while its
                    // grain stays off.
                    Assert.Equal(0.5f, menu.grain.settings.intensity);
                }
            }
            finally
            {
                Plugin.Bloom.Value = Plugin.Vignette.Value = Plugin.Aberration.Value = Level.Default;
                Plugin.Brightness.Value = Plugin.Contrast.Value = Plugin.Saturation.Value = 50;
                Plugin.Grain.Value = Amount.Off;
            }
        }

        [Fact]
        public void KeysAndThePagesArrowWrapLevelsFlipPauseBlurAndStopSlidersAtTheirEnds()
        {
            PauseManager pm = Host.Start();
            try
            {
                // Escape pauses, and then Return, two DownArrow presses and Return open the
                // graphics page, the keyboard match of the pad path in the first test.
                Host.Press(KeyCode.Escape);
                Host.Press(KeyCode.Return);
                Host.Press(KeyCode.DownArrow);
                Host.Press(KeyCode.DownArrow);
                Host.Press(KeyCode.Return);
                Engine.Frames(60); // the page slides in
                Transform page = GraphicsMenu.Page.transform.Find("Graphics");

                // Hovering selects the row and the arrow keys act on it: LeftArrow wraps FilmGrain
                // from Off round to High.
                Point(page.Find("Grid/MenuOverhaul.FilmGrain/OptionsButton"));
                Host.Press(KeyCode.LeftArrow);
                Assert.Equal(Amount.High, Plugin.Grain.Value);
                Point(page.Find("Arrows/Right"));
                // A click is the button held for one frame and released on the next. The page's
                // right arrow then wraps High round to Off.
                Input.SetMouseButton(0, true);
                Engine.Frame();
                Input.SetMouseButton(0, false);
                Engine.Frame();
                Assert.Equal(Amount.Off, Plugin.Grain.Value);
                Assert.Equal("OFF", Host.Text(Host.Selected.transform));

                Point(page.Find("Grid/MenuOverhaul.PauseBlur/OptionsButton"));
                Host.Press(KeyCode.RightArrow);
                // PauseBlur has two values, so each right press flips it.
                Assert.False(Plugin.PauseBlur.Value);
                Host.Press(KeyCode.RightArrow);
                Assert.True(Plugin.PauseBlur.Value);

                Point(page.Find("Grid/MenuOverhaul.Saturation/OptionsButton"));
                Plugin.Saturation.Value = 100;
                Host.Press(KeyCode.RightArrow);
                // Sliders stop at their ends instead of wrapping: right at 100 stays 100, left at
                // 0 stays 0, and right from 0 steps to 10.
                Assert.Equal(100, Plugin.Saturation.Value);
                Plugin.Saturation.Value = 0;
                Host.Press(KeyCode.LeftArrow);
                Assert.Equal(0, Plugin.Saturation.Value);
                Host.Press(KeyCode.RightArrow);
                Assert.Equal(10, Plugin.Saturation.Value);
                Assert.Equal("10", Host.Text(Host.Selected.transform));

                // Escape leaves the page the same way Action2 does in the first test.
                Host.Press(KeyCode.Escape);
                Assert.True(PauseManager.isPaused);
                Assert.True(GraphicsMenu.Page.state1);
                Assert.False(pm.optionsAnim.state1);
            }
            finally
            {
                Plugin.Grain.Value = Amount.Off;
                Plugin.PauseBlur.Value = true;
                Plugin.Saturation.Value = 50;
                // The pointer goes back to the origin, since a hover selects whatever row lies
                // under it in later frames.
                Input.SetMousePosition(Vector3.zero);
            }
        }

        /// <summary>
        /// Each press takes two frames, so the loop runs 2 × times frames in all.
        /// </summary>
        private static void Press(InputDevice pad, InputControlType t, int times)
        {
            for (int i = 0; i < times; i++) Host.Press(pad, t);
        }

        // Moves the mouse onto the middle of a rect (a hover selects a row).
        private static void Point(Transform t)
        {
            // Unity fills the corners as bottom-left, top-left, top-right, bottom-right, so the
            // mean of c[0] and c[2] is the centre. The frame after the move lets the hover reach
            // the event system.
            Vector3[] c = new Vector3[4];
            ((RectTransform)t).GetWorldCorners(c);
            Input.SetMousePosition((c[0] + c[2]) / 2f);
            Engine.Frame();
        }

        /// <summary>
        /// The object is looked up by name on every call.
        /// </summary>
        private static PostProcessingProfile MenuProfile()
            => GameObject.Find("Camera_Pause").GetComponent<PostProcessingBehaviour>().profile;
    }
}

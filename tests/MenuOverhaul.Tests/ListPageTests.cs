/*
 * Checks the GAME SETTINGS list pages for weapons and maps, driven by a pad: opening them, moving
 * between categories and items, toggling with A and X, and the info, count and preview texts. It
 * also checks that the game's own toggles, saved map string and weapon prefabs follow each change.
 * Open sets the static Page that the helpers T, Count and Item search under, so it has to run
 * before them. Further tests cover the spawn-rate and poison-guns plug-ins changing the texts, the
 * weapon framework plug-in keeping the game's own screen, and the stat lines for each kind of
 * weapon.
 */
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static InControl.InputControlType;

namespace MenuOverhaul.Tests
{
    public class ListPageTests
    {
        // A pad joins, pauses and opens GAME SETTINGS > MAPS (0) or WEAPONS (1).
        private static InputDevice Open(int row)
        {
            InputDevice pad = Host.Join("Pad");
            // Start pauses, Down reaches GAME SETTINGS and A opens it; MAPS is then selected, and
            // one more Down selects WEAPONS.
            Press(pad, Start, DPadDown, Action1);
            if (row == 1) Press(pad, DPadDown);
            Press(pad, Action1);
            Page = row == 1 ? WeaponListPage.Instance.transform : MapPage.Instance.transform;
            return pad;
        }

        private static void Press(InputDevice pad, params InputControlType[] controls)
        {
            foreach (InputControlType c in controls) Host.Press(pad, c);
        }

        /// <summary>
        /// Set by Open to the page just opened; the text helpers below read from it.
        /// </summary>
        private static Transform Page;
        private static string T(string path) => Host.Text(Page.Find(path));
        /// <summary>
        /// Category c's count text, such as "4/4" or "OFF" when the category is off.
        /// </summary>
        private static string Count(int c) => T("Categories/Content/Category " + c + "/Count");
        /// <summary>
        /// The "Right" part holds a weapon's drop share when the spawn-rate plug-in is loaded.
        /// </summary>
        private static string Item(int i, string part = "Name") => T("Items/Content/Item " + i + "/" + part);
        /// <summary>
        /// The sprite on the named weapon's copy under the spinning model rig.
        /// </summary>
        private static SpriteRenderer Copy(string weapon) => GameObject.Find("MenuOverhaul.ModelRig").transform.Find("Spin/Copy/" + weapon).GetComponent<SpriteRenderer>();

        [Fact]
        public void WeaponPageTogglesTheGamesWeaponsAndCategories()
        {
            Host.Start();
            InputDevice pad = Open(1);
            // The page's parent is the game's own weapon screen. Its category groups stay in the
            // scene, hidden by a CanvasGroup at alpha 0, and their toggles are the ones the page
            // drives.
            Transform frame = Page.parent;
            Toggle cat = frame.Find("Pistols/Toggle").GetComponent<Toggle>();
            Toggle[] guns = frame.Find("Pistols/Grid").GetComponentsInChildren<Toggle>();
            Assert.Equal(0f, frame.Find("Pistols").GetComponent<CanvasGroup>().alpha);
            Assert.Equal("PISTOLS", T("Categories/Content/Category 0/Name"));
            Assert.Equal("4/4", Count(0));
            Assert.Equal("SNAKE PISTOL", Item(3));

            // Right moves from the category list into its items and selects the first, the Pistol.
            // The preview shows its stats and the rig shows its prefab sprite.
            Press(pad, DPadRight);
            Assert.Contains("SEMI-AUTO", T("PreviewText"));
            Assert.Equal(WeaponStats.PrefabWeapon(0).GetComponent<SpriteRenderer>().sprite, Copy("Pistol").sprite);
            // A turns the game's Pistol toggle off, clears the page's tick and drops the count
            // from 4/4 to 3/4.
            Press(pad, Action1);
            Assert.False(guns[0].isOn);
            Assert.False(Page.Find("Items/Content/Item 0/Box/Tick").gameObject.activeSelf);
            Assert.Equal("OFF", T("InfoLine"));
            Assert.Equal("3/4", Count(0));
            // X turns every weapon in the category back on.
            Press(pad, Action3);
            Assert.All(guns, g => Assert.True(g.isOn));

            // B backs out to the category; A turns it off.
            Press(pad, Action2, Action1);
            Assert.False(cat.isOn);
            Assert.Equal("OFF", Count(0));
            Press(pad, DPadRight);
            Assert.Equal("ITS CATEGORY IS OFF", T("InfoLine"));
            // With the category off, X first turns all its weapons off. The second X turns them
            // all on and also turns the category back on.
            Press(pad, Action3);
            Assert.All(guns, g => Assert.False(g.isOn));
            Press(pad, Action3);
            Assert.All(guns, g => Assert.True(g.isOn));
            Assert.True(cat.isOn);

            // RB moves to the next category, RIFLES, and selects its first item, with the rig
            // showing that weapon.
            Press(pad, RightBumper);
            Assert.Equal("AK", Item(0));
            Assert.Equal("Item 0", Host.Selected.name);
            Assert.NotNull(Copy("AK"));
            // One B goes back to the categories, and a second returns to the WEAPONS row of GAME
            // SETTINGS.
            Press(pad, Action2, Action2);
            Assert.Equal("Weapons", Host.Selected.transform.parent.name);
            Assert.Empty(Host.Problems);
        }

        [Fact]
        public void WithTheSpawnRateModEachWeaponShowsItsShareOfTheGamesBag()
        {
            // Loads the spawn-rate plug-in so that its entry is in Chainloader.PluginInfos before
            // the game starts.
            Chainloader.Start(typeof(SpawnRates).Assembly);
            BepInEx.PluginInfo info = Chainloader.PluginInfos[SpawnRates.Guid];
            Host.Start();
            InputDevice pad = Open(1);
            // The bag: pistols 4+3+2+1, rifles 8, melee 9; the mod takes the Revolver's 3 and gives the Snake Pistol 9 more.
            Press(pad, DPadRight, DPadDown, DPadDown, DPadDown);
            // After the mod's changes the bag holds 4+0+2+10 pistol tickets plus 8 and 9, which is
            // 33, so the Snake Pistol's 10 tickets are 10/33, shown as 30%.
            Assert.Equal("30%", Item(3, "Right"));
            Assert.Equal("30% OF DROPS  -  10 TICKETS IN THE DRAW", T("InfoLine"));
            Press(pad, DPadUp, DPadUp);
            // Item 1 is the Revolver, which the mod leaves with 0 tickets.
            Assert.Equal("NEVER DROPS", T("InfoLine"));
            // Turning the Pistol off removes its 4 tickets, so the bag is 29 and the Snake
            // Pistol's share becomes 10/29, shown as 34%.
            Press(pad, DPadUp, Action1);
            Assert.Equal("34%", Item(3, "Right"));

            // With the plug-in's entry gone, the next toggle shows no share and a plain ON. The
            // finally block puts the entry back for later tests.
            Chainloader.PluginInfos.Remove(SpawnRates.Guid);
            try
            {
                Press(pad, Action1);
                Assert.Equal("", Item(3, "Right"));
                Assert.Equal("ON", T("InfoLine"));
            }
            finally { Chainloader.PluginInfos[SpawnRates.Guid] = info; }
        }

        [Fact]
        public void WithTheWeaponFrameworkTheGamesOwnWeaponScreenStays()
        {
            // An entry under the framework's id is enough to make the mod leave the game's weapon
            // screen as it is.
            Chainloader.PluginInfos[Pages.FrameworkGuid] = new BepInEx.PluginInfo();
            try
            {
                Host.Start();
                Assert.Null(WeaponListPage.Instance);
                // No page was built, and the game's category got no CanvasGroup to hide it.
                Assert.Null(Object.FindObjectOfType<WeaponCategoryTAG>().GetComponent<CanvasGroup>());
            }
            finally { Chainloader.PluginInfos.Remove(Pages.FrameworkGuid); }
        }

        [Fact]
        public void MapPageTogglesTheGamesMapsAndCategoriesAndTheGameSavesThem()
        {
            Host.Start();
            InputDevice pad = Open(0);
            MapSelectionHandler game = Object.FindObjectOfType<MapSelectionHandler>();
            Assert.Equal("STICK FIGHT", T("Categories/Content/Category 0/Name"));
            Assert.Equal("10/10", Count(0));
            Assert.Equal("STICK FIGHT 10", Item(9));

            // RB changes category; the game's own pages don't turn.
            Press(pad, RightBumper);
            Assert.Equal(0, game.Page);
            Press(pad, DPadRight, Action1);
            Assert.Equal("OFF", T("InfoLine"));
            Assert.Equal("5/6", Count(1));
            // Turning off the first map of the second category goes straight into the game's saved
            // string as ";10:0;". Map 10 follows the first category's ten maps, numbered 0 to 9.
            Assert.Contains(";10:0;", MapSelectionHandler.Saved);
            Press(pad, Action2, Action1);
            // Turning the category off writes its state at the front of the saved string, beside
            // the first category's.
            Assert.StartsWith("STICK FIGHT:1;LANDFALL:0;", MapSelectionHandler.Saved);
            Assert.Equal("OFF", Count(1));
            Press(pad, Action2);
            Assert.Equal("Maps", Host.Selected.transform.parent.name);
            Assert.Empty(Host.Problems);
        }

        // A weapon's figures and note as the preview reads them, without the markup.
        private static string Stats(int i)
        {
            Weapon w = WeaponStats.PrefabWeapon(i).GetComponent<Weapon>();
            // Puts ": " where each <pos=44%> tag was, strips all other tags, joins the stat lines
            // with " | ", and adds the note after " // ", which gives rows like those below.
            return Regex.Replace(WeaponStats.Lines(w, i).Replace("<pos=44%>", ": "), "<[^>]*>", "").Replace("\n", " | ") + " // " + WeaponStats.Note(i, w);
        }

        [Fact]
        public void WeaponStatsReadEachKindOfWeapon()
        {
            // Loads the poison-guns plug-in, and its Replace setting is kept so the finally block
            // can restore it.
            Chainloader.Start(typeof(PoisonGuns).Assembly);
            Host.Start();
            bool was = PoisonGuns.Replace.Value;
            try
            {
                // Off first, so the snake gun row below shows the game's own figures.
                PoisonGuns.Replace.Value = false;
                foreach (string row in new[]
                {
                    "0 DAMAGE: 20  (40 HEADSHOT) | FIRE RATE: SEMI-AUTO | AMMO: 12 | RECOIL: LOW // ",
                    "1 DAMAGE: 40  (80 HEADSHOT) | FIRE RATE: 2 / S | AMMO: 6 | RECOIL: MEDIUM // ",
                    "3 DAMAGE: UP TO 250 | FIRE RATE: 1 / S | AMMO: 3 | RECOIL: MEDIUM // Grenades bounce around, then blow up.",
                    "5 DAMAGE: 100  (200 HEADSHOT) | FIRE RATE: 0.8 / S | AMMO: 5 | RECOIL: HUGE // Has a laser sight.",
                    "6 DAMAGE: 12 x 5  (24 HEADSHOT) | FIRE RATE: BURST | AMMO: 8 | RECOIL: HIGH // Slows you down while you hold it.",
                    "8  // Blocks bullets.",
                    "9 DAMAGE: NONE | AMMO: UNLIMITED | RECOIL: NONE // Blows everyone in front of you away.",
                    "10 DAMAGE: 2.5x PUNCH | SWING RATE: 2.5 / S // ",
                    "13 DAMAGE: 35  (70 HEADSHOT) | FIRE RATE: CHARGE 1.5 S | AMMO: 10 | RECOIL: NONE // Hold to draw, let go to shoot. Arrows stick.",
                    "14 DAMAGE: IMPACT | FIRE RATE: 1.7 / S | AMMO: 5 | RECOIL: LOW // ",
                    "21 DAMAGE: 40 / S | FIRE RATE: 1 / S | AMMO: 3 | RECOIL: MEDIUM // Creates a stasis field on impact, then bursts, damaging anyone caught.",
                    "22 DAMAGE: 30 + BLAST  (60 HEADSHOT) | FIRE RATE: 0.7 / S | AMMO: 4 | RECOIL: HIGH // Rockets blow up on impact.",
                    "23 DAMAGE: BURNS | FIRE RATE: 1 / S | AMMO: 3 | RECOIL: MEDIUM // Sets whatever it hits on fire.",
                    "24 DAMAGE: 5 PER BITE | FIRE RATE: 2.5 / S | AMMO: 6 | RECOIL: LOW // Fires snakes that bite the nearest player, you included.",
                    "27 DAMAGE: NONE | FIRE RATE: SEMI-AUTO | AMMO: 8 | RECOIL: LOW // Glue sticks players to whatever they touch.",
                    "28 DAMAGE: 50 | FIRE RATE: 1 / S | AMMO: 3 | RECOIL: NONE // Plants a laser beam wherever it lands.",
                    "29 DAMAGE: 2x PUNCH + BEAMS | SWING RATE: 2 / S // Swings also throw sword beams.",
                    "35 DAMAGE: 60 / S | FIRE RATE: CONTINUOUS | AMMO: 4 S | RECOIL: NONE // A beam of lava for as long as you hold it.",
                    "40 DAMAGE: 8 PER SPIKE | FIRE RATE: 1 / S | AMMO: 3 | RECOIL: MEDIUM // Spikes burst into needles when they hit.",
                })
                {
                    // The number before the first space is the weapon's index, and the rest of the
                    // row must equal Stats for it. Row 8 shows that a weapon with no stat lines
                    // still gets its note.
                    int i = int.Parse(row.Split(' ')[0]);
                    Assert.Equal(row, i + " " + Stats(i));
                }

                // The poison-guns mod's setting swaps the snake gun's damage and note, offline only.
                PoisonGuns.Replace.Value = true;
                Assert.Equal("DAMAGE: POISON | FIRE RATE: 2.5 / S | AMMO: 6 | RECOIL: LOW // A slow poison bullet: a small hit, then damage over time.", Stats(24));
                // In a network match the setting is ignored and the game's own damage line
                // returns.
                MatchmakingHandler.IsNetworkMatch = true;
                Assert.StartsWith("DAMAGE: 5 PER BITE", Stats(24));
            }
            finally
            {
                PoisonGuns.Replace.Value = was;
                MatchmakingHandler.IsNetworkMatch = false;
            }
        }
    }
}

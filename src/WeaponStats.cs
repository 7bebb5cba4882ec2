/*
 * Builds the preview's figures for a weapon index. PrefabWeapon takes the child at that index
 * under the character object's Weapons transform. Lines reads the prefab's Weapon settings and
 * components into up to four labelled lines, and any line whose value is empty is left out. Damage
 * searches the projectile, then the objects its components reference, in a fixed order where the
 * first match wins. The head multiplier and the limb count are read from the character object on
 * first use and kept in static fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using LevelEditor;
using UnityEngine;

namespace MenuOverhaul
{
    // A weapon's figures and a short note on what it does, read off its prefab for the preview panel.
    public static class WeaponStats
    {
        public static GameObject PrefabWeapon(int index)
        {
            ResourcesManager rm = ResourcesManager.Instance;
            Transform weapons = rm != null && rm.CharacterObject != null ? rm.CharacterObject.transform.Find("Weapons") : null;
            // A missing ResourcesManager, character object or Weapons child, or an index outside
            // childCount, gives null.
            return weapons != null && index >= 0 && index < weapons.childCount ? weapons.GetChild(index).gameObject : null;
        }

        // The weapon's figures as an aligned column of labelled lines.
        public static string Lines(Weapon w, int index)
        {
            if (w == null) return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Where the poison-guns plugin replaces the weapon, its damage line shows POISON
            // instead of figures read off the prefab.
            bool poison = Poisoned(index);
            Line(sb, "DAMAGE", poison ? "POISON" : Damage(w));
            Line(sb, w.isGun || w.isEnergyBased ? "FIRE RATE" : "SWING RATE", FireRate(w));
            Line(sb, "AMMO", Ammo(w));
            Line(sb, "RECOIL", Recoil(w));
            return sb.ToString();
        }

        private static void Line(System.Text.StringBuilder sb, string label, string value)
        {
            // An empty value drops its line, so a melee weapon shows only damage and swing rate.
            if (string.IsNullOrEmpty(value)) return;
            if (sb.Length > 0) sb.Append('\n');
            // TextMeshPro's pos tag starts every value at 44% of the width, which lines the values
            // up as a column.
            sb.Append(label).Append("<pos=44%><color=#FFFFFF>").Append(value).Append("</color>");
        }

        // Notes for the weapons the poison-guns mod replaces.
        private static readonly Dictionary<int, string> poisonNotes = new Dictionary<int, string>
        {
            { 24, "A slow poison bullet: a small hit, then damage over time." },
            { 25, "Bounces, then bursts into a cloud of poison." },
            { 26, "A slow rocket that bursts into a poison blast." },
            { 33, "Sprays poison bullets that hurt over time." },
            { 37, "Three poison pellets that hurt over time." },
            { 64, "A slow poison seeker that curves toward the nearest opponent." },
        };
        // What a weapon does that its figures don't say.
        private static readonly Dictionary<int, string> notes = new Dictionary<int, string>
        {
            { 3, "Grenades bounce around, then blow up." },
            { 4, "Every swing blinks you forward." },
            { 5, "Has a laser sight." },
            { 7, "Slows down whatever it hits." },
            { 8, "Blocks bullets." },
            { 9, "Blows everyone in front of you away." },
            { 11, "Ballin'" },
            { 12, "Sticks a rocket onto whatever it hits." },
            { 13, "Hold to draw, let go to shoot. Arrows stick." },
            { 20, "Bullets bounce off walls." },
            { 21, "Creates a stasis field on impact, then bursts, damaging anyone caught." },
            { 22, "Rockets blow up on impact." },
            { 23, "Sets whatever it hits on fire." },
            { 24, "Fires snakes that bite the nearest player, you included." },
            { 25, "A grenade that bursts into snakes." },
            { 26, "Fires a big snake that bites the nearest player." },
            { 27, "Glue sticks players to whatever they touch." },
            { 28, "Plants a laser beam wherever it lands." },
            { 29, "Swings also throw sword beams." },
            { 30, "Sprays little swords." },
            { 31, "Every shot bursts on impact." },
            { 33, "Sprays snakes." },
            { 35, "A beam of lava for as long as you hold it." },
            { 36, "Sprays globs of lava." },
            { 37, "Blasts out a spread of snakes." },
            { 38, "Bursts into spikes after a moment." },
            { 39, "A lava laser." },
            { 40, "Spikes burst into needles when they hit." },
            { 41, "Opens a black hole that pulls everyone in." },
            { 60, "Fires three-round bursts." },
            { 63, "Long reach." },
            { 64, "A flying snake that hunts the nearest player." },
        };
        // The poison note where the poison-guns mod replaces the weapon, else the plain one; heavy weapons say they slow you down.
        public static string Note(int index, Weapon w)
        {
            string t = null;
            // The poison note is used only when Poisoned holds; otherwise, or when it is absent,
            // the plain note is used.
            if (Poisoned(index)) poisonNotes.TryGetValue(index, out t);
            if (t == null) notes.TryGetValue(index, out t);
            // A movementMultiplier under 0.99 appends the slowdown sentence, or supplies it alone
            // when there is no note. The result is null when nothing applies.
            if (w != null && w.movementMultiplier < 0.99f) t = (t != null ? t + " " : "") + "Slows you down while you hold it.";
            return t;
        }

        private static string Damage(Weapon w)
        {
            PunchForce punch = w.GetComponent<PunchForce>();
            // For example, a damageMultiplier of 1.5 gives "1.5x PUNCH", with " + BEAMS" added
            // when the weapon also has a projectile and a Shoot component.
            if (!w.isGun && punch != null) return Num(punch.damageMultiplier) + "x PUNCH" + (w.projectile != null && w.GetComponent<Shoot>() != null ? " + BEAMS" : "");
            // Passing true also finds inactive children.
            TriggerDamage region = w.GetComponentInChildren<TriggerDamage>(true);
            if (region != null) return Num(region.damagePerSecond) + " / S";
            GameObject p = w.projectile;
            // A weapon with no projectile reads NONE if it only pushes; otherwise it returns empty
            // and the damage line is dropped.
            if (p == null) return w.GetComponentInChildren<AddForceByTrigger>(true) != null ? "NONE" : "";   // pushes without doing damage

            List<GameObject> all = Spawned(p);
            // Snake weapons always report 5 per bite; no value is read from their components.
            if (Has<SnakeAI>(p) || Has<SnakeSpawner>(p) || all.Exists(g => Has<SnakeSpawner>(g) || Has<SnakeAI>(g))) return "5 PER BITE";
            LaserRaycast beam = p.GetComponentInChildren<LaserRaycast>(true);
            if (beam != null) return Num(beam.damage);

            ProjectileCollision[] col = p.GetComponentsInChildren<ProjectileCollision>(true);
            // hit takes only the first ProjectileCollision, and the count of them becomes a
            // multiplier below. For example, three at 20 each give "20 x 3".
            float hit = col.Length > 0 ? col[0].damage : 0f;
            float blast = Blast(p);
            // blast is the largest Explosion damage across the projectile and everything it
            // spawns.
            foreach (GameObject g in all) blast = Mathf.Max(blast, Blast(g));
            // Spawned objects are checked in order, and each case applies only while the
            // projectile itself does no hit damage.
            foreach (GameObject g in all)
            {
                TriggerDamage rg = g.GetComponentInChildren<TriggerDamage>(true);
                if (rg != null && hit <= 0f) return Num(rg.damagePerSecond) + " / S";
                if (Has<AddFire>(g) && hit <= 0f) return "BURNS";
                ProjectileCollision c = g.GetComponentInChildren<ProjectileCollision>(true);
                if (c != null && hit <= 0f && blast <= 0f) return Num(c.damage) + " PER SPIKE";
            }
            if (hit > 0f && blast > 0f) return Num(hit) + " + BLAST" + Headshot(hit);
            if (hit > 0f) return Num(hit) + (col.Length > 1 ? " x " + col.Length : "") + Headshot(hit);
            // A blast alone is scaled by the limb count, for example 20 × 10 gives "UP TO 200".
            if (blast > 0f) return "UP TO " + Num(blast * Limbs);

            if (Has<BluntCollision>(p)) return "IMPACT";
            return "NONE";
        }

        // A hit's damage on the head, shown when it is more than the hit itself.
        private static float headMultiplier;
        private static string Headshot(float hit)
        {
            // For example, a hit of 60 with a multiplier of 2 gives 120 > 60.5, so "(120
            // HEADSHOT)" is shown. A hit of 150 is capped first, giving 202.
            float head = Mathf.Min(hit, 101f) * HeadMultiplier;    // capped at 101
            return head > hit + 0.5f ? "  <color=#999999><size=80%>(" + Num(head) + " HEADSHOT)</size></color>" : "";
        }
        // The head's multiplier off the character object, 2 where none is found.
        private static float HeadMultiplier
        {
            get
            {
                // Zero means the multiplier hasn't been read yet. After the first read the value
                // is kept, the fallback of 2 included.
                if (headMultiplier > 0f) return headMultiplier;
                GameObject o = ResourcesManager.Instance != null ? ResourcesManager.Instance.CharacterObject : null;
                Head h = o != null ? o.GetComponentInChildren<Head>(true) : null;
                BodyPart b = h != null ? h.GetComponent<BodyPart>() : null;
                headMultiplier = b != null && b.multiplier > 0f ? b.multiplier : 2f;
                return headMultiplier;
            }
        }

        private static bool Has<T>(GameObject g) where T : Component { return g != null && g.GetComponentInChildren<T>(true) != null; }
        /// <summary>
        /// Returns 0 when there is no Explosion.
        /// </summary>
        private static float Blast(GameObject g) { float d = 0f; foreach (Explosion e in g.GetComponentsInChildren<Explosion>(true)) d = Mathf.Max(d, e.damage); return d; }

        // Every other GameObject a projectile's components point at through their fields: what it spawns.
        private static List<GameObject> Spawned(GameObject p)
        {
            // Every public and non-public instance field of type GameObject on each behaviour is
            // read. The projectile itself, its children and duplicates are skipped.
            List<GameObject> all = new List<GameObject>();
            foreach (MonoBehaviour m in p.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Null entries are skipped.
                if (m == null) continue;
                foreach (FieldInfo f in m.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (f.FieldType != typeof(GameObject)) continue;
                    GameObject g = f.GetValue(m) as GameObject;
                    if (g != null && g != p && !g.transform.IsChildOf(p.transform) && !all.Contains(g)) all.Add(g);
                }
            }
            return all;
        }

        // The body parts of the character object outside its weapons; 10 where none are found.
        private static int limbs;
        private static int Limbs
        {
            get
            {
                // A counted value is kept after the first read.
                if (limbs > 0) return limbs;
                GameObject o = ResourcesManager.Instance != null ? ResourcesManager.Instance.CharacterObject : null;
                // Without a character object, 10 is returned without being kept, so a later call
                // still counts. A count of zero is stored as 10.
                if (o == null) return 10;
                Transform worn = o.transform.Find("Weapons");
                foreach (BodyPart b in o.GetComponentsInChildren<BodyPart>(true))
                    if (worn == null || !b.transform.IsChildOf(worn)) limbs++;
                if (limbs == 0) limbs = 10;
                return limbs;
            }
        }

        // Whether the poison-guns mod replaces this weapon: only offline, and only with its setting on.
        private static bool Poisoned(int index)
        {
            // Only indices with a poison note can be replaced, and never in a network match.
            if (!poisonNotes.ContainsKey(index) || MatchmakingHandler.IsNetworkMatch) return false;
            BepInEx.PluginInfo info;
            // The plugin must be loaded and have a live instance.
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("stickfight.poisonguns", out info) || info.Instance == null) return false;
            BepInEx.Configuration.ConfigDefinition key = new BepInEx.Configuration.ConfigDefinition("General", "ReplaceSnakeGuns");
            BepInEx.Configuration.ConfigFile config = info.Instance.Config;
            // The setting must exist and hold a bool set to true; any other value reads as false.
            return config.ContainsKey(key) && config[key].BoxedValue is bool && (bool)config[key].BoxedValue;
        }

        private static string FireRate(Weapon w)
        {
            if (w.isEnergyBased) return "CONTINUOUS";    // a stream: no rounds to speak of
            if (w.isCharged) return "CHARGE " + Num(w.maxChargeTime) + " S";
            float cd = w.cd;
            // A cd of zero, below zero or infinite counts as having no cooldown.
            bool hasCd = cd > 0f && !float.IsInfinity(cd);
            if (!w.isGun)
            {
                if (!hasCd) return "";
                // For example, a melee cd of 0.5 gives "2 / S"; without a cooldown the line is
                // dropped.
                return Num(1f / cd) + " / S";
            }

            if (w.shootAllBullets) return "BURST";
            if (!hasCd)
                return w.fullAuto ? "" : "SEMI-AUTO";
            // A semi-auto gun with a cd under 0.25 reads SEMI-AUTO. A cd of 0.5 gives "2 / S", as
            // does a full-auto gun at that cd.
            if (!w.fullAuto && cd < 0.25f) return "SEMI-AUTO";
            return Num(1f / cd) + " / S";
        }

        private static string Ammo(Weapon w)
        {
            if (w.isEnergyBased) return Num(w.secondsOfUse) + " S";    // seconds of use rather than rounds
            if (!w.isGun) return "";
            // 9999 bullets or more read as UNLIMITED.
            return w.startBullets < 9999 ? w.startBullets.ToString(CultureInfo.InvariantCulture) : "UNLIMITED";
        }

        private static string Recoil(Weapon w)
        {
            if (!w.isGun) return "";
            float kick = Mathf.Abs(w.recoil) + Mathf.Abs(w.torsoRecoil);
            // Both recoils add by size. For example, 30 and -40 give 70, which reads MEDIUM.
            return kick < 10f ? "NONE" : (kick < 50f ? "LOW" : (kick < 120f ? "MEDIUM" : (kick < 300f ? "HIGH" : "HUGE")));
        }

        private static string Num(float v)
        {
            // Values within 0.05 of a whole number, or 10 and above, are rounded: 2.96 gives "3"
            // and 12.4 gives "12". Others keep one decimal, so 1.34 gives "1.3". The invariant
            // culture keeps the point as the decimal mark.
            return Mathf.Abs(v - Mathf.Round(v)) < 0.05f || v >= 10f
                ? Mathf.Round(v).ToString(CultureInfo.InvariantCulture)
                : v.ToString("0.#", CultureInfo.InvariantCulture);
        }
    }
}

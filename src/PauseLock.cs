using HarmonyLib;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

namespace MenuOverhaul;

// Puts the mod's own map and weapon pages in place of the game's.
internal static class Pages
{
    public const string FrameworkGuid = "stickfight.weaponframework";

    /// <summary>
    /// True when a plugin with this GUID is loaded; the weapon patches below then leave the weapon
    /// screen to it.
    /// </summary>
    public static bool Framework => BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(FrameworkGuid);

    [HarmonyPatch(typeof(MapSelectionHandler), "Start")]
    private static class MapStartPatch
    {
        private static void Postfix(MapSelectionHandler __instance)
        {
            // A failure leaves MapPage.Instance unset, and every map patch below then falls
            // through to the game's behaviour.
            try
            {
                MapPage.Create(__instance);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError("Couldn't rebuild the map screen; the game's own is used: " + ex);
            }
        }
    }

    [HarmonyPatch(typeof(MapSelectionHandler), "ListenForControllerInput")]
    private static class MapInputPatch
    {
        // Stops the game reading the map list on its own — the stage page does that itself.
        private static bool Prefix()
        {
            // Returning false skips the game's method, but only once the mod's page exists;
            // without it the game's list keeps working.
            return MapPage.Instance == null;
        }
    }

    [HarmonyPatch(typeof(PauseManager), "OpenMapSelect")]
    private static class OpenMapPatch
    {
        private static void Postfix()
        {
            if (MapPage.Instance != null) MapPage.Instance.Opened();
        }
    }

    [HarmonyPatch(typeof(PauseManager), "CloseMapSelect")]
    private static class CloseMapPrefix
    {
        // Leaving a page goes back a page before it goes back to the game.
        private static bool Prefix()
        {
            // The game's close is skipped only when BackToCategories reports it handled the press;
            // with no page, the game closes as usual.
            return MapPage.Instance == null || !MapPage.Instance.BackToCategories();
        }
    }

    [HarmonyPatch(typeof(WeaponSelectionHandler), "Start")]
    private static class WeaponStartPatch
    {
        /// <summary>
        /// Runs after other postfixes on Start, so the page is built over whatever they left.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(WeaponSelectionHandler __instance)
        {
            if (Framework) return;
            try
            {
                WeaponListPage.Create(__instance);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError("Couldn't rebuild the weapon screen; the game's own is used: " + ex);
            }
        }
    }

    [HarmonyPatch(typeof(WeaponSelectionHandler), "GenerateWeaponRarityArray")]
    private static class WeaponOddsPatch
    {
        [HarmonyPriority(Priority.Last)]
        [HarmonyAfter("stickfight.spawnratechanger")]
        private static void Postfix(WeaponSelectionHandler __instance)
        {
            if (Framework) return;
            try
            {
                WeaponListPage.Snapshot(__instance);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning("Couldn't read the weapon odds: " + ex.Message);
            }
        }
    }

    [HarmonyPatch(typeof(PauseManager), "OpenWeaponSelect")]
    private static class OpenWeaponPatch
    {
        private static void Postfix()
        {
            if (WeaponListPage.Instance != null) WeaponListPage.Instance.Opened();
        }
    }

    [HarmonyPatch(typeof(PauseManager), "CloseWeaponSelect")]
    private static class CloseWeaponPrefix
    {
        private static bool Prefix()
        {
            return WeaponListPage.Instance == null || !WeaponListPage.Instance.BackToCategories();
        }
    }
}

// Whoever pauses is the only one who can work the menu until it's closed.
internal static class PauseLock
{
    // The device that will get it, kept apart until they actually pause.
    private static InputDevice pending;

    // The gamepad, or null for the keyboard.
    private static InputDevice owner;
    private static bool active;

    /// <summary>
    /// Needs both a taken lock and the config option, so turning the option off mid-pause frees
    /// every device at once.
    /// </summary>
    public static bool Active => active && Plugin.LockPause.Value;

    public static bool Owns(InputDevice d)
    {
        // When the keyboard paused (owner null), no gamepad owns the menu; when unlocked, every
        // device does.
        return !Active || (owner != null && d == owner);
    }

    // The game reads the arrows, space and enter as raw keys; they only count when the
    // keyboard paused.
    public static bool KeyboardOwns => !Active || owner == null;

    /// <summary>
    /// Owner, IsPauser and PauserStyle check only the lock, not the config option, so the pauser is
    /// still known with locking turned off.
    /// </summary>
    public static InputDevice Owner => active ? owner : null;

    public static bool IsPauser(InputDevice d)
    {
        return active && owner != null && d == owner;
    }

    public static InputDeviceStyle PauserStyle => active && owner != null ? owner.DeviceStyle : InputDeviceStyle.Unknown;

    public static bool KeyboardPaused => active && owner == null;

    // Whether the pauser's device is being used right now.
    public static bool OwnerTouched()
    {
        if (owner == null) return false;
        // The 0.1 threshold ignores stick and d-pad drift at rest.
        if (owner.AnyButton || owner.LeftStick.Value.magnitude > 0.1f ||
            owner.RightStick.Value.magnitude > 0.1f || owner.DPad.Value.magnitude > 0.1f) return true;
        return false;
    }

    /// <summary>
    /// Must run after the pausing device is put in pending; a null pending (a keyboard pause or any
    /// other route) makes the keyboard the owner.
    /// </summary>
    public static void Take()
    {
        owner = pending;
        // Cleared so a later keyboard pause doesn't inherit a stale gamepad.
        pending = null;
        active = true;
        var m = Module();
        if (m != null)
        {
            // Saved even with locking off, because Release and Tick always restore it.
            savedMouse = m.allowMouseInput;
            if (Plugin.LockPause.Value)
            {
                // A null device means the module invents one of its own from whatever moved —
                // InputDevice.Null is what stops that.
                m.Device = owner ?? InputDevice.Null;
                if (owner != null) m.allowMouseInput = false;
            }
        }

        Label.Show(Who());
    }

    public static void Release()
    {
        // Safe to call repeatedly; only the first call after Take restores the module.
        if (!active) return;
        active = false;
        owner = null;
        var m = Module();
        if (m != null)
        {
            // A Block still in force outlasts the release.
            m.Device = blocked ? InputDevice.Null : null;
            m.allowMouseInput = savedMouse;
        }

        Label.Hide();
    }

    private static bool blocked;

    public static void Block(bool on)
    {
        blocked = on;
        var m = Module();
        if (m == null) return;
        // InputDevice.Null, not null — null is taken to mean "let it pick one for you".
        if (on) m.Device = InputDevice.Null;
        else m.Device = active && Plugin.LockPause.Value ? owner ?? InputDevice.Null : null;
    }

    public static void Tick()
    {
        if (!active) return;
        // Pausing can end without going through Resume, so the lock is dropped here too.
        if (!PauseManager.isPaused)
        {
            Release();
            return;
        }

        // When the owning pad disconnects, the lock is dropped rather than handed to the keyboard,
        // so any device can then work the menu.
        if (owner != null && !InputManager.Devices.Contains(owner))
        {
            owner = null;
            active = false;
            var m = Module();
            if (m != null)
            {
                m.Device = blocked ? InputDevice.Null : null;
                m.allowMouseInput = savedMouse;
            }

            Label.Hide();
        }
    }

    private static bool savedMouse = true;

    private static InControlInputModule Module()
    {
        var es = EventSystem.current;
        return es != null ? es.GetComponent<InControlInputModule>() : null;
    }

    private static Controller Who()
    {
        var ch = ControllerHandler.Instance;
        if (ch == null) return null;
        foreach (var c in ch.players)
        {
            if (c == null || c.PlayerActions == null) continue;
            // A keyboard pause is shown as the first keyboard player; with no match, Show hides
            // the label.
            if (owner == null ? c.PlayerActions.InputType == InputType.Keyboard : c.PlayerActions.Device == owner) return c;
        }

        return null;
    }

    // While a gamepad owns the menu, the menu isn't treated as driven by the keyboard.
    [HarmonyPatch(typeof(PauseManager), "Update")]
    private static class MouseFlagPatch
    {
        private static void Postfix()
        {
            if (PauseManager.isPaused && Active && owner != null) PauseManager.usedKeyboard = false;
        }
    }

    [HarmonyPatch(typeof(PauseManager), "CheckControllerInput")]
    private static class ControllerPatch
    {
        private static readonly AccessTools.FieldRef<PauseManager, CodeStateAnimation> mapAnim =
            AccessTools.FieldRefAccess<PauseManager, CodeStateAnimation>("mapAnim");
        private static readonly AccessTools.FieldRef<PauseManager, CodeStateAnimation> weaponAnim =
            AccessTools.FieldRefAccess<PauseManager, CodeStateAnimation>("weaponAnim");
        private static readonly AccessTools.FieldRef<PauseManager, PostProcessingBehaviour> post =
            AccessTools.FieldRefAccess<PauseManager, PostProcessingBehaviour>("post");

        // The game has one menu and every controller moves the same selection. While
        // paused, only the owner's controller works it; before that, anyone may pause.
        private static bool Prefix(PauseManager __instance)
        {
            // While keys are being rebound, or right after, no controller pauses, resumes or backs
            // out, and the game's own handling is skipped too.
            if (KeybindPage.Busy || KeybindPage.JustLeft) return false;

            var pm = __instance;
            foreach (var device in InputManager.Devices)
            {
                // Before the pause every device is checked, so anyone can pause; after it, only
                // the owner.
                if (PauseManager.isPaused && !Owns(device)) continue;
                if (DropOut.IsGone(device)) continue;
                // A state1 of false means that screen is showing. Sub-screens are checked first,
                // so a pause press backs out of them, and continue stops the same press from also
                // resuming.
                var pause = device.CommandWasPressed || device.Action2.WasPressed;
                if (pause && !mapAnim(pm).state1 && PauseManager.isPaused)
                {
                    PauseManager.usedKeyboard = false;
                    pm.CloseMapSelect();
                    continue;
                }

                if (pause && !weaponAnim(pm).state1 && PauseManager.isPaused)
                {
                    PauseManager.usedKeyboard = false;
                    pm.CloseWeaponSelect();
                    continue;
                }

                // In the options or keybinding menu, pause goes back to the pause menu.
                if (pause && (pm.isInOptionsMenu || pm.isInKeybindingMenu) && PauseManager.isPaused)
                {
                    PauseManager.usedKeyboard = false;
                    pm.BackToPause();
                    continue;
                }

                if (device.CommandWasPressed)
                {
                    PauseManager.usedKeyboard = false;
                    if (!PauseManager.isPaused)
                    {
                        // Set before Pause because the Pause postfix calls Take, which reads
                        // pending.
                        PauseLock.pending = device;
                        pm.Pause();
                        post(pm).profile = pm.blur;
                        // The pause timer is reset only in offline matches.
                        if (!MatchmakingHandler.IsNetworkMatch) TimeHandler.pauseTime = 0;
                    }
                    else
                    {
                        pm.Resume();
                    }
                }
                else if (device.Action2.WasPressed && PauseManager.isPaused)
                {
                    PauseManager.usedKeyboard = false;
                    pm.Resume();
                }
            }

            // Always false, so the game's own controller handling never runs.
            return false;
        }
    }

    [HarmonyPatch(typeof(PauseManager), "CheckKeyboardInput")]
    private static class KeyboardPatch
    {
        // While a gamepad owns the pause menu, the keyboard can't work it.
        private static bool Prefix()
        {
            // Keys still pass while KeybindPage is busy, so it can read them.
            if (PauseManager.isPaused && !KeyboardOwns && !KeybindPage.Busy) return false;
            return true;
        }
    }

    [HarmonyPatch(typeof(PauseManager), "Pause")]
    private static class PausePatch
    {
        private static void Postfix()
        {
            PauseLock.Take();
        }
    }

    [HarmonyPatch(typeof(PauseManager), "Resume")]
    private static class ResumePatch
    {
        private static void Postfix()
        {
            // Resume can return with the game still paused; the lock is kept then.
            if (!PauseManager.isPaused) PauseLock.Release();
        }
    }

    [HarmonyPatch(typeof(SelectMe), "Update")]
    private static class SelectMePatch
    {
        private static bool Prefix()
        {
            // While any mod page is up, the game's selection highlighting is skipped entirely.
            if (KeybindPage.Busy || GraphicsMenu.Open || ModPage.Showing || PausePage.Showing != null) return false;
            if (!PauseLock.Active || !PauseManager.isPaused) return true;
            // While someone owns the menu, a button moves only for them.
            return PauseLock.OwnerTouched();
        }
    }
}

// Whose pause menu it is.
internal static class Label
{
    private static TextMeshProUGUI text;
    private static RectTransform mask;
    private static float alpha;
    private static float target;

    public static void Build(PauseManager pm)
    {
        var menu = pm.transform.Find("Menu");
        mask = menu != null ? menu.Find("Mask") as RectTransform : null;
        if (mask == null) return;
        text = SFQoL.Ui.Text(menu, "MenuOverhaul.PausedBy", "", 50f, Color.white, TextAlignmentOptions.Center);
        text.rectTransform.sizeDelta = new Vector2(600, 80);
        // Placed right after the mask, so it draws above the menu frame.
        text.transform.SetSiblingIndex(mask.GetSiblingIndex() + 1);
        // Same layer as the menu, so the same camera draws it.
        text.gameObject.layer = menu.gameObject.layer;
        alpha = target = 0;
        text.alpha = 0;
    }

    public static void Show(Controller who)
    {
        if (text == null) return;
        var ch = ControllerHandler.Instance;
        var players = 0;
        if (ch != null) foreach (var c in ch.players) if (c != null) players++;
        // Only worth showing with two or more players.
        if (who == null || players < 2 || !Plugin.ShowWhoPaused.Value)
        {
            target = 0;
            return;
        }

        // playerID counts from zero: ID 0 is shown as "P1".
        var n = SFQoL.Ui.Colored("P" + (who.playerID + 1), SFQoL.Ui.PlayerColor(who));
        Texts.Set(text, n + " PAUSED");
        target = 1;
    }

    public static void Hide()
    {
        target = 0;
    }

    public static void Tick(PauseManager pm)
    {
        if (text == null || mask == null || pm == null) return;
        // The pause manager ignores timescale (it reads unscaledDeltaTime), so the menu
        // fades in real time rather than with the game.
        var want = target > 0 && pm.pauseAnim != null && !pm.pauseAnim.state1 ? 1f : 0f;
        // Fully faded and staying that way: nothing to move.
        if (alpha <= 0 && want <= 0)
        {
            if (text.alpha != 0) text.alpha = 0;
            return;
        }

        // At 6 per second, a full fade takes about 0.17 s.
        alpha = Mathf.MoveTowards(alpha, want, Time.unscaledDeltaTime * 6f);
        text.alpha = alpha;
        // Centred above the menu, so it reads left-to-right like the heading and buttons.
        var s = mask.localScale;
        text.rectTransform.localScale = s;
        // For a mask 400 high at scale 1, the label sits (200 + 22) = 222 above the mask's centre.
        text.rectTransform.anchoredPosition = mask.anchoredPosition + new Vector2(0, (mask.sizeDelta.y * 0.5f + 22f) * s.y);
    }
}

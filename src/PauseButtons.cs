using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace MenuOverhaul;

/// <summary>
/// The side-panel buttons of the pause panel: a button is a stripped copy of Keybindings, placed
/// into the panel's button group with room made for it, the panel grown to fit and the up/down
/// chain routed through it.
/// It depends on the game: it knows about the pause panel's layout (a "Buttons" group holding a
/// "Keybindings" button) and where CodeStateAnimation keeps its resting position. The strip check
/// is by the game's assembly, so anything the game adds per button comes off the copy as well.
/// </summary>
internal static class PauseButtons
{
    /// <summary>baseY is private on CodeStateAnimation; slide baseY with the panel.</summary>
    private static readonly AccessTools.FieldRef<CodeStateAnimation, float> baseY = AccessTools.FieldRefAccess<CodeStateAnimation, float>("baseY");

    /// <summary>Put a copy of the Keybindings button into the pause panel below <paramref name="after" />, the up/down chain routed through it.</summary>
    public static Button Add(PauseManager pause, Transform after, string name, string label, UnityEngine.Events.UnityAction click)
    {
        // Throws when the panel has no Keybindings button. Nothing has changed at that point.
        var panel = (RectTransform)pause.pauseAnim.transform;
        var group = panel.Find("Buttons");
        var keys = group != null ? group.Find("Keybindings") : null;
        if (keys == null)
        {
            throw new Exception("no Keybindings button");
        }

        if (after == null)
        {
            after = keys;
        }

        GameObject holder;
        var c = Copy(keys.gameObject, name, out holder);
        var l = c.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
        if (l != null)
        {
            l.text = label.ToUpperInvariant();
        }

        var button = c.GetComponent<Button>();
        button.onClick.AddListener(click);

        // Make room below 'after': it and every row above it move up 40, the rows below move down 40.
        var prevY = after.GetComponent<RectTransform>().anchoredPosition.y;
        // The copy is still under the holder, so only the existing rows shift. The 1 unit of slack
        // keeps 'after' itself moving up. The new row lands at prevY - 40, midway in the 80 gap.
        foreach (Transform child in group)
        {
            var r = child as RectTransform;
            if (r == null)
            {
                continue;
            }

            var p = r.anchoredPosition;
            p.y += p.y >= prevY - 1f ? 40f : -40f;
            r.anchoredPosition = p;
        }

        Place(c, holder, group, after.GetSiblingIndex() + 1);
        c.GetComponent<RectTransform>().anchoredPosition = new Vector2(after.GetComponent<RectTransform>().anchoredPosition.x, prevY - 40f);

        // The panel grows 80, and its closed-state offset moves with it.
        panel.sizeDelta += new Vector2(0f, 80f);
        // The panel, both multipliers and baseY move by the same signed 80, following the sign of
        // multiplier.
        var a = pause.pauseAnim;
        var d = 80f * Mathf.Sign(a.multiplier);
        a.multiplier += d;
        a.multiplier2 += d;
        var pos = panel.anchoredPosition;
        pos.y -= d;
        panel.anchoredPosition = pos;
        baseY(a) -= d;

        // Splice into the up/down chain below 'after'.
        var above = after.GetComponent<Button>();
        // The old down link is read before rewiring, because it becomes the new button's down
        // link.
        var an = above.navigation;
        var keysDown = an.selectOnDown;
        foreach (var b in group.GetComponentsInChildren<Button>(true))
        {
            if (b == button || b == above)
            {
                continue;
            }

            var n = b.navigation;
            if (n.selectOnUp == above)
            {
                n.selectOnUp = button;
                b.navigation = n;
            }
        }

        // The mode is set to Explicit so the new selectOnDown is actually used.
        an.mode = Navigation.Mode.Explicit;
        an.selectOnDown = button;
        above.navigation = an;
        button.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = above, selectOnDown = keysDown };
        return button;
    }

    /// <summary>Hide a button: the rows around it close the gap, the panel shrinks, and its neighbours' up/down links skip it.</summary>
    public static void Remove(PauseManager pause, string name)
    {
        // A hidden button returns early, so the gap cannot be closed twice.
        var panel = (RectTransform)pause.pauseAnim.transform;
        var group = panel.Find("Buttons");
        var b = group != null ? group.Find(name) : null;
        if (b == null || !b.gameObject.activeSelf)
        {
            return;
        }

        var button = b.GetComponent<Button>();
        var nav = button.navigation;
        var y = b.GetComponent<RectTransform>().anchoredPosition.y;
        // The button is hidden rather than destroyed, and its own navigation is left as it was.
        // Restore relies on both.
        b.gameObject.SetActive(false);
        foreach (Transform child in group)
        {
            var r = child as RectTransform;
            if (r == null || child == b)
            {
                continue;
            }

            var p = r.anchoredPosition;
            // Rows above move down 40 and rows below move up 40, which closes the 80 gap.
            p.y += p.y > y ? -40f : 40f;
            r.anchoredPosition = p;
        }

        // This is the exact reverse of the growth in Add.
        panel.sizeDelta -= new Vector2(0f, 80f);
        var a = pause.pauseAnim;
        var d = 80f * Mathf.Sign(a.multiplier);
        a.multiplier -= d;
        a.multiplier2 -= d;
        var pos = panel.anchoredPosition;
        pos.y += d;
        panel.anchoredPosition = pos;
        baseY(a) += d;
        foreach (var other in group.GetComponentsInChildren<Button>(true))
        {
            if (other == button)
            {
                continue;
            }

            var n = other.navigation;
            var changed = false;
            if (n.selectOnUp == button)
            {
                n.selectOnUp = nav.selectOnUp;
                changed = true;
            }

            if (n.selectOnDown == button)
            {
                n.selectOnDown = nav.selectOnDown;
                changed = true;
            }

            if (changed)
            {
                other.navigation = n;
            }
        }
    }

    /// <summary>Bring a <see cref="Remove"/>-hidden button back: the rows around it make room again, the panel grows, and its old neighbours' up/down links point back at it.</summary>
    public static void Restore(PauseManager pause, string name)
    {
        var panel = (RectTransform)pause.pauseAnim.transform;
        var group = panel.Find("Buttons");
        var b = group != null ? group.Find(name) : null;
        // Only a hidden button can be restored, so room is never made twice.
        if (b == null || b.gameObject.activeSelf)
        {
            return;
        }

        var button = b.GetComponent<Button>();
        // The links Remove left on the button still name its old neighbours.
        var nav = button.navigation;
        var y = b.GetComponent<RectTransform>().anchoredPosition.y;
        foreach (Transform child in group)
        {
            var r = child as RectTransform;
            if (r == null || child == b)
            {
                continue;
            }

            var p = r.anchoredPosition;
            // Rows above move up 40 and rows below move down 40, reopening the gap at the button's
            // old y.
            p.y += p.y > y ? 40f : -40f;
            r.anchoredPosition = p;
        }

        b.gameObject.SetActive(true);
        panel.sizeDelta += new Vector2(0f, 80f);
        var a = pause.pauseAnim;
        var d = 80f * Mathf.Sign(a.multiplier);
        a.multiplier += d;
        a.multiplier2 += d;
        var pos = panel.anchoredPosition;
        pos.y -= d;
        panel.anchoredPosition = pos;
        baseY(a) -= d;
        if (nav.selectOnUp != null)
        {
            var nn = nav.selectOnUp.navigation;
            nn.selectOnDown = button;
            nav.selectOnUp.navigation = nn;
        }

        if (nav.selectOnDown != null)
        {
            var nn = nav.selectOnDown.navigation;
            nn.selectOnUp = button;
            nav.selectOnDown.navigation = nn;
        }
    }

    /// <summary>Copy +src+ under an inactive holding parent and strip it; <see cref="Place"/> destroys +holder+.</summary>
    public static GameObject Copy(GameObject src, string name, out GameObject holder)
    {
        // The holder is inactive, so the clone does not wake up before Strip runs.
        holder = new GameObject("ModMenuHolder");
        holder.SetActive(false);
        holder.transform.SetParent(src.transform.parent, false);
        var c = UnityEngine.Object.Instantiate(src, holder.transform, false);
        c.name = name;
        Strip(c);
        return c;
    }

    /// <summary>Re-parent +c+ into +parent+ at +sibling+ and destroy +holder+.</summary>
    public static void Place(GameObject c, GameObject holder, Transform parent, int sibling)
    {
        c.transform.SetParent(parent, false);
        c.transform.SetSiblingIndex(sibling);
        // The copy has already moved out, so the deferred Destroy takes only the empty holder.
        UnityEngine.Object.Destroy(holder);
    }

    /// <summary>Every game component that isn't the animation machinery comes off the clone, and its buttons lose their clicks and navigation.</summary>
    public static void Strip(GameObject g)
    {
        // Only behaviours from the game's own assembly are removed. Animation components stay so
        // the copy still animates with the panel.
        var gameAsm = typeof(PauseManager).Assembly;
        foreach (var c in g.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (c == null || c.GetType().Assembly != gameAsm || c is CodeStateAnimation || c is CodeAnimation || c is OrigoMeBro)
            {
                continue;
            }

            // This is immediate because the clone becomes active in the same frame once placed.
            UnityEngine.Object.DestroyImmediate(c);
        }

        foreach (var b in g.GetComponentsInChildren<Button>(true))
        {
            b.onClick = new Button.ButtonClickedEvent();
            b.navigation = new Navigation { mode = Navigation.Mode.None };
        }
    }
}

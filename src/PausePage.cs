using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MenuOverhaul;

/// <summary>
/// A menu page opened from the pause menu. Each page clones the game's Options panel and keeps
/// only its shell (its frame and back button), then puts an empty Content box in it for the
/// page's own contents. Register() the type in Plugin and the side-panel button, the page itself,
/// opening and closing are wired up for it.
/// It depends on the game: the clone is stripped of every game component that isn't a
/// CodeStateAnimation, CodeAnimation or OrigoMeBro, and the layout is found by child names
/// ("Options", "Grid", "Back"), so a change to the Options panel shows up here.
/// </summary>
public abstract class PausePage : MonoBehaviour
{
    private PauseManager pause;
    private CodeStateAnimation anim;
    private Button openButton;
    private Button back;

    /// <summary>Fill in Content with the page's own contents.</summary>
    protected abstract void Build();

    /// <summary>
    /// The registry is static and outlives scenes; live holds components that are destroyed with
    /// their scene, so InstallAll prunes it.
    /// </summary>
    private static readonly List<Entry> registered = new List<Entry>();

    private static readonly List<PausePage> live = new List<PausePage>();

    private sealed class Entry { public Type Type; public string Label; }

    public static void Register<T>(string label) where T : PausePage
    {
        // A second Register of the same type is ignored, and the first label stays.
        foreach (var e in registered)
        {
            if (e.Type == typeof(T))
            {
                return;
            }
        }

        registered.Add(new Entry { Type = typeof(T), Label = label });
    }

    /// <summary>The panel to build into.</summary>
    protected RectTransform Content { get; private set; }

    /// <summary>The panel's title, set to the page's label.</summary>
    protected TextMeshProUGUI Title { get; private set; }

    /// <summary>Custom text needs the game's font; it is taken off the first label of the cloned
    /// panel's rows at build time (or off the title).</summary>
    protected TMP_FontAsset Font { get; private set; }

    protected Color TextColour { get; private set; }

    public bool IsOpen { get; private set; }

    /// <summary>The page just opened - refresh its contents.</summary>
    protected virtual void Opened() { }

    /// <summary>Back was asked for while this page is open: return false to stay open, true to close.</summary>
    protected virtual bool OnBack() { return true; }

    /// <summary>Per frame while the page is open.</summary>
    protected virtual void Tick() { }

    /// <summary>A control that fires on whichever pad owns the pause; bot seats never count.</summary>
    protected static bool Pressed(InputControlType c)
    {
        foreach (var d in InputManager.Devices)
        {
            // Bot seats are recognised by type name alone.
            if (d == null || d.GetType().Name == "BotDevice")
            {
                continue;
            }

            if (!PauseLock.Owns(d))
            {
                continue;
            }

            var i = d.GetControl(c);
            if (i != null && i.WasPressed)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>The keyboard counterpart.</summary>
    protected static bool Key(KeyCode k)
    {
        return PauseLock.KeyboardOwns && Input.GetKeyDown(k);
    }

    protected TextMeshProUGUI NewText(string name, Transform parent, float size, TextAlignmentOptions align)
    {
        // The parent's layer makes it draw with the same camera as the menu.
        var g = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        g.transform.SetParent(parent, false);
        var label = g.AddComponent<TextMeshProUGUI>();
        if (Font != null)
        {
            label.font = Font;
        }

        label.fontSize = size;
        label.color = TextColour;
        label.alignment = align;
        label.enableWordWrapping = false;
        label.raycastTarget = false;
        label.richText = true;
        return label;
    }

    protected static void SetText(TMP_Text t, string s)
    {
        Texts.Set(t, s);
    }

    /// <summary>How tall the content area is.</summary>
    protected virtual float RoomHeight { get { return 560f; } }

    /// <summary>The page that is open right now, if any.</summary>
    internal static PausePage Showing
    {
        get
        {
            // The first open page is returned; Open refuses only a page that is already open, not
            // others.
            foreach (var p in live)
            {
                if (p != null && p.IsOpen)
                {
                    return p;
                }
            }

            return null;
        }
    }

    /// <summary>This page's button.</summary>
    internal GameObject OpenButton
    {
        get { return openButton == null ? null : openButton.gameObject; }
    }

    internal static void InstallAll(PauseManager pm)
    {
        live.RemoveAll(p => p == null);
        // Buttons are chained after the mods button, each new one after the last page that built.
        Transform after = ModPage.Current != null && ModPage.Current.ModsButton != null ? ModPage.Current.ModsButton.transform : null;
        foreach (var e in registered)
        {
            PausePage page = null;
            try
            {
                // Calling InstallAll again on the same PauseManager adds no second copy.
                if (pm.GetComponent(e.Type) != null)
                {
                    continue;
                }

                page = (PausePage)pm.gameObject.AddComponent(e.Type);
                page.pause = pm;
                page.openButton = PauseButtons.Add(pm, after, e.Type.Name, e.Label, page.Open);
                page.BuildPage(e.Label);
                page.Build();
                // Moved only on success, so a failed page leaves no gap in the chain.
                after = page.openButton.transform;
                live.Add(page);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Building the " + e.Label + " page failed: " + ex);
                if (page != null)
                {
                    if (page.openButton != null)
                    {
                        PauseButtons.Remove(pm, page.openButton.name);
                        Destroy(page.openButton.gameObject);
                    }

                    if (page.anim != null)
                    {
                        Destroy(page.anim.gameObject);
                    }

                    Destroy(page);
                }
            }
        }
    }

    private void BuildPage(string label)
    {
        var sourceObject = pause.optionsAnim.gameObject;
        var parent = sourceObject.transform.parent;
        GameObject holder;
        var page = PauseButtons.Copy(sourceObject, label.Replace(" ", "") + "Mask", out holder);
        anim = page.GetComponent<CodeStateAnimation>();
        // state1 true is the hidden state; Open sets it false.
        anim.state1 = true;

        var options = page.transform.Find("Options");
        var grid = options.Find("Grid");
        var titleT = options.Find("GameObject/Text");
        Title = titleT != null ? titleT.GetComponent<TextMeshProUGUI>() : null;
        if (Title != null)
        {
            SetText(Title, label.ToUpperInvariant());
        }

        var arrows = options.Find("Arrows");
        if (arrows != null)
        {
            arrows.gameObject.SetActive(false);
        }

        Transform back = null;
        var doomed = new List<Transform>();
        foreach (Transform t in grid)
        {
            // Rows are collected first and destroyed afterwards, so the transform isn't changed
            // while it is enumerated.
            if (t.name == "Back")
            {
                back = t;
            }
            else
            {
                // The font and colour come from the first row with a label, before the rows are
                // destroyed.
                if (Font == null)
                {
                    var rowLabel = t.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (rowLabel != null)
                    {
                        Font = rowLabel.font;
                        TextColour = rowLabel.color;
                    }
                }

                doomed.Add(t);
            }
        }

        if (back == null)
        {
            // Caught in InstallAll, which removes the half-built page.
            throw new Exception("options page layout changed");
        }

        foreach (var t in doomed)
        {
            // DestroyImmediate keeps the removed rows out of this frame's layout.
            DestroyImmediate(t.gameObject);
        }

        if (Font == null && Title != null)
        {
            Font = Title.font;
            TextColour = Title.color;
        }

        this.back = back.GetComponentInChildren<Button>(true);
        this.back.onClick.AddListener(() => pause.BackToPause());

        // This spacer, first in the grid, pushes Back down by RoomHeight; Content sits over the
        // space it frees.
        var roomObject = new GameObject("Room", typeof(RectTransform)) { layer = grid.gameObject.layer };
        roomObject.transform.SetParent(grid, false);
        roomObject.transform.SetSiblingIndex(0);
        var room = roomObject.AddComponent<LayoutElement>();
        room.minHeight = room.preferredHeight = RoomHeight;

        var content = new GameObject("Content", typeof(RectTransform));
        content.layer = options.gameObject.layer;
        Content = (RectTransform)content.transform;
        Content.SetParent(options, false);
        Content.anchorMin = Content.anchorMax = new Vector2(0.5f, 0.5f);
        Content.pivot = new Vector2(0.5f, 0.5f);
        Content.sizeDelta = new Vector2(1300f, 640f);
        Content.anchoredPosition = new Vector2(0f, 20f);

        // The panel is placed right after the game's Options panel.
        PauseButtons.Place(page, holder, parent, sourceObject.transform.GetSiblingIndex() + 1);
    }

    private void Open()
    {
        if (!PauseManager.isPaused || IsOpen)
        {
            return;
        }

        IsOpen = true;
        // With isInOptionsMenu set, a pad's pause press goes to BackToPause. Setting
        // pauseAnim.state1 hides the pause menu behind the page.
        pause.isInOptionsMenu = true;
        pause.sinceTransition = 0f;
        pause.pauseAnim.state1 = true;
        anim.state1 = false;
        // A throwing Opened is logged, but the page stays open.
        try
        {
            Opened();
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(GetType().Name + ".Opened: " + ex);
        }
    }

    /// <summary>True when the page should close; a subclass may answer false deliberately.</summary>
    internal bool Back()
    {
        // Defaults to true, so an OnBack that throws still closes the page.
        var close = true;
        try
        {
            close = OnBack();
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(GetType().Name + ".OnBack: " + ex);
        }

        if (close)
        {
            HideNow();
        }

        return close;
    }

    /// <summary>Just close the panel.</summary>
    internal void HideNow()
    {
        IsOpen = false;
        if (anim != null)
        {
            anim.state1 = true;
        }
    }

    /// <summary>Close every page.</summary>
    internal static void HideAll()
    {
        foreach (var p in live)
        {
            if (p != null)
            {
                p.HideNow();
            }
        }
    }

    private void Update()
    {
        if (!IsOpen)
        {
            return;
        }

        // If the game unpauses without going through Back, the page closes itself.
        if (!PauseManager.isPaused)
        {
            HideNow();
            return;
        }

        var es = EventSystem.current;
        // Selection is cleared every frame the page is open, so no selectable holds focus; the
        // page reads its input in Tick through Pressed and Key.
        if (es != null && es.currentSelectedGameObject != null)
        {
            es.SetSelectedGameObject(null);
        }

        try
        {
            Tick();
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(GetType().Name + ".Tick: " + ex);
            // A throwing Tick closes the page instead of logging every frame.
            HideNow();
        }
    }
}

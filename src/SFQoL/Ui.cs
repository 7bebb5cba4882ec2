/*
 * Supplies the look shared by the menu pieces: a font, a rounded box sprite, common colours and
 * builders for canvases, rects, boxes and labels. The font and sprite are found lazily in loaded
 * assets and cached in static fields, so every piece built later reuses them. MakeCanvas creates a
 * persistent canvas on the MENU layer, and Attach has to be called again on later frames to move
 * it onto the pause camera while that camera is on and back to an overlay when it is off. Rect
 * gives each child its parent's layer, so Box and Text pieces follow the canvas onto that camera.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SFQoL
{
    // look and layout shared by every menu piece: one font, one set of shapes,
    // and one canvas on top of the pause screen
    internal static class Ui
    {
        // Colours common to every piece.
        public static readonly Color Panel = new Color(0.176f, 0.176f, 0.176f);
        public static readonly Color Strip = new Color(0.147f, 0.147f, 0.147f);
        public static readonly Color Item = new Color(0.265f, 0.265f, 0.265f);
        public static readonly Color Grey = new Color(0.6f, 0.6f, 0.6f);

        private static TMP_FontAsset font;
        private static Sprite box;
        private static bool boxSearched;

        public static TMP_FontAsset Font
        {
            get
            {
                // Unlike BoxSprite, this has no searched flag, so while no font is found the
                // lookup runs again on every read.
                if (font == null)
                {
                    var gm = GameManager.Instance;
                    // The game's win text comes first; a font asset whose name starts with "Anton"
                    // is the fallback.
                    if (gm != null && gm.winText != null) font = gm.winText.font;
                    if (font == null)
                    {
                        foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                            if (f.name.StartsWith("Anton")) { font = f; break; }
                    }
                }
                return font;
            }
        }

        public static Sprite BoxSprite
        {
            get
            {
                // Searched at most once; if no sprite named "box" is loaded then, rounded boxes
                // stay plain for the rest of the session.
                if (box == null && !boxSearched)
                {
                    boxSearched = true;
                    foreach (var s in Resources.FindObjectsOfTypeAll<Sprite>())
                        if (s.name == "box") { box = s; break; }
                }
                return box;
            }
        }

        private static Camera menuCam;
        private static float menuCamSearchAt;

        public static int MenuLayer
        {
            get
            {
                // NameToLayer returns -1 when no layer has that name, and then layer 31 is used
                // instead.
                int l = LayerMask.NameToLayer("MENU");
                return l >= 0 ? l : 31;
            }
        }

        // Draws the canvas through the pause camera (Camera_Pause, which
        // renders the MENU layer) while that camera is on, and as a
        // screen-space overlay otherwise.
        public static void Attach(Canvas c)
        {
            if (c == null) return;
            // A camera that was found but is now disabled counts as missing, so a fresh search can
            // pick up another one.
            if (menuCam == null || !menuCam.isActiveAndEnabled)
            {
                // At most one search a second.
                if (Time.unscaledTime >= menuCamSearchAt)
                {
                    // menuCamSearchAt starts at 0, so the first call always searches; after that a
                    // failed search is not repeated for one second of unscaled time.
                    menuCamSearchAt = Time.unscaledTime + 1f;
                    menuCam = null;
                    foreach (var cam in Camera.allCameras)
                    {
                        // The camera's culling mask must contain the MENU layer, because the
                        // canvas and its children sit on that layer and would not be drawn
                        // otherwise.
                        if (cam.name == "Camera_Pause" && (cam.cullingMask & (1 << MenuLayer)) != 0)
                        {
                            menuCam = cam;
                            break;
                        }
                    }
                }
            }
            if (menuCam != null && menuCam.isActiveAndEnabled)
            {
                // Settings are written only when they differ, so a canvas that is already set up
                // is left alone on every later call.
                if (c.renderMode != RenderMode.ScreenSpaceCamera || c.worldCamera != menuCam)
                {
                    c.renderMode = RenderMode.ScreenSpaceCamera;
                    c.worldCamera = menuCam;
                    c.planeDistance = 1f;
                }
            }
            else if (c.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                c.renderMode = RenderMode.ScreenSpaceOverlay;
            }
        }

        // An overlay canvas on the pause camera's layer, resolution independent.
        public static Canvas MakeCanvas(string name, int order)
        {
            var go = new GameObject(name)
            {
                layer = MenuLayer
            };
            // The canvas survives scene loads, so one canvas serves every scene.
            Object.DontDestroyOnLoad(go);
            var c = go.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = order;
            // Attach runs at once, so the canvas uses the pause camera right away if it is already
            // on.
            Attach(c);
            var s = go.AddComponent<CanvasScaler>();
            s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // With a 1920x1080 reference and a match of 0.5, width and height count equally, so
            // sizes given in pixels scale with the screen.
            s.referenceResolution = new Vector2(1920f, 1080f);
            s.matchWidthOrHeight = 0.5f;
            return c;
        }

        // an empty rect child, anchored and pivoted at the centre
        public static RectTransform Rect(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform))
            {
                layer = parent.gameObject.layer
            };
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            return rt;
        }

        public static Image Box(Transform parent, string name, Color color,
            Vector2 pos, Vector2 size, bool rounded = false)
        {
            var rt = Rect(parent, name);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            var img = rt.gameObject.AddComponent<Image>();
            img.color = color;
            // Not a raycast target, so the plate never catches clicks meant for buttons under or
            // over it.
            img.raycastTarget = false;
            if (rounded && BoxSprite != null)
            {
                // sliced, so the corners never stretch however big the plate gets
                img.sprite = BoxSprite;
                // Slicing needs a border on the sprite; a sprite without one stays Simple and
                // stretches as a whole.
                if (BoxSprite.border.sqrMagnitude > 0f) img.type = Image.Type.Sliced;
            }
            return img;
        }

        public static void Fill(RectTransform rt, float inset)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // Stretches to the parent with an even margin: an inset of 10 leaves 10 units free on
            // each side.
            rt.offsetMin = new Vector2(inset, inset);
            rt.offsetMax = new Vector2(-inset, -inset);
        }

        // a label in the game's font: no wrapping, rich text, no raycasts
        public static TextMeshProUGUI Text(Transform parent, string name, string text,
            float size, Color color, TextAlignmentOptions align)
        {
            var tmp = Rect(parent, name).gameObject.AddComponent<TextMeshProUGUI>();
            if (Font != null) tmp.font = Font;
            tmp.fontSize = size;
            tmp.color = color;
            tmp.alignment = align;
            // Rich text is on so that strings built by Colored show their colours.
            tmp.enableWordWrapping = false;
            tmp.richText = true;
            tmp.raycastTarget = false;
            tmp.text = text;
            return tmp;
        }

        // the colour a player picked back at character select
        public static Color PlayerColor(Controller c)
        {
            if (c != null)
            {
                var body = c.GetComponentInChildren<SpriteRenderer>();
                var tint = body != null ? body.GetComponent<SetColorWhenDamaged>() : null;
                // If the body sprite has no tint component, any child is searched, inactive ones
                // included.
                if (tint == null) tint = c.GetComponentInChildren<SetColorWhenDamaged>(true);
                // A start colour with zero alpha counts as unset, and the handler's swatch is used
                // instead.
                if (tint != null && tint.startColor.a > 0f)
                {
                    var col = tint.startColor;
                    // Alpha is forced to 1 so the colour is always opaque.
                    col.a = 1f;
                    return col;
                }
                // else the handler's swatch for that player id
                var ch = ControllerHandler.Instance;
                // The index is checked against the swatch array, so an out-of-range player id
                // falls through to white.
                if (ch != null && ch.colors != null
                    && c.playerID >= 0 && c.playerID < ch.colors.Length && ch.colors[c.playerID] != null)
                    return ch.colors[c.playerID].color;
            }
            return Color.white;
        }

        // the colour a controller slot wears, off the handler's own swatches
        public static Color SlotColor(int id)
        {
            var ch = ControllerHandler.Instance;
            if (ch != null && ch.colors != null
                && id >= 0 && id < ch.colors.Length && ch.colors[id] != null)
            {
                var col = ch.colors[id].color;
                col.a = 1f;
                return col;
            }
            return Color.white;
        }

        public static string Hex(Color c)
        {
            // Each channel is clamped and then truncated: r = 0.5 gives 127.5, truncated to 127,
            // which is "7F". Alpha is dropped, so the result is always "#RRGGBB".
            return "#" + ((int)(Mathf.Clamp01(c.r) * 255f)).ToString("X2")
                       + ((int)(Mathf.Clamp01(c.g) * 255f)).ToString("X2")
                       + ((int)(Mathf.Clamp01(c.b) * 255f)).ToString("X2");
        }

        public static string Colored(string text, Color c)
        {
            return "<color=" + Hex(c) + ">" + text + "</color>";
        }

        public static Color WithAlpha(Color c, float a)
        {
            // Color is a struct, so only the copy passed in is changed and the caller's value
            // stays as it was.
            c.a = a;
            return c;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

namespace MenuOverhaul
{
    /// <summary>A small 3D scene in the corner of the menu, showing whatever object the mouse
    /// is over.
    ///
    /// It lives in its own empty part of the world, copies what the hovered object draws
    /// rather than the object itself (so the real thing isn't moved or disabled), and is
    /// drawn to a texture by its own camera.</summary>
    internal sealed class ModelView : MonoBehaviour
    {
        public bool Running = true;

        // How fast it turns, and how far it bobs.
        const float SpinSpeed = 55f;
        const float BobHeight = 0.05f;
        const float BobSpeed = 1.7f;

        const float Border = 6f;   // px, the dark margin around the picture

        const float GunAt = 0.62f;
        const float GroundAt = 0.32f; // height of the floor, of the frame
        const float ConeTop = 1.175f; // where, up the frame, the light stops being
        const float Margin = 0.01f;

        const int BackW = 200, BackH = 100;   // a 2:1 picture, so the light is a circle in it
        const int FloorW = 128, FloorH = 24;
        static readonly Vector3 RigPosition = new Vector3(0f, -6000f, 0f);
        static readonly Color BackColour = new Color(0.184f, 0.184f, 0.184f);
        static readonly Color FloorColour = new Color(0.145f, 0.145f, 0.145f);
        static readonly Color LightColour = new Color(1.0f, 0.93f, 0.78f);

        RawImage image;
        RenderTexture texture;
        Camera cam;
        Light lamp;
        GameObject rig;
        Transform spin, model, floor, back;
        // Everything made here, destroyed with the view
        readonly List<Object> made = new List<Object>();
        Texture2D backTex, floorTex;

        GameObject source;
        Bounds modelBounds;
        float size = 1f;
        float coneWidth = 0.85f;            // of the frame, between its outside edges
        float paintedCone = -1f;            // what the wall is currently painted for
        float paintedAt = -1f;              // so one drag across the options isn't a repaint each
        bool wasRunning;
        static readonly Vector3[] corners = new Vector3[4];

        // What the wall is currently painted for — the rect it was painted against and
        // the vignette it was painted with — for NeedsPaint to ask "is the picture still right".
        Rect paintedRect;
        bool paintedOn;
        VignetteModel.Settings paintedSettings;
        int paintedW, paintedH;

        static int layer = -1;

        /// <summary>A free layer for the preview scene, never the game's "MENU" layer.</summary>
        static int Layer
        {
            get
            {
                if (layer >= 0) return layer;
                int menu = LayerMask.NameToLayer("MENU");
                // User layers are 8–31. The highest unnamed one that isn't "MENU" is taken and
                // kept for every view.
                for (int i = 31; i >= 8; i--)
                {
                    if (i == menu) continue;
                    if (string.IsNullOrEmpty(LayerMask.LayerToName(i))) { layer = i; break; }
                }
                // Don't leave it unset: anything that then uses a -1 layer mask renders
                // nothing, silently.
                if (layer < 0) layer = 30;
                return layer;
            }
        }

        /// <summary>Width over height of the render texture.</summary>
        float Aspect
        {
            get
            {
                if (texture.height <= 0) return 1f;
                return (float)texture.width / texture.height;
            }
        }

        /// <summary>Builds the picture inside the frame, and the rig it is rendered from.</summary>
        public void Init(RectTransform frame)
        {
            Rect rect = frame.rect;
            // The texture is twice the inset frame, clamped to 64–2048, so a 212×112 frame gives
            // 400×200.
            int w = Mathf.Clamp(Mathf.RoundToInt((rect.width - Border * 2f) * 2f), 64, 2048);
            int h = Mathf.Clamp(Mathf.RoundToInt((rect.height - Border * 2f) * 2f), 64, 2048);

            texture = new RenderTexture(w, h, 16, RenderTextureFormat.ARGB32)
            {
                name = "MenuOverhaul preview",
                antiAliasing = 4,
            };
            texture.Create();

            // The picture, inset by the border, as a child of the frame so it is hidden and
            // shown with it.
            GameObject mask = new GameObject("Model", typeof(RectTransform));
            mask.layer = frame.gameObject.layer;
            mask.transform.SetParent(frame, false);
            RectTransform maskRect = (RectTransform)mask.transform;
            maskRect.anchorMin = Vector2.zero;
            maskRect.anchorMax = Vector2.one;
            maskRect.offsetMin = new Vector2(Border, Border);
            maskRect.offsetMax = new Vector2(-Border, -Border);

            image = mask.AddComponent<RawImage>();
            image.raycastTarget = false;
            image.texture = texture;
            image.enabled = false;  // nothing to show until something is hovered

            rig = new GameObject("MenuOverhaul.ModelRig");
            rig.transform.position = RigPosition;

            spin = new GameObject("Spin").transform;
            spin.SetParent(rig.transform, false);

            // An orthographic camera that renders only the rig's layer into the texture.
            cam = new GameObject("Camera").AddComponent<Camera>();
            cam.transform.SetParent(rig.transform, false);
            // LateUpdate turns the camera and the light on only while a model is shown.
            cam.enabled = false;
            cam.orthographic = true;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = BackColour;
            cam.cullingMask = 1 << Layer;
            cam.targetTexture = texture;
            cam.useOcclusionCulling = false;

            GameObject lightGo = new GameObject("Light");
            lightGo.transform.SetParent(rig.transform, false);
            lightGo.transform.rotation = Quaternion.Euler(30f, 60f, 0f);
            Light l = lightGo.AddComponent<Light>();
            l.type = LightType.Directional;
            l.cullingMask = 1 << Layer;
            l.intensity = 1.0f;
            l.enabled = false;
            lamp = l;

            // The backdrop and the floor are textured quads, painted by Paint.
            backTex = NewTexture(BackW, BackH, "MenuOverhaul preview background");
            back = Flat("Background", backTex);

            floorTex = NewTexture(FloorW, FloorH, "MenuOverhaul preview floor");
            floor = Flat("Floor", floorTex);

            // The quads are painted now so they are never blank; NeedsPaint catches the frame's
            // later screen position.
            Paint();
        }

        Transform Flat(string name, Texture2D tex)
        {
            // The texture and sprite go in made for OnDestroy; the GameObject goes with the rig.
            made.Add(tex);

            Sprite sprite = Sprite.Create(tex,
                new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), tex.height);   // the texture's height is one local unit
            made.Add(sprite);

            GameObject go = new GameObject(name) { layer = Layer };
            go.transform.SetParent(rig.transform, false);
            // Face the camera, which looks along the rig's x axis.
            go.transform.localRotation = Quaternion.LookRotation(Vector3.right, Vector3.up);
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            return go.transform;
        }

        public void Show(GameObject src)
        {
            // Same hover, same picture: don't tear it down and copy it all again.
            if (src == source && (model != null || src == null)) return;

            source = src;
            Respawn();
        }

        void Respawn()
        {
            if (model != null) Destroy(model.gameObject);
            model = null;
            if (source != null && Running) model = Copy(source);
            image.enabled = model != null;
            if (model == null) return;

            Measure();
            Frame();
        }

        /// <summary>Copies what the object draws, not the object.</summary>
        Transform Copy(GameObject src)
        {
            GameObject copy = new GameObject("Copy");
            Transform holder = copy.transform;
            holder.SetParent(spin, false);

            Matrix4x4 toSrc = src.transform.worldToLocalMatrix;
            int n = 0;
            foreach (Renderer r in src.GetComponentsInChildren<Renderer>(true))
            {
                // The walk stops at the source, so the source's own active state is never checked.
                // Renderers are gathered including inactive ones, which makes this test decide.
                if (!r.enabled || Hidden(r.transform, src.transform)) continue;
                MeshRenderer mr = r as MeshRenderer;
                SpriteRenderer sr = r as SpriteRenderer;
                MeshFilter mf = mr != null ? r.GetComponent<MeshFilter>() : null;
                // Only mesh renderers with a mesh and sprite renderers with a sprite are copied;
                // every other kind is skipped.
                if (mf == null || mf.sharedMesh == null) { if (sr == null || sr.sprite == null) continue; }

                GameObject child = new GameObject(r.name) { layer = Layer };
                child.transform.SetParent(holder, false);

                // Relative to the source itself, whatever rigs it sits under.
                Matrix4x4 m = toSrc * r.transform.localToWorldMatrix;
                child.transform.localPosition = m.GetColumn(3);
                Vector3 fwd = m.GetColumn(2), up = m.GetColumn(1);
                // A zero axis can't give a rotation, so an axis scaled to nothing leaves the
                // rotation at identity.
                if (fwd.sqrMagnitude > 1e-8f && up.sqrMagnitude > 1e-8f)
                    child.transform.localRotation = Quaternion.LookRotation(fwd, up);
                child.transform.localScale = new Vector3(
                    ((Vector3)m.GetColumn(0)).magnitude, up.magnitude, fwd.magnitude);

                if (mf != null && mf.sharedMesh != null)
                {
                    child.AddComponent<MeshFilter>().sharedMesh = mf.sharedMesh;
                    MeshRenderer copyRenderer = child.AddComponent<MeshRenderer>();
                    copyRenderer.sharedMaterials = r.sharedMaterials;
                    copyRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    copyRenderer.receiveShadows = false;
                }
                else
                {
                    SpriteRenderer copySprite = child.AddComponent<SpriteRenderer>();
                    copySprite.sprite = sr.sprite;
                    copySprite.color = sr.color;
                    copySprite.flipX = sr.flipX;
                    copySprite.flipY = sr.flipY;
                    copySprite.sharedMaterial = sr.sharedMaterial;
                }
                n++;
            }
            // With nothing drawable there is no copy, so Respawn leaves the image hidden.
            if (n == 0) { Destroy(holder.gameObject); return null; }
            return holder;
        }

        static bool Hidden(Transform t, Transform src)
        {
            while (t != null && t != src)
            {
                if (!t.gameObject.activeSelf) return true;
                t = t.parent;
            }
            return false;
        }

        /// <summary>Centres the copy on the rig and remembers its size.</summary>
        void Measure()
        {
            // Renderer bounds are world-axis boxes, so spin and bob are reset before measuring or
            // the size would change with the current angle.
            spin.localRotation = Quaternion.identity;
            spin.localPosition = Vector3.zero;
            model.localPosition = Vector3.zero;

            Bounds bounds = default(Bounds); bool any = false;
            foreach (Renderer r in model.GetComponentsInChildren<Renderer>())
            {
                if (!any) { bounds = r.bounds; any = true; } else bounds.Encapsulate(r.bounds);
            }
            if (!any) return;

            // The rig is never rotated, so this subtracts the bounds centre in rig space and puts
            // the copy's centre on the spin axis.
            model.localPosition -= rig.transform.InverseTransformPoint(bounds.center);

            modelBounds = new Bounds(Vector3.zero, bounds.size);
        }

        void Frame()
        {
            Vector3 e = modelBounds.extents;
            float radius = Mathf.Sqrt(e.x * e.x + e.z * e.z);  // around the axis it spins on
            float height = e.y;
            // Floored at Margin so the far plane (40·size) stays beyond the near plane (Margin).
            size = Mathf.Max(radius, height, Margin);

            float aspect = Aspect;

            // Big enough that the model fits both in height and, as it turns, in width.
            float scale = Mathf.Max(height * 1.1f / 0.36f, radius / (0.45f * aspect), 0.35f);
            // The view spans eye ± scale, so a ground of -0.6·scale with the eye 0.36·scale above
            // it puts the floor line at 0.32 of the frame height and the model's centre (the rig
            // origin) at 0.62.
            float ground = -0.6f * scale;
            float eye = ground + 0.36f * scale;
            float halfWidth = scale * aspect;

            cam.orthographicSize = scale;
            // The camera sits 20·size back along -x, so the floor and backdrop are 22 and 25 sizes
            // in front of it. That is inside the 40·size far plane, and in that order the floor
            // hides the backdrop below the ground.
            cam.transform.localPosition = new Vector3(-size * 20f, eye, 0);
            cam.transform.localRotation = Quaternion.LookRotation(Vector3.right, Vector3.up);
            cam.nearClipPlane = Margin;
            cam.farClipPlane = size * 40f;

            // The backdrop spans the whole view, a little over.
            float wide = 2f * halfWidth * 1.02f;
            back.localPosition = new Vector3(size * 5f, eye, 0);
            // Sprites are one unit per texture height, so the 200×100 backdrop is 2 by 1 units and
            // the 128×24 floor about 5.33 by 1. Halving the one and multiplying the other by
            // 0.1875 brings both to exactly wide.
            back.localScale = new Vector3(wide * 0.5f, 2f * scale * 1.02f, 1f);
            // The floor, from the bottom of the view up to the ground.
            float bottom = eye - scale * 1.02f;
            floor.localPosition = new Vector3(size * 2f, (bottom + ground) * 0.5f, 0);
            floor.localScale = new Vector3(wide * 0.1875f, ground - bottom, 1f);

            // The light's width, of the frame: wide enough for the model, never below .85.
            coneWidth = Mathf.Max(radius * 3f / (2f * halfWidth), 0.85f);

            if (Mathf.Abs(coneWidth - paintedCone) > 0.005f) Paint();
        }

        void LateUpdate()
        {
            // wasRunning starts false, so the first LateUpdate counts as a start and copies any
            // source shown before it.
            if (Running != wasRunning)
            {
                wasRunning = Running;
                if (!Running)
                {
                    // Stopped: clear the model rather than leave the last one spinning in
                    // the frame.
                    if (model != null) Destroy(model.gameObject);
                    model = null;
                    image.enabled = false;
                }
                else if (source != null && model == null)
                {
                    Respawn();
                }
            }

            // isActiveAndEnabled is false while the frame is hidden, so the camera and light stop
            // with it.
            bool shown = Running && model != null && image != null && image.isActiveAndEnabled;
            if (cam.enabled != shown) cam.enabled = shown;
            if (lamp != null && lamp.enabled != shown) lamp.enabled = shown;
            if (!shown) return;

            float t = Time.unscaledTime;

            // Repaint the backdrop when the frame or the menu's vignette has moved, but not
            // more often than RepaintAfter.
            if (t - paintedAt > RepaintAfter && NeedsPaint()) Paint();

            // The wrap keeps the angle small as time grows. At 55°/s a turn takes 6.5 s, and the
            // bob, 5% of size, repeats every 3.7 s.
            spin.localRotation = Quaternion.Euler(0f, (t * SpinSpeed) % 360f, 0f);
            spin.localPosition = new Vector3(0f, Mathf.Sin(t * BobSpeed) * size * BobHeight, 0f);
        }

        void OnDestroy()
        {
            if (rig != null) Destroy(rig);
            if (texture != null) { texture.Release(); Destroy(texture); }
            foreach (Object o in made) if (o != null) Destroy(o);
            made.Clear();
        }

        // ---- the backdrop ----------------

        static Texture2D NewTexture(int w, int h, string name)
        {
            return new Texture2D(w, h, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, name = name };
        }

        static Texture2D Done(Texture2D tex, Color[] px)
        {
            tex.SetPixels(px);
            tex.Apply();
            return tex;
        }

        /// <summary>How often, at most, LateUpdate checks whether to repaint.</summary>
        const float RepaintAfter = 0.12f;

        static float Smooth(float e0, float e1, float x)
        {
            float t = Mathf.Clamp01((x - e0) / (e1 - e0));
            return t * t * (3f - 2f * t);
        }

        /// <summary>Paints the backdrop and the floor, lit by the cone and with the menu's
        /// vignette divided back out, so the picture shows at its own colours.</summary>
        void Paint()
        {
            Rect onScreen = FrameOnScreen();
            VignetteModel.Settings v; bool vignette = MenuVignette(out v);

            paintedRect = onScreen;
            paintedOn = vignette;
            paintedSettings = v;
            paintedW = Screen.width;
            paintedH = Screen.height;
            paintedCone = coneWidth;
            paintedAt = Time.unscaledTime;

            // This is the screen's aspect, used for a rounded vignette; 16:9 is used when the
            // height is zero.
            float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 16f / 9f;

            Color[] px = new Color[BackW * BackH];
            for (int y = 0; y < BackH; y++)
            {
                // Pixel centres spread over -Margin..1+Margin to match the backdrop's overscan;
                // row 0 sits at fy ≈ -0.005.
                float fy = -Margin + (1 + 2 * Margin) * (y + 0.5f) / BackH;
                for (int x = 0; x < BackW; x++)
                {
                    float fx = -Margin + (1 + 2 * Margin) * (x + 0.5f) / BackW;
                    Color c = Color.Lerp(BackColour, LightColour, Light(fx, fy, coneWidth));
                    px[y * BackW + x] = Undo(c, onScreen, fx, fy, vignette, v, aspect);
                }
            }
            Done(backTex, px);

            px = new Color[FloorW * FloorH];
            for (int y = 0; y < FloorH; y++)
            {
                // Floor rows run from just below the view to the floor line, the span the floor
                // quad covers.
                float fy = Mathf.Lerp(-Margin, GroundAt, (y + 0.5f) / FloorH);
                for (int x = 0; x < FloorW; x++)
                {
                    float fx = -Margin + (1 + 2 * Margin) * (x + 0.5f) / FloorW;
                    px[y * FloorW + x] = Undo(FloorColour, onScreen, fx, fy, vignette, v, aspect);
                }
            }
            Done(floorTex, px);
        }

        /// <summary>Whether what was painted is still what the composition says.</summary>
        bool NeedsPaint()
        {
            Rect r = FrameOnScreen();
            VignetteModel.Settings v; bool on = MenuVignette(out v);
            const float e = 0.002f;
            // The tolerance is in fractions of the screen: 0.002 of 1920 pixels is about 4 pixels.
            return Mathf.Abs(r.xMin - paintedRect.xMin) > e || Mathf.Abs(r.yMin - paintedRect.yMin) > e
                || Mathf.Abs(r.width - paintedRect.width) > e || Mathf.Abs(r.height - paintedRect.height) > e
                || !SameVignette(on, v);
        }

        bool SameVignette(bool on, VignetteModel.Settings v)
        {
            if (on != paintedOn) return false;
            if (!on) return true;
            VignetteModel.Settings p = paintedSettings;
            return v.intensity == p.intensity && v.smoothness == p.smoothness
                && v.roundness == p.roundness && v.rounded == p.rounded
                && v.center == p.center && v.color == p.color && v.mode == p.mode
                && Screen.width == paintedW && Screen.height == paintedH;
        }

        /// <summary>Where on screen the picture is being shown, in fractions of the
        /// screen.</summary>
        Rect FrameOnScreen()
        {
            if (image == null || Screen.width <= 0 || Screen.height <= 0) return new Rect(0f, 0f, 1f, 1f);
            image.rectTransform.GetWorldCorners(corners);
            Canvas canvas = image.canvas != null ? image.canvas.rootCanvas : null;
            // An overlay canvas maps to the screen without a camera.
            Camera cameraFor = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null : canvas.worldCamera;
            // World corners run clockwise from bottom-left, so 0 and 2 are the min and max.
            Vector2 a = RectTransformUtility.WorldToScreenPoint(cameraFor, corners[0]);
            Vector2 b = RectTransformUtility.WorldToScreenPoint(cameraFor, corners[2]);
            // Screen space is y-up from the bottom left; give the rect as its min and max
            // corners in that same y-up convention.
            return Rect.MinMaxRect(a.x / Screen.width, a.y / Screen.height, b.x / Screen.width, b.y / Screen.height);
        }

        /// <summary>How lit the backdrop is at (fx, fy), both fractions of the frame, y up;
        /// width is the cone's, of the frame.</summary>
        static float Light(float fx, float fy, float width)
        {
            // t runs from 0 at ConeTop to 1 at the floor line. Rows below it (t > 1) get no light;
            // the floor quad is drawn in front of them.
            float t = (ConeTop - fy) / (ConeTop - GroundAt);
            if (t > 1f) return 0f;
            float ft = Mathf.Abs(fx - 0.5f) * 2f / width;
            float bright = Mathf.Lerp(0.2f, 1f, t);
            float fade = Mathf.Lerp(0.42f, 0.1f, Mathf.Pow(Mathf.Max(t, 0f), 0.7f));
            // The cone's soft edge runs from 0.45·bright to bright of its half-width. bright grows
            // from 0.2 toward 1 at the floor, so the light widens downward. In the centre column
            // the result is about 0.33 at the top edge and 0.1 at the floor line.
            float cone = 1f - Smooth(bright * 0.45f, bright, ft);
            // Plus a soft radial glow.
            float falloff = Mathf.Exp(-(ft * ft / BobHeight + t * t / Margin)) * 0.35f;
            return Mathf.Clamp01(cone * fade + falloff);
        }

        /// <summary>The menu's vignette, if it has a classic one that is on.</summary>
        static bool MenuVignette(out VignetteModel.Settings v)
        {
            // v is set first so it is assigned even when this returns false.
            v = new VignetteModel.Settings();
            PostProcessingProfile p = Graphics.Menu;
            if (p == null || !p.vignette.enabled) return false;
            v = p.vignette.settings;
            return v.mode == VignetteModel.Mode.Classic && v.intensity > 0f;
        }

        /// <summary>Divides the menu vignette's darkening at this pixel of the backdrop back
        /// out, in linear space.</summary>
        static Color Undo(Color c, Rect onScreen, float fx, float fy, bool vignette, VignetteModel.Settings v, float aspect)
        {
            c.a = 1f;
            if (!vignette) return c;
            Vector2 uv = new Vector2(Mathf.Lerp(onScreen.xMin, onScreen.xMax, fx),
                                     Mathf.Lerp(onScreen.yMin, onScreen.yMax, fy));
            float mask = VignetteFactor(v, uv, aspect);
            Color shadow = v.color;
            // The vignette blends toward its colour by 1 - mask, and dividing by that blend
            // restores the colour. The divisor is floored at 0.25, so a pixel brightens at most
            // fourfold in linear, and ToGamma clips anything above 1.
            c.r = ToGamma(ToLinear(c.r) / Mathf.Max(Mathf.Lerp(shadow.r, 1f, mask), 1f / 4f));
            c.g = ToGamma(ToLinear(c.g) / Mathf.Max(Mathf.Lerp(shadow.g, 1f, mask), 1f / 4f));
            c.b = ToGamma(ToLinear(c.b) / Mathf.Max(Mathf.Lerp(shadow.b, 1f, mask), 1f / 4f));
            return c;
        }

        /// <summary>The vignette's factor at uv on screen: 1 at its centre, lower toward the
        /// edges.</summary>
        static float VignetteFactor(VignetteModel.Settings v, Vector2 uv, float aspect)
        {
            float dx = Mathf.Abs(uv.x - v.center.x) * v.intensity * 3f;
            float dy = Mathf.Abs(uv.y - v.center.y) * v.intensity * 3f;
            // Scaling x by the screen aspect makes a rounded vignette round on screen rather than
            // in uv.
            if (v.rounded) dx *= aspect;
            // A roundness of 0 gives an exponent of 6 and a squarer shape; a roundness of 1 gives
            // 1.
            float exp = (1f - v.roundness) * 6f + v.roundness;
            dx = Mathf.Pow(dx, exp);
            dy = Mathf.Pow(dy, exp);
            // With intensity 0.45, roundness 1, smoothness 0.2, not rounded and 0.5 off centre in
            // x: dx = 0.675, and the factor is 1 - 0.456 = 0.54.
            return Mathf.Pow(Mathf.Clamp01(1f - (dx * dx + dy * dy)), v.smoothness * 5f);
        }

        /// <summary>A polynomial sRGB-to-linear curve, and its inverse by Newton steps.</summary>
        static float ToLinear(float s)
        {
            // ToLinear(1) = 0.3053 + 0.6822 + 0.0125 = 1, so white stays white; ToLinear(0.5) ≈
            // 0.215.
            return s * (s * (s * 0.30530602f + 0.6821711f) + 0.012522878f);
        }

        static float ToGamma(float l)
        {
            if (l <= 0f) return 0f;
            // The guess comes from the standard sRGB encoding and is then refined by Newton steps
            // on the cubic above.
            float s = Mathf.Max(1.055f * Mathf.Pow(l, 1f / 2.4f) - 0.055f, 0f);
            for (int i = 0; i < 3; i++)
            {
                // This is ToLinear's derivative, at least 0.0125 for s ≥ 0, so the step doesn't
                // divide by zero there.
                float e = s * (s * 0.91591805f + 1.3643422f) + 0.012522878f;
                s -= (ToLinear(s) - l) / e;
            }
            return Mathf.Clamp01(s);
        }
    }
}

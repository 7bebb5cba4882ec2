// Stand-in for Unity's rendering objects (not Unity's code): cameras, lights, renderers, meshes, sprites, textures, materials, Canvas and CanvasGroup as plain data.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine;

public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
public enum LightType { Spot, Directional, Point, Area }
public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11 }
public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
public enum FilterMode { Point, Bilinear, Trilinear }
public enum SpriteMeshType { FullRect, Tight }

public sealed class Camera : Behaviour
{
    public static Camera main { get { foreach (var c in allCameras) if (c.CompareTag("MainCamera")) return c; return null; } }
    public static Camera[] allCameras
    {
        get { var l = new List<Camera>(); foreach (var o in Engine.Live()) if (o is Camera c && c.isActiveAndEnabled) l.Add(c); return l.ToArray(); }
    }
    public static int allCamerasCount => allCameras.Length;

    public int cullingMask { get; set; } = -1;
    public bool orthographic { get; set; }
    public float orthographicSize { get; set; } = 5f;
    public float fieldOfView { get; set; } = 60f;
    public float nearClipPlane { get; set; } = 0.3f;
    public float farClipPlane { get; set; } = 1000f;
    public float depth { get; set; }
    public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
    public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
    public RenderTexture targetTexture { get; set; }
    public bool useOcclusionCulling { get; set; } = true;
    public float aspect => targetTexture != null ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height;

}

public sealed class Light : Behaviour
{
    public LightType type { get; set; } = LightType.Point;
    public Color color { get; set; } = Color.white;
    public float intensity { get; set; } = 1f;
    public float range { get; set; } = 10f;
    public float spotAngle { get; set; } = 30f;
    public int cullingMask { get; set; } = -1;
}

public class Renderer : Component
{
    Material[] m_Materials = new Material[0];
    public bool enabled { get; set; } = true;
    public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => m_Materials = new[] { value }; }
    public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
    /// <summary>
    /// material and materials hand back and replace the shared material itself; Unity's material
    /// getter gives the renderer its own copy on first use, so changes made through it here reach
    /// every renderer sharing that material.
    /// </summary>
    public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
    public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    public bool receiveShadows { get; set; } = true;
    public int sortingOrder { get; set; }
    public string sortingLayerName { get; set; } = "Default";
    /// <summary>
    /// Fixed at false; in Unity it is true while any camera renders the object.
    /// </summary>
    public bool isVisible => false;
    internal virtual Bounds LocalBounds => default;

    // The local bounds' eight corners through the world matrix.
    public Bounds bounds
    {
        get
        {
            var lb = LocalBounds;
            var m = transform.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
    }
}

public class MeshRenderer : Renderer
{
    internal override Bounds LocalBounds { get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : default; } }
}

public sealed class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
    public bool flipX { get; set; }
    public bool flipY { get; set; }
    internal override Bounds LocalBounds => sprite != null ? sprite.bounds : default;
}

public sealed class MeshFilter : Component
{
    public Mesh sharedMesh { get; set; }
    public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
}

public sealed class Mesh : Object
{
    public Bounds bounds { get; set; }
}

public sealed class Sprite : Object
{
    internal Sprite() { }
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }
    public float pixelsPerUnit { get; private set; }
    public Vector4 border { get; private set; }
    public Bounds bounds => new Bounds((rect.size * 0.5f - pivot) / pixelsPerUnit, rect.size / pixelsPerUnit);

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
    /// <summary>
    /// extrude and meshType are ignored here, since no sprite mesh is built, unlike Unity.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        => new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit, border = border };
}

public class Texture : Object
{
    protected int m_Width, m_Height;
    public virtual int width { get => m_Width; set => m_Width = value; }
    public virtual int height { get => m_Height; set => m_Height = value; }
    public TextureWrapMode wrapMode { get; set; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
}

public sealed class Texture2D : Texture
{
    Color[] m_Pixels;
    public TextureFormat format { get; }
    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
    {
        m_Width = width; m_Height = height; format = textureFormat;
        m_Pixels = new Color[width * height];
    }
    int Index(int x, int y)
    {
        if (wrapMode == TextureWrapMode.Repeat) { x = ((x % m_Width) + m_Width) % m_Width; y = ((y % m_Height) + m_Height) % m_Height; }
        else { x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1); }
        return y * m_Width + x;
    }
    public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color; }
    public Color GetPixel(int x, int y) => m_Pixels.Length == 0 ? default : m_Pixels[Index(x, y)];
    public void SetPixels(Color[] colors)
    {
        if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
        Array.Copy(colors, m_Pixels, colors.Length);
    }
    public Color[] GetPixels() => (Color[])m_Pixels.Clone();
    /// <summary>
    /// Both Apply overloads do nothing; pixels live only in the array, whereas Unity's Apply
    /// uploads the changes to the GPU.
    /// </summary>
    public void Apply() { }
    public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
}

public sealed class RenderTexture : Texture
{
    bool created;
    public int depth { get; set; }
    public RenderTextureFormat format { get; set; }
    public int antiAliasing { get; set; } = 1;
    public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
    public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; this.depth = depth; this.format = format; }
    /// <summary>
    /// Create and Release only flip a flag; no GPU memory is allocated as it is in Unity.
    /// </summary>
    public bool Create() => created = true;
    public void Release() => created = false;
    public bool IsCreated() => created;
}

public sealed class Shader : Object
{
    static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
    Shader() { }
    public static Shader Find(string name)
    {
        // Any name yields a shader, made and cached on first request; Unity's Find returns null
        // for a shader it cannot find.
        if (!shaders.TryGetValue(name, out var s) || s == null) shaders[name] = s = new Shader { name = name };
        return s;
    }
}

public class Material : Object
{
    public Shader shader { get; set; }
    public Color color { get; set; } = Color.white;
    public Texture mainTexture { get; set; }
    public Material(Shader shader) { this.shader = shader; }
    /// <summary>
    /// Copies only shader, color, main texture and name; Unity's copy constructor carries over
    /// every property of the source.
    /// </summary>
    public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name; }
}

public class Rigidbody : Component
{
    public Vector3 velocity { get; set; }
    public Vector3 angularVelocity { get; set; }
    public float mass { get; set; } = 1f;
    public float drag { get; set; }
    public float angularDrag { get; set; } = 0.05f;
    public bool useGravity { get; set; } = true;
    public bool isKinematic { get; set; }
}

public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

[RequireComponent(typeof(RectTransform))]
public sealed class Canvas : Behaviour
{
    public delegate void WillRenderCanvases();
    public static event WillRenderCanvases willRenderCanvases;
    internal static void SendWillRenderCanvases() => willRenderCanvases?.Invoke();
    public static void ForceUpdateCanvases() => SendWillRenderCanvases();

    float m_ScaleFactor = 1f;
    public RenderMode renderMode { get; set; }
    public Camera worldCamera { get; set; }
    public float planeDistance { get; set; } = 100f;
    public int sortingOrder { get; set; }
    public bool overrideSorting { get; set; }
    public string sortingLayerName { get; set; } = "Default";
    public float scaleFactor
    {
        get { var s = GetComponent<UI.CanvasScaler>(); return s != null && s.enabled && isRootCanvas ? s.Scale() : m_ScaleFactor; }
        set => m_ScaleFactor = value;
    }
    public bool isRootCanvas { get { for (var t = transform.parent; t != null; t = t.parent) if (t.GetComponent<Canvas>() != null) return false; return true; } }
    public Canvas rootCanvas { get { var r = this; for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) r = c; } return r; } }
}

public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
{
    public float alpha { get; set; } = 1f;
    public bool interactable { get; set; } = true;
    public bool blocksRaycasts { get; set; } = true;
    public bool ignoreParentGroups { get; set; }
    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
}

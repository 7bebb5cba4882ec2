// Stand-in for UnityEngine's Transform, RectTransform and RectTransformUtility (not Unity's code): hierarchy and layout maths.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Vector3 m_LocalPosition;
    internal Quaternion m_LocalRotation = Quaternion.identity;
    internal Vector3 m_LocalScale = Vector3.one;
    [NonSerialized] internal Transform m_Parent;
    [NonSerialized] internal List<Transform> m_Children = new List<Transform>();

    internal Transform() { }

    internal virtual Vector3 GetLocalPosition() => m_LocalPosition;
    internal virtual void SetLocalPosition(Vector3 v) => m_LocalPosition = v;
    internal virtual bool DrivenWorld(out Matrix4x4 m) { m = default; return false; }

    public Transform parent { get => m_Parent; set => SetParent(value, true); }
    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays)
    {
        Alive();
        if (m_Parent == p && !ReferenceEquals(p, null)) return;
        if (p == null && m_Parent == null) return;
        if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot parent '" + GetName() + "' under itself or one of its children."); return; }
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        int scene = root.m_GameObject.m_Scene;
        Detach();
        if (p == null) { m_GameObject.m_Scene = scene; Engine.AddRoot(this); }
        else { m_Parent = p; p.m_Children.Add(this); }
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            var ps = p == null ? Vector3.one : p.lossyScale;
            m_LocalScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
        }
        Engine.Activate(this);
    }

    internal void Detach()
    {
        if (m_Parent != null) m_Parent.m_Children.Remove(this);
        else Engine.roots.Remove(this);
        m_Parent = null;
    }

    List<Transform> Siblings => m_Parent != null ? m_Parent.m_Children : Engine.roots;
    public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
    public int childCount => m_Children.Count;
    public Transform GetChild(int index)
    {
        if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
        return m_Children[index];
    }
    public int GetSiblingIndex() => Siblings.IndexOf(this);
    public void SetSiblingIndex(int index)
    {
        var s = Siblings;
        s.Remove(this);
        s.Insert(Mathf.Clamp(index, 0, s.Count), this);
    }
    public void SetAsFirstSibling() => SetSiblingIndex(0);
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    public bool IsChildOf(Transform p)
    {
        for (var t = this; t != null; t = t.m_Parent) if (ReferenceEquals(t, p)) return true;
        return false;
    }

    public Transform Find(string n)
    {
        if (n == null) throw new ArgumentNullException(nameof(n));
        var cur = this;
        foreach (var part in n.Split('/'))
        {
            Transform next = null;
            foreach (var c in cur.m_Children) if (c.m_GameObject.GetName() == part) { next = c; break; }
            if (next == null) return null;
            cur = next;
        }
        return cur;
    }

    public IEnumerator GetEnumerator() => new Enumerator(this);
    sealed class Enumerator : IEnumerator
    {
        readonly Transform t;
        int i = -1;
        public Enumerator(Transform t) { this.t = t; }
        public object Current => t.GetChild(i);
        public bool MoveNext() => ++i < t.childCount;
        public void Reset() => i = -1;
    }

    public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
    public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
    public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
    public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

    public Matrix4x4 localToWorldMatrix
    {
        get
        {
            if (DrivenWorld(out var d)) return d;
            var local = Matrix4x4.TRS(GetLocalPosition(), m_LocalRotation, m_LocalScale);
            return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
        }
    }
    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

    public Vector3 position
    {
        get => localToWorldMatrix.GetColumn(3);
        set => SetLocalPosition(m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value));
    }
    public Quaternion rotation
    {
        get => DrivenWorld(out _) ? Quaternion.identity : m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
        set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 lossyScale
    {
        // Takes the lengths of the matrix columns, so every component here is zero or positive,
        // whereas Unity's lossyScale keeps the sign of a negative scale.
        get { var m = localToWorldMatrix; return new Vector3(((Vector3)m.GetColumn(0)).magnitude, ((Vector3)m.GetColumn(1)).magnitude, ((Vector3)m.GetColumn(2)).magnitude); }
    }
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 forward => rotation * Vector3.forward;

    public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
    public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
}

public sealed class RectTransform : Transform
{
    Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
    Vector2 m_AnchoredPosition;
    Vector2 m_SizeDelta = new Vector2(100f, 100f);
    Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

    internal RectTransform() { }

    // A root canvas (not world space) is driven to cover the screen: world units == screen pixels.
    bool Driven(out float scale)
    {
        scale = 1f;
        if (m_GameObject == null) return false;
        foreach (var c in m_GameObject.m_Components)
            if (c is Canvas cv && cv.renderMode != RenderMode.WorldSpace && cv.isRootCanvas) { scale = cv.scaleFactor; return true; }
        return false;
    }
    static Vector2 Screen2 => new Vector2(Screen.width, Screen.height);

    internal override bool DrivenWorld(out Matrix4x4 m)
    {
        if (!Driven(out var s)) { m = default; return false; }
        // Any root canvas that is not in world space is placed as an overlay here: centred on the
        // screen in pixel units, with identity rotation and uniform scale. Unity does this only
        // for Screen Space - Overlay and positions a Screen Space - Camera canvas in front of its
        // camera.
        m = Matrix4x4.TRS(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f), Quaternion.identity, new Vector3(s, s, s));
        return true;
    }

    public Vector2 anchorMin { get => Driven(out _) ? Vector2.zero : m_AnchorMin; set => m_AnchorMin = value; }
    public Vector2 anchorMax { get => Driven(out _) ? Vector2.zero : m_AnchorMax; set => m_AnchorMax = value; }
    public Vector2 pivot { get => Driven(out _) ? new Vector2(0.5f, 0.5f) : m_Pivot; set => m_Pivot = value; }
    public Vector2 sizeDelta { get => Driven(out var s) ? Screen2 / s : m_SizeDelta; set => m_SizeDelta = value; }
    public Vector2 anchoredPosition { get => Driven(out _) ? (Vector2)GetLocalPosition() : m_AnchoredPosition; set => m_AnchoredPosition = value; }
    public Vector3 anchoredPosition3D
    {
        get { var a = anchoredPosition; return new Vector3(a.x, a.y, m_LocalPosition.z); }
        set { m_AnchoredPosition = value; m_LocalPosition.z = value.z; }
    }

    Rect ParentRect() => m_Parent is RectTransform p ? p.rect : default;

    public Rect rect
    {
        get
        {
            var size = Vector2.Scale(ParentRect().size, anchorMax - anchorMin) + sizeDelta;
            var pv = pivot;
            return new Rect(-pv.x * size.x, -pv.y * size.y, size.x, size.y);
        }
    }

    Vector2 AnchorRef()
    {
        var pr = ParentRect();
        return new Vector2(pr.x + pr.width * Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                           pr.y + pr.height * Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
    }

    internal override Vector3 GetLocalPosition()
    {
        if (DrivenWorld(out var m))
        {
            Vector3 c = m.GetColumn(3);
            return m_Parent == null ? c : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(c);
        }
        var r = AnchorRef();
        return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
    }

    internal override void SetLocalPosition(Vector3 v)
    {
        var r = AnchorRef();
        m_AnchoredPosition = new Vector2(v.x - r.x, v.y - r.y);
        m_LocalPosition.z = v.z;
    }

    public Vector2 offsetMin
    {
        get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
        set
        {
            var offset = value - (anchoredPosition - Vector2.Scale(sizeDelta, pivot));
            sizeDelta -= offset;
            anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
        }
    }
    public Vector2 offsetMax
    {
        get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
        set
        {
            var offset = value - (anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot));
            sizeDelta += offset;
            anchoredPosition += Vector2.Scale(offset, pivot);
        }
    }

    public void GetWorldCorners(Vector3[] corners)
    {
        if (corners == null || corners.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
        var r = rect;
        var m = localToWorldMatrix;
        corners[0] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0f));
        corners[1] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax, 0f));
        corners[2] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0f));
        corners[3] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin, 0f));
    }

}

public static class RectTransformUtility
{
    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        => rect != null && ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p) && rect.rect.Contains(p);

    // Screen and world coincide for our canvases: the point is a ray along +z through the rect's plane.
    public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
    {
        worldPoint = Vector3.zero;
        if (rect == null) return false;
        var n = rect.rotation * Vector3.back;
        // The cam argument is never read, so the ray always starts at z = 0. Unity, when given a
        // camera, casts that camera's screen ray instead.
        var origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
        float denom = Vector3.Dot(Vector3.forward, n);
        if (Mathf.Abs(denom) < 1E-6f) return false;
        float t = Vector3.Dot(rect.position - origin, n) / denom;
        worldPoint = origin + Vector3.forward * t;
        return true;
    }

    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
        localPoint = Vector2.zero;
        if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var w)) return false;
        localPoint = rect.InverseTransformPoint(w);
        return true;
    }

    /// <summary>
    /// Drops z and ignores cam. Unity returns just x and y only when cam is null and otherwise
    /// projects the point through the camera.
    /// </summary>
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
}

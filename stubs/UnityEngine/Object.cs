// Stand-in for UnityEngine's Object/GameObject/Component model (not Unity's code): objects, components, lifecycle, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine;

[Flags]
public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

public class UnityException : Exception { public UnityException(string message) : base(message) { } }
public class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } }

[AttributeUsage(AttributeTargets.Class)]
public sealed class DefaultExecutionOrder : Attribute { public DefaultExecutionOrder(int order) { this.order = order; } public int order { get; } }
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    public Type m_Type0, m_Type1, m_Type2;
    public RequireComponent(Type t) { m_Type0 = t; }
    public RequireComponent(Type t, Type t2) { m_Type0 = t; m_Type1 = t2; }
    public RequireComponent(Type t, Type t2, Type t3) { m_Type0 = t; m_Type1 = t2; m_Type2 = t3; }
}
[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public abstract class PropertyAttribute : Attribute { }
public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }

public class Object
{
    [NonSerialized] internal int m_InstanceID;
    [NonSerialized] internal bool m_Destroyed;
    string m_Name = "";

    public Object() { Engine.Register(this); }

    public string name { get { Alive(); return GetName(); } set { Alive(); SetName(value); } }
    public HideFlags hideFlags { get; set; }
    internal virtual string GetName() => m_Name;
    internal virtual void SetName(string value) => m_Name = value ?? "";

    internal void Alive()
    {
        if (m_Destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
    }

    public int GetInstanceID() => m_InstanceID;
    static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
    public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);
    public override bool Equals(object other) => (other == null || other is Object) && this == (Object)other;
    public override int GetHashCode() => m_InstanceID;
    public override string ToString() => m_Destroyed ? "null" : GetName() + " (" + GetType().FullName + ")";

    public static void Destroy(Object obj) => Destroy(obj, 0f);
    public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.DestroyLater(obj, t); }
    public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
    /// <summary>
    /// This stub ignores allowDestroyingAssets and destroys the object either way. Unity uses that
    /// flag to decide whether assets may be destroyed.
    /// </summary>
    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);

    public static void DontDestroyOnLoad(Object target)
    {
        var go = target as GameObject ?? (target as Component)?.m_GameObject;
        if (IsNull(go)) return;
        if (go.m_Transform.m_Parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
        go.m_Scene = Engine.DontDestroyScene;
    }

    public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, false, default, default);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, false, default, default);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, false, default, default);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, true, position, rotation);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, true, position, rotation);
    public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, false, default, default);
    public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, false, default, default);
    public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, default, default);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, true, position, rotation);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, true, position, rotation);

    public static T FindObjectOfType<T>() where T : Object { foreach (var o in Engine.Live()) if (o is T t && Engine.InScene(o)) return t; return null; }
    public static Object FindObjectOfType(Type type) { foreach (var o in Engine.Live()) if (type.IsInstanceOfType(o) && Engine.InScene(o)) return o; return null; }
    public static T[] FindObjectsOfType<T>() where T : Object { var l = new List<T>(); foreach (var o in Engine.Live()) if (o is T t && Engine.InScene(o)) l.Add(t); return l.ToArray(); }
    public static Object[] FindObjectsOfType(Type type) { var l = new List<Object>(); foreach (var o in Engine.Live()) if (type.IsInstanceOfType(o) && Engine.InScene(o)) l.Add(o); return l.ToArray(); }
}

public static class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object { var l = new List<T>(); foreach (var o in Engine.Live()) if (o is T t && !(o is Component c && c.m_GameObject == null)) l.Add(t); return l.ToArray(); }
    public static Object[] FindObjectsOfTypeAll(Type type) { var l = new List<Object>(); foreach (var o in Engine.Live()) if (type.IsInstanceOfType(o) && !(o is Component c && c.m_GameObject == null)) l.Add(o); return l.ToArray(); }
}

public sealed class GameObject : Object
{
    [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
    [NonSerialized] internal Transform m_Transform;
    [NonSerialized] internal bool m_ActiveSelf = true;
    [NonSerialized] internal int m_Scene;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, (Type[])null) { }
    public GameObject(string name, params Type[] components)
    {
        bool rect = components != null && Array.Exists(components, t => t != null && typeof(RectTransform).IsAssignableFrom(t));
        Init(name, rect ? new RectTransform() : new Transform());
        Engine.AddRoot(m_Transform);
        if (components != null)
            foreach (var t in components)
                if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }
    internal GameObject(Transform tr, string name) { Init(name, tr); }

    void Init(string n, Transform tr)
    {
        SetName(n);
        m_Scene = Engine.ActiveScene;
        m_Transform = tr;
        Attach(tr);
    }

    internal void Attach(Component c)
    {
        c.m_GameObject = this;
        m_Components.Add(c);
        if (c is MonoBehaviour mb) Engine.Track(mb);
    }

    public Transform transform { get { Alive(); return m_Transform; } }
    public GameObject gameObject => this;
    /// <summary>
    /// Any integer is stored as the layer here. Unity only accepts layers 0 to 31 and logs an error
    /// otherwise.
    /// </summary>
    public int layer { get; set; }
    /// <summary>
    /// Any string is accepted as a tag here. Unity throws a UnityException when code sets a tag
    /// that is not defined in the project.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public bool CompareTag(string t) => tag == t;
    public bool activeSelf => m_ActiveSelf;
    public bool activeInHierarchy
    {
        get
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
                if (!t.m_GameObject.m_ActiveSelf) return false;
            return !m_Destroyed;
        }
    }
    public Scene scene => new Scene(m_Transform.root.m_GameObject.m_Scene);

    public void SetActive(bool value)
    {
        Alive();
        if (m_ActiveSelf == value) return;
        m_ActiveSelf = value;
        Engine.Activate(m_Transform);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type)
    {
        Alive();
        if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
        {
            Debug.LogError("AddComponent: '" + type + "' is not a non-abstract Component type.");
            return null;
        }
        if (typeof(Transform).IsAssignableFrom(type))
            return type == typeof(RectTransform) && !(m_Transform is RectTransform) ? ReplaceTransform() : null;
        foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                if (req != null && GetComponent(req) == null) AddComponent(req);
        var c = (Component)Activator.CreateInstance(type, true);
        Attach(c);
        if (c is MonoBehaviour mb) Engine.Sync(mb, activeInHierarchy);
        return c;
    }

    RectTransform ReplaceTransform()
    {
        var old = m_Transform;
        var rt = new RectTransform { m_LocalRotation = old.m_LocalRotation, m_LocalScale = old.m_LocalScale };
        rt.m_GameObject = this;
        rt.m_Parent = old.m_Parent;
        rt.m_Children = old.m_Children;
        foreach (var ch in rt.m_Children) ch.m_Parent = rt;
        var sib = old.m_Parent != null ? old.m_Parent.m_Children : Engine.roots;
        sib[sib.IndexOf(old)] = rt;
        m_Components[0] = rt;
        m_Transform = rt;
        rt.SetLocalPosition(old.m_LocalPosition);
        Engine.MarkDead(old);
        return rt;
    }

    public T GetComponent<T>() { Alive(); foreach (var c in m_Components) if (c is T t) return t; return default; }
    public Component GetComponent(Type type) { Alive(); foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c; return null; }
    public T[] GetComponents<T>() { Alive(); var l = new List<T>(); foreach (var c in m_Components) if (c is T t) l.Add(t); return l.ToArray(); }

    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive)
    {
        Alive();
        if (includeInactive || activeInHierarchy)
            foreach (var c in m_Components) if (c is T t) return t;
        foreach (var ch in m_Transform.m_Children)
        {
            var r = ch.m_GameObject.GetComponentInChildren<T>(includeInactive);
            if (r != null) return r;
        }
        return default;
    }
    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) { Alive(); var l = new List<T>(); Gather(m_Transform, includeInactive, l); return l.ToArray(); }
    static void Gather<T>(Transform t, bool inc, List<T> l)
    {
        var g = t.m_GameObject;
        if (!inc && !g.activeInHierarchy) return;
        foreach (var c in g.m_Components) if (c is T x) l.Add(x);
        foreach (var ch in t.m_Children) Gather(ch, inc, l);
    }

    public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
    public T GetComponentInParent<T>(bool includeInactive)
    {
        Alive();
        for (var t = m_Transform; t != null; t = t.m_Parent)
            if (includeInactive || t.m_GameObject.activeInHierarchy)
                foreach (var c in t.m_GameObject.m_Components) if (c is T x) return x;
        return default;
    }
    public T[] GetComponentsInParent<T>(bool includeInactive = false)
    {
        Alive();
        var l = new List<T>();
        for (var t = m_Transform; t != null; t = t.m_Parent)
            if (includeInactive || t.m_GameObject.activeInHierarchy)
                foreach (var c in t.m_GameObject.m_Components) if (c is T x) l.Add(x);
        return l.ToArray();
    }

    public static GameObject Find(string name) { foreach (var o in Engine.Live()) if (o is GameObject g && g.GetName() == name && Engine.InScene(g)) return g; return null; }
    public static GameObject FindWithTag(string tag) { foreach (var o in Engine.Live()) if (o is GameObject g && g.tag == tag && Engine.InScene(g)) return g; return null; }
}

public class Component : Object
{
    [NonSerialized] internal GameObject m_GameObject;

    public GameObject gameObject { get { Alive(); return m_GameObject; } }
    public Transform transform => gameObject.transform;
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public bool CompareTag(string t) => gameObject.tag == t;
    internal override string GetName() => m_GameObject != null ? m_GameObject.GetName() : base.GetName();
    internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.SetName(value); else base.SetName(value); }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public Component GetComponent(Type type) => gameObject.GetComponent(type);
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>(false);
    public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
    public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
}

public class Behaviour : Component
{
    bool m_Enabled = true;
    public bool enabled
    {
        get => m_Enabled;
        set { if (m_Enabled == value) return; m_Enabled = value; if (this is MonoBehaviour mb && m_GameObject != null) Engine.Sync(mb, m_GameObject.activeInHierarchy); }
    }
    public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    [NonSerialized] internal bool m_Awoken, m_Started, m_On;

    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
    public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, routine);
    public void StopAllCoroutines() => Engine.StopCoroutines(this, null);


}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    public static ScriptableObject CreateInstance(Type type)
    {
        var so = (ScriptableObject)Activator.CreateInstance(type, true);
        Engine.Call(so, "Awake");
        Engine.Call(so, "OnEnable");
        return so;
    }
}

// Copies objects the way Instantiate does: every field, with references into the copied hierarchy remapped.
internal static class Cloner
{
    static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
    static readonly Dictionary<Type, bool> hasRefs = new Dictionary<Type, bool>();

    /// <summary>
    /// This collects every instance field not marked NonSerialized, including private fields that
    /// have no SerializeField. So a clone here also copies state that Unity's Instantiate leaves at
    /// its default, since Unity copies only serialized fields.
    /// </summary>
    static FieldInfo[] Fields(Type t)
    {
        if (fields.TryGetValue(t, out var f)) return f;
        var l = new List<FieldInfo>();
        for (var c = t; c != null && c != typeof(object); c = c.BaseType)
            foreach (var fi in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
#pragma warning disable SYSLIB0050
                if ((fi.Attributes & FieldAttributes.NotSerialized) == 0 && !typeof(Delegate).IsAssignableFrom(fi.FieldType)) l.Add(fi);
#pragma warning restore SYSLIB0050
        return fields[t] = l.ToArray();
    }

    static bool HasRefs(Type t)
    {
        if (hasRefs.TryGetValue(t, out var r)) return r;
        hasRefs[t] = false;
        foreach (var f in Fields(t))
            if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != typeof(string) && (!f.FieldType.IsValueType || HasRefs(f.FieldType))) { r = true; break; }
        return hasRefs[t] = r;
    }

    static object Create(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
        ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

    internal static void CopyFields(object src, object dst, Func<Object, Object> map, int depth)
    {
        foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
    }

    static object Copy(object v, Func<Object, Object> map, int depth)
    {
        switch (v)
        {
            case null: return null;
            case Object o: return map(o);
            case string _: return v;
            case UnityEventBase e: return e.CloneWith(map);
            case Array a:
                var et = a.GetType().GetElementType();
                if (a.Rank != 1 || et.IsPrimitive || et.IsEnum || et == typeof(string) || (et.IsValueType && !HasRefs(et))) return a.Clone();
                var na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth), i);
                return na;
        }
        var t = v.GetType();
        if (t.IsPrimitive || t.IsEnum) return v;
        if (t.IsValueType)
        {
            if (HasRefs(t)) foreach (var f in Fields(t)) f.SetValue(v, Copy(f.GetValue(v), map, depth));
            return v;
        }
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
        {
            var nl = (IList)Activator.CreateInstance(t);
            foreach (var e in (IList)v) nl.Add(Copy(e, map, depth));
            return nl;
        }
        if (depth < 8 && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !t.FullName.StartsWith("System."))
        {
            var n = Create(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }
        return v;
    }

    internal static Object Instantiate(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 pos, Quaternion rot)
    {
        if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
        var srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
        if (srcGo == null)
        {
            var o = (Object)Create(original.GetType());
            if (o.m_InstanceID == 0) Engine.Register(o);
            CopyFields(original, o, x => x, 0);
            o.SetName(original.GetName() + "(Clone)");
            if (o is ScriptableObject) { Engine.Call(o, "Awake"); Engine.Call(o, "OnEnable"); }
            return o;
        }
        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        var pairs = new List<KeyValuePair<Component, Component>>();
        var root = CopyTree(srcGo, map, pairs);
        Func<Object, Object> remap = x => map.TryGetValue(x, out var c) ? c : x;
        foreach (var p in pairs) CopyFields(p.Key, p.Value, remap, 0);
        root.SetName(srcGo.GetName() + "(Clone)");

        var rt = root.m_Transform;
        var st = srcGo.m_Transform;
        if (parent != null) { rt.m_Parent = parent; parent.m_Children.Add(rt); }
        else Engine.AddRoot(rt);
        if (hasPose) { rt.position = pos; rt.rotation = rot; }
        else if (worldStays || (parent == null && !(rt is RectTransform))) { rt.position = st.position; rt.rotation = st.rotation; }
        Engine.Activate(rt);
        return map[original];
    }

    static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
    {
        var st = src.m_Transform;
        var go = new GameObject((Transform)Create(st.GetType()), src.GetName())
        {
            m_ActiveSelf = src.m_ActiveSelf, layer = src.layer, tag = src.tag, hideFlags = src.hideFlags
        };
        map[src] = go;
        map[st] = go.m_Transform;
        pairs.Add(new KeyValuePair<Component, Component>(st, go.m_Transform));
        for (int i = 1; i < src.m_Components.Count; i++)
        {
            var c = src.m_Components[i];
            var d = (Component)Create(c.GetType());
            if (d.m_InstanceID == 0) Engine.Register(d);
            go.Attach(d);
            map[c] = d;
            pairs.Add(new KeyValuePair<Component, Component>(c, d));
        }
        foreach (var ch in st.m_Children)
        {
            var cc = CopyTree(ch.m_GameObject, map, pairs);
            cc.m_Transform.m_Parent = go.m_Transform;
            go.m_Transform.m_Children.Add(cc.m_Transform);
        }
        return go;
    }
}

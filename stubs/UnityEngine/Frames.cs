// Stand-in for Unity's player loop (not Unity's code): Engine host API, frames, coroutines, destroy queue, Time, Debug, Application, scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static class Engine
{
    public static float DeltaTime { get; set; } = 1f / 60f;

    internal const int DontDestroyScene = -1;
    internal static int ActiveScene = 1;
    static int nextScene = 2;
    internal static readonly Dictionary<int, string> sceneNames = new Dictionary<int, string> { { 1, "Scene1" }, { DontDestroyScene, "DontDestroyOnLoad" } };

    static readonly List<Object> objects = new List<Object>();
    static int nextId, dead;
    internal static readonly List<Transform> roots = new List<Transform>();
    static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    static bool sortDirty;
    static readonly List<Coroutine> coroutines = new List<Coroutine>();
    static readonly List<KeyValuePair<Object, float>> pending = new List<KeyValuePair<Object, float>>();
    static int eofRuns;

    // One frame: Start, Update, coroutines, LateUpdate, canvases, end-of-frame coroutines, destroys, one-frame input.
    public static void Frame()
    {
        // Unity's loop also runs FixedUpdate and physics; this stub calls neither, so no behaviour
        // here ever gets FixedUpdate.
        Time.Advance();
        var list = Behaviours();
        foreach (var b in list)
            if (!b.m_Destroyed && b.m_On && !b.m_Started) { b.m_Started = true; Call(b, "Start"); }
        foreach (var b in list)
            if (!b.m_Destroyed && b.m_On && b.m_Started) Call(b, "Update");
        RunCoroutines(false);
        foreach (var b in list)
            if (!b.m_Destroyed && b.m_On && b.m_Started) Call(b, "LateUpdate");
        Canvas.SendWillRenderCanvases();
        eofRuns++;
        RunCoroutines(true);
        FlushDestroys();
        Input.EndFrame();
    }

    public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

    public static void LoadScene(Action build) => LoadScene(null, build);
    public static void LoadScene(string name, Action build)
    {
        foreach (var r in roots.ToArray())
        {
            var go = r.m_GameObject;
            if (go == null || go.m_Destroyed || go.m_Scene == DontDestroyScene || (go.hideFlags & HideFlags.DontSave) != 0) continue;
            DestroyNow(go);
        }
        ActiveScene = nextScene++;
        sceneNames[ActiveScene] = name ?? "Scene" + ActiveScene;
        Time.timeSinceLevelLoad = 0f;
        build?.Invoke();
        SceneManager.RaiseLoaded();
    }

    // ---- object registry ----
    internal static void Register(Object o) { o.m_InstanceID = ++nextId; objects.Add(o); }
    internal static void MarkDead(Object o)
    {
        if (o.m_Destroyed) return;
        o.m_Destroyed = true;
        if (++dead > 256 && dead > objects.Count / 2) { objects.RemoveAll(x => x.m_Destroyed); dead = 0; }
    }
    internal static List<Object> Live() { var l = new List<Object>(objects.Count); foreach (var o in objects) if (!o.m_Destroyed) l.Add(o); return l; }
    internal static bool InScene(Object o)
    {
        var go = o as GameObject ?? (o as Component)?.m_GameObject;
        if (go == null) return !(o is Component);
        return go.activeInHierarchy && ((go.hideFlags | o.hideFlags) & HideFlags.DontSave) == 0;
    }
    internal static void AddRoot(Transform t) => roots.Add(t);

    // ---- behaviours and messages ----
    internal static void Track(MonoBehaviour b) { behaviours.Add(b); sortDirty = true; }
    static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
    static int Order(Type t)
    {
        if (!orders.TryGetValue(t, out var o))
            orders[t] = o = (t.GetCustomAttribute<DefaultExecutionOrder>(false)?.order) ?? 0;
        return o;
    }
    static MonoBehaviour[] Behaviours()
    {
        if (sortDirty || behaviours.Exists(b => b.m_Destroyed))
        {
            behaviours.RemoveAll(b => b.m_Destroyed);
            behaviours.Sort((a, b) => { int c = Order(a.GetType()).CompareTo(Order(b.GetType())); return c != 0 ? c : a.m_InstanceID.CompareTo(b.m_InstanceID); });
            sortDirty = false;
        }
        return behaviours.ToArray();
    }

    static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
    static MethodInfo Message(Type t, string name)
    {
        if (messages.TryGetValue((t, name), out var m)) return m;
        for (var c = t; m == null && c != null && c != typeof(MonoBehaviour) && c != typeof(ScriptableObject) && c != typeof(Object); c = c.BaseType)
            m = c.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        return messages[(t, name)] = m;
    }

    internal static MethodInfo FindMethod(Type t, string name, int args)
    {
        for (var c = t; c != null; c = c.BaseType)
            foreach (var m in c.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.Name == name && m.GetParameters().Length == args) return m;
        return null;
    }

    // Sends a message the way Unity does: an exception is logged, not thrown.
    internal static void Call(Object o, string name)
    {
        var mi = Message(o.GetType(), name);
        if (mi == null) return;
        try
        {
            var r = mi.Invoke(o, BindingFlags.DoNotWrapExceptions, null, null, null);
            if (r is IEnumerator e && o is MonoBehaviour mb) mb.StartCoroutine(e);
        }
        catch (Exception ex) { Debug.LogException(ex, o); }
    }

    // Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object's active state.
    internal static void Sync(MonoBehaviour b, bool active)
    {
        if (b.m_Destroyed) return;
        if (active && !b.m_Awoken)
        {
            b.m_Awoken = true;
            Call(b, "Awake");
            if (b.m_Destroyed) return;
            active = b.m_GameObject.activeInHierarchy;
        }
        bool on = active && b.enabled && b.m_Awoken;
        if (on == b.m_On) return;
        b.m_On = on;
        Call(b, on ? "OnEnable" : "OnDisable");
        if (!active) StopCoroutines(b, null);
    }

    internal static void Activate(Transform t)
    {
        var gos = new List<GameObject>();
        Collect(t, gos);
        foreach (var go in gos)
        {
            if (go.m_Destroyed) continue;
            bool act = go.activeInHierarchy;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb) Sync(mb, act);
        }
    }

    static void Collect(Transform t, List<GameObject> l) { l.Add(t.m_GameObject); foreach (var c in t.m_Children) Collect(c, l); }

    // ---- destroying ----
    internal static void DestroyLater(Object o, float t) => pending.Add(new KeyValuePair<Object, float>(o, Time.time + t));

    static void FlushDestroys()
    {
        for (int guard = 0; guard < 32; guard++)
        {
            var due = pending.FindAll(p => p.Value <= Time.time);
            if (due.Count == 0) return;
            pending.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) DestroyNow(p.Key);
        }
    }

    internal static void DestroyNow(Object o)
    {
        if (ReferenceEquals(o, null) || o.m_Destroyed) return;
        switch (o)
        {
            case GameObject go: DestroyGameObject(go); break;
            case Transform t:
                if (t.m_GameObject != null && !t.m_GameObject.m_Destroyed) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                else MarkDead(t);
                break;
            case Component c:
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_On) { mb.m_On = false; Call(mb, "OnDisable"); }
                    if (mb.m_Awoken) Call(mb, "OnDestroy");
                }
                c.m_GameObject?.m_Components.Remove(c);
                MarkDead(c);
                break;
            default:
                if (o is ScriptableObject) { Call(o, "OnDisable"); Call(o, "OnDestroy"); }
                MarkDead(o);
                break;
        }
    }

    static void DestroyGameObject(GameObject go)
    {
        var all = new List<GameObject>();
        Collect(go.m_Transform, all);
        foreach (var g in all)
            foreach (var c in g.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_On && !mb.m_Destroyed) { mb.m_On = false; Call(mb, "OnDisable"); }
        foreach (var g in all)
        {
            if (g.m_Destroyed) continue;
            foreach (var c in g.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnDestroy");
                MarkDead(c);
            }
            MarkDead(g);
        }
        go.m_Transform.Detach();
    }

    // ---- coroutines ----
    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        if (routine == null) throw new NullReferenceException("routine is null");
        if (!owner.gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
            return null;
        }
        var c = new Coroutine { owner = owner, root = routine };
        c.stack.Push(routine);
        coroutines.Add(c);
        Step(c);
        return c;
    }

    internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
    {
        foreach (var c in coroutines)
            if (c.owner == owner && (routine == null || c.root == routine)) c.done = true;
    }

    static void RunCoroutines(bool endOfFrame)
    {
        foreach (var c in coroutines.ToArray())
        {
            if (c.done) continue;
            var o = c.owner;
            if (o.m_Destroyed || !o.m_GameObject.activeInHierarchy) { c.done = true; continue; }
            bool ready = endOfFrame
                ? c.kind == Coroutine.Wait.EndOfFrame && eofRuns > c.mark
                : c.kind == Coroutine.Wait.Frame ? Time.frameCount > c.mark
                : c.kind == Coroutine.Wait.Seconds ? Time.time >= c.until
                : c.kind == Coroutine.Wait.Other && (c.other == null || c.other.done);
            if (ready) Step(c);
        }
        coroutines.RemoveAll(c => c.done);
    }

    static void Step(Coroutine c)
    {
        while (!c.done)
        {
            if (c.stack.Count == 0) { c.done = true; return; }
            var top = c.stack.Peek();
            bool more;
            try { more = top.MoveNext(); }
            catch (Exception e) { Debug.LogException(e, c.owner); c.done = true; return; }
            if (!more) { c.stack.Pop(); continue; }
            switch (top.Current)
            {
                case WaitForEndOfFrame _: c.kind = Coroutine.Wait.EndOfFrame; c.mark = eofRuns; return;
                case WaitForSeconds w: c.kind = Coroutine.Wait.Seconds; c.until = Time.time + w.seconds; return;
                case Coroutine other: c.kind = Coroutine.Wait.Other; c.other = other; return;
                case IEnumerator nested: c.stack.Push(nested); continue;
                default: c.kind = Coroutine.Wait.Frame; c.mark = Time.frameCount; return;
            }
        }
    }
}

public class YieldInstruction { }

public sealed class Coroutine : YieldInstruction
{
    internal enum Wait { Frame, EndOfFrame, Seconds, Other }
    internal MonoBehaviour owner;
    internal IEnumerator root;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal Wait kind;
    internal int mark;
    internal float until;
    internal Coroutine other;
    internal bool done;
    internal Coroutine() { }
}

public sealed class WaitForEndOfFrame : YieldInstruction { }
public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public virtual void Reset() { }
}

public class WaitForSecondsRealtime : CustomYieldInstruction
{
    float until = -1f;
    public float waitTime { get; set; }
    public WaitForSecondsRealtime(float time) { waitTime = time; }
    public override bool keepWaiting
    {
        get
        {
            if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
            bool wait = Time.realtimeSinceStartup < until;
            if (!wait) until = -1f;
            return wait;
        }
    }
}

public sealed class WaitUntil : CustomYieldInstruction
{
    readonly Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    public override bool keepWaiting => !predicate();
}


public static class Time
{
    public static float time { get; private set; }
    public static float unscaledTime { get; private set; }
    /// <summary>
    /// The step is whatever the host set in Engine.DeltaTime (one sixtieth by default) scaled by
    /// timeScale, not the measured frame time Unity uses.
    /// </summary>
    public static float deltaTime => Engine.DeltaTime * timeScale;
    public static float unscaledDeltaTime => Engine.DeltaTime;
    /// <summary>
    /// Stored only: with no fixed-step loop in this stub, changing it has no effect, unlike Unity,
    /// where it sets the FixedUpdate interval.
    /// </summary>
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static float timeScale { get; set; } = 1f;
    public static int frameCount { get; private set; }
    /// <summary>
    /// Advances only when a frame runs, by the unscaled step, unlike Unity, where it follows the
    /// real clock; a WaitForSecondsRealtime here therefore ends after simulated frames, not wall
    /// time.
    /// </summary>
    public static float realtimeSinceStartup => unscaledTime;
    public static float timeSinceLevelLoad { get; internal set; }
    internal static void Advance()
    {
        frameCount++;
        time += deltaTime;
        timeSinceLevelLoad += deltaTime;
        unscaledTime += Engine.DeltaTime;
    }
}

public enum LogType { Error, Assert, Warning, Log, Exception }

public static class Debug
{
    /// <summary>
    /// Fixed at true; in Unity it is true only in the editor and in development builds.
    /// </summary>
    public static bool isDebugBuild => true;
    public static void Log(object message) => Write(LogType.Log, message, null);
    /// <summary>
    /// The context object is dropped in every overload here; Unity uses it to point at that object
    /// in the editor.
    /// </summary>
    public static void Log(object message, Object context) => Write(LogType.Log, message, null);
    public static void LogWarning(object message) => Write(LogType.Warning, message, null);
    public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
    public static void LogError(object message) => Write(LogType.Error, message, null);
    public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
    public static void LogException(Exception exception) => LogException(exception, null);
    public static void LogException(Exception exception, Object context)
        => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());

    static void Write(LogType type, object message, string full)
    {
        string text = message == null ? "Null" : message.ToString();
        (type == LogType.Log ? Console.Out : Console.Error).WriteLine(full ?? text);
        Application.RaiseLog(text, full ?? "", type);
    }
}

public static class Application
{
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;
    internal static void RaiseLog(string condition, string stack, LogType type) => logMessageReceived?.Invoke(condition, stack, type);

    // Host-readable/resettable: set by Quit().
    public static bool QuitRequested;
    /// <summary>
    /// Only sets QuitRequested for the host to read; Unity's Quit shuts the player down.
    /// </summary>
    public static void Quit() => QuitRequested = true;
    /// <summary>
    /// Fixed at true, unlike Unity, where it is false in edit mode.
    /// </summary>
    public static bool isPlaying => true;
    /// <summary>
    /// Stored only; no frame pacing reads it, while in Unity it caps the frame rate.
    /// </summary>
    public static int targetFrameRate { get; set; } = -1;
}

public static class Screen
{
    /// <summary>
    /// Fixed at 1920 by 1080, unlike Unity, which reports the real screen or window size.
    /// </summary>
    public static int width => 1920;
    public static int height => 1080;
    public static bool fullScreen { get; set; } = true;
}

[Serializable]
public struct LayerMask
{
    static readonly string[] names = new string[32];
    /// <summary>
    /// Layer names are a fixed table set here; Unity reads them from the project's tag and layer
    /// settings, so any other layer name gives -1 from NameToLayer in this stub.
    /// </summary>
    static LayerMask() { names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI"; names[8] = "MENU"; }
    int m_Mask;
    public int value { get => m_Mask; set => m_Mask = value; }
    public static implicit operator int(LayerMask mask) => mask.m_Mask;
    public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
    public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
}

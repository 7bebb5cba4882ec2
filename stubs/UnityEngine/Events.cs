// Stand-in for UnityEngine.Events (not Unity's code): UnityEvent with runtime listeners and by-name persistent calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);
public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

[Serializable]
public abstract class UnityEventBase
{
    /// <summary>
    /// Keeps only a target and a method name; a Unity persistent call also stores an argument mode,
    /// a fixed argument and a call state, so here each stored call runs on every Invoke with the
    /// event's own argument or none.
    /// </summary>
    sealed class PersistentCall { public Object target; public string methodName; }
    readonly List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

    public int GetPersistentEventCount() => m_PersistentCalls.Count;
    public string GetPersistentMethodName(int index) => m_PersistentCalls[index].methodName;
    public Object GetPersistentTarget(int index) => m_PersistentCalls[index].target;

    // Stand-in only: what the editor would serialize; Invoke calls target.methodName by reflection.
    public void AddPersistentListener(Object target, string methodName) => m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

    public abstract void RemoveAllListeners();

    // A copy for Instantiate: persistent calls only, targets remapped.
    internal UnityEventBase CloneWith(Func<Object, Object> map)
    {
        var e = (UnityEventBase)Activator.CreateInstance(GetType(), true);
        foreach (var c in m_PersistentCalls) e.m_PersistentCalls.Add(new PersistentCall { target = c.target == null ? c.target : map(c.target), methodName = c.methodName });
        return e;
    }

    // Persistent calls run first; a 1-argument method gets the event's argument, else a parameterless one is called.
    protected void InvokePersistent(Type argType, object arg)
    {
        foreach (var c in m_PersistentCalls.ToArray())
        {
            if (c.target == null || string.IsNullOrEmpty(c.methodName)) continue;
            MethodInfo m = null;
            if (argType != null)
            {
                m = Engine.FindMethod(c.target.GetType(), c.methodName, 1);
                if (m != null && !m.GetParameters()[0].ParameterType.IsAssignableFrom(argType)) m = null;
            }
            if (m != null) m.Invoke(c.target, BindingFlags.DoNotWrapExceptions, null, new[] { arg }, null);
            else Engine.FindMethod(c.target.GetType(), c.methodName, 0)?.Invoke(c.target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}

[Serializable]
public class UnityEvent : UnityEventBase
{
    [NonSerialized] readonly List<UnityAction> calls = new List<UnityAction>();
    public void AddListener(UnityAction call) => calls.Add(call);
    public void RemoveListener(UnityAction call) => calls.Remove(call);
    public override void RemoveAllListeners() => calls.Clear();
    public void Invoke()
    {
        InvokePersistent(null, null);
        foreach (var c in calls.ToArray()) c();
    }
}

[Serializable]
public class UnityEvent<T0> : UnityEventBase
{
    [NonSerialized] readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
    public void AddListener(UnityAction<T0> call) => calls.Add(call);
    public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
    public override void RemoveAllListeners() => calls.Clear();
    public void Invoke(T0 arg0)
    {
        InvokePersistent(typeof(T0), arg0);
        foreach (var c in calls.ToArray()) c(arg0);
    }
}

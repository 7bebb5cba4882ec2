// Stand-in for UnityEngine.SceneManagement (not Unity's code): the active scene as the Engine host sees it.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single, Additive }

public struct Scene : IEquatable<Scene>
{
    readonly int m_Handle;
    internal Scene(int handle) { m_Handle = handle; }
    public int handle => m_Handle;
    public string name => Engine.sceneNames.TryGetValue(m_Handle, out var n) ? n : null;
    public bool IsValid() => m_Handle != 0;
    public bool isLoaded => IsValid();
    public GameObject[] GetRootGameObjects()
    {
        var l = new List<GameObject>();
        foreach (var r in Engine.roots) if (!r.m_Destroyed && r.m_GameObject.m_Scene == m_Handle) l.Add(r.m_GameObject);
        return l.ToArray();
    }
    public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
    public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    public bool Equals(Scene o) => m_Handle == o.m_Handle;
    public override bool Equals(object o) => o is Scene s && Equals(s);
    public override int GetHashCode() => m_Handle;
}

public static class SceneManager
{
    public static Scene GetActiveScene() => new Scene(Engine.ActiveScene);
    public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
    /// <summary>
    /// This stub always reports the active scene with Single mode, whereas Unity passes the scene
    /// that was loaded and the mode it was loaded with, including Additive.
    /// </summary>
    internal static void RaiseLoaded() => sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
}

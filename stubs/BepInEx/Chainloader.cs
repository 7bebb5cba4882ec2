// Stand-in for BepInEx's chainloader (not BepInEx's code): finds [BepInPlugin] types in given assemblies and adds them to one kept GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource log = Logging.Logger.CreateLogSource("BepInEx");
        private static ManualLogSource unityLog;

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }

        // Sets Paths under the given root and makes its config and plugins folders.
        public static void Initialize(string bepinexRoot)
        {
            Paths.SetRoot(bepinexRoot);
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Paths.PluginPath);
            // Unity's own log lines (exceptions among them) are passed on as the "Unity Log" source.
            if (unityLog != null) return;
            unityLog = Logging.Logger.CreateLogSource("Unity Log");
            Application.logMessageReceived += (text, stack, type) => unityLog.Log(
                type == LogType.Log ? LogLevel.Info : type == LogType.Warning ? LogLevel.Warning : LogLevel.Error,
                type == LogType.Exception ? text + "\n" + stack : text);
        }

        // Loads the plug-ins of the given assemblies not loaded yet, dependencies first.
        public static void Start(params Assembly[] assemblies)
        {
            var found = new Dictionary<string, PluginInfo>();
            // Only the given assemblies are scanned; BepInEx's chainloader finds plug-ins itself,
            // in the DLLs of the plugins folder.
            foreach (var assembly in assemblies ?? new Assembly[0])
            foreach (var type in Types(assembly))
            {
                if (type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                var metadata = (BepInPlugin) Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
                if (metadata == null || string.IsNullOrEmpty(metadata.GUID)) continue;
                // The first type seen with a GUID is kept; BepInEx instead keeps the one with the
                // highest version and skips the others.
                if (PluginInfos.ContainsKey(metadata.GUID) || found.ContainsKey(metadata.GUID))
                {
                    if (!PluginInfos.ContainsKey(metadata.GUID)) log.LogWarning("Skipping [" + metadata.Name + "]: its GUID is taken");
                    continue;
                }

                // BepInProcess is recorded but never checked in this stub, unlike BepInEx, which
                // skips a plug-in whose process filters do not match the running game.
                found[metadata.GUID] = ToInfo(type, metadata);
            }

            if (found.Count == 0) return;
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                Object.DontDestroyOnLoad(ManagerObject);
            }

            var done = new HashSet<string>();
            foreach (var guid in found.Keys.ToList()) Load(guid, found, done, new HashSet<string>());
        }

        private static void Load(string guid, Dictionary<string, PluginInfo> found, HashSet<string> done, HashSet<string> visiting)
        {
            if (done.Contains(guid)) return;
            var info = found[guid];
            if (!visiting.Add(guid))
            {
                log.LogError("Skipping [" + info + "]: its dependencies loop back to it");
                return;
            }

            foreach (var dep in info.Dependencies)
            {
                if (found.ContainsKey(dep.DependencyGUID)) Load(dep.DependencyGUID, found, done, visiting);
                bool there = PluginInfos.TryGetValue(dep.DependencyGUID, out var d) && d.Instance != null;
                if (!there && (dep.Flags & BepInDependency.DependencyFlags.HardDependency) != 0)
                {
                    log.LogError("Could not load [" + info + "] because it has missing dependencies: " + dep.DependencyGUID);
                    done.Add(guid);
                    return;
                }
            }

            done.Add(guid);
            log.LogInfo("Loading [" + info + "]");
            PluginInfos[guid] = info;
            try
            {
                info.Instance = (BaseUnityPlugin) ManagerObject.AddComponent(info.Type);
            }
            catch (Exception e)
            {
                PluginInfos.Remove(guid);
                log.LogError("Error loading [" + info + "]: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
            }
        }

        internal static PluginInfo ToInfo(Type type, BepInPlugin metadata) => new PluginInfo
        {
            Metadata = metadata,
            Dependencies = type.GetCustomAttributes(typeof(BepInDependency), true).Cast<BepInDependency>().ToList(),
            Processes = type.GetCustomAttributes(typeof(BepInProcess), true).Cast<BepInProcess>().ToList(),
            Location = type.Assembly.Location,
            TypeName = type.FullName,
            Type = type
        };

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}

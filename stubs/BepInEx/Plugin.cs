// Stand-in for BepInEx's plug-in model (not BepInEx's code): the plug-in attributes, PluginInfo, Paths and BaseUnityPlugin.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : null;
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        /// <summary>
        /// This stub has only the flags form; BepInEx's attribute also has a form taking a minimum
        /// version, which its chainloader checks.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }

        public string ProcessName { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public IEnumerable<BepInDependency> Dependencies { get; internal set; } = new BepInDependency[0];
        public IEnumerable<BepInProcess> Processes { get; internal set; } = new BepInProcess[0];
        public string Location { get; internal set; }
        public string TypeName { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        internal Type Type;

        public override string ToString() => Metadata.Name + " " + Metadata.Version;
    }

    public static class Paths
    {
        private static string root;

        // Until Chainloader.Initialize sets them: a BepInEx folder beside the running program.
        public static string BepInExRootPath => root ?? (root = Path.Combine(AppContext.BaseDirectory, "BepInEx"));
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");

        internal static void SetRoot(string bepinexRoot) => root = Path.GetFullPath(bepinexRoot);
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // Set up before Awake: from the PluginInfo the chainloader registered, else from the type's [BepInPlugin].
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin) Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            if (metadata == null) throw new InvalidOperationException("Plugin " + GetType() + " has no [BepInPlugin]");
            if (!Bootstrap.Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info) || info.Instance != null)
                info = Bootstrap.Chainloader.ToInfo(GetType(), metadata);
            Info = info;
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

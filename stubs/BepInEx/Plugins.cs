// Stand-in for BepInEx 5's plugin model and chainloader. BepInEx can't be had here: this loads
// plugin classes from given assemblies in dependency order, as BepInEx does from its plugins folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags = BepInDependency.DependencyFlags.HardDependency) : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; } = DependencyGUID;
        public DependencyFlags Flags { get; } = Flags;
    }

    public sealed class PluginInfo
    {
        public BaseUnityPlugin Instance { get; internal set; } = null!;
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the game folder.</summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>()!;
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

        /// <summary>The object that holds every plugin; destroying it destroys them.</summary>
        public static GameObject ManagerObject { get; } = new("BepInEx_Manager");

        static Chainloader() => Object.EnterScene(ManagerObject);

        /// <summary>
        /// Loads every plugin class of the assemblies, each after its dependencies; one whose hard
        /// dependency is missing is skipped. Each is added as a component, so its Awake runs.
        /// </summary>
        public static void Start(params Assembly[] assemblies)
        {
            var log = new ManualLogSource("BepInEx");
            var plugins = assemblies.SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.GetCustomAttribute<BepInPlugin>() != null)
                .ToDictionary(type => type.GetCustomAttribute<BepInPlugin>()!.GUID);
            var visited = new HashSet<string>();
            void Load(string guid)
            {
                if (!visited.Add(guid)) return;
                var dependencies = plugins[guid].GetCustomAttributes<BepInDependency>().ToArray();
                foreach (var dependency in dependencies.Where(dependency => plugins.ContainsKey(dependency.DependencyGUID))) Load(dependency.DependencyGUID);
                var metadata = plugins[guid].GetCustomAttribute<BepInPlugin>()!;
                if (dependencies.FirstOrDefault(dependency => dependency.Flags.HasFlag(BepInDependency.DependencyFlags.HardDependency) && !PluginInfos.ContainsKey(dependency.DependencyGUID)) is { } missing)
                {
                    log.LogError($"Could not load [{metadata.Name} {metadata.Version}] because it has a missing dependency: {missing.DependencyGUID}");
                    return;
                }
                log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
                var info = PluginInfos[guid] = new PluginInfo();
                info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(plugins[guid]);
            }
            foreach (var guid in plugins.Keys.OrderBy(guid => guid, StringComparer.Ordinal)) Load(guid);
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints each line to standard output with its level and source, as BepInEx's console does.</summary>
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName,10}] {data}");
    }
}

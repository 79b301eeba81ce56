// Stand-in for the BepInEx 6 IL2CPP mod loader (BepInEx, BepInEx.Unity.IL2CPP): only the members that the
// plugin calls. The loader's part, creating the plugin and calling Load(), is done by its host (the example).
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

        public string Name { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin() => Log = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

        public ManualLogSource Log { get; }

        public abstract void Load();

        /// <summary>Adds the component to a new GameObject of its own.</summary>
        public T AddComponent<T>() where T : MonoBehaviour, new() => new GameObject(typeof(T).Name).AddComponent<T>();
    }
}

namespace BepInEx.Unity.IL2CPP.Utils
{
    /// <summary>The plugin names this namespace in a using and calls nothing from it.</summary>
    public static class MonoBehaviourExtensions { }
}

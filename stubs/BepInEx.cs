// Stand-in for the BepInEx mod loader: the plug-in attribute, the plug-in base class and its log.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin() { Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name); }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        /// <summary>
        /// Writes straight to the console in this stub, unlike BepInEx, which raises a log event
        /// for its registered listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info: {SourceName}] {data}");
    }
}

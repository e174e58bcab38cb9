// Stand-in for the BepInEx mod loader: the plug-in attributes, the plug-in base class and its log.
using System;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }

        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; } = new ManualLogSource();
    }
}

namespace BepInEx.Logging
{
    // Writes each line with its level to standard output.
    public class ManualLogSource
    {
        public void LogInfo(object data) => System.Console.WriteLine($"[Info] {data}");
        public void LogWarning(object data) => System.Console.WriteLine($"[Warning] {data}");
        public void LogError(object data) => System.Console.WriteLine($"[Error] {data}");
    }
}

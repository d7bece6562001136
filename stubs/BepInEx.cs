// Stands in for the BepInEx mod loader's plugin base class, attributes and logger.
using System;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx;

/// <summary>
/// Names a plugin; its name also names the plugin's logger.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin : Attribute
{
    public string Name { get; }

    public BepInPlugin(string guid, string name, string version) { Name = name; }
}

/// <summary>
/// Declares another plugin that this one may load after.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BepInDependency : Attribute
{
    public enum DependencyFlags { SoftDependency = 2 }

    public BepInDependency(string guid, DependencyFlags flags) { }
}

/// <summary>
/// A plugin: a MonoBehaviour with its own settings and logger.
/// </summary>
public abstract class BaseUnityPlugin : MonoBehaviour
{
    public ConfigFile Config { get; } = new();
    protected ManualLogSource Logger { get; }

    protected BaseUnityPlugin() { Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name); }
}

/// <summary>
/// Writes each entry to the console with its level and source.
/// </summary>
public sealed class ManualLogSource
{
    private readonly string source;

    public ManualLogSource(string source) { this.source = source; }

    public void LogInfo(object data) => Log("Info", data);
    public void LogWarning(object data) => Log("Warning", data);
    public void LogError(object data) => Log("Error", data);

    private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{source}] {data}");
}

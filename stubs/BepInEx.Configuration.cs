// Stands in for BepInEx's settings: a config file that hands out entries, and keyboard shortcuts.
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration;

/// <summary>
/// Hands out settings; with no file behind it, each holds its default.
/// </summary>
public sealed class ConfigFile
{
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => new(defaultValue);
}

/// <summary>
/// One setting's value.
/// </summary>
public sealed class ConfigEntry<T>
{
    public T Value { get; set; }

    public ConfigEntry(T value) { Value = value; }
}

/// <summary>
/// A main key with the modifier keys held with it.
/// </summary>
public readonly struct KeyboardShortcut
{
    private readonly KeyCode mainKey;
    private readonly KeyCode[] modifiers;

    public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { this.mainKey = mainKey; this.modifiers = modifiers; }

    /// <summary>
    /// True in the frame the main key went down while every modifier is held.
    /// </summary>
    public bool IsDown() => Input.GetKeyDown(mainKey) && modifiers.All(Input.GetKey);
}

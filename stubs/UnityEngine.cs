// Stands in for the Unity engine: objects, components, transforms, input and, for the host, frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Base of everything the engine owns.
/// </summary>
public class Object
{
    /// <summary>
    /// Removes a GameObject with its children and components, or one component, at once, calling
    /// OnDestroy on each MonoBehaviour removed.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject go)
        {
            foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
            foreach (var component in go.components.ToList()) Destroy(component);
            go.transform.SetParent(null, false);
        }
        else if (obj is Component component && component.gameObject.components.Remove(component) && component is MonoBehaviour behaviour)
        {
            MonoBehaviour.live.Remove(behaviour);
            behaviour.Call("OnDestroy");
        }
    }
}

/// <summary>
/// A named object in the scene that holds components; its transform is one of them.
/// </summary>
public sealed class GameObject : Object
{
    public string name;
    public Transform transform { get; }
    internal readonly List<Component> components = new();

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = (Transform)Add(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
        foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) Add(type);
    }

    /// <summary>
    /// Shows or hides the object; nothing is drawn here.
    /// </summary>
    public void SetActive(bool value) { }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Adds a component and calls its Awake, as the mod loader's load does.
    /// </summary>
    public T AddComponent<T>() where T : Component => (T)Add(typeof(T));

    private Component Add(Type type)
    {
        var component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        components.Add(component);
        if (component is MonoBehaviour behaviour) { MonoBehaviour.live.Add(behaviour); behaviour.Call("Awake"); }
        return component;
    }
}

/// <summary>
/// A part of a GameObject.
/// </summary>
public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

/// <summary>
/// A scripted component; the engine calls its Awake, Update and OnDestroy, private or not.
/// </summary>
public class MonoBehaviour : Component
{
    internal static readonly List<MonoBehaviour> live = new();

    internal void Call(string method) =>
        GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

    /// <summary>
    /// The host's frame: Update on every live MonoBehaviour, then the keys pressed for it are let go.
    /// </summary>
    public static void RunFrame()
    {
        foreach (var behaviour in live.ToList()) if (live.Contains(behaviour)) behaviour.Call("Update");
        Input.Release();
    }
}

/// <summary>
/// Place in the hierarchy: a parent and direct children.
/// </summary>
public class Transform : Component
{
    internal readonly List<Transform> children = new();
    private Transform parent;

    public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        this.parent?.children.Remove(this);
        this.parent = parent;
        parent?.children.Add(this);
    }
}

/// <summary>
/// A UI transform: a rectangle placed against its parent's.
/// </summary>
public sealed class RectTransform : Transform
{
    public Vector2 anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition, offsetMin, offsetMax;
}

/// <summary>
/// The keyboard; the host presses keys for the next frame, which lets them go at its end.
/// </summary>
public static class Input
{
    private static readonly HashSet<KeyCode> pressed = new();

    public static void Press(params KeyCode[] keys) => pressed.UnionWith(keys);
    internal static void Release() => pressed.Clear();
    public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    public static bool GetKey(KeyCode key) => pressed.Contains(key);
}

public struct Vector2
{
    public float x, y;
    public static Vector2 zero => new(0, 0);
    public static Vector2 one => new(1, 1);

    public Vector2(float x, float y) { this.x = x; this.y = y; }
}

public struct Color
{
    public float r, g, b, a;
    public static Color white => new(1, 1, 1);

    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
}

public enum KeyCode { Y, LeftShift }

public enum TextAnchor { MiddleCenter }

public sealed class Sprite : Object { }

public sealed class Material : Object { }

public sealed class Font : Object { }

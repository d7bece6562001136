// Stands in for Unity's events: a list of listeners called in turn.
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

/// <summary>
/// Calls each listener added, in order, on Invoke.
/// </summary>
public sealed class UnityEvent
{
    private readonly List<UnityAction> listeners = new();

    public void AddListener(UnityAction listener) => listeners.Add(listener);
    public void RemoveAllListeners() => listeners.Clear();
    public void Invoke() { foreach (var listener in listeners.ToArray()) listener(); }
}

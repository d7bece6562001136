// Stands in for the game's own types that the plugin uses, with a plain forge and Replicator window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One queued replication: count cycles left, each taking tickSpend ticks and one cycle's inputs.
/// </summary>
public sealed class ForgeTask
{
    public int count, tick, tickSpend, parentTaskIndex = -1;
    public int[] itemIds, itemCounts, served, productIds, productCounts, produced;

    /// <summary>
    /// The inputs served cover one cycle.
    /// </summary>
    public bool itemEnough => itemCounts.Select((n, i) => served[i] >= n).All(ok => ok);
}

/// <summary>
/// The player's replicator, which runs the front task of its queue.
/// </summary>
public sealed class MechaForge
{
    public List<ForgeTask> tasks = new();
    public Player player;
    public Mecha mecha;

    /// <summary>
    /// Advances the front task by one tick; a finished cycle takes its inputs, serves a parent its
    /// products and removes the task once its count reaches 0.
    /// </summary>
    public void GameTick(long time, float dt)
    {
        if (tasks.Count == 0 || !tasks[0].itemEnough) return;
        var task = tasks[0];
        if (++task.tick < task.tickSpend) return;
        task.tick = 0;
        task.count--;
        for (var i = 0; i < task.itemCounts.Length; i++) task.served[i] -= task.itemCounts[i];
        if (task.parentTaskIndex >= 0)
        {
            var parent = tasks[task.parentTaskIndex];
            for (var i = 0; i < task.productIds.Length; i++)
            {
                var at = Array.IndexOf(parent.itemIds, task.productIds[i]);
                if (at >= 0) parent.served[at] += task.productCounts[i];
            }
        }
        if (task.count > 0) return;
        tasks.RemoveAt(0);
        foreach (var behind in tasks) if (behind.parentTaskIndex >= 0) behind.parentTaskIndex--;
    }
}

public sealed class Player
{
    public bool isAlive;
    public Mecha mecha;
}

public sealed class Mecha
{
    public MechaForge forge;
}

/// <summary>
/// The game's state, set by the host.
/// </summary>
public static class GameMain
{
    public static bool isRunning, isLoading, isPaused;
    public static Player mainPlayer;
    public static long gameTick;
}

public static class VFInput
{
    public static bool inputing;
}

public static class DSPGame
{
    public static bool IsMenuDemo;
}

public static class UIRealtimeTip
{
    /// <summary>
    /// Shows a tip, here on the console.
    /// </summary>
    public static void Popup(string text, bool sound, int delay) => Console.WriteLine("[Tip] " + text);
}

/// <summary>
/// The Replicator window, driven by the host through its lifecycle methods.
/// </summary>
public sealed class UIReplicatorWindow : MonoBehaviour
{
    private MechaForge mechaForge;
    public Button minusButton;
    public Text multiValueText;

    /// <summary>
    /// Takes the main player's forge and builds the parts the plugin looks up.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void _OnCreate()
    {
        mechaForge = GameMain.mainPlayer?.mecha?.forge;
        var panel = new GameObject("panel-bg", typeof(RectTransform)).transform;
        panel.SetParent(transform, false);
        new GameObject("btn-box", typeof(RectTransform)).transform.SetParent(panel, false);
        minusButton = new GameObject("minus-button", typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
        minusButton.transform.SetParent(panel, false);
        multiValueText = new GameObject("multi-value-text", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        multiValueText.font = new Font();
        multiValueText.transform.SetParent(panel, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void _OnOpen() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void _OnUpdate() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void _OnFree() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void _OnDestroy() { }
}

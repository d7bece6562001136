/*
 * Routes completion requests from the hotkey and the Replicator window button into one
 * QueueCompletion held by the plugin, then advances it one batch per frame from Update. Awake
 * registers the hotkey and applies the WindowUI patches. Request ignores new work while a run is
 * active. Update cancels the run if the game stops, starts loading or changes player, skips paused
 * frames, and clears the run once it ends, logging the cycle count and any stop reason. OnDestroy
 * cancels the run, removes the button and unpatches.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace DSPCompleteReplicatorQueue;

public static class InstantCraft
{
    /// <summary>
    /// Entry point for the window button; does nothing once the plugin instance is gone.
    /// </summary>
    public static void CompleteAllTasks(MechaForge forge)
    {
        if (Main.Instance != null) Main.Instance.Request(forge);
    }
}

[BepInPlugin(Guid, "DSPCompleteReplicatorQueue", "1.0.7")]
[BepInDependency("Zalvebex.DSP.plugin.DSPReplicatorPlus", BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Main : BaseUnityPlugin
{
    public const string Guid = "Zalvebex.DSP.plugin.DSPCompleteReplicatorQueue";
    /// <summary>
    /// Set in Awake and cleared only by the same instance in OnDestroy, so callers null-check it.
    /// </summary>
    internal static Main Instance;
    private Harmony harmony;
    private QueueCompletion completion;
    private ConfigEntry<KeyboardShortcut> hotkey;

    /// <summary>
    /// A null run counts as idle, as does one that has stopped.
    /// </summary>
    internal bool Busy => completion?.Active == true;

    private void Awake()
    {
        Instance = this;
        hotkey = Config.Bind("General", "Hotkey", new KeyboardShortcut(KeyCode.Y, KeyCode.LeftShift),
            "Completes the replication queue, also while the Replicator window is closed.");
        harmony = new Harmony(Guid);
        harmony.PatchAll(typeof(WindowUI));
    }

    internal void Request(MechaForge forge)
    {
        // A second request while busy is dropped, not queued, so the running completion keeps its
        // original snapshot.
        if (Busy) return;
        var next = new QueueCompletion(forge);
        // The constructor validates the queue, so an empty or malformed queue yields an inactive
        // run that is reported and discarded at once.
        if (!next.Active)
        {
            if (next.StopReason != null) ReportStop(next.StopReason);
            completion = null;
        }
        else completion = next;
    }

    private void Update()
    {
        if (hotkey.Value.IsDown() && !VFInput.inputing && GameMain.isRunning && !GameMain.isLoading && !GameMain.isPaused && !DSPGame.IsMenuDemo && GameMain.mainPlayer?.mecha?.forge != null)
            Request(GameMain.mainPlayer.mecha.forge);

        if (!Busy) return;
        if (!GameMain.isRunning || GameMain.isLoading || GameMain.mainPlayer == null || completion.Forge.player != GameMain.mainPlayer)
        { Cancel(); return; }
        if (GameMain.isPaused) return;

        // The run is captured first so that only this same run is cleared and reported below, even
        // if completion was replaced or cancelled during the batch.
        var active = completion;
        // A native forge error has already stopped the run before it is rethrown, so logging here
        // is enough and the run is cleared below.
        try { active.ProcessBatch(GameMain.gameTick); }
        catch (System.Exception ex) { Logger.LogError(ex); }
        if (ReferenceEquals(active, completion) && !active.Active)
        {
            completion = null;
            Logger.LogInfo($"Complete Queue: {active.CompletedCycles} native production cycles completed.");
            // A normal finish has a null reason, so only the cycle count is logged.
            if (active.StopReason != null) ReportStop(active.StopReason);
        }
    }

    private void ReportStop(string reason)
    {
        Logger.LogWarning(reason);
        UIRealtimeTip.Popup("Complete Queue: " + reason, true, 0);
    }

    internal void Cancel()
    {
        // Stop only marks the run inactive with a reason; the reason is not shown to the player
        // here.
        if (completion != null) completion.Stop("Completion cancelled; remaining queue preserved.");
        completion = null;
    }

    private void OnDestroy()
    {
        Cancel();
        WindowUI.Remove();
        // Unpatch errors are swallowed so the rest of shutdown still runs.
        if (harmony != null) { try { harmony.UnpatchSelf(); } catch { } harmony = null; }
        if (Instance == this) Instance = null;
    }

    internal void Log(System.Exception ex) { Logger.LogError(ex); }
}

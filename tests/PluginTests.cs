/*
 * The plugin's jobs through Main as the host joins it: loaded by AddComponent, driven by the
 * Replicator window's lifecycle and by frames, with its log lines and tips read off the console.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static DSPCompleteReplicatorQueue.Tests.QueueCompletionTests;

namespace DSPCompleteReplicatorQueue.Tests;

public sealed class PluginTests : IDisposable
{
    private readonly StringWriter console = new();
    private readonly MechaForge forge = Forge();
    private readonly GameObject plugin = new("BepInEx_Manager");
    private UIReplicatorWindow window;

    public PluginTests()
    {
        Console.SetOut(console);
        GameMain.isRunning = true;
        // Reset because an earlier test may leave the game paused, stopped or in a text field.
        GameMain.isLoading = GameMain.isPaused = VFInput.inputing = false;
        GameMain.mainPlayer = forge.player;
        // Adding the component calls Main's Awake, as the mod loader's load does.
        plugin.AddComponent<Main>();
        window = Open();
    }

    public void Dispose()
    {
        window._OnFree();
        window._OnDestroy();
        UnityEngine.Object.Destroy(window.gameObject);
        UnityEngine.Object.Destroy(plugin);
    }

    private static UIReplicatorWindow Open()
    {
        var opened = new GameObject("UIReplicatorWindow").AddComponent<UIReplicatorWindow>();
        opened._OnCreate();
        opened._OnOpen();
        return opened;
    }

    /// <summary>
    /// Null once the button is gone, as after the plugin object is destroyed.
    /// </summary>
    private Button Button => window.transform.Find("panel-bg").Find("DSPCompleteReplicatorQueueButton")?.GetComponent<Button>();

    private void Frame()
    {
        GameMain.gameTick++;
        window._OnUpdate();
        MonoBehaviour.RunFrame();
    }

    private void RunUntilIdle()
    {
        // Stops after 1000 frames, so a run that never goes idle fails the assertions that follow
        // instead of hanging the test.
        for (var frames = 0; frames < 1000 && Main.Instance.Busy; frames++) Frame();
    }

    [Fact]
    public void ShiftYCompletesTheQueueButNotWhileTyping()
    {
        // 3 + 2 + 200 = 205 cycles, the count the final log line reports.
        forge.tasks.AddRange(new[] { Task(3), Task(2), Task(200) });
        // While a text field takes input, Shift+Y is ignored: no run starts and the front task
        // keeps its 3 cycles.
        VFInput.inputing = true;
        Input.Press(KeyCode.LeftShift, KeyCode.Y);
        Frame();
        Assert.False(Main.Instance.Busy);
        Assert.Equal(3, forge.tasks[0].count);

        VFInput.inputing = false;
        Input.Press(KeyCode.LeftShift, KeyCode.Y);
        // A pressed key lasts only for the next frame, so this frame starts the run and
        // RunUntilIdle finishes it.
        Frame();
        RunUntilIdle();
        Assert.Empty(forge.tasks);
        Assert.Contains("Complete Queue: 205 native production cycles completed.", console.ToString());
    }

    [Fact]
    public void WindowButtonIsEnabledForAQueueAndCompletesIt()
    {
        // Each check of the button comes after a frame, so its state has followed the queue.
        Frame();
        Assert.False(Button.interactable);
        forge.tasks.AddRange(new[] { Task(3), Task(200) });
        Frame();
        Assert.True(Button.interactable);

        Button.onClick.Invoke();
        Frame();
        // While the run is busy the button is disabled and shows its busy label; the run completes
        // 3 + 200 = 203 cycles.
        Assert.False(Button.interactable);
        Assert.Equal("Completing Queue...", Button.transform.Find("text").GetComponent<Text>().text);
        RunUntilIdle();
        Assert.Empty(forge.tasks);
        Assert.Contains("Complete Queue: 203 native production cycles completed.", console.ToString());
    }

    [Fact]
    public void EmptyQueueIsReported()
    {
        // Starting a run directly on an empty queue logs a warning under the plugin's name and
        // shows the same message as a tip.
        InstantCraft.CompleteAllTasks(forge);
        Assert.Contains("[Warning:DSPCompleteReplicatorQueue] Replication queue is empty.", console.ToString());
        Assert.Contains("[Tip] Complete Queue: Replication queue is empty.", console.ToString());
    }

    [Fact]
    public void RunIsCancelledByAnotherPlayerAStoppedGameOrAFreedWindowAndWaitsWhilePaused()
    {
        // Starts a 1000-cycle run and lets one frame do part of it. Then leave must cancel it, and
        // undoing leave must not resume it: the count stays where the cancel left it.
        void CancelledBy(Action leave, Action back)
        {
            forge.tasks.Clear();
            forge.tasks.Add(Task(1000));
            InstantCraft.CompleteAllTasks(forge);
            Frame();
            var left = forge.tasks[0].count;
            Assert.True(left < 1000);
            leave();
            Frame();
            back();
            Frame();
            Assert.False(Main.Instance.Busy);
            Assert.Equal(left, forge.tasks[0].count);
        }
        CancelledBy(() => GameMain.mainPlayer = Forge().player, () => GameMain.mainPlayer = forge.player);
        CancelledBy(() => GameMain.isRunning = false, () => GameMain.isRunning = true);
        CancelledBy(window._OnFree, () => { });

        // A pause keeps the run alive but advances nothing. It works on the task left by the last
        // cancelled run.
        GameMain.isPaused = true;
        InstantCraft.CompleteAllTasks(forge);
        var paused = forge.tasks[0].count;
        Frame();
        Assert.True(Main.Instance.Busy);
        Assert.Equal(paused, forge.tasks[0].count);
    }

    [Fact]
    public void UnloadRemovesTheButtonAndThePatches()
    {
        Assert.NotNull(Button);
        // Destroying the plugin object calls Main's OnDestroy, which takes the button off the open
        // window.
        UnityEngine.Object.Destroy(plugin);
        Assert.Null(Button);

        UnityEngine.Object.Destroy(window.gameObject);
        // A window opened after unload gets no button, and frames no longer advance a run started
        // directly.
        window = Open();
        Frame();
        Assert.Null(Button);
        forge.tasks.Add(Task(1));
        InstantCraft.CompleteAllTasks(forge);
        Frame();
        Assert.Equal(1, forge.tasks[0].count);
    }
}

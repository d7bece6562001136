/*
 * Does the host's part for the plugin: sets up a running game whose player's forge holds the queue
 * given as arguments, loads the plugin as the mod loader does, opens the Replicator window and runs
 * frames. It then completes the queue by Shift+Y, presses Shift+Y again on the empty queue, fills
 * the queue again and completes it by the window's button, and closes the game. The plugin's own
 * log lines and tips reach the console through the stand-ins; this prints only the host's side.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DSPCompleteReplicatorQueue.Example;

public static class Program
{
    private static MechaForge forge;
    private static UIReplicatorWindow window;

    public static void Main(string[] args)
    {
        // Each number queues one task of that many cycles, with its inputs served for all of them.
        var counts = args.Length > 0 ? args.Select(int.Parse).ToArray() : new[] { 3, 2, 200 };
        forge = new MechaForge();
        var player = new Player { isAlive = true, mecha = new Mecha { forge = forge } };
        forge.player = player;
        forge.mecha = player.mecha;
        GameMain.isRunning = true;
        GameMain.mainPlayer = player;
        var plugin = new GameObject("BepInEx_Manager");
        plugin.AddComponent<Main>();
        window = new GameObject("UIReplicatorWindow").AddComponent<UIReplicatorWindow>();
        window._OnCreate();
        window._OnOpen();
        Fill(counts);

        Console.WriteLine("1. Shift+Y; queue: " + Queue());
        Input.Press(KeyCode.LeftShift, KeyCode.Y);
        RunUntilIdle();
        Console.WriteLine("   queue left: " + Queue());

        Console.WriteLine("2. Shift+Y again; queue: " + Queue());
        Input.Press(KeyCode.LeftShift, KeyCode.Y);
        Frame();
        Console.WriteLine("   queue left: " + Queue());

        Fill(counts);
        Frame();
        var button = window.transform.Find("panel-bg").Find("DSPCompleteReplicatorQueueButton").GetComponent<Button>();
        Console.WriteLine($"3. Button {State(button)}; queue: {Queue()}; click");
        button.onClick.Invoke();
        Frame();
        Console.WriteLine($"   next frame: button {State(button)}");
        RunUntilIdle();
        Console.WriteLine("   queue left: " + Queue());

        Console.WriteLine("4. Closing the window and the game");
        window._OnFree();
        window._OnDestroy();
        UnityEngine.Object.Destroy(window.gameObject);
        UnityEngine.Object.Destroy(plugin);
    }

    private static void Fill(int[] counts)
    {
        forge.tasks.Clear();
        foreach (var count in counts)
            forge.tasks.Add(new ForgeTask
            {
                count = count, tickSpend = 60, itemIds = new[] { 1101 }, itemCounts = new[] { 2 }, served = new[] { 2 * count },
                productIds = new[] { 1201 }, productCounts = new[] { 1 }, produced = new[] { 0 },
            });
    }

    /// <summary>
    /// One frame: the game ticks, the window updates, then the engine runs the frame.
    /// </summary>
    private static void Frame()
    {
        GameMain.gameTick++;
        window._OnUpdate();
        MonoBehaviour.RunFrame();
    }

    private static void RunUntilIdle()
    {
        do Frame(); while (DSPCompleteReplicatorQueue.Main.Instance.Busy);
    }

    private static string Queue() => forge.tasks.Count == 0 ? "empty" : string.Join(", ", forge.tasks.Select(t => t.count));

    private static string State(Button button) =>
        $"\"{button.transform.Find("text").GetComponent<Text>().text}\" {(button.interactable ? "enabled" : "disabled")}";
}

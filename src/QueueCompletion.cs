/*
 * Finishes a replication queue by calling the forge's own GameTick repeatedly with the front
 * task's timer raised to its full duration, so each cycle consumes and produces exactly as the
 * game normally would. The constructor records each task's remaining count and rejects the whole
 * queue if any task is malformed. ProcessBatch then advances only tasks from that record and stops
 * when the queue empties, changes, runs short of inputs, or the forge does not lower the front
 * task's count. Main reads Active, StopReason and CompletedCycles after each batch.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace DSPCompleteReplicatorQueue;

// Queue logic, delegated to DSP's own forge mechanics.
public sealed class QueueCompletion
{
    public MechaForge Forge { get; private set; }
    public bool Active { get; private set; }
    public int CompletedCycles { get; private set; }
    public string StopReason { get; private set; }
    private bool processing;
    /// <summary>
    /// Last seen remaining count per task; a task missing here is new, and a count above its entry
    /// means the task was enlarged.
    /// </summary>
    private readonly Dictionary<ForgeTask, int> observed = new();

    public QueueCompletion(MechaForge forge)
    {
        Forge = forge;
        if (forge == null || forge.tasks == null || forge.tasks.Count == 0)
        { Stop("Replication queue is empty."); return; }

        for (var i = 0; i < forge.tasks.Count; i++)
        {
            var task = forge.tasks[i];
            // Duplicate task references are rejected, and a parent index must lie after the child
            // and within the list; for example, a task at index 2 may have parent 3 in a five-task
            // queue, but not parent 2 or 5.
            if (!Valid(task) || observed.ContainsKey(task) || ((task.parentTaskIndex >= 0) && (task.parentTaskIndex <= i || task.parentTaskIndex >= forge.tasks.Count)))
            { Stop("Invalid task state; queue left unchanged."); return; }
            observed.Add(task, task.count);
        }
        Active = true;
    }

    private static bool Valid(ForgeTask task)
    {
        // The checks below also require that no output of the task has been produced yet.
        if (task == null || task.count <= 0 || task.tickSpend <= 0) return false;
        if (task.itemIds == null || task.itemCounts == null || task.served == null ||
            task.productIds == null || task.productCounts == null || task.produced == null) return false;
        if (task.itemIds.Length != task.itemCounts.Length || task.served.Length != task.itemCounts.Length ||
            task.productIds.Length != task.productCounts.Length || task.produced.Length != task.productCounts.Length) return false;
        for (var i = 0; i < task.itemCounts.Length; i++)
            if (task.itemIds[i] <= 0 || task.itemCounts[i] <= 0 || task.served[i] < 0) return false;
        for (var i = 0; i < task.productCounts.Length; i++)
            if (task.productIds[i] <= 0 || task.productCounts[i] <= 0 || task.produced[i] != 0) return false;
        return true;
    }

    /// <summary>
    /// A null reason marks a normal finish; Main reports only non-null reasons.
    /// </summary>
    public void Stop(string reason) { Active = false; StopReason = reason; }

    // Runs a batch bounded by cycle count and a stopwatch, no coroutine/thread.
    public int ProcessBatch(long gameTick, int maxCycles = 128, double maxMilliseconds = 4)
    {
        // The processing flag blocks re-entry if the forge tick calls back into this run.
        if (!Active || processing || maxCycles <= 0 || maxMilliseconds <= 0) return 0;
        var completed = 0;
        var start = Stopwatch.GetTimestamp();
        // Converts milliseconds to stopwatch ticks: 4 ms at a frequency of 10,000,000 gives 40,000
        // ticks. Time is checked only before each cycle, so one slow cycle can run past it.
        var limit = maxMilliseconds * Stopwatch.Frequency / 1000.0;
        processing = true;
        try
        {
            while (Active && completed < maxCycles && Stopwatch.GetTimestamp() - start < limit)
            {
                if (Forge.tasks == null || Forge.player == null || Forge.mecha == null || !Forge.player.isAlive)
                { Stop("Forge or player is no longer available."); break; }
                // A queue emptied during the batch counts as a successful finish.
                if (Forge.tasks.Count == 0) { Stop(null); break; }

                var task = Forge.tasks[0];
                if (task == null || !observed.TryGetValue(task, out var expected) || task.count > expected)
                { Stop("Queue changed; press Complete Queue again to include new tasks."); break; }
                // A child's parent must still be in the queue, must not be the front task itself,
                // and must be a task from the record.
                if (!Valid(task) || !task.itemEnough ||
                    (task.parentTaskIndex >= 0 && (task.parentTaskIndex == 0 || task.parentTaskIndex >= Forge.tasks.Count ||
                                                   !observed.ContainsKey(Forge.tasks[task.parentTaskIndex]))))
                { Stop("Missing inputs or invalid task state; remaining queue preserved."); break; }

                var beforeCount = task.count;
                var beforeTick = task.tick;
                // Raising tick to at least tickSpend makes the next forge tick treat the front
                // task's current cycle as done; the old tick is kept so it can be restored when no
                // cycle completes.
                task.tick = System.Math.Max(task.tick, task.tickSpend);
                try { Forge.GameTick(gameTick, 0f); }
                catch { if (task.count == beforeCount) task.tick = beforeTick; Stop("Native forge raised an error; accelerated completion stopped."); throw; }
                // Progress means the count strictly fell and stayed non-negative.
                if (task.count >= beforeCount || task.count < 0)
                { if (task.count == beforeCount) task.tick = beforeTick; Stop("Native forge made no expected progress; remaining queue preserved."); break; }

                // For example, a count falling from 5 to 4 adds one cycle to both totals.
                var advanced = beforeCount - task.count;
                // Updating the record lets the next pass detect a count that has grown again.
                observed[task] = task.count;
                completed += advanced;
                CompletedCycles += advanced;
                if (Forge.tasks == null || Forge.tasks.Count == 0) Stop(null);
            }
        }
        finally { processing = false; }
        return completed;
    }
}

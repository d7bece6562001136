/*
 * QueueCompletion's rules through the stand-in forge: the queues its constructor rejects, and how
 * ProcessBatch stops on a changed queue or missing inputs, bounds a batch and finishes.
 */
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DSPCompleteReplicatorQueue.Tests;

/// <summary>
/// Checks QueueCompletion directly, without the plugin or frames. Forge builds a queue owned by an
/// alive player, and the constructor either accepts it or stops with a reason. Each ProcessBatch
/// call completes cycles and returns how many. Stopped asserts that a run is inactive with a given
/// StopReason, where null marks a finished run. Task gives each task one input of id 1 and makes a
/// child produce id 1, so a child's cycles serve its parent.
/// </summary>
public class QueueCompletionTests
{
    private const string Invalid = "Invalid task state; queue left unchanged.";

    /// <summary>
    /// A task of count cycles with served inputs for that many cycles; a child's product is its
    /// parent's input.
    /// </summary>
    internal static ForgeTask Task(int count, int parent = -1, int served = -1) => new()
    {
        count = count, tickSpend = 2, parentTaskIndex = parent, itemIds = new[] { 1 }, itemCounts = new[] { 1 },
        served = new[] { served < 0 ? count : served }, productIds = new[] { parent < 0 ? 2 : 1 }, productCounts = new[] { 1 }, produced = new[] { 0 },
    };

    /// <summary>
    /// A forge with the given queue, owned by an alive player.
    /// </summary>
    internal static MechaForge Forge(params ForgeTask[] tasks)
    {
        // The mecha and player point back to this forge, and the player's isAlive flag is what the
        // lost-player case clears.
        var forge = new MechaForge { tasks = new List<ForgeTask>(tasks), mecha = new Mecha() };
        forge.mecha.forge = forge;
        forge.player = new Player { isAlive = true, mecha = forge.mecha };
        return forge;
    }

    private static void Stopped(QueueCompletion run, string reason)
    {
        Assert.False(run.Active);
        Assert.Equal(reason, run.StopReason);
    }

    [Fact]
    public void ConstructorRejectsEmptyOrMalformedQueues()
    {
        Stopped(new QueueCompletion(Forge()), "Replication queue is empty.");
        // The constructor rejects a zero count, one task object queued twice, a child naming
        // itself as parent and a parent index past the end. It accepts a child queued ahead of its
        // parent.
        Stopped(new QueueCompletion(Forge(Task(0))), Invalid);
        var task = Task(2);
        Stopped(new QueueCompletion(Forge(task, task)), Invalid);
        Stopped(new QueueCompletion(Forge(Task(1), Task(1, parent: 1))), Invalid);
        Stopped(new QueueCompletion(Forge(Task(1, parent: 2), Task(1))), Invalid);
        Assert.True(new QueueCompletion(Forge(Task(1, parent: 1), Task(1))).Active);
    }

    [Fact]
    public void AddedOrEnlargedTaskOrLostPlayerStopsTheRun()
    {
        const string changed = "Queue changed; press Complete Queue again to include new tasks.";
        var forge = Forge(Task(3));
        var run = new QueueCompletion(forge);
        // Inserting a task ahead, or raising a count, makes the next batch stop before any cycle
        // with the changed-queue reason.
        forge.tasks.Insert(0, Task(1));
        Assert.Equal(0, run.ProcessBatch(0, 128, 1000));
        Stopped(run, changed);

        forge = Forge(Task(3));
        run = new QueueCompletion(forge);
        forge.tasks[0].count++;
        Assert.Equal(0, run.ProcessBatch(0, 128, 1000));
        Stopped(run, changed);

        forge = Forge(Task(3));
        run = new QueueCompletion(forge);
        forge.player.isAlive = false;
        run.ProcessBatch(0, 128, 1000);
        Stopped(run, "Forge or player is no longer available.");
    }

    [Fact]
    public void MissingInputsStopTheRunWithTheRestPreserved()
    {
        // The first task finishes its one cycle. The second has inputs for only one of its three,
        // so the batch completes 2 cycles and stops, leaving that task with 2.
        var forge = Forge(Task(1), Task(3, served: 1));
        var run = new QueueCompletion(forge);
        Assert.Equal(2, run.ProcessBatch(0, 128, 1000));
        Stopped(run, "Missing inputs or invalid task state; remaining queue preserved.");
        Assert.Equal(2, Assert.Single(forge.tasks).count);
    }

    [Fact]
    public void BatchIsBoundedAndQueueWithChildServingParentFinishes()
    {
        // The child's two cycles each serve the parent one input, enough for both parent cycles.
        // With a limit of 3, the first batch does the child's 2 cycles and one parent cycle and
        // stays active. The next batch does the last cycle and finishes with no reason and 4
        // cycles.
        var forge = Forge(Task(2, parent: 1), Task(2, served: 0));
        var run = new QueueCompletion(forge);
        Assert.Equal(3, run.ProcessBatch(0, 3, 1000));
        Assert.True(run.Active);
        Assert.Equal(1, run.ProcessBatch(0, 3, 1000));
        Stopped(run, null);
        Assert.Equal(4, run.CompletedCycles);
        Assert.Empty(forge.tasks);
    }
}

/*
 * Records a selected world, whether it was completed, and the difficulty it had when selected, so
 * a later check can tell whether that world's difficulty has changed since.
 */
using UnityEngine;

public class WorldState
{
    public WorldDefinition world;
    public bool didComplete;

    public Difficulty difficulty;

    public WorldState ()
    {
        this.world       = null;
        this.didComplete = false;
        this.difficulty  = Difficulty.Easy;
    }

    public WorldState (WorldDefinition world)
    {
        this.world = world;
        this.didComplete = false;

        this.difficulty  = world.GetDifficulty();
    }

    public bool HasWorld
    { get { return this.world != null; } }

    /// <summary>
    /// Returns false for a null or different world, comparing difficulty only when given the same
    /// world.
    /// </summary>
    public bool DifficultyChanged (WorldDefinition world)
    {
        if (world && world == this.world)
        { return this.difficulty != world.GetDifficulty(); }
        else
        { return false; }
    }
}

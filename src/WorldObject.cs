/*
 * Root of a world scene. Awake collects the child LevelObjects, builds the world's bounding box
 * and marks the saved checkpoint's level as the start. The rest maps x positions to 0–1 progress
 * and reacts when a level's checkpoint is reached. OnLevelCheckpoint stores the level in
 * currentLevel, which SaveCheckpoint, ShowCheckpointStatus, IsWelcomeCheckpoint and CompleteWorld
 * read, so it must run first. Saved state goes through WorldData and TorravioData.Save. Reaching
 * the last level completes the world: difficulty rises, the next world unlocks and a completion
 * popup follows two seconds later.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Malee.Hive.Components;

/// <summary>
/// The world scene's root: its levels and checkpoints, its bounds and progress, and the end of the world.
/// </summary>
public class WorldObject : SingletonBehaviour<WorldObject>
{
    public Player player;

    public Collider2D deathZone;

    public Vector3 desiredStart;

    public Vector3 introStart;

    public float introZoom = 3f;

    [SerializeField]
    private WorldDefinition definition;

    private LevelObject currentLevel;

    public WorldDefinition Definition
    {
        get { return definition; }
    }

    public WorldData WorldData
    {
        get { return TorravioData.GetWorldData(definition.index); }
    }

    public LevelObject[] levels { get; private set; }

    public int LevelCount
    {
        get { return levels.Length; }
    }

    public Vector2 WorldMin { get; private set; }

    public Vector2 WorldMax { get; private set; }

    public GameAnalytics Analytics { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        // GetComponentsInChildren gives hierarchy order, and these indices are what
        // data.checkpoint and GetLevel(Player) rely on, so reordering child levels changes both.
        levels = GetComponentsInChildren<LevelObject>();

        WorldData data = WorldData;

        Difficulty difficulty = data.GetDifficulty();

        // Seeded from the first level, so a world with no child LevelObject throws here; the loop
        // then widens the box over every level, visiting level 0 again harmlessly.
        WorldMin = levels[0].levelMin;

        WorldMax = levels[0].levelMax;

        for (int i = 0; i < levels.Length; i++)
        {
            // the saved checkpoint is where the player starts
            levels[i].Checkpoint.Initialize(i == data.checkpoint, i, difficulty);

            WorldMin = Vector2.Min(WorldMin, levels[i].levelMin);

            WorldMax = Vector2.Max(WorldMax, levels[i].levelMax);
        }

        Analytics = new GameAnalytics();
    }

    private void Start()
    {
        Analytics.Reset(definition);

        GameUI.GetScreen<GameScreen>().progressBar.ShowCheckpoints(levels, null);
    }

    #region Levels

    public Player GetPlayer()
    {
        return player;
    }

    public LevelObject GetLevel(int index)
    {
        return levels[index];
    }

    public LevelObject GetLevel(Player player)
    {
        float x = player.transform.position.x;

        // Walks from the last level down and returns the first whose left edge is at or left of
        // the player, which assumes levels ascend in x; e.g. edges 0, 50, 100 and x 70 give level
        // 1. Level 0 is never tested, so any x left of level 1, even outside the world, gives
        // level 0.
        for (int i = levels.Length - 1; i > 0; i--)
        {
            if (x >= levels[i].levelMin.x)
            {
                return levels[i];
            }
        }

        return levels[0];
    }

    public int GetLevelIndex(LevelObject level)
    {
        // Gives -1 for a level that is not in this world.
        return Array.IndexOf(levels, level);
    }

    public Vector3 GetStartPosition(bool ignoreCheckpoint)
    {
        // The session's checkpoint spawn point wins unless the caller ignores it or none is set;
        // otherwise desiredStart is used.
        return !ignoreCheckpoint && GameSession.HasCheckpoint ? GameSession.checkpoint.GetSpawnPoint() : desiredStart;
    }

    #endregion

    #region Progress

    /// <summary>
    /// The progress (0 at the start, 1 at the last checkpoint) of a world x position.
    /// </summary>
    public float GetProgress(float x)
    {
        // InverseLerp clamps, so x before the start gives 0 and x past the last checkpoint gives
        // 1; e.g. start 0, last checkpoint 200 and x 50 give 0.25.
        return Mathf.InverseLerp(desiredStart.x, levels[levels.Length - 1].globalCheckpoint.x, x);
    }

    public float GetProgressFromLocalPosition(float x)
    {
        // x is local to this object, so it goes through TransformPoint to pick up the world's
        // position and scale before GetProgress.
        return GetProgress(transform.TransformPoint(new Vector3(x, 0f, 0f)).x);
    }

    public float GetPlayerProgress()
    {
        return GetProgress(player.transform.position.x);
    }

    public Vector2 GetWorldPositionRatio(Vector3 position, Vector2 screenSizeHalf)
    {
        // Each axis is shrunk at both ends by half the screen, so 0 means a screen edge meets the
        // world's min; e.g. WorldMin.x 0, WorldMax.x 100, half width 10 and x 30 give (30 - 10) /
        // 80 = 0.25.
        return new Vector2(
            Mathf.InverseLerp(WorldMin.x + screenSizeHalf.x, WorldMax.x - screenSizeHalf.x, position.x),
            Mathf.InverseLerp(WorldMin.y + screenSizeHalf.y, WorldMax.y - screenSizeHalf.y, position.y));
    }

    #endregion

    public int GetCoinValue()
    {
        return ParseUtility.Instance.TryGetData(ParseUtility.COIN_VALUE, 1) * WorldData.CoinMultiplier;
    }

    public void NotifyPowerUp(PowerupType type, bool added)
    {
        // GetComponentsInChildren skips inactive objects by default, so coins inactive at this
        // call are not told.
        foreach (Coin coin in GetComponentsInChildren<Coin>())
        {
            if (added) { coin.OnPowerupAdded(type); } else { coin.OnPowerupRemoved(type); }
        }

        if (added) { player.OnPowerupAdded(type); } else { player.OnPowerupRemoved(type); }
    }

    #region Checkpoints

    public void OnLevelCheckpoint(LevelObject level)
    {
        // Set before branching because CompleteWorld and SaveCheckpoint read it.
        currentLevel = level;

        // The last level's checkpoint ends the world and spends no checkpoint item.
        if (level.index == LevelCount - 1)
        {
            CompleteWorld();
        }
        else if (GameSession.User.checkpoint.HasValue)
        {
            // With a checkpoint in stock, one is spent and the save is quiet; with none, the IAP
            // popup is pushed and nothing is saved here.
            GameSession.User.checkpoint.Use();

            SaveCheckpoint(CheckpointState.Unlocked, false);
        }
        else
        {
            GameUI.GetScreen<IAPPopup>().Push();
        }
    }

    /// <summary>
    /// The first checkpoint is saved for free until a world was completed.
    /// </summary>
    public bool IsWelcomeCheckpoint()
    {
        // currentLevel is null until a checkpoint is reached, and Unity's bool conversion also
        // treats a destroyed level as false.
        return currentLevel && currentLevel.index == 0 && !TorravioData.GetGameData().hasPlayedWorld;
    }

    public void SaveCheckpoint(CheckpointState state, bool showStatus)
    {
        // Needs currentLevel, so this only works after OnLevelCheckpoint.
        currentLevel.Checkpoint.Save();

        GameSession.User.goldenMos.BankSession();

        GameUI.GetScreen<GameScreen>().PlayBankedCoins();

        WorldData data = WorldData;

        data.checkpoint = currentLevel.index;

        // Max keeps progress from dropping when an earlier checkpoint is saved again; e.g. stored
        // 0.6 and ratio 0.4 stay 0.6.
        data.progress = Mathf.Max(data.progress, currentLevel.CheckpointRatio);

        TorravioData.Save();

        ShowCheckpointStatus(state, showStatus);
    }

    public void ShowCheckpointStatus(CheckpointState state, bool showStatus)
    {
        // Analytics is told of every checkpoint status, even when no message is shown.
        Analytics.HitCheckpoint(currentLevel.index, state, false);

        if (showStatus)
        {
            // Unlocked and UnlockedWithVideo count as saved; every other state shows the not-saved
            // message.
            bool saved = state == CheckpointState.Unlocked || state == CheckpointState.UnlockedWithVideo;

            GameUI.GetScreen<MessageCallout>().Queue(saved ? "CHECKPOINT SAVED!" : "CHECKPOINT NOT SAVED", false, 1.5f, 0.2f, true);
        }
    }

    /// <summary>
    /// The last checkpoint: the coins are banked, the world's difficulty rises and the next world opens.
    /// </summary>
    private void CompleteWorld()
    {
        player.OnLevelComplete();

        GameSession.User.goldenMos.BankSession();

        WorldData data = WorldData;

        WorldState state = ApplicationUtil.WorldState;

        state.didComplete = true;

        // the difficulty played, a first run counting as easy
        state.difficulty = (Difficulty)Mathf.Max((int)data.GetDifficulty(), (int)Difficulty.Easy);

        // The stored difficulty for later runs goes up one step, capped at Nightmare, while
        // state.difficulty keeps the one just played.
        data.difficulty = Mathf.Min(data.difficulty + 1, (int)Difficulty.Nightmare);

        data.progress = 1f;

        // -1 matches no index in Awake, so the next run starts at no saved checkpoint.
        data.checkpoint = -1;

        // A world with no nextWorld unlocks nothing.
        if (definition.nextWorld)
        {
            TorravioData.GetWorldData(definition.nextWorld.index).locked = false;
        }

        TorravioData.Save();

        Analytics.HitCheckpoint(currentLevel.index, CheckpointState.Unlocked, true);

        // The popup comes two seconds later through a delayed tween.
        DOVirtual.DelayedCall(2f, () => GameUI.GetScreen<CompletePopup>().Push());
    }

    #endregion
}

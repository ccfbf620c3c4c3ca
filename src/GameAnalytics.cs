/*
 * Holds per-run counters for one world and turns running totals of coins and deaths into
 * per-checkpoint deltas. It hands itself to AnalyticsUtility at game start, at each checkpoint and
 * at the end. Reset must be called before HitCheckpoint so that the baselines are set.
 */
using System;
using UnityEngine;

// Class that manages current game state data
public class GameAnalytics
{
	public int currentDeaths;
	public int deathsAtCheckpointStart;
	public int currentCheckpoint;
	public CheckpointState checkpointState;
	public string worldName;
	public Difficulty difficulty;
	public int coinsAtCheckpointStart;
	public int coinsEarnedSinceLastCheckpoint;

	public int totalDeaths
	{
		get
		{
			// Deaths are derived from lives spent; for example, MaxLives 5 with 3 lives left gives
			// 2.
			return GameSession.MaxLives - GameSession.lives.Value;
		}
	}

	/// <summary>
	/// Reset the specified world.
	/// </summary>
	/// <param name="world">World.</param>
	public void Reset( WorldDefinition world )
	{
		currentDeaths = 0;
		deathsAtCheckpointStart = 0;
		// -1 marks that no checkpoint has been reached yet.
		currentCheckpoint = -1;
		checkpointState = CheckpointState.None;
		worldName = world.displayName;
		difficulty = world.GetDifficulty();
		
		coinsAtCheckpointStart = GameSession.User.goldenMos.Saved;
		coinsEarnedSinceLastCheckpoint = 0;
		
		AnalyticsUtility.HandleGameStartEvent( this );
	}

	/// <summary>
	/// Hits the checkpoint.
	/// </summary>
	/// <param name="index">Index.</param>
	/// <param name="state">State.</param>
	/// <param name="isEnd">If set to <c>true</c> is end.</param>
	public void HitCheckpoint( int index, CheckpointState state, bool isEnd )
	{
		currentCheckpoint = index;
		checkpointState = state;
		
		// Each delta is measured from the previous checkpoint, and then the baseline moves
		// forward. With 120 coins at the last checkpoint and 150 now, 30 are earned and 150
		// becomes the new baseline.
		coinsEarnedSinceLastCheckpoint = GameSession.User.goldenMos.Saved - coinsAtCheckpointStart;
		coinsAtCheckpointStart = GameSession.User.goldenMos.Saved;
		
		currentDeaths = totalDeaths - deathsAtCheckpointStart;
		deathsAtCheckpointStart = totalDeaths;
		
		if ( isEnd )
		{
			// The last checkpoint still gets its own checkpoint event before the level-end event.
			AnalyticsUtility.HandleGameCheckpoint( this );
			AnalyticsUtility.HandleGameEndEvent( this );
		}
		else
		{
			AnalyticsUtility.HandleGameCheckpoint( this );
		}
	}
}

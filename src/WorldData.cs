/*
 * Serializable per-world progress: lock state, chosen difficulty index, progress and checkpoint
 * index, where -1 marks none. Static helpers turn a difficulty into a coin multiplier and a 0 to 1
 * ratio, and the instance properties pass the stored index through them.
 */
using UnityEngine;
using System;

[Serializable]
public class WorldData
{
    public const int WORLDS = 5;

    public bool locked;

    public int difficulty;
    public float progress   = -1.0f;

    public int   checkpoint = -1;

    public WorldData () {}

    public bool HasCheckpoint
    { get { return this.checkpoint >= 0; } }

    public float DifficultyRatio
    { get { return WorldData.GetDifficultyRatio(this.GetDifficulty()); } }

    public int CoinMultiplier
    { get { return WorldData.GetCoinMultiplier(this.GetDifficulty()); } }

    public Difficulty GetDifficulty ()
    { return WorldData.GetDifficulty(this.difficulty); }

    #region Statics

    /// <summary>
    /// Out-of-range indices are clamped, so -3 becomes enum value 0 and 9 becomes Nightmare.
    /// </summary>
    public static Difficulty GetDifficulty (int difficulty)
    { return (Difficulty) Mathf.Clamp(difficulty, 0, (int)(Difficulty.Nightmare)); }

    /// <summary>
    /// Easy and any other unlisted difficulty earn a multiplier of 1; Hard and Nightmare use
    /// looked-up values, with 2 and 4 passed in as the fallback.
    /// </summary>
    public static int GetCoinMultiplier (Difficulty difficulty)
    {
        switch(difficulty)
        {
            default:
                return 1;

            case Difficulty.Hard:
                return ParseUtility.Instance.TryGetData("MULTIPLIER_INCREMENT_1", 2);
            case Difficulty.Nightmare:
                return ParseUtility.Instance.TryGetData("MULTIPLIER_INCREMENT_2", 4);
        }
    }

    public static float GetDifficultyRatio (Difficulty difficulty)
    {
        switch(difficulty)
        {
            default:
            case Difficulty.Easy:
                return 0.0F;
            case Difficulty.Hard:
                return 0.5F;
            case Difficulty.Nightmare:
                return 1.0F;
        }
    }
    #endregion
}

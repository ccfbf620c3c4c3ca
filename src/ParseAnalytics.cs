/*
 * Buffers gameplay events per world (death spots snapped to a grid and powerup purchases) and
 * sends them as Parse analytics queries. Each handler appends to its buffer and tries a
 * rate-limited push, clearing the buffer only when a push ran, so unsent entries carry into the
 * next query. One lastPush timestamp throttles both event kinds together. Flush sends whatever
 * remains regardless of the limit, while HandleNewWorldEntered discards it.
 */
using System.Collections.Generic;
using Parse;
using UnityEngine;

public class ParseAnalytics : MonoBehaviour
{
	private class Query
	{
		public string name;

		public ParseAnalyticsQuery.QueryItem item;

		public ParseAnalyticsQuery.QueryTerm[] terms;

		public Query(string name, ParseAnalyticsQuery.QueryItem item, ParseAnalyticsQuery.QueryTerm[] terms)
		{
			this.name = name;
			this.item = item;
			this.terms = terms;
		}
	}

	private const float PUSH_RATE = 30f;

	private string USER_ID;

	private float lastPush;

	private List<string> powerups = new List<string>();

	private List<string> deathPositions = new List<string>();

	private void Awake()
	{
		USER_ID = TorravioData.User.GetId();
	}

	public void HandlePlayerDeath(Vector2 position, string worldName, Difficulty difficulty)
	{
		// Snaps to 3-unit cells: position (7.5, -1.2) gives floor(2.5)*3 = 6 and floor(-0.4)*3 =
		// -3, so "6_-3".
		int cellSize = 3;
		int cellX = Mathf.FloorToInt(position.x / cellSize) * cellSize;
		int cellY = Mathf.FloorToInt(position.y / cellSize) * cellSize;
		string item = cellX + "_" + cellY;
		ApplicationUtil.Log("Handling player death: " + item);
		deathPositions.Add(item);
		// The query holds the whole buffer, including entries left from earlier throttled calls.
		if (PushQuery(GetDeathPositionsQuery(deathPositions, worldName, difficulty, USER_ID)))
		{
			deathPositions.Clear();
		}
	}

	public void HandlePowerupPurchased(PowerupType powerupType, int checkpoint, string worldName, Difficulty difficulty)
	{
		string item = checkpoint + "_" + powerupType.ToString();
		ApplicationUtil.Log("Handling powerup purchase: " + item);
		powerups.Add(item);
		if (PushQuery(GetPowerupQuery(powerups, worldName, difficulty, USER_ID)))
		{
			powerups.Clear();
		}
	}

	public void HandleNewWorldEntered()
	{
		ApplicationUtil.Log("New World, Clearing Parse Analytics");
		powerups.Clear();
		deathPositions.Clear();
	}

	public void Flush(string worldName, Difficulty difficulty)
	{
		ApplicationUtil.Log("Flushing Parse Analytics " + worldName + " " + difficulty);
		if (powerups.Count > 0)
		{
			RunQuery(GetPowerupQuery(powerups, worldName, difficulty, USER_ID));
		}
		if (deathPositions.Count > 0)
		{
			RunQuery(GetDeathPositionsQuery(deathPositions, worldName, difficulty, USER_ID));
		}
		powerups.Clear();
		deathPositions.Clear();
	}

	private bool PushQuery(Query query)
	{
		// Strictly more than 30 seconds since the last send; lastPush starts at 0, so nothing is
		// pushed before Time.time passes 30.
		if (Time.time - lastPush > PUSH_RATE)
		{
			RunQuery(query);
			return true;
		}
		return false;
	}

	private void RunQuery(Query query)
	{
		// Stamped even when Parse is not ready, so a skipped send still resets the throttle and
		// callers still clear their buffers.
		lastPush = Time.time;
		if (ParseUtility.Instance.ParseInitializedSuccessfully)
		{
			ParseAnalyticsQuery parseAnalyticsQuery = new ParseAnalyticsQuery(query.name);
			parseAnalyticsQuery.Query(query.item, query.terms);
		}
		else
		{
			ApplicationUtil.LogWarning("Parse not initialized!");
		}
	}

	/// <summary>
	/// Both query builders share the same World_Name, Difficulty and User terms and differ only in
	/// the item key and query name.
	/// </summary>
	private static Query GetDeathPositionsQuery(List<string> values, string worldName, Difficulty difficulty, string user)
	{
		ParseAnalyticsQuery.QueryTerm[] terms = new ParseAnalyticsQuery.QueryTerm[3]
		{
			new ParseAnalyticsQuery.QueryTerm("World_Name", worldName),
			new ParseAnalyticsQuery.QueryTerm("Difficulty", difficulty.ToString()),
			new ParseAnalyticsQuery.QueryTerm("User", user)
		};
		ParseAnalyticsQuery.QueryItem item = new ParseAnalyticsQuery.QueryItem("Death_Coords", values.ToArray());
		return new Query("DeathCounter", item, terms);
	}

	private static Query GetPowerupQuery(List<string> values, string worldName, Difficulty difficulty, string user)
	{
		ParseAnalyticsQuery.QueryTerm[] terms = new ParseAnalyticsQuery.QueryTerm[3]
		{
			new ParseAnalyticsQuery.QueryTerm("World_Name", worldName),
			new ParseAnalyticsQuery.QueryTerm("Difficulty", difficulty.ToString()),
			new ParseAnalyticsQuery.QueryTerm("User", user)
		};
		ParseAnalyticsQuery.QueryItem item = new ParseAnalyticsQuery.QueryItem("Power_Up_Counts", values.ToArray());
		return new Query("PowerUpCounter", item, terms);
	}
}

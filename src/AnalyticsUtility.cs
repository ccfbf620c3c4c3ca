/*
 * Sends the game's analytics events to Unity Analytics as custom events. Static fields hold the
 * session state those events need: play start time, per-checkpoint deaths and powerup counts, the
 * current UI screen and per-screen timings. During play, exit data is written to PlayerPrefs under
 * an "ACV_" prefix, together with a HAS_CACHED_GAME_DATA flag, so the next launch can report where
 * the previous session ended. Start waits half a second, then reports that exit event followed by
 * the launch event. GameAnalytics drives the gameplay events, and the start, end and fail events
 * each report screen timers and reset the checkpoint counters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Analytics;

// This is the main class that our game will utilize as an interaction point for analytic tracking
//	many analytic services will be coupled back into this class
public class AnalyticsUtility : MonoBehaviour 
{
	//	DATA
	private const string WORLD_DEFINITION_PATH = "World Definitions";
	/// <summary>
	/// Prepended to every key passed through CacheData and GetCacheData. HAS_CACHED_GAME_DATA is
	/// read and written without it.
	/// </summary>
	private const string PLAYER_PREFS_KEY_PREFIX = "ACV_";
	public const string EVENT_APP_LAUNCH = "APP_LAUNCH";
	public const string EVENT_SCREEN_TIMES = "SCREEN_TIMES";
	public const string EVENT_START_GAME = "START_GAME";
	public const string EVENT_EXIT_APP = "EXIT_APP";
	public const string EVENT_UNLOCK_CHECKPOINT = "UNLOCK_CHECKPOINT";
	public const string EVENT_BEAT_LEVEL = "BEAT_LEVEL";
	public const string EVENT_FAILED_LEVEL = "FAILED_LEVEL";
	public const string EVENT_SHARED_TO_FACEBOOK = "SHARED_TO_FACEBOOK";
	public const string EVENT_SHARED_TO_NATIVE = "SHARED_TO_NATIVE";
	public const string EVENT_PURCHASED_IAP = "PURCHASED_IAP";

	/// <summary>
	/// Sent with each EXIT_APP event.
	/// </summary>
	public const bool PLAYTEST_BUILD = false;
	/// <summary>
	/// Public instance field, read through Instance for the VERSION parameter of APP_LAUNCH.
	/// </summary>
	public string BUILD_VERSION;

	/// <summary>
	/// Time.unscaledTime at which the current game or checkpoint began; fail and checkpoint
	/// durations are measured from it.
	/// </summary>
	private static float gameStart = 0.0f;
	/// <summary>
	/// Starts at negative infinity so the first native share is never throttled.
	/// </summary>
	static float LAST_SHARE = float.NegativeInfinity;
	/// <summary>
	/// Maps a UI screen name to the unscaled time it was last entered. Entries are never removed.
	/// </summary>
	private static Dictionary<string, float> screenTimes = new Dictionary<string, float>();

	//	INSTANCE
	private static AnalyticsUtility _instance;
	/// <summary>
	/// Returns the component found in the scene, or creates one on a new "Analytics Utility"
	/// object.
	/// </summary>
	public static AnalyticsUtility Instance
	{
		get
		{
			if ( _instance == null )
			{
				_instance = FindObjectOfType<AnalyticsUtility>();
			}

			if ( _instance == null )
			{
				GameObject obj = new GameObject("Analytics Utility");
				_instance = obj.AddComponent<AnalyticsUtility>();
			}
			return _instance;
		}
	}

	//Cached data
	private static string cache_WorldName;
	private static int cache_currentCheckpoint;
	private static string cache_difficulty;
	/// <summary>
	/// Powerup counters raised and lowered by OnPowerupAdded and OnPowerupRemoved. They are
	/// reported at checkpoints and failures and zeroed by ResetCheckpointData.
	/// </summary>
	private static int magnetCount;
	private static int tripleJumpCount;
	private static int shieldCount;
	private static string currentUIScene;
	/// <summary>
	/// Deaths since the last reset, incremented by LogDeath.
	/// </summary>
	static int currentDeaths = 0;

	/// <summary>
	/// Names of screens entered or left since the last ReportScreenTimers, which clears the set.
	/// </summary>
	static HashSet<string> UIScreenNames = new HashSet<string>();

	//Data
	private static WorldDefinition[] _worldDefinitions;
	
	#region Callbacks
	void OnEnable()
	{
		// Clearing the cached reference makes the next Instance access look the object up again.
		// DontDestroyOnLoad keeps the object across scene loads.
		_instance = null;
		DontDestroyOnLoad(this.gameObject);
	}
	#endregion
	
	/// <summary>
	/// INIT THE ANALYTICS
	/// </summary>
	public static void Initialize()
	{
		// Touching Instance creates the component if needed; its Start then schedules the
		// app-launch events.
		Instance.ToString();
	}
	
	/// <summary>
	/// parameters is enumerated for the debug text, so it must not be null. The text lists each key
	/// and value on its own tab-separated line, followed by the AnalyticsResult, and is written
	/// through LogError.
	/// </summary>
	public static void LogEvent( string eventKey, Dictionary<string, object> parameters )
	{
		AnalyticsResult result = Analytics.CustomEvent( eventKey, parameters );
		
		StringBuilder builder = new StringBuilder();
		builder.Append( "Analytics logged event: " + eventKey );
		builder.Append("\n");
		foreach ( string key in parameters.Keys )
		{
			builder.Append( key + "\t" + parameters[key] );
			builder.Append("\n");
		}
		builder.Append( "Result: " + result.ToString() );
		
		ApplicationUtil.LogError( builder.ToString() );
	}

	public static void LogTransaction( string productID, decimal price, string currency, string receiptID, string signature )
	{
		// The purchase is recorded once as a transaction and again as a PURCHASED_IAP custom
		// event, where the decimal price is converted to float.
		Analytics.Transaction( productID, price, currency, receiptID, signature);

		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("PRODUCT", productID);
		parameters.Add("PRICE", (float)price);
		parameters.Add("CURRENCY", currency);

		LogEvent(EVENT_PURCHASED_IAP, parameters);
	}
	
	#region App Start / Cache Methods
	void Start()
	{
		ApplicationUtil.Log("Waiting on analytics to initialize");
		StartCoroutine( WaitToInitializeAnalytics() );
	}
	
	IEnumerator WaitToInitializeAnalytics()
	{
		yield return new WaitForSeconds(0.5f);
		HandleAppStartEvent();
	}
	
	/// <summary>
	/// Called when the appliation is started
	/// </summary>
	public static void HandleAppStartEvent()
	{
		//Log EXIT_APP Event
		Dictionary<string,object> exitParameters = new Dictionary<string, object>();
		// Reports the previous session. EXIT_SCENE is whatever CacheExitData last stored. The
		// difficulty, world and checkpoint fields are added only while the flag shows game data
		// was cached and not cleared by an end or fail event.
		string exitScene = GetCacheData("EXIT_SCENE", string.Empty);
		if ( !string.IsNullOrEmpty( exitScene ) )
		{
			exitParameters.Add("EXIT_SCENE", exitScene );
		}

		exitParameters.Add("PLAYTEST_BUILD", PLAYTEST_BUILD);
		
		if ( PlayerPrefs.GetInt("HAS_CACHED_GAME_DATA", 0) == 1 )
		{
			exitParameters.Add("CHECKPOINT_DIFFICULTY", GetCacheData("EXIT_DIFFICULTY", string.Empty) );
			exitParameters.Add("WORLD_NAME", GetCacheData("EXIT_WORLD", string.Empty) );
			exitParameters.Add("CHECKPOINT_INDEX", GetCacheData("EXIT_CHECKPOINT", 0) );
		}

		if ( exitParameters.Count > 0 )
			LogEvent( EVENT_EXIT_APP, exitParameters );

		//Log APP_LAUNCH Event
		PlayerPrefs.SetInt( "HAS_CACHED_GAME_DATA", 0 );
		PlayerPrefs.Save();
		Dictionary<string, object> launchParameters = new Dictionary<string, object>();
		launchParameters.Add("IS_EDITOR", Application.isEditor);
		launchParameters.Add("TOTAL_COINS", GetLifetimeCoins() );
		launchParameters.Add("VERSION", Instance.BUILD_VERSION );

		LogEvent(EVENT_APP_LAUNCH, launchParameters );
	}

	/// <summary>
	/// Called before level transition
	/// </summary>
	/// <param name="worldName">World name.</param>
	/// <param name="currentCheckpoint">Current checkpoint.</param>
	/// <param name="difficulty">Difficulty.</param>
	public static void SetGameData( string worldName, int currentCheckpoint, string difficulty )
	{
		// These cached values feed CacheExitData and the WORLD_NAME of share events.
		cache_WorldName = worldName;
		cache_currentCheckpoint = currentCheckpoint;
		cache_difficulty = difficulty;

		CacheExitData();
	}

	/// <summary>
	/// Caches the data for exit.
	/// </summary>
	public static void CacheExitData()
	{
		// Each call overwrites the stored exit data and raises the flag. PlayerPrefs.Save writes
		// it to disk right away, so it is there on the next launch even if the app is killed.
		CacheData("EXIT_SCENE", currentUIScene );
		CacheData("CURRENT_COINS", TorravioData.GetGameData().user.goldenMos.Saved );
		CacheData("EXIT_WORLD", cache_WorldName );
		CacheData("EXIT_CHECKPOINT", cache_currentCheckpoint );
		CacheData("EXIT_DIFFICULTY", cache_difficulty );
		PlayerPrefs.SetInt( "HAS_CACHED_GAME_DATA", 1 );
		PlayerPrefs.Save();
	}
	#endregion
	#region Game Events
	public static void HandleGameStartEvent( GameAnalytics gameAnalytics )
	{
		ParseUtility.Analytics.HandleNewWorldEntered();
		// gameStart is set again by ResetCheckpointData at the end of this method. CacheExitData
		// here stores the world from the last SetGameData call, not from gameAnalytics.
		gameStart = Time.unscaledTime;
		
		Dictionary<string, object> parameters = new Dictionary<string, object>();

		CacheExitData();

		parameters.Add("CHECKPOINT_DIFFICULTY", gameAnalytics.difficulty.ToString() );
		parameters.Add("WORLD_NAME", gameAnalytics.worldName );
		parameters.Add("TOTAL_COINS", GetLifetimeCoins() );
		parameters.Add("CURRENT_COINS", TorravioData.GetGameData().user.goldenMos.Saved );

		LogEvent(EVENT_START_GAME, parameters );
		ReportScreenTimers();
		ResetCheckpointData();
	}


	/// <summary>
	/// Game End
	/// </summary>
	/// <param name="gameAnalytics">Game analytics.</param>
	public static void HandleGameEndEvent( GameAnalytics gameAnalytics )
	{
		ParseUtility.Analytics.Flush(gameAnalytics.worldName, gameAnalytics.difficulty);
		CacheExitData();
		float duration = Time.unscaledTime - gameStart;
		
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("CHECKPOINT_STATE", gameAnalytics.checkpointState.ToString() );
		parameters.Add("CHECKPOINT_INDEX", gameAnalytics.currentCheckpoint );
		parameters.Add("WORLD_NAME", gameAnalytics.worldName );
		parameters.Add("CURRENT_COINS", TorravioData.GetGameData().user.goldenMos.Saved );
		parameters.Add("CHECKPOINT_DIFFICULTY", gameAnalytics.difficulty.ToString() );

		LogEvent(EVENT_BEAT_LEVEL, parameters );
		ReportScreenTimers();
		ResetCheckpointData();
		// Clearing the flag after CacheExitData means the next launch reports EXIT_SCENE without
		// the world and checkpoint fields.
		PlayerPrefs.SetInt("HAS_CACHED_GAME_DATA", 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Game fail state
	/// </summary>
	/// <param name="gameAnalytics">Game analytics.</param>
	public static void HandleGameFailedEvent( GameAnalytics gameAnalytics )
	{
		ParseUtility.Analytics.Flush(gameAnalytics.worldName, gameAnalytics.difficulty);
		CacheExitData();

		// The duration runs from the last ResetCheckpointData, so it covers the time since the
		// previous checkpoint or game start. It is sent as a float here.
		float duration = Time.unscaledTime - gameStart;
		
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("CHECKPOINT_STATE", gameAnalytics.checkpointState.ToString() );
		parameters.Add("CHECKPOINT_INDEX", gameAnalytics.currentCheckpoint );
		parameters.Add("CHECKPOINT_DEATHS", currentDeaths );
		parameters.Add("CHECKPOINT_DIFFICULTY", gameAnalytics.difficulty.ToString() );
		parameters.Add("CHECKPOINT_DURATION", duration );
		parameters.Add("MAGNETS_USED", magnetCount );
		parameters.Add("SHIELDS_USED", shieldCount );
		parameters.Add("TRIPLE_JUMPS_USED", tripleJumpCount );
		parameters.Add("CHECKPOINT_COINS_EARNED", gameAnalytics.coinsEarnedSinceLastCheckpoint );
		
		LogEvent(EVENT_FAILED_LEVEL, parameters );
		ReportScreenTimers();
		ResetCheckpointData();
		PlayerPrefs.SetInt("HAS_CACHED_GAME_DATA", 0);
		PlayerPrefs.Save();
	}
	
	//Powerup events
	public void IncrementMagnetCount()
	{
		// These are instance methods, reached through Instance from OnPowerupAdded and
		// OnPowerupRemoved; the counts they change are static and shared.
		magnetCount++;
	}
	
	public void IncrementTripleJumpCount()
	{
		tripleJumpCount++;
	}
	
	public void IncrementShieldCount()
	{
		shieldCount++;
	}
	
	public void DecrementMagnetCount()
	{
		magnetCount--;
	}
	
	public void DecrementTripleJumpCount()
	{
		tripleJumpCount--;
	}

	public void DecrementShieldCount()
	{
		shieldCount--;
	}
	
	//Checkpoint Reset
	static void ResetCheckpointData()
	{
		// Called after every start, checkpoint, end and fail report, so each report's counters
		// cover only the stretch since the previous one.
		gameStart = Time.unscaledTime;
		magnetCount = 0;
		tripleJumpCount = 0;
		shieldCount = 0;
		currentDeaths = 0;
	}

	#region Sharing
	/// <summary>
	/// Shared to facebook
	/// </summary>
	public static void HandleShareToFacebook()
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("SHARE_SCENE", currentUIScene );
		parameters.Add("TOTAL_COINS", GetLifetimeCoins() );
		parameters.Add("WORLD_NAME", cache_WorldName );
		
		LogEvent(EVENT_SHARED_TO_FACEBOOK, parameters );
	}

	/// <summary>
	/// Shared to native share
	/// </summary>
	public static void HandleShareToNative()
	{
		// Native shares are throttled: a call within 60 seconds of the last logged one is dropped.
		// For example, with a share logged at 100 s, a call at 150 s is ignored and one at 161 s
		// is logged. Facebook shares have no such limit.
		if ( Time.unscaledTime - LAST_SHARE <= 60.0f )
			return;

		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("SHARE_SCENE", currentUIScene );
		parameters.Add("TOTAL_COINS", GetLifetimeCoins() );
		parameters.Add("WORLD_NAME", cache_WorldName );

		LogEvent(EVENT_SHARED_TO_NATIVE, parameters );
		LAST_SHARE = Time.unscaledTime;
	}
	#endregion Sharing
	#endregion Game Events
	
	#region Checkpoint State
	/// <summary>
	/// Handles the checkpoint event.
	/// </summary>
	public static void HandleGameCheckpoint( GameAnalytics gameAnalytics )
	{
		float duration = Time.unscaledTime - gameStart;

		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("WORLD_NAME", gameAnalytics.worldName );
		parameters.Add("CHECKPOINT_DIFFICULTY", gameAnalytics.difficulty.ToString() );
		parameters.Add("CHECKPOINT_INDEX", gameAnalytics.currentCheckpoint );
		parameters.Add("CHECKPOINT_STATE", gameAnalytics.checkpointState.ToString() );
		// Casting to int truncates, so 12.9 seconds is reported as 12.
		parameters.Add("CHECKPOINT_DURATION", (int)duration );
		parameters.Add("CHECKPOINT_DEATHS", currentDeaths );
		parameters.Add("MAGNETS_USED", magnetCount );
		parameters.Add("SHIELDS_USED", shieldCount );
		parameters.Add("TRIPLE_JUMPS_USED", tripleJumpCount );
		parameters.Add("CHECKPOINT_COINS_EARNED", gameAnalytics.coinsEarnedSinceLastCheckpoint );
		
		LogEvent(EVENT_UNLOCK_CHECKPOINT, parameters );
		
		ResetCheckpointData();
	}
	#endregion Checkpoint State
	
	#region Scene Tracking
	//call this method when we enter a UI screen
	public static void StartUIState<T>( T arg ) where T : Component
	{
		// arg.name, the GameObject's name, is the screen key. It becomes currentUIScene and is
		// added to the report set, its cached duration is reset to 0 and its entry time is
		// recorded.
		ApplicationUtil.LogWarning("Starting UI state: " + arg.GetType().ToString() );
		currentUIScene = arg.name;

		UIScreenNames.Add(arg.name);
		CacheData(arg.name, 0.0f);

		string name = arg.name;
		if ( !screenTimes.ContainsKey( name ) )
			screenTimes.Add( name, 0.0f);

		screenTimes[name] = Time.unscaledTime;
	}

	public static void EndUIState<T>( T arg ) where T : Component
	{
		string typeName = arg.GetType().ToString();
		// If the screen was never started, timeStart stays at the current time and the duration is
		// 0. For example, a screen entered at 30 s and left at 42.5 s caches 12.5 under its name.
		float timeStart = Time.unscaledTime;

		UIScreenNames.Add(arg.name);
		if ( screenTimes.ContainsKey( arg.name ) )
		{
			timeStart =  screenTimes[ arg.name ];
		}

		float duration = Time.unscaledTime - timeStart;
		CacheData(arg.name, duration);
		ApplicationUtil.LogWarning( "Ending UI state: " + arg.name + " (" + typeName + ") for duration: " + duration );
	}

	public static void ReportScreenTimers()
	{
		Dictionary<string,object> parameters = new Dictionary<string, object>();
		foreach ( string s in UIScreenNames )
		{
			// A cached duration of 0 means the screen was entered but not yet left, so the time
			// since entry is used instead. For example, entered at 30 s and reported at 75 s gives
			// 45. Values are truncated to whole seconds.
			ApplicationUtil.Log( s + " : " + GetCacheData(s, 0.0f) );
			float dur = GetCacheData(s, 0.0f);
			if ( dur == 0.0f )
			{
				if ( screenTimes.ContainsKey(s) )
				{
					dur = Time.unscaledTime - screenTimes[s];
				}
			}
			parameters.Add(s, (int)dur);
		}

		LogEvent(EVENT_SCREEN_TIMES, parameters );

		// Clearing the set limits the next report to screens touched after this one; cached
		// durations and entry times remain.
		UIScreenNames.Clear();
	}
	#endregion Scene Tracking
	
	#region Utility / Data Methods
	/// <summary>
	/// Gets the lifetime coins.
	/// </summary>
	/// <returns>The lifetime coins.</returns>
	public static int GetLifetimeCoins()
	{
		return TorravioData.User.goldenMos.TotalSaved;
	}
	
	//	World Definitions
	private static WorldDefinition[] worldDefinitions
	{
		get
		{
			if ( _worldDefinitions == null )
			{
				// Loaded once from the Resources folder named by WORLD_DEFINITION_PATH and kept
				// for the life of the app.
				_worldDefinitions = Resources.LoadAll<WorldDefinition>( WORLD_DEFINITION_PATH );
				ApplicationUtil.Log("Loaded: " + _worldDefinitions.Length + " world definitions" );
			}
			
			return _worldDefinitions;
		}
	}
	
	/// <summary>
	/// Gets the name of the world.
	/// </summary>
	/// <returns>The world name.</returns>
	/// <param name="i">The index.</param>
	private static string GetWorldName( int i )
	{
		// Out-of-range indexes, including negative ones, give an empty name.
		if ( i >= 0 && i < worldDefinitions.Length )
			return worldDefinitions[i].displayName;
		
		return string.Empty;
	}
	
	/// <summary>
	/// Determines whether this instance is world unlocked the specified i.
	/// </summary>
	/// <returns><c>true</c> if this instance is world unlocked the specified i; otherwise, <c>false</c>.</returns>
	/// <param name="i">The index.</param>
	public static bool IsWorldUnlocked( int i )
	{
		return !TorravioData.GetWorldData( i ).locked;
	}

	/// <summary>
	/// Determines whether this instance is IAP item unlocked the specified item.
	/// </summary>
	/// <returns><c>true</c> if this instance is IAP item unlocked the specified item; otherwise, <c>false</c>.</returns>
	/// <param name="item">Item.</param>
	public static bool IsIAPItemUnlocked( IAPPowerup item )
	{
		// Items bought with coins count as unlocked when the user has a stat for them; other items
		// rely on their purchase state.
		if ( item.useCoins )
		{
			return TorravioData.User.GetStatForItem( item ).HasValue;
		}
		else
		{
			return item.IsPurchased();
		}
	}

	static string GetCacheString(string key)
	{
		// For example, "EXIT_WORLD" is stored as "ACV_EXIT_WORLD".
		return PLAYER_PREFS_KEY_PREFIX + key;
	}

	static void CacheData( string key, int value )
	{
		PlayerPrefs.SetInt( GetCacheString(key), value);
	}

	static void CacheData( string key, float value )
	{
		PlayerPrefs.SetFloat( GetCacheString(key), value);
	}

	static void CacheData( string key, bool value )
	{
		int val = value ? 1 : 0;
		PlayerPrefs.SetInt( GetCacheString(key), val);
	}

	static void CacheData( string key, string value )
	{
		PlayerPrefs.SetString( GetCacheString(key), value);
	}

	/// <summary>
	/// The type of the second argument selects the overload. The int, float and bool readers return
	/// 0, 0.0 or false for a missing key.
	/// </summary>
	static int GetCacheData( string key, int value )
	{
		return PlayerPrefs.GetInt( GetCacheString(key), 0);
	}
	
	static float GetCacheData( string key, float value )
	{
		return PlayerPrefs.GetFloat( GetCacheString(key), 0.0f);
	}

	static bool GetCacheData( string key, bool value )
	{
		int val = PlayerPrefs.GetInt( GetCacheString(key), 0);
		if ( val == 0 )
			return false;
			
		return true;
	}

	static string GetCacheData( string key, string value )
	{
		// This is the only reader that falls back to the supplied value, so
		// GetCacheData("EXIT_SCENE", string.Empty) yields an empty string when nothing was cached.
		return PlayerPrefs.GetString( GetCacheString(key), value);
	}

	public static void LogDeath()
	{
		currentDeaths++;
	}
	#endregion

	#region Furtherance & Manual Powerup Handling

	public static void OnPowerupRemoved( PowerupType powerUp )
	{
		// Powerup types other than these three leave the counters unchanged. Going through
		// Instance creates the component if it does not exist.
		switch ( powerUp )
		{
			case PowerupType.CoinMagnet:
				Instance.DecrementMagnetCount();			
				break;

			case PowerupType.Shield:
				Instance.DecrementShieldCount();
				break;

			case PowerupType.TripleJump:
				Instance.DecrementTripleJumpCount();
				break;
		}
		
	}
	public static void OnPowerupAdded( PowerupType powerUp )
	{
		
		switch ( powerUp )
		{
			case PowerupType.CoinMagnet:
				Instance.IncrementMagnetCount();			
				break;
				
			case PowerupType.Shield:
				Instance.IncrementShieldCount();
				break;
				
			case PowerupType.TripleJump:
				Instance.IncrementTripleJumpCount();
				break;
		}
	}
	#endregion
}

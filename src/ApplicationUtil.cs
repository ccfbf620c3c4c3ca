using System;
using UnityEngine;

/// <summary>
/// The application's entry point to its data and services, its logging, time, music and scenes.
/// </summary>
public static class ApplicationUtil
{
	public const string BARBERSHOP_SCENE = "Barbershop";

	public static readonly Color Red = new Color(0.86f, 0.16f, 0.18f);

	private static bool initializing;

	private static bool initialized;

	private static Action onInitialized;

	/// <summary>
	/// The world being played, or the one just left.
	/// </summary>
	public static WorldState WorldState { get; private set; }

	static ApplicationUtil()
	{
		WorldState = new WorldState();
	}

	#region Initialize

	/// <summary>
	/// Loads the saved data and starts the services once per run; calls back when the remote config is in.
	/// </summary>
	public static void Initialize(Action callback)
	{
		if (initialized)
		{
			callback();
			return;
		}
		onInitialized += callback;
		if (initializing)
		{
			return;
		}
		initializing = true;
		TorravioData.GetGameData();
		Settings.Load();
		ParseUtility.InitializeParse(OnInitialized, OnParseFailed);
		AnalyticsUtility.Initialize();
		AdvertisingUtility.InitializeAdvertising();
		IAPUtility.InitializeIAP();
	}

	private static void OnParseFailed(string failureMessage)
	{
		LogWarning("Parse failed to initialize: " + failureMessage);
		OnInitialized();
	}

	private static void OnInitialized()
	{
		initialized = true;
		initializing = false;
		Action callbacks = onInitialized;
		onInitialized = null;
		if (callbacks != null)
		{
			callbacks();
		}
	}

	#endregion

	#region Log

	public static void Log(object message)
	{
		Debug.Log(message);
	}

	public static void LogWarning(object message)
	{
		Debug.LogWarning(message);
	}

	public static void LogError(object message)
	{
		Debug.LogError(message);
	}

	#endregion

	#region Time

	public static void Pause()
	{
		Time.timeScale = 0f;
	}

	public static void Resume()
	{
		Time.timeScale = Malee.Hive.Util.TimeUtil.timeScale;
	}

	#endregion

	#region Music

	public static void PlayMusic(string name)
	{
		AudioController.PlayMusic(name);
	}

	/// <summary>
	/// Plays a music once, then loops another.
	/// </summary>
	public static void PlayMusic(string name, float volume, string thenLoopName)
	{
		AudioObject music = AudioController.PlayMusic(name, volume);
		if (music != null)
		{
			music.completelyPlayedDelegate = delegate { PlayMusic(thenLoopName); };
		}
	}

	#endregion

	#region Scenes

	public static void LoadWorld(WorldState state)
	{
		WorldState = state;
		int index = state.world.index;
		TorravioData.GetGameData().lastPlayedWorld = index;
		TorravioData.Save();
		AnalyticsUtility.SetGameData(state.world.displayName, TorravioData.GetWorldData(index).checkpoint, state.difficulty.ToString());
		Application.LoadLevel(state.world.name);
	}

	public static void LoadBarbershop()
	{
		TorravioData.Save();
		Application.LoadLevel(BARBERSHOP_SCENE);
	}

	#endregion

	public static string ColoredString(Color color, string text)
	{
		return string.Format("<color=#{0:X2}{1:X2}{2:X2}>{3}</color>", (int)(color.r * 255), (int)(color.g * 255), (int)(color.b * 255), text);
	}
}

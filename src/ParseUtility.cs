/*
 * Fetches the remote Parse config at startup, falls back to the cached config when offline or the
 * fetch fails, and serves typed values from it with caller-supplied defaults. WaitOnInitialize
 * runs a connectivity test, then ParseConfig.GetAsync. The task continuation only sets properties,
 * and the coroutine polls InitializingParse before activating the config and calling success or
 * failure. Until a config is processed, every TryGetData returns its default. The same singleton
 * object also hosts the ParseAnalytics component.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;
using UnityEngine;

public class ParseUtility : MonoBehaviour
{
	public delegate void InitializationFailed(string failureMessage);

	public delegate void InitializationSucceeded();

	public const string MULTIPLIER_INCREMENT_1 = "MULTIPLIER_INCREMENT_1";

	public const string MULTIPLIER_INCREMENT_2 = "MULTIPLIER_INCREMENT_2";

	public const string COIN_VALUE = "COIN_VALUE";

	public const string PICKUP_VALUE = "PICKUP_VALUE";

	public const string BRO_VALUE = "BRO_VALUE";

	public const string BASE_LIVES = "BASE_LIVES";

	public const string BOOST_AD = "BOOST_AD";

	private static ParseUtility _instance;

	private static ParseAnalytics _analytics;

	public static string[] TORRAVIO_MESSAGING = new string[10]
	{
		"TORRAVIO_MESSAGING_1",
		"TORRAVIO_MESSAGING_2",
		"TORRAVIO_MESSAGING_3",
		"TORRAVIO_MESSAGING_4",
		"TORRAVIO_MESSAGING_5",
		"TORRAVIO_MESSAGING_6",
		"TORRAVIO_MESSAGING_7",
		"TORRAVIO_MESSAGING_8",
		"TORRAVIO_MESSAGING_9",
		"TORRAVIO_MESSAGING_10"
	};

	private static List<string> TORRAVIO_MESSAGES;

	private static int torravioMessageIndex = 0;

	private static bool isFirstRequest = true;

	private static ParseConfig activeConfig = null;

	public static ParseUtility Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Object.FindObjectOfType<ParseUtility>();
			}
			if (_instance == null)
			{
				GameObject gameObject = new GameObject("Parse Utility");
				_instance = gameObject.AddComponent<ParseUtility>();
			}
			return _instance;
		}
	}

	public static ParseAnalytics Analytics
	{
		get
		{
			if (_analytics == null)
			{
				// Reuses a ParseAnalytics already on the singleton's object, otherwise adds one
				// there.
				_analytics = Instance.GetComponent<ParseAnalytics>() ?? Instance.gameObject.AddComponent<ParseAnalytics>();
			}
			return _analytics;
		}
	}

	private bool InitializingParse { get; set; }

	private ParseConfig PendingConfig { get; set; }

	public bool ParseInitializedSuccessfully { get; private set; }

	private string ParseException { get; set; }

	private void OnEnable()
	{
		_instance = null;
		Object.DontDestroyOnLoad(base.gameObject);
	}

	public void Initialize(InitializationSucceeded success, InitializationFailed failure)
	{
		StartCoroutine(WaitOnInitialize(success, failure));
	}

	private IEnumerator WaitOnInitialize(InitializationSucceeded success, InitializationFailed failure)
	{
		yield return new WaitForSeconds(0.5f);
		InitializingParse = true;
        PendingConfig = null;
		ParseInitializedSuccessfully = false;
        ParseException = string.Empty;
        ApplicationUtil.Log("Waiting for Parse");
        // Any error from this test request skips the Parse fetch entirely.
        WWW internetConnectionTest = new WWW("http://google.com");
        yield return internetConnectionTest;
        if (internetConnectionTest.error != null)
        {
            ParseException = internetConnectionTest.error;
            ApplicationUtil.LogError("Parse: Not Connected to Internet. Using Cached Config.");
            InitializingParse = false;
            // The cached config is still applied, but ParseInitializedSuccessfully stays false, so
            // failure runs with the error text.
            PendingConfig = ParseConfig.CurrentConfig;
            ParseInitializedSuccessfully = false;
        }
        else
        {
            // Each branch assigns PendingConfig before clearing InitializingParse, so the polling
            // loop never moves on before the config is stored.
            ParseConfig.GetAsync().ContinueWith((Task<ParseConfig> t) =>
            {
                ParseConfig result = null;
                if (t.IsFaulted)
                {
                    ApplicationUtil.Log(t.Exception.ToString());
                    ParseException = t.Exception.ToString();
                    ApplicationUtil.LogError("Parse: Failed to fetch. Using Cached Config.");
                    result = ParseConfig.CurrentConfig;
                    PendingConfig = result;
                    ParseInitializedSuccessfully = false;
                    InitializingParse = false;
                }
                else
                {
                    ApplicationUtil.Log("Parse: Fetch successful.");
                    result = t.Result;
                    PendingConfig = result;
                    ParseInitializedSuccessfully = true;
                    InitializingParse = false;
                }
            });
        }
		while (InitializingParse)
		{
			yield return new WaitForSeconds(0f);
		}
        // A null config is ignored, leaving any earlier activeConfig in place.
        ProcessConfig(PendingConfig);
		
		if (ParseInitializedSuccessfully)
		{
			success();
		}
		else
		{
			failure(ParseException);
		}
	}

	public static void InitializeParse(InitializationSucceeded success, InitializationFailed failure)
	{
		Instance.Initialize(success, failure);
	}

	/// <summary>
	/// Builds the list once from the config keys, skipping empty values. An empty result is rebuilt
	/// on the next call, which covers calls made before the config loaded. The first successful
	/// request always returns entry 0, whatever random is. With 3 messages the sequential path then
	/// returns 1, 2, 0, 1, and so on.
	/// </summary>
	public static string GetTorravioMessage(bool random)
	{
		if (TORRAVIO_MESSAGES == null || TORRAVIO_MESSAGES.Count == 0)
		{
			TORRAVIO_MESSAGES = new List<string>();
			for (int i = 0; i < TORRAVIO_MESSAGING.Length; i++)
			{
				string message = Instance.TryGetData(TORRAVIO_MESSAGING[i], string.Empty);
				if (string.IsNullOrEmpty(message))
				{
					continue;
				}
				TORRAVIO_MESSAGES.Add(message);
			}
		}
		if (TORRAVIO_MESSAGES.Count == 0)
		{
			return string.Empty;
		}
		string result = string.Empty;
		if (isFirstRequest)
		{
			isFirstRequest = false;
			result = TORRAVIO_MESSAGES[0];
			// The modulo keeps the index valid when only one message exists, since 1 % 1 is 0.
			torravioMessageIndex = 1 % TORRAVIO_MESSAGES.Count;
		}
		else if (random)
		{
			// Unity's int Random.Range excludes the upper bound, so every index 0 to Count-1 is
			// possible.
			result = TORRAVIO_MESSAGES[Random.Range(0, TORRAVIO_MESSAGES.Count)];
		}
		else
		{
			result = TORRAVIO_MESSAGES[torravioMessageIndex];
			torravioMessageIndex = (torravioMessageIndex + 1) % TORRAVIO_MESSAGES.Count;
		}
		return result;
	}

	private static void ProcessConfig(ParseConfig config)
	{
		if (config == null)
		{
			ApplicationUtil.Log("Null config!");
			return;
		}
		ApplicationUtil.Log("Processing parse config: " + config);
		activeConfig = config;
	}

	/// <summary>
	/// The overload is picked by the default's type, so passing 0f reads a float. A missing key
	/// logs a warning and returns the default, and no config returns it silently.
	/// </summary>
	public int TryGetData(string key, int data = 0)
	{
		if (activeConfig == null)
		{
			return data;
		}
		int result;
		if (!activeConfig.TryGetValue<int>(key, out result))
		{
			ApplicationUtil.LogWarning("No config entry for: " + key);
			result = data;
		}
		return result;
	}

	public string TryGetData(string key, string data = "")
	{
		if (activeConfig == null)
		{
			return data;
		}
		string result;
		if (!activeConfig.TryGetValue<string>(key, out result))
		{
			ApplicationUtil.LogWarning("No config entry for: " + key);
			result = data;
		}
		return result;
	}

	public float TryGetData(string key, float data = 0f)
	{
		if (activeConfig == null)
		{
			return data;
		}
		float result;
		if (!activeConfig.TryGetValue<float>(key, out result))
		{
			ApplicationUtil.LogWarning("No config entry for: " + key);
			result = data;
		}
		return result;
	}

	public bool TryGetData(string key, bool data = false)
	{
		if (activeConfig == null)
		{
			return data;
		}
		bool result;
		if (!activeConfig.TryGetValue<bool>(key, out result))
		{
			ApplicationUtil.LogWarning("No config entry for: " + key);
			result = data;
		}
		return result;
	}
}

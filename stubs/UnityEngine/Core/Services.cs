// Stand-in for the Unity engine (UnityEngine): Debug, Application, Screen, Input, PlayerPrefs, SystemInfo, LayerMask, Gizmos, WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine("[log] " + message);
		public static void LogWarning(object message) => Console.WriteLine("[warning] " + message);
		public static void LogError(object message) => Console.WriteLine("[error] " + message);
		public static void LogException(Exception exception) => LogError(exception);
	}

	public static class Application
	{
		/// <summary>
		/// Fixed values here: never the editor, always playing and always Android, whatever machine
		/// runs it.
		/// </summary>
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static RuntimePlatform platform => RuntimePlatform.Android;
		/// <summary>
		/// Writes the address to the console instead of opening it, as Unity does.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine("[url] " + url);
		public static void LoadLevel(string name) => Host.LoadScene(name);
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed 1280 by 720 screen, where Unity reports the real display's size.
		/// </summary>
		public static int width => 1280;
		public static int height => 720;
	}

	public enum TouchPhase { Began, Ended }
	public struct Touch
	{
		/// <summary>
		/// Every touch reports finger 0 here; Unity gives each finger in contact its own id.
		/// </summary>
		public int fingerId => 0;
		public Vector2 position { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public static class Input
	{
		internal static readonly Queue<Vector2> touches = new Queue<Vector2>();
		internal static readonly Queue<(int button, Vector2 point)> clicks = new Queue<(int, Vector2)>();
		static readonly List<Touch> current = new List<Touch>();
		static int down = -1;
		public static int touchCount => current.Count;
		public static Touch GetTouch(int index) => current[index];
		public static Vector3 mousePosition { get; private set; }
		public static bool GetMouseButtonDown(int button) => down == button;
		// the frame's input: a touch that began last frame ends, a queued one begins; likewise a mouse button
		internal static void NextFrame()
		{
			bool began = current.Count > 0 && current[0].phase == TouchPhase.Began;
			current.Clear();
			if (began) current.Add(new Touch { position = last, phase = TouchPhase.Ended });
			else if (touches.Count > 0) { last = touches.Dequeue(); current.Add(new Touch { position = last, phase = TouchPhase.Began }); }
			down = -1;
			if (clicks.Count > 0) { var c = clicks.Dequeue(); down = c.button; mousePosition = c.point; }
		}
		static Vector2 last;
		internal static void Clear() { touches.Clear(); clicks.Clear(); current.Clear(); down = -1; mousePosition = Vector3.zero; }
	}

	public static class PlayerPrefs
	{
		class Store { public Dictionary<string, int> ints { get; set; } = new(); public Dictionary<string, float> floats { get; set; } = new(); public Dictionary<string, string> strings { get; set; } = new(); }
		internal static bool loaded;
		static Store store;
		static string FilePath => Path.Combine(Host.DataFolder, "playerprefs.json");
		static Store S
		{
			get
			{
				if (!loaded) { loaded = true; store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store(); }
				return store;
			}
		}
		static void Drop(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }
		public static int GetInt(string key, int defaultValue = 0) => S.ints.TryGetValue(key, out var v) ? v : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0) => S.floats.TryGetValue(key, out var v) ? v : defaultValue;
		public static string GetString(string key, string defaultValue = "") => S.strings.TryGetValue(key, out var v) ? v : defaultValue;
		public static void SetInt(string key, int value) { Drop(key); S.ints[key] = value; }
		public static void SetFloat(string key, float value) { Drop(key); S.floats[key] = value; }
		public static void SetString(string key, string value) { Drop(key); S.strings[key] = value; }
		public static void Save()
		{
			Directory.CreateDirectory(Host.DataFolder);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(S));
		}
	}

	public static class SystemInfo
	{
		// stable per data folder, in the form of a device id
		public static string deviceUniqueIdentifier => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(Path.GetFullPath(Host.DataFolder)))).ToLowerInvariant();
	}

	[Serializable] public struct LayerMask
	{
		internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();   // the host's
		int m_Mask;
		public static implicit operator int(LayerMask m) => m.m_Mask;
		public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
		public static int GetMask(params string[] layerNames) { int m = 0; foreach (var p in names) if (layerNames.Contains(p.Value)) m |= 1 << p.Key; return m; }
	}

	public static class Gizmos
	{
		public static Color color;
		public static Matrix4x4 matrix;
		/// <summary>
		/// Both draw calls do nothing here; in Unity they draw into the Scene view.
		/// </summary>
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}


	// A download that never leaves the machine: done on the next frame, error "offline" when Host.Offline.
	public class WWW
	{
		readonly int frame = Time.frameCount;
		readonly bool offline = Host.Offline;
		public WWW(string url) { }
		public bool isDone => Time.frameCount > frame;
		public string error => isDone && offline ? "offline" : null;
	}
}

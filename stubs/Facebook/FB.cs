// Stand-in for the Facebook SDK for Unity (FB, FBResult, Facebook.MiniJSON): a local sign-in and Graph service.
// Init answers at once, Login signs a local user in (fails when the device is offline), Feed records the post, API keeps the scores posted to
// /me/scores (in memory, for this run) and answers /app/scores with them as Graph JSON. Nothing leaves the machine.
// The game posts and asks only when logged in.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Facebook
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate(FBResult result);
	public enum HttpMethod { GET, POST }

	public class FBResult
	{
		public FBResult(string text, string error = null) { Text = text; Error = error; }
		public string Text { get; private set; }
		public string Error { get; private set; }
	}

	public static class FB
	{
		const string LocalId = "100000000000001", LocalName = "Local Player";
		static readonly Dictionary<string, Dictionary<string, object>> scores = new Dictionary<string, Dictionary<string, object>>();
		public static readonly List<Dictionary<string, object>> Posts = new List<Dictionary<string, object>>();

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return UserId != null; } }
		public static string UserId { get; private set; }

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			Debug.Log("[Facebook] initialized");
			onInitComplete();
		}

		public static void Login(string scope, FacebookDelegate callback)
		{
			if (Host.Offline) { Debug.Log("[Facebook] login failed: offline"); callback(new FBResult("", "offline")); return; }
			UserId = LocalId;
			Debug.Log("[Facebook] logged in as " + LocalName + " (" + LocalId + "), permissions: " + scope);
			callback(new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "is_logged_in", true }, { "user_id", LocalId } })));
		}

		public static void Logout()
		{
			UserId = null;
			Debug.Log("[Facebook] logged out");
		}

		public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string mediaSource,
			string actionName, string actionLink, string reference, Dictionary<string, string[]> properties, FacebookDelegate callback)
		{
			string id = LocalId + "_" + (Posts.Count + 1);
			Posts.Add(new Dictionary<string, object> { { "caption", linkCaption } });
			Debug.Log("[Facebook] posted to the feed: " + linkCaption + " | " + linkName + " | " + link + " | " + picture);
			callback(new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "id", id } })));
		}

		// POST /me/scores (formData: score) or GET /app/scores
		public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData)
		{
			FBResult result;
			if (method == HttpMethod.POST)
			{
				long score = long.Parse(formData["score"]);
				scores[UserId] = new Dictionary<string, object> { { "score", score }, { "user", new Dictionary<string, object> { { "id", UserId }, { "name", LocalName } } } };
				Debug.Log("[Facebook] score " + score + " stored for " + UserId);
				result = new FBResult("true");
			}
			else result = new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "data", scores.Values.OrderByDescending(d => (long)d["score"]).Cast<object>().ToList() } }));
			Debug.Log("[Facebook] " + method + " " + query + " -> " + result.Text);
			callback(result);
		}
	}
}

namespace Facebook.MiniJSON
{
	// JSON to Dictionary<string, object>, List<object>, long, double, string, bool and null, and back.
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (string.IsNullOrEmpty(json)) return null;
			try { using (var doc = JsonDocument.Parse(json)) return Convert(doc.RootElement); }
			catch (JsonException) { return null; }
		}

		static object Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
				case JsonValueKind.Array: return e.EnumerateArray().Select(Convert).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out var l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string Serialize(object obj) => JsonSerializer.Serialize(obj);
	}
}

// Stand-in for the Parse SDK for Unity (Parse): the game's server, kept on the machine. ParseConfig.GetAsync serves
// the config file that ships beside the stand-in (Parse/parse-config.json in the output folder); ParseObject and
// ParseQuery keep the saved objects in memory for this run. Tasks complete at once.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
	public class ParseConfig
	{
		const string CacheKey = "Parse.CurrentConfig";
		static ParseConfig current;
		readonly Dictionary<string, object> values;

		ParseConfig(Dictionary<string, object> values) { this.values = values; }

		/// <summary>The last fetched config, kept in PlayerPrefs as the device's cache (empty before any fetch).</summary>
		public static ParseConfig CurrentConfig
		{
			get { return current ?? new ParseConfig(Facebook.MiniJSON.Json.Deserialize(PlayerPrefs.GetString(CacheKey, "{}")) as Dictionary<string, object>); }
		}

		public static Task<ParseConfig> GetAsync()
		{
			var json = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Parse", "parse-config.json")));
			current = new ParseConfig(json);
			PlayerPrefs.SetString(CacheKey, Facebook.MiniJSON.Json.Serialize(json));
			Debug.Log("[Parse] config fetched: " + json.Count + " values");
			return Task.FromResult(current);
		}

		public bool TryGetValue<T>(string key, out T result)
		{
			result = default;
			if (!values.TryGetValue(key, out var value)) return false;
			try { result = (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture); return true; }
			catch (System.Exception) { return false; }
		}

		public override string ToString()
		{
			return "{" + string.Join(", ", values.Select(v => v.Key + "=" + v.Value)) + "}";
		}
	}

	public class ParseObject
	{
		internal static readonly List<ParseObject> saved = new List<ParseObject>();
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public ParseObject(string className) { ClassName = className; }

		internal string ClassName { get; private set; }
		string objectId;

		public object this[string key] { set { values[key] = value; } }

		public bool ContainsKey(string key) { return values.ContainsKey(key); }

		public T Get<T>(string key) => (T)values[key];

		public Task SaveAsync()
		{
			if (objectId == null)
			{
				// The id comes from counting saved objects, not from a server as in Parse; saving
				// the same object again keeps its id and its single entry.
				objectId = "obj" + (saved.Count + 1);
				saved.Add(this);
			}
			Debug.Log("[Parse] saved " + ClassName + " " + objectId);
			return Task.CompletedTask;
		}

		internal object Value(string key) { return values.TryGetValue(key, out var v) ? v : null; }
	}

	public class ParseQuery<T> where T : ParseObject
	{
		readonly string className;
		readonly List<KeyValuePair<string, object>> terms = new List<KeyValuePair<string, object>>();

		public ParseQuery(string className) { this.className = className; }

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			var q = new ParseQuery<T>(className);
			q.terms.AddRange(terms);
			q.terms.Add(new KeyValuePair<string, object>(key, value));
			return q;
		}

		public Task<T> FirstOrDefaultAsync()
		{
			return Task.FromResult(ParseObject.saved.OfType<T>()
				.FirstOrDefault(o => o.ClassName == className && terms.All(t => Equals(o.Value(t.Key), t.Value))));
		}
	}
}

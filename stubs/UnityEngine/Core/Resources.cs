// Stand-in for the Unity engine (UnityEngine): Resources — ScriptableObjects from JSON files, Texture2D from PNG files (size from the header, blank pixels).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Loads assets from files under the host's resources folder, a JSON file ahead of a PNG of the
	/// same path, and caches each by path so repeated loads give the same instance. A JSON asset's
	/// ScriptableObject is cached before Fill sets its fields through Value, which loads object
	/// references by path and recurses into arrays and nested objects; then it gets Awake and
	/// OnEnable.
	/// </summary>
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		static Object Load(string path, Type type)
		{
			if (string.IsNullOrEmpty(path)) return null;
			var file = Path.Combine(Host.ResourcesFolder, path);
			if (File.Exists(file + ".json")) { var o = Json(path, file + ".json"); return type.IsInstanceOfType(o) ? o : null; }
			return File.Exists(file + ".png") && type.IsAssignableFrom(typeof(Texture2D)) ? Texture(path, file + ".png") : null;
		}
		// the assets of that type in the folder (and below): its JSON files
		public static T[] LoadAll<T>(string path) where T : Object
		{
			var dir = Path.Combine(Host.ResourcesFolder, path);
			if (!Directory.Exists(dir)) return new T[0];
			return Directory.EnumerateFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => Load<T>(Path.GetRelativePath(Host.ResourcesFolder, f)[..^5])).Where(o => o != null).ToArray();
		}
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var k in cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList()) cache.Remove(k);
		}

		static Texture2D Texture(string path, string file)
		{
			if (cache.TryGetValue(path, out var o)) return (Texture2D)o;
			var h = new byte[24];
			using (var s = File.OpenRead(file)) s.ReadExactly(h);
			int Be(int i) => h[i] << 24 | h[i + 1] << 16 | h[i + 2] << 8 | h[i + 3];
			var t = new Texture2D(Be(16), Be(20)) { name = Path.GetFileName(path) };
			cache[path] = t;
			return t;
		}

		// a ScriptableObject: "$type" names the class; fields by name; cached before its fields are read, so assets may refer to each other
		static Object Json(string path, string file)
		{
			if (cache.TryGetValue(path, out var o)) return o;
			using var doc = JsonDocument.Parse(File.ReadAllText(file));
			var root = doc.RootElement;
			var name = root.GetProperty("$type").GetString();
			if (!types.TryGetValue(name, out var type))
				types[name] = type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
					.FirstOrDefault(t => t.Name == name && typeof(ScriptableObject).IsAssignableFrom(t));
			if (type == null) { Debug.LogError($"Resources: unknown type {name} in {path}"); return null; }
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serializer.InitFields(so, 0);
			so.name = Path.GetFileName(path);
			cache[path] = so;
			Fill(so, root);
			Engine.Send(so, "Awake");
			Engine.Send(so, "OnEnable");
			return so;
		}
		static void Fill(object target, JsonElement e)
		{
			var fields = Serializer.Fields(target.GetType());
			foreach (var p in e.EnumerateObject())
			{
				var f = fields.FirstOrDefault(x => x.Name == p.Name);
				if (f != null) f.SetValue(target, Value(p.Value, f.FieldType));
			}
		}
		static object Value(JsonElement e, Type t)
		{
			if (t == typeof(string)) return e.GetString();
			if (t.IsEnum) return Enum.Parse(t, e.GetString());
			if (t == typeof(bool)) return e.GetBoolean();
			if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t);
			if (typeof(Object).IsAssignableFrom(t)) return Load(e.GetString(), t);
			if (t.IsArray)
			{
				var items = e.EnumerateArray().Select(x => Value(x, t.GetElementType())).ToArray();
				var a = Array.CreateInstance(t.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
				return a;
			}
			var o = Serializer.New(t);
			if (!t.IsValueType) Serializer.InitFields(o, 0);
			Fill(o, e);
			return o;
		}
	}
}

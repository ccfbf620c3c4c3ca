// Stand-in for the Unity engine (UnityEngine): Resources — ScriptableObjects from JSON files, Texture2D/Sprite from PNG files (size from the header, blank pixels).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type type)
		{
			if (string.IsNullOrEmpty(path)) return null;
			var file = Path.Combine(Host.ResourcesFolder, path);
			if (File.Exists(file + ".json")) { var o = Json(path, file + ".json"); return type.IsInstanceOfType(o) ? o : null; }
			if (File.Exists(file + ".png"))
			{
				if (type == typeof(Sprite)) return Cached(path + "#sprite", () => { var t = Texture(path, file + ".png"); return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)); });
				if (type.IsAssignableFrom(typeof(Texture2D))) return Texture(path, file + ".png");
			}
			return null;
		}
		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static Object[] LoadAll(string path, Type type)
		{
			var dir = Path.Combine(Host.ResourcesFolder, path);
			var found = new List<Object>();
			if (Directory.Exists(dir))
				foreach (var f in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				{
					var ext = Path.GetExtension(f);
					if (ext != ".json" && ext != ".png") continue;
					var rel = Path.GetRelativePath(Host.ResourcesFolder, f).Replace('\\', '/');
					var o = Load(rel.Substring(0, rel.Length - ext.Length), type);
					if (o) found.Add(o);
				}
			var r = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) r.SetValue(found[i], i);
			return (Object[])r;
		}
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var k in cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList()) cache.Remove(k);
		}

		static Object Cached(string key, Func<Object> make)
		{
			if (cache.TryGetValue(key, out var o)) return o;
			o = make();
			o.name = Path.GetFileName(key.Split('#')[0]);
			return cache[key] = o;
		}
		static Texture2D Texture(string path, string file) => (Texture2D)Cached(path, () =>
		{
			var h = new byte[24];
			using (var s = File.OpenRead(file)) s.ReadExactly(h);
			int Be(int i) => h[i] << 24 | h[i + 1] << 16 | h[i + 2] << 8 | h[i + 3];
			return new Texture2D(Be(16), Be(20));
		});

		// a ScriptableObject: "$type" names the class; fields by name; cached before its fields are read, so assets may refer to each other
		static Object Json(string path, string file)
		{
			if (cache.TryGetValue(path, out var o)) return o;
			using var doc = JsonDocument.Parse(File.ReadAllText(file));
			var root = doc.RootElement;
			var name = root.GetProperty("$type").GetString();
			if (!types.TryGetValue(name, out var type))
				types[name] = type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
					.FirstOrDefault(t => (t.Name == name || t.FullName == name) && typeof(ScriptableObject).IsAssignableFrom(t));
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
				var f = fields.FirstOrDefault(x => x.Name == p.Name) ?? fields.FirstOrDefault(x => x.GetCustomAttributes<FormerlySerializedAsAttribute>().Any(a => a.oldName == p.Name));
				if (f != null) f.SetValue(target, Value(p.Value, f.FieldType));
			}
		}
		static object Value(JsonElement e, Type t)
		{
			if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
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
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (System.Collections.IList)Activator.CreateInstance(t);
				foreach (var x in e.EnumerateArray()) l.Add(Value(x, t.GetGenericArguments()[0]));
				return l;
			}
			var o = Serializer.New(t);
			if (!t.IsValueType) Serializer.InitFields(o, 0);
			Fill(o, e);
			return o;
		}
	}
}

// Stand-in for the Unity engine (UnityEngine): the player loop — object registry, lifecycle messages, frames, Time, the host API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>Unity's part, driven by the host program and tests (stand-in only).</summary>
	public static class Host
	{
		static string data;
		public static string DataFolder
		{
			get => data ??= Environment.GetEnvironmentVariable("RUNMORUN_DATA") is { Length: > 0 } d ? d : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".runmorun");
			set { data = value; PlayerPrefs.loaded = false; }
		}
		public static string ResourcesFolder { get; } = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static bool Offline { get; set; } = Environment.GetEnvironmentVariable("RUNMORUN_OFFLINE") == "1";
		public static void RegisterScene(string name, Action build) => Engine.scenes[name] = build;
		public static bool HasScene(string name) => Engine.scenes.ContainsKey(name);
		public static string CurrentScene => Engine.scene;
		/// <summary>
		/// Outside a frame the scene is rebuilt at once, unlike Unity, where LoadScene always
		/// completes on a later frame; inside a frame it waits until the frame ends.
		/// </summary>
		public static void LoadScene(string name) { if (Engine.inFrame) Engine.pendingScene = name; else Engine.Load(name); }
		public static void Step() => Engine.Frame();
		public static void Run(float seconds) { for (int i = (int)Math.Round(seconds * 60); i > 0; i--) Engine.Frame(); }
		public static void Touch(Vector2 screenPoint) => Input.touches.Enqueue(screenPoint);
		public static void Mouse(int button, Vector2 screenPoint) => Input.clicks.Enqueue((button, screenPoint));
		public static void DefineLayer(int layer, string name) => LayerMask.names[layer] = name;
		public static void Quit()
		{
			foreach (var c in Engine.components.ToArray()) if (c) Engine.Send(c, "OnApplicationQuit");
			PlayerPrefs.Save();
		}
		public static void Reset()
		{
			foreach (var g in Engine.objects.ToArray()) if (g && g.transform._parent is null) Engine.DestroyNow(g);
			Engine.objects.Clear(); Engine.components.Clear(); Engine.coroutines.Clear(); Engine.invokes.Clear(); Engine.destroys.Clear();
			Engine.pendingScene = Engine.scene = null;
			Engine.building = Engine.inFrame = Engine.inFixed = false;
			Engine.fixedAcc = 0;
			Time.time = Time.unscaledTime = Time.dt = Time.udt = 0;
			Time.frameCount = 0; Time.timeScale = 1; Time.fixedDeltaTime = 0.02f;
			Input.Clear();
			PlayerPrefs.loaded = false;
			Resources.cache.Clear();
		}
	}

	public static class Time
	{
		internal static float dt, udt;
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		/// <summary>
		/// This advances by exactly 1/60 per Step whatever the wall clock does, unlike Unity, where
		/// it is real time since startup.
		/// </summary>
		public static float realtimeSinceStartup => unscaledTime;
		public static float deltaTime => Engine.inFixed ? fixedDeltaTime : dt;
		public static float unscaledDeltaTime => udt;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1;
		public static int frameCount { get; internal set; }
	}

	internal static class Engine
	{
		internal const float Frame60 = 1f / 60;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly List<Object> destroys = new List<Object>();
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static string scene, pendingScene;
		internal static bool building, inFrame, inFixed;
		internal static int phase; // 0 = the frame, 1 = end of frame (for coroutines)
		internal static float fixedAcc;
		internal class Invocation { public MonoBehaviour owner; public string method; public float at; }

		#region messages
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static MethodInfo Find(Type t, string name)
		{
			if (methods.TryGetValue((t, name), out var m)) return m;
			for (var b = t; b != null && b != typeof(Object) && m == null; b = b.BaseType)
				m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return methods[(t, name)] = m;
		}
		internal static bool Send(object target, string name, object arg = null)
		{
			var m = Find(target.GetType(), name);
			if (m == null) return false;
			try { m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogError($"Failed to call function {name} of class {target.GetType().Name}: {e.Message}"); }
			return true;
		}
		// the game sends with DontRequireReceiver only
		internal static void Message(IEnumerable<GameObject> gos, string name, object value)
		{
			foreach (var g in gos.ToArray()) foreach (var c in g.comps.ToArray()) if (!c.destroyed) Send(c, name, value);
		}
		#endregion

		#region lifecycle
		internal static IEnumerable<GameObject> Tree(GameObject go, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy) yield break;
			yield return go;
			foreach (var t in go.transform.children.ToArray()) foreach (var g in Tree(t.go, includeInactive)) yield return g;
		}
		internal static void Wake(Component c)
		{
			if (c.destroyed || !c.go.activeInHierarchy) return;
			if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
			if (!c.live && c.IsOn && !c.destroyed && c.go.activeInHierarchy) { c.live = true; Send(c, "OnEnable"); }
		}
		internal static void Awaken(GameObject go)
		{
			if (building || !go.activeInHierarchy) return;
			foreach (var c in go.comps.ToArray()) Wake(c);
			foreach (var t in go.transform.children.ToArray()) if (t.go.active) Awaken(t.go);
		}
		internal static void Sleep(GameObject go)
		{
			foreach (var c in go.comps.ToArray())
			{
				if (c.live) { c.live = false; Send(c, "OnDisable"); }
				if (c is MonoBehaviour m) StopCoroutines(m);
			}
			foreach (var t in go.transform.children.ToArray()) if (t.go.active) Sleep(t.go);
		}
		internal static void Changed(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (was && !now) Sleep(go); else if (!was && now) Awaken(go);
		}
		internal static void StopCoroutines(MonoBehaviour m) { foreach (var c in coroutines.ToArray()) if (ReferenceEquals(c.owner, m)) c.Stop(); }

		internal static Transform AddTransform(GameObject go, Type type)
		{
			var t = (Transform)Activator.CreateInstance(type, true);
			t.go = go;
			go.transform = t;
			go.comps.Insert(0, t);
			components.Add(t);
			return t;
		}
		internal static Component AddComponent(GameObject go, Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				var old = go.transform;
				if (old.GetType() == type) return old;
				var t = (RectTransform)AddTransform(go, type);
				go.comps.Remove(old); components.Remove(old); old.destroyed = true;
				t.m_LocalRotation = old.m_LocalRotation; t.m_LocalScale = old.m_LocalScale;
				t._parent = old._parent;
				if (t._parent is not null) t._parent.children[t._parent.children.IndexOf(old)] = t;
				t.localPosition = old.m_LocalPosition;
				t.children = old.children;
				foreach (var c in t.children) c._parent = t;
				return t;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && go.GetComponent(t) is null) go.AddComponent(t);
			var comp = (Component)Activator.CreateInstance(type, true);
			comp.go = go;
			Serializer.InitFields(comp, 0);
			go.comps.Add(comp);
			components.Add(comp);
			if (!building && go.activeInHierarchy) Wake(comp);
			return comp;
		}

		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			if (o is GameObject go)
			{
				if (go.activeInHierarchy) Sleep(go);
				var tree = Tree(go, true).ToList();
				foreach (var g in tree) foreach (var c in g.comps.ToArray()) if (c.awoken && !c.destroyed) Send(c, "OnDestroy");
				go.transform._parent?.children.Remove(go.transform);
				foreach (var g in tree)
				{
					g.destroyed = true;
					objects.Remove(g);
					foreach (var c in g.comps) { c.destroyed = true; components.Remove(c); }
				}
				invokes.RemoveAll(i => i.owner.destroyed);
			}
			else
			{
				var c = (Component)o;
				if (c.live) { c.live = false; Send(c, "OnDisable"); }
				if (c is MonoBehaviour m) { StopCoroutines(m); invokes.RemoveAll(i => ReferenceEquals(i.owner, m)); }
				if (c.awoken) Send(c, "OnDestroy");
				c.go.comps.Remove(c);
				components.Remove(c);
				c.destroyed = true;
			}
		}

		internal static Object Clone(Object original)
		{
			var map = new Dictionary<Object, Object>();
			var src = original as GameObject ?? ((Component)original).gameObject;
			var pairs = new List<(Component, Component)>();
			GameObject CloneGo(GameObject s, Transform p)
			{
				var g = new GameObject(true) { name = s.name, active = s.active, layer = s.layer, tag = s.tag };
				map[s] = g;
				foreach (var c in s.comps)
				{
					var n = (Component)Activator.CreateInstance(c.GetType(), true);
					n.go = g; g.comps.Add(n); components.Add(n); map[c] = n; pairs.Add((c, n));
					if (n is Transform t) { g.transform = t; t._parent = p; p?.children.Add(t); }
				}
				foreach (var ch in s.transform.children) CloneGo(ch.go, g.transform);
				return g;
			}
			var root = CloneGo(src, null);
			foreach (var (a, b) in pairs) Serializer.Copy(a, b, map);
			root.name = src.name + "(Clone)";
			root.transform.position = src.transform.position;
			root.transform.rotation = src.transform.rotation;
			Awaken(root);
			return original is GameObject ? root : map[original];
		}

		internal static void Load(string name)
		{
			if (!scenes.TryGetValue(name, out var build)) { Debug.LogError($"Level '{name}' (-1) couldn't be loaded because it has not been added to the build settings."); return; }
			foreach (var g in objects.ToArray()) if (g && g.transform._parent is null && !g.keep) DestroyNow(g);
			scene = name;
			building = true;
			try { build(); }
			finally { building = false; }
			foreach (var g in objects.ToArray()) if (g && g.activeInHierarchy) foreach (var c in g.comps.ToArray()) Wake(c);
		}
		#endregion

		#region frame
		internal static void Frame()
		{
			inFrame = true;
			Time.frameCount++;
			// Every frame counts as exactly 1/60 of a second, unlike Unity, which measures the
			// real time between frames; so Run(1) gives 60 frames and adds about 1 to time at
			// timeScale 1.
			Time.udt = Frame60;
			Time.dt = Frame60 * Time.timeScale;
			Time.unscaledTime += Frame60;
			Time.time += Time.dt;
			Input.NextFrame();
			phase = 0;
			Destroys();
			Starts();
			fixedAcc += Time.dt;
			while (fixedAcc >= Time.fixedDeltaTime - 1e-5f)
			{
				fixedAcc -= Time.fixedDeltaTime;
				// Time.time keeps the frame's value during these steps, unlike Unity, where it
				// gives the fixed-step time inside FixedUpdate; with the default 0.02 step and
				// 1/60 frames, five frames in six run one step and the sixth runs none.
				inFixed = true;
				try { Phase("FixedUpdate"); Physics2D.Simulate(Time.fixedDeltaTime); }
				finally { inFixed = false; }
			}
			Starts();
			Phase("Update");
			foreach (var i in invokes.ToArray())
			{
				if (!invokes.Contains(i) || Time.time < i.at) continue;
				invokes.Remove(i);
				if (!Send(i.owner, i.method)) Debug.LogError($"Trying to Invoke method: {i.owner.GetType().Name}.{i.method} couldn't be called.");
			}
			Coroutines();
			Phase("LateUpdate");
			Destroys();
			phase = 1;
			Coroutines();
			phase = 0;
			Destroys();
			inFrame = false;
			if (pendingScene != null) { var s = pendingScene; pendingScene = null; Load(s); }
		}
		static void Starts() { foreach (var c in components.ToArray()) if (c.live && !c.started && !c.destroyed) { c.started = true; Send(c, "Start"); } }
		static void Phase(string name) { foreach (var c in components.ToArray()) if (c.live && c.started && !c.destroyed) Send(c, name); }
		static void Coroutines()
		{
			foreach (var c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (!c.owner || !c.owner.go.activeInHierarchy) c.Stop();
				else if (c.Ready(phase)) c.Step();
			}
		}
		static void Destroys()
		{
			var due = destroys.ToArray();
			destroys.Clear();
			foreach (var d in due) DestroyNow(d);
		}
		#endregion
	}

	/// <summary>What Unity's serializer does with fields: which are serialized, creating nulls, deep copies for Instantiate.</summary>
	internal static class Serializer
	{
		static readonly Assembly stubs = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		internal static bool Marked(FieldInfo f) => f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		internal static bool Serializable(Type t) =>
			t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
			(t.IsArray ? t.GetArrayRank() == 1 && Serializable(t.GetElementType())
			: t.IsGenericType ? t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])
			: t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t));
		// the serialized fields of a type; a stand-in type (this assembly) keeps all its state except [NonSerialized]
		internal static FieldInfo[] Fields(Type t)
		{
			if (fields.TryGetValue(t, out var f)) return f;
			var l = new List<FieldInfo>();
			for (var b = t; b != null && b != typeof(object); b = b.BaseType)
				foreach (var fi in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((fi.Attributes & FieldAttributes.NotSerialized) == 0 && !fi.IsInitOnly && !typeof(Delegate).IsAssignableFrom(fi.FieldType) && (b.Assembly == stubs || Marked(fi) && Serializable(fi.FieldType)))
						l.Add(fi);
			return fields[t] = l.ToArray();
		}
		internal static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		/// <summary>
		/// Nesting stops at depth 7 here, unlike Unity, whose serializer goes ten levels deep
		/// before it stops.
		/// </summary>
		internal static void InitFields(object o, int depth)
		{
			foreach (var f in Fields(o.GetType()))
			{
				if (!Marked(f)) continue;
				var t = f.FieldType;
				var v = f.GetValue(o);
				if (v == null)
				{
					if (t == typeof(string)) f.SetValue(o, "");
					else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(t));
					else if (depth < 7 && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t) && Serializable(t)) { v = New(t); f.SetValue(o, v); InitFields(v, depth + 1); }
				}
				else if (depth < 7 && !t.IsValueType && !t.IsGenericType && !t.IsArray && t != typeof(string) && !(v is Object) && Serializable(t)) InitFields(v, depth + 1);
			}
		}
		internal static void Copy(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (var f in Fields(src.GetType())) f.SetValue(dst, Value(f.GetValue(src), map, 0));
		}
		static object Value(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var r) ? r : o;
				case string _: return v;
				case Array a:
					var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) na.SetValue(Value(a.GetValue(i), map, depth), i);
					return na;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (var x in l) nl.Add(Value(x, map, depth));
					return nl;
			}
			var t = v.GetType();
			if (t.IsValueType || depth >= 7 || !t.IsDefined(typeof(SerializableAttribute), false) || v is Delegate) return v;
			var n = New(t);
			foreach (var f in Fields(t)) f.SetValue(n, Value(f.GetValue(v), map, depth + 1));
			return n;
		}
	}
}

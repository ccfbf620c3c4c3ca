// Stand-in for the Unity engine (UnityEngine): GameObject, Component, Behaviour, MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> comps = new List<Component>();
		[NonSerialized] internal bool active = true, keep;
		[NonSerialized] Transform _transform;
		public int layer;
		public string tag = "Untagged";

		internal GameObject(bool raw) { Engine.objects.Add(this); }
		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components) : this(true)
		{
			this.name = name;
			Engine.AddTransform(this, components.Any(t => t == typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
			foreach (var t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
		}

		public Transform transform { get => _transform; internal set => _transform = value; }
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
		public void SetActive(bool value)
		{
			if (active == value || destroyed) return;
			bool was = activeInHierarchy;
			active = value;
			Engine.Changed(this, was);
		}
		public Component AddComponent(Type type) => Engine.AddComponent(this, type);
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component GetComponent(Type type) => comps.FirstOrDefault(c => type.IsInstanceOfType(c));
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t is not null; t = t.parent)
				if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is { } c) return (T)(object)c;
			return default;
		}
		public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Engine.Tree(this, includeInactive).SelectMany(g => g.comps).OfType<T>().ToArray();

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		/// <summary>
		/// Options are ignored, so a missing receiver stays silent even with RequireReceiver,
		/// unlike Unity, which logs an error then; BroadcastMessage below does the same.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options) => Engine.Message(new[] { this }, methodName, value);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => Engine.Message(Engine.Tree(this, false), methodName, null);
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		[NonSerialized] internal bool awoken, started, live;
		internal virtual bool IsOn => true;
		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go.name; set => go.name = value; }
		/// <summary>
		/// There is only a setter, so reading Component.tag does not compile against this stub,
		/// unlike Unity, where it returns the GameObject's tag.
		/// </summary>
		public string tag { set => go.tag = value; }
		public bool CompareTag(string t) => go.tag == t;
		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		internal override bool IsOn => m_Enabled;
		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (destroyed || go is null) return;
				if (value) { if (awoken && go.activeInHierarchy) Engine.Wake(this); }
				else if (live) { live = false; Engine.Send(this, "OnDisable"); }
			}
		}
		public bool isActiveAndEnabled => m_Enabled && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!go.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!"); return null; }
			var c = new Coroutine { owner = this, routine = routine };
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopAllCoroutines() => Engine.StopCoroutines(this);

		public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Time.time + time });
	}

	public sealed class WaitForEndOfFrame { }
	public sealed class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		object wait;
		float until;
		int frame;
		int phase;

		internal void Stop() { done = true; Engine.coroutines.Remove(this); }

		// Whether the thing this coroutine yielded is over, seen from the given phase (0 = after Update, 1 = end of frame).
		internal bool Ready(int ph)
		{
			if (frame == Time.frameCount && phase == ph) return false;
			switch (wait)
			{
				case WaitForEndOfFrame _: return ph == 1;
				case WaitForSeconds _: return ph == 0 && Time.time >= until;
				case WWW w: return ph == 0 && w.isDone;
				case Coroutine c: return ph == 0 && c.done;
				default: return ph == 0;
			}
		}

		internal void Step()
		{
			try
			{
				if (!routine.MoveNext()) { Stop(); return; }
			}
			catch (Exception e) { Stop(); Debug.LogException(e); return; }
			wait = routine.Current;
			frame = Time.frameCount;
			phase = Engine.phase;
			if (wait is WaitForSeconds w) until = Time.time + w.seconds;
			else if (wait is IEnumerator ie) wait = owner.StartCoroutine(ie);
		}
	}
}

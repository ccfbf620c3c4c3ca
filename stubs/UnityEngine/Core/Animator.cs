// Stand-in for the Unity engine (UnityEngine): Animator (parameters, the played state, events and state behaviours the host attaches), StateMachineBehaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name) h = (h ^ c) * 16777619;
			names[(int)h] = name;
			return (int)h;
		}

		[NonSerialized] Dictionary<int, object> parameters = new Dictionary<int, object>();
		List<(string state, float time, string function)> events = new List<(string, float, string)>();
		List<(string state, StateMachineBehaviour behaviour)> behaviours = new List<(string, StateMachineBehaviour)>();
		[NonSerialized] string state;
		[NonSerialized] float stateTime;
		[NonSerialized] bool entering;

		/// <summary>Stand-in only: an animation event — SendMessage(function) on this GameObject when <paramref name="state"/> has played for <paramref name="time"/> seconds (0 = on entering).</summary>
		public void AddEvent(string state, float time, string function) => events.Add((state, time, function));
		/// <summary>Stand-in only: a StateMachineBehaviour whose OnStateEnter runs when <paramref name="state"/> starts playing.</summary>
		public void AddBehaviour(string state, StateMachineBehaviour behaviour) => behaviours.Add((state, behaviour));

		/// <summary>
		/// Layer and normalizedTime are ignored, so the state always restarts from time 0, unlike
		/// Unity, which starts it at the given normalized time.
		/// </summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { state = stateName; stateTime = 0; entering = true; }
		public void Play(int stateNameHash) => Play(names[stateNameHash]);

		/// <summary>
		/// Parameters are only stored here and never cause transitions, unlike Unity, where they
		/// drive the state machine.
		/// </summary>
		public void SetBool(int id, bool value) => parameters[id] = value;
		public void SetFloat(int id, float value) => parameters[id] = value;
		public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
		public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
		public void SetTrigger(int id) => parameters[id] = true;
		public void ResetTrigger(int id) => parameters[id] = false;

		void Update()
		{
			if (state == null) return;
			var s = state;
			if (entering)
			{
				entering = false;
				foreach (var b in behaviours.ToArray()) if (b.state == s) b.behaviour.OnStateEnter(this, default, 0);
				Fire(s, float.NegativeInfinity, 0);
				if (s != state || entering) return;
			}
			float prev = stateTime;
			stateTime += Time.deltaTime;
			Fire(s, prev, stateTime);
		}
		void Fire(string s, float from, float to)
		{
			foreach (var e in events.ToArray())
				if (e.state == s && e.time > from && e.time <= to && state == s && gameObject) SendMessage(e.function, SendMessageOptions.DontRequireReceiver);
		}
	}

	public struct AnimatorStateInfo { }

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
}

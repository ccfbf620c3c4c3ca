// Stand-in for Unity's events (UnityEngine.Events): UnityAction delegates and UnityEvents with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		readonly List<Delegate> listeners = new List<Delegate>();

		protected void Add(Delegate call) { listeners.Add(call); }
		/// <summary>
		/// Removes one matching listener, while Unity removes every match.
		/// </summary>
		protected void Remove(Delegate call) { listeners.Remove(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		// a listener added or removed while invoking takes effect from the next Invoke
		protected Delegate[] Calls() { return listeners.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void Invoke() { foreach (UnityAction call in Calls()) call(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls()) call(arg0); }
	}
}

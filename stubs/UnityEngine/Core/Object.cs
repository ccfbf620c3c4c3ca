// Stand-in for the Unity engine (UnityEngine): Object (fake-null, Instantiate, Destroy, Find), ScriptableObject, attributes, enums.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string _name = "";
		public virtual string name { get => _name; set => _name = value; }
		public override string ToString() => $"{name} ({GetType().FullName})";
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();
		public static bool operator ==(Object a, Object b)
		{
			bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => o is not null && !o.destroyed;

		public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original);

		public static void Destroy(Object obj) { if (obj) Engine.destroys.Add(obj); }
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
		public static void DontDestroyOnLoad(Object obj)
		{
			var go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go) go.keep = true;
		}
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectsOfType(typeof(T)).FirstOrDefault();
		public static Object[] FindObjectsOfType(Type type)
		{
			var r = new List<Object>();
			foreach (var go in Engine.objects.ToArray())
			{
				if (!go || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) r.Add(go);
				foreach (var c in go.comps) if (type.IsInstanceOfType(c)) r.Add(c);
			}
			return r.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			var o = (T)Activator.CreateInstance(typeof(T), true);
			Serializer.InitFields(o, 0);
			Engine.Send(o, "Awake");
			Engine.Send(o, "OnEnable");
			return o;
		}
	}

	/// <summary>
	/// Only DontRequireReceiver exists here, as value 0; Unity also has RequireReceiver as 0, which
	/// makes DontRequireReceiver 1 there.
	/// </summary>
	public enum SendMessageOptions { DontRequireReceiver }
	public enum Space { World }
	public enum RuntimePlatform { Android = 11 }
	/// <summary>
	/// Unity's TextAnchor has nine members starting at UpperLeft, so these four carry other numbers
	/// here than there.
	/// </summary>
	public enum TextAnchor { UpperCenter, MiddleLeft, MiddleRight, LowerCenter }

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class SelectionBase : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type a) { m_Type0 = a; }
		public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
		public RequireComponent(Type a, Type b, Type c) { m_Type0 = a; m_Type1 = b; m_Type2 = c; }
	}
	public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName, int order) { } }
	public class CreateAssetMenu : Attribute { }
	public abstract class PropertyAttribute : Attribute { }
	/// <summary>
	/// The bounds are dropped; Unity's RangeAttribute keeps them in its min and max fields.
	/// </summary>
	public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
}

namespace UnityEngine.Serialization
{
	// no field of the game carries it; Player.cs has the namespace in its usings
	public class FormerlySerializedAsAttribute : Attribute { }
}

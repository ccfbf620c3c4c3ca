// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform _parent;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		[SerializeField] internal Vector3 m_LocalPosition;
		[SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
		[SerializeField] internal Vector3 m_LocalScale = Vector3.one;

		public Transform parent { get => _parent; set => SetParent(value, true); }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
		public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
		public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value.x, value.y, value.z); }
		public Vector3 position
		{
			get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
			set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => _parent is null ? m_LocalRotation : _parent.rotation * m_LocalRotation;
			set => m_LocalRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}
		public Vector3 lossyScale => _parent is null ? m_LocalScale : Vector3.Scale(_parent.lossyScale, m_LocalScale);
		public Matrix4x4 localToWorldMatrix => default; // read only for gizmos, which are never drawn

		public Vector3 TransformPoint(Vector3 p)
		{
			var w = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return _parent is null ? w : _parent.TransformPoint(w);
		}
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var l = _parent is null ? p : _parent.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(m_LocalRotation) * (l - localPosition), m_LocalScale);
		}
		static Vector3 Div(Vector3 a, Vector3 s) => new Vector3(s.x == 0 ? 0 : a.x / s.x, s.y == 0 ? 0 : a.y / s.y, s.z == 0 ? 0 : a.z / s.z);

		public void Translate(Vector3 v) => position += rotation * v;
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
		/// <summary>
		/// The relativeTo argument is ignored, so the turn is always about world axes, which Unity
		/// does only for Space.World.
		/// </summary>
		public void Rotate(float x, float y, float z, Space relativeTo) => rotation = Quaternion.Euler(x, y, z) * rotation; // Space.World

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			bool was = go.activeInHierarchy;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			_parent?.children.Remove(this);
			_parent = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				rotation = wr;
				m_LocalScale = p is null ? ws : Div(ws, p.lossyScale);
				position = wp;
			}
			Engine.Changed(go, was);
		}
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				Transform next = null;
				foreach (var c in t.children) if (c.name == part) { next = c; break; }
				if (next is null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string name) => Find(name);
		/// <summary>
		/// Every root reports index 0 here, where Unity gives its place among the scene's root
		/// objects.
		/// </summary>
		public int GetSiblingIndex() => _parent is null ? 0 : _parent.children.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			// A root keeps its place here; Unity reorders it among the scene's root objects.
			if (_parent is null) return;
			var l = _parent.children;
			l.Remove(this);
			l.Insert(Mathf.Clamp(index, 0, l.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
	}

	public sealed class RectTransform : Transform
	{
		[SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_AnchoredPosition, m_SizeDelta = new Vector2(100, 100), m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
		public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
		public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
		public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
		public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

		Rect ParentRect => _parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
		// the point of the parent's rect (in its local space) the anchored position is measured from
		Vector2 AnchorRef { get { var p = ParentRect; return p.position + Vector2.Scale(p.size, m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot)); } }
		public override Vector3 localPosition
		{
			get { var r = AnchorRef + m_AnchoredPosition; return new Vector3(r.x, r.y, m_LocalPosition.z); }
			set { m_AnchoredPosition = (Vector2)value - AnchorRef; m_LocalPosition.z = value.z; }
		}
		public Rect rect
		{
			get
			{
				var size = Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
				return new Rect(-Vector2.Scale(m_Pivot, size), size);
			}
		}
		internal void SetSizeWithCurrentAnchors(int i, float size)
		{
			var s = m_SizeDelta;
			s[i] = size - ParentRect.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
			m_SizeDelta = s;
		}
	}
}

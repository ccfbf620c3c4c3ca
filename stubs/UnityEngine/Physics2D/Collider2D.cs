// Stand-in for the Unity engine (UnityEngine): 2D physics — colliders (axis-aligned: rotation is ignored).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Colliders join a static list while enabled, which Physics2D reads; Shape turns offset,
	/// position and scale into a world box or a circle scaled by its larger axis, and Overlap tests
	/// two shapes within a tolerance.
	/// </summary>
	public abstract class Collider2D : Behaviour
	{
		internal static readonly List<Collider2D> registered = new List<Collider2D>();
		public bool isTrigger;
		public Vector2 offset;
		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
		internal abstract Shape2D Shape();
		internal void OnEnable() { if (!registered.Contains(this)) registered.Add(this); }
		internal void OnDisable() => registered.Remove(this);
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		internal override Shape2D Shape()
		{
			Vector2 c = transform.TransformPoint(offset), s = transform.lossyScale, h = new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y)) / 2;
			return new Shape2D { min = c - h, max = c + h };
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal override Shape2D Shape()
		{
			Vector2 c = transform.TransformPoint(offset), s = transform.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			return new Shape2D { min = c - Vector2.one * r, max = c + Vector2.one * r, r = r, round = true };
		}
	}

	/// <summary>A collider's world shape: its box, or a circle (round) inside that box.</summary>
	internal struct Shape2D
	{
		public Vector2 min, max;
		public float r;
		public bool round;
		public Vector2 center => (min + max) / 2;

		/// <summary>Whether two shapes overlap or lie within tol of each other.</summary>
		public static bool Overlap(Shape2D a, Shape2D b, float tol)
		{
			if (a.min.x > b.max.x + tol || b.min.x > a.max.x + tol || a.min.y > b.max.y + tol || b.min.y > a.max.y + tol) return false;
			if (!a.round && !b.round) return true;
			if (a.round && b.round) return (a.center - b.center).magnitude <= a.r + b.r + tol;
			Shape2D c = a.round ? a : b, q = a.round ? b : a;
			Vector2 p = c.center, d = p - new Vector2(Mathf.Clamp(p.x, q.min.x, q.max.x), Mathf.Clamp(p.y, q.min.y, q.max.y));
			return d.magnitude <= c.r + tol;
		}
	}
}

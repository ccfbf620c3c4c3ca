// Stand-in for the Unity engine (UnityEngine): 2D physics — the simulation step (integration, push-out of dynamic
// bodies from static/kinematic colliders, collision and trigger messages) and the queries (casts against boxes; a
// circle is cast against as its bounding box).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Vector2 point;
		public float distance;
	}

	public struct ContactPoint2D
	{
		public Vector2 point, normal;
	}

	public class Collision2D
	{
		public Collider2D collider;
		public ContactPoint2D[] contacts;
		public GameObject gameObject => collider.gameObject;
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0, -9.81f);
		const float Skin = 0.01f, Tol = 1e-3f, E = 1e-5f; // contact distance, query tolerance, overlap epsilon
		static Dictionary<Pair, ContactPoint2D> contacts = new Dictionary<Pair, ContactPoint2D>();
		static HashSet<Pair> triggers = new HashSet<Pair>();

		struct Pair : IEquatable<Pair>
		{
			public Collider2D a, b;
			public Pair(Collider2D a, Collider2D b) { this.a = a; this.b = b; }
			public bool Equals(Pair o) => ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b) || ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a);
			public override int GetHashCode() => RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
		}

		public static void Simulate(float step)
		{
			Rigidbody2D.registered.RemoveAll(b => !b);
			Collider2D.registered.RemoveAll(c => !c);
			foreach (var body in Rigidbody2D.registered.ToArray()) body.Integrate(step);

			var cs = Collider2D.registered.ToArray();
			int n = cs.Length;
			var bodies = Rigidbody2D.registered.ToDictionary(b => b.transform);
			var rb = cs.Select(c => Body(c.transform, bodies)).ToArray();
			var shapes = cs.Select(c => c.Shape()).ToArray();
			var touching = new Dictionary<Pair, ContactPoint2D>();
			// a dynamic body's solid colliders against the solid colliders of static and kinematic objects
			for (int i = 0; i < n; i++)
			{
				var body = rb[i];
				if (!body || body.isKinematic || cs[i].isTrigger) continue;
				shapes[i] = cs[i].Shape();
				var normals = new Dictionary<int, Vector2>();
				for (int j = 0; j < n; j++)
					if (Solid(cs[j], rb[j]) && Resolve(body, cs[i], ref shapes[i], shapes[j], out var normal)) normals[j] = normal;
				for (int j = 0; j < n; j++)
				{
					if (!Solid(cs[j], rb[j]) || !Touching(shapes[i], shapes[j])) continue;
					var nrm = normals.TryGetValue(j, out var r) ? r : Side(shapes[i], shapes[j]);
					touching[new Pair(cs[i], cs[j])] = new ContactPoint2D { normal = nrm, point = Point(shapes[i], shapes[j], nrm) };
				}
			}
			// triggers: a trigger on either side and a body on either side
			for (int i = 0; i < n; i++) if (rb[i]) shapes[i] = cs[i].Shape();
			var overlaps = new HashSet<Pair>();
			for (int i = 0; i < n; i++)
			{
				if (!rb[i]) continue;
				for (int j = 0; j < n; j++)
					if (j != i && rb[j] != rb[i] && !(rb[j] && j < i) && (cs[i].isTrigger || cs[j].isTrigger) && Shape2D.Overlap(shapes[i], shapes[j], Tol))
						overlaps.Add(new Pair(cs[i], cs[j]));
			}

			var oldContacts = contacts; var oldTriggers = triggers;
			contacts = touching; triggers = overlaps;
			foreach (var p in oldContacts.Keys) if (!touching.ContainsKey(p)) Collide("OnCollisionExit2D", p, null);
			foreach (var p in oldTriggers) if (!overlaps.Contains(p)) { Send(p.a, "OnTriggerExit2D", p.b); Send(p.b, "OnTriggerExit2D", p.a); }
			foreach (var kv in touching) if (!oldContacts.ContainsKey(kv.Key)) Collide("OnCollisionEnter2D", kv.Key, kv.Value);
			foreach (var p in overlaps) if (!oldTriggers.Contains(p)) { Send(p.a, "OnTriggerEnter2D", p.b); Send(p.b, "OnTriggerEnter2D", p.a); }
		}

		static Rigidbody2D Body(Transform t, Dictionary<Transform, Rigidbody2D> bodies)
		{
			for (; t; t = t.parent) if (bodies.TryGetValue(t, out var b)) return b;
			return null;
		}

		static bool Solid(Collider2D c, Rigidbody2D body) => !c.isTrigger && (!body || body.isKinematic);

		/// <summary>Pushes the body's collider a out of b, on the side it came from in this step (least penetration when it was inside already).</summary>
		static bool Resolve(Rigidbody2D body, Collider2D c, ref Shape2D a, Shape2D b, out Vector2 normal)
		{
			normal = Vector2.zero;
			Vector2 d = body.position - body.previous, push = Vector2.zero;
			bool ox = a.max.x > b.min.x + E && a.min.x < b.max.x - E, oy = a.max.y > b.min.y + E && a.min.y < b.max.y - E;
			if (ox && a.min.y - d.y >= b.max.y - Skin && a.min.y < b.max.y) push.y = b.max.y - a.min.y;
			else if (ox && a.max.y - d.y <= b.min.y + Skin && a.max.y > b.min.y) push.y = b.min.y - a.max.y;
			else if (oy && a.max.x - d.x <= b.min.x + Skin && a.max.x > b.min.x) push.x = b.min.x - a.max.x;
			else if (oy && a.min.x - d.x >= b.max.x - Skin && a.min.x < b.max.x) push.x = b.max.x - a.min.x;
			else if (ox && oy)
			{
				float px = Math.Min(a.max.x - b.min.x, b.max.x - a.min.x), py = Math.Min(a.max.y - b.min.y, b.max.y - a.min.y);
				if (py <= px) push.y = a.center.y >= b.center.y ? b.max.y - a.min.y : b.min.y - a.max.y;
				else push.x = a.center.x <= b.center.x ? b.min.x - a.max.x : b.max.x - a.min.x;
			}
			else return false;
			normal = new Vector2(Math.Sign(push.x), Math.Sign(push.y));
			body.position += push;
			Vector2 v = body.velocity;
			if (v.x * normal.x < 0) v.x = 0;
			if (v.y * normal.y < 0) v.y = 0;
			body.velocity = v;
			a = c.Shape();
			return true;
		}

		static float GapX(Shape2D a, Shape2D b) => Math.Max(a.min.x - b.max.x, b.min.x - a.max.x);
		static float GapY(Shape2D a, Shape2D b) => Math.Max(a.min.y - b.max.y, b.min.y - a.max.y);
		static bool Touching(Shape2D a, Shape2D b) => GapX(a, b) <= Skin && GapY(a, b) <= Skin;

		/// <summary>Normal on a's side for boxes touching without a push in this step: a's bottom on b's top first (so that a
		/// body running over the seam of two boxes lands on the next one), then the other faces, then the nearer axis.</summary>
		static Vector2 Side(Shape2D a, Shape2D b) =>
			a.min.y >= b.max.y - Skin ? Vector2.up : a.max.y <= b.min.y + Skin ? Vector2.down :
			a.max.x <= b.min.x + Skin ? Vector2.left : a.min.x >= b.max.x - Skin ? Vector2.right :
			GapY(a, b) >= GapX(a, b) ? new Vector2(0, a.center.y >= b.center.y ? 1 : -1) : new Vector2(a.center.x <= b.center.x ? -1 : 1, 0);

		/// <summary>The middle of the touching edge, on b's face.</summary>
		static Vector2 Point(Shape2D a, Shape2D b, Vector2 n)
		{
			Vector2 lo = Vector2.Max(a.min, b.min), hi = Vector2.Min(a.max, b.max), m = (lo + hi) / 2;
			return n.y != 0 ? new Vector2(m.x, n.y > 0 ? b.max.y : b.min.y) : new Vector2(n.x < 0 ? b.min.x : b.max.x, m.y);
		}

		static void Collide(string message, Pair p, ContactPoint2D? contact)
		{
			var none = new ContactPoint2D[0];
			Send(p.a, message, new Collision2D { collider = p.b, contacts = contact is ContactPoint2D c ? new[] { c } : none });
			Send(p.b, message, new Collision2D { collider = p.a, contacts = contact is ContactPoint2D o ? new[] { new ContactPoint2D { point = o.point, normal = -o.normal } } : none });
		}

		/// <summary>A message to the collider's object, and to its body's object when that is another one.</summary>
		static void Send(Collider2D c, string message, object arg)
		{
			if (!c) return;
			c.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			var body = c.attachedRigidbody;
			if (body && body.gameObject != c.gameObject) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		#region Queries

		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
			=> Cast(origin, Vector2.zero, direction, distance, layerMask, results);

		public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
			=> Cast(origin, new Vector2(Math.Abs(size.x), Math.Abs(size.y)) / 2, direction, distance, layerMask, results);

		public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask)
			=> Cast(start, Vector2.zero, end - start, (end - start).magnitude, layerMask, results);

		public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask)
		{
			var area = new Shape2D { min = Vector2.Min(pointA, pointB), max = Vector2.Max(pointA, pointB) };
			int n = 0;
			foreach (var c in Live(layerMask))
				if (n < results.Length && Shape2D.Overlap(area, c.Shape(), Tol)) results[n++] = c;
			return n;
		}

		static IEnumerable<Collider2D> Live(int layerMask) => Collider2D.registered.Where(c => c && (layerMask & 1 << c.gameObject.layer) != 0);

		/// <summary>Moves a box of half size h (a point when zero) from origin along direction; hits sorted by distance.</summary>
		static int Cast(Vector2 origin, Vector2 h, Vector2 direction, float distance, int layerMask, RaycastHit2D[] results)
		{
			Vector2 dir = direction.normalized;
			var hits = new List<RaycastHit2D>();
			foreach (var c in Live(layerMask))
			{
				var s = c.Shape();
				if (!Slab(origin, dir, distance, s.min - h, s.max + h, out float t)) continue;
				Vector2 p = origin + dir * t, lo = Vector2.Max(p - h, s.min), hi = Vector2.Min(p + h, s.max);
				hits.Add(new RaycastHit2D { point = (lo + hi) / 2, distance = t });
			}
			int n = Math.Min(hits.Count, results.Length);
			hits.OrderBy(x => x.distance).Take(n).ToArray().CopyTo(results, 0);
			return n;
		}

		/// <summary>Ray against a box: entry distance; a ray starting inside hits at 0.</summary>
		static bool Slab(Vector2 o, Vector2 dir, float distance, Vector2 min, Vector2 max, out float t)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			t = 0;
			for (int k = 0; k < 2; k++)
			{
				if (Math.Abs(dir[k]) < 1e-9f) { if (o[k] < min[k] || o[k] > max[k]) return false; continue; }
				float t1 = (min[k] - o[k]) / dir[k], t2 = (max[k] - o[k]) / dir[k];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			t = Math.Max(near, 0);
			return near <= far && far >= 0 && near <= distance;
		}

		#endregion
	}
}

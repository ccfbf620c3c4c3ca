// Stand-in for the Unity engine (UnityEngine): 2D physics — rigid bodies (mass and inertia 1) and the distance joint.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }
	public enum RigidbodyConstraints2D { FreezeRotation = 4 }

	public class Rigidbody2D : Component
	{
		internal static readonly List<Rigidbody2D> registered = new List<Rigidbody2D>();
		const float AngularDrag = 0.05f;
		public Vector2 velocity;
		public float angularVelocity, gravityScale = 1, drag;
		public bool isKinematic;
		public RigidbodyConstraints2D constraints;
		internal Vector2 previous;
		float torque;

		public Vector2 position
		{
			get => transform.position;
			set => transform.position = new Vector3(value.x, value.y, transform.position.z);
		}

		public void AddForce(Vector2 force, ForceMode2D mode) => velocity += force; // the game gives impulses only

		public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
		{
			if (mode == ForceMode2D.Impulse) angularVelocity += torque * Mathf.Rad2Deg; else this.torque += torque;
		}

		internal void OnEnable() { if (!registered.Contains(this)) registered.Add(this); }
		internal void OnDisable() => registered.Remove(this);

		/// <summary>One step: gravity and torque, Unity's linear drag factor 1 / (1 + drag * dt), then the move (kinematic bodies only move).</summary>
		internal void Integrate(float dt)
		{
			previous = position;
			if (!isKinematic)
			{
				velocity = (velocity + Physics2D.gravity * gravityScale * dt) / (1 + drag * dt);
				angularVelocity = (angularVelocity + torque * Mathf.Rad2Deg * dt) / (1 + AngularDrag * dt);
			}
			torque = 0;
			position = previous + velocity * dt;
			if (constraints != RigidbodyConstraints2D.FreezeRotation && angularVelocity != 0)
				transform.rotation = Quaternion.AngleAxis(angularVelocity * dt, Vector3.forward) * transform.rotation;
			var joint = GetComponent<DistanceJoint2D>();
			if (joint && joint.enabled) joint.Apply(this);
		}
	}

	public class DistanceJoint2D : Behaviour
	{
		public Rigidbody2D connectedBody;
		public Vector2 connectedAnchor;
		public float distance = 1;
		public bool maxDistanceOnly;

		/// <summary>Keeps the body at the distance (at most the distance when maxDistanceOnly) from the anchor.</summary>
		internal void Apply(Rigidbody2D body)
		{
			Vector2 anchor = connectedBody ? connectedBody.position + connectedAnchor : connectedAnchor, d = body.position - anchor;
			float m = d.magnitude;
			if (m == 0 || m <= distance && maxDistanceOnly) return;
			Vector2 n = d / m;
			body.position = anchor + n * distance;
			float radial = Vector2.Dot(body.velocity, n);
			if (radial > 0 || !maxDistanceOnly) body.velocity -= n * radial;
		}
	}
}

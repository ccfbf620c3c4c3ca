/*
 * An accessory that detaches from the player and is flung by physics when enabled, and returns to
 * its parent in its original local pose when disabled. The launch angle, impulse strength and spin
 * are each a random value drawn from a Stat.
 */
using System;
using UnityEngine;
using Malee.Game.Data;

[RequireComponent(typeof(Rigidbody2D))]
public class PlayerAccessory : MonoBehaviour
{
    public Stat angle;
    public Stat force;
    public Stat torque;

    private Rigidbody2D body;
    private Vector3 startPosition;
    private Quaternion startRotation;

	private void Awake () 
    {
        this.body = GetComponent<Rigidbody2D>();
        this.startPosition = transform.localPosition;
        this.startRotation = transform.localRotation;
	}

    public void Enable()
    {
        // The active check makes repeated Enable calls do nothing instead of launching again.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            // The angle is in degrees, with 0 pointing along +x and 90 pointing up.
            float radians = Mathf.Deg2Rad * angle.Random;
            Vector2 impulse = new Vector2(Mathf.Cos(radians), Mathf.Sin(radians)) * force.Random;
            body.velocity = Vector2.zero;
            body.angularVelocity = 0;
            body.AddForce(impulse, ForceMode2D.Impulse);
            body.AddTorque(torque.Random, ForceMode2D.Impulse);
            // The object is unparented after the impulse so it moves freely in world space.
            transform.parent = null;
        }
    }

    public void Disable(Transform parent)
    {
        if (gameObject.activeSelf)
        {
            // Local values are kept on reparenting, then replaced by the recorded start pose.
            transform.SetParent(parent, false);
            transform.localPosition = startPosition;
            transform.localRotation = startRotation;
            gameObject.SetActive(false);
        }
    }
}

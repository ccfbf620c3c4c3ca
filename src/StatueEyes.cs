/*
 * Shifts an eye from its rest position toward the player by a fixed radius. It updates only while
 * visible, since Update is turned on and off by the visibility callbacks.
 */
using UnityEngine;
using Malee.Hive.Components;

public class StatueEyes : MonoBehaviour
{
    [SerializeField]
    private float radius = 0.15f;

    private Vector3 origin;
    private Player player;

    private void Awake()
    {
        origin = transform.localPosition;
        this.enabled = false;
    }

	void Start ()
    {
        this.player = WorldObject.Instance.GetPlayer();
	}

    void OnBecameVisible()
    {
        enabled = true;
    }

    void OnBecameInvisible()
    {
        enabled = false;
    }

	private void Update ()
    {
        Vector3 delta = transform.parent.InverseTransformPoint(player.transform.position) - origin;
        Vector3 normal = delta.normalized;
        // The eye always sits exactly radius from its origin; a zero delta normalises to zero and
        // leaves it at the origin.
        transform.localPosition = origin + normal * radius;
	}
}

/*
 * A single parallax layer. Initialize measures its sprite bounds and records where it sits in the
 * world and relative to the camera. ParallaxGroup then calls SetPosition every frame. In repeat
 * mode the layer is placed under a new parent next to one copy, and the parent jumps in whole
 * layer widths so the camera stays over the pair.
 */
using UnityEngine;
using Malee.Hive.Components;
using Malee.Hive.Util;
using System;

public class ParallaxBackground : MonoBehaviour
{
	public ParallaxType xType;
	public ParallaxType yType;
	[Range(0, 2)]
	public float ratio = 1;
	[SerializeField]
	private bool repeat;

	[NonSerialized]
	internal Vector3 cameraOrigin;
	[NonSerialized]
	internal Vector3 positionOrigin;

	public Vector3 Pivot { get; private set; }
	public Vector3 LocalBoundMin { get; private set; }
	public Vector3 LocalBoundMax { get; private set; }

	private Bounds bounds;
	private Transform[] repeats;
	private GameCamera gameCamera;
	private float LocalSize;

	internal void Initialize(GameCamera gameCamera)
	{
		this.gameCamera = gameCamera;
		this.bounds = GetComponentsInChildren<SpriteRenderer>().GetObjectBounds(true);
		// Bounds relative to the layer's position, in world units, so position + LocalBoundMax is
		// the layer's right edge.
		this.LocalBoundMin = bounds.min - transform.position;
		this.LocalBoundMax = bounds.max - transform.position;
		this.LocalSize = LocalBoundMax.x - LocalBoundMin.x;
		positionOrigin = transform.position;
		// The camera-space origin is what the Fixed and CameraMovement modes measure from.
		cameraOrigin = gameCamera.transform.InverseTransformPoint(positionOrigin);

		// Two slots means the original plus one copy.
		if (repeat) CreateRepeats(2);
	}

	internal void SetPosition(Vector3 position)
	{
		if (repeat)
		{
			// In repeat mode the computed position moves the wrapper parent, not the layer itself.
			transform.parent.position = position;
			Vector3 cameraReference = transform.parent.InverseTransformPoint(gameCamera.transform.position);
			// Example: width 20 and the camera at x 45 in parent space gives floor(2.25) = 2, so
			// the pair shifts 40 right; at -5 it gives -1 and shifts 20 left.
			float offset = Mathf.Floor(cameraReference.x / LocalSize);
			if (offset != 0)
			{
				transform.parent.Translate(offset * LocalSize, 0, 0);
				// The origins are re-recorded after a jump, so later frames compute from the new
				// place.
				this.positionOrigin = transform.position;
				this.cameraOrigin = gameCamera.transform.InverseTransformPoint(positionOrigin);
			}
		}
		else
		{
			transform.position = position;
		}
	}

	private void CreateRepeats(int count)
	{
		// A new unnamed object is inserted between the old parent and this layer, taking over the
		// layer's local position.
		var parent = new GameObject();
		parent.transform.SetParent(transform.parent);
		parent.transform.localPosition = transform.localPosition;
		transform.SetParent(parent.transform, false);
		transform.localPosition = Vector3.zero;
		repeats = new Transform[count];
		repeats[0] = transform;
		for (int i = 1; i < count; i++)
		{
			var repeat = Instantiate(gameObject);
			repeat.transform.SetParent(parent.transform, false);
			// Copy i sits i layer widths to the right.
			repeat.transform.localPosition = Vector3.right * i * LocalSize;
			repeats[i] = repeat.transform;
		}
	}
}

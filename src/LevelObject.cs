/*
 * Describes one level section, with a required checkpoint and bounds stored in the object's local
 * space. Helpers turn world positions into 0..1 level coordinates, test whether a point lies
 * inside the bounds, return world-space bounds and find the level that owns an object by walking
 * up its parents. The gizmo draws the local bounds through the object's matrix.
 */
using System;
using UnityEngine;
using Malee.Hive.Components;
using Malee.Hive.Util;

public class LevelObject : MonoBehaviour
{
	public int index 
    { 
        // The index is asked of the world object on each access; it is not cached.
        get { return WorldObject.Instance.GetLevelIndex(this); } 
    }

    /// <summary>
    /// levelMin and levelMax are world-space corners, while levelSize and levelCenter stay local.
    /// </summary>
    public Vector2 levelMin { get { return transform.TransformPoint(levelBounds.min); } }
    public Vector2 levelMax { get { return transform.TransformPoint(levelBounds.max); } }
    public Vector2 levelSize { get { return levelBounds.size; } set { levelBounds.size = value; } }
    public Vector2 levelCenter { get { return levelBounds.center; } set { levelBounds.center = value; } }

    public Vector2 globalCheckpoint { get { return checkpoint.transform.position; } }
    public CheckPoint Checkpoint { get { return checkpoint; } }
    public float CheckpointRatio { get { return WorldObject.Instance.GetProgress(globalCheckpoint.x); } }

	[SerializeField]
	private CheckPoint checkpoint;
	[SerializeField]
	private Bounds levelBounds;

	private void Awake () 
    {
		// Awake throws if no checkpoint is assigned.
		if (!checkpoint) throw new ArgumentNullException(this + " has no checkpoint defined!");
	}

	public static LevelObject GetLevelForObject (Component component)
    {
		// The search starts at the parent, so a LevelObject on the component's own GameObject is
		// not found. It returns the nearest ancestor level, or null.
		var parent = component.transform.parent;
		LevelObject level = null;
		while (!!parent && level == null){
				level = parent.GetComponent<LevelObject>();
				parent = parent.parent;
		}
		return level;
	}

	public Vector2 GetLevelPosition (Vector2 position)
    {
		return GetLevelPosition(position, Vector2.zero);
	}

	public Vector2 GetLevelPosition (Vector2 position, Vector2 screenSizeHalf)
    {
		Vector2 min = levelMin, max = levelMax;
		// Example: min.x 0, max.x 100, half screen width 10 and x 55 give InverseLerp(10, 90, 55)
		// = 0.5625. Values outside the range clamp to 0 or 1.
		position.x = Mathf.InverseLerp(min.x + screenSizeHalf.x, max.x - screenSizeHalf.x, position.x);
		position.y = Mathf.InverseLerp(min.y + screenSizeHalf.y, max.y - screenSizeHalf.y, position.y);
		return position;
	}

	public Bounds GetLevelBounds ()
    {
		// The centre is moved into world space but the size is not scaled by the transform.
		return new Bounds(transform.TransformPoint(levelCenter), levelSize);
	}

	public bool ContainsPoint (Vector3 position)
    {
		position = transform.InverseTransformPoint(position);
		// z is zeroed so only x and y decide containment.
		position.z = 0;
		return levelBounds.Contains(position);
	}

	private void OnDrawGizmos ()
    {
		DrawUtil.matrix = transform.localToWorldMatrix;
		DrawUtil.UseGizmos(Color.green);
		DrawUtil.Bounds(levelBounds);
		DrawUtil.matrix = Matrix4x4.identity;
	}
}

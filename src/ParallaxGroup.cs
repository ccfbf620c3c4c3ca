/*
 * Drives every child parallax layer. OnCameraInitialized must run before LateUpdate, because it
 * collects and initializes the layers. Each LateUpdate starts from a layer's origin and overwrites
 * each axis according to that axis's mode. The result is passed to the layer's SetPosition, which
 * handles repeat wrapping.
 */
using UnityEngine;
using Malee.Hive.Components;
using Malee.Hive.Util;

public class ParallaxGroup : MonoBehaviour
{
	private WorldObject world;
	private GameCamera gameCamera;
	private ParallaxBackground[] parallax;
	
	private void OnCameraInitialized()
	{
		this.parallax = GetComponentsInChildren<ParallaxBackground>();
		this.world = WorldObject.Instance;
		this.gameCamera = GameCamera.Instance;
		foreach (var item in parallax)
		{
			item.Initialize(gameCamera);
		}
	}

    private void LateUpdate()
    {
		// This is the camera's normalised position in the world, used by the CameraPosition mode.
		var normal = gameCamera.WorldPositionRatio;

		int i = 0;
		while (i < parallax.Length)
		{
			var item = parallax[i++];
			var position = item.positionOrigin;
			// The two modes are OR'd only to decide which blocks run. Each block writes an axis
			// only when that axis's own type equals the block's mode.
			var axis = item.xType | item.yType;

			//position relative to origin position, CameraMovement
			if ((axis & ParallaxType.CameraMovement) != 0)
			{
				Vector3 origin  = item.cameraOrigin;
				Vector3 current = gameCamera.transform.InverseTransformPoint(item.positionOrigin);
				Vector3 diff    = current - origin;
				// For an unrotated, unscaled camera this is camera + origin + (P - camera -
				// origin) * ratio. A ratio of 1 keeps the layer at its world origin P, and 0 pins
				// it to the screen. Example: origin 10, camera moved 0 to 4, ratio 0.5 gives 4 +
				// 10 - 2 = 12, so the layer moves 2.
				Vector3 movementPosition = gameCamera.transform.TransformPoint(origin) + diff * item.ratio;
				position.x = item.xType == ParallaxType.CameraMovement ? movementPosition.x : position.x;
				position.y = item.yType == ParallaxType.CameraMovement ? movementPosition.y : position.y;
			}

			//position relative to camera position, CameraPosition
			if ((axis & ParallaxType.CameraPosition) != 0)
			{
				var worldMax = world.WorldMax;
				// At ratio 0 the layer sits at its origin. At ratio 1 its right bound lines up
				// with the world's maximum, because position + LocalBoundMax = worldMax.
				position.x = item.xType == ParallaxType.CameraPosition ? Mathf.Lerp(item.positionOrigin.x, worldMax.x - item.LocalBoundMax.x, normal.x) : position.x;
				position.y = item.yType == ParallaxType.CameraPosition ? Mathf.Lerp(item.positionOrigin.y, worldMax.y - item.LocalBoundMax.y, normal.y) : position.y;
			}

			//hold on origin value, Origin
			if ((axis & ParallaxType.Origin) != 0)
			{
				var origin = item.positionOrigin;
				position.x = item.xType == ParallaxType.Origin ? origin.x : position.x;
				position.y = item.yType == ParallaxType.Origin ? origin.y : position.y;
			}

			//hold on induced position, Fixed
			if ((axis & ParallaxType.Fixed) != 0)
			{
				// The camera-space origin is mapped back through the current camera, so the layer
				// keeps the same place on screen.
				Vector3 wposition = gameCamera.transform.TransformPoint(item.cameraOrigin);
				position.x = item.xType == ParallaxType.Fixed ? wposition.x : position.x;
				position.y = item.yType == ParallaxType.Fixed ? wposition.y : position.y;
			}
			
			item.SetPosition(position);
		}
	}
}

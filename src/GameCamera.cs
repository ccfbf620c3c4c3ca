/*
 * Positions an orthographic camera over the world, keeping its view inside the world bounds, and
 * runs the opening fly-in tweens. Awake measures the half view size first, because GetPositionAt
 * clamps with it. It then snaps to the start position, turns blur off and broadcasts
 * OnCameraInitialized to the world object. While an intro tween is stored in introTween, MoveTo
 * does nothing. OnIntroComplete clears that field and asks the game to show the player, which
 * hands control back to MoveTo.
 */
using DG.Tweening;
using Malee.Hive.Components;
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Awake fetches the Camera with GetComponent, and this attribute guarantees it exists.
/// </summary>
[RequireComponent(typeof(Camera))]
public class GameCamera : SingletonBehaviour<GameCamera> {

    private WorldObject world;
    private BlurOptimized blur;
    private Vector3 moveVelocity;
    private Tweener introTween;

    [SerializeField]
    private AnimationCurve introPathCurve;

    public float moveSmoothing = 0.3f;
    public float maxSpeed = 10f;
    public float offset = 6.5f;

    public Camera Camera { get; private set; }

    public Vector2 ScreenSize { get; private set; }
    public Vector2 ScreenSizeHalf { get; private set; }

    public Vector2 WorldPositionRatio {
        get { return world.GetWorldPositionRatio(transform.position, ScreenSizeHalf); }
    }
    public float Progress {
        // Subtracting the half width measures progress from the view's left edge, not its centre.
        get { return world.GetProgressFromLocalPosition(transform.localPosition.x - ScreenSizeHalf.x); }
    }
    public BlurOptimized Blur {
        get {
            // Looked up on first use; Awake's ToggleBlur call is normally that first access.
            if (blur == null) {
                blur = GetComponent<BlurOptimized>();
            }

            return blur;
        }
    }

    void Awake() {
        world = WorldObject.Instance;
        Camera = GetComponent<Camera>();
        Camera.backgroundColor = world.Definition.backgroundColor;

        // Get camera bounds
        ScreenSizeHalf = transform.InverseTransformPoint(Camera.ScreenToWorldPoint(Vector2.zero));
        // Screen point (0,0) is the bottom-left corner, which in camera-local space is negative
        // half extents; negating gives positive values, e.g. size 5 at 16:9 gives (8.89, 5).
        ScreenSizeHalf *= -1;
        ScreenSize = ScreenSizeHalf * 2f;

        // Must follow the bounds calculation, since GetPositionAt clamps against ScreenSizeHalf.
        SnapToStart();
        ToggleBlur(false);
        WorldObject.Instance.gameObject.BroadcastMessage("OnCameraInitialized", SendMessageOptions.DontRequireReceiver);
    }

    public void PlayCheckpointIntro() {
        var targetPosition = GetPositionAt(WorldObject.Instance.GetStartPosition(false), false);
        // Starts 12 units straight above the target and descends along a 15-point path.
        var startPosition = (targetPosition + new Vector3(0f, 12f));

        introTween = transform.DOPath(GetIntroPath(startPosition, targetPosition, 15), 1.5f, PathType.CatmullRom, PathMode.Sidescroller2D, 10)
            .SetEase(Ease.InOutCubic)
            .OnComplete(OnIntroComplete);
    }

    public void PlayNewGameIntro() {
        var targetPosition = GetPositionAt(WorldObject.Instance.GetStartPosition(false), false);
        var startPosition = WorldObject.Instance.introStart;
        startPosition.z = transform.position.z;

        // Zoom camera
        // Looking along right side of player
        var targetSize = Camera.orthographicSize;
        Camera.orthographicSize = WorldObject.Instance.introZoom;

        introTween = transform.DOPath(GetIntroPath(startPosition, targetPosition, 5), 1.5f, PathType.CatmullRom, PathMode.Sidescroller2D, 10)
            .SetEase(Ease.InOutCubic)
            .OnComplete(OnIntroComplete)
            .SetDelay(1f);

        Camera.DOOrthoSize(targetSize, 2f).SetEase(Ease.InOutQuad).SetDelay(1f);
    }

    public void MoveTo(Vector3 position) {
        // Don't move camera if intro tween is running
        if (introTween == null) {
            // Vertical is disabled, so the camera keeps its current y and only tracks x.
            var targetPos = GetPositionAt(position, false);
            // moveVelocity carries between calls so SmoothDamp can ease continuously, capped at
            // maxSpeed.
            transform.position = Vector3.SmoothDamp(transform.position, targetPos, ref moveVelocity, moveSmoothing, maxSpeed);
        }
    }

    public void ToggleBlur(bool blur) {
        Blur.enabled = blur;
    }

    void OnIntroComplete() {
        introTween = null;

        // Show the player!
        TorravioGame.Instance.ShowPlayer();
    }

    /// <summary>
    /// Moves the camera to origin immediately so the tween starts there. x eases along
    /// introPathCurve while y is linear; with 5 points the deltas are 0, 0.25, 0.5, 0.75, 1.
    /// </summary>
    Vector3[] GetIntroPath(Vector3 origin, Vector3 target, int points) {
        transform.position = origin;

        Vector3[] positions = new Vector3[points];

        for (int i = 0; i < positions.Length; i++) {
            var delta = Mathf.InverseLerp(0f, positions.Length - 1, i);

            var point = new Vector3();
            point.x = Mathf.Lerp(origin.x, target.x, introPathCurve.Evaluate(delta));
            point.y = Mathf.Lerp(origin.y, target.y, delta);
            point.z = target.z;

            positions[i] = point;
        }

        return positions;
    }

    void SnapToStart() {
        transform.position = GetPositionAt(WorldObject.Instance.GetStartPosition(false), true);
    }

    Vector3 GetPositionAt(Vector3 position, bool enableVertical) {
        var min = world.WorldMin;
        var max = world.WorldMax;

        // Example: offset 6.5, target x 0, min.x 0, half width 8.89 gives 6.5, clamped up to 8.89
        // so the view never shows past the world edge.
        position.x = Mathf.Clamp(position.x + offset, min.x + ScreenSizeHalf.x, max.x - ScreenSizeHalf.x);
        // Only SnapToStart passes true; every other caller leaves y where it is.
        position.y = enableVertical == false ? transform.position.y : Mathf.Clamp(position.y, min.y + ScreenSizeHalf.y, max.y - ScreenSizeHalf.y);
        // Fixed depth keeps the camera in front of the 2D scene.
        position.z = -10f;

        return position;
    }
}

using Malee.Hive.Util;

using UnityEngine;

/// <summary>
/// Physics system for the player to handle collider size and velocity.
/// </summary>

public class PlayerPhysics
{
  public readonly Rigidbody2D body;
  public readonly Transform transform;
  public readonly BoxCollider2D boxCollider;
  public readonly PlayerTrajectory trajectory;

  // The following definitions are relative local units
  // they are tied directly to the collider size/offset and transform direction
  public readonly Vector2 colliderSize;
  /// <summary>
  /// colliderSize and colliderOffset keep the collider's values from construction and never change.
  /// The desired fields are the working copies.
  /// </summary>
  public readonly Vector2 colliderOffset;

  /// <summary>
  /// Position relative to the transform parent.
  /// </summary>
  public Vector2 desiredOffset;

  /// <summary>
  /// Size of the collider as to when it is alive.
  /// </summary>
  public Vector2 desiredSize;

  /// <summary>
  /// How fast it's supposed to be going.
  /// </summary>
  public Vector2 desiredVelocity;

  /// <summary>
  /// Last position where the player jumped from.
  /// </summary>
  public Vector3? lastJumpPosition;

  /// <summary>
  /// Normalized drag coefficient.
  /// </summary>
  private float dragForce;

  /// <summary>
  /// Physics refresh time step, 0.02 seconds.
  /// </summary>
  private float fixedDeltaTime;

  /// <summary>
  /// Optional parabola path it is following.
  /// </summary>
  private PlayerTrajectory.Parabola parabola;

  /// <summary>
  /// Initializes a new instance of the <see cref="PlayerPhysics"/> class.
  /// </summary>
  public PlayerPhysics(Player player) : this(player.transform, player.GetComponent<Rigidbody2D>(), player.GetComponent<BoxCollider2D>())
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="PlayerPhysics"/> class.
  /// </summary>
  public PlayerPhysics(Transform transform, Rigidbody2D body, BoxCollider2D boxCollider)
  {
    this.body = body;
    this.transform = transform;
    this.boxCollider = boxCollider;
    this.dragForce = PhysicsUtil.GetDragForce2D(body.drag);
    this.parabola = null;
    // The step is fixed at 0.02 rather than read from Time; GetVelocity scales it by timeScale.
    this.fixedDeltaTime = 0.02f;
    this.trajectory = new PlayerTrajectory(body);

    this.desiredVelocity = Vector2.zero;
    this.colliderSize = this.desiredSize = boxCollider.size;
    this.colliderOffset = this.desiredOffset = boxCollider.offset;
  }

  /// <summary>
  /// Retrieves the top-left corner in world space.
  /// </summary>
  /// <value>The top-left.</value>
  public Vector3 TopLeft
  {
    // Corners use the desired size and offset, so they reflect SetHeight before Refresh applies it
    // to the collider.
    get { return transform.TransformPoint(desiredOffset.x - (desiredSize.x * 0.5f), desiredOffset.y + (desiredSize.y * 0.5f), 0); }
  }

  /// <summary>
  /// Retrieves the bottom-right corner in world space.
  /// </summary>
  /// <value>The bottom-right.</value>
  public Vector3 BottomRight
  {
    get { return transform.TransformPoint(desiredOffset.x + (desiredSize.x * 0.5f), desiredOffset.y - (desiredSize.y * 0.5f), 0); }
  }

  /// <summary>
  /// Retrieves the top of the player in world space.
  /// </summary>
  /// <value>The top position.</value>
  public Vector3 HeadPosition
  {
    get { return transform.TransformPoint(desiredOffset.x, desiredOffset.y + (desiredSize.y * 0.5f), 0); }
  }

  /// <summary>
  /// Retrieves the center of the player in world space.
  /// </summary>
  /// <value>The center position.</value>
  public Vector3 CenterPosition
  {
    get { return transform.TransformPoint(desiredOffset); }
  }

  /// <summary>
  /// Retrieves the base of the player in world space.
  /// </summary>
  /// <value>The bottom position.</value>
  public Vector3 BasePosition
  {
    get { return transform.TransformPoint(desiredOffset.x, desiredOffset.y - (desiredSize.y * 0.5f), 0); }
  }

  /// <summary>
  /// Retrieves the position of the default collider size and offset.
  /// </summary>
  /// <value>The bottom position.</value>
  public Vector3 DefaultBasePosition
  {
    // This uses the construction-time collider, so SetHeight does not move it.
    get { return transform.TransformPoint(colliderOffset.x, colliderOffset.y - (colliderSize.y * 0.5f), 0); }
  }

  /// <summary>
  /// Gravity vector multiplied by the body's scale
  /// </summary>
  /// <value>The gravity.</value>
  public Vector2 gravity 
  { 
    get { return Physics2D.gravity * body.gravityScale; }
  }

  /// <summary>
  /// Velocity of the body
  /// </summary>
  /// <value>The current velocity.</value>
  public Vector2 currentVelocity
  {
    get { return body.velocity; }
  }

  /// <summary>
  /// Sets the height percentage of the player's collider without 
  /// immediately applying it.
  /// </summary>
  /// <param name="ratio">Normalized percentage</param>
  public void SetHeight(float ratio)
  {
    GetSizeAndOffset(ratio, ref desiredSize, ref desiredOffset);
  }

  /// <summary>
  /// Gets the sizes and offsets.
  /// </summary>
  /// <param name="ratio">Ratio.</param>
  /// <param name="size">Size.</param>
  /// <param name="offset">Offset.</param>
  public void GetSizeAndOffset(float ratio, ref Vector2 size, ref Vector2 offset)
  {
    // Only y changes, and the top edge stays fixed. With size.y 2, offset.y 0 and ratio 0.5, the
    // result is size.y 1 and offset.y 0.5. The top stays at 1 and the base rises from -1 to 0.
    size.y = colliderSize.y * ratio;
    offset.y = colliderOffset.y + (colliderSize.y - size.y) * 0.5f;
  }

  /// <summary>
  /// Gets a world position offset from the collider center.
  /// </summary>
  /// <returns>A world position.</returns>
  /// <param name="x">The x coordinate.</param>
  /// <param name="y">The y coordinate.</param>
  public Vector3 GetPositionFromCenter(float x, float y)
  {
    return transform.TransformPoint(desiredOffset.x + x, desiredOffset.y + y, 0);
  }

  /// <summary>
  /// Sets the desired velocity.
  /// </summary>
  /// <param name="x">The x coordinate.</param>
  public Vector2 SetVelocity(float x)
  {
    return SetVelocity(x, 0);
  }

  /// <summary>
  /// Sets the desired velocity.
  /// </summary>
  /// <param name="velocity">Velocity.</param>
  public Vector2 SetVelocity(Vector2 velocity)
  {
    return SetVelocity(velocity.x, velocity.y);
  }

  /// <summary>
  /// Sets the desired velocity.
  /// </summary>
  /// <param name="x">The x coordinate.</param>
  /// <param name="y">The y coordinate.</param>
  public Vector2 SetVelocity(float x, float y)
  {
    desiredVelocity.x = x;
    desiredVelocity.y = y;
    return desiredVelocity;
  }

  /// <summary>
  /// Moves the base of the player in world space
  /// </summary>
  /// <param name="y">The y coordinate.</param>
  public void MoveBaseTo(float y)
  {
    Vector3 position = transform.position;
    // This shifts by the gap between the target and the current base: a base at 3 with a target of
    // 1 moves the transform down 2.
    position.y += y - BasePosition.y;
    transform.position = position;
  }

  /// <summary>
  /// Moves the base of the player in world space
  /// </summary>
  /// <param name="position">Relative position.</param>
  public void MoveBaseTo(Vector3 position)
  {
    // this is the current base in local-space
    Vector3 localBase = transform.InverseTransformPoint(BasePosition);

    // overwrite the base with the desired local-position
    Vector3 local = position - localBase;
    // With an unrotated, unit-scale transform the base lands on position; z keeps the transform's
    // current value.
    local.z = transform.position.z;
    transform.position = local;
  }

  /// <summary>
  /// Resets the size and offset of the collider.
  /// </summary>
  public void Refresh()
  {
    // Only a height change triggers the write, so an edit to desiredSize.x alone is not applied.
    if(desiredSize.y != boxCollider.size.y)
    {
      boxCollider.size = desiredSize;
      boxCollider.offset = desiredOffset;
    }
  }

  /// <summary>
  /// Resets the physics state
  /// </summary>
  public void Reset()
  {
    body.velocity = Vector2.zero;
  }

  /// <summary>
  /// Forces an automatic parabola to be removed
  /// </summary>
  public void RemoveParabola()
  {
    parabola = null;
  }

  /// <summary>
  /// Captures the velocity of the player throttling with drag
  /// and any automatic parabola paths
  /// </summary>
  public Vector2 GetVelocity()
  {
    Vector2 velocity = body.velocity;
    
    // With timeScale 0.5 the step is 0.01.
    float dt = fixedDeltaTime * Time.timeScale;
    if(parabola != null)
    {
      parabola.Integrate(dt, body);
      // parabola.velocity is a per-step position change, so dividing by dt gives units per second:
      // 0.1 over 0.02 is 5. On the final step Integrate leaves it unchanged, so the previous
      // step's value is returned.
      velocity = parabola.velocity / dt;

      if(parabola.isComplete)
        parabola = null;
      return velocity;
    }

    // Drag is divided out before easing x toward the desired speed with factor 0.3 at timeScale 1.
    // Vertical velocity is left to the body.
    velocity.x = Mathf.Lerp(velocity.x / dragForce, desiredVelocity.x, dt * 15);
    return velocity;
  }

  /// <summary>
  /// Automatically calculates a parabola path to the next bro platform
  /// </summary>
  /// <param name="bro">Bro to bounce off of.</param>
  public void Bounce(Bro bro)
  {
    Vector2 broPosition = bro.transform.position;
    // The base is snapped to the bro's height before the parabola starts from body.position.
    MoveBaseTo(broPosition.y);

    // The target is lifted by half the current collider height.
    Vector2 target = bro.jumpTarget + Vector2.up * desiredSize.y / 2.0f;
    // gravity.y is passed as is; Parabola negates it when sampling.
    parabola = new PlayerTrajectory.Parabola(body.position, target, bro.jumpTime, gravity.y);
  }
}

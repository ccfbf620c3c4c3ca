using UnityEngine;

using Malee.Hive.Util;

/// <summary>
/// Predicts the player's flight by stepping a Path at 0.02 seconds with the body's drag and
/// gravity.
/// </summary>
public class PlayerTrajectory
{
  /// <summary>
  /// Gets the fixed delta time currently being used, this is generally 0.02 seconds
  /// </summary>
  public float dt;
  
  /// <summary>
  /// Current drag force in Newtons
  /// </summary>
  public float drag;

  /// <summary>
  /// Current gravity vector multiplied by the gravity scale of the body
  /// </summary>
  public Vector2 gravity;

  /// <summary>
  /// Path that the player follows
  /// </summary>
  private Path path;

  /// <summary>
  /// Raycast component that we'll query to test if the player has hit the ground.
  /// </summary>
  private RaycastNonAlloc2D raycasts;

  /// <summary>
  /// Initializes a new instance of the <see cref="PlayerTrajectory"/> class.
  /// </summary>
  public PlayerTrajectory(Rigidbody2D body)
  {
    dt = 0.02f;
    drag = PhysicsUtil.GetDragForce2D(body.drag);
    // Drag and gravity are captured once; later changes to the body's drag or gravityScale are not
    // seen.
    gravity = Physics2D.gravity * body.gravityScale;
    path = new Path();
    // This buffer holds a single hit and tests only the Terrain layer.
    raycasts = new RaycastNonAlloc2D(1, LayerMask.GetMask("Terrain"));
  }

  /// <summary>
  /// Gets the floor y.
  /// </summary>
  /// <returns>The floor y.</returns>
  /// <param name="from">From.</param>
  public float GetFloorY(Vector3 from)
  {
    // The ray goes straight down without limit; with nothing below, the start height is returned.
    if(raycasts.RayCast(from, -Vector2.up, float.PositiveInfinity))
      return raycasts[0].point.y;
    return from.y;
  }

  /// <summary>
  /// Plot and calculate a path between the start position and the remant
  /// ground planar with the specified time and ground positions.
  /// </summary>
  /// <param name="position">Starting position.</param>
  /// <param name="velocity">Starting force.</param>
  /// <param name="ground">Ground Y coordinate that it is terminated at.</param>
  /// <param name="maxTime">Maximum amount of time it plots ahead.</param>
  /// <param name="raycast">Initiates raycast collisions with terrain.</param>
  public Result Plot(Vector2 position, Vector2 velocity, float speed, float ground, float maxTime, bool raycast, PlotCallback callback = null)
  {
    // One Path is reused, so each Plot overwrites the Path an earlier callback received.
    path.Initialize(position, velocity, gravity, speed, drag);
    
    Result result = new Result();
    // A callback returning false before any step yields a Result with every field zero.
    if(callback != null && !callback.Invoke(path))
      return result;

    // iteratively plot a path to the ground
    do
    {
      path.Integrate(dt);

      // we are falling, check
      if(path.velocity.y <= 0)
      {
        // stash the peak of the trajectory
        // we cache this to calcuate the slope of the parabola
        // if the vertical velocity is zero, it means we should record the peak
        if(result.apexTime == 0)
        {
          // apexTime 0 means not yet recorded. The first step with no upward velocity records it,
          // so a plot already falling takes its first step as the apex.
          result.apex = path.newPosition;
          result.apexTime = path.time;
        }

        // if we're raycasting, perform a line cast and terminate if we've hit something
        if(raycast && raycasts.LineCast(path.oldPosition, path.newPosition))
        {
          // Terrain is cast only while falling, so rising through terrain does not end the plot.
          // The final callback's return value is ignored.
          path.Hit(raycasts[0], dt);
          if(callback != null)
            callback.Invoke(path);
          break;
        }
      }

      // if there's no early return, update the path if we're supposed to
      if(callback != null && !callback.Invoke(path))
        break;

      // we've gone past the ground, step back and end here
      if(path.newPosition.y < ground)
      {
        // This steps back one step, so the end point and time are those of the last position above
        // ground.
        path.time -= dt;
        path.newPosition = path.oldPosition;
        break;
      }

    } while(path.time < maxTime);
    // At least one step always runs; with maxTime 1 the loop runs about 50 steps, and the reported
    // time never exceeds maxTime.
    result.time = Mathf.Min(path.time, maxTime);
    result.end = path.newPosition;
    return result;
  }

  /// <summary>
  /// A fixed-duration arc between two points that drives the body position directly.
  /// </summary>
  public class Parabola
  {
    /// <summary>
    /// Duration the parabola follows.
    /// </summary>
    public float duration;
    
    /// <summary>
    /// Starting position.
    /// </summary>
    public Vector2 from;
    
    /// <summary>
    /// Ending position.
    /// </summary>
    public Vector2 to;

    /// <summary>
    /// Local gravity direction
    /// </summary>
    public float gravity;

    private Vector2 currentPosition;
    private Vector2 lastPosition;

    #region Constructor

    public Parabola()
    {
      
    }
    
    /// <summary>
    /// Initializes a new instance of Parabola.
    /// </summary>
    public Parabola(Vector2 from, Vector2 to, float duration, float gravity)
    {
      this.from = from;
      this.to = to;
      this.duration = duration;
      this.gravity = gravity;
      this.time = 0;
      this.velocity = Vector2.zero;
      this.lastPosition = this.currentPosition = from;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Time elapsed along the parabola.
    /// </summary>
    public float time { get; private set; }

    /// <summary>
    /// Change in position over the last integration step.
    /// </summary>
    public Vector2 velocity { get; private set; }

    /// <summary>
    /// Indicates whether the path has ended or if we haven't reached the destination.
    /// </summary>
    public bool isComplete
    {
      get { return time >= duration; }
    }

    #endregion

    /// <summary>
    /// Advances the parabola by the time delta and moves the body along it.
    /// </summary>
    public void Integrate(float dt, Rigidbody2D body)
    {
      time += dt;

      lastPosition = currentPosition;
      currentPosition = GetPosition(time);

      // On the completing step neither the body nor velocity is updated, so the body keeps the
      // previous step's position.
      if(!isComplete)
      {
        // this is a calculation of velocity. sort of.
        velocity = currentPosition - lastPosition;
        body.position = currentPosition;
      }
    }

    /// <summary>
    /// Gets a position along a parabola path
    /// </summary>
    /// <returns>The parabolic position.</returns>
    /// <param name="time">Time.</param>
    public Vector2 GetPosition(float time)
    {
      // gravity is negated here; Bounce passes the world's vertical gravity.
      return PhysicsUtil.GetParabolicPosition2D(from, to, time, duration, -gravity);
    }
  }

  /// <summary>
  /// Simulated path of a body from a starting position and velocity,
  /// integrated step by step under gravity and drag.
  /// </summary>
  public class Path
  {
    /// <summary>
    /// Duration that the path was created in over what span of time.
    /// </summary>
    public float time;
    
    /// <summary>
    /// Drag or air resistance.
    /// </summary>
    public float drag;

    /// <summary>
    /// Horizontal throttle.
    /// </summary>
    public float speed;

    /// <summary>
    /// Gravity vector.
    /// </summary>
    public Vector2 gravity;

    /// <summary>
    /// Position of the body in the last set of integrations.
    /// </summary>
    public Vector2 oldPosition;

    /// <summary>
    /// Position of the body in the new intergration.
    /// </summary>
    public Vector2 newPosition;
    
    /// <summary>
    /// Current velocity.
    /// </summary>
    public Vector2 velocity;

    /// <summary>
    /// Hit object if returned from a raycast.
    /// </summary>
    private RaycastHit2D? _hit;

    /// <summary>
    /// Change in position between oldPosition and newPosition
    /// </summary>
    /// <value>The delta.</value>
    public Vector2 delta
    {
      get { return newPosition - oldPosition; }
    }

    /// <summary>
    /// Distance/length of between oldPosition and newPosition
    /// </summary>
    /// <value>The distance.</value>
    public float length
    {
      get { return delta.magnitude; }
    }

    /// <summary>
    /// Direction of motion
    /// </summary>
    /// <value>The direction.</value>
    public Vector2 direction
    {
      get { return delta.normalized; }
    }

    /// <summary>
    /// Indicates whether the ball did hit something
    /// </summary>
    public bool didHit
    {
      get { return _hit.HasValue; }
    }

    /// <summary>
    /// Hit object during resolution of path
    /// </summary>
    /// <value>The hit.</value>
    public RaycastHit2D hit
    {
      // Nullable.Value throws when there was no hit; check didHit first.
      get { return _hit.Value; }
    }

    /// <summary>
    /// Initializes the path state
    /// </summary>
    /// <param name="position">Start position.</param>
    /// <param name="velocity">Start velocity.</param>
    /// <param name="gravity">Gravity per second.</param>
    /// <param name="speed">Horizontal throttle.</param>
    /// <param name="drag">Drag coefficient.</param>
    public void Initialize(Vector2 position, Vector2 velocity, Vector2 gravity, float speed, float drag)
    {
      this.oldPosition = newPosition = position;
      this.velocity = velocity;
      this.gravity = gravity;
      this.speed = speed;
      this.drag = drag;
      this.time = 0;
      this._hit = null;
    }

    /// <summary>
    /// Advances the trajectory based on the time per delta.
    /// </summary>
    public void Integrate(float dt)
    {
      this.time += dt;

      // Newtonian physics.
      if(speed > 0)
        velocity.x = Mathf.Lerp(velocity.x / drag, speed, dt * 15);

      // x is eased toward speed only when speed is positive, undoing the previous step's drag
      // first. Gravity is added before drag scales the whole velocity each step.
      velocity += gravity * dt;
      velocity *= drag;

      oldPosition = newPosition;
      // The position advances with the velocity just updated.
      newPosition = oldPosition + (velocity * dt);
    }

    /// <summary>
    /// Method to set the current callback path's hit object and
    /// interpolate a ray collider hit position.
    /// </summary>
    /// <param name="hit">Hit object.</param>
    /// <param name="dt">Time delta</param>
    public void Hit(RaycastHit2D hit, float dt)
    {
      _hit = hit;

      // adjust the time by the fraction of the step covered up to the contact point
      float hitLength = (hit.point - oldPosition).magnitude;
      float scale = hitLength / length;
      
      // Time rewinds by the unused part of the step. A hit a quarter of the way along gives scale
      // 0.25, so time drops by 0.02 × 0.75 = 0.015.
      time -= dt - (dt * scale);
      this.newPosition = hit.point;
    }
  }
  
  public struct Result
  {
    /// <summary>
    /// Total time the simulation finished on.
    /// </summary>
    public float time;
    
    /// <summary>
    /// Time that the player hit the peak of the trajectory.
    /// </summary>
    public float apexTime;
    
    /// <summary>
    /// Final destination of the path.
    /// </summary>
    public Vector2 end;
    
    /// <summary>
    /// Peak position of the trajectory.
    /// </summary>
    public Vector2 apex;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="Result"/> struct.
    /// </summary>
    public Result(float time, float apexTime, Vector2 end, Vector2 apex)
    {
      this.time = time;
      this.apexTime = apexTime;
      this.end = end;
      this.apex = apex;
    }
    
    /// <summary>
    /// Retrieves the speed on the horizontal axis.
    /// </summary>
    public float GetSpeed(Vector3 position)
    {
      float distance = end.x - position.x;
      // With end.x 10, position.x 4 and time 2 this is 3 per second; a zero time gives infinity or
      // NaN rather than an exception.
      return distance / this.time;
    }
  }

  /// <summary>
  /// Path callback where an out-path includes information about the current position
  /// and the result supplies an early termination.
  /// </summary>
  public delegate bool PlotCallback(Path path);
}

using UnityEngine;

namespace Malee.Hive.Util
{
  public static class PhysicsUtil
  {
    #region GetDragForce2D

    /// <summary>
    /// The factor a body's velocity is multiplied by in one fixed step of linear drag.
    /// </summary>
    public static float GetDragForce2D(float drag)
    {
      return 1f / (1f + drag * Time.fixedDeltaTime);
    }

    #endregion

    #region GetParabolicPosition2D

    /// <summary>
    /// Position at <c>time</c> on the parabola that goes from <c>from</c> to <c>to</c> in <c>duration</c>
    /// under <c>gravity</c> (downwards when positive).
    /// </summary>
    public static Vector2 GetParabolicPosition2D(Vector2 from, Vector2 to, float time, float duration, float gravity)
    {
      var velocity    = (to.y - from.y) / duration + gravity * duration * 0.5f;
      var position    = from;

      position.x     += (to.x - from.x) * time / duration;
      position.y     += velocity * time - gravity * time * time * 0.5f;

      return position;
    }

    #endregion
  }
}

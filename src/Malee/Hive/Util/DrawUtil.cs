/*
 * Thin wrappers over Gizmos: the colour and matrix set here stay in force for every later Gizmos
 * call, and Bounds outlines a box from a bounds' center and size.
 */
using UnityEngine;

namespace Malee.Hive.Util
{
  /// <summary>
  /// Debug drawing through Gizmos.
  /// </summary>
  public static class DrawUtil
  {
    public static Matrix4x4 matrix
    {
      get { return Gizmos.matrix; }
      set { Gizmos.matrix = value; }
    }

    #region UseGizmos

    public static void UseGizmos(Color color)
    {
      Gizmos.color      = color;
    }

    #endregion

    #region Bounds

    public static void Bounds(Bounds bounds)
    {
      Gizmos.DrawWireCube(bounds.center, bounds.size);
    }

    #endregion
  }
}

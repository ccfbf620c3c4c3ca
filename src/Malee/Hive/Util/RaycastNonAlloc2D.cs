/*
 * Each cast writes into arrays allocated once, sized by maxHits, and reports only whether anything
 * was found. Ray, box and line casts fill the hits buffer that the indexer reads, while
 * OverlapArea fills the separate colliders buffer.
 */
using UnityEngine;

namespace Malee.Hive.Util
{
  /// <summary>
  /// 2D casts against one layer mask into buffers made once.
  /// </summary>
  public class RaycastNonAlloc2D
  {
    private RaycastHit2D[]  hits;
    private Collider2D[]    colliders;
    private int             layerMask;

    /// <summary>
    /// maxHits caps the results of one call: Physics2D stops filling at the array's length, so with
    /// maxHits 2 a ray through five colliders still yields only two entries.
    /// </summary>
    public RaycastNonAlloc2D(int maxHits, int layerMask)
    {
      this.hits           = new RaycastHit2D[maxHits];
      this.colliders      = new Collider2D[maxHits];
      this.layerMask      = layerMask;
    }

    public RaycastHit2D this[int index]
    {
      get { return hits[index]; }
    }

    #region RayCast

    public bool RayCast(Vector2 origin, Vector2 direction, float distance)
    {
      return Physics2D.RaycastNonAlloc(origin, direction, hits, distance, layerMask) > 0;
    }

    #endregion

    #region BoxCast

    public bool BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance)
    {
      return Physics2D.BoxCastNonAlloc(origin, size, angle, direction, hits, distance, layerMask) > 0;
    }

    #endregion

    #region LineCast

    public bool LineCast(Vector2 start, Vector2 end)
    {
      return Physics2D.LinecastNonAlloc(start, end, hits, layerMask) > 0;
    }

    #endregion

    #region OverlapArea

    public bool OverlapArea(Vector2 pointA, Vector2 pointB)
    {
      return Physics2D.OverlapAreaNonAlloc(pointA, pointB, colliders, layerMask) > 0;
    }

    #endregion
  }
}

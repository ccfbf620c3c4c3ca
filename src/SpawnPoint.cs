using Malee.Hive.Components;

using UnityEngine;

/// <summary>
/// Simple trigger zone that changes the starting position,
/// if supplied.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class SpawnPoint : TriggerZone, ISessionObject
{
  /// <summary>
  /// Starting offset.
  /// </summary>
  [SerializeField]
  private Vector2 offset;

  /// <summary>
  /// Cached zone collider.
  /// </summary>
  private BoxCollider2D boxCollider;

  #region Properties

  /// <summary>
  /// Gets the offset start.
  /// </summary>
  /// <value>The offset.</value>
  public Vector2 Offset
  {
    get { return offset; }
  }

  /// <summary>
  /// Internal box collider cache ref.
  /// </summary>
  /// <value>The box collider.</value>
  public BoxCollider2D BoxCollider
  {
    // This uses Unity's null comparison, so the collider is fetched again if the cached one was
    // destroyed.
    get { return boxCollider = (boxCollider != null) ? boxCollider : GetComponent<BoxCollider2D>(); }
  }

  #endregion

  /// <summary>
  /// Collision Event
  /// </summary>
  /// <param name="player">Player.</param>
  public override void Trigger(Player player)
  {
    // Disabling the collider makes the point fire once until Restore.
    BoxCollider.enabled = false;
    GameSession.Data.Add(this, false);
  }

  /// <summary>
  /// Gets the spawn point.
  /// </summary>
  /// <returns>The spawn point.</returns>
  public Vector3 GetSpawnPoint()
  {
    // offset is local, so it follows the transform's scale and rotation.
    return transform.TransformPoint(offset);
  }
  
  /// <summary>
  /// Restoring collider interface
  /// </summary>
  public virtual bool Restore()
  {
    // The base always re-enables; CheckPoint overrides this for the current checkpoint.
    this.BoxCollider.enabled = true;
    return true;
  }
}

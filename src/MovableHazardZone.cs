using UnityEngine;

/// <summary>
/// Trigger that contains movable hazards that when activated,
/// changes their animations and disables its own collider.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class MovableHazardZone : TriggerZone, ISessionObject
{
  /// <summary>
  /// Hazards that will be triggered when the player hits this.
  /// </summary>
  public MovableHazard[] hazards;

  /// <summary>
  /// Cached trigger zone collider.
  /// </summary>
  private BoxCollider2D boxCollider;

  /// <summary>
  /// Indicates if this should scale to the current world level's size.
  /// </summary>
  public bool sizeToLevel = true;
  
  /// <summary>
  /// Refreshes the programatic state of this and all of its hazards.
  /// </summary>
  bool ISessionObject.Restore()
  {
    // Re-enabling lets the zone fire again after a restore. Null hazard entries are skipped, as in
    // Trigger.
    BoxCollider.enabled = true;
    
    for(int i = 0; i < hazards.Length; i++)
    {
      MovableHazard hazard = hazards[i];
      if(hazard) hazard.Restore();
    }

    return true;
  }

  #region Properties

  /// <summary>
  /// Internal collider cache reference.
  /// </summary>
  /// <value>The box collider.</value>
  public BoxCollider2D BoxCollider
  {
    // This uses Unity's null comparison, so the collider is fetched again if the cached one was
    // destroyed.
    get { return boxCollider = (boxCollider != null) ? boxCollider : GetComponent<BoxCollider2D>(); }
  }

  #endregion

  #region Initialization

  /// <summary>
  /// Normalizes the state the awake
  /// </summary>
  private void Awake()
  {
    // A missing hazard is only warned about here; Trigger and Restore skip it.
    foreach(MovableHazard hazard in hazards)
      if(!hazard) ApplicationUtil.LogWarning(this + " Contains missing Hazard");
  }

  #endregion

  /// <summary>
  /// Triggered event from a collided player.
  /// </summary>
  /// <param name="player">Player.</param>
  public override void Trigger(Player player)
  {
    // The zone is recorded in session data before its collider is disabled, so it fires once until
    // Restore re-enables it.
    GameSession.Data.Add(this, true);
    BoxCollider.enabled = false;
    for(int i = 0; i < hazards.Length; i++)
    {
      MovableHazard hazard = hazards[i];
      if(hazard) hazard.Move();
    }
  }

  #region Editor

  /// <summary>
  /// Draws the movable hazard zone.
  /// </summary>
  private void OnDrawGizmos()
  {
    if(BoxCollider)
    {
      Color color = Color.green;
      color.a = 0.25f;
      Gizmos.color = color;
      // The size is passed in local units and is not scaled by the transform; only the offset is
      // transformed.
      Gizmos.DrawCube(transform.TransformPoint(BoxCollider.offset), BoxCollider.size);
    }
  }

  #endregion
}

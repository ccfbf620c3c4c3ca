using UnityEngine;

/// <summary>
/// Simple trigger zone that handles collisions from the player.
/// </summary>
public abstract class TriggerZone : MonoBehaviour
{
  /// <summary>
  /// Collision event that has the player object supplied.
  /// </summary>
  /// <param name="player">Player.</param>
  public abstract void Trigger(Player player);
}

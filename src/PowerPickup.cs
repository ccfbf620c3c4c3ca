/*
 * Turns a collectable into a powerup grant. Collecting it records the object, plays the shrink-out
 * from the base class and adds the powerup when the player's powerups allow it. It then spawns a
 * pickup effect for the coin magnet, shield or triple-jump type.
 */
using UnityEngine;

using Malee.Hive.Components;

public class PowerPickup : Collectable {

    public PowerupType type;

    public override void Collect(Player player, Collider2D collider) {
        GameSession.Data.Add(this, false);
        TweenOut();
        // Triple jump also plays the player's double-jump sound, on top of the collect sound
        // TweenOut plays.
        if (type == PowerupType.TripleJump)
            player.doubleJumpSound.Play();

        // The pickup is consumed even when CanAdd refuses the powerup.
        if (player.Powerups.CanAdd(type))
        {
            player.Powerups.Add(type, 1.0f);
        }

        // Any type without a case here spawns no pickup effect.
        switch (type)
        {
            case PowerupType.CoinMagnet:
                SpawnManager.Instance.ParticleSystem(EffectType.CoinMagnetPickupFX, transform.position);
                break;
            case PowerupType.Shield:
                SpawnManager.Instance.ParticleSystem(EffectType.ShieldPickupFX, transform.position);
                break;
            case PowerupType.TripleJump:
                SpawnManager.Instance.ParticleSystem(EffectType.TripleJumpPickupFX, transform.position);
                break;
        }
    }
}

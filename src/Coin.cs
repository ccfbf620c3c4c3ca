/*
 * Implements a coin that pays out its world-given value when the player touches it. While a coin
 * magnet powerup is active, the coin is instead pulled toward the player by a coroutine before
 * paying out. The magnet is an extra trigger BoxCollider2D that is added once, stretched out to
 * the coin's right, and switched on and off by the powerup callbacks. Restore puts the coin back
 * at its spawn position before the base class makes it visible and collectable again.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;
using Malee.Hive.Components;
using Malee.Hive.UI;

[RequireComponent(typeof(CircleCollider2D))]
public class Coin : Collectable {
    
    /// <summary>
    /// Credited on collection. Read from the world in Start and used in place of the base class's
    /// coinValue.
    /// </summary>
    private int totalValue;
    private CircleCollider2D circleCollider;
    private BoxCollider2D magnetCollider;
    private Vector3 startPosition;

    protected override void Awake()
    {
        base.Awake();
        startPosition = transform.position;
        // Cached before this class adds any magnet collider. Collect compares against it to tell a
        // direct touch from a touch inside the magnet zone.
        circleCollider = collider2d as CircleCollider2D;
    }

    protected override void Start()
    {
        base.Start();
        totalValue = WorldObject.Instance.GetCoinValue();
    }

    public void OnPowerupAdded(PowerupType type)
    {
        if (type == PowerupType.CoinMagnet)
        {
            Player player = WorldObject.Instance.GetPlayer();
            if (player)
            {
                // Only coins still ahead of the player, to its right, get a magnet zone. Coins
                // already passed are left alone.
                if (player.transform.position.x < transform.position.x)
                {
                    // The box is built once, sized from the magnet strength at that moment. Later
                    // activations only re-enable it, so they keep the first size.
                    if (!magnetCollider) { CreateMagnetCollider(player.Powerups.MagnetStrength); } 
                    else { magnetCollider.enabled = true; }
                }
            }
        }
    }

    public void OnPowerupRemoved(PowerupType type)
    {
        if (type == PowerupType.CoinMagnet && magnetCollider) { magnetCollider.enabled = false; }
    }

    public override void Collect(Player player, Collider2D collider)
    {
        GameSession.Data.Add(this, false);
        // Pays out directly when there is no magnet, or when the trigger that fired is the coin's
        // own circle.
        if (!player.Powerups.HasMagnet || collider == circleCollider) {
            // Only collect if we collect the character itself
            if (magnetCollider) { magnetCollider.enabled = false; }
            GameSession.User.goldenMos.AddSession(totalValue, true, true);
            SpawnManager.Instance.Spawn(EffectType.CoinFX, transform.position);
            TweenOut();
        } else if (magnetCollider) {
            // Magnet Effect
            GameSession.User.goldenMos.AddSession(totalValue, false, false);
            // Both colliders are turned off so the coin cannot call Collect again while it flies
            // to the player.
            circleCollider.enabled = false;
            magnetCollider.enabled = false;
            StartCoroutine(DoMagnetCollect(player));
        }
    }

    public override bool Restore()
    {
        transform.position = startPosition;
        return base.Restore();
    }

    private void CreateMagnetCollider(float magnetValue)
    {
        magnetCollider = gameObject.AddComponent<BoxCollider2D>();
        magnetCollider.isTrigger = true;
        ResizeMagnet(magnetValue);
    }

    private void ResizeMagnet(float magnetValue)
    {
        // Example: magnetValue 0.5 gives m = 10. A radius of 0.5 then gives height y = 0.5 * 2 *
        // 10 = 10, so size is (15, 10). Offset x = 1 + 7.5 = 8.5, so the box spans 1 to 16 units
        // right of the coin's centre in collider space.
        float m = magnetValue * 20f; // Maximum 
        const float l = 15.0f;
        float y = circleCollider.radius * 2f * m;
        Vector2 size = new Vector2(l, y);
        float x = 1f + size.x / 2f;
        magnetCollider.offset = Vector2.right * x;
        magnetCollider.size = size;
    }

    private IEnumerator DoMagnetCollect(Player player)
    {
        float startTime = Time.time;
        float duration = UnityEngine.Random.Range(0.5f, 0.8f);
        // The lerp origin drifts left and up by positionOffset every frame, which bends the flight
        // path into an arc.
        Vector3 fromPosition = startPosition;
        Vector3 positionOffset = new Vector3(UnityEngine.Random.Range(-1f, -2f), UnityEngine.Random.Range(4f, 8f), 0f);
        Vector3 startScale = transform.localScale;
        Vector3 endScale = Vector3.one * 0.25f;
        EaseFunction easing = DG.Tweening.Core.Easing.EaseManager.ToEaseFunction(Ease.InOutCubic);
        float t = 0;
        // Elapsed time is clamped to duration, so the eased t always climbs far enough to end the
        // loop. The loop stops at 0.9, just short of the player's centre.
        while (t < 0.9f)
        {
            // Lerp Here
            float elapsed = Mathf.Clamp(Time.time - startTime, 0f, duration);
            t = easing(elapsed, duration, 0, 0); 
            transform.position = Vector3.Lerp(fromPosition, player.Physics.CenterPosition, t);
            transform.localScale = Vector3.Lerp(startScale, endScale, t);
            fromPosition += positionOffset * Time.deltaTime;
            yield return 0;
        }
        SpawnManager.Instance.Spawn(EffectType.CoinFX, transform.position);
        gameObject.SetActive(false);
        // The value was already added in Collect. A player who died mid-flight only misses the
        // sound, the popup and the change dispatch.
        if (player.IsAlive) {
            collectSound.Play();
            GameSession.User.goldenMos.SpawnCoinPopup(totalValue);
            GameSession.User.goldenMos.DispatchChange();
        }
        
    }
}

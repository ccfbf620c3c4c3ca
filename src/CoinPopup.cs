/*
 * Moves a pooled coin popup from where it spawned toward the player's centre over a random 0.8 to
 * 1.5 seconds, with expo easing, while it shrinks from 0.8 to 0.25 scale. StartMove must be called
 * after spawning because OnSpawned only caches the player. At 90% eased progress it plays its
 * sound, can show a "+value" player message and despawns itself.
 */
using UnityEngine;
using Malee.Hive.Components;
using DG.Tweening;
using DG.Tweening.Core.Easing;
using System;
using Malee.Game.Data;

public class CoinPopup : MonoBehaviour
{
    public SoundClip sound;

    private Player player;
    private Vector3 startPosition;
    private Vector3 startScale;
    private Vector3 endScale;
    private Vector3 positionOffset;
    private int value;
    private float startTime;
    private float duration;
    private bool showValueAtEnd;
    
    public void StartMove(int value, bool showValueAtEnd)
    {
        this.value = value;
        this.showValueAtEnd = showValueAtEnd;
        this.startPosition = transform.position;
        this.startTime = Time.time;
        this.duration = UnityEngine.Random.Range(0.8f, 1.5f);
        // Random.Range(-1f, -2f) gives x between -2 and -1, so the start point drifts left and up
        // each frame and bends the path into an arc.
        this.positionOffset = new Vector3(UnityEngine.Random.Range(-1f, -2f), UnityEngine.Random.Range(4f, 8f));
        this.startScale = Vector3.one * 0.8f;
        this.endScale = Vector3.one * 0.25f;
        this.transform.localScale = startScale;
    }

    private void OnSpawned()
    {
        player = WorldObject.Instance.GetPlayer();
    }

    private void OnDespawned()
    {
        player = null;
    }

    private void Update()
    {
        // Elapsed time is clamped to the duration, so the eased value never goes past 1.
        var time = Mathf.Clamp(Time.time - startTime, 0, duration);
        var normalized = EaseManager.Evaluate(Ease.InOutExpo, null, time, duration, 0 , 0);
        // player is only set between OnSpawned and OnDespawned.
        transform.position = Vector3.Lerp(startPosition, player.Physics.CenterPosition, normalized);
        transform.localScale = Vector3.Lerp(startScale, endScale, normalized);
        // The drift is applied after this frame's position is set, so it only takes effect on the
        // next frame.
        startPosition += positionOffset * Time.deltaTime;
        // The finish happens at 0.9 eased progress, so the popup despawns slightly short of the
        // player's centre.
        if (normalized >= 0.9f)
        {
            sound.Play();
            if (showValueAtEnd)
            {
                MessagePopup.SpawnPlayerPopup(null, "+" + value, 1);
            }
            SpawnManager.Instance.Despawn(this);
        }
    }
}

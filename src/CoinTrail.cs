/*
 * Shows a coin particle trail on the game screen aimed from one point to another. The overloads
 * chain: UI rects are turned into world points, world points set the trail's position and facing,
 * and the delta then sets the particle speed, restarts the system and schedules the despawn after
 * the given time.
 */
using UnityEngine;
using Malee.Hive.Components;
using Malee.Hive.UI;

[RequireComponent(typeof(ParticleSystem))]
public class CoinTrail : MonoBehaviour
{
    public SoundClip coinSound;

    private ParticleSystem particles;
    private GameScreen gameScreen;

    private void Awake()
    {
        particles = GetComponent<ParticleSystem>();
        gameScreen = GameUI.GetScreen<GameScreen>();
    }

    public void Play(RectTransform from, RectTransform to, float time)
    {
        Camera worldCamera = GameCamera.Instance.Camera;
        Camera uiCamera = TorravioGame.Instance.gameUI.uiCamera;
        var worldFrom = from.transform.position.UIToWorldPoint(worldCamera, uiCamera, gameScreen.rectTransform);
        var worldTo = to.transform.position.UIToWorldPoint(worldCamera, uiCamera, gameScreen.rectTransform);
        Play(worldFrom, worldTo, time);
    }

    public void Play(Vector3 from, Vector3 to, float time)
    {
        var delta = to - from;
        // Parents under the game screen without keeping world position, then places it in world
        // space on the next line.
        transform.SetParent(gameScreen.rectTransform, false);
        transform.position = from;
        transform.rotation = Quaternion.LookRotation(delta);
        Play(delta, time);
    }

    public void Play(Vector3 delta, float time)
    {
        // The start speed equals the distance in units per second, with playback doubled to 2x.
        particles.startSpeed = delta.magnitude;
        particles.playbackSpeed = 2;
        // Stop and Clear come before Play, so a reused pooled instance starts with none of its
        // earlier particles.
        particles.Stop();
        particles.Clear();
        particles.Play();
        SpawnManager.Instance.Despawn(this, time);
    }
}

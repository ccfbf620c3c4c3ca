/*
 * Plays the attached particle system while a coroutine counts the game screen's session coin value
 * from one number to another over a given time, playing a coin sound on a fixed tick. After the
 * count finishes, the particles stop and the object is handed back to the spawn manager with a 1.5
 * second delay.
 */
using System.Collections;
using UnityEngine;
using Malee.Hive.Components;

[RequireComponent(typeof(ParticleSystem))]
public class CoinFountain : MonoBehaviour
{
    public SoundClip coinSound;
    private ParticleSystem particles;

    private void Awake()
    {
        particles = GetComponent<ParticleSystem>();
    }

    public void Play(int fromCoins, int toCoins, float time)
    {
        particles.Play();
        StartCoroutine(AnimateCoinValue(fromCoins, toCoins, time));
    }

    private IEnumerator AnimateCoinValue(int fromCoins, int toCoins, float time)
    {
        float duration = time;
        float nextSoundTime = time;
        GameScreen gameScreen = GameUI.GetScreen<GameScreen>();
        while (time >= 0)
        {
            time -= Time.deltaTime;
            // t runs from 0 at the start to 1 at the end, so the pitch falls from 5 toward 1 as
            // the count finishes.
            var t = 1 - Mathf.InverseLerp(0, duration, time);
            if (time < nextSoundTime)
            {
                // The tick is every 0.05 s of remaining time, but at most one sound plays per
                // frame, so long frames drop ticks.
                nextSoundTime -= 0.05f;
                var audio = coinSound.Play();
                if (audio != null)
                {
                    audio.pitch = AudioObject.TransformPitch(Mathf.Lerp(5, 1, t));
                }
            }
            // Example: counting from 10 to 110 over 2 s, with 0.5 s left this gives 10 + 100 *
            // 0.75 = 85. The last pass has a negative time, which clamps to exactly toCoins before
            // the loop ends.
            gameScreen.sessionMos.Value = (int)Mathf.Lerp(fromCoins, toCoins, 1 - Mathf.Clamp01(time / duration));
            yield return 0;
        }
        particles.Stop();
        SpawnManager.Instance.Despawn(this, 1.5f);
    }
}

/*
 * Callouts wait in a queue, and one coroutine plays them in order on this screen. The first Queue
 * pushes the screen and starts Play, later calls only add to the queue, and Play pops the screen
 * after the last one. OnHide resets the playing flag and drops anything still queued, so the next
 * Queue pushes and starts again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Big callouts across the game screen ("SHAVED!"), shown one after another.
/// </summary>
public class MessageCallout : BaseScreen
{
    public Text text;

    public int fontSize = 80;

    public int bigFontSize = 140;

    private readonly Queue<Callout> callouts = new Queue<Callout>();

    private bool playing;

    /// <summary>
    /// Queues a callout shown after a delay for a duration, in real time if unscaled, with the big font if big.
    /// </summary>
    public void Queue(string message, bool unscaled, float duration, float delay, bool big)
    {
        callouts.Enqueue(new Callout { message = message, unscaled = unscaled, duration = duration, delay = delay, big = big });

        // While a run is going, playing stays true and the new callout is picked up by the running
        // loop.
        if (!playing)
        {
            playing = true;

            Push();

            StartCoroutine(Play());
        }
    }

    public override void OnHide()
    {
        base.OnHide();

        playing = false;

        callouts.Clear();
    }

    private IEnumerator Play()
    {
        while (callouts.Count > 0)
        {
            Callout callout = callouts.Dequeue();

            text.gameObject.SetActive(false);

            // Counts the delay down by the frame's delta, in scaled or unscaled time per callout:
            // a delay of 0.5 at 0.1 per frame waits five frames, and a delay of 0 waits none. The
            // text stays hidden meanwhile.
            for (float t = callout.delay; t > 0f; t -= callout.DeltaTime) { yield return null; }

            text.gameObject.SetActive(true);

            text.text = callout.message;

            text.fontSize = callout.big ? bigFontSize : fontSize;

            // From zero scale the text grows to full size over 0.3 seconds with an overshoot;
            // SetUpdate(true) runs the tween on unscaled time, matching the callout's own timers.
            text.rectTransform.localScale = Vector3.zero;

            text.rectTransform.DOScale(1f, 0.3f).SetEase(Ease.OutBack).SetUpdate(callout.unscaled);

            for (float t = callout.duration; t > 0f; t -= callout.DeltaTime) { yield return null; }
        }

        Pop();
    }

    private struct Callout
    {
        public string message;
        public bool unscaled;
        public float duration;
        public float delay;
        public bool big;

        public float DeltaTime
        {
            // Picks the clock so a callout marked unscaled keeps counting while Time.timeScale is
            // zero.
            get { return unscaled ? Time.unscaledDeltaTime : Time.deltaTime; }
        }
    }
}

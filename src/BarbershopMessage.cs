/*
 * Shows one text at a time in the barber's speech bubble. Each Show call stops the running display
 * and starts Play. Play waits a delay, sets the text and pops the bubble in with a scale tween. It
 * then hides the bubble after a duration and raises OnClosed. The difficulty, completion and
 * remote-message helpers only build the text and pass the serialized delay and duration.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Malee.Hive.UI;

/// <summary>
/// The barber's speech bubble: news after a world, the Torravio messages, hints.
/// </summary>
public class BarbershopMessage : UIObject
{
    public event Action OnClosed;

    public RectTransform bubble;

    public Text text;

    [SerializeField]
    private float delay = 1f;

    [SerializeField]
    private float duration = 5f;

    protected override void Awake()
    {
        base.Awake();

        // The bubble starts hidden; Play shows it only once its delay has passed.
        bubble.gameObject.SetActive(false);
    }

    public void ShowLevelDifficulty(string worldName, Difficulty difficulty)
    {
        Show(worldName + " is now " + difficulty.ToString().ToUpper() + "! Coins x" + WorldData.GetCoinMultiplier(difficulty), delay, duration);
    }

    public void ShowLevelComplete()
    {
        Show("Congratulations, you made it to the end!", delay, duration);
    }

    /// <summary>
    /// Shows a message of the remote config; false when there is none.
    /// </summary>
    public bool ShowMessage(bool random)
    {
        string message = ParseUtility.GetTorravioMessage(random);

        if (string.IsNullOrEmpty(message))
        {
            return false;
        }

        Show(message, delay, duration);

        return true;
    }

    public void Show(string message, float delay, float duration)
    {
        // Stopping the running Play lets a new message replace the old one at once. The replaced
        // message never reaches its OnClosed call.
        StopAllCoroutines();

        StartCoroutine(Play(message, delay, duration));
    }

    private IEnumerator Play(string message, float delay, float duration)
    {
        bubble.gameObject.SetActive(false);

        yield return new WaitForSeconds(delay);

        text.text = message;

        bubble.gameObject.SetActive(true);

        bubble.localScale = Vector3.zero;

        // Growing from zero to 1 over 0.3 seconds with OutBack overshoots slightly before it
        // settles.
        bubble.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

        yield return new WaitForSeconds(duration);

        bubble.gameObject.SetActive(false);

        if (OnClosed != null)
        {
            OnClosed();
        }
    }
}

/*
 * Base for timed popups. Showing one can pause the app and start a countdown coroutine that draws
 * a number and a fill image. When the countdown finishes, the popup closes itself. StopCountdown
 * ends the timer early and records whether a button caused it, which subclasses read through
 * buttonPressed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIScreenPopup : BaseScreen
{
    public Image timerImage;

    public Text timerText;

    public Button button;

    [SerializeField]
    protected float delay;

    [SerializeField]
    protected bool autoPause = true;

    [SerializeField]
    protected bool autoResume = true;

    [SerializeField]
    protected float bufferTime = 1f;

    [SerializeField]
    protected float countdownTime = 3f;

    protected bool buttonPressed { get; private set; }

    private Coroutine countdown;

    protected override void Awake()
    {
        base.Awake();

        if (button)
        {
            button.onClick.AddListener(OnButtonClick);
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        // Reset on each show so a press from an earlier showing doesn't carry over.
        buttonPressed = false;

        if (autoPause)
        {
            ApplicationUtil.Pause();
        }

        if (countdownTime > 0f)
        {
            StartCountdown(countdownTime);
        }
    }

    public override void OnHide()
    {
        base.OnHide();

        if (autoResume)
        {
            ApplicationUtil.Resume();
        }
    }

    public void StartCountdown(float time)
    {
        // Starting again without StopCountdown replaces the stored handle, and the earlier
        // coroutine keeps running.
        countdown = StartCoroutine(Countdown(time));
    }

    public void StopCountdown(bool buttonPressed)
    {
        this.buttonPressed = buttonPressed;

        if (countdown != null)
        {
            StopCoroutine(countdown);

            countdown = null;
        }
    }

    private IEnumerator Countdown(float duration)
    {
        // Shows a full timer at once, waits to the end of the frame, then waits out delay, counts
        // down duration and waits bufferTime before OnTimerComplete. All waits use unscaled time,
        // so they don't depend on Time.timeScale.
        Refresh(duration, duration);

        yield return new WaitForEndOfFrame();

        float t = delay;

        while (t > 0f)
        {
            t -= Time.unscaledDeltaTime;

            yield return null;
        }

        t = duration;

        while (t > 0f)
        {
            Refresh(t, duration);

            t -= Time.unscaledDeltaTime;

            yield return null;
        }

        Refresh(0f, duration);

        t = bufferTime;

        while (t > 0f)
        {
            t -= Time.unscaledDeltaTime;

            yield return null;
        }

        OnTimerComplete();
    }

    protected virtual void Refresh(float time, float duration)
    {
        if (timerText)
        {
            // Rounds up, so 2.4s left shows "3" and the number reads 1 until the last moment.
            timerText.text = Mathf.CeilToInt(time).ToString();
        }

        if (timerImage)
        {
            // The fill runs from 1 down to 0, e.g. 2.4 of 3 seconds gives 0.8.
            timerImage.fillAmount = Mathf.InverseLerp(0f, duration, time);
        }
    }

    protected virtual void OnTimerComplete()
    {
        Pop();
    }

    protected virtual void OnButtonClick()
    {
        StopCountdown(true);

        Pop();
    }
}

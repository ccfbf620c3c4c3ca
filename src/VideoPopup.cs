/*
 * Shows a popup while an ad plays for an item and then hands the item to the caller's completion
 * or cancel callback. A free item completes at once and nothing is pushed. Otherwise the item and
 * callbacks are stored before Push and the ad request, because the ad callbacks pop the popup and
 * read them. Showing the popup pauses the app and hiding it resumes it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown while a video ad plays for an item; the game waits meanwhile. A free item needs no video.
/// </summary>
public class VideoPopup : BaseScreen
{
    public Text text;

    private IAPItem item;

    private Action<IAPItem> onComplete;

    private Action<IAPItem> onCancel;

    public void Show(IAPItem item, bool free, Action<IAPItem> onComplete, Action<IAPItem> onCancel)
    {
        if (free)
        {
            onComplete(item);

            return;
        }

        this.item = item;

        this.onComplete = onComplete;

        this.onCancel = onCancel;

        text.text = "Loading video...";

        Push();

        // The first two callbacks passed both go to OnAdSkipped, so only the third ends in
        // onComplete.
        AdvertisingUtility.ShowAd(OnAdSkipped, OnAdSkipped, OnAdCompleted);
    }

    public override void OnShow()
    {
        base.OnShow();

        ApplicationUtil.Pause();
    }

    public override void OnHide()
    {
        base.OnHide();

        ApplicationUtil.Resume();
    }

    private void OnAdCompleted()
    {
        Pop();

        onComplete(item);
    }

    private void OnAdSkipped()
    {
        Pop();

        onCancel(item);
    }
}

/*
 * Show stores the item, the coin reward and the callback, then pushes the popup. Watching pops it
 * and starts an ad, and only a completed ad banks the coins and passes the item to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offered when a power-up costs more coins than banked: a video ad pays coins.
/// </summary>
public class PowerAdPopup : BaseScreen
{
    public Text text;

    public Button watchButton;

    public Button closeButton;

    private IAPPowerup item;

    private int coins;

    private Action<IAPItem> onComplete;

    protected override void Awake()
    {
        base.Awake();

        watchButton.onClick.AddListener(OnWatchClick);

        closeButton.onClick.AddListener(Pop);
    }

    public void Show(IAPPowerup item, int coins, Action<IAPItem> onComplete)
    {
        this.item = item;

        this.coins = coins;

        this.onComplete = onComplete;

        text.text = "Not enough coins for " + item.displayName + "!\nWatch a video and get " + coins + " coins.";

        Push();
    }

    private void OnWatchClick()
    {
        Pop();

        // The first two callbacks both go to OnAdSkipped, so either outcome shows the same alert
        // and pays nothing.
        AdvertisingUtility.ShowAd(OnAdSkipped, OnAdSkipped, OnAdCompleted);
    }

    private void OnAdCompleted()
    {
        TorravioData.User.goldenMos.BankValue(coins, true);

        // onComplete is called without a null check, so Show must be given one.
        onComplete(item);
    }

    private void OnAdSkipped()
    {
        GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Message, "Watch the whole video to get your coins!");
    }
}

using UnityEngine;
using UnityEngine.UI;
using Malee.Hive.Components;

/// <summary>
/// Offers to save a checkpoint through a rewarded video or a no-ads purchase. At the welcome
/// checkpoint only the save button shows, without a timer. Every path, including the popup closing
/// with no button pressed, ends in HandleCheckpointPurchase. That method resumes the app and either
/// saves the checkpoint or shows its status.
/// </summary>
public class IAPPopup : UIScreenPopup 
{   
    public Button buyButton;

    public Button watchButton;

    public Button saveButton;

    public GameObject timerContainer;

    public VerticalLayoutGroup content;

    public Text description;
        
    [SerializeField]
    private IAPItem adIAP;

    [SerializeField]
    private IAPItem noAdsIAP;

    protected override void Awake()
    {
        base.Awake();
 
        buyButton.onClick.AddListener(OnBuyClick);

        watchButton.onClick.AddListener(OnWatchClick);

        saveButton.onClick.AddListener(OnSaveClick);
    }

    public override void OnShow()
    {
        base.OnShow();

        RectOffset rectOffset = content.padding;

        if (WorldObject.Instance.IsWelcomeCheckpoint())
        {
            // Less top padding is used here because the timer row is hidden.
            rectOffset.top = 65;

            timerContainer.SetActive(false);

            saveButton.gameObject.SetActive(true);

            watchButton.gameObject.SetActive(false);

            buyButton.gameObject.SetActive(false);

            description.text = "Save Checkpoints and bank your coins!";

            // Stops the countdown without marking a press, so the popup stays open with no timeout
            // while OnHide still treats closing as not unlocked.
            StopCountdown(false);
        }
        else
        {
            rectOffset.top = 115;

            timerContainer.SetActive(true);

            saveButton.gameObject.SetActive(false);

            watchButton.gameObject.SetActive(true);

            buyButton.gameObject.SetActive(true);

            description.text = "Save this checkpoint and keep your coins";
        }

        content.padding = rectOffset;
    }

    public override void OnHide()
    {
        base.OnHide();

        // Closing without a press, such as when the countdown runs out, counts as declining the
        // checkpoint.
        if (!buttonPressed)
        {
            HandleCheckpointPurchase(CheckpointState.NotUnlocked);
        }
    }

    private void OnWatchClick()
    {
        // Marking the press before Pop keeps OnHide from also reporting NotUnlocked.
        StopCountdown(true);

        Pop();

        GameUI.GetScreen<VideoPopup>().Show(adIAP, false, OnPurchaseComplete, OnVideoPurchaseCancel);
    }

    private void OnSaveClick()
    {
        StopCountdown(true);

        Pop();

        // The same ad item is used for the watch and save paths; the boolean passed to VideoPopup
        // is what tells them apart.
        GameUI.GetScreen<VideoPopup>().Show(adIAP, true, OnPurchaseComplete, OnVideoPurchaseCancel);
    }

    private void OnBuyClick()
    {
        StopCountdown(true);

        Pop();

        // The app stays paused during the store transaction; HandleCheckpointPurchase resumes it
        // whatever the outcome.
        ApplicationUtil.Pause();

        this.GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Loader, "Processing Transaction");

        IAPUtility.PurchaseProduct(noAdsIAP.GetID(), OnNoAdsPurchaseFailed, OnNoAdsPurchaseSuccessful, OnNoAdsPurchaseCancelled, OnNoAdsPurchaseLoading);
    }

    private void OnNoAdsPurchaseLoading()
    {

    }

    private void OnNoAdsPurchaseCancelled()
    {
        this.GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Message, "Purchase Cancelled");

        HandleCheckpointPurchase(CheckpointState.NotUnlocked);
    }

    private void OnNoAdsPurchaseFailed()
    {
        this.GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Message, "Purchase Failed");

        HandleCheckpointPurchase(CheckpointState.NotUnlocked);
    }

    private void OnNoAdsPurchaseSuccessful()
    {
        this.GetScreen<AlertPopup>().Pop();

        OnPurchaseComplete(noAdsIAP);
    }

    private void OnVideoPurchaseCancel(IAPItem item)
    {
        HandleCheckpointPurchase(CheckpointState.AdSkipped);
    }

    private void OnPurchaseCancel(IAPItem item)
    {
        HandleCheckpointPurchase(CheckpointState.NotUnlocked);
    }

    private void OnPurchaseComplete(IAPItem item)
    {
        IAPStat stat = GameSession.User.GetStatForItem(item);

        stat.Add(item);

        stat.Use();

        // Comparing with the ad item decides whether the save is recorded as unlocked by video or
        // by purchase.
        HandleCheckpointPurchase((item == adIAP) ? CheckpointState.UnlockedWithVideo : CheckpointState.Unlocked );
    }

    private void HandleCheckpointPurchase(CheckpointState state)
    {
        ApplicationUtil.Resume();
    
        if(state == CheckpointState.Unlocked || state == CheckpointState.UnlockedWithVideo)
        {
            // Only unlocked states save the checkpoint; skipped and not-unlocked states just show
            // the checkpoint status.
            WorldObject.Instance.SaveCheckpoint(state, true);
        }
        else
        {
            WorldObject.Instance.ShowCheckpointStatus(state, true);
        }
    }
}

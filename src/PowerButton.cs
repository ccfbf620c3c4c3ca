/*
 * A shop button for one coin-priced powerup that switches between buying and refunding. OnEnable
 * asks the player's Powerups whether the type can still be added and shows the button as available
 * or as already held. OnPress refunds when the item is marked purchased and removable, buys when
 * coins suffice, and otherwise opens the ad popup. Buying adds the powerup, spends saved coins,
 * fires onPurchased and reports analytics. Refunding removes the powerup and returns the cost.
 */
using UnityEngine;
using UnityEngine.UI;
using Malee.Hive.Components;

public class PowerButton : GenericButton
{
    public UnityEngine.UI.Image icon;
    public UnityEngine.UI.Text value;
    public IAPPowerup powerItem;
    public UnityEngine.UI.Image tick;

    /// <summary>
    /// This flag follows what the button shows, so OnPress uses it to choose between refunding and
    /// buying.
    /// </summary>
    private bool purchased = false;

    /// <summary>
    /// Set only in OnEnable. An item that could not be added when the panel opened shows as
    /// purchased with no tick and cannot be refunded.
    /// </summary>
    private bool canRemove = false;

    public Button.ButtonClickedEvent onPurchased = new Button.ButtonClickedEvent();

    protected override void Awake()
    {
        base.Awake();
        
        icon.sprite = powerItem.icon;
        value.text = powerItem.costText;
        Button.onClick.AddListener(OnPress);
        // OnEnable sets interactable again, so the value set here is soon replaced.
        Button.interactable = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        Player player = WorldObject.Instance.GetPlayer();
        // When CanAdd is false the powerup counts as already held, and the button is shown
        // purchased and made inactive.
        if (player.Powerups.CanAdd(powerItem.powerType))
        {
            canRemove = true;
            Button.interactable = true;
            SetAvailable();
        }
        else
        {
            canRemove = false;
            Button.interactable = false;
            SetPurchased();
        }
    }

    private void OnPress()
    {
        Player player = WorldObject.Instance.GetPlayer();

        // The refund check comes first, so pressing a bought item undoes the purchase instead of
        // buying again.
        if (purchased && canRemove)
        {
            RemoveItem(powerItem);
        }
        else if (player.Powerups.CanAdd(powerItem.powerType))
        {
            if (!powerItem.canAfford)
            {
                // The ad popup gets the remote BOOST_AD value, with 100 when none is found.
                GameUI.GetScreen<PowerAdPopup>().Show(powerItem, ParseUtility.Instance.TryGetData(ParseUtility.BOOST_AD, 100), OnVideoComplete);
            }
            else
            {
                PurchaseItem(powerItem);
            }
        }
    }

    void OnVideoComplete(IAPItem item)
    {
    }

    private void PurchaseItem(IAPPowerup powerItem)
    {
        // useCoins and canAfford are checked again here, so PurchaseItem does nothing for items
        // that are not bought with coins or cannot be afforded.
        if (powerItem && powerItem.useCoins && powerItem.canAfford)
        {
            // canRemove is not changed here, so the tick shows whenever OnEnable found the item
            // addable.
            SetPurchased();
            onPurchased.Invoke();

            Player player = WorldObject.Instance.GetPlayer();
            player.Powerups.Add(powerItem.powerType, 1f);
            
            AnalyticsUtility.OnPowerupAdded(powerItem.powerType);

            TorravioData.User.goldenMos.UseSaved(powerItem.cost, true);
            
            WorldObject world = WorldObject.Instance;
            Difficulty difficulty = world.Definition.GetDifficulty();
            // Without a checkpoint in the world data or the session, the checkpoint index sent to
            // analytics is -1.
            int checkpoint = world.WorldData.HasCheckpoint || GameSession.HasCheckpoint ?
                world.GetLevel(world.GetPlayer()).Checkpoint.Index : -1;
            ParseUtility.Analytics.HandlePowerupPurchased(powerItem.powerType, checkpoint, world.Definition.displayName, difficulty);
        }
    }

    private void RemoveItem(IAPPowerup powerItem)
    {
        if (powerItem && powerItem.useCoins)
        {
            SetAvailable();

            Player player = WorldObject.Instance.GetPlayer();
            player.Powerups.Remove(powerItem.powerType);
            AnalyticsUtility.OnPowerupRemoved(powerItem.powerType);
            
            // The whole cost is returned to saved coins.
            TorravioData.User.goldenMos.AddSaved(powerItem.cost, true);
        }
    }

    private void SetPurchased()
    {
        TurnOn();

        purchased = true;
        // Hides the container holding the price text, not just the text itself.
        value.transform.parent.gameObject.SetActive(false);
        tick.gameObject.SetActive(canRemove);
    }

    private void SetAvailable()
    {
        TurnOff();

        purchased = false;
        value.transform.parent.gameObject.SetActive(true);
        tick.gameObject.SetActive(false);
    }

    private void ShowAlert(string text)
    {
        GameUI.GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Message, text);
    }
}

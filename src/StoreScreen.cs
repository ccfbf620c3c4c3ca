/*
 * Show stores the items and callbacks, pushes the screen and builds the rows. Buy pays with coins
 * at once, or starts a store purchase whose callbacks drive alert popups. Each completed purchase
 * records the item, notifies the caller and rebuilds the rows. Closing runs onClosed from OnHide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The store: a row per item that can still be bought, paid with banked coins or with money.
/// </summary>
public class StoreScreen : BaseScreen
{
    public Text title;

    public Text coins;

    /// <summary>
    /// The row cloned per item (named after the item's id; its text shows the name and price).
    /// </summary>
    public Text itemTemplate;

    public Button closeButton;

    private readonly List<Text> rows = new List<Text>();

    private IAPItem[] items;

    /// <summary>
    /// The item being bought, kept for OnPurchased, which takes no argument because the store
    /// callbacks pass none.
    /// </summary>
    private IAPItem current;

    private Action<IAPItem> onPurchase;

    private Action onClosed;

    protected override void Awake()
    {
        base.Awake();

        // The template stays hidden so only its clones show; each clone is activated when made.
        itemTemplate.gameObject.SetActive(false);

        closeButton.onClick.AddListener(Pop);
    }

    public void Show(IAPGroup group, Action<IAPItem> onPurchase, Action onClosed)
    {
        Show(group.displayName, group.GetSorted(true), onPurchase, onClosed);
    }

    public void Show(string title, IAPItem[] items, Action<IAPItem> onPurchase, Action onClosed)
    {
        this.title.text = title;

        this.items = items;

        this.onPurchase = onPurchase;

        this.onClosed = onClosed;

        Push();

        Refresh();
    }

    public override void OnHide()
    {
        base.OnHide();

        if (onClosed != null)
        {
            onClosed();
        }
    }

    private void Refresh()
    {
        coins.text = TorravioData.User.goldenMos.savedText;

        // Destroy removes the old rows at the end of the frame, so they are taken out of the list
        // at once and the new ones are built beside them.
        foreach (Text row in rows)
        {
            Destroy(row.gameObject);
        }

        rows.Clear();

        foreach (IAPItem item in items)
        {
            // Inactive items get no row. Refresh runs again after every purchase, so an item that
            // stops being active drops out of the list.
            if (!item.isActive)
            {
                continue;
            }

            Text row = Instantiate(itemTemplate);

            row.name = item.GetID();

            row.transform.SetParent(itemTemplate.transform.parent, false);

            row.gameObject.SetActive(true);

            row.text = item.displayName + "  " + item.costText + (item.useCoins ? " coins" : string.Empty);

            // The lambda captures this per-item local, so each button buys its own row's item.
            IAPItem rowItem = item;

            // Rows are plain Text clones; the Button added here makes the whole row clickable.
            row.gameObject.AddComponent<Button>().onClick.AddListener(() => Buy(rowItem));

            rows.Add(row);
        }
    }

    private void Buy(IAPItem item)
    {
        current = item;

        // Items not paid in coins go through the store: a loader alert shows while IAPUtility
        // handles the purchase, and its callbacks complete, fail or cancel it.
        if (!item.useCoins)
        {
            GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Loader, "Processing Transaction");

            IAPUtility.PurchaseProduct(item.GetID(), OnPurchaseFailed, OnPurchaseSuccessful, OnPurchaseCancelled, OnPurchaseLoading);
        }
        else if (item.canAfford)
        {
            TorravioData.User.goldenMos.UseSaved(item.cost, true);

            OnPurchased();
        }
        else
        {
            GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Message, "Not enough coins!");
        }
    }

    private void OnPurchased()
    {
        // Records the purchase, tells the caller, then rebuilds so the coin total and the rows
        // reflect it.
        IAPUtility.PurchaseItem(current);

        if (onPurchase != null)
        {
            onPurchase(current);
        }

        Refresh();
    }

    private void OnPurchaseSuccessful()
    {
        // The loader alert is popped before the item is granted.
        GetScreen<AlertPopup>().Pop();

        OnPurchased();
    }

    private void OnPurchaseFailed()
    {
        GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Message, "Purchase Failed");
    }

    private void OnPurchaseCancelled()
    {
        GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Message, "Purchase Cancelled");
    }

    private void OnPurchaseLoading()
    {
        // Replaces the processing text with a waiting message while the store awaits confirmation.
        GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Loader, "Awaiting confirmation");
    }
}

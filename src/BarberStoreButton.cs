/*
 * Store entry button that shows the player's golden Mos balance and rotates through active store
 * items as a flipping carousel. Awake subscribes to balance changes and OnDestroy unsubscribes,
 * and each change re-runs Refresh. Refresh re-sorts the items and only picks a new item when none
 * is current. Update uses the time since the last SetItem to start the flip animation. Clicking
 * opens StoreScreen with the whole group; after a purchase, the carousel restarts at the first
 * active item and the world selection refreshes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(Button))]
public class BarberStoreButton : Malee.Hive.UI.UIObject {

	public Text goldenMos;
	public Text itemCost;
	public Text itemName;
	public Image itemIcon;
	public Image coinIcon;
	public float interval = 5.0f;
	public Transform itemContainer;
	public GameObject saleRibbon;

	[SerializeField]
	private IAPGroup iapItems;
	private Malee.Hive.UI.ScreenCollection screens;
	private IAPItem currentItem;
	private float startTime;
	private IAPItem[] items;

	protected override void Awake()
	{
		base.Awake();
		screens = FindObjectOfType<Malee.Hive.UI.ScreenCollection>();
		TorravioData.User.goldenMos.OnChanged += OnCoinsChanged;
		GetComponent<Button>().onClick.AddListener(OnButtonClick);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		TorravioData.User.goldenMos.OnChanged -= OnCoinsChanged;
	}

	private void OnCoinsChanged(GoldenMos goldenMos)
	{
		Refresh();
	}

	private void OnButtonClick()
	{
		screens.GetScreen<StoreScreen>().Show(iapItems, OnStorePurchase, null);
	}

	private void OnStorePurchase(IAPItem item)
	{
		// Clearing the current item makes Refresh restart the carousel from index 0 rather than
		// keep the old item.
		currentItem = null;
		Refresh();
		screens.GetScreen<BarbershopScreen>().worldSelect.Refresh();
	}

	public void Refresh()
	{
		items = iapItems.GetSorted(false);
		saleRibbon.SetActive(iapItems.AnyOnSale);
		goldenMos.text = TorravioData.User.goldenMos.savedText;

		// A balance change alone keeps the shown item; a null item means a flip is in progress or
		// a reset was requested.
		if(currentItem == null)
		{
			SetItem(GetItem(0));
		}
	}

	/// <summary>
	/// Steps forward cyclically from index to the first active item, for example with 3 items,
	/// index 1 inactive and index 2 active, it returns item 2. The safety counter stops after one
	/// full lap, so with no active item it returns the item at the start index. items must not be
	/// empty.
	/// </summary>
	private IAPItem GetItem(int index)
	{
		int length = items.Length;
		int safety = 0;
		while (!items[index].isActive && safety < length)
		{
			index = (index + 1) % length;
			safety++;
		}
		return items[index];
	}

	private void SetItem(IAPItem item)
	{
		currentItem = item;
		itemName.text = (!string.IsNullOrEmpty(item.carouselName)) ? item.carouselName : item.displayName;
		itemIcon.sprite = item.icon;
		itemCost.text = item.costText;
		coinIcon.gameObject.SetActive(item.useCoins);
		startTime = Time.time;
	}

	private void Update()
	{
		float time = Time.time - startTime;
		// Only one flip runs at a time, because currentItem is nulled below and only SetItem
		// restores it when the first half of the rotation completes.
		if(time > interval && currentItem != null && items.Length > 1)
		{
			// If Refresh re-sorted items and currentItem is missing, IndexOf gives -1 and the next
			// index becomes (−1+1)%length = 0, for example with 4 items and index 3, the next is
			// (3+1)%4 = 0.
			int index = Array.IndexOf(items, currentItem);
			currentItem = null;
			itemContainer.DOLocalRotate(new Vector3(0.0f, 90.0f, 0.0f), 0.4f).SetEase(Ease.InOutCubic).OnComplete(
			() =>
			{
				SetItem(GetItem((index + 1) % items.Length));
				// Jumps to -90 so the second half swings in from the opposite side back to 0.
				itemContainer.localEulerAngles = new Vector3(0.0f, -90.0f, 0.0f);
				itemContainer.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), 0.4f).SetEase(Ease.OutBack);
			});
		}
	}
}

/*
 * Popup shown before a world loads, offering a coin boost purchase. Show stores the world,
 * activates only the background whose array index equals the world's index, and pushes the popup.
 * The world loads when the countdown ends or when a purchase fails, is cancelled or succeeds.
 * Success adds the boost first.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreLoaderScreen :UIScreenPopup
{
	[SerializeField]
	private IAPItem coinBoostIAP;
	[SerializeField]
	private GameObject[] backgrounds;
	[SerializeField]
	private Text buyButtonText;

	private WorldDefinition worldToLoad;

	public void Show(WorldDefinition worldToLoad)
	{
		this.worldToLoad = worldToLoad;
		for(int i = 0; i < backgrounds.Length; i++)
		{
			backgrounds[i].SetActive(worldToLoad.index == i);
		}
		Push();
	}

	public override void OnShow()
	{
		base.OnShow();
		buyButtonText.text = "BUY " + coinBoostIAP.costText;
	}

	protected override void OnTimerComplete()
	{
		LoadWorld();
	}
	
	protected override void OnButtonClick()
	{
		// Stops the countdown so the timer cannot load the world while the purchase is pending.
		StopCountdown(true);
		IAPUtility.PurchaseProduct(coinBoostIAP.GetID(), OnPurchaseFailed, OnPurchaseSuccessful, OnPurchaseCancelled, OnPurchaseLoading);
	}

	private void LoadWorld()
	{
		// Removes the button's listeners so no later click can start another purchase.
		button.onClick.RemoveAllListeners();
		ApplicationUtil.LoadWorld(new WorldState(worldToLoad));
	}

	private void OnPurchaseFailed()
	{
		LoadWorld();
	}
	
	private void OnPurchaseSuccessful()
	{
		TorravioData.User.coinBoost.Add(coinBoostIAP);
		LoadWorld();
	}
	
	private void OnPurchaseCancelled()
	{
		LoadWorld();
	}

	private void OnPurchaseLoading()
	{
		
	}
}

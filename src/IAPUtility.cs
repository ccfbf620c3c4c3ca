/*
 * Keeps a catalogue of purchasable items loaded from Resources, forwards store operations to
 * GoogleIAPUtility, and applies the in-game effects of a purchase to TorravioData. InitializeIAP
 * has to run first, because the lookup dictionary stays empty until InitializeIAPItems fills it.
 * PurchaseItem grants rewards locally and never talks to the store itself.
 */
using System;
using System.Collections.Generic;
using Parse;
using UnityEngine;

public class IAPUtility : MonoBehaviour
{
	public delegate void Purchase_AwaitingConfirmation();

	public delegate void Purchase_Cancelled();

	public delegate void Purchase_Failed();

	public delegate void Purchase_Successful();

	public delegate void Transactions_Restored();

	public delegate void Transactions_Restored_Failed();

	public const string COIN_DOUBLER = "coin_doubler";

	public const string GOLDEN_MO = "golden_mo";

	public const string REMOVE_ADS = "remove_ads";

	public const string UNLOCK_ALL_MOS = "unlock_all_mos";

	public const string IAP_ITEM_PATH = "IAP Items";

	public const string FREE_ITEM_PATH = "Free Items";

	public static string[] PRODUCT_IDS = new string[]
	{
		"coin_doubler",
		"golden_mo",
		"remove_ads",
		"unlock_all_mos"
	};

	/// <summary>
	/// Keyed by each asset's GetID, filled only by InitializeIAPItems.
	/// </summary>
	private static Dictionary<string, IAPItem> IAPItems = new Dictionary<string, IAPItem>();

	public static void InitializeIAP()
	{
		IAPUtility.InitializeIAPItems();
		GoogleIAPUtility.InitializeIAP();
	}

	public static void PurchaseProduct(string productID, IAPUtility.Purchase_Failed purchase_Failed, IAPUtility.Purchase_Successful purchase_Successful, IAPUtility.Purchase_Cancelled purchase_Cancelled, IAPUtility.Purchase_AwaitingConfirmation purchase_AwaitingConfirmation)
	{
		GoogleIAPUtility.PurchaseProduct(productID, purchase_Failed, purchase_Successful, purchase_AwaitingConfirmation);
	}

	public static void RestorePurchases(IAPUtility.Transactions_Restored success, IAPUtility.Transactions_Restored_Failed failed)
	{
		GoogleIAPUtility.RestorePurchases(success, failed);
	}

	public static void InitializeIAPItems()
	{
		IAPItem[] assets = Resources.LoadAll<IAPItem>("IAP Items");
		// Cleared first so calling this again rebuilds the catalogue instead of throwing on
		// duplicate keys.
		IAPUtility.IAPItems.Clear();
		for (int i = 0; i < assets.Length; i++)
		{
			if (IAPUtility.IAPItems.ContainsKey(assets[i].GetID()))
			{
				// For duplicate IDs the first asset loaded wins and is the only one initialized.
				ApplicationUtil.LogWarning("Duplicate IAPItem entry: " + assets[i].GetID());
			}
			else
			{
				IAPUtility.IAPItems.Add(assets[i].GetID(), assets[i]);
				assets[i].Initialize();
			}
		}
		// Free items are initialized but never added to IAPItems, so GetIAPItemFor returns null
		// for them.
		IAPItem[] freeAssets = Resources.LoadAll<IAPItem>("Free Items");
		for (int j = 0; j < freeAssets.Length; j++)
		{
			freeAssets[j].Initialize();
		}
	}

	public static IAPItem GetIAPItemFor(string id)
	{
		return (IAPUtility.IAPItems.ContainsKey(id) ? IAPUtility.IAPItems[id] : null);
	}

	public static bool HasIAPItemFor(string id)
	{
		return IAPUtility.GetIAPItemFor(id) != null;
	}

	public static bool IsIAPItemAvailable(string id)
	{
		// Asks the store, not the local catalogue, so an item can exist here yet be unavailable.
		return GoogleIAPUtility.HasProduct(id);
	}

	public static void PurchaseItem(string id)
	{
		IAPItem item = IAPUtility.GetIAPItemFor(id);
		// Unity's bool conversion is false for a null or destroyed object, so unknown IDs do
		// nothing.
		if (item)
		{
			IAPUtility.PurchaseItem(item);
		}
	}

	public static void PurchaseItem(IAPItem item)
	{
		item.SetPurchased(true);
		switch (item.type)
		{
		case IAPType.CoinBoost:
			TorravioData.User.coinBoost.Add(item);
			break;
		case IAPType.World:
			// A positive value unlocks one world, with Convert.ToInt32 rounding to nearest (2.0
			// gives world 2). Zero or below unlocks every world.
			if (item.value > 0f)
			{
				TorravioData.GetWorldData(Convert.ToInt32(item.value)).locked = false;
			}
			else
			{
				TorravioData.UnlockAllWorlds();
			}
			// Only the World and MoEverything branches save to storage here.
			TorravioData.Save();
			break;
		case IAPType.Powerup:
			TorravioData.User.powerups.Add(item as IAPPowerup);
			break;
		case IAPType.Advertisement:
			TorravioData.User.goldenMos.BankValue(Convert.ToInt32(item.value), true);
			break;
		case IAPType.Checkpoint:
			TorravioData.User.checkpoint.Set(true, 1f, true);
			break;
		case IAPType.MoEverything:
			TorravioData.User.checkpoint.Set(true, 1f, false);
			TorravioData.User.coinBoost.Set(true, 2f, false);
			TorravioData.UnlockAllWorlds();
			TorravioData.Save();
			break;
		}
	}
}

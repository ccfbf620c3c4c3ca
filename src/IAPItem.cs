using UnityEngine;
using GooglePlayBilling;

/// <summary>
/// An item of the store: a billing product (paid with money) or a free item (paid with coins or an ad).
/// </summary>
[CreateAssetMenu]
public class IAPItem : ScriptableObject
{
    public string id;
    public IAPType type;
    public float value;
    public int cost;
    public bool useCoins;
    public bool onSale;
    public Sprite icon;
    public string displayName;
    public string carouselName;

    private bool purchased;

    public string GetID()
    {
        return id;
    }

    /// <summary>
    /// Loads the saved purchase state.
    /// </summary>
    public void Initialize()
    {
        purchased = PlayerPrefs.GetInt(PurchaseKey, 0) == 1;
    }

    public string costText
    {
        get
        {
            if (useCoins)
            {
                return string.Format("{0:n0}", cost);
            }
            BillingProduct product = BillingService.GetProduct(id);
            return product != null ? product.price : string.Empty;
        }
    }

    public bool canAfford
    {
        get { return !useCoins || TorravioData.User.goldenMos.Saved >= cost; }
    }

    /// <summary>
    /// Whether the item can still be bought.
    /// </summary>
    public bool isActive
    {
        get
        {
            switch (type)
            {
                case IAPType.World:
                    return value > 0 ? TorravioData.GetWorldData((int)value).locked : !UnlockAllItem.AllWorldsUnlocked();
                case IAPType.MoEverything:
                    return !IsPurchased();
                default:
                    return true;
            }
        }
    }

    public bool IsPurchased()
    {
        return purchased;
    }

    public void SetPurchased(bool purchased)
    {
        this.purchased = purchased;
        PlayerPrefs.SetInt(PurchaseKey, purchased ? 1 : 0);
        PlayerPrefs.Save();
    }

    private string PurchaseKey
    {
        get { return "IAP_" + id; }
    }
}

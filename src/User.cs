/*
 * Holds saved per-user data: purchasable stats for checkpoints, coin boosts and three powerups, a
 * golden mo balance and a persistent user id. An item maps to its stat first by IAP type and then,
 * for powerups, by powerup type, and an item matching no case maps to null.
 */
using UnityEngine;
using System;

/// <summary>
/// This file contains all the classes that store user information
///
/// Powerups. Iap upgrades. GoldenMo points
/// 
/// </summary>

[Serializable]
public class Powerups
{
    public IAPStat shield = new IAPStat();
    public IAPStat tripleJump = new IAPStat();
    public IAPStat coinMagnet = new IAPStat();

    public Powerups () {}

    /// <summary>
    /// Only power types with a case in GetPowerupForItem have a stat to add the item to.
    /// </summary>
    public void Add (IAPPowerup item) { GetPowerupForItem(item).Add(item); }

    public IAPStat GetPowerupForItem (IAPPowerup item)
    {
        switch(item.powerType)
        {
            default:
                return null;
            case PowerupType.Shield:
                return this.shield;
            case PowerupType.TripleJump:
                return this.tripleJump;
            case PowerupType.CoinMagnet:
                return this.coinMagnet;
        }
    }
}

[Serializable]
public class UserData
{
    [SerializeField]
    string userId;

    public IAPStat checkpoint = new IAPStat();
    public IAPStat coinBoost  = new IAPStat();

    public GoldenMos goldenMos = new GoldenMos();
    public Powerups powerups   = new Powerups();

    public UserData () {}

    public IAPStat GetStatForItem (IAPItem item)
    {
        switch(item.type)
        {
            default:                 return null;
            case IAPType.Checkpoint: return this.checkpoint;
            case IAPType.CoinBoost:  return this.coinBoost;
            // Powerup items are resolved by their powerup type, so the as cast relies on such
            // items being IAPPowerup instances.
            case IAPType.Powerup:    return this.powerups.GetPowerupForItem(item as IAPPowerup);
        }
    }

    /// <summary>
    /// The id is created on first request and saved at once, so later calls and later sessions
    /// reuse it; if GUID generation throws, the device identifier is used instead.
    /// </summary>
    public string GetId ()
    {
        if (string.IsNullOrEmpty(userId))
        {
            try
            {
                Guid newGuid = Guid.NewGuid();
                userId = newGuid.ToString();
            }
            catch (Exception e)
            {
                ApplicationUtil.Log("Could not generate GUID for User " + e.Message + ", Using device Id");
                userId = SystemInfo.deviceUniqueIdentifier;
            }

            ApplicationUtil.Log("Created Unique Id: " + userId);
            TorravioData.Save();
        }

        return userId;
    }
}

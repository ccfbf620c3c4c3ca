using UnityEngine;
using System;

/// <summary>
/// What the user owns of an IAP item: a checkpoint save, a coin boost, a power-up.
/// A consumable stat is gone once used.
/// </summary>
[Serializable]
public class IAPStat
{
    public bool enabled;
    public float value;
    public bool consumable;

    public IAPStat () {}

    public bool HasValue
    { get { return this.enabled && this.value > 0; } }

    public int valueInt
    { get { return Mathf.RoundToInt(this.value); } }

    /// <summary>
    /// Gives the item's value; a stat owned for good stays so.
    /// </summary>
    public void Add (IAPItem item)
    { Set(true, Mathf.Max(HasValue ? this.value : 0, item.value), !HasValue || this.consumable); }

    public void Use ()
    {
        if (this.consumable) { Set(false, 0, false); }
    }

    public void Set (bool enabled, float value, bool consumable)
    {
        this.enabled    = enabled;
        this.value      = value;
        this.consumable = consumable;

        TorravioData.Save();
    }
}

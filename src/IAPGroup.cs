using System.Linq;
using UnityEngine;

/// <summary>
/// The items a store shows together.
/// </summary>
[CreateAssetMenu]
public class IAPGroup : ScriptableObject
{
    public string displayName;
    public IAPItem[] items;

    /// <summary>
    /// The items on sale first, then those paid with money, then by cost; only the active ones if asked.
    /// </summary>
    public IAPItem[] GetSorted(bool activeOnly)
    {
        return items.Where(item => !activeOnly || item.isActive)
            .OrderByDescending(item => item.onSale)
            .ThenBy(item => item.useCoins)
            .ThenBy(item => item.cost)
            .ToArray();
    }

    public bool AnyOnSale
    {
        get { return items.Any(item => item.onSale && item.isActive); }
    }
}

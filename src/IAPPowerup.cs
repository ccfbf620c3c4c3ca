/*
 * A store item tagged with the power-up type it stands for.
 */
using UnityEngine;

[CreateAssetMenu]
public class IAPPowerup : IAPItem
{
    public PowerupType powerType;
}

/*
 * Builds one layer mask per named layer when created, each holding a single layer's bit, for code
 * to reuse.
 */
using UnityEngine;

public class LayerMasks {

    public readonly LayerMask terrain = LayerMask.GetMask("Terrain");
    public readonly LayerMask hazard = LayerMask.GetMask("Hazard");
    public readonly LayerMask bro = LayerMask.GetMask("Bro");
    public readonly LayerMask player = LayerMask.GetMask("Player");
    public readonly LayerMask collectable = LayerMask.GetMask("Collectable");
    public readonly LayerMask zone = LayerMask.GetMask("Zone");
}

/*
 * Pooling type through which TorravioGame spawns and warms up effect objects.
 */
using Malee;
using Malee.Pooling;

public class SpawnManager : Pooling<SpawnManager> { }

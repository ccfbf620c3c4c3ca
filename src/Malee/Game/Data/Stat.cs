using System;
using UnityEngine;

namespace Malee.Game.Data
{
  /// <summary>
  /// A range of values; Random picks one in it.
  /// </summary>
  [Serializable]
  public class Stat
  {
    public float      min;
    public float      max;

    public float Random
    {
      get { return UnityEngine.Random.Range(min, max); }
    }
  }
}

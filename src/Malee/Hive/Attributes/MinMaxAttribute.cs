using System;
using UnityEngine;

namespace Malee.Hive.Attributes
{
  /// <summary>
  /// Limits a serialized number to a range in the inspector.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class MinMaxAttribute : PropertyAttribute
  {
    public readonly float min;
    public readonly float max;

    public MinMaxAttribute(float min, float max = float.MaxValue)
    {
      this.min        = min;
      this.max        = max;
    }
  }
}

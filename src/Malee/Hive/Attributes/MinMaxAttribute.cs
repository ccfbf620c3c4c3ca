using System;
using UnityEngine;

namespace Malee.Hive.Attributes
{
  /// <summary>
  /// Limits a serialized number to a minimum in the inspector.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class MinMaxAttribute : PropertyAttribute
  {
    public readonly float min;

    public MinMaxAttribute(float min)
    {
      this.min        = min;
    }
  }
}

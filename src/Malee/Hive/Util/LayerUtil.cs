using UnityEngine;

namespace Malee.Hive.Util
{
  public static class LayerUtil
  {
    #region IsObject

    /// <summary>
    /// Whether the object's layer is in the mask.
    /// </summary>
    public static bool IsObject(int layerMask, GameObject gameObject)
    {
      return (layerMask & (1 << gameObject.layer)) != 0;
    }

    #endregion
  }
}

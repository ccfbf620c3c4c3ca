using UnityEngine;

namespace Malee.Hive.Util
{
  public static class BoundsUtil
  {
    #region GetObjectBounds

    /// <summary>
    /// World bounds that enclose the renderers; with <c>enabledOnly</c>, only those enabled on active objects.
    /// </summary>
    public static Bounds GetObjectBounds(this Renderer[] renderers, bool enabledOnly)
    {
      var bounds      = new Bounds();
      var found       = false;

      foreach (var renderer in renderers)
      {
        if (enabledOnly && !(renderer.enabled && renderer.gameObject.activeInHierarchy))
        {
          continue;
        }

        if (found)
        {
          bounds.Encapsulate(renderer.bounds);
        }
        else
        {
          bounds      = renderer.bounds;
          found       = true;
        }
      }

      return bounds;
    }

    #endregion
  }
}

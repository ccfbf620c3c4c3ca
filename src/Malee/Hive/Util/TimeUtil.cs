using UnityEngine;

namespace Malee.Hive.Util
{
  public static class TimeUtil
  {
    private static float scale  = 1;

    #region timeScale

    /// <summary>
    /// The game's time scale. Setting it sets Time.timeScale; a pause leaves it as it is.
    /// </summary>
    public static float timeScale
    {
      get { return scale; }
      set
      {
        scale           = value;
        Time.timeScale  = value;
      }
    }

    #endregion
  }
}

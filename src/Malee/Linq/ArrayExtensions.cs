using System;

namespace Malee.Linq
{
  public static class ArrayExtensions
  {
    #region Single

    /// <summary>
    /// The first item that matches the predicate, or the default value when none does.
    /// </summary>
    public static T Single<T>(this T[] array, Func<T, bool> predicate)
    {
      var i           = 0;
      var count       = array.Length;

      for (; i < count; i++)
      {
        if (predicate(array[i]))
        {
          return array[i];
        }
      }

      return default(T);
    }

    #endregion
  }
}

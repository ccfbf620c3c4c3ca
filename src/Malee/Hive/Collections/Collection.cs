using System.Collections.Generic;

namespace Malee.Hive.Collections
{
  /// <summary>
  /// An ordered list of distinct items: adding an item already in it moves it to the end.
  /// </summary>
  public class Collection<T>
  {
    private List<T>   items = new List<T>();

    #region Properties

    public int Length
    {
      get { return items.Count; }
    }

    public T this[int index]
    {
      get { return items[index]; }
    }

    public T Last
    {
      get { return items.Count > 0 ? items[items.Count - 1] : default(T); }
    }

    #endregion

    #region Add

    public void Add(T item)
    {
      items.Remove(item);
      items.Add(item);
    }

    #endregion

    #region Remove

    public bool Remove(T item)
    {
      return items.Remove(item);
    }

    #endregion

    #region IndexOf

    public int IndexOf(T item)
    {
      return items.IndexOf(item);
    }

    #endregion
  }
}

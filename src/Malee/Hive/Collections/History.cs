/*
 * A fixed-size window over the latest additions: Add appends to the end of a list and, once it
 * already holds capacity entries, first drops index 0, so the indexer reads oldest at 0 and newest
 * at Length - 1. With capacity 3 and entries a, b, c, adding d leaves b, c, d.
 */
using System.Collections.Generic;

namespace Malee.Hive.Collections
{
  /// <summary>
  /// Keeps the last <c>capacity</c> entries, oldest first.
  /// </summary>
  public class History<T>
  {
    private List<T>   entries;
    private int       capacity;

    public History(int capacity)
    {
      this.capacity   = capacity;
      this.entries    = new List<T>(capacity);
    }

    #region Properties

    public int Length
    {
      get { return entries.Count; }
    }

    public T this[int index]
    {
      get { return entries[index]; }
    }

    #endregion

    #region Add

    public void Add(T entry)
    {
      if (entries.Count == capacity)
      {
        entries.RemoveAt(0);
      }

      entries.Add(entry);
    }

    #endregion

    #region Clear

    public void Clear()
    {
      entries.Clear();
    }

    #endregion
  }
}

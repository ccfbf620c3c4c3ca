using System;
using UnityEngine;

namespace Malee.Hive.UI
{
  /// <summary>
  /// A screen of a ScreenCollection: the collection shows, hides and focuses it.
  /// </summary>
  public class UIScreen : UIObject
  {
    private ScreenCollection screens;

    #region Properties

    /// <summary>
    /// The ScreenCollection above this screen, else the one that lists it.
    /// </summary>
    public ScreenCollection collection
    {
      get
      {
        if (!screens)
        {
          for (var parent = transform.parent; parent && !screens; parent = parent.parent)
          {
            screens   = parent.GetComponent<ScreenCollection>();
          }

          if (!screens)
          {
            screens   = Array.Find(FindObjectsOfType<ScreenCollection>(), item => item.Contains(this));
          }
        }

        return screens;
      }
    }

    #endregion

    #region Events

    public virtual void OnShow()
    {
      gameObject.SetActive(true);
    }

    public virtual void OnHide()
    {
      gameObject.SetActive(false);
    }

    public virtual void OnFocus()
    {
    }

    public virtual void OnLostFocus()
    {
    }

    #endregion

    #region Navigation

    public void Push()
    {
      collection.Show(this, ScreenCollection.ScreenType.Stack);
    }

    public void Pop()
    {
      collection.Hide(this);
    }

    public void Replace()
    {
      collection.Show(this, ScreenCollection.ScreenType.Replace);
    }

    public void Swap()
    {
      collection.Show(this, ScreenCollection.ScreenType.Swap);
    }

    #endregion

    #region GetScreen

    public T GetScreen<T>() where T : UIScreen
    {
      return collection.GetScreen<T>();
    }

    #endregion
  }
}

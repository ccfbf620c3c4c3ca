/*
 * Push and Pop go through the ScreenCollection found among the parents, with the screen itself as
 * argument; OnShow and OnHide by default only switch the GameObject on and off, and the focus
 * hooks do nothing unless overridden.
 */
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
    /// The ScreenCollection above this screen.
    /// </summary>
    public ScreenCollection collection
    {
      get
      {
        if (!screens)
        {
          // The search starts at the parent, so a ScreenCollection on this same object is not
          // found; it stops at the first ancestor that has one, and when none does the field stays
          // null and the next read searches again.
          for (var parent = transform.parent; parent && !screens; parent = parent.parent)
          {
            screens   = parent.GetComponent<ScreenCollection>();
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

    #endregion

    #region GetScreen

    public T GetScreen<T>() where T : UIScreen
    {
      return collection.GetScreen<T>();
    }

    #endregion
  }
}

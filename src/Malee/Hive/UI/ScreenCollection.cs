/*
 * Manages a fixed set of UI screens and tracks the shown ones in an ordered active list, whose
 * last entry is the current screen. Replace, Swap and Push each find a screen by name or type and
 * pass it to Show, which decides what to hide before calling ShowScreen. Pop and Hide go through
 * HideScreen. ShowScreen and HideScreen keep the active list, the history and the focus callbacks
 * in step, and can reorder sibling indices so the newest screen draws last. Awake must run first,
 * since it creates the active list and the history that the other calls use.
 */
using System;
using UnityEngine;
using Malee.Hive.Collections;

namespace Malee.Hive.UI
{
  public class ScreenCollection : MonoBehaviour
  {
    public ChangedCallback      OnChanged;

    public UIScreen             defaultScreen;
    [SerializeField]
    private UIScreen[]          screens;

    private Collection<UIScreen> active;

    public bool                 hideScreensOnAwake = true;
    public bool                 syncDisplayList = true;
    public int                  screenHistory = 5;

    private void Awake()
    {
      // Mathf.Max gives History at least 1, so a screenHistory of 0 or below still yields a usable
      // history.
      History         = new History<ScreenAction>(Mathf.Max(1, screenHistory));
      active          = new Collection<UIScreen>();

      if (hideScreensOnAwake)
      {
        var i         = 0;
        var count     = screens.Length;

        for (; i < count; i++)
        {
          var screen  = screens[i];

          // The default screen is left alone because Show displays it right after this loop.
          // Screens that are already inactive are skipped.
          if (screen != defaultScreen && screen.gameObject.activeSelf)
          {
            screen.gameObject.SetActive(false);
          }
        }
      }

      if (defaultScreen)
      {
        // With nothing active yet, this shows the default screen through the normal path, so it is
        // recorded in History, gets OnShow and fires OnChanged.
        Show(defaultScreen, ScreenType.Replace);
      }
    }

    public int Length
    {
      get { return screens.Length; }
    }

    public UIScreen this[int index]
    {
      get { return screens[index]; }
    }

    public UIScreen Current
    {
      // The most recently shown screen that is still active. HideScreen and ShowScreen compare
      // against it to decide which screen gets the focus callbacks.
      get { return active.Last; }
    }

    public History<ScreenAction> History { get; private set; }

    #region Replace

    public UIScreen Replace(string name)
    {
      var screen      = GetScreen<UIScreen>(name);
      return Show(screen, ScreenType.Replace);
    }

    public T Replace<T>() where T : UIScreen
    {
      var screen      = GetScreen<T>();
      return Show(screen, ScreenType.Replace);
    }

    #endregion

    #region Swap

    public UIScreen Swap(string name)
    {
      var screen      = GetScreen<UIScreen>(name);
      return Show(screen, ScreenType.Swap);
    }

    public T Swap<T>() where T : UIScreen
    {
      var screen      = GetScreen<T>();
      return Show(screen, ScreenType.Swap);
    }

    #endregion

    #region Push

    public UIScreen Push(string name)
    {
      var screen      = GetScreen<UIScreen>(name);
      return Show(screen, ScreenType.Stack);
    }

    public T Push<T>() where T : UIScreen
    {
      var screen      = GetScreen<T>();
      return Show(screen, ScreenType.Stack);
    }

    #endregion

    #region Pop

    public UIScreen Pop()
    {
      // The screen below the popped one becomes current and receives OnFocus inside HideScreen.
      var screen      = Current;
      return HideScreen(screen);
    }

    #endregion

    #region Clear

    public void Clear()
    {
      // Hides every active screen, newest first, before emptying the history. OnHide and OnFocus
      // still fire along the way.
      HideActive();
      History.Clear();
    }

    #endregion

    #region MoveToFront

    public void MoveToFront(UIScreen screen)
    {
      screen.transform.SetAsLastSibling();
    }

    #endregion

    #region MoveToBack

    public void MoveToBack(UIScreen screen)
    {
      screen.transform.SetAsFirstSibling();
    }

    #endregion

    #region SyncDisplayList

    /// <summary>
    /// Each active screen's sibling index is set to its position in the active list. For active [A,
    /// B], A becomes child 0 and B child 1, so B draws over A, and inactive siblings end up after
    /// them.
    /// </summary>
    public void SyncDisplayList()
    {
      var i           = 0;
      var count       = active.Length;

      for (; i < count; i++)
      {
        active[i].transform.SetSiblingIndex(i);
      }
    }

    #endregion

    #region Hide

    public UIScreen Hide(UIScreen screen)
    {
      return HideScreen(screen);
    }

    public T Hide<T>(T screen) where T : UIScreen
    {
      return HideScreen(screen);
    }

    #endregion

    #region Show

    /// <summary>
    /// Example: with active [A, B], Swap(C) hides the current screen B (A regains focus) and then
    /// shows C (A loses focus), giving [A, C]. Push(C) skips the hiding and gives [A, B, C].
    /// Replace(C) first hides every active screen except C, then works with whatever Current
    /// reports afterwards.
    /// </summary>
    public T Show<T>(T screen, ScreenType type) where T : UIScreen
    {
      var current     = Current;

      if (type == ScreenType.Replace)
      {
        HideActive(screen);
        current       = Current;
      }

      if (screen)
      {
        if (current && type != ScreenType.Stack)
        {
          // If the requested screen is already current, nothing is hidden, shown or recorded.
          if (screen != current)
          {
            HideScreen(current);
            ShowScreen(screen, type);
          }
        }
        else
        {
          ShowScreen(screen, type);
        }
      }
      else
      {
        // A null screen still hides the current one for Swap and Replace. ShowScreen then records
        // the null entry in History without showing anything.
        if (current && type != ScreenType.Stack)
        {
          HideScreen(current);
        }

        ShowScreen(screen, type);
      }

      // The comparison uses current as it stands after the Replace clean-up, so re-showing the
      // screen that is already current does not fire OnChanged.
      if (current != screen && OnChanged != null)
      {
        OnChanged(screen);
      }

      return screen;
    }

    #endregion

    #region IndexOf

    public int IndexOf(UIScreen screen)
    {
      return Array.IndexOf(screens, screen);
    }

    #endregion

    #region Contains

    public bool Contains(UIScreen screen)
    {
      return IndexOf(screen) != -1;
    }

    #endregion

    #region IsActive

    public bool IsActive(UIScreen screen)
    {
      return active.IndexOf(screen) != -1;
    }
    
    #endregion
    
    #region GetScreen

    /// <summary>
    /// Returns the first entry, in screens array order, that is of type T and whose object name
    /// matches exactly. Returns null when none matches, and Show accepts that null.
    /// </summary>
    public T GetScreen<T>(string name) where T : UIScreen
    {
      var i           = 0;
      var count       = screens.Length;

      for (; i < count; i++)
      {
        var screen    = screens[i] as T;

        if (screen && screen.name == name)
        {
          return screen;
        }
      }

      return null;
    }

    public T GetScreen<T>() where T : UIScreen
    {
      var i           = 0;
      var count       = screens.Length;

      for (; i < count; i++)
      {
        var screen    = screens[i] as T;

        if (screen)
        {
          return screen;
        }
      }

      return null;
    }

    #endregion

    #region HideActive

    /// <summary>
    /// Walks backwards because HideScreen removes entries from active; walking forwards would skip
    /// the item that shifts into the removed slot. Screens that are disabled, or equal to ignore,
    /// stay in the list.
    /// </summary>
    private void HideActive(UIScreen ignore = null)
    {
      var i           = active.Length;

      while (--i > -1)
      {
        var screen    = active[i];

        if (screen.isActiveAndEnabled && screen != ignore)
        {
          HideScreen(screen);
        }
      }
    }

    #endregion

    #region HideScreen

    /// <summary>
    /// The screen is removed before OnHide so that Current already points to the next screen, which
    /// then gets OnFocus. A null screen is returned with no effect.
    /// </summary>
    private T HideScreen<T>(T screen) where T : UIScreen
    {
      if (screen)
      {
        active.Remove(screen);
        screen.OnHide();

        if (Current && Current != screen)
        {
          Current.OnFocus();
        }
      }

      return screen;
    }

    #endregion

    #region ShowScreen

    /// <summary>
    /// Every request is recorded in History, null included. The old current screen loses focus
    /// before the new one is appended, and display order is synced before OnShow so the screen is
    /// already on top when it reacts.
    /// </summary>
    private T ShowScreen<T>(T screen, ScreenType type) where T : UIScreen
    {
      History.Add(new ScreenAction(screen, type));

      if (screen)
      {
        if (Current && Current != screen)
        {
          Current.OnLostFocus();
        }

        active.Add(screen);

        if (syncDisplayList)
        {
          SyncDisplayList();
        }

        screen.OnShow();
      }

      return screen;
    }

    #endregion

    #region Enums

    public enum ScreenType
    {
      Swap,
      Stack,
      Replace
    }

    #endregion

    public struct ScreenAction
    {
      public UIScreen   screen;
      public ScreenType type;

      public ScreenAction(UIScreen screen, ScreenType type)
      {
        this.screen   = screen;
        this.type     = type;
      }
    }

    public delegate void ChangedCallback(UIScreen screen);
  }
}

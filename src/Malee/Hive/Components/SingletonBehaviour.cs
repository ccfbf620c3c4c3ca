/*
 * Gives each subclass T one static instance: the first T to Awake registers itself, Instance
 * otherwise searches the scene for a T, and OnDestroy clears the slot only when the registered
 * object is the one going away.
 */
using UnityEngine;

namespace Malee.Hive.Components
{
  public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
  {
    private static T instance;

    #region Properties

    public static T Instance
    {
      get
      {
        if (!instance)
        {
          instance    = FindObjectOfType<T>();
        }

        return instance;
      }
    }

    public static bool HasInstance
    {
      get { return Instance; }
    }

    #endregion

    #region Awake

    protected virtual void Awake()
    {
      if (!instance)
      {
        instance      = (T) this;
      }
    }

    #endregion

    #region OnDestroy

    protected virtual void OnDestroy()
    {
      if (instance == this)
      {
        instance      = null;
      }
    }

    #endregion
  }
}

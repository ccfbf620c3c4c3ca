using UnityEngine;

namespace Malee.Hive.UI
{
  /// <summary>
  /// Base of the UI behaviours: the RectTransform, and the messages as overridable methods.
  /// </summary>
  public class UIObject : MonoBehaviour
  {
    private RectTransform cachedRectTransform;

    public RectTransform rectTransform
    {
      get
      {
        if (!cachedRectTransform)
        {
          cachedRectTransform = transform as RectTransform;
        }

        return cachedRectTransform;
      }
    }

    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDestroy()
    {
    }
  }
}

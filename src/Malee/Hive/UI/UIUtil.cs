using UnityEngine;
using UnityEngine.UI;

namespace Malee.Hive.UI
{
  public static class UIUtil
  {
    #region IsPointerOverButton

    /// <summary>
    /// Whether the touch (or, without that touch, the mouse) is over an active, interactable button.
    /// </summary>
    public static bool IsPointerOverButton(int fingerId)
    {
      Vector2 position  = Input.mousePosition;
      var i             = 0;

      for (; i < Input.touchCount; i++)
      {
        var touch       = Input.GetTouch(i);

        if (touch.fingerId == fingerId)
        {
          position      = touch.position;
        }
      }

      foreach (var button in Object.FindObjectsOfType<Button>())
      {
        if (button.IsActive() && button.IsInteractable())
        {
          var rect      = button.transform as RectTransform;
          var canvas    = button.GetComponentInParent<Canvas>();
          var camera    = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
          var point     = camera ? camera.ScreenToWorldPoint(new Vector3(position.x, position.y, rect.position.z - camera.transform.position.z)) : (Vector3) position;

          if (rect.rect.Contains(rect.InverseTransformPoint(point)))
          {
            return true;
          }
        }
      }

      return false;
    }

    #endregion

    #region UIToWorldPoint

    /// <summary>
    /// The world point under a point of the UI (seen by the UI camera), at the depth of the rect.
    /// </summary>
    public static Vector3 UIToWorldPoint(this Vector3 position, Camera worldCamera, Camera uiCamera, RectTransform rect)
    {
      var screen        = uiCamera.WorldToScreenPoint(position);
      screen.z          = rect.position.z - worldCamera.transform.position.z;

      return worldCamera.ScreenToWorldPoint(screen);
    }

    #endregion

    #region WorldToUIPoint

    /// <summary>
    /// The point of the rect's local space over a world point (seen by the world camera).
    /// </summary>
    public static Vector2 WorldToUIPoint(Vector3 position, Camera worldCamera, Camera uiCamera, RectTransform rect)
    {
      var screen        = worldCamera.WorldToScreenPoint(position);
      screen.z          = rect.position.z - uiCamera.transform.position.z;

      return rect.InverseTransformPoint(uiCamera.ScreenToWorldPoint(screen));
    }

    #endregion
  }
}

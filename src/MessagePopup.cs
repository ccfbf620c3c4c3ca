/*
 * A pooled UI popup that shows an optional icon beside a line of text, with an optional shadow and
 * background, and hands itself back to SpawnManager after a set time. SpawnPlayerPopup puts one on
 * the GameScreen in large white text and starts it just left of the player. AnimatePosition then
 * drifts it up and to the right while shrinking it. Each frame it re-maps a world point into the
 * parent's UI space through MoveTo. Show resets the scale to one, so a reused popup shrunk by an
 * earlier animation becomes visible again.
 */
using UnityEngine;
using UnityEngine.UI;
using Malee.Hive.Components;
using Malee.Hive.UI;
using DG.Tweening;

public class MessagePopup : UIObject 
{
    public Color textColor;
    public Text text;
    public Image icon;
    public Image background;
    public Shadow shadow;

    /// <summary>
    /// Filled lazily on the first read of CachedTransform, then reused.
    /// </summary>
    private Transform _cachedTransform;
    public Transform CachedTransform
    {
        get
        {
            if (_cachedTransform == null)
            {
                _cachedTransform = transform;
            }
            return _cachedTransform;
        }
    }

    void OnDespawned()
    {
        // Stops AnimatePosition, so an instance taken from the pool again does not keep the motion
        // and shrinking of its previous use.
        StopAllCoroutines();
    }
            
   public static void SpawnPlayerPopup(Sprite image, string text, float time) 
   {
        MessagePopup popup = SpawnManager.Instance.Spawn<MessagePopup>(UIType.MessagePopup);
        popup.CachedTransform.SetParent(GameUI.GetScreen<GameScreen>().transform, false);
        popup.CachedTransform.localPosition = Vector3.zero;
        // Player popups use font size 85, white text, a shadow and no background, unlike
        // Show(UIMessage), which uses 42, textColor, no shadow and a background.
        popup.Show(image, text, time, 85, Color.white, true, false);
        
        Player player = WorldObject.Instance.GetPlayer();
        // The animation runs for the same time as the despawn delay given to Show, so the shrink
        // finishes about when the popup is returned to the pool.
        popup.MoveTo(player.Physics.CenterPosition - Vector3.right * 1.5f, true, time);
   }

    public void Show(UIMessage message)
    {
        Show(message.image, message.text, message.time, 42, textColor, false, true);
    }

    public void Show(Sprite image, string message, float time, int fontSize, Color color, bool enableShadow, bool enableBackground)
    {
		if (image)
        {
			icon.gameObject.SetActive(true);
			icon.sprite = image;
		}
		else
        {
			icon.gameObject.SetActive(false);
		}

        // Each Text property is written only when it differs, so a pooled instance reused with the
        // same settings is left as it is.
        if (text.fontSize != fontSize)
        {
            text.fontSize = fontSize;
        }

        if (text.text != message)
        {
            text.text = message;
        }

        if (text.color != color)
        {
            text.color = color;
        }

        shadow.enabled = enableShadow;
        background.enabled = enableBackground;

        CachedTransform.localScale = Vector3.one;

        // With a time of zero or less nothing schedules a despawn, and the popup stays until it is
        // despawned elsewhere.
        if (time > 0)
        {
            SpawnManager.Instance.Despawn(this, time);
        }
    }
    
    public void MoveTo(Vector3 worldPosition, bool animate, float time)
    {
        // The world point goes through the game camera and the UI camera into the local space of
        // the parent's RectTransform, so the parent must have one.
        CachedTransform.localPosition = UIUtil.WorldToUIPoint(worldPosition,
            GameCamera.Instance.Camera, 
            TorravioGame.Instance.gameUI.uiCamera,
            CachedTransform.parent.GetComponent<RectTransform>());

        if (animate)
        {
            StartCoroutine(AnimatePosition(worldPosition, time));
        }
    }

    private System.Collections.IEnumerator AnimatePosition(Vector3 worldPosition, float time)
    {
        float t = 0f;
        Vector3 a = worldPosition;
        Vector3 offset = new Vector3(1.5f, 2.0f, 0);
        // The Vector2 cast drops z, so the target always lies at z 0; for example a start of (4,
        // 1, 5) gives b = (5.5, 3, 0).
        Vector3 b = (Vector2)(worldPosition + offset);
        Vector3 fromScale = Vector3.one;
        Vector3 toScale = Vector3.zero;

        // These ease functions take (elapsed, duration, overshoot, period) and return the eased
        // fraction used as the Lerp factor.
        var posEase = DG.Tweening.Core.Easing.EaseManager.ToEaseFunction(DG.Tweening.Ease.OutCirc);
        var scaleEase = DG.Tweening.Core.Easing.EaseManager.ToEaseFunction(DG.Tweening.Ease.InOutQuad);
        
        // The loop does not end when t reaches time; it keeps applying the final, zero-scale pose
        // every frame until the component is disabled.
        while (isActiveAndEnabled)
        {
            t = Mathf.Min(time, t + Time.deltaTime);

            var pos = Vector3.Lerp(a, b, posEase(t, time, 0, 0));
            CachedTransform.localScale = Vector3.Lerp(fromScale, toScale, scaleEase(t, time, 0, 0));
            // animate is false here so that MoveTo only places the popup and does not start a
            // nested coroutine.
            MoveTo(pos, false, 0);
            
            yield return 0;
        }
    }
}

// Stand-in for Unity's UI (UnityEngine.UI): the graphics hold their state (colour, sprite, texture, text); nothing is drawn.
// Canvas, CanvasGroup and RectOffset are in namespace UnityEngine as in Unity.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay }

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public Camera worldCamera;   // a camera canvas's (none here: every canvas is an overlay)
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1;
	}

	// the game pads only the left and top
	[Serializable]
	public class RectOffset
	{
		public int left, top;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.top = top; }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount;

		// the sprite's size in canvas units (a canvas has 100 reference pixels a unit)
		public void SetNativeSize()
		{
			if (!sprite) return;
			var rt = rectTransform;
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = sprite.rect.size * (100 / sprite.pixelsPerUnit);
		}
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Text : Graphic
	{
		[SerializeField] string m_Text = "";
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize = 14;
		public TextAnchor alignment;
	}

	// the drop shadow of a graphic: only switched on and off
	public class Shadow : UIBehaviour { }
}

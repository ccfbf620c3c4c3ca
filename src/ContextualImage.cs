/*
 * Tints an Image once in Awake from the current world's UI palette. When no world exists it falls
 * back to fixed default colors if allowDefault is set, and otherwise keeps the image's own color.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ContextualImage : MonoBehaviour
{
	private enum ColorType { Main, Secondary, Overlay }

	public static Color defaultUIColor = new Color32(247, 199, 58, 255);
	public static Color defaultOverlayColor = new Color32(178, 131, 17, 255);
	public static Color defaultSecondaryColor = new Color32(178, 131, 17, 255);
	
	[SerializeField]
	ColorType type;

	Image image;

	[SerializeField]
	Color offset = Color.white;
	[Range(0, 1)]
	[SerializeField]
	float alpha = 1;

	[SerializeField]
	bool allowDefault = true;

	void Awake()
	{
		image = GetComponent<Image>();
		ApplyColor (GetColor ());
	}

	public Color GetUIColor()
	{
		if (WorldObject.HasInstance) {

			switch (type) {
				case ColorType.Main:
					return WorldObject.Instance.Definition.uiColor;
				case ColorType.Overlay:
					return WorldObject.Instance.Definition.overlayUIColor;
				case ColorType.Secondary:
					return WorldObject.Instance.Definition.secondaryUIColor;
			}
		}
		else if (allowDefault) {
			switch (type) {
				case ColorType.Main:
					return defaultUIColor;
				case ColorType.Overlay:
					return defaultOverlayColor;
				case ColorType.Secondary:
					return defaultSecondaryColor;
			}
		}

		// Reached when no world exists and allowDefault is false.
		return image.color;
	}

	public Color GetColor()
	{
		Color baseColor = GetUIColor ();
		// Color multiplication works per channel, so an offset of (0.5,0.5,0.5,1) halves RGB. The
		// final alpha is base alpha × offset alpha × alpha, e.g. 1 × 1 × 0.5 = 0.5.
		Color newColor = baseColor * offset;
		
		newColor.a *= alpha;
		
		return newColor;
	}

	public void ApplyColor(Color color)
	{
		image.color = color;
	}
}

/*
 * Dims or restores a powerup icon by changing only the alpha of its Image, leaving its RGB
 * untouched.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActivePowerIcon : MonoBehaviour
{
	public IAPPowerup powerItem;
	public Image image;

	private const float INACTIVE_ALPHA = 0.5f;

	public void SetPowerUpActive(bool active)
	{
		if (active) {
			image.color = new Color(image.color.r, image.color.g, image.color.b, 1);
		} else {
			image.color = new Color(image.color.r, image.color.g, image.color.b, INACTIVE_ALPHA);
		}
	}
}

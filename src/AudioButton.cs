/*
 * On click, toggles either the music or the sound setting, swaps the icon sprite, reapplies the
 * sound settings and saves them. isMusic picks which flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioButton : GenericButton
{
	public Image icon;
	public bool isMusic;

	public Sprite onSprite;
	public Sprite offSprite;

	protected override void Awake ()
	{
		base.Awake ();

		Button.onClick.AddListener (OnButtonClick);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// Redraws from the saved settings each time the button is shown.
		Refresh();
	}

	void OnButtonClick()
	{
		if (isMusic) {
			Settings.Data.musicOn = !Settings.Data.musicOn;
		} else {
			Settings.Data.soundOn = !Settings.Data.soundOn;
		}

		Refresh ();
		Settings.Save ();
	}

	public void Refresh()
	{
		bool filled = isMusic ? Settings.Data.musicOn : Settings.Data.soundOn;
		icon.sprite = filled ? onSprite : offSprite;
		Settings.UpdateSound ();
	}
}

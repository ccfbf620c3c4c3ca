/*
 * Gives a UI Button press feedback. On pointer down it shrinks a target transform, tweens its fill
 * to a highlight color and may play a shape-based sound; on pointer up it reverses both and may
 * play a release sound. The highlight is derived from the base color set in Awake or through
 * SetBaseColor. All four tweens use SetUpdate(true), so they run on unscaled time and still play
 * while Time.timeScale is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using Malee.Hive.UI;
using Malee.Hive.Components;

[RequireComponent(typeof(Button))]
public class GenericButton : UIObject, IPointerDownHandler, IPointerUpHandler
{
	public enum ButtonShape { Circle, Square, Rectangle, Powerup }
	public enum SoundType { All, Down, Up, None }

	public ButtonShape shape;

	public Graphic buttonFill;
	public Transform scaleTarget;
	public bool overrideHighlightColor;
	public Color overriddenHighlightColor;
	public SoundType soundType;

	[SerializeField]
	float scale = 0.85f;

	Button button;
	protected Color baseColor;

	protected Color highlightColor;
	protected string sound;

	public bool canChangeColor = true;

	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
		// Non-interactable buttons get no scale, color or sound feedback.
		if(!Button.interactable)
			return;
		
		// A scale of 0 turns off the press-scale effect entirely.
		if (scale != 0) {
			Transform scaleTransform = scaleTarget != null ? scaleTarget : transform;
			scaleTransform.DOScale (scale, 0.1f).SetEase (Ease.OutCirc).SetUpdate (true);
		}
		
		TurnOn ();
		
		if (CanPlay(SoundType.Down) && !string.IsNullOrEmpty(sound))
			AudioController.Play(sound);
	}
	
	void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
	{
		if(!Button.interactable)
			return;
		
		if (scale != 0) {
			Transform scaleTransform = scaleTarget != null ? scaleTarget : transform;
			scaleTransform.DOScale (1f, 0.15f).SetEase (Ease.InOutCirc).SetUpdate (true);
		}
		
		TurnOff ();
		
		
		if (CanPlay(SoundType.Up))
			AudioController.Play("UI_Button05");
	}

	public Button Button
	{
		get
		{
			if(!button)
			{
				button = GetComponent<Button>();
			}

			return button;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		sound = GetSound ();

		if (buttonFill) {
			ContextualImage contextual = buttonFill.GetComponent<ContextualImage>();
			// A ContextualImage on the fill supplies the themed color; otherwise the fill's
			// current color becomes the base.
			SetBaseColor(contextual ? contextual.GetColor() : buttonFill.color);
		}
	}

	public virtual void TurnOn()
	{
		if (buttonFill && canChangeColor) {
			buttonFill.DOKill (false);
			buttonFill.DOColor (highlightColor, 0.1f).SetEase (Ease.OutCirc).SetUpdate (true);
		}
	}

	public virtual void TurnOff()
	{
		if (buttonFill && canChangeColor) {
			buttonFill.DOKill (false);
			buttonFill.DOColor (baseColor, 0.15f).SetEase (Ease.InOutCirc).SetUpdate (true);
		}
	}

	public virtual void SetBaseColor(Color color)
	{
		baseColor = color;
		
		if (overrideHighlightColor) {
			highlightColor = overriddenHighlightColor;
		} else if (baseColor != Color.white) {
			highlightColor = baseColor * new Color (1.2f, 1.2f, 1.2f, 1f);
		} else {
			highlightColor = baseColor * new Color (0.75f, 0.75f, 0.75f, 1f);
		}
	}

	protected virtual bool CanPlay(SoundType soundType)
	{
		// None mutes both events, All allows both, and Down or Up allows only that event.
		if (this.soundType == SoundType.None)
			return false;
		
		return this.soundType == SoundType.All || this.soundType == soundType;
	}

	protected virtual string GetSound()
	{
		switch (shape) {
			case ButtonShape.Circle:
				return "UI_Button01";
			case ButtonShape.Rectangle:
				return "UI_Button02";
			case ButtonShape.Square:
				return "UI_Button03";
			case ButtonShape.Powerup:
				return "UI_Button02";
		default:
				return string.Empty;
		}
	}
}

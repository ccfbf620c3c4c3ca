/*
 * Renders one world's entry in the selection list from its saved WorldData. A locked world gets a
 * shorter card that says what to finish first; an unlocked world gets progress plus either a play
 * prompt or a difficulty stamp. While the item is current its background scrolls sideways. The
 * first time it becomes current after a difficulty change, the stamp animation plays, and
 * OnStampHit adds impact sounds and a shake.
 */
using Malee.Hive.UI;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Malee;
using Malee.Hive.Components;

[RequireComponent(typeof(Button), typeof(LayoutElement))]
public class WorldSelectItem : UIObject
{
	public WorldDefinition definition;
	public Sprite worldSprite;
	public RectTransform unlocked;
	public RectTransform locked;
	public Image background;
	public ProgressBar progressBar;
	public Text lockedNameText;
	public Text lockedTagline;
	public Text unlockedNameText;
	public Text unlockedTagline;
	public GameObject playContainer;
	public Animator stamp;
	public Text stampValue;
	public Text stampTitle;
	public Image stampBackground;

	Button button;
	LayoutElement layout;
	BarbershopScreen barbershop;
	float defaultSize;
	WorldData worldData;
	bool stampAnimated;
	int stampHits;

	public bool isCurrent
	{
		get;
		private set;
	}

	protected override void Awake ()
	{
		base.Awake();

		button = GetComponent<Button> ();
		layout = GetComponent<LayoutElement> ();
		barbershop = FindObjectOfType<BarbershopScreen>();
		worldData = TorravioData.GetWorldData(definition.index);
		// defaultSize keeps the prefab's unlocked height, because Refresh overwrites
		// layout.minHeight for locked items.
		defaultSize = layout.minHeight;
		stampAnimated = false;
	}

	protected override void Start ()
	{
		base.Start ();
		
		Refresh ();
	}

	public void SetCurrent(bool current)
	{
		if(isCurrent != current)
		{
			isCurrent = current;

			Difficulty difficulty = worldData.GetDifficulty();
			
			// The stamp plays only when the item becomes current, is unlocked, and has a
			// difficulty that is set and has changed. stampAnimated stops a replay for the
			// lifetime of this component.
			if(isCurrent && !worldData.locked && difficulty != Difficulty.None && ApplicationUtil.WorldState.DifficultyChanged(definition) && !stampAnimated)
			{
				stampAnimated = true;
				stampHits = 0;

				AudioController.Play("UI_BadgeSwoosh");
				stamp.gameObject.SetActive(true);
				stamp.Play("Stamp");
			}
		}
	}

	public void Refresh()
	{
		float progress = Mathf.Clamp01(worldData.progress);

		background.sprite = worldSprite;
		background.SetNativeSize ();
		// The width is twice the sprite width so that Update can slide across one full sprite
		// width and wrap.
		background.rectTransform.sizeDelta = new Vector2 (worldSprite.rect.width * 2, worldSprite.rect.height);
		button.onClick.RemoveAllListeners ();

		if(worldData.locked)
		{
			// Locked cards are 80% of the default height, floored: a default of 300 becomes 240.
			layout.minHeight = Mathf.Floor(defaultSize * 0.8f);
			button.onClick.AddListener(OnLockedClick);

			locked.gameObject.SetActive(true);
			unlocked.gameObject.SetActive(false);

			lockedNameText.text = definition.displayName;
			lockedTagline.text = definition.tagLine;
		}
		else
		{
			layout.minHeight = defaultSize;
			button.onClick.AddListener(OnButtonClick);
			
			locked.gameObject.SetActive(false);
			unlocked.gameObject.SetActive(true);

			Difficulty difficulty = worldData.GetDifficulty();
			
			if(difficulty != Difficulty.None)
			{
				playContainer.SetActive(false);
				// The stamp is shown statically only when the difficulty hasn't changed; a changed
				// difficulty waits for the animation in SetCurrent.
				stamp.gameObject.SetActive(!ApplicationUtil.WorldState.DifficultyChanged(definition));
				stampTitle.text = difficulty.ToString().ToUpper();
				stampTitle.fontSize = difficulty == Difficulty.Nightmare ? 75 : 99;
				stampValue.text = worldData.CoinMultiplier.ToString();

				stampBackground.color = difficulty == Difficulty.Nightmare ? Color.black : ApplicationUtil.Red;
			}
			else
			{
				stamp.gameObject.SetActive(false);
				playContainer.SetActive(true);
			}

			unlockedNameText.text = definition.displayName;
			unlockedTagline.text = definition.tagLine;

			progressBar.gameObject.SetActive(true);
			progressBar.Animate(1, progress, null, null, 0, 0);
			progressBar.ShowIcon(ProgressBar.IconType.Trophy);
		}
	}

	void Update()
	{
		if(isCurrent)
		{
			Vector2 anchoredPosition = background.rectTransform.anchoredPosition;
			float size = background.rectTransform.rect.width / 2f;
			
			// % keeps the sign, so x drifts left from 0 at 40 units per second and wraps at -size;
			// e.g. with size 500, -500.3 becomes -0.3.
			anchoredPosition.x = (anchoredPosition.x - 40f * Time.deltaTime) % size;
			
			background.rectTransform.anchoredPosition = anchoredPosition; 
		}
	}

	void OnButtonClick()
	{
		button.onClick.RemoveAllListeners ();
		barbershop.LoadWorld (definition);
	}

	#region Stamping Callbacks

	void OnStampHit()
	{
		AudioController.Play("UI_BadgeImpact");

		stampHits++;

		// From the third hit on, each hit first completes any previous shake and then shakes the
		// unlocked card. Its position is copied onto the background's parent on every update so
		// both move together.
		if(stampHits > 2)
		{
			unlocked.DOKill(true);
			unlocked.DOShakeAnchorPos(0.8f, 20, 15, 90, false).SetEase(Ease.OutCirc).OnUpdate(()=>{
				background.rectTransform.parent.localPosition = unlocked.transform.localPosition;
			});
		}
	}

	#endregion

	void OnLockedClick()
	{
		// Worlds without a previous world give no feedback when clicked while locked.
		if (definition.prevWorld) {
			AudioController.Play("UI_Alert");
			barbershop.message.Show("You need to complete " + definition.prevWorld.displayName + " to unlock this.", 0f, 2.5f);
		}
	}

	void OnInstantUnlockPurchase(IAPItem item)
	{
		Refresh ();
	}
	
	void OnInstantUnlockClosed()
	{
	}
}

/*
 * Slides a panel of three powerup icons in and out with DOTween and shows which powerups the
 * player currently has. Awake orders the icons once by cost. Show refreshes the icons before it
 * animates, and only a hide that runs to completion deactivates the object.
 */
using UnityEngine;
using System;
using DG.Tweening;
using Malee.Hive.UI;
using Malee.Hive.Components;

public class ActivePowerPanel : UIObject
{
	public ActivePowerIcon icon_magnet;
	public ActivePowerIcon icon_shield;
	public ActivePowerIcon icon_tripleJump;
	ActivePowerIcon[] icons;

	protected override void Awake() {
		base.Awake ();

		icons = new ActivePowerIcon[]{ icon_magnet, icon_shield, icon_tripleJump };

		// Sorts ascending by powerItem.cost, and the sibling order then follows, so the cheapest
		// icon is laid out first. Every icon must have a powerItem.
		Array.Sort(icons, (ActivePowerIcon b1, ActivePowerIcon b2) => {
			return b1.powerItem.cost.CompareTo(b2.powerItem.cost);
		});

		for (int i = 0; i < icons.Length; i++) {
			ActivePowerIcon powerIcon = icons[i];
			powerIcon.transform.SetSiblingIndex(i);
		}
	}
	
	public void Show()
	{
		gameObject.SetActive (true);

		Refresh ();
		
		// DOKill(false) stops a running slide without completing it, so an interrupted hide never
		// reaches its deactivating callback.
		rectTransform.DOKill(false);
		rectTransform.DOAnchorPos (Vector2.zero, 0.6f).SetEase (Ease.OutCirc).OnComplete (OnShowCompleted);
	}
	
	public void Hide(bool instant)
	{
		rectTransform.DOKill(false);
		
		Vector2 offscreenPos = Vector2.up * 300f;
		
		if(instant)
		{
			rectTransform.anchoredPosition = offscreenPos;
			gameObject.SetActive (false);
		}
		else
		{
			rectTransform.DOAnchorPos (offscreenPos, 0.8f).SetEase (Ease.InOutCirc).OnComplete (OnHideCompleted);
		}
	}
	
	void OnShowCompleted()
	{
	}
	
	void OnHideCompleted()
	{
		gameObject.SetActive (false);
	}

	public void Refresh()
	{
		icon_magnet.SetPowerUpActive (WorldObject.Instance.GetPlayer().Powerups.HasMagnet);
		icon_shield.SetPowerUpActive (WorldObject.Instance.GetPlayer().Powerups.HasProtectiveShieldRaw);
		icon_tripleJump.SetPowerUpActive (WorldObject.Instance.GetPlayer().Powerups.HasTripleJump);
	}
}

/*
 * Once canUpdate is set, maps the list's vertical scroll position to one world each frame, marks
 * that item current and brings in the paired barbershop chair. Chairs and items pair by index, so
 * items needs at least as many entries as chairs. SwitchChairs relies on being called every frame
 * to finish a swap.
 */
using Malee.Hive.UI;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WorldSelect : MonoBehaviour
{
	public BarbershopChair[] chairs;
	public WorldSelectItem[] items;
	public ScrollRect scrollRect;

	[System.NonSerialized]
	public bool canUpdate;

	private BarbershopChair current;

	void Awake()
	{
		current = null;
		canUpdate = false;
	}

	// Use this for initialization
	void Start ()
	{
		foreach (BarbershopChair chair in chairs) {
			chair.Idle();
			chair.gameObject.SetActive(false);
		}

		SwitchChairs(chairs[0]);
		
		scrollRect.verticalNormalizedPosition = 1;
	}

	// Update is called once per frame
	void Update ()
	{
		if(!canUpdate)
			return;

		// v is 0 at the top and 1 at the bottom. With 3 chairs, l is 0.5 and the chairs sit at 0,
		// 0.5 and 1. A v of 0.3 makes chair 1 current (0.2 < 0.25), and exactly 0.25 selects none.
		float v = 1 - Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
		float l = 1f / (chairs.Length - 1f);

		for (int i = 0, j = chairs.Length; i < j; i++)
		{
			float normalized = Mathf.InverseLerp(0, j - 1, i);
			float diff = normalized - v;
			bool isCurrent = Mathf.Abs(diff) < l / 2f;

			items[i].SetCurrent(isCurrent);

			if(isCurrent)
				SwitchChairs(chairs[i]);
		}
	}

	public void Refresh()
	{
		foreach (WorldSelectItem item in items) {
			item.Refresh();
		}
	}

	public void ScrollTo (WorldSelectItem item, bool instant)
	{
		if(item)
		{
			float itemSize = items[0].rectTransform.rect.height;
			float contentSize = scrollRect.content.rect.height;
			float worldHeight = 0;

			if(UnlockAllItem.AllWorldsUnlocked())
				worldHeight = 0;
			else
				worldHeight = scrollRect.content.transform.GetChild(scrollRect.transform.childCount - 1).GetComponent<RectTransform>().rect.height;

			float visibility = scrollRect.GetComponent<RectTransform> ().rect.height * 0.5f;
			int index = 0;

			for(int i = 0; i < items.Length; i++)
			{
				if(items[i] == item)
				{
					index = i;
					break;
				}
			}

			float t = index * itemSize - worldHeight;
			float offset = visibility / contentSize;
			float normalized = t / contentSize + offset;
			float reversed = 1 - normalized;

			// Maps the index straight to a position, so 5 items and index 1 give 0.75. An item not
			// in the list leaves index at 0, which is the top.
			reversed = 1 - (float)index / (items.Length - 1);

			if(instant)
				scrollRect.verticalNormalizedPosition = reversed;
			else
				DOTween.To(()=>{return scrollRect.verticalNormalizedPosition;}, (p)=>{scrollRect.verticalNormalizedPosition = p;}, reversed, 2).SetEase(Ease.InOutCubic).SetDelay(0.3f);
		}
	}

	public WorldSelectItem GetItemFromWorld(WorldDefinition world)
	{
		foreach (WorldSelectItem item in items) {
			if(item.definition == world)
				return item;
		}

		return null;
	}

	void SwitchChairs(BarbershopChair chair)
	{
		if(current == null)
		{
			current = chair;
			current.gameObject.SetActive(true);
			current.Idle();
		}
		else if(current != chair)
		{
			// A chair that is still idle or in is first sent out. The swap happens on a later call
			// once its state is Out, and in any other state nothing happens.
			if(current.state == BarbershopChair.State.Idle || current.state == BarbershopChair.State.In)
			{
				current.TransitionOut();
			}
			else if(current.state == BarbershopChair.State.Out)
			{
				current.Idle();
				current.gameObject.SetActive(false);
				current = chair;
				current.gameObject.SetActive(true);
				current.TransitionIn();
			}
		}
	}
}

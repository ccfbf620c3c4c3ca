/*
 * Shows an unlock-all button only while some world is still locked. Clicking it opens the store
 * for a single IAP item. A purchase refreshes every WorldSelectItem in the scene, and then this
 * button rechecks whether it should hide.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UnlockAllItem : MonoBehaviour
{
	[SerializeField]
	private IAPItem instantIAPItem;

	Button button;
	BarbershopScreen barbershop;

	// Use this for initialization
	void Awake ()
	{
		button = GetComponent<Button> ();
		barbershop = FindObjectOfType<BarbershopScreen> ();
	}

	void Start()
	{
		Refresh ();
	}

	void Refresh()
	{
		if (!AllWorldsUnlocked()) {
			gameObject.SetActive(true);
			// Clearing the listeners first keeps repeated Refresh calls from stacking duplicate
			// click handlers.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(OnInstantUnlockClick);
		} else {
			gameObject.SetActive(false);
		}
	}

	public static bool AllWorldsUnlocked()
	{
		WorldData[] worlds = TorravioData.Worlds;

		// Returns true when no world is locked, including when the array is empty.
		foreach (WorldData world in worlds) {
			if (world.locked) {
				return false;
			}
		}

		return true;
	}

	void OnInstantUnlockClick()
	{
		barbershop.GetScreen<StoreScreen>().Show("THE BARBER", new[]{instantIAPItem}, OnInstantUnlockPurchase, OnInstantUnlockClosed);
	}

	void OnInstantUnlockPurchase(IAPItem item)
	{
		// Refresh everything
		WorldSelectItem[] worldItems = FindObjectsOfType<WorldSelectItem>();

		foreach (WorldSelectItem worldItem in worldItems) {
			worldItem.Refresh();
		}

		Refresh();
	}
	
	void OnInstantUnlockClosed()
	{
	}
}

/*
 * Any pointer click on this screen pops it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CreditsScreen : BaseScreen, IPointerClickHandler {

	public void OnPointerClick(PointerEventData eventData)
	{
		Pop();
	}
}

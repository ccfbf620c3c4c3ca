/*
 * Wires the required Button's click to a private handler at Awake and exposes an icon Image.
 */
using UnityEngine;

using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TorravioButton : MonoBehaviour {
	public Image icon;

	void Awake()
	{
		GetComponent<Button>().onClick.AddListener(OnButtonClick);
	}

	private void OnButtonClick()
	{
	}

}

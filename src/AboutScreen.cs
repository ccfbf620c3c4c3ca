/*
 * Wires two buttons at Awake: the close button pops this screen, and the learn-more button opens a
 * fixed web address through Application.OpenURL.
 */
using UnityEngine;
using UnityEngine.UI;

public class AboutScreen : BaseScreen {
	public Button closeButton;
	public Button learnMoreButton;

	protected override void Awake()
	{
		base.Awake();
		closeButton.onClick.AddListener(OnCloseClick);
		learnMoreButton.onClick.AddListener(OnLearnMoreClick);
	}

	private void OnCloseClick()
	{
		Pop();
	}

	private void OnLearnMoreClick()
	{
		Application.OpenURL("https://www.charity.example/");
	}
}

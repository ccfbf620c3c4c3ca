/*
 * Wires the settings screen's buttons to their actions: pushing other screens, rating the app,
 * logging out of Facebook, opening the privacy page and restoring purchases. OnEnable refreshes
 * which controls are available, and OnShow hands share content to ShareButton.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Malee.Hive.Components;

public class SettingsScreen : BaseScreen
{
	public Button closeButton;
	public Button privacyButton;
	public Button creditsButton;
	public Button facebookButton;
	public Button rateButton;
	public Button restorePurchasesButton;
	public Button torravioButton;

	protected override void Awake()
	{
		base.Awake();

		closeButton.onClick.AddListener(OnClosePress);
		privacyButton.onClick.AddListener(OnPrivacyPress);
		creditsButton.onClick.AddListener(OnCreditsPress);
		rateButton.onClick.AddListener(OnRatePress);
		facebookButton.onClick.AddListener(OnFacebookLogoutPress);
		torravioButton.onClick.AddListener(OnTorravioPress);

		// On Android the restore button is hidden and never gets a listener; on other platforms it
		// starts the restore flow.
		if(Application.platform == RuntimePlatform.Android)
			restorePurchasesButton.gameObject.SetActive(false);
		else
			restorePurchasesButton.onClick.AddListener(OnRestorePurchasesPress);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// Recomputed on every enable, so login or rating availability that changed elsewhere shows
		// up the next time the screen opens. The whole parent container of the Facebook logout
		// control is toggled, not just the button.
		rateButton.interactable = SocialNetworkUtil.CanRateApp();
		facebookButton.transform.parent.gameObject.SetActive(SocialNetworkUtil.IsLoggedIn(SocialNetwork.Facebook));
	}

	public override void OnShow()
	{
		base.OnShow();

		ShareContent shareContent = new ShareContent ();
		shareContent.linkName = "I'm changing the face of men's health, one jump at a time!";
		shareContent.linkCaption = "RUN MO RUN! A Torravio Foundation Game";
		shareContent.link = "http://www.game.example";
		shareContent.pictureURL = "http://media.example/share-image.jpg";			
		shareContent.message = "I'm changing the face of men's health, one jump at a time! http://www.game.example";
		shareContent.image = SocialNetworkUtil.AppImage;

		ShareButton.SetContent(shareContent);
	}

	void OnTorravioPress()
	{
		GetScreen<AboutScreen>().Push();
	}

	void OnClosePress()
	{
		Pop();
	}

	void OnRatingCompleted()
	{
	}

	void OnRatePress()
	{
		SocialNetworkUtil.RateApp (OnRatingCompleted);
	}

	void OnCreditsPress()
	{
		GetScreen<CreditsScreen>().Push();
	}

	void OnFacebookLogoutPress()
	{
		SocialNetworkUtil.Logout(SocialNetwork.Facebook);
		// Hides the container at once rather than waiting for the next OnEnable.
		facebookButton.transform.parent.gameObject.SetActive(false);
	}

	void OnPrivacyPress()
	{
		Application.OpenURL ("https://us.charity.example/privacy");
	}

	void OnRestorePurchasesPress()
	{
		// The loader alert stays up until one of the two callbacks replaces it with a success or
		// failure message.
		GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Loader, "Restoring your transactions...");

		IAPUtility.RestorePurchases(OnRestorePurchaseSuccess, OnRestorePurchaseFailure);
	}

	void OnRestorePurchaseSuccess()
	{
		GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Message, "Your transactions were successfully restored!");
	}

	void OnRestorePurchaseFailure()
	{
		GetScreen<AlertPopup>().Show(AlertPopup.DisplayType.Message, "We couldn't restore your transactions! Try again later.");
	}	
}

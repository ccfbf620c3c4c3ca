/*
 * On Start, asks AdvertisingUtility to initialize Chartboost, waits until it reports ready, then
 * shows an ad and logs whether it was skipped, failed or completed. WaitOnInitialize follows the
 * same wait-then-show pattern for the Unity Ads zone named by zoneID.
 */
using UnityEngine;
using System.Collections;

public class AdvertisingTests : MonoBehaviour
{
	public string zoneID;

	private void Start()
	{
		StartCoroutine(WaitOnCBInitialize());
	}

	private IEnumerator WaitOnInitialize()
	{
		while (!AdvertisingUtility.IsUnityAdsReady(null))
		{
			yield return new WaitForSeconds(0f);
		}

		AdvertisingUtility.ShowUnityAd(zoneID, OnUnityAdSkipped, OnUnityAdFailed, OnUnityAdCompleted);
	}

	private void OnUnityAdSkipped()
	{
		Debug.Log("Unity Ad skipped!");
	}

	private void OnUnityAdFailed()
	{
		Debug.Log("Unity Ad failed!");
	}

	private void OnUnityAdCompleted()
	{
		Debug.Log("Unity Ad completed!");
	}

	private IEnumerator WaitOnCBInitialize()
	{
		Debug.Log("Waiting on chartboost...");

		yield return new WaitForSeconds(0f);

		AdvertisingUtility.InitializeChartboost();

		// Polls readiness about once per frame, because each zero-second wait resumes on a later
		// frame without blocking the game loop.
		while (!AdvertisingUtility.IsChartboostReady())
		{
			yield return new WaitForSeconds(0f);
		}

		Debug.Log("Finishing waiting on chartboost");

		AdvertisingUtility.ShowChartboostAd(OnCBAdSkipped, OnCBAdFailed, OnCBAdCompleted);
	}

	private void OnCBAdSkipped()
	{
		Debug.Log("CB Ad skipped!");
	}

	private void OnCBAdFailed()
	{
		Debug.Log("CB Ad failed!");
	}

	private void OnCBAdCompleted()
	{
		Debug.Log("CB Ad completed!");
	}
}

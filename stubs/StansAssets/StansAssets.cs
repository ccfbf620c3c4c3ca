// Stand-in for Stan's Assets' native dialogs (SPShareUtility share sheet, MobileNativeRateUs rate dialog,
// MNDialogResult): device dialogs that print what they show and answer at once (the rate dialog answers RATED).
using System;
using UnityEngine;

public enum MNDialogResult { RATED }

public static class SPShareUtility
{
	public static void ShareMedia(string caption, string message, Texture2D texture = null)
	{
		Debug.Log("[share] share sheet: " + caption + " | " + message + (texture != null ? " | image " + texture.width + "x" + texture.height : ""));
	}
}

public class MobileNativeRateUs
{
	readonly string title, message, yes, later, no;
	string androidAppUrl;
	public string appleId;
	public Action<MNDialogResult> OnComplete;

	public MobileNativeRateUs(string title, string message, string yes, string later, string no)
	{
		this.title = title; this.message = message; this.yes = yes; this.later = later; this.no = no;
	}

	public void SetAndroidAppUrl(string url) { androidAppUrl = url; }

	public void Start()
	{
		Debug.Log("[dialog] " + title + ": " + message + " [" + yes + "] [" + later + "] [" + no + "] -> " + yes + ", opening " + androidAppUrl);
		OnComplete?.Invoke(MNDialogResult.RATED);
	}
}

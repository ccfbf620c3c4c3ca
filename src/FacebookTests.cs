/*
 * Exercises FacebookUtility from a scene: Start initializes the SDK and, once initialization
 * reports complete, logs the user out. The other handlers chain when passed to FacebookUtility: a
 * successful login logs the user ID and posts a score of 10, a successful post fetches the app
 * scores, and the fetched list is printed one entry per line.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class FacebookTests : MonoBehaviour
{
	private void Start()
	{
		FacebookUtility.Initialize(OnInitializationCompleted);
	}

	private void OnInitializationCompleted()
	{
		Debug.Log("Initialization completed");

		FacebookUtility.Logout();
	}

	private void OnBasicLoginSucceeded()
	{
		Debug.Log("Basic Login Succeeded");
	}

	private void OnBasicLoginFailed()
	{
		Debug.Log("Basic Login Failed");
	}

	private void OnLoginSucceeded()
	{
		Debug.Log("Login Succeeded");
		Debug.Log("User: " + FacebookUtility.CurrentUserID);

		TestScorePosting();
	}

	private void OnLoginFailed()
	{
		Debug.Log("Login Failed");
	}

	private void OnShareSuccess()
	{
		Debug.Log("Share Succeeded.");
	}

	private void OnShareFailed()
	{
		Debug.Log("Share Failed.");
	}

	private void OnPostScoreSuccess()
	{
		Debug.Log("Post score succeeded");

		TestScoreRetrieval();
	}

	private void OnPostScoreFailed()
	{
		Debug.Log("Post score failed");
	}

	private void OnRetrieveScoresSuccess(List<FacebookUtility.FacebookScoreData> data)
	{
		Debug.Log("Retrieved scores succeeded:");
		Debug.Log(ListToString(data));
	}

	private void OnRetrieveScoresFailed()
	{
		Debug.Log("Retrieve scores failed");
	}

	/// <summary>
	/// Shares a fixed link with caption, name and picture through FacebookUtility.ShareStatus,
	/// which fails at once unless the SDK is initialized and a user is logged in.
	/// </summary>
	private void TestSharing()
	{
		FacebookUtility.ShareStatus(
			linkCaption: "Ruby Laffoon",
			linkName: "Ruby Laffoon from Wikipedia",
			link: "https://en.wikipedia.org/wiki/Ruby_Laffoon",
			pictureURL: "https://upload.wikimedia.org/wikipedia/commons/thumb/a/aa/Ruby_Laffoon_Portrait.png/440px-Ruby_Laffoon_Portrait.png",
			onShareSuccess: OnShareSuccess,
			onShareFailed: OnShareFailed
		);
	}

	private void TestScorePosting()
	{
		FacebookUtility.PostPlayerScore(10, OnPostScoreSuccess, OnPostScoreFailed);
	}

	private void TestScoreRetrieval()
	{
		FacebookUtility.RetrieveFacebookScores(OnRetrieveScoresSuccess, OnRetrieveScoresFailed);
	}

	/// <summary>
	/// Numbers entries from 0 and uses each one's ToString, so two scores print as "0) 50: name
	/// (id)" and "1) 30: name (id)", each followed by a newline.
	/// </summary>
	private string ListToString(List<FacebookUtility.FacebookScoreData> data)
	{
		StringBuilder sb = new StringBuilder();

		for (int i = 0; i < data.Count; i++)
		{
			sb.Append(i);
			sb.Append(") ");
			sb.Append(data[i]);
			sb.Append("\n");
		}

		return sb.ToString();
	}

	/// <summary>
	/// Same numbered format for an untyped list, relying on each element's own ToString.
	/// </summary>
	private string ListToString(List<object> data)
	{
		StringBuilder sb = new StringBuilder();

		for (int i = 0; i < data.Count; i++)
		{
			sb.Append(i);
			sb.Append(") ");
			sb.Append(data[i]);
			sb.Append("\n");
		}

		return sb.ToString();
	}

	/// <summary>
	/// Writes one "key: value" line per entry, in the dictionary's enumeration order, using each
	/// value's ToString.
	/// </summary>
	private string DictionaryToString(Dictionary<string, object> data)
	{
		StringBuilder sb = new StringBuilder();

		foreach (string key in data.Keys)
		{
			sb.Append(key);
			sb.Append(": ");
			sb.Append(data[key].ToString());
			sb.Append("\n");
		}

		return sb.ToString();
	}
}

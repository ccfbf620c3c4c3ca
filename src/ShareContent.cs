using UnityEngine;

/// <summary>
/// What a share posts: the Facebook link and the native share's message and image.
/// </summary>
public struct ShareContent
{
	public string linkName;
	public string linkCaption;
	public string link;
	public string pictureURL;
	public string message;
	public Texture2D image;
}

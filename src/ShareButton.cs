/*
 * A button that shares one static ShareContent, the same for every ShareButton, so SetContent must
 * be called before a click. The serialized network picks the Facebook share; every other value
 * uses the native share.
 */
using UnityEngine;
using UnityEngine.UI;
using Malee.Hive.Components;

public class ShareButton : GenericButton 
{
    /// <summary>
    /// Static, so every ShareButton shares it; null means nothing to share.
    /// </summary>
    private static ShareContent? shareContent;

    [SerializeField]
    private SocialNetwork socialNetwork = SocialNetwork.Facebook;

    protected override void Awake()
    {
        base.Awake();

        Button.onClick.AddListener(OnButtonClick);
    }

    public static void ClearContent()
    {
        shareContent = null;
    }

    public static void SetContent(ShareContent content)
    {
        shareContent = content;
    }

    private void OnButtonClick()
    {
        // With no content set, a click only logs a warning.
        if (!shareContent.HasValue)
        {
            ApplicationUtil.LogWarning("Share Button has no content!");
            return;
        }

        switch (socialNetwork)
        {
            case SocialNetwork.Facebook:
                SocialNetworkUtil.ShareFacebook(shareContent.Value);
                break;
            default:
                SocialNetworkUtil.ShareNative(shareContent.Value);
                break;
        }
    }
}

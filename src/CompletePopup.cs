/*
 * Shows the end-of-level popup. When it opens, it blurs the game camera and builds a share picture
 * for the current difficulty. It then fades a white flash away, slides the picture up into place
 * and plays camera sounds. It also hands the picture and a completion message to the share button.
 * Continue ends the session and loads the barbershop, and destruction unloads the loaded textures.
 */
using UnityEngine;
using UnityEngine.UI;
using Malee.Hive.Components;
using DG.Tweening;

public class CompletePopup : BaseScreen
{
    public Button continueButton;

    public RawImage shareImage;

    public RectTransform photo;

    public Image overlay;

    private Vector2 photoOrigin;

    private Texture2D texture;

    private Texture2D background;

    private Texture2D badge;

    protected override void Awake()
    {
        base.Awake();

        // Captured once from the layout so every OnShow can slide the photo back to the same
        // resting spot after pushing it down.
        photoOrigin = photo.anchoredPosition;

        continueButton.onClick.AddListener(OnContinuePress);
    }

    public override void OnShow()
    {
        base.OnShow();

        GameCamera.Instance.ToggleBlur(true);

        Difficulty difficulty = ApplicationUtil.WorldState.difficulty;

        texture = GetShareImage(difficulty);

        shareImage.color = Color.white;

        shareImage.texture = texture;

        overlay.gameObject.SetActive(true);

        // Overlay starts visible and fades to fully transparent white over 0.6s, giving a flash;
        // it is deactivated afterwards so it stops covering the popup.
        overlay.DOColor(new Color(1f, 1f, 1f, 0), 0.6f).SetEase(Ease.InCubic).OnComplete(delegate ()
        {
            overlay.gameObject.SetActive(false);
        });

        // Start 960 units below the resting spot; the 2s linear tween then raises it into view.
        photo.anchoredPosition = -Vector2.up * 960f;

        photo.DOAnchorPos(photoOrigin, 2f).SetEase(Ease.Linear);

        AudioController.Play("UI_CameraShot");

        AudioController.Play("UI_CameraPhoto", 1f, 0.3f, 0f);

        // The difficulty is lowercased into the sentence, and the same string is reused as the
        // message with the link appended.
        string linkName = "I completed " + WorldObject.Instance.Definition.displayName + " " + difficulty.ToString().ToLower() + " level on RUN MO RUN!";

        ShareButton.SetContent(new ShareContent()
            {
                linkName = linkName,
                linkCaption = "RUN MO RUN! A Torravio Foundation Game",
                link = "http://www.rungame.example",
                pictureURL = "http://media.rungame.example/run-mo-run.jpg",
                message = linkName + " http://www.rungame.example",
                image = texture
            });
    }

    private Texture2D GetShareImage(Difficulty difficulty)
    {
        background = Resources.Load<Texture2D>(WorldObject.Instance.Definition.shareImage);

        // Easy shares the world's background as loaded; no badge is loaded, so badge stays null
        // for the unload in OnDestroy.
        if (difficulty == Difficulty.Easy)
        {
            return background;
        }

        // The resource name comes from the lowercased enum name, so a value X loads
        // "share_badge_x".
        badge = Resources.Load<Texture2D>("share_badge_" + difficulty.ToString().ToLower());

        Debug.Log("Got Share " + badge);

        return ShareImageUtil.ModifyTexture(background, badge);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Only the textures loaded through Resources are unloaded here.
        if(background)
        {
            Resources.UnloadAsset(background);

            background = null;
        }

        if (badge != null)
        {
            Resources.UnloadAsset(badge);

            badge = null;
        }

        texture = null;
    }

    private void OnContinuePress()
    {
        // The world is flagged as played before the session ends and the scene changes.
        TorravioData.GetGameData().hasPlayedWorld = true;

        GameSession.EndSession();

        ApplicationUtil.LoadBarbershop();
    }
}

/*
 * Runs the in-game HUD. It counts the world's collectables and characters and positions the coin
 * widgets. It follows session events to update the golden coin counter. Each frame it feeds player
 * and camera progress into the progress bar. It also plays the animations for banking coins and
 * spraying a coin fountain. Listeners added in Start are removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Malee.Hive.Components;
using Malee.Hive.UI;
using DG.Tweening;

public class GameScreen : BaseScreen
{
    public int MaxBros { get; private set; }

    public int MaxCollectables { get; private set; }

    public Button pauseButton;

    public ValuePanel sessionMos;

    public ProgressBar progressBar;

    public Text coinMultiplier;

    public RectTransform coinsSaved;

    public Transform coin3d;

    public PowerPanel powerPanel;

    public ActivePowerPanel activePowerPanel;

    private WorldObject world;

    private GameCamera gameCamera;

    private Vector3 coin3dPosition;

    private Vector2 sessionMosPosition;

    private Vector2 coinsSavedPos;

    protected override void Start()
    {
        base.Start();

        pauseButton.onClick.AddListener(OnPauseClick);

        world = WorldObject.Instance;

        gameCamera = GameCamera.Instance;

        // Counts only components active in the world hierarchy at Start, since
        // GetComponentsInChildren without arguments skips inactive objects.
        MaxBros = GetMaxValue<Bro>();

        MaxCollectables = GetMaxValue<Collectable>();

        coinsSavedPos = coinsSaved.anchoredPosition;

        // The saved-coins badge is parked 300 units right of its layout position; PlayBankedCoins
        // slides it in to coinsSavedPos and back out.
        coinsSaved.anchoredPosition = coinsSavedPos + Vector2.right * 300f;

        coin3d.gameObject.SetActive(false);

        coin3dPosition = coin3d.localPosition;

        sessionMosPosition = sessionMos.text.rectTransform.anchoredPosition;

        sessionMos.Value = GameSession.User.goldenMos.TotalSession;

        // Combined multiplier, e.g. world coin value 2 times session multiplier 1 gives 2 and
        // shows "COINS x2"; a product of 1 or less hides the label.
        int value = WorldObject.Instance.GetCoinValue() * GameSession.coinMultiplier;

        if (value > 1)
        {
            coinMultiplier.text = "COINS <size=50>x</size>" + value;
        }
        else
        {
            coinMultiplier.text = string.Empty;
        }

        powerPanel.Hide(true);

        activePowerPanel.Hide(true);

        GameSession.AddListeners(OnLivesChanged, OnGoldenMosChanged);
    }

    public void PlayBankedCoins()
    {
        sessionMos.icon.gameObject.SetActive(false);

        coin3d.gameObject.SetActive(true);

        coin3d.localRotation = Quaternion.identity;

        sessionMos.text.rectTransform.DOAnchorPos(sessionMosPosition + (Vector2.right * 50f), 0.5f).SetEase(Ease.InOutCirc);

        coin3d.DOScale(3f, 0.5f).SetEase(Ease.InOutCirc);

        coin3d.DOLocalMove(coin3dPosition + Vector3.up * 80f, 0.5f).SetEase(Ease.InOutCirc);

        float rotation = 0f;

        AudioController.Play("SFX_CoinBankSpin");

        // A tween of nothing is used as a 1.2s timer whose OnUpdate spins the coin; rotation grows
        // by 32 degrees per second each frame, so the spin accelerates.
        DOTween.To(() => 0f, t => t = 0f, 0f, 1.2f).SetDelay(0.05f).OnUpdate(delegate ()
        {
            rotation += Time.deltaTime * 32f;

            coin3d.Rotate(0f, rotation, 0f, Space.World);

        }).OnComplete(delegate ()
        {
            // On the return trip rotation shrinks by 5% per update, so the spin slows while the
            // coin drops back in 0.2s.
            coin3d.DOLocalMove(coin3dPosition, 0.2f).SetEase(Ease.InOutExpo).OnUpdate(delegate ()
                {
                    rotation *= 0.95f;

                    coin3d.Rotate(0f, rotation, 0f, Space.World);
                });

            coin3d.DOScale(1f, 0.2f).SetEase(Ease.InOutExpo).OnComplete(delegate ()
                {
                    AudioController.Play("SFX_CoinBank");

                    coin3d.gameObject.SetActive(false);

                    sessionMos.icon.gameObject.SetActive(true);

                    sessionMos.rectTransform.DOShakeAnchorPos(1f, 30f, 15, 90f, false).SetEase(Ease.OutCirc);

                    // Captured before the slide-in so the badge returns to wherever it was parked,
                    // normally 300 units to the right.
                    Vector2 coinsSavedPosOrigin = coinsSaved.anchoredPosition;

                    coinsSaved.DOAnchorPos(coinsSavedPos, 0.3f).SetEase(Ease.OutExpo).OnComplete(delegate ()
                    {
                        // The badge stays in view for 1.7s before sliding back out.
                        coinsSaved.DOAnchorPos(coinsSavedPosOrigin, 0.3f).SetDelay(1.7f).SetEase(Ease.InCirc);
                    });
                });

            sessionMos.text.rectTransform.DOAnchorPos(sessionMosPosition, 0.3f).SetEase(Ease.InOutExpo);
        });
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        GameSession.RemoveListeners(OnLivesChanged, OnGoldenMosChanged);
    }

    private void Update()
    {
        // A new best is recorded as soon as the player passes it, while the bar's best marker is
        // only updated on frames that don't set a new best.
        float progress = world.GetPlayerProgress();

        if (progress > GameSession.bestProgress)
        {
            GameSession.bestProgress = progress;
        }
        else
        {
            progressBar.BestProgress = GameSession.bestProgress;
        }

        // The bar never shows less than the camera's progress, even if the player lags behind it.
        progressBar.Progress = Mathf.Max(progress, gameCamera.Progress);
    }

    public void ShowBestProgressIcon()
    {
        progressBar.ShowIconAt(ProgressBar.IconType.Best, GameSession.bestProgress);

        // The message goes beside the best marker only once a best above zero exists.
        if (GameSession.bestProgress > 0f)
        {
            progressBar.ShowMessageAt(ProgressBar.IconType.Best, world.Definition.GetMessageByName("last_shave"), TextAnchor.UpperCenter);
        }
    }

    public float PlayCoinFountain(int fromCoins, int toCoins)
    {
        // Duration scales with coins lost, e.g. from 150 to 100 gives 50, normal 0.5 and 0.7s; 100
        // or more caps at 1.2s, and gains clamp to 0.2s.
        float difference = fromCoins - toCoins;

        float normal = Mathf.Clamp01(difference / 100f);

        float duration = Mathf.Lerp(0.2f, 1.2f, normal);

        CoinFountain fountain = SpawnManager.Instance.Spawn<CoinFountain>(EffectType.CoinFountain);

        fountain.transform.SetParent(rectTransform, false);

        // The counter icon's UI position is converted into a world point so the fountain appears
        // over the icon.
        fountain.transform.position = UIUtil.UIToWorldPoint(sessionMos.icon.transform.position, gameCamera.Camera, TorravioGame.Instance.gameUI.uiCamera, rectTransform);

        fountain.transform.localRotation = Quaternion.LookRotation(Vector3.up);

        fountain.Play(fromCoins, toCoins, duration);

        // Callers get the fountain time plus 0.5s to wait before moving on.
        return (duration + 0.5f);
    }

    private int GetMaxValue<T>() where T : Component
    {
        return world.GetComponentsInChildren<T>().Length;
    }

    private void OnPauseClick()
    {
        GameUI.GetScreen<ProgressScreen>().Push();
    }

    private void OnLivesChanged(int from, int to)
    {
    
    }

    private void OnGoldenMosChanged(GoldenMos goldenMos)
    {
        int total = goldenMos.TotalSession;

        // Bounces the icon only when the total changed, so the comparison must run before Value is
        // overwritten.
        sessionMos.Bounce(!(sessionMos.Value == total));

        sessionMos.Value = total;
    }
}

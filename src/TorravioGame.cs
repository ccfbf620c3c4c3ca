/*
 * Bootstraps the play scene. Awake initializes the application, sound, time scale and session.
 * Start fades out the black overlay, picks an intro, starts music and pre-spawns effects.
 * ShowPlayer is called directly when playIntro is off, or by GameCamera when its intro tween ends.
 * It then waits a frame and shows the StartPopup as Checkpoint or Default.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class TorravioGame : Malee.Hive.Components.SingletonBehaviour<TorravioGame> {

    public bool skipStart;
    public bool playIntro;

    public GameManager gameManager;
    public GameUI gameUI;

    public bool CanSkip {
        // Skipping only works in the editor, so builds always take the normal path.
        get { return skipStart && Application.isEditor; }
    }

    void Awake() {
        // Make sure Unity application is initialized
        ApplicationUtil.Initialize(OnInitialized);

        Settings.UpdateSound();
        ApplicationUtil.Resume();

        Malee.Hive.Util.TimeUtil.timeScale = 1f;
        GameSession.StartSession();
    }

    void OnInitialized() {
    }
    
    void Start() {
        // Fade overlay from black to zero opacity
        gameUI.overlay.gameObject.SetActive(true);
        // The overlay is deactivated after fading, so it stops covering the scene.
        gameUI.overlay.DOFade(0f, 0.8f).SetDelay(0.1f).SetEase(Ease.InOutQuad).OnComplete(() => {
            gameUI.overlay.gameObject.SetActive(false);
        });

        if (playIntro) {
            // A checkpoint from either the session or saved world data selects the short drop-in
            // intro.
            if (GameSession.HasCheckpoint || WorldObject.Instance.WorldData.HasCheckpoint) {
                gameManager.gameCamera.PlayCheckpointIntro();
            }
            else {
                gameManager.gameCamera.PlayNewGameIntro();
            }
        }
        else {
            ShowPlayer();
        }

        // Skip mode goes straight to the looping track instead of the intro music.
        if (CanSkip) {
            ApplicationUtil.PlayMusic(WorldObject.Instance.Definition.musicLoop);
        }
        else {
            ApplicationUtil.PlayMusic(WorldObject.Instance.Definition.musicIntro);
        }

        // Warm up the particle system pool
        // Just initialize, but position it off-screen
        SpawnManager.Instance.ParticleSystem(EffectType.LandFX, Vector2.up * 100f);
        SpawnManager.Instance.Spawn(EffectType.CoinFX, Vector2.up * 100f);
        SpawnManager.Instance.ParticleSystem(EffectType.HairBurst, Vector2.up * 100f);
        SpawnManager.Instance.ParticleSystem(EffectType.DeathFX, Vector2.up * 100f);
        SpawnManager.Instance.Spawn(EffectType.JumpFX, Vector2.up * 100f);
    }

    public void ShowPlayer() {
        // In skip mode the popup is always Default, even when a checkpoint exists.
        if (CanSkip) {
            StartCoroutine(ShowNewSessionStartPopup(StartPopup.DisplayType.Default));
        }
        else {
            var hasCheckpoint = WorldObject.Instance.WorldData.HasCheckpoint || GameSession.HasCheckpoint;
            StartCoroutine(ShowNewSessionStartPopup(hasCheckpoint ? StartPopup.DisplayType.Checkpoint : StartPopup.DisplayType.Default));
        }
    }

    IEnumerator ShowNewSessionStartPopup(StartPopup.DisplayType type) {
        yield return new WaitForEndOfFrame(); // Wait for end of frame to let the spawned player Awake() with Level data
        GameUI.GetScreen<StartPopup>().Show(type);
    }
}

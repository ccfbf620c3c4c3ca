/*
 * Showing the screen pauses the game and fills it from the world and the session; hiding it
 * resumes. Every button leaves through Pop, so restart and quit also resume before the new scene
 * is loaded. Running out of lives retitles the screen, removes resume and sends the failure event.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pause screen, and the end of a run when no lives are left: the progress, resume, restart or quit.
/// </summary>
public class ProgressScreen : BaseScreen
{
    public Text title;

    public Text progressText;

    public ProgressBar progressBar;

    public Button resumeButton;

    public Button restartButton;

    public Button quitButton;

    protected override void Awake()
    {
        base.Awake();

        resumeButton.onClick.AddListener(OnResumeClick);

        restartButton.onClick.AddListener(OnRestartClick);

        quitButton.onClick.AddListener(OnQuitClick);
    }

    public override void OnShow()
    {
        base.OnShow();

        ApplicationUtil.Pause();

        WorldObject world = WorldObject.Instance;

        // Lives at or below zero make this the end-of-run screen rather than a pause.
        bool outOfLives = GameSession.lives <= 0;

        title.text = outOfLives ? "OUT OF LIVES!" : "PAUSED";

        resumeButton.gameObject.SetActive(!outOfLives);

        progressBar.Progress = world.GetPlayerProgress();

        progressBar.BestProgress = GameSession.bestProgress;

        // The text shows the larger of current and best progress: at 0.4 with a best of 0.6 it
        // reads as 0.6, while the bar gets both values separately.
        progressText.text = ProgressBar.ProgressToString(Mathf.Max(world.GetPlayerProgress(), GameSession.bestProgress));

        if (outOfLives)
        {
            AnalyticsUtility.HandleGameFailedEvent(world.Analytics);
        }
    }

    public override void OnHide()
    {
        base.OnHide();

        ApplicationUtil.Resume();
    }

    private void OnResumeClick()
    {
        Pop();
    }

    private void OnRestartClick()
    {
        // The definition is read before the screen is popped and the session ended, and a fresh
        // WorldState built from it restarts that world.
        WorldDefinition world = WorldObject.Instance.Definition;

        Pop();

        GameSession.EndSession();

        ApplicationUtil.LoadWorld(new WorldState(world));
    }

    private void OnQuitClick()
    {
        Pop();

        GameSession.EndSession();

        ApplicationUtil.LoadBarbershop();
    }
}

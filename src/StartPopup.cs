using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The countdown before the player runs: the power panel is open meanwhile.
/// </summary>
public class StartPopup : UIScreenPopup
{
    public enum DisplayType
    {
        Default,
        Checkpoint
    }

    public Text title;

    /// <summary>
    /// Deaths after which the power panel shows its help.
    /// </summary>
    [SerializeField]
    private int helpDeaths = 3;

    protected override void Awake()
    {
        base.Awake();

        // the power panel animates in game time: the game runs, the player waits
        autoPause = false;

        autoResume = false;
    }

    public void Show(DisplayType type)
    {
        title.text = type == DisplayType.Checkpoint ? "CONTINUE FROM YOUR CHECKPOINT" : "GET READY!";

        Push();
    }

    public override void OnShow()
    {
        base.OnShow();

        GameUI.GetScreen<GameScreen>().powerPanel.Show(WorldObject.Instance.GetPlayer().Deaths >= helpDeaths);
    }

    public override void OnHide()
    {
        base.OnHide();

        GameUI.GetScreen<GameScreen>().powerPanel.Hide(false);

        WorldObject.Instance.GetPlayer().StartMovement(Player.ControlState.Running);
    }
}

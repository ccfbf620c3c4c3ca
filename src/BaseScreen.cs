using Malee.Hive.UI;

/// <summary>
/// The game's screen: reports the time spent on it to the analytics.
/// </summary>
public class BaseScreen : UIScreen
{
    public override void OnShow()
    {
        base.OnShow();

        AnalyticsUtility.StartUIState(this);
    }

    public override void OnHide()
    {
        base.OnHide();

        AnalyticsUtility.EndUIState(this);
    }
}

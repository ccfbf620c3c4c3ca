/*
 * A panel of PowerButtons that slides in and out, with the buttons laid out in order of cost. Show
 * asks the GameScreen's active power panel to hide, then tweens this panel into place; IsReady
 * becomes true only when that tween ends, and an optional help message fades in. An animated Hide
 * slides the panel up and then shows the screen's active panel again. The help message fades out
 * on the first purchase or on an animated hide, and the player's death count resets once it has
 * faded.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class PowerPanel : Malee.Hive.UI.UIObject
{
    public PowerButton[] powerButtons;
    public CanvasGroup messageGroup;

    /// <summary>
    /// False while a show or hide tween runs; set true only when the show tween completes.
    /// </summary>
    public bool IsReady { get; private set; }
    public bool IsVisible { get { return gameObject.activeSelf; } }

    /// <summary>
    /// Only the first purchase after Awake closes the help message.
    /// </summary>
    private bool hasPurchasedPower = false;

    protected override void Awake()
    {
        base.Awake();

        hasPurchasedPower = false;

        // Sorts by cost, lowest first; Array.Sort is not stable, so buttons with equal cost may
        // end up in any order.
        Array.Sort(powerButtons, delegate(PowerButton b1, PowerButton b2) {
            return b1.powerItem.cost.CompareTo(b2.powerItem.cost);
        });

        for (int i = 0; i < powerButtons.Length; ++i)
        {
            PowerButton button = powerButtons[i];
            // Matching the sibling index to the sorted order makes the layout show the cheapest
            // button first.
            button.transform.SetSiblingIndex(i);
            button.onPurchased.AddListener(OnPowerPurchased);
        }
    }

    #region Show

    public void Show(bool showHelp)
    {
        IsReady = false;
        gameObject.SetActive(true);
        messageGroup.gameObject.SetActive(false);

        // Hide other panel
        GameUI.GetScreen<GameScreen>().activePowerPanel.Hide(false);

        // Killing running tweens stops an unfinished hide from calling OnHideCompleted and
        // fighting the show.
        rectTransform.DOKill();
        rectTransform.DOAnchorPos(Vector2.zero, 0.6f).SetEase(Ease.OutCirc).OnComplete(delegate {
            IsReady = true;

            if (showHelp)
            {
                messageGroup.alpha = 0;
                messageGroup.gameObject.SetActive(true);
                messageGroup.DOFade(1f, 0.5f).SetEase(Ease.OutCirc);
            }
        });
    }
    #endregion

    #region Hide

    public void Hide(bool instant)
    {
        IsReady = false;

        // The hidden spot is 300 units above the shown position.
        Vector2 anchorPos = Vector2.up * 300;
        rectTransform.DOKill();

        if (instant)
        {
            rectTransform.anchoredPosition = anchorPos;
            // The instant path neither fades the message nor calls OnHideCompleted, so the active
            // panel is not shown again.
            gameObject.SetActive(false);
        }
        else
        {
            HideMessage();

            rectTransform.DOAnchorPos(anchorPos, 0.8f)
                .SetEase(Ease.InOutCirc)
                .OnComplete(OnHideCompleted);
        }
    }

    private void HideMessage()
    {
        // Fades only a message that is visible, and ResetDeaths runs only after that fade
        // finishes.
        if (messageGroup.alpha > 0 && messageGroup.gameObject.activeSelf)
        {
            messageGroup.DOFade(0f, 0.4f).SetEase(Ease.OutCirc).OnComplete(delegate {

                messageGroup.gameObject.SetActive(false);
                WorldObject.Instance.GetPlayer().ResetDeaths();
            });
        }
    }
    #endregion

    #region Events

    private void OnPowerPurchased()
    {
        // Close the "help" panel
       if (!hasPurchasedPower)
       {
           hasPurchasedPower = true;

            // Close panel
           HideMessage();
           
       }
    }

    private void OnHideCompleted()
    {
        // Hiding this panel with animation brings the screen's active panel back.
        GameUI.GetScreen<GameScreen>().activePowerPanel.Show();
        gameObject.SetActive(false);
    }
    #endregion

}

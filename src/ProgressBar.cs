/*
 * A horizontal bar whose fill width follows Progress, with an optional second fill for the best
 * progress. Named icons are placed along it by a ratio from 0 to 1, message popups can be pinned
 * to them, and checkpoints can be marked with copies of one icon. Icons are found by matching each
 * image's GameObject name to an IconType. Animate waits briefly and then tweens Progress from
 * zero, moving an icon and updating its label on every step. All of these timings ignore the time
 * scale.
 */
using UnityEngine;
using UnityEngine.UI;
using Malee.Hive.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Malee.Hive.Components;
using System;

public class ProgressBar : MonoBehaviour
{
    // Called whenever we update the progress
    public delegate void ChangedCallback(float progress);
    /// <summary>
    /// Called on every Progress set, which includes each step of the DoAnimate tween.
    /// </summary>
    public ChangedCallback OnChanged;

    /// <summary>
    /// Turns a progress value into the label shown next to an animated icon.
    /// </summary>
    public delegate string TextCallback(float progress);

    public Image fill;
    public Image bestFill;
    public Image background;
    /// <summary>
    /// Each image's GameObject name must match an IconType member exactly, or Enum.Parse throws the
    /// first time GetIcon runs.
    /// </summary>
    public Image[] icons;
    public bool fillToFull;
    public Color fullFillColor;

    private float progress;
    public float Progress
    {
        get { return progress; }
        set
        {
            progress = value;
            // The main fill always updates the background colour, while the best fill never does.
            Refresh(fill, progress, true);

            if (OnChanged != null)
            {
                OnChanged(progress);
            }
        }
    }

    private float bestProgress;
    public float BestProgress
    {
        get { return bestProgress; }
        set
        {
            bestProgress = value;
            // bestFill is optional; without it only the stored value changes.
            if (bestFill)
            {
                Refresh(bestFill, bestProgress, false);
            }
        }
    }

    public Rect BackgroundRect
    {
        get
        {
            return background.rectTransform.rect;
        }
    }

    public enum IconType
    {
        Best,
        Character,
        Trophy,
        Friend,
        Checkpoint
    }

    private Dictionary<IconType, Image> iconMap;

    #region Icon 
    public Image GetIcon(IconType type)
    {
        // The map is built once on first use, so later changes to icons are not seen. When two
        // images share a name the later one wins, and a type with no image throws on lookup.
        if (iconMap == null)
        {
            iconMap = new Dictionary<IconType, Image>();

            foreach (Image i in icons)
            {
                iconMap[(IconType)Enum.Parse(typeof(IconType), i.name)] = i;
            }
        }

        return iconMap[type];
    }

    public Text GetIconText(IconType type)
    {
        return GetIconText(GetIcon(type));
    }

    public Text GetIconText(Image icon)
    {
        // FindChild looks only at direct children named Value and returns null when there is none.
        Transform value = icon.transform.FindChild("Value");
        return value ?  value.GetComponent<Text>() : null;
    }

    public void ShowIconAt(IconType icon, float ratio)
    {
        ShowIconAt(GetIcon(icon), ratio);
    }

    public void ShowIconAt(Image icon, float ratio)
    {
        // The default range runs from 70 to width minus 74; on a 600-wide background ratio 0.5
        // lands at x 298.
        ShowIconAt(icon, ratio, 70, BackgroundRect.width - 74);
    }

    public void ShowIconAt(Image icon, float ratio, float minX, float maxX)
    {
        // A negative ratio hides the icon. Mathf.Lerp clamps the ratio, so anything above 1 pins
        // the icon at maxX.
        if (ratio >= 0)
        {
            ShowIcon(icon);
            icon.rectTransform.anchoredPosition = GetPositionByRatio(ratio, minX, maxX);
        }
        else
        {
            HideIcon(icon);
        }
    }

    public void ShowIcons(params IconType[] icons)
    {
        // Hides everything first, so only the listed icons stay visible.
        HideAllIcons();

        for (int i = 0; i < icons.Length; ++i)
        {
            ShowIcon(icons[i]);
        }
    }

    public void ShowIcon(IconType icon)
    {
        ShowIcon(GetIcon(icon));
    }

    public void ShowIcon(Image icon)
    {
        icon.gameObject.SetActive(true);
    }

    public void HideAllIcons()
    {
        for (int i = 0; i < icons.Length; ++i)
        {
            HideIcon(icons[i]);
        }
    }

    public void HideIcon(IconType icon)
    {
        HideIcon(GetIcon(icon));
    }

    public void HideIcon(Image icon)
    {
        icon.gameObject.SetActive(false);
    }

    // Returns a duplicate of the icon at the position of the original
    public Image DuplicateIcon(IconType icon)
    {
        return DuplicateIcon(GetIcon(icon));
    }

    // Returns a duplicate of the icon at the position of the original
    public Image DuplicateIcon(Image icon)
    {
        // The copy takes the original's sibling index, which pushes the original one place later,
        // so the copy draws beneath it. The copy is not added to icons, so HideAllIcons leaves it
        // showing.
        Image duplicate = Instantiate(icon);
        duplicate.transform.SetParent(icon.transform.parent, false);
        duplicate.transform.localPosition = icon.transform.localPosition;
        duplicate.transform.localScale = icon.transform.localScale;
        duplicate.transform.SetSiblingIndex(icon.transform.GetSiblingIndex());
        return duplicate;
    }
    #endregion

    #region Checkpoints

    public void ShowCheckpoints(LevelObject[] levels, UIMessage message)
    {
        // n is Length - 1, so the last level never gets a marker; with 4 levels i runs 0 to 2, and
        // an empty array runs no passes.
        for (int i = 0, n = levels.Length - 1; i < n; i++)
        {
            LevelObject info = levels[i];

            if (!info.Checkpoint.IsOpen)
            {
                continue;
            }
            
            // Only level 0 uses the original checkpoint icon and carries the message; later open
            // levels get copies. If level 0 is closed, the original icon is not placed and no
            // message appears.
            if (i > 0)
            {
                Image icon = DuplicateIcon(IconType.Checkpoint);
                ShowIconAt(icon, info.CheckpointRatio);
            }
            else
            {
                ShowIconAt(IconType.Checkpoint, info.CheckpointRatio);

                if (message != null)
                {
                    ShowMessageAt(IconType.Checkpoint, message, TextAnchor.MiddleRight);
                }
            }
        }
    }
    #endregion

    #region Popups

    public void ShowMessageAt(IconType icon, UIMessage message, TextAnchor alignment)
    {
        ShowMessageAt(GetIcon(icon), message, alignment);
    }

    public void ShowMessageAt(Image icon, UIMessage message, TextAnchor alignment)
    {
        // The popup starts as a child of the icon, so the anchors and pivot below are measured
        // against the icon's rect.
        var popup = ShowMessageAt(icon.transform.localPosition, icon.transform, message);
        var rectTransform = popup.rectTransform;

        // Pivots outside 0–1 push the popup past the icon's edge; a pivot x of -0.15 starts the
        // popup 15% of its own width to the right of the anchor. Other alignments keep the
        // prefab's anchors and pivot.
        switch (alignment)
        {
            case TextAnchor.LowerCenter:
                rectTransform.pivot = new Vector2(0.5f, -0.2f);
                rectTransform.anchorMax = rectTransform.anchorMin = new Vector2(0.5f, 1);
                break;
            case TextAnchor.MiddleRight:
                rectTransform.pivot = new Vector2(-0.15f, 0.5f);
                rectTransform.anchorMax = rectTransform.anchorMin = new Vector2(0.5f, 0.8f);
                break;
            case TextAnchor.MiddleLeft:
                rectTransform.pivot = new Vector2(1.15f, 0.5f);
                rectTransform.anchorMax = rectTransform.anchorMin = new Vector2(0.5f, 0.8f);
                break;
        }
        rectTransform.anchoredPosition = Vector2.zero;

        // Moving the popup onto the bar keeps its world position but stops it following the icon.
        popup.transform.SetParent(transform);
        popup.transform.localScale = Vector3.one;
    }

    public MessagePopup ShowMessageAt(Vector2 position, Transform parent, UIMessage message)
    {
        MessagePopup popup = SpawnManager.Instance.Spawn<MessagePopup>(UIType.MessagePopup);
        popup.transform.SetParent(parent, false);
        popup.transform.localPosition = position;
        popup.transform.localScale = Vector3.one;
        popup.Show(message);
        return popup;
    }
    #endregion

    #region Animations

    public void Animate(float time, float progress, 
        IconType icon, TextCallback textCallback, float minX, float maxX)
    {
        Animate(time, progress, GetIcon(icon), textCallback, minX, maxX);
    }

    public void Animate(float time, float progress, Image icon, TextCallback textCallback, float minX, float maxX)
    {
        StartCoroutine(DoAnimate(time, progress, icon, textCallback, minX, maxX));
    }

    IEnumerator DoAnimate(float time, float progress, 
        Image icon, TextCallback textCallback, float minX, float maxX)
    {
        // A label is looked up only when there is both an icon and a callback.
        Text text = icon && textCallback != null ? GetIconText(icon) : null;
        
        if (text)
        {
            text.text = textCallback(0);
        }
        else if (textCallback != null)
        {
            // Without a label the callback is still called with 0 for its side effects.
            textCallback(0);
        }

        // Uses unscaled time like SetUpdate(true) below, so the animation also runs while the
        // game's time scale is zero.
        float delay = 0.1f;
        while (delay > 0)
        {
            delay -= Time.unscaledDeltaTime;
           yield return 0;
        }

        // Tweens from 0 up to the target and sets Progress on each step, which resizes the fill
        // and fires OnChanged.
        DOTween.To(() => 0f, t => Progress = t, progress, time).SetEase(Ease.InOutCirc).SetUpdate(true).OnUpdate(delegate
        {
            if (icon)
            {
               ShowIconAt(icon, Progress, minX, maxX);
               
               // Once the icon is more than 250 units from the bar's right end, the label moves to
               // its left and aligns right; on a 600-wide bar that happens past x 350.
               float leftBounds = BackgroundRect.width - 250;
               bool atEndOfBar = icon.rectTransform.anchoredPosition.x > leftBounds;

               if (text)
               {
                   text.text = textCallback(Progress);
                   // The 20-unit gap is kept between icon and label on either side.
                   text.rectTransform.anchoredPosition = atEndOfBar ? 
                       -Vector2.right * (icon.rectTransform.rect.width + text.rectTransform.rect.width + 20) :
                       Vector2.right * 20;
                   text.alignment = atEndOfBar ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
               }

            }
            else if (textCallback != null)
            {
               textCallback(Progress);
            }
        });
    }
    
    public static string ProgressToString(float progress)
    {
        // For example 0.456 gives 46%.
        return Mathf.RoundToInt(progress * 100) + "%";
    }

    #endregion

    private Vector2 GetPositionByRatio(float ratio)
    {
        return GetPositionByRatio(ratio, 70, BackgroundRect.width - 74);
    }

    private Vector2 GetPositionByRatio(float ratio, float minX, float maxX)
    {
        // The y position is 80% of the background height; a height of 50 gives 40.
        return new Vector2(Mathf.Lerp(minX, maxX, ratio), BackgroundRect.height / 1.25f);
    }

    // Refresh
    private void Refresh(Image fill, float progress, bool modifyBackground)
    {
        // Update size
        Vector2 size = fill.rectTransform.sizeDelta;
        // Width goes from 104 at 0 to width minus 45, or minus 1 when fillToFull; with width 600
        // and progress 0.5 it is 329.5. Lerp clamps progress to 0–1.
        size.x = Mathf.Lerp(104, BackgroundRect.width - (fillToFull ? 1 : 45), progress);
        fill.rectTransform.sizeDelta = size;

        if (modifyBackground)
        {
            // The full colour appears only when fillToFull is set and progress has reached 1;
            // otherwise the background goes back to white.
            background.color = fillToFull && progress >= 1f ? fullFillColor : Color.white;
        }
    }

}

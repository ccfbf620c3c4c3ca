/*
 * Shows an integer as rich text in one of three formats: the value, "x" plus the value, or the
 * value, a separator and a maximum. Setting Value or MaxValue rebuilds the text straight away.
 * Bounce punches the icon's scale to draw attention to a change.
 */
using UnityEngine;
using UnityEngine.UI;
using Malee.Hive.UI;
using DG.Tweening;

public class ValuePanel : UIObject
{
    public Text text;

    public Image icon;

    public Color color = Color.white;

    public enum Format
    {
        ValueMaxValue,
        XValue,
        Value
    }

    public enum Spacing
    {
        None,
        Space,
        Slash,
        Of
    }

    [SerializeField]
    private int maxValue;

    [SerializeField]
    private int defaultValue;

    [SerializeField]
    private Format format;

    [SerializeField]
    private Spacing spacing = Spacing.Of;

    [SerializeField]
    private int spacingFontSize = 60;

    [SerializeField]
    private Color maxValueColor = Color.white;

    public int Value
    {
        get
        {
            return value;
        }
        set
        {
            // A positive maxValue caps the value, e.g. max 10 and 12 stores 10; zero or negative
            // means no cap. Changing MaxValue later doesn't re-clamp the stored value.
            this.value = maxValue > 0 ? Mathf.Min(value, maxValue) : value;

            Refresh();
        }
    }

    public int MaxValue
    {
        get
        {
            return maxValue;
        }
        set
        {
            maxValue = value;

            Refresh();
        }
    }

    private int value;

    private Transform _iconTransform;

    private Transform IconTransform
    {
        get
        {
            if(_iconTransform == null)
            {
                _iconTransform = icon.transform;
            }

            return _iconTransform;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Runs Refresh, so text must be assigned before Awake.
        Value = defaultValue;
    }

    public void Initialize(int value, int maxValue)
    {
        Initialize(value, maxValue, null);
    }

    public void Initialize(int value, int maxValue, Sprite icon, bool nativeSizeIcon = false)
    {
        // Set before Value so the clamp uses the new cap.
        this.maxValue = maxValue;

        Value = value;

        if (icon)
        {
            this.icon.sprite = icon;

            if (nativeSizeIcon)
            {
                this.icon.SetNativeSize();
            }
        }
    }

    public void Refresh()
    {
        switch (format)
        {
            case Format.Value:

                text.text = GetValueText(value);

                break;

            case Format.XValue:

                // The "x" prefix is drawn at spacingFontSize, e.g. 60, inside a size tag.
                text.text = "<size=" + spacingFontSize +">x</size>" + GetValueText(value);

                break;

            case Format.ValueMaxValue:

                text.text = GetValueText(value) + GetSpace() + GetMaxValueText(maxValue);

                break;
        }
    }

    public void Bounce(bool isDifferent, float delay = 0)
    {
        // Skipped while the icon is already tweening, so repeated changes don't restart the punch;
        // DOKill(true) completes any remaining tweens first.
        if (isDifferent && !DOTween.IsTweening(IconTransform))
        {
            IconTransform.DOKill(true);

            IconTransform.DOPunchScale(Vector3.one * 0.8f, 1f, 5, 0.5f).SetDelay(delay);
        }
    }

    private string GetSpace()
    {
        switch (spacing)
        {
            case Spacing.Of:

                return "<size=" + spacingFontSize + ">of</size>";

            case Spacing.Slash:

                return "<size=" + spacingFontSize + ">/</size>";

            case Spacing.Space:

                return "<size=" + spacingFontSize + "> </size>";

            default:

                return string.Empty;
        }
    }

    private string GetValueText(int value)
    {
        // The n0 format adds group separators for the current culture and no decimals, e.g. 12345
        // becomes "12,345" in English cultures.
        return ApplicationUtil.ColoredString(color, string.Format("{0:n0}", value));
    }

    private string GetMaxValueText(int maxValue)
    {
        return ApplicationUtil.ColoredString(maxValueColor, maxValue.ToString());
    }
}

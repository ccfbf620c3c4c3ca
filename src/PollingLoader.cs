/*
 * Overrides the UIAnimation hooks so frames come from the sprite array and are shown through the
 * Image. Show activates the object before playing, and Hide stops before deactivating.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Malee.Hive.UI;

/// <summary>
/// A loading animation: its sprites played frame by frame into its Image.
/// </summary>
[RequireComponent(typeof(Image))]
public class PollingLoader : UIAnimation
{
    public Sprite[] frames = new Sprite[0];

    private Image image;

    public override int totalFrames
    {
        get { return frames.Length; }
    }

    protected override void Awake()
    {
        base.Awake();

        image = GetComponent<Image>();
    }

    public void Show()
    {
        gameObject.SetActive(true);

        Play();
    }

    public void Hide()
    {
        Stop();

        gameObject.SetActive(false);
    }

    protected override void RenderFrame(int frame)
    {
        // Frame numbers outside the array leave the current sprite in place.
        if (frame >= 0 && frame < frames.Length)
        {
            image.sprite = frames[frame];
        }
    }

    public override void SortFrames()
    {
        // Ordinal comparison sorts by character codes, so "load10" comes before "load2";
        // zero-padded names keep the intended order.
        Array.Sort(frames, (a, b) => string.CompareOrdinal(a.name, b.name));
    }
}

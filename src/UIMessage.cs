/*
 * Serializable data for MessagePopup.Show: text, an optional sprite and seconds before despawn.
 */
using UnityEngine;
using System;

[Serializable]
public class UIMessage
{
    public string name;
    public string text;
    public Sprite image;
    public float time;
}

using System;
using UnityEngine;

/// <summary>
/// An audio id of the AudioController, set in the inspector.
/// </summary>
[Serializable]
public class SoundClip
{
    public string id;

    public AudioObject Play()
    {
        return AudioController.Play(id);
    }

    /// <summary>
    /// Stops the sound, fading out over fade seconds (negative: the default fade).
    /// </summary>
    public void Stop(float fade)
    {
        AudioController.Stop(id, fade);
    }
}

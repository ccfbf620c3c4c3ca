/*
 * Load and Save only move the flags between Data and PlayerPrefs. UpdateSound is what applies them
 * to the AudioController, so it must run after a Load or a change for them to take effect.
 */
using UnityEngine;

/// <summary>
/// The player's settings: music and sound on or off, kept in PlayerPrefs.
/// </summary>
public static class Settings
{
    public class SettingsData
    {
        public bool musicOn = true;
        public bool soundOn = true;
    }

    public static SettingsData Data = new SettingsData();

    /// <summary>
    /// godMode is neither loaded nor saved.
    /// </summary>
    public static bool godMode = false;

    public static void Load ()
    {
        // A missing key reads as 1, so both are on for a new player.
        Data.musicOn = PlayerPrefs.GetInt("Settings_MusicOn", 1) == 1;
        Data.soundOn = PlayerPrefs.GetInt("Settings_SoundOn", 1) == 1;
    }

    public static void Save ()
    {
        PlayerPrefs.SetInt("Settings_MusicOn", Data.musicOn ? 1 : 0);
        PlayerPrefs.SetInt("Settings_SoundOn", Data.soundOn ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static void UpdateSound ()
    {
        AudioController.EnableMusic(Data.musicOn);
        AudioController.MuteSound(!Data.soundOn);
    }
}

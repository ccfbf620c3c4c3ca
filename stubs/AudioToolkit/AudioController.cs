// Stand-in for Audio Toolkit (AudioController, AudioObject): the audio device plays nothing. It keeps what was asked
// (the current music, music on/off, sound muted) and prints it ("[audio] ..."). There are no clips, so a sound or a
// music is played through (completelyPlayedDelegate) at the first frame after its delay; music asked while music is
// off is remembered and not played.
using System.Collections.Generic;
using UnityEngine;

public delegate void AudioObjectDelegate(AudioObject audioObject);

public class AudioObject
{
	internal float wait;
	internal readonly string audioID;

	internal AudioObject(string audioID, float delay) { this.audioID = audioID; wait = delay; }

	public float pitch = 1;
	public AudioObjectDelegate completelyPlayedDelegate;

	/// <summary>The pitch factor of a shift by semitones.</summary>
	public static float TransformPitch(float semitones) { return Mathf.Pow(2, semitones / 12f); }
}

public class AudioController : MonoBehaviour
{
	static AudioController instance;
	static readonly List<AudioObject> playing = new List<AudioObject>();
	static AudioObject music;
	static string musicName;

	static bool musicEnabled = true, soundMuted;

	public static bool DoesInstanceExist() { return instance != null; }

	public static AudioObject Play(string audioID, float volume = 1, float delay = 0, float startTime = 0)
	{
		Debug.Log("[audio] play " + audioID + (delay > 0 ? " after " + delay + " s" : "") + (soundMuted ? " (sound muted)" : ""));
		return Begin(audioID, delay);
	}

	public static AudioObject PlayMusic(string audioID, float volume = 1)
	{
		playing.Remove(music);
		music = null;
		musicName = audioID;
		Debug.Log("[audio] music " + audioID + (musicEnabled ? "" : " (music off)"));
		if (musicEnabled) music = Begin(audioID, 0);
		return music;
	}

	public static void Stop(string audioID, float fadeOut)
	{
		Debug.Log("[audio] stop " + audioID + (fadeOut != 0 ? " (fade out)" : ""));
		playing.RemoveAll(a => a.audioID == audioID);
	}

	public static void EnableMusic(bool enabled)
	{
		if (enabled == musicEnabled) return;
		musicEnabled = enabled;
		Debug.Log("[audio] music " + (enabled ? "on" : "off"));
		if (!enabled) { playing.Remove(music); music = null; }
		else if (musicName != null) PlayMusic(musicName);
	}

	public static void MuteSound(bool mute)
	{
		if (mute == soundMuted) return;
		soundMuted = mute;
		Debug.Log("[audio] sound " + (mute ? "muted" : "on"));
	}

	static AudioObject Begin(string audioID, float delay)
	{
		if (instance == null)
		{
			playing.Clear();
			var go = new GameObject("AudioController");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<AudioController>();
		}
		var audio = new AudioObject(audioID, delay);
		playing.Add(audio);
		return audio;
	}

	void Update()
	{
		var done = new List<AudioObject>();
		foreach (var a in playing) if ((a.wait -= Time.unscaledDeltaTime) < 0) done.Add(a);
		playing.RemoveAll(done.Contains);
		foreach (var a in done) a.completelyPlayedDelegate?.Invoke(a);
	}
}

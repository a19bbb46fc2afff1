using UnityEngine;
using UnityEngine.SocialPlatforms;

public class PPSound
{
	internal string id;
	internal PPSoundClip clip;
	internal int refCount;
	internal float volume = 1.0f;
}

public class PPAudioClipAlias:ScriptableObject
{
	public AudioClip Sound;

	[PPSoundAlias]
	public string SoundAlias;

	public bool IsEnabled = true;

	public float Volume = 1.0f;

	/// <summary>
	/// Plays the clip only when the alias is enabled and a clip is assigned.
	/// </summary>
	public void Play ()
	{
		if (!IsEnabled)
			return;
		var sound = GetSound ();
		if (sound != null)
			GlobalSingleton<PPSoundManager>.current.PlaySound (sound);
	}

	public PPSound RequestSound ()
	{
		return GlobalSingleton<PPSoundManager>.current.RequestSound (SoundAlias);
	}

	public AudioClip GetSound ()
	{
		if (!IsEnabled)
			return null;
		if (Sound != null)
			return Sound;
		return null;
	}
}

class PPSoundClip
{
	internal string path;
	internal AudioClip audio;
	internal int refCount;
	internal WWW loader;
}

using System.Collections.Generic;
using System.IO;
using UnityEngine;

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

/// <summary>
/// Plays clips on the AudioSource of its helper GameObject, and hands out counted sounds whose
/// clips are loaded from the streaming assets and shared per path.
/// </summary>
public class PPSoundManager : GlobalSingletonWithBehaviour<PPSoundManager, PPSoundManagerHelper>
{
	readonly Dictionary<string, PPSound> _sounds = new Dictionary<string, PPSound>();
	readonly Dictionary<string, PPSoundClip> _clips = new Dictionary<string, PPSoundClip>();
	AudioSource _source;

	protected override void DoAwake ()
	{
		_source = _helper.GetComponent<AudioSource>();
		if (_source == null)
			_source = _helper.gameObject.AddComponent<AudioSource>();
	}

	public void PlaySound (AudioClip clip)
	{
		_source.PlayOneShot(clip);
	}

	/// <summary>
	/// The id names a file under Application.streamingAssetsPath. Each call counts one more user
	/// of the sound.
	/// </summary>
	public PPSound RequestSound (string id)
	{
		PPSound sound;
		if (!_sounds.TryGetValue(id, out sound))
		{
			var path = Path.Combine(Application.streamingAssetsPath, id);
			PPSoundClip clip;
			if (!_clips.TryGetValue(path, out clip))
			{
				// On Android the streaming assets path is already an address (jar:file://...).
				var url = path.Contains("://") ? path : "file://" + path;
				clip = new PPSoundClip { path = path, loader = new WWW(url) };
				clip.audio = clip.loader.audioClip;
				_clips[path] = clip;
			}
			++clip.refCount;
			sound = new PPSound { id = id, clip = clip };
			_sounds[id] = sound;
		}
		++sound.refCount;
		return sound;
	}
}

public class PPSoundManagerHelper : GlobalSingletonHelper<PPSoundManager, PPSoundManagerHelper>
{
}

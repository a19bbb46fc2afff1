// Stand-in for the Unity engine: audio clips, an AudioSource that writes what it plays to the
// console (there is no sound device here), and WWW for file URLs.
using System;
using System.IO;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal byte[] data;
	}

	public class AudioSource : Behaviour
	{
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			Console.WriteLine("AudioSource " + name + " plays " + clip.name + " at volume " + volumeScale);
		}
	}

	/// <summary>
	/// Loads a file URL at once; any other URL fails, as there is no network here.
	/// </summary>
	public class WWW
	{
		public WWW(string url)
		{
			var path = url.StartsWith("file://") ? url.Substring("file://".Length) : null;
			if (path == null || !File.Exists(path))
			{
				error = "Couldn't open " + url;
				return;
			}
			audioClip = new AudioClip { name = Path.GetFileNameWithoutExtension(path), data = File.ReadAllBytes(path) };
		}

		public string error { get; private set; }

		public AudioClip audioClip { get; private set; }
	}
}

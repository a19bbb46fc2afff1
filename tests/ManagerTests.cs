/*
 * Tests for AutoReleaseManager, sound aliases and the game-centre manager, each stepped frame by
 * frame through Host.RunFrame.
 */
using System;
using System.IO;
using RalteNex;
using UnityEngine;
using Xunit;

public class ManagerTests : Scene
{
	class Counted : IRefCountObject
	{
		public int releases;

		public void Release()
		{
			releases++;
		}
	}

	[Fact]
	public void AutoReleaseManagerReleasesWhatWasRegisteredOneFrameLater()
	{
		var counted = new Counted();
		AutoReleaseManager.current.Register(counted);
		// Each registration is released once at the next frame, so two registrations give two
		// releases. Null is accepted and ignored, and nothing is released again at the following
		// frame.
		AutoReleaseManager.current.Register(counted);
		AutoReleaseManager.current.Register(null);
		Assert.Equal(0, counted.releases);
		Host.RunFrame();
		Assert.Equal(2, counted.releases);
		Host.RunFrame();
		Assert.Equal(2, counted.releases);
	}

	[Fact]
	public void SoundAliasesPlayAndRequestSoundsThroughTheSoundManager()
	{
		var alias = ScriptableObject.CreateInstance<PPAudioClipAlias>();
		alias.Sound = new AudioClip { name = "beep" };
		alias.SoundAlias = "click.wav";
		var output = Output(() => {
			alias.Play();
			// A disabled alias plays nothing, so only the first Play writes a line.
			alias.IsEnabled = false;
			alias.Play();
		});
		Assert.Equal("AudioSource PPSoundManager plays beep at volume 1" + Environment.NewLine, output);

		var sound = alias.RequestSound();
		// Repeated requests share one sound, counted twice. Its clip is counted once, loaded from
		// the streaming-assets path, and named without the extension.
		Assert.Same(sound, alias.RequestSound());
		Assert.Equal(2, sound.refCount);
		Assert.Equal(1, sound.clip.refCount);
		Assert.Equal("click", sound.clip.audio.name);
		Assert.Equal(Path.Combine(Application.streamingAssetsPath, "click.wav"), sound.clip.path);
	}

	[Fact]
	public void GameCenterStartRunsOnInitializedOnce()
	{
		var calls = 0;
		var gameCenter = RalteNex.GameCenter.GameCenterManager.current;
		// Calling Start again after the manager is initialized does not run the callback a second
		// time.
		gameCenter.onInitialized = () => calls++;
		Assert.Equal("PPGameCenterManager", gameCenter.gameObject.name);
		Host.RunFrame();
		Assert.True(gameCenter.isInitialized);
		gameCenter.Start();
		Assert.Equal(1, calls);
	}
}

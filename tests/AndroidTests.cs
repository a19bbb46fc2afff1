/*
 * Drives the Android plugin managers through their C# calls and checks what reached the Java-side
 * classes, by reading those classes' static fields or the console text printed during a call.
 * Results that the managers hand over later, such as downloader states and the licence answer,
 * arrive only when Host.RunFrame runs a frame, so those tests run frames themselves. The Java-side
 * classes keep static state that outlives each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.belsafen.tech.googleplay;
using com.flurry.android;
using RalteNex;
using RalteNex.Flurry;
using RalteNex.GooglePlay;
using RalteNex.Parse;
using UnityEngine;
using Xunit;

public class AndroidTests : Scene
{
	[Fact]
	public void PlatformUtilitiesReachTheJavaUtilities()
	{
		var output = Output(() => {
			Assert.True(PlatformUtilities.OpenUrl("https://example.org/page"));
			// A string without a scheme is expected to be refused rather than opened.
			Assert.False(PlatformUtilities.OpenUrl("page"));
			PlatformUtilities.Share("shot.png", "Look");
		});
		Assert.Contains("Opened https://example.org/page", output);
		Assert.Contains("Shared shot.png: Look", output);
		Assert.Equal(System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(), PlatformUtilities.GetVersion());
		Assert.EndsWith(Path.DirectorySeparatorChar.ToString(), PlatformUtilities.saveDataDirectory);
		Assert.True(Directory.Exists(PlatformUtilities.saveDataDirectory));
		// 86400 seconds is exactly one day after the reference instant; the next line passes the
		// same instant as local time and expects the same count, so the DateTime's kind must not
		// change the result.
		Assert.Equal(86400.0, PlatformUtilities.GetIntervalSinceReferenceDate(new DateTime(2001, 1, 2, 0, 0, 0, DateTimeKind.Utc)));
		Assert.Equal(86400.0, PlatformUtilities.GetIntervalSinceReferenceDate(new DateTime(2001, 1, 2, 0, 0, 0, DateTimeKind.Utc).ToLocalTime()));
	}

	[Fact]
	public void CallbacksAreExtractedOnce()
	{
		Action<bool> callback = b => { };
		UnityPluginManager.StoreCallback("id", callback);
		// A null id is taken without error but, as the last assertion shows, is never extracted
		// again.
		UnityPluginManager.StoreCallback<Action<bool>>(null, callback);
		Assert.Same(callback, UnityPluginManager.ExtractCallback<Action<bool>>("id"));
		// Extraction removes the entry, so a second extraction of the same id gives null.
		Assert.Null(UnityPluginManager.ExtractCallback<Action<bool>>("id"));
		Assert.Null(UnityPluginManager.ExtractCallback<Action<bool>>(null));
	}

	[Fact]
	public void FlurrySessionsAndEventsReachTheAgent()
	{
		var flurry = FlurryManager.current;
		// Before Initialize, StartSession is expected not to reach the agent.
		flurry.StartSession();
		Assert.False(FlurryAgent.sessionStarted);
		flurry.Initialize("key", false);
		flurry.StartSession();
		Assert.Equal("key", FlurryAgent.apiKey);
		Assert.True(FlurryAgent.sessionStarted);

		// The agent's event list is static and shared by all tests, so it is emptied before
		// counting.
		FlurryAgent.events.Clear();
		flurry.LogEvent("plain");
		// An odd argument count leaves the last key without a value; the expected parameters below
		// show it is dropped.
		flurry.LogEvent("pairs", "level", "3", "dangling");
		flurry.LogEvent("map", new Dictionary<string, string> { { "score", "10" } });
		Assert.Equal(new[] { "plain", "pairs", "map" }, FlurryAgent.events.ConvertAll(e => e.Key));
		Assert.Empty(FlurryAgent.events[0].Value);
		Assert.Equal(new Dictionary<object, object> { { "level", "3" } }, FlurryAgent.events[1].Value);
		Assert.Equal(new Dictionary<object, object> { { "score", "10" } }, FlurryAgent.events[2].Value);

		flurry.StopSession();
		Assert.False(FlurryAgent.sessionStarted);
	}

	[Fact]
	public void ParseIsActivatedWithTheKeys()
	{
		ParseManager.current.Activate("app", "client");
		Assert.Equal("app", com.belsafen.tech.parse.Parse.applicationId);
		Assert.Equal("client", com.belsafen.tech.parse.Parse.clientKey);
	}

	[Fact]
	public void ObbDownloaderReportsStatesAndProgressOnLaterFrames()
	{
		var downloader = GooglePlayObbDownloader.current;
		var states = new List<GooglePlayObbDownloaderState>();
		var progress = new List<GooglePlayObbDownloaderProgressEventArgs>();
		downloader.StateChanged += (s, e) => states.Add(e.state);
		downloader.Progress += (s, e) => progress.Add(e);
		Assert.False(downloader.Check());

		downloader.Download();
		Assert.Empty(states);
		// Download reports nothing by itself; all three states and four progress reports arrive
		// during the next frame.
		Host.RunFrame();
		Assert.True(downloader.Check());
		Assert.Equal(new[] { GooglePlayObbDownloaderState.Connecting, GooglePlayObbDownloaderState.Downloading, GooglePlayObbDownloaderState.Completed }, states);
		Assert.Equal(4, progress.Count);
		Assert.Equal(4096L, progress[3].overallTotal);
		Assert.Equal(4096L, progress[3].overallProgress);
		// The first of the four reports is at 1024 of 4096 bytes, the last at 4096 with zero time
		// remaining.
		Assert.Equal(1024L, progress[0].overallProgress);
		Assert.Equal(TimeSpan.Zero, progress[3].timeRemaining);

		// While the host is paused, a restart plus a frame adds no state; after resuming, a new
		// Download completes on the next frame as the fourth state.
		Host.Pause(true);
		downloader.Restart();
		Host.RunFrame();
		Assert.Equal(3, states.Count);
		Host.Pause(false);
		downloader.Download();
		Host.RunFrame();
		Assert.Equal(GooglePlayObbDownloaderState.Completed, states[3]);
	}

	[Fact]
	public void LicenceChecksAreRefused()
	{
		var licensing = GooglePlayLicensingManager.current;
		licensing.Configure("public key", new byte[] { 1, 2 });
		Assert.Equal("public key", GooglePlayLicensing.BASE64_PUBLIC_KEY);
		// Licensed at first; once a genuine check is available and says the build is not genuine,
		// isLicensed is false.
		Assert.True(licensing.isLicensed);
		Application.genuineCheckAvailable = true;
		Application.genuine = false;
		Assert.False(licensing.isLicensed);
		Application.genuine = true;

		bool? answer = null;
		licensing.CheckLicense(licensed => answer = licensed);
		// The answer comes on a frame, not during the call, and it is a refusal that also turns
		// isLicensed false.
		Assert.Null(answer);
		Host.RunFrame();
		Assert.False(answer);
		Assert.False(licensing.isLicensed);
	}

	[Fact]
	public void AdsKeepTheirStateOnTheJavaSide()
	{
		var ads = GooglePlayAdsManager.current;
		ads.Configure("unit");
		ads.AddTestDevice("device");
		Assert.Equal("unit", GooglePlayAds.AD_UNIT_ID);
		Assert.Contains("device", GooglePlayAds.testDevices);

		ads.PreloadInterstitial();
		Assert.True(ads.isInterstitialLoaded);
		ads.ShowInterstitial(true);
		// Showing the preloaded interstitial uses it up.
		Assert.False(ads.isInterstitialLoaded);

		ads.CreateAd("banner", true);
		ads.ShowAd();
		Assert.True(GooglePlayAds.bannerVisible);
		ads.HideAd();
		Assert.False(GooglePlayAds.bannerVisible);
		ads.ShowAd();
		// DestroyAd both hides the visible banner and clears its unit id.
		ads.DestroyAd();
		Assert.False(GooglePlayAds.bannerVisible);
		Assert.Null(GooglePlayAds.bannerUnitId);
	}
}

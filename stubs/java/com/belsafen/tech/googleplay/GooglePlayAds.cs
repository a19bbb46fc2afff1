// Stand-in for the game's Java ads class. The ad service is not rebuilt: the ads' state is kept
// and what would be shown is written to the console.
using System;
using System.Collections.Generic;

namespace com.belsafen.tech.googleplay
{
	public static class GooglePlayAds
	{
		public static string AD_UNIT_ID;

		public static readonly List<string> testDevices = new List<string>();
		public static bool interstitialLoaded, interstitialShown, bannerVisible;
		public static string bannerUnitId;
		public static bool bannerAtBottom;

		public static void addTestDevice(string deviceId)
		{
			testDevices.Add(deviceId);
		}

		public static void preloadInterstitial()
		{
			interstitialLoaded = AD_UNIT_ID != null;
		}

		public static bool isInterstitialLoaded()
		{
			return interstitialLoaded;
		}

		/// <summary>
		/// Shows a loaded interstitial, which is then used up; with onlyOnce, not after one was shown.
		/// </summary>
		public static void showInterstitial(bool onlyOnce)
		{
			if (!interstitialLoaded || (onlyOnce && interstitialShown))
				return;
			interstitialLoaded = false;
			interstitialShown = true;
			Console.WriteLine("Ads: interstitial " + AD_UNIT_ID + " shown");
		}

		public static void createAd(string adUnitId, bool bottom)
		{
			bannerUnitId = adUnitId;
			bannerAtBottom = bottom;
			bannerVisible = false;
		}

		public static void showAd()
		{
			if (bannerUnitId == null)
				return;
			bannerVisible = true;
			Console.WriteLine("Ads: banner " + bannerUnitId + " shown at the " + (bannerAtBottom ? "bottom" : "top"));
		}

		public static void hideAd()
		{
			bannerVisible = false;
		}

		public static void destroyAd()
		{
			bannerUnitId = null;
			bannerVisible = false;
		}
	}
}

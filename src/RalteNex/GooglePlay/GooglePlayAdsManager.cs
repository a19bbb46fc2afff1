/*
 * Singleton that forwards ad requests to static methods of a Java plugin class. The class handle
 * is created in DoAwake and disposed in DoDestroy, so a call made outside that window uses a null
 * handle and throws.
 */
using UnityEngine;

namespace RalteNex.GooglePlay
{
	public sealed class GooglePlayAdsManager : Singleton<GooglePlayAdsManager>
	{
		#region Fields

		AndroidJavaClass _plugin;

		#endregion

		#region Constructors

		public GooglePlayAdsManager() {}

		#endregion

		#region Properties

		/// <summary>
		/// Queries the Java side on every read; nothing is cached here.
		/// </summary>
		public bool isInterstitialLoaded { get { return _plugin.CallStatic<bool>("isInterstitialLoaded"); } }

		#endregion

		#region Methods

		protected override void DoAwake()
		{
			_plugin = new AndroidJavaClass("com.belsafen.tech.googleplay.GooglePlayAds");
		}

		protected override void DoDestroy()
		{
			_plugin.Dispose();
			_plugin = null;
		}

		protected override string ResolveGameObjectName()
		{
			return "PPGooglePlayAdsManager";
		}

		public void Configure(string adUnitId)
		{
			// Writes the plugin's static AD_UNIT_ID field instead of calling a method.
			_plugin.SetStatic("AD_UNIT_ID", adUnitId);
		}

		public void AddTestDevice(string deviceId)
		{
			_plugin.CallStatic("addTestDevice", deviceId);
		}

		public void PreloadInterstitial()
		{
			_plugin.CallStatic("preloadInterstitial");
		}

		public void ShowInterstitial(bool onlyOnce)
		{
			_plugin.CallStatic("showInterstitial", onlyOnce);
		}
		
		public void CreateAd(string adUnitId, bool bottom)
		{
			_plugin.CallStatic("createAd", adUnitId, bottom);
		}
		
		public void ShowAd()
		{
			_plugin.CallStatic("showAd");
		}
		
		public void HideAd()
		{
			_plugin.CallStatic("hideAd");
		}
		
		public void DestroyAd()
		{
			_plugin.CallStatic("destroyAd");
		}
		
		#endregion
	}
}

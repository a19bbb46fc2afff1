/*
 * Wraps a Java licensing plugin. CheckLicense starts a check and stores the callback under the id
 * the plugin returns. The callback method later retrieves it by that id, reads the result, and
 * updates the cached verdict that isLicensed reports.
 */
using System;
using UnityEngine;

namespace RalteNex.GooglePlay
{
	public sealed class GooglePlayLicensingManager : GlobalSingletonBehaviour<GooglePlayLicensingManager>
	{
		#region Fields

		AndroidJavaClass _plugin;
		bool _lastLicenseCheck = true;

		#endregion

		#region Constructors

		public GooglePlayLicensingManager() {}

		#endregion

		#region Properties

		public bool isLicensed { get {
			// A build that fails Unity's genuine check reads as unlicensed; otherwise the cached
			// result, which starts as true, is returned.
			if (!Application.genuineCheckAvailable || Application.genuine)
				return _lastLicenseCheck;
			return false;		
		} }

		#endregion

		#region Methods

		protected override void DoAwake()
		{
			_plugin = new AndroidJavaClass("com.belsafen.tech.googleplay.GooglePlayLicensing");
		}

		protected override void DoDestroy()
		{
			_plugin.Dispose();
			_plugin = null;
		}

		protected override string ResolveGameObjectName()
		{
			return "PPGooglePlayLicensingManager";
		}

		public void Configure(string base64Lvl, byte[] salt)
		{
			_plugin.SetStatic("BASE64_PUBLIC_KEY", base64Lvl);
			_plugin.SetStatic("SALT", salt);
		}

		public void CheckLicense(Action<bool> callback)
		{
			UnityPluginManager.StoreCallback(
				_plugin.CallStatic<string>("checkLicense"),
				callback);
		}

		void _PPGooglePlay_Callback_LicensingCheck(string notificationId)
		{
			var callback = UnityPluginManager.ExtractCallback<Action<bool>>(notificationId);

			using (var data = _plugin.CallStatic<AndroidJavaObject>("getCheckLicenseResult", notificationId))
			{
				var license = data.Get<int>("status");
				// Status 0 keeps the previous verdict, a positive status means licensed, and a
				// negative one such as -1 sets false; the callback gets the cached value in every
				// case.
				if (license != 0)
				{
					_lastLicenseCheck = license > 0;
				}

				if (callback != null)
					callback(_lastLicenseCheck);
			}
		}
		
		#endregion
	}
}

// Stand-in for the game's Java licensing class. The licence server is not rebuilt: this stand-in
// always refuses. Every check's result is negative (not licensed), and no setting changes that.
using System.Collections.Generic;
using com.unity3d.player;

namespace com.belsafen.tech.googleplay
{
	public static class GooglePlayLicensing
	{
		const int NotLicensed = -1;

		public static string BASE64_PUBLIC_KEY;
		public static byte[] SALT;

		static readonly Dictionary<string, CheckLicenseResult> results = new Dictionary<string, CheckLicenseResult>();
		static int lastId;

		/// <summary>
		/// Returns the check's id; the result is sent to the licensing manager's GameObject.
		/// </summary>
		public static string checkLicense()
		{
			var id = "license" + (++lastId);
			results[id] = new CheckLicenseResult { status = NotLicensed };
			UnityPlayer.UnitySendMessage("PPGooglePlayLicensingManager", "_PPGooglePlay_Callback_LicensingCheck", id);
			return id;
		}

		public static CheckLicenseResult getCheckLicenseResult(string id)
		{
			CheckLicenseResult result;
			if (results.TryGetValue(id, out result))
				results.Remove(id);
			return result;
		}
	}

	public class CheckLicenseResult
	{
		public int status;
	}
}

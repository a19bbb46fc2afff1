/*
 * Calls a few Android helper methods, each through a Java class reference disposed after the call,
 * and provides a cached save-data directory and a seconds-since-reference-date conversion.
 */
using System;
using System.IO;
using UnityEngine;

namespace RalteNex
{
	public static class PlatformUtilities
	{
		private static string _saveDataDir;

		public static string saveDataDirectory {
			// Built once on first read; it ends with a directory separator and is created if
			// absent.
			get { return _saveDataDir ?? (_saveDataDir = GetSaveDataDirectory ()); }
		}

		public static bool OpenUrl (string url)
		{
			using (var androidClass = new AndroidJavaClass ("com.belsafen.tech.util.Utilities")) {
				return androidClass.CallStatic<bool> ("openUrl", url);
			}
		}

		public static string GetVersion ()
		{
			using (var androidClass = new AndroidJavaClass ("com.belsafen.tech.util.Utilities")) {
				// A null version string becomes empty.
				return androidClass.CallStatic <string> ("getVersionString") ?? string.Empty;
			}
		}

		public static void Share (string imagePath, string message)
		{
			using (var androidClass = new AndroidJavaClass ("com.belsafen.tech.util.Utilities")) {
				androidClass.CallStatic ("share", imagePath, message);
			}
		}

		public static double GetIntervalSinceReferenceDate (DateTime dateTime)
		{
			// Local and Unspecified kinds are converted to UTC first; times before the reference
			// moment give negative seconds.
			if (dateTime.Kind != DateTimeKind.Utc)
				dateTime = dateTime.ToUniversalTime ();
			return (dateTime - new DateTime (2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		static string GetSaveDataDirectory ()
		{
			var path = Application.persistentDataPath;

			if (path [path.Length - 1] != Path.DirectorySeparatorChar)
				path += Path.DirectorySeparatorChar;

			if (!Directory.Exists (path))
				Directory.CreateDirectory (path);

			return path;
		}
	}
}

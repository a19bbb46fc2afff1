// Stand-in for the game's Java utilities class: opening a URL and sharing write what the phone
// would show to the console.
using System;
using System.Reflection;

namespace com.belsafen.tech.util
{
	public static class Utilities
	{
		public static bool openUrl(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
				return false;
			Console.WriteLine("Opened " + uri.AbsoluteUri);
			return true;
		}

		/// <summary>
		/// The running program's version.
		/// </summary>
		public static string getVersionString()
		{
			var program = Assembly.GetEntryAssembly();
			return program == null ? null : program.GetName().Version.ToString();
		}

		public static void share(string imagePath, string message)
		{
			Console.WriteLine("Shared " + imagePath + ": " + message);
		}
	}
}

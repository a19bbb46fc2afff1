/*
 * Global singleton whose Activate passes an application id and client key to the Java Parse
 * plugin's static initialize method and then disposes the class handle.
 */
using UnityEngine;

namespace RalteNex.Parse
{
	public class ParseManager : GlobalSingleton<ParseManager>
	{
		#region Constructors

		public ParseManager() {}

		#endregion

		#region Methods

		public void Activate(string applicationId, string clientKey)
		{
			using (var plugin = new AndroidJavaClass("com.belsafen.tech.parse.Parse"))
			{
				plugin.CallStatic("initialize", applicationId, clientKey);
			}
		}

		#endregion
	}
}

/*
 * Facebook manager singleton whose Configure and LogAchievement calls return without doing any
 * work.
 */
using LitJson;
using UnityEngine;

namespace RalteNex.Facebook
{
	public sealed class FacebookManager : GlobalSingletonBehaviour<FacebookManager>
	{
		#region Fields

		bool _started;
		bool _configured;

		#endregion

		#region Constructors

		public FacebookManager() {}

		#endregion
		#region Methods

		public void Configure(string appId)
		{
		}

		public void LogAchievement(string description)
		{
		}

		#endregion
	}
}

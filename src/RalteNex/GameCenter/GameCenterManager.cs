/*
 * Game Center manager singleton that always reports itself authenticated and marks itself
 * initialized when Start is called. Its score, achievement, authentication and settings calls do
 * no work, and CheckSettings returns false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex.GameCenter
{
	public class GameCenterManager : GlobalSingletonBehaviour<GameCenterManager>
	{
		#region Fields

		bool _isInitialized;
		Queue<Report> _reports;

		#endregion

		#region Constructors

		#endregion

		#region Properties

		public static bool isAuthenticated { get { return true; } }

		public bool isInitialized { get { return _isInitialized; } }
		
		#endregion

		#region Methods

		protected override void DoAwake()
		{
		}

		public void Start()
		{
			_isInitialized = true;
			// The callback fires once and is then cleared, so a handler assigned after Start has
			// run is not invoked unless Start is called again.
			if (onInitialized != null)
			{
				onInitialized();
				onInitialized = null;
			}
		}

		public System.Action onInitialized;
		
		public void ReportScore(string leaderboard, long value)
		{
		}
		
		public void ReportAchievement(string achievment, float progress, bool hidden)
		{
		}

		public void RequestAchievements(GameCenterRequestAchievementsCallback callback)
		{
		}

		public bool CheckSettings()
		{
			return false;
		}
		
		public void ShowSettings()
		{
		}

		protected override string ResolveGameObjectName()
		{
			return "PPGameCenterManager";
		}

		void Authenticate(bool silent)
		{
		}

		#endregion

		#region Nested Types

		struct Report
		{
			public int Type;
			public string Id;
			public long Value;
			public float Value2;
		}

		#endregion
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace RalteNex.Flurry
{
	public sealed class FlurryManager
	{
		#region Fields - Static

		static FlurryManager _current;
		
		#endregion
		
		#region Fields
		
		bool _started;
		string _appId;
		AndroidJavaClass _plugin;

		#endregion
		
		#region Constructors
		
		FlurryManager()
		{
#if UNITY_ANDROID
			_plugin = new AndroidJavaClass("com.flurry.android.FlurryAgent");
#endif
		}
		
		#endregion
		
		#region Properties
		
		public static FlurryManager current { get { return _current ?? (_current = new FlurryManager()); } }
		
		#endregion
		
		#region Methods
		
		public void Initialize(string appId, bool enableCrashAnalytics)
		{
			if (string.IsNullOrEmpty(appId))
				return;
			
			_appId = appId;
#if UNITY_ANDROID
			using (var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (var activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					_plugin.CallStatic("init", activity, appId);
				}
			}
#endif
		}
		
		public void StartSession()
		{
			if (string.IsNullOrEmpty(_appId))
				return;
			if (_started)
				return;
			
			_started = true;
#if UNITY_ANDROID
			using (var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (var activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					_plugin.CallStatic("onStartSession", activity);
				}
			}
#endif
		}
		
		public void StopSession()
		{
			if (!_started)
				return;
			
			_started = false;
#if UNITY_ANDROID
			using (var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (var activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					_plugin.CallStatic("onEndSession", activity);
				}
			}
#endif
		}
		
		public void LogEvent(string eventName, Dictionary<string, string> parameters)
		{
			if (parameters == null || parameters.Count == 0)
			{
#if UNITY_ANDROID
				using (var ret = _plugin.CallStatic<AndroidJavaObject>("logEvent", eventName))
				{
				}
#endif
				return;
			}
			
#if UNITY_ANDROID
			var map = NativeDictionary.Create(parameters.Count);
			foreach (var pair in parameters)
			{
				NativeDictionary.AddString(map, pair.Key, pair.Value);
			}
			using (var ret = _plugin.CallStatic<AndroidJavaObject>("logEvent", eventName, map))
			{
			}
			NativeDictionary.Free(map);
#endif
		}
		
		public void LogEvent(string eventName, params string[] parameters)
		{
			int len;
			if (parameters == null || (len = parameters.Length/2) == 0)
			{
#if UNITY_ANDROID
				using (var ret = _plugin.CallStatic<AndroidJavaObject>("logEvent", eventName))
				{
				}
#endif
				return;
			}
			
#if UNITY_ANDROID
			var map = NativeDictionary.Create(len);
			len *= 2;
			for (var i = 0; i < len; i += 2)
			{
				NativeDictionary.AddString(map, parameters[i], parameters[i+1]);
			}
			using (var ret = _plugin.CallStatic<AndroidJavaObject>("logEvent", eventName, map))
			{
			}
			NativeDictionary.Free(map);
#endif
		}

		#endregion
	}
}

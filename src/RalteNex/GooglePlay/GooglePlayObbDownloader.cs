/*
 * Auto-created component wrapping one Java OBB downloader object. Check, Download and Restart call
 * straight into it, and app pause and resume disconnect and reconnect it. Two callback methods
 * take string payloads and turn them into the StateChanged and Progress events. DoDestroy disposes
 * the Java object and drops all handlers.
 */
using System;
using UnityEngine;

namespace RalteNex.GooglePlay
{
	public class GooglePlayObbDownloader : AutoSingletonBehaviour<GooglePlayObbDownloader>
	{
		#region Events

		public event EventHandler<GooglePlayObbDownloaderStateChangedEventArgs> StateChanged;

		public event EventHandler<GooglePlayObbDownloaderProgressEventArgs> Progress;

		#endregion

		#region Fields

		AndroidJavaObject _downloader;

		#endregion

		#region Constructors

		public GooglePlayObbDownloader() {}

		#endregion

		#region Methods

		protected override void DoAwake()
		{
			_downloader = new AndroidJavaObject("com.belsafen.tech.googleplay.ObbDownloader");
		}

		protected override void DoDestroy()
		{
			if (_downloader != null)
			{
				_downloader.Dispose();
				_downloader = null;
			}
			
			// Clearing the events drops the manager's references to subscribers.
			StateChanged = null;
			Progress = null;
		}

		public bool Check()
		{
			return _downloader.Call<bool>("check");
		}

		public void Download()
		{
			_downloader.Call("download");
		}

		public void Restart()
		{
			_downloader.Call("restart");
		}

		protected override string ResolveGameObjectName()
		{
			return "PPGooglePlayObbDownloader";
		}

		void OnApplicationPause(bool pause)
		{
			// Unity passes true when the app pauses and false when it resumes.
			_downloader.Call(pause ? "disconnect" : "connect");
		}

		void _PPGooglePlay_Callback_DownloadStateChanged(string newState)
		{
			if (StateChanged != null)
				StateChanged(this, new GooglePlayObbDownloaderStateChangedEventArgs(
					(GooglePlayObbDownloaderState)int.Parse(newState)));
		}

		void _PPGooglePlay_Callback_DownloadProgress(string notificationId)
		{
			// The Java object is disposed when this block ends; the event args copy every field in
			// their constructor, so handlers keep valid values.
			using (var data = UnityPluginManager.Android.RecoverData(notificationId))
			{
				if (Progress != null)
					Progress(this, new GooglePlayObbDownloaderProgressEventArgs(data));
			}
		}

		#endregion
	}

	public class GooglePlayObbDownloaderStateChangedEventArgs : EventArgs
	{
		public GooglePlayObbDownloaderStateChangedEventArgs(GooglePlayObbDownloaderState state)
		{
			this.state = state;
		}

		public GooglePlayObbDownloaderState state { get; private set; }
	}

	public class GooglePlayObbDownloaderProgressEventArgs : EventArgs
	{
		public GooglePlayObbDownloaderProgressEventArgs(AndroidJavaObject data)
		{
			overallTotal = data.Get<long>("mOverallTotal");
			overallProgress = data.Get<long>("mOverallProgress");
			// The value is read as milliseconds, so 90000 becomes 1 minute 30 seconds.
			timeRemaining = TimeSpan.FromMilliseconds(data.Get<long>("mTimeRemaining"));
			currentSpeed = data.Get<float>("mCurrentSpeed");
		}

		public long overallTotal { get; private set; }

		public long overallProgress { get; private set; }

		public TimeSpan timeRemaining { get; private set; }

		public float currentSpeed { get; private set; }
	}
}

// Stand-in for the game's Java expansion file (OBB) downloader. The download server is not
// rebuilt: download writes the expansion file in place under Application.persistentDataPath and
// reports the states, with the downloader library's numbers, and the progress of that writing to
// the downloader's GameObject.
using System.Diagnostics;
using System.IO;
using com.belsafen.tech.core;
using com.unity3d.player;
using UnityEngine;

namespace com.belsafen.tech.googleplay
{
	public class ObbDownloader
	{
		const string Receiver = "PPGooglePlayObbDownloader";
		const int StateConnecting = 3, StateDownloading = 4, StateCompleted = 5;
		const int FileSize = 4096, ChunkSize = 1024;

		bool connected = true;

		static string path { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "main.obb"); } }

		public bool check()
		{
			return File.Exists(path);
		}

		public void download()
		{
			if (check())
			{
				ReportState(StateCompleted);
				return;
			}
			ReportState(StateConnecting);
			ReportState(StateDownloading);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var watch = Stopwatch.StartNew();
			using (var file = File.Create(path + ".part"))
			{
				for (long written = ChunkSize; written <= FileSize; written += ChunkSize)
				{
					file.Write(new byte[ChunkSize], 0, ChunkSize);
					float speed = written / 1024f / (float)System.Math.Max(watch.Elapsed.TotalSeconds, 1e-3);
					ReportProgress(new DownloadProgressInfo
					{
						mOverallTotal = FileSize,
						mOverallProgress = written,
						mTimeRemaining = (long)((FileSize - written) / 1024f / speed * 1000f),
						mCurrentSpeed = speed
					});
				}
			}
			File.Move(path + ".part", path);
			ReportState(StateCompleted);
		}

		public void restart()
		{
			File.Delete(path);
			download();
		}

		public void connect()
		{
			connected = true;
		}

		/// <summary>
		/// While disconnected the download goes on, but nothing is reported.
		/// </summary>
		public void disconnect()
		{
			connected = false;
		}

		void ReportState(int state)
		{
			if (connected)
				UnityPlayer.UnitySendMessage(Receiver, "_PPGooglePlay_Callback_DownloadStateChanged", state.ToString());
		}

		void ReportProgress(DownloadProgressInfo progress)
		{
			if (connected)
				UnityPlayer.UnitySendMessage(Receiver, "_PPGooglePlay_Callback_DownloadProgress", UnityCallbackManager.getInstance().storeData(progress));
		}
	}

	/// <summary>
	/// Progress record, fields named as the downloader library names them (time in milliseconds,
	/// speed in KB/s).
	/// </summary>
	public class DownloadProgressInfo
	{
		public long mOverallTotal, mOverallProgress, mTimeRemaining;
		public float mCurrentSpeed;
	}
}

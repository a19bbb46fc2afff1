// Stand-in for the Java class com.unity3d.player.UnityPlayer: the activity, and the messages that
// Java sends to GameObjects, which the engine stand-in delivers at the start of the next frame.
using UnityEngine;

namespace com.unity3d.player
{
	public static class UnityPlayer
	{
		public static readonly object currentActivity = new object();

		public static void UnitySendMessage(string gameObject, string methodName, string message)
		{
			Host.QueueMessage(gameObject, methodName, message);
		}
	}
}

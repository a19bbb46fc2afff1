/*
 * Notification manager singleton with a fixed ResolveGameObjectName; its register, schedule and
 * cancel calls return without doing any work.
 */
using UnityEngine;

namespace RalteNex.Notifications
{
	public sealed class NotificationManager : GlobalSingletonBehaviour<NotificationManager>
	{
		#region Constructors

		public NotificationManager() {}

		#endregion

		#region Methods

		protected override string ResolveGameObjectName()
		{
			return "PPNotificationManager";
		}

		public void Register(NotificationType types, bool remote)
		{
		}

		public void ScheduleLocalNotification(System.DateTime dateTime, string message)
		{
		}

		public void CancelAllLocalNotifications()
		{
		}
		#endregion
	}
}

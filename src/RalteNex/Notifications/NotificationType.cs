namespace RalteNex.Notifications
{
	/// <summary>
	/// What a notification may do.
	/// </summary>
	[System.Flags]
	public enum NotificationType
	{
		None = 0,
		Badge = 1,
		Sound = 2,
		Alert = 4
	}
}

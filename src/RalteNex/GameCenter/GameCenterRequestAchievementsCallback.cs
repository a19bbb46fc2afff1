namespace RalteNex.GameCenter
{
	/// <summary>
	/// Receives the achievements' ids and progress.
	/// </summary>
	public delegate void GameCenterRequestAchievementsCallback (string[] achievements, float[] progress);
}

using UnityEngine;

public static class PPUtilities
{
	/// <summary>
	/// Product of two 0-1 factors, kept in 0-1.
	/// </summary>
	public static float Mul01 (float a, float b)
	{
		return Mathf.Clamp01(a * b);
	}

	/// <summary>
	/// Rounds to the nearest integer, with t kept in 0-1: an alpha of 128 read as 128/255 comes
	/// back as 128.
	/// </summary>
	public static int LerpIntStrict (int from, int to, float t)
	{
		return from + Mathf.RoundToInt((to - from) * Mathf.Clamp01(t));
	}
}

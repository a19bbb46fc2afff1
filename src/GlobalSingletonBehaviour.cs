using UnityEngine;

/// <summary>
/// An AutoSingletonBehaviour whose GameObject is kept across scene loads, like the helper of a
/// GlobalSingletonWithBehaviour.
/// </summary>
public class GlobalSingletonBehaviour<T> : AutoSingletonBehaviour<T> where T : GlobalSingletonBehaviour<T>
{
	#region Methods
	
	/// <summary>
	/// Kept here rather than in DoAwake, which the subclasses override without calling the base.
	/// </summary>
	protected void OnEnable()
	{
		DontDestroyOnLoad(gameObject);
	}

	#endregion
}

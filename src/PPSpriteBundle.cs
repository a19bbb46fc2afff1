using RalteNex;
using UnityEngine;

/// <summary>
/// Named sprite animations.
/// </summary>
public class PPSpriteBundle : ScriptableObject
{
	public PPSpriteAnimation[] animations;

	public bool FindAnimation (string name, out PPSpriteAnimation animation)
	{
		if (animations != null)
		{
			for (int i = 0; i < animations.Length; ++i)
			{
				if (animations[i].name == name)
				{
					animation = animations[i];
					return true;
				}
			}
		}
		animation = null;
		return false;
	}

	/// <summary>
	/// Acquires the animation's atlas material now and leaves its release to AutoReleaseManager's
	/// next Update, which may come later in this same frame.
	/// </summary>
	public void PreloadAnimation (string name)
	{
		PPSpriteAnimation animation;
		if (FindAnimation(name, out animation))
			AutoReleaseManager.current.Register(animation.atlas.AcquireMaterial());
	}
}

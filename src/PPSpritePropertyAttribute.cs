using UnityEngine;

/// <summary>
/// Marks a field that names a sprite; the path names the field holding the sprite bundle.
/// </summary>
public class PPSpritePropertyAttribute : PropertyAttribute
{
	public readonly string bundlePath;

	public PPSpritePropertyAttribute (string bundlePath)
	{
		this.bundlePath = bundlePath;
	}
}

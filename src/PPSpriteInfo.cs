using UnityEngine;

/// <summary>
/// One sprite of an atlas: its rect in sprite units and its part of the texture.
/// </summary>
[System.Serializable]
public class PPSpriteInfo
{
	public Rect spriteArea;
	public Rect uvArea;
}

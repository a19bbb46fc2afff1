/// <summary>
/// Frames startIndex to startIndex + frameCount - 1 of an atlas.
/// </summary>
[System.Serializable]
public class PPSpriteAnimation
{
	public string name;
	public PPSpriteAtlas atlas;
	public int startIndex;
	public int frameCount;
}

/// <summary>
/// A texture bundle cut into sprites.
/// </summary>
public class PPSpriteAtlas : PPTextureBundle
{
	public PPSpriteInfo[] sprites;
}

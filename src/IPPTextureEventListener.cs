using UnityEngine;

/// <summary>
/// A part that rebuilds its quad when the texture behind its material changes.
/// </summary>
public interface IPPTextureEventListener
{
	void TextureUpdated (object handle, Texture texture);
}

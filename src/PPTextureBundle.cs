using UnityEngine;

/// <summary>
/// A texture whose users share one material.
/// </summary>
public class PPTextureBundle : ScriptableObject
{
	public Texture texture;

	[System.NonSerialized]
	PPMaterial _material;

	/// <summary>
	/// The shared material, retained for the caller, who releases it.
	/// </summary>
	public PPMaterial AcquireMaterial ()
	{
		if (_material == null || _material.refCount <= 0)
		{
			var material = new Material(PPGraphicsCore.current.configuration.GetDefaultMaterial());
			material.hideFlags = HideFlags.HideAndDontSave;
			material.mainTexture = texture;
			_material = new PPMaterial(material);
		}
		_material.Retain();
		return _material;
	}
}

using RalteNex;
using UnityEngine;

/// <summary>
/// A material counted by its users. The last Release destroys it, and unloads its texture where
/// RequireUnload was asked; its bundle then makes a new one when next asked.
/// </summary>
public class PPMaterial : IRefCountObject
{
	internal int refCount;
	bool _requireUnload;

	public PPMaterial (Material material)
	{
		this.material = material;
	}

	public Material material { get; private set; }

	public void Retain ()
	{
		++refCount;
	}

	public void Release ()
	{
		if (--refCount > 0)
			return;
		if (_requireUnload && material.mainTexture != null)
			Resources.UnloadAsset(material.mainTexture);
		Object.Destroy(material);
	}

	public void RequireUnload ()
	{
		_requireUnload = true;
	}
}

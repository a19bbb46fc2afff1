/*
 * Holds project-wide graphics settings as an asset, lazily provides a fallback sprite material,
 * and reports platform tags derived from the screen size.
 */
using System.Collections.Generic;
using UnityEngine;

public class PPGraphicsConfiguration : ScriptableObject
{
	public float globalScale = 1f;
	public float defaultAnimationFps = 30f;
	public bool atlasMode;
	public bool disableBlackBoxes;
	public int targetFrameRate = 60;
	public Vector2 defaultAspectRatio = new Vector2(4f, 3f);
	public float defaultSize = 384f;
	public bool adaptCameraSize;
	public bool ceilCoordinates;

	/// <summary>
	/// True on screens of at least 2048 by 1280 pixels.
	/// </summary>
	public bool isRetina
	{
		get
		{
			return 
				Screen.width >= 1024 * 2 &&
				Screen.height >= 640 * 2;
		}
	}

	public Material defaultMaterial;

	[System.NonSerialized]
	Material _defaultMaterial;

	/// <summary>
	/// An assigned defaultMaterial wins. Otherwise a material is created once from a shader looked
	/// up by name, cached, and destroyed in OnDisable.
	/// </summary>
	public Material GetDefaultMaterial ()
	{
		if (defaultMaterial)
			return defaultMaterial;

		if (!_defaultMaterial)
		{
			_defaultMaterial = new Material(Shader.Find("RalteNex/Sprite"));
		}

		return _defaultMaterial;
	}

	/// <summary>
	/// Don't change referenced objects.
	/// </summary>
	/// <param name="tags">Tags.</param>
	public virtual void FillPlatformTags (List<string> tags)
	{
		if (isRetina)
			tags.Add("retina");
	}

	/// <returns>Estimated amount of tags.</returns>
	public virtual int CountPlatformTags ()
	{
		return isRetina ? 1 : 0;
	}

	void OnDisable ()
	{
		if (_defaultMaterial)
		{
			DestroyImmediate(_defaultMaterial);
			_defaultMaterial = null;
		}
	}
}

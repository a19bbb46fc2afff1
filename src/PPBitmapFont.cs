using System.IO;
using Cyotek.Drawing.BitmapFont;
using UnityEngine;

/// <summary>
/// A BMFont description (text or XML) and its page textures.
/// </summary>
public class PPBitmapFont : ScriptableObject
{
	public TextAsset fontDescription;
	public Texture[] pages;

	[System.NonSerialized]
	BitmapFont _fontData;

	[System.NonSerialized]
	Material[] _pageMaterials;

	/// <summary>
	/// Read once.
	/// </summary>
	public BitmapFont GetFontData ()
	{
		if (_fontData == null)
		{
			_fontData = new BitmapFont();
			_fontData.Load(new MemoryStream(fontDescription.bytes));
		}
		return _fontData;
	}

	/// <summary>
	/// One material per page, made from the default material.
	/// </summary>
	public Material GetPageMaterial (int page)
	{
		if (_pageMaterials == null)
			_pageMaterials = new Material[pages.Length];
		if (_pageMaterials[page] == null)
		{
			_pageMaterials[page] = new Material(PPGraphicsCore.current.configuration.GetDefaultMaterial());
			_pageMaterials[page].hideFlags = HideFlags.HideAndDontSave;
			_pageMaterials[page].mainTexture = pages[page];
		}
		return _pageMaterials[page];
	}
}

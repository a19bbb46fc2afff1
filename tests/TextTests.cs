/*
 * Tests for PPTextLabel, which builds its own mesh from a PPBitmapFont, and PPTextMesh, which
 * drives a Unity TextMesh. The label draws one quad per drawable glyph and one submesh and
 * material per font page used. The text mesh applies opacity, picks double-size or sized fonts on
 * retina screens, shares tinted material copies and can write opacity into rich-text colour tags.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class TextTests : Scene
{
	/// <summary>
	/// The font description comes from the test resources. Both pages are 64 × 32, so one pixel is
	/// 1/64 in u and 1/32 in v.
	/// </summary>
	static PPBitmapFont Font()
	{
		var font = ScriptableObject.CreateInstance<PPBitmapFont>();
		font.fontDescription = (TextAsset)Resources.Load("Fonts/Test");
		font.pages = new Texture[] { new Texture2D(64, 32), new Texture2D(64, 32) };
		return font;
	}

	static float[] Xs(Component c)
	{
		return c.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => v.x).ToArray();
	}

	[Fact]
	public void LabelDrawsAQuadPerGlyphWithASubmeshPerPage()
	{
		var controller = Add<PPOpacityController>();
		controller.opacity = 0.5f;
		var font = Font();
		var label = Add<PPTextLabel>(l => { l.font = font; l.startText = "AB"; l.startColor = new Color(1f, 0f, 0f); l.opacityController = controller; });
		// A label with zero opacity keeps its renderer off.
		var hidden = Add<PPTextLabel>(l => { l.font = font; l.startText = "AB"; l.opacity = 0f; });
		Host.RunFrame();
		Assert.False(hidden.GetComponent<MeshRenderer>().enabled);

		var mesh = label.GetComponent<MeshFilter>().sharedMesh;
		// The glyphs span 0 to 15, A from 0 to 8 and B from 7 to 15, and centring subtracts 7.5.
		Assert.Equal(new[] { -7.5f, 0.5f, 0.5f, -7.5f, -0.5f, 7.5f, 7.5f, -0.5f }, Xs(label));
		Assert.Equal(new[] { -16f, -16f, 0f, 0f }, mesh.vertices.Take(4).Select(v => v.y));
		// A's 8 × 16 pixel cell on a 64 × 32 page gives u up to 0.125 and v from 0.5 to 1.
		Assert.Equal(new[] { new Vector2(0f, 0.5f), new Vector2(0.125f, 0.5f), new Vector2(0.125f, 1f), new Vector2(0f, 1f) }, mesh.uv.Take(4));
		Assert.Equal(new Vector2(0.25f, 0f), mesh.uv[4]);
		Assert.Equal(2, mesh.subMeshCount);
		// Each quad uses the index pattern 0, 2, 1, 2, 0, 3, offset by four per glyph. A and B
		// land in separate submeshes because they sit on different pages.
		Assert.Equal(new[] { 0, 2, 1, 2, 0, 3, 4, 6, 5, 6, 4, 7 }, mesh.triangles);
		Assert.Equal(font.pages, label.GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.mainTexture));
		// Red at opacity 1, times the controller's 0.5, gives alpha 128.
		Assert.Equal(new Color32(255, 0, 0, 128), mesh.colors32[0]);

		controller.opacity = 0.25f;
		Assert.Equal(64, label.GetComponent<MeshFilter>().sharedMesh.colors32[7].a);
	}

	[Fact]
	public void LabelAlignsScalesOffsetsAndSkipsWhatItCannotDraw()
	{
		var label = Add<PPTextLabel>(l => { l.font = Font(); l.startText = "AB"; l.alignment = TextAlignment.Left; });
		Host.RunFrame();
		Assert.Equal(new[] { 0f, 8f, 8f, 0f, 7f, 15f, 15f, 7f }, Xs(label));

		label.alignment = TextAlignment.Right;
		label.scale = new Vector2(2f, 1f);
		// Right alignment with x scale 2 doubles every coordinate and ends the text at 0.
		Assert.Equal(new[] { -30f, -14f, -14f, -30f, -16f, 0f, 0f, -16f }, Xs(label));

		label.offset = new Vector2(0f, 5f);
		label.text = "A?B";
		// The character the font lacks draws no quad, yet A starts 4 units further left.
		Assert.Equal(new[] { -34f, -18f, -18f, -34f, -16f, 0f, 0f, -16f }, Xs(label));
		// The y offset of 5 moves the bottom edge from -16 to -11.
		Assert.Equal(-11f, label.GetComponent<MeshFilter>().sharedMesh.vertices[0].y);
		label.alignment = TextAlignment.Center;
		label.offset = Vector2.zero;
		var centred = Xs(label);
		label.offset = new Vector2(100f, 0f);
		// A horizontal offset shifts the centred text by exactly its amount.
		Assert.Equal(centred.Select(x => x + 100f), Xs(label));

		label.text = "A A";
		// A space draws nothing, so both As sit on one page and need one submesh and one material.
		Assert.Equal(1, label.GetComponent<MeshFilter>().sharedMesh.subMeshCount);
		Assert.Single(label.GetComponent<MeshRenderer>().sharedMaterials);

		label.text = "  ";
		// Text with nothing to draw leaves no mesh and no materials.
		Assert.Null(label.GetComponent<MeshFilter>().sharedMesh);
		Assert.Empty(label.GetComponent<MeshRenderer>().sharedMaterials);
	}

	/// <summary>
	/// Adds a text mesh whose font has the given name, with size 14, character size 0.1, and its
	/// renderer using the font's material.
	/// </summary>
	static PPTextMesh AddTextMesh(string fontName, Action<PPTextMesh> setup = null)
	{
		return Add<PPTextMesh>(t => {
			var textMesh = t.GetComponent<TextMesh>();
			textMesh.font = new Font { name = fontName, material = new Material((Shader)null) { mainTexture = new Texture2D(16, 16) } };
			textMesh.fontSize = 14;
			textMesh.characterSize = 0.1f;
			t.GetComponent<MeshRenderer>().sharedMaterial = textMesh.font.material;
			if (setup != null)
				setup(t);
		});
	}

	[Fact]
	public void TextMeshShowsItsTextAtItsOpacityFromStart()
	{
		var controller = Add<PPOpacityController>();
		controller.opacity = 0.5f;
		var text = AddTextMesh("Plain", t => { t.startOpacity = 0.5f; t.opacityController = controller; t.color = new Color(0f, 1f, 0f); });
		// Until the first frame the text stays fully transparent.
		Assert.Equal(0f, text.textMesh.color.a);
		Host.RunFrame();

		// The TextMesh gets the start opacity 0.5 times the controller's 0.5, so 0.25, while color
		// keeps the authored alpha.
		Assert.Equal(new Color(0f, 1f, 0f, 0.25f), text.textMesh.color);
		Assert.Equal(new Color(0f, 1f, 0f, 1f), text.color);
		Assert.True(text.GetComponent<MeshRenderer>().enabled);
		controller.opacity = 0f;
		Assert.False(text.GetComponent<MeshRenderer>().enabled);
	}

	[Fact]
	public void TextMeshTakesTheDoubleSizeAndSizedFonts()
	{
		PPTextMesh missing = null;
		var output = Output(() => {
			missing = AddTextMesh("Missing+");
			Host.RunFrame();
		});
		Assert.Equal(14, missing.textMesh.fontSize);
		// A name ending in + asks for the font at its size, so Missing+14 is looked up and
		// reported as missing, and the size stays 14.
		Assert.Contains("font Missing+14 is missing!", output);

		Screen.width = 2048;
		Screen.height = 1536;
		var doubleSize = new Font { name = "Double", material = new Material((Shader)null) };
		var retina = AddTextMesh("Plain", t => t.doubleSizeFont = doubleSize);
		var sized = AddTextMesh("Sized+", t => t.GetComponent<TextMesh>().fontStyle = FontStyle.Bold);
		Host.RunFrame();

		Assert.Same(doubleSize, retina.textMesh.font);
		Assert.Same(doubleSize.material, retina.GetComponent<MeshRenderer>().sharedMaterial);
		// On a 2048 × 1536 screen the double-size font is used at twice the size, 28, and half the
		// character size, 0.05.
		Assert.Equal(28, retina.textMesh.fontSize);
		Assert.Equal(0.05f, retina.textMesh.characterSize);
		// A sized font is chosen at the doubled size, Sized+28, and the TextMesh is left with size
		// 0 and Normal style.
		Assert.Equal("Sized+28", sized.textMesh.font.name);
		Assert.Equal(0, sized.textMesh.fontSize);
		Assert.Equal(FontStyle.Normal, sized.textMesh.fontStyle);
	}

	[Fact]
	public void TextMeshesShareOneTintedCopyOfTheBaseMaterial()
	{
		var baseMaterial = new Material((Shader)null);
		var font = new Font { name = "Shared", material = new Material((Shader)null) { mainTexture = new Texture2D(16, 16) } };
		PPTextMesh first = null, second = null;
		foreach (var i in new[] { 0, 1 })
		{
			// Both text meshes use the same font and the same base material.
			var text = Add<PPTextMesh>(t => { t.GetComponent<TextMesh>().font = font; t.GetComponent<MeshRenderer>().sharedMaterial = font.material; t.baseMaterial = baseMaterial; });
			if (i == 0) first = text; else second = text;
		}
		Host.RunFrame();

		var copy = first.GetComponent<MeshRenderer>().sharedMaterial;
		Assert.NotSame(baseMaterial, copy);
		// They share one copy of the base material, and the copy carries the font's texture.
		Assert.Same(copy, second.GetComponent<MeshRenderer>().sharedMaterial);
		Assert.Same(font.material.mainTexture, copy.mainTexture);
		UnityEngine.Object.DestroyImmediate(first.gameObject);
		// The copy lives while any text mesh uses it and is destroyed with the last one.
		Assert.True(copy);
		UnityEngine.Object.DestroyImmediate(second.gameObject);
		Assert.False(copy);
	}

	[Fact]
	public void RichTextColoursCarryTheOpacityInTheirAlpha()
	{
		var text = AddTextMesh("Rich", t => { t.richTextOpacity = true; t.startOpacity = 0.5f; });
		text.text = "<color=#abc>a</color><color=#aabbcc>b</color><color=#12>c</color>";
		var opaque = AddTextMesh("Rich", t => t.richTextOpacity = true);
		opaque.text = "<color=#abc>a</color>";
		Host.RunFrame();
		// With rich-text opacity, a short #abc tag is widened to #aabbcc and given an alpha, ff at
		// full opacity.
		Assert.Equal("<color=#aabbccff>a</color>", opaque.textMesh.text);
		// At 0.5 opacity the alpha is 80, which is 128 in hex. A two-digit tag is left unchanged,
		// and text keeps the authored string.
		Assert.Equal("<color=#aabbcc80>a</color><color=#aabbcc80>b</color><color=#12>c</color>", text.textMesh.text);
		Assert.Equal("<color=#abc>a</color><color=#aabbcc>b</color><color=#12>c</color>", text.text);

		text.opacity = 1f;
		text.text = "<color=#abcd>a</color><color=#11223344>b</color>";
		// At opacity 1 a tag's own alpha, dd or 44, is kept.
		Assert.Equal("<color=#aabbccdd>a</color><color=#11223344>b</color>", text.textMesh.text);
		text.opacity = 0f;
		// At opacity 0 every alpha becomes 00.
		Assert.Equal("<color=#aabbcc00>a</color><color=#11223300>b</color>", text.textMesh.text);
	}
}

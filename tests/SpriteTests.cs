/*
 * Tests for the mesh-drawing components. PPBackgroundArea draws one centred quad and
 * PPCroppedSprite draws a cropped atlas frame; both take alpha from their own opacity times an
 * optional PPOpacityController. Materials come from texture bundles and atlases with reference
 * counts and are freed only a frame after the last release.
 */
using UnityEngine;
using Xunit;

public class SpriteTests : Scene
{
	static Vector3[] Vertices(Component c)
	{
		return c.GetComponent<MeshFilter>().sharedMesh.vertices;
	}

	/// <summary>
	/// Reads the alpha of the first vertex colour, which is where the tests check opacity: 0.5
	/// gives 128 and 0.25 gives 64.
	/// </summary>
	static byte Alpha(Component c)
	{
		return c.GetComponent<MeshFilter>().sharedMesh.colors32[0].a;
	}

	/// <summary>
	/// Builds a 256 × 256 atlas with a 16 × 16 and a 32 × 16 sprite, plus a two-frame "walk"
	/// animation over them.
	/// </summary>
	static PPSpriteBundle Bundle()
	{
		var atlas = ScriptableObject.CreateInstance<PPSpriteAtlas>();
		atlas.texture = new Texture2D(256, 256);
		atlas.sprites = new[] {
			new PPSpriteInfo { spriteArea = new Rect(-8f, -8f, 16f, 16f), uvArea = new Rect(0f, 0f, 0.0625f, 0.0625f) },
			new PPSpriteInfo { spriteArea = new Rect(-16f, -8f, 32f, 16f), uvArea = new Rect(0.5f, 0.5f, 0.125f, 0.0625f) },
		};
		var bundle = ScriptableObject.CreateInstance<PPSpriteBundle>();
		bundle.animations = new[] { new PPSpriteAnimation { name = "walk", atlas = atlas, startIndex = 0, frameCount = 2 } };
		return bundle;
	}

	[Fact]
	public void BackgroundDrawsACentredQuadOfItsTexture()
	{
		var texture = new Texture2D(64, 64);
		var background = Add<PPBackgroundArea>(b => { b.texture = texture; b.size = new Vector2(200f, 100f); b.startOpacity = 0.5f; });
		Host.RunFrame();

		// A 200 × 100 size puts the corners at ±100, ±50, listed top-left, bottom-left,
		// bottom-right, top-right to match the UVs.
		Assert.Equal(new[] { new Vector3(-100f, 50f, 0f), new Vector3(-100f, -50f, 0f), new Vector3(100f, -50f, 0f), new Vector3(100f, 50f, 0f) }, Vertices(background));
		Assert.Equal(new[] { new Vector2(0f, 1f), new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f) }, background.GetComponent<MeshFilter>().sharedMesh.uv);
		Assert.Equal(new[] { 1, 3, 2, 3, 1, 0 }, background.GetComponent<MeshFilter>().sharedMesh.triangles);
		var material = background.GetComponent<MeshRenderer>().sharedMaterial;
		Assert.Same(texture, material.mainTexture);
		Assert.Equal("RalteNex/Sprite", material.shader.name);
		Assert.Equal(128, Alpha(background));
	}

	[Fact]
	public void BackgroundUpdatesUVsSizeOpacityAndMaterial()
	{
		var background = Add<PPBackgroundArea>(b => { b.texture = new Texture2D(64, 64); b.size = new Vector2(200f, 100f); });
		Host.RunFrame();
		var own = background.GetComponent<MeshRenderer>().sharedMaterial;

		background.uvArea = new Rect(0.25f, 0.5f, 0.5f, 0.25f);
		background.UpdateUV();
		// The UVs follow the area: u runs from 0.25 to 0.75 and v from 0.5 to 0.75.
		Assert.Equal(new[] { new Vector2(0.25f, 0.75f), new Vector2(0.25f, 0.5f), new Vector2(0.75f, 0.5f), new Vector2(0.75f, 0.75f) }, background.GetComponent<MeshFilter>().sharedMesh.uv);

		background.backgroundSize = new Vector2(100f, 50f);
		// Setting the size rebuilds the vertices at once and keeps the chosen UVs.
		Assert.Equal(new Vector3(-50f, 25f, 0f), Vertices(background)[0]);
		Assert.Equal(new Vector2(0.75f, 0.5f), background.GetComponent<MeshFilter>().sharedMesh.uv[2]);

		background.opacity = 0.25f;
		Assert.Equal(64, Alpha(background));
		background.enabled = false;
		background.enabled = true;
		// Disabling and re-enabling the component keeps the opacity.
		Assert.Equal(64, Alpha(background));
		background.opacity = 0f;
		// Zero opacity hides the renderer.
		Assert.False(background.GetComponent<MeshRenderer>().enabled);

		var bundle = ScriptableObject.CreateInstance<PPTextureBundle>();
		bundle.texture = new Texture2D(32, 32);
		var shared = bundle.AcquireMaterial();
		background.SetMaterial(shared);
		Assert.Same(shared.material, background.GetComponent<MeshRenderer>().sharedMaterial);
		// Taking a shared material destroys the background's own material.
		Assert.True(own == null);
	}

	[Fact]
	public void TextureBundleMaterialIsSharedAndUnloadedOnTheLastRelease()
	{
		var bundle = ScriptableObject.CreateInstance<PPTextureBundle>();
		bundle.texture = new Texture2D(32, 32);
		var first = Add<PPBackgroundArea>(b => { b.textureBundle = bundle; b.size = Vector2.one; });
		var second = Add<PPBackgroundArea>(b => { b.textureBundle = bundle; b.size = Vector2.one; });
		var material = first.GetComponent<MeshRenderer>().sharedMaterial;
		Assert.Same(material, second.GetComponent<MeshRenderer>().sharedMaterial);
		Assert.Same(bundle.texture, material.mainTexture);

		first.RequireUnload();
		first.enabled = false;
		Host.RunFrame();
		// The shared material survives the first background's release while the second still uses
		// it, and the first's mesh is cleared.
		Assert.True(material);
		Assert.Null(first.GetComponent<MeshFilter>().sharedMesh);

		second.enabled = false;
		Host.RunFrame();
		Assert.False(material);
		Assert.True(bundle.texture.unloaded);
		// After the last release the material is destroyed and the texture unloaded, so the next
		// acquire builds a new material.
		Assert.NotSame(material, bundle.AcquireMaterial().material);
	}

	[Fact]
	public void CroppedSpriteDrawsItsFrameCropped()
	{
		var sprite = Add<PPCroppedSprite>(s => { s.spriteBundle = Bundle(); s.startSprite = "walk"; s.startFrame = 5; s.crop = new RectOffset(2, 4, 1, 3); });
		// Frame 5 of a two-frame animation resolves to the second sprite, at -16, -8, size 32 ×
		// 16.
		Assert.Equal(new Rect(-16f, -8f, 32f, 16f), sprite.GetSpriteArea());

		// The crop RectOffset(2, 4, 1, 3) trims 2 on the left, 4 on the right, 1 on top and 3 on
		// the bottom. That leaves x from -14 to 12 and y from -5 to 7.
		Assert.Equal(new[] { new Vector3(-14f, 7f, 0f), new Vector3(-14f, -5f, 0f), new Vector3(12f, -5f, 0f), new Vector3(12f, 7f, 0f) }, Vertices(sprite));
		var uv = sprite.GetComponent<MeshFilter>().sharedMesh.uv;
		// The same trims, in texels over 256, move the UV corners inward.
		Assert.Equal(new Vector2(0.5f + 2f / 256, 0.5625f - 1f / 256), uv[0]);
		Assert.Equal(new Vector2(0.625f - 4f / 256, 0.5f + 3f / 256), uv[2]);
		// Width reports the uncropped frame.
		Assert.Equal(32f, sprite.width);

		sprite.scale = new Vector2(2f, -1f);
		// Scale (2, -1) maps the top-left corner (-14, 7) to (-28, -7).
		Assert.Equal(new Vector3(-28f, -7f, 0f), Vertices(sprite)[0]);

		sprite.crop = new RectOffset(0, 0, 0, 0);
		sprite.UpdateCrop();
		Assert.Equal(new Vector3(-32f, -8f, 0f), Vertices(sprite)[0]);

		sprite.opacity = 0.5f;
		Assert.Equal(128, Alpha(sprite));

		sprite.startFrame = 0;
		sprite.RefreshGraphicsInEditor();
		// The refresh picks up the new start frame, the 16 × 16 sprite, and keeps the scale, so
		// (-8, 8) becomes (-16, -8).
		Assert.Equal(new Vector3(-16f, -8f, 0f), Vertices(sprite)[0]);
	}

	[Fact]
	public void PreloadKeepsTheAtlasMaterialUntilTheNextFrame()
	{
		var bundle = Bundle();
		var go = new GameObject("unstarted");
		go.SetActive(false);
		var sprite = go.AddComponent<PPCroppedSprite>();
		sprite.spriteBundle = bundle;
		sprite.startSprite = "walk";
		// Preload on an inactive sprite holds the atlas material before Start.
		sprite.Preload();

		var material = bundle.animations[0].atlas.AcquireMaterial();
		material.Release();
		// The preload's hold keeps the same material alive across this release.
		Assert.Same(material, bundle.animations[0].atlas.AcquireMaterial());
		material.Release();
		Host.RunFrame();
		// The hold ends after a frame, so the material is destroyed.
		Assert.False(material.material);
	}

	[Fact]
	public void OpacityControllerReachesEachRegisteredPart()
	{
		var controller = Add<PPOpacityController>();
		controller.opacity = 0.5f;
		var background = Add<PPBackgroundArea>(b => { b.texture = new Texture2D(8, 8); b.size = Vector2.one; b.opacityController = controller; });
		var sprite = Add<PPCroppedSprite>(s => { s.spriteBundle = Bundle(); s.startSprite = "walk"; s.opacityController = controller; });
		Host.RunFrame();
		Assert.Equal(128, Alpha(background));
		Assert.Equal(128, Alpha(sprite));

		controller.opacity = 0.25f;
		// Changing the controller pushes the new alpha to every registered part straight away.
		Assert.Equal(64, Alpha(background));
		Assert.Equal(64, Alpha(sprite));

		Object.DestroyImmediate(sprite.gameObject);
		// Changes made after one part is destroyed still reach the others: zero opacity hides the
		// background's renderer.
		controller.opacity = 0f;
		Assert.False(background.GetComponent<MeshRenderer>().enabled);
		var renderer = background.GetComponent<MeshRenderer>();
		Object.DestroyImmediate(background.gameObject);
		controller.opacity = 1f;
		// Once the background itself is destroyed, its renderer is not turned back on.
		Assert.False(renderer.enabled);
	}
}

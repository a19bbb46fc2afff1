/*
 * Tests for PPGraphicsCore, which takes a configuration asset, fits orthographic cameras to the
 * screen height, sets platform tags from the screen and snaps sprite rectangles and texture
 * offsets to the pixel grid. Each test sets the Screen and SystemInfo values before a core exists,
 * because fitting and tagging are expected to happen when the core starts. Host.Reset gives a
 * later part of a test a fresh core.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class GraphicsCoreTests : Scene
{
	/// <summary>
	/// Counts the OnPPGraphicsCoreConfigured message sent to components on the core's own object.
	/// </summary>
	class ConfiguredReceiver : MonoBehaviour
	{
		public int calls;

		void OnPPGraphicsCoreConfigured()
		{
			calls++;
		}
	}

	/// <summary>
	/// Builds a core with a fresh configuration asset; ceil makes CorrectSpriteArea use the ceiling
	/// instead of rounding.
	/// </summary>
	internal static PPGraphicsCore AddCore(bool adapt = true, bool ceil = false)
	{
		var config = ScriptableObject.CreateInstance<PPGraphicsConfiguration>();
		config.adaptCameraSize = adapt;
		config.ceilCoordinates = ceil;
		return Add<PPGraphicsCore>(c => c.customConfiguration = config);
	}

	[Fact]
	public void FitsTheCamerasToTheScreenAndTellsItsObject()
	{
		Screen.height = 600;
		var camera = AddCamera(384f);
		var other = AddCamera(192f, "Untagged");
		var go = new GameObject("core");
		// The object stays inactive while its components are added, so Awake runs only at
		// SetActive(true), after the configuration and the receiver are in place.
		go.SetActive(false);
		var core = go.AddComponent<PPGraphicsCore>();
		core.customConfiguration = ScriptableObject.CreateInstance<PPGraphicsConfiguration>();
		core.customConfiguration.adaptCameraSize = true;
		core.customConfiguration.targetFrameRate = 30;
		var receiver = go.AddComponent<ConfiguredReceiver>();
		go.SetActive(true);

		Assert.Same(core, PPGraphicsCore.current);
		Assert.Same(core.customConfiguration, core.configuration);
		Assert.Same(camera, core.view);
		// With a 600-pixel screen the tagged camera goes from 384 to 600 / 2 = 300. The untagged
		// one keeps its ratio: 192 × 300 / 384 = 150.
		Assert.Equal(300f, camera.orthographicSize);
		Assert.Equal(150f, other.orthographicSize);
		Assert.Equal(30, Application.targetFrameRate);
		Assert.Equal(new[] { PPGraphicsCore.DefaultPlatformTag }, core.platformTags);
		Assert.Equal(1, receiver.calls);
	}

	[Fact]
	public void ConfigurationComesFromResourcesElseDefaults()
	{
		// With no asset on disk the defaults apply.
		Assert.False(PPGraphicsCore.current.configuration.adaptCameraSize);
		Assert.Equal(384f, PPGraphicsCore.current.configuration.defaultSize);

		Host.Reset();
		var file = Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration", "PPGraphicsConfiguration.asset");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		// The asset must exist before the first core after the reset is made. It is deleted in
		// finally so later tests see the defaults again.
		File.WriteAllText(file, "{\"defaultSize\": 300.0, \"targetFrameRate\": 24}");
		try
		{
			Assert.Equal(300f, PPGraphicsCore.current.configuration.defaultSize);
			Assert.Equal(24, Application.targetFrameRate);
		}
		finally
		{
			File.Delete(file);
		}
	}

	[Fact]
	public void RetinaScreensGetTheirTagHalfUnitsAndHalfHeight()
	{
		// At 2048 × 1536 the size 1536 / 2 / 2 = 384 is already the fitted size, so the camera
		// keeps 384.
		Screen.width = 2048;
		Screen.height = 1536;
		var camera = AddCamera(384f);
		var core = AddCore();

		Assert.Equal(384f, camera.orthographicSize);
		Assert.Equal(new[] { "retina" }, core.platformTags);
		var area = new Rect(10.3f, -4.2f, 5f, 6f);
		core.CorrectSpriteArea(ref area);
		// Retina snapping works in half units: 10.3 becomes 10.5 and -4.2 becomes -4. Width and
		// height never change.
		Assert.Equal(new Rect(10.5f, -4f, 5f, 6f), area);
	}

	[Fact]
	public void CorrectSpriteAreaRoundsOrCeilsTheOriginAtItsScale()
	{
		var area = new Rect(10.3f, 2.5f, 5.5f, 6.5f);
		AddCore().CorrectSpriteArea(ref area);
		// Rounding sends 10.3 to 10 and 2.5 to 2, so a tie goes to the even value.
		Assert.Equal(new Rect(10f, 2f, 5.5f, 6.5f), area);

		Host.Reset();
		var core = AddCore(ceil: true);
		area = new Rect(10.3f, -2.5f, 5.5f, 6.5f);
		core.CorrectSpriteArea(ref area);
		// Ceiling sends 10.3 to 11 and -2.5 to -2.
		Assert.Equal(new Rect(11f, -2f, 5.5f, 6.5f), area);

		area = new Rect(10.3f, 0f, 1f, 1f);
		// A step of 0.25 ceils 10.3 to 10.5, while a step of 0 gives the same 11 as whole units.
		core.CorrectSpriteArea(ref area, 0.25f);
		Assert.Equal(10.5f, area.x);

		area = new Rect(10.3f, 0f, 1f, 1f);
		core.CorrectSpriteArea(ref area, 0f);
		Assert.Equal(11f, area.x);
	}

	[Fact]
	public void HalfTexelShiftOnlyOnDirect3D9()
	{
		var material = new Material(Shader.Find("RalteNex/Sprite")) { mainTexture = new Texture2D(64, 32) };
		AddCore().CorrectMaterialTextureOffset(material, "_MainTex");
		Assert.Equal(Vector2.zero, material.mainTextureOffset);

		Host.Reset();
		// Only a device version naming Direct3D 9 turns on the half-texel shift. For a 64 × 32
		// texture that is +0.5/64 in u and -0.5/32 in v.
		SystemInfo.graphicsDeviceVersion = "Direct3D 9.0c [aticfx32.dll 8.17.10.1129]";
		AddCore().CorrectMaterialTextureOffset(material, "_MainTex");
		Assert.Equal(new Vector2(0.5f / 64, -0.5f / 32), material.mainTextureOffset);
	}

	[Fact]
	public void DefaultTagsAreNoneOrOnlyDefault()
	{
		Assert.True(PPGraphicsCore.AreDefaultTags(null));
		Assert.True(PPGraphicsCore.AreDefaultTags(new string[0]));
		// Repeated "default" entries still count as default; any other tag makes the set
		// non-default.
		Assert.True(PPGraphicsCore.AreDefaultTags(new[] { "default", "default" }));
		Assert.False(PPGraphicsCore.AreDefaultTags(new[] { "default", "retina" }));
	}

	[Fact]
	public void ACameraThatWakesLaterIsFittedOnceWithItsMinimum()
	{
		Screen.height = 600;
		AddCore();
		// A camera added after the core is fitted when it wakes. A second ConfigureCamera call
		// leaves its 300 unchanged.
		var fitted = Add<PPCamera>(c => c.gameObject.AddComponent<Camera>().orthographicSize = 384f);
		var camera = fitted.GetComponent<Camera>();
		Assert.Equal(300f, camera.orthographicSize);
		PPGraphicsCore.current.ConfigureCamera(fitted);
		Assert.Equal(300f, camera.orthographicSize);

		// A minimum height overrides the fitted 300.
		var tall = Add<PPCamera>(c => { c.gameObject.AddComponent<Camera>().orthographicSize = 384f; c.minOrthographicSize = 320f; });
		Assert.Equal(320f, tall.GetComponent<Camera>().orthographicSize);

		// A minimum visible width of 1024 raises the size to 600 on this screen, and the check
		// compares to three decimals.
		var wide = Add<PPCamera>(c => { c.gameObject.AddComponent<Camera>().orthographicSize = 100f; c.minOrthographicWidth = 1024f; });
		Assert.Equal(600f, wide.GetComponent<Camera>().orthographicSize, 3);

		// retainOrthographicSize leaves the authored size untouched.
		var kept = Add<PPCamera>(c => { c.gameObject.AddComponent<Camera>().orthographicSize = 100f; c.retainOrthographicSize = true; });
		Assert.Equal(100f, kept.GetComponent<Camera>().orthographicSize);
	}
}

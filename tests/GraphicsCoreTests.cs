using UnityEngine;
using Xunit;

public class GraphicsCoreTests : Scene
{
	static PPGraphicsConfiguration Config(bool adapt = true)
	{
		var config = ScriptableObject.CreateInstance<PPGraphicsConfiguration>();
		config.adaptCameraSize = adapt;
		return config;
	}

	[Fact]
	public void FitsTheCamerasToTheScreenAndTellsItsObject()
	{
		var camera = AddCamera(384f);
		var other = AddCamera(192f, "Untagged");
		var core = Add<PPGraphicsCore>(c => c.customConfiguration = Config());

		Assert.Same(core, PPGraphicsCore.current);
		Assert.Same(camera, core.view);
		Assert.Equal(384f, camera.orthographicSize);
		Assert.Equal(192f, other.orthographicSize);
		Assert.Equal(60, Application.targetFrameRate);
		Assert.Equal(new[] { PPGraphicsCore.DefaultPlatformTag }, core.platformTags);
	}
}

// The host's part for a small scene: what Unity does when it loads a scene and runs its frames.
using System;
using UnityEngine;

static class Program
{
	/// <summary>
	/// Adds the component to an inactive GameObject, sets its fields, then activates it, as a scene
	/// load does.
	/// </summary>
	static T Add<T>(string name, Action<T> setup) where T : Component
	{
		var go = new GameObject(name);
		// AddComponent on an active object wakes the component at once, so the object is
		// deactivated first; Awake then waits for SetActive(true), after setup has filled the
		// fields, and so do components added through RequireComponent.
		go.SetActive(false);
		var component = go.AddComponent<T>();
		setup(component);
		go.SetActive(true);
		return component;
	}

	static void Main()
	{
		// Set before any camera exists: Camera.aspect divides width by height, so every
		// orthographic width here is 1280 / 800 = 1.6 times the height.
		Screen.width = 1280;
		Screen.height = 800;

		var configuration = ScriptableObject.CreateInstance<PPGraphicsConfiguration>();
		configuration.adaptCameraSize = true;
		Add<PPGraphicsCore>("Graphics", core => core.customConfiguration = configuration);

		// The MainCamera tag is what Camera.main searches for, and the size starts at the
		// configuration's default.
		var camera = Add<Camera>("Main Camera", c => { c.orthographicSize = configuration.defaultSize; c.gameObject.tag = "MainCamera"; });
		camera.gameObject.AddComponent<PPCamera>();
		Console.WriteLine("Camera size: " + camera.orthographicSize);

		var background = Add<PPBackgroundArea>("Background", b => { b.texture = new Texture2D(64, 64); b.size = new Vector2(300f, 200f); });

		var font = ScriptableObject.CreateInstance<PPBitmapFont>();
		font.fontDescription = (TextAsset)Resources.Load("Fonts/Example");
		font.pages = new Texture[] { new Texture2D(128, 128) };
		var label = Add<PPTextLabel>("Label", l => { l.font = font; l.startText = "Hi Hi!"; });

		var layer = PPTouchManager.current.CreateLayer(50f, camera);
		layer.AreaCheckDelegate = p => Mathf.Abs(p.x) <= 150f && Mathf.Abs(p.y) <= 100f;

		// Frame 0 puts a finger down at (640, 400), the centre of the 1280 by 800 screen, and each
		// later phase moves it 10 pixels right; frame 3 sets no new touch.
		var phases = new[] { TouchPhase.Began, TouchPhase.Moved, TouchPhase.Ended };
		for (int frame = 0; frame < 4; frame++)
		{
			if (frame < phases.Length)
				Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(640f + 10f * frame, 400f), phase = phases[frame] });
			Host.RunFrame();
			if (frame == 0)
			{
				var vertices = background.GetComponent<MeshFilter>().sharedMesh.vertices;
				Console.WriteLine("Background quad: " + string.Join(" ", vertices));
				var glyphs = label.GetComponent<MeshFilter>().sharedMesh.vertices;
				float left = float.MaxValue, right = float.MinValue;
				foreach (var v in glyphs)
				{
					left = Math.Min(left, v.x);
					right = Math.Max(right, v.x);
				}
				// Four vertices are counted per glyph, so this prints the number of glyph quads in
				// the mesh.
				Console.WriteLine("Label: " + glyphs.Length / 4 + " glyphs from x " + left + " to " + right);
			}
			foreach (var l in PPTouchManager.current.layers)
			{
				// Any layer other than the one created above is printed as the ground layer.
				foreach (var touch in l.Touches)
					Console.WriteLine("Frame " + frame + ": touch on the " + (l == layer ? "background layer" : "ground layer") + " at " + touch.Position + ", " + touch.State);
			}
		}
		Console.WriteLine("Touches left on the layer: " + layer.Touches.Count);
	}
}

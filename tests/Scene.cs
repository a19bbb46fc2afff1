using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on an empty scene, a 1024x768 screen and a fresh data folder.
/// </summary>
public abstract class Scene
{
	protected Scene()
	{
		Host.Reset();
		Screen.width = 1024;
		Screen.height = 768;
		SystemInfo.graphicsDeviceVersion = "OpenGL ES 2.0";
		Application.genuineCheckAvailable = false;
		Application.genuine = true;
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "scripts-tests-" + Guid.NewGuid().ToString("N"));
	}

	/// <summary>
	/// Adds the component to a new GameObject, sets its fields and only then wakes it, as a scene load does.
	/// </summary>
	protected static T Add<T>(Action<T> setup = null, string name = "object") where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);
		var component = go.AddComponent<T>();
		if (setup != null)
			setup(component);
		go.SetActive(true);
		return component;
	}

	/// <summary>
	/// What the action writes to the console.
	/// </summary>
	protected static string Output(Action action)
	{
		var output = new StringWriter();
		var console = Console.Out;
		Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}

	protected static Camera AddCamera(float size, string tag = "MainCamera")
	{
		var camera = Add<Camera>(c => c.orthographicSize = size, "camera");
		camera.gameObject.tag = tag;
		return camera;
	}
}

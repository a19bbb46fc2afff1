/*
 * Loads the graphics configuration, sizes orthographic cameras to the screen, and snaps sprite
 * rectangles to whole or half pixels for the other components. DoAwake picks a configuration
 * (custom, then a Resources asset, then a hidden new instance), detects the half-texel case, and
 * sets the frame rate and view camera. It then optionally adapts every camera and sends
 * OnPPGraphicsCoreConfigured. Cameras are adapted all at once in DoAwake or one by one from
 * PPCamera.Awake; ConfigureCamera skips any PPCamera already flagged as configured.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("PP Graphics/Core")]
public class PPGraphicsCore : AutoSingletonBehaviour<PPGraphicsCore>
{
	public const string DefaultPlatformTag = "default";

	public PPGraphicsConfiguration customConfiguration;
	
	public Camera mainCamera;

	/// <summary>
	/// Set only when DoAwake created the configuration itself, so DoDestroy destroys only that one.
	/// </summary>
	[System.NonSerialized]
	bool _ownConfiguration;
	
	[System.NonSerialized]
	bool _requiresHalfTexelCorrection;
	
	[System.NonSerialized]
	string[] _platformTags;
	
	public Camera view { get; private set; }

	public PPGraphicsConfiguration configuration { get; private set; }
	
	/// <summary>
	/// Built once and cached: the configuration's tags, or just "default" when it reports none.
	/// </summary>
	public string[] platformTags
	{
		get
		{
			if (_platformTags == null)
			{
				List<string> tags = new List<string>(configuration.CountPlatformTags());
				configuration.FillPlatformTags(tags);
				if (tags.Count == 0)
					tags.Add(DefaultPlatformTag);
				_platformTags = tags.ToArray();
			}
			return _platformTags;
		}
	}
	
	public bool isRetina
	{
		get
		{
			return configuration.isRetina;
		}
	}

	public float originalCameraSize { get; private set; }
	public float originalAspect { get; private set; }

	public void CorrectUVArea (ref Rect uvArea, Texture texture)
	{
	}

	/// <summary>
	/// On devices whose graphics version string starts with Direct3D 9.0c, shifts the texture by
	/// half a texel, about 0.00195 on a 256-wide texture; otherwise the material is left as it is.
	/// </summary>
	public void CorrectMaterialTextureOffset (Material material, string property)
	{
		if (_requiresHalfTexelCorrection && material != null && material.HasProperty(property))
		{
			Texture tex = material.GetTexture(property);
			if (tex != null)
			{
				material.SetTextureOffset(property, new Vector2(0.5f / tex.width, -0.5f / tex.height));
			}
		}
	}
	
	public void CorrectSpriteArea (ref Rect spriteArea)
	{
		CorrectSpriteArea(ref spriteArea, isRetina ? 0.5f : 1f);
	}

	/// <summary>
	/// Snaps only the position, not the size, to a grid whose step is scale. On a retina screen
	/// with scale 0.5, x = -12.3 becomes -24.6, rounds to -25 and comes back as -12.5.
	/// ceilCoordinates rounds up instead of to nearest, and a non-positive scale is logged and
	/// treated as 1.
	/// </summary>
	public void CorrectSpriteArea (ref Rect spriteArea, float scale)
	{
		if (scale <= 0)
		{
			Debug.LogError("Scale can't be 0 or negative");
			scale = 1f;
		}
		if (scale != 1f)
		{
			spriteArea.x /= scale;
			spriteArea.y /= scale;
		}
		
		if (configuration.ceilCoordinates)
		{
			spriteArea.x = Mathf.Ceil(spriteArea.x);
			spriteArea.y = Mathf.Ceil(spriteArea.y);
		}
		else
		{
			spriteArea.x = Mathf.Round(spriteArea.x);
			spriteArea.y = Mathf.Round(spriteArea.y);
		}
		
		if (scale != 1f)
		{
			spriteArea.x *= scale;
			spriteArea.y *= scale;
		}
	}
	
	protected override void DoAwake ()
	{
		PPGraphicsConfiguration config = customConfiguration;
		if (config == null)
			config = Resources.Load("Configuration/PPGraphicsConfiguration", typeof(PPGraphicsConfiguration)) as PPGraphicsConfiguration;
		if (config == null)
		{
			config = ScriptableObject.CreateInstance<PPGraphicsConfiguration>();
			config.hideFlags = HideFlags.HideAndDontSave;
			_ownConfiguration = true;
		}
		configuration = config;

		_requiresHalfTexelCorrection = SystemInfo.graphicsDeviceVersion.StartsWith("Direct3D 9.0c");

		if (config.targetFrameRate > 0)
			Application.targetFrameRate = config.targetFrameRate;
		
		// An explicit mainCamera takes precedence over Camera.main.
		view = mainCamera != null ? mainCamera : Camera.main;

		// The reference half height that camera sizes are compared against.
		originalCameraSize = config.defaultSize;
		originalAspect = config.defaultAspectRatio.x / config.defaultAspectRatio.y;
		if (config.adaptCameraSize)
			AdaptCameras();

		// Tells other components on this GameObject that configuration is ready; no receiver is
		// required.
		SendMessage("OnPPGraphicsCoreConfigured", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Sets each camera's orthographic size from half the screen height, with pixels halved on
	/// retina. A camera at the reference size takes that value directly, and others are scaled by
	/// the same ratio: with defaultSize 384 and a 1000-pixel screen, 384 becomes 500 and 200
	/// becomes about 260.4. PPCamera limits then raise it to at least minOrthographicSize or
	/// minOrthographicWidth / aspect, e.g. width 600 at aspect 1.5 needs 400.
	/// retainOrthographicSize leaves the camera alone.
	/// </summary>
	void AdaptCameras ()
	{
		float currentHeight = Screen.height;
		if (isRetina)
			currentHeight /= 2f;

		float actualHeightHALF = 0.5f * currentHeight;

		float ratio = actualHeightHALF / originalCameraSize;

		foreach (Camera camera in Camera.allCameras)
		{
			float minSize = 0f;
			
			PPCamera ppCamera = camera.GetComponent<PPCamera>();
			if (ppCamera != null)
			{
				ppCamera.configured = true;
				if (ppCamera.retainOrthographicSize)
					continue;
				minSize = ppCamera.minOrthographicSize;
				if (ppCamera.minOrthographicWidth > 0f)
					minSize = Mathf.Max(minSize, ppCamera.minOrthographicWidth / camera.aspect);
			}
			
			if (Mathf.Approximately(camera.orthographicSize, originalCameraSize))
			{
				camera.orthographicSize = actualHeightHALF;
			}
			else
			{
				camera.orthographicSize *= ratio;
			}
			if (minSize > 0f && camera.orthographicSize < minSize)
				camera.orthographicSize = minSize;
		}
	}
	
	protected override void DoDestroy ()
	{
		if (_ownConfiguration)
		{
			Destroy(configuration);
			configuration = null;
		}
	}
	
	/// <summary>
	/// Restores a configuration when the component is enabled without one, using the same lookup
	/// order as DoAwake.
	/// </summary>
	void OnEnable ()
	{
		if (configuration == null)
		{
			PPGraphicsConfiguration config = customConfiguration;
			if (config == null)
				config = Resources.Load("Configuration/PPGraphicsConfiguration", typeof(PPGraphicsConfiguration)) as PPGraphicsConfiguration;
			if (config == null)
			{
				config = ScriptableObject.CreateInstance<PPGraphicsConfiguration>();
				config.hideFlags = HideFlags.HideAndDontSave;
			}
			configuration = config;
		}
	}
	
	/// <summary>
	/// True for null, for empty, or for arrays containing only "default".
	/// </summary>
	public static bool AreDefaultTags (string[] tags)
	{
		if (tags == null || tags.Length == 0) return true;
		for (int i = tags.Length - 1; i >= 0; --i)
		{
			if (tags[i] != DefaultPlatformTag)
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Applies the AdaptCameras rules to a single camera. The camera is flagged as configured
	/// first, so it is never revisited, even when adaptation is off or no Camera component exists.
	/// </summary>
	public void ConfigureCamera (PPCamera camera)
	{
		if (camera.configured)
			return;
		camera.configured = true;
		
		Camera cam;
		if (!configuration.adaptCameraSize || (cam = camera.GetComponent<Camera>()) == null)
			return;
		
		float currentHeight = Screen.height;
		if (isRetina)
			currentHeight /= 2f;
		
		float actualHeightHALF = 0.5f * currentHeight;
		
		float ratio = actualHeightHALF / originalCameraSize;
		
		float minSize = 0f;
		
		if (camera.retainOrthographicSize)
			return;
		
		minSize = camera.minOrthographicSize;
		if (camera.minOrthographicWidth > 0f)
			minSize = Mathf.Max(minSize, camera.minOrthographicWidth / cam.aspect);
		
		if (Mathf.Approximately(cam.orthographicSize, originalCameraSize))
		{
			cam.orthographicSize = actualHeightHALF;
		}
		else
		{
			cam.orthographicSize *= ratio;
		}
		if (minSize > 0f && cam.orthographicSize < minSize)
			cam.orthographicSize = minSize;
	}
}

/*
 * Shows one frame of a sprite animation from a PPSpriteBundle on a pooled quad, trimmed on each
 * side by crop pixels, with scale and opacity control. Init looks up the animation, acquires its
 * atlas material and picks the frame, then derives the sprite and UV rectangles, applies the crop
 * and acquires the mesh. TextureUpdated and UpdateCrop repeat the same derivation later. Start may
 * be called directly, as GetSpriteArea does, and guards itself with _started. The material and
 * mesh are held until OnDestroy returns them.
 */
using UnityEngine;

[AddComponentMenu("PP Graphics/Cropped Sprite")]
[ExecuteInEditMode]
public class PPCroppedSprite : MonoBehaviour, IPPOpacityControllable, IPPTextureEventListener
{
	public PPSpriteBundle spriteBundle;

	[PPSpriteProperty("@spriteBundle")]
	public string startSprite;

	public int startFrame;
	
	public RectOffset crop;

	public Vector2 startScale = identityScale;
	public PPOpacityController opacityController;
	public float startOpacity = 1f;

	static readonly Vector2 identityScale = Vector2.one;

	void IPPOpacityControllable.ControllerOpacityChanged (float value)
	{
		_parentOpacity = value;
		if (_started) RecalculateOpacity();
	}
	
	/// <summary>
	/// Re-derives both rectangles from the sprite info, since _spriteArea and _uvArea hold the
	/// already corrected and cropped values.
	/// </summary>
	void IPPTextureEventListener.TextureUpdated (object handle, Texture texture)
	{
		if (_spriteInfo == null || _material == null || _mesh == null)
			return;
		_spriteArea = _spriteInfo.spriteArea;
		_uvArea = _spriteInfo.uvArea;
		PPGraphicsCore.current.CorrectSpriteArea(ref _spriteArea);
		PPGraphicsCore.current.CorrectUVArea(ref _uvArea, _material.material.mainTexture);
		if (crop != null)
		{
			// k converts pixels into UV units. With a UV width of 0.5 over a sprite width of 100,
			// k is 0.005, so a left crop of 10 moves xMin by 0.05 in UV and by 10 in the sprite
			// area, keeping the texture-to-geometry ratio unchanged.
			float k = _uvArea.width / _spriteArea.width;
			_uvArea.xMin += k * crop.left;
			_uvArea.xMax -= k * crop.right;

			k = _uvArea.height / _spriteArea.height;
			_uvArea.yMin += k * crop.bottom;
			_uvArea.yMax -= k * crop.top;

			_spriteArea.xMin += crop.left;
			_spriteArea.xMax -= crop.right;
			_spriteArea.yMin += crop.bottom;
			_spriteArea.yMax -= crop.top;
		}
		_mesh.Adjust(_spriteArea, _scale, Vector2.zero, _uvArea);
	}

	/// <summary>
	/// Size of the uncropped, unscaled frame, or 0 before a sprite is loaded.
	/// </summary>
	public float width
	{
		get
		{
			return _spriteInfo != null ? _spriteInfo.spriteArea.width : 0f;
		}
	}

	public float height
	{
		get
		{
			return _spriteInfo != null ? _spriteInfo.spriteArea.height : 0f;
		}
	}

	bool _scaleChanged;
	Vector2 _scale;
	public Vector2 scale
	{
		get
		{
			return _scaleChanged ? _scale : startScale;
		}
		set
		{
			// Assigning the current _scale (initially zero) returns before _scaleChanged is set,
			// so the getter keeps returning startScale.
			if (_scale == value)
				return;

			_scaleChanged = true;
			_scale = value;

			if (_mesh != null)
				_mesh.Adjust(_spriteArea, _scale, Vector2.zero, _uvArea);
		}
	}

	bool _opacityChanged;
	float _opacity = 1f;
	float _parentOpacity = 1f;
	float _effectiveOpacity = 1f;
	
	/// Sprite opacity. Default value is <c>1</c>. Value must be in <c>0-1</c> range.
	public float opacity
	{
		get
		{
			return _opacityChanged ? _opacity : startOpacity;
		}
		set
		{
			_opacityChanged = true;
			value = Mathf.Clamp01(value);
			if (Mathf.Abs(_opacity - value) < float.Epsilon) return; // protect from unneeded recalculation
			_opacity = value;
			if (!_started) return;
			RecalculateOpacity();
		}
	}
	
	/// <summary>
	/// Scaled bounds for the editor gizmo. A negative scale mirrors the rectangle: x -10, width 20
	/// with scale.x -2 gives x = -2 × (-10 + 20) = -20 and width 40.
	/// </summary>
	Rect GetGizmoSpriteArea ()
	{
		if (_spriteInfo != null)
		{
			Rect spriteArea = _spriteInfo.spriteArea;
			Vector2 scale = this.scale;
			if (scale != identityScale)
			{
				spriteArea.x = scale.x * (scale.x > 0f ? spriteArea.x : spriteArea.x + spriteArea.width);
				spriteArea.y = scale.y * (scale.y > 0f ? spriteArea.y : spriteArea.y + spriteArea.height);
				spriteArea.width *= Mathf.Abs(scale.x);
				spriteArea.height *= Mathf.Abs(scale.y);
			}
			return spriteArea;
		}
		return new Rect(0f, 0f, 0f, 0f);
	}

	bool _started;
	PPMaterial _material;
	PPSpriteInfo _spriteInfo;
	PPQuadMesh _mesh;
	MeshFilter _meshFilter;
	Renderer _meshRenderer;

	Rect _spriteArea;
	Rect _uvArea;

	/// <summary>
	/// Runs Start on demand so the sprite is loaded even before Unity calls Start. Returns the raw
	/// frame rectangle without correction or crop, or an empty rectangle when no sprite is loaded.
	/// </summary>
	public Rect GetSpriteArea ()
	{
		if (!_started)
			Start();
		return _spriteInfo != null ? _spriteInfo.spriteArea : default(Rect);
	}

	/// <summary>
	/// Reapplies a changed crop. Because it starts again from the sprite info, repeated calls do
	/// not add up the crop. It needs a started component with a loaded sprite.
	/// </summary>
	public void UpdateCrop ()
	{
		if (!_started)
			return;
		
		if (_spriteInfo == null) return;
		_spriteArea = _spriteInfo.spriteArea;
		_uvArea = _spriteInfo.uvArea;
		PPGraphicsCore.current.CorrectSpriteArea(ref _spriteArea);
		PPGraphicsCore.current.CorrectUVArea(ref _uvArea, _material != null ? _material.material.mainTexture : null);
		if (crop != null)
		{
			float k = _uvArea.width / _spriteArea.width;
			_uvArea.xMin += k * crop.left;
			_uvArea.xMax -= k * crop.right;
			
			k = _uvArea.height / _spriteArea.height;
			_uvArea.yMin += k * crop.bottom;
			_uvArea.yMax -= k * crop.top;
			
			_spriteArea.xMin += crop.left;
			_spriteArea.xMax -= crop.right;
			_spriteArea.yMin += crop.bottom;
			_spriteArea.yMax -= crop.top;
		}
		_mesh.Adjust(_spriteArea, _scale, Vector2.zero, _uvArea);
	}
	
	public void Start ()
	{
		if (_started) return;

		if (!_opacityChanged)
			opacity = Mathf.Clamp01(startOpacity);
		if (opacityController != null)
			opacityController.Register(this);
		
		// Scale is set before Init so that the mesh is acquired with it.
		if (!_scaleChanged)
			scale = startScale;

		Init();

		_started = true;
		
		// Applies the opacity stored earlier; this needs the renderer that Init found or added.
		RecalculateOpacity();
	}
	
	/// <summary>
	/// Asks the bundle to load the animation for startSprite ahead of use; does nothing without a
	/// bundle or a sprite name.
	/// </summary>
	public void Preload ()
	{
		if (spriteBundle != null && !string.IsNullOrEmpty(startSprite))
		{
			spriteBundle.PreloadAnimation(startSprite);
		}
	}

	/// <summary>
	/// Hides the renderer at an effective opacity of exactly 0. Otherwise it writes floor(256 ×
	/// opacity), capped at 255, into every vertex alpha, e.g. 0.25 gives 64.
	/// </summary>
	void RecalculateOpacity ()
	{
		_effectiveOpacity = PPUtilities.Mul01(_parentOpacity, _opacity);
		if (_effectiveOpacity == 0f)
		{
			_meshRenderer.enabled = false;
			return;
		}
		_meshRenderer.enabled = true;

		if (_mesh != null)
		{
			for (int i = _mesh.Colors.Length - 1; i >= 0; --i)
			{
				_mesh.Colors[i].a = (byte) Mathf.Clamp(Mathf.FloorToInt(256f * _effectiveOpacity), 0, 255);
			}
			_mesh.Mesh.colors32 = _mesh.Colors;
		}
	}

	/// <summary>
	/// Returns the mesh to the factory and releases the atlas material acquired in Init.
	/// </summary>
	void OnDestroy ()
	{
		if (_mesh != null)
		{
			PPQuadMeshFactory.Release(_mesh);
			_mesh = null;
		}
		if (opacityController != null)
			opacityController.Unregister(this);
		if (_material != null)
		{
			_material.Release();
			_material = null;
		}
	}

	/// <summary>
	/// The sprite is loaded only while _spriteInfo is null. startFrame is clamped to the animation,
	/// so 7 in a 5-frame animation selects atlas index startIndex + 4. Any material already held is
	/// released before the atlas material is acquired. When the animation is not found nothing is
	/// loaded, but the MeshFilter and MeshRenderer are still ensured.
	/// </summary>
	void Init ()
	{
		if (_spriteInfo == null &&
		    spriteBundle != null &&
		    !string.IsNullOrEmpty(startSprite))
		{
			PPSpriteAnimation animation;
			if (spriteBundle.FindAnimation(startSprite, out animation))
			{
				if (_material != null)
					_material.Release();
				_material = animation.atlas.AcquireMaterial();
				int frame = Mathf.Clamp(startFrame, 0, animation.frameCount - 1);
				_spriteInfo = animation.atlas.sprites[animation.startIndex + frame];
				_spriteArea = _spriteInfo.spriteArea;
				_uvArea = _spriteInfo.uvArea;
				PPGraphicsCore.current.CorrectSpriteArea(ref _spriteArea);
				PPGraphicsCore.current.CorrectUVArea(ref _uvArea, _material.material.mainTexture);
				if (crop != null)
				{
					float k = _uvArea.width / _spriteArea.width;
					_uvArea.xMin += k * crop.left;
					_uvArea.xMax -= k * crop.right;
					k = _uvArea.height / _spriteArea.height;
					_uvArea.yMin += k * crop.bottom;
					_uvArea.yMax -= k * crop.top;
					_spriteArea.xMin += crop.left;
					_spriteArea.xMax -= crop.right;
					_spriteArea.yMin += crop.bottom;
					_spriteArea.yMax -= crop.top;
				}
				_mesh = PPQuadMeshFactory.Acquire(_spriteArea, _scale, Vector2.zero, _uvArea, this);
			}
		}
		
		_meshFilter = GetComponent<MeshFilter>();
		if (_meshFilter == null)
			_meshFilter = gameObject.AddComponent<MeshFilter>();
		if (_mesh != null)
			_meshFilter.mesh = _mesh.Mesh;
		
		_meshRenderer = GetComponent<MeshRenderer>();
		if (_meshRenderer == null)
		{
			_meshRenderer = gameObject.AddComponent<MeshRenderer>();
			_meshRenderer.receiveShadows = false;
			_meshRenderer.castShadows = false;
		}
		if (_material != null)
			_meshRenderer.sharedMaterial = _material.material;
	}

	/// <summary>
	/// Drops the mesh and sprite info so that Init loads the sprite and its material again.
	/// </summary>
	[ContextMenu("Refresh Graphics")]
	public void RefreshGraphicsInEditor ()
	{
		PPQuadMeshFactory.Release(_mesh);
		_mesh = null;
		_spriteInfo = null;
		Init();
	}

	/// <summary>
	/// In edit mode only, draws a fully transparent cube over the scaled sprite area in local
	/// space, giving the object a gizmo shape with no visible outline.
	/// </summary>
	void OnDrawGizmos ()
	{
		if (Application.isPlaying)
			return;

		Rect spriteArea = GetGizmoSpriteArea();
		Gizmos.color = Color.clear;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawCube(spriteArea.center, new Vector3(spriteArea.width, spriteArea.height, 0f));
	}
}

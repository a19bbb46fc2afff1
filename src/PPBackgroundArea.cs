/*
 * Draws a centred rectangular quad of a given size with one material, faded by its own opacity
 * combined with a parent controller's value. OnEnable and Start both lead to Init, which picks the
 * material, builds or reshapes a pooled quad from PPQuadMeshFactory and wires it into the
 * MeshFilter and MeshRenderer. OnDisable hands the material and mesh back. Opacity and size
 * changes made before Start are only stored, and are applied once _started is set. The material is
 * either a shared PPMaterial that is retained and released, or a private instance, flagged by
 * _ownMaterial, that this component destroys itself.
 */
using UnityEngine;

[AddComponentMenu("PP Graphics/Background Area")]
[ExecuteInEditMode]
public class PPBackgroundArea : MonoBehaviour, IPPOpacityControllable, IPPTextureEventListener
{
	public Texture texture;
	public PPTextureBundle textureBundle;
	public Material material;
	public Vector2 size;
	public Rect uvArea = new Rect(0f, 0f, 1f, 1f);
	public PPOpacityController opacityController;
	public float startOpacity = 1f;

	/// <summary>
	/// Rebuilds the quad when the texture changes: the sprite area is centred on the origin and the
	/// UV area covers the whole texture. It is skipped until Init has produced both a material and
	/// a mesh.
	/// </summary>
	void IPPTextureEventListener.TextureUpdated (object handle, Texture texture)
	{
		if (_material == null || _mesh == null)
			return;

		Rect spriteArea = new Rect(- 0.5f * size.x, - 0.5f * size.y, size.x, size.y);
		PPGraphicsCore.current.CorrectSpriteArea(ref spriteArea);
		
		Rect uvArea = new Rect(0f, 0f, 1f, 1f);
		PPGraphicsCore.current.CorrectUVArea(ref uvArea, _material.mainTexture);
		
		_mesh.Adjust(spriteArea, Vector2.one, Vector2.zero, uvArea);
	}

	bool _started;
	Material _material;
	PPMaterial _ppmaterial;
	PPQuadMesh _mesh;

	Renderer _renderer;
	MeshFilter _filter;

	bool _opacityChanged;
	float _opacity = 1f;
	float _parentOpacity = 1f;
	float _effectiveOpacity = 1f;
	
	/// <summary>
	/// Remembered so that a PPMaterial acquired later in Init is also asked to unload.
	/// </summary>
	bool _requireUnload;
	/// <summary>
	/// True only for the material Init creates from texture; OnDisable and SetMaterial destroy that
	/// one, and shared materials are never destroyed here.
	/// </summary>
	bool _ownMaterial;
	
	/// Background opacity. Default value is <c>1</c>. Value must be in <c>0-1</c> range.
	public float opacity
	{
		get
		{
			return _opacityChanged ? _opacity : startOpacity;
		}
		set
		{
			// Set even when the value is unchanged, so the getter stops falling back to
			// startOpacity.
			_opacityChanged = true;
			value = Mathf.Clamp01(value);
			if (Mathf.Abs(_opacity - value) < float.Epsilon) return; // protect from unneeded recalculation
			_opacity = value;
			if (!_started) return;
			RecalculateOpacity();
		}
	}
	
	public Vector2 backgroundSize
	{
		get
		{
			return size;
		}
		set
		{
			if (size == value) return;
			size = value; // no cloning
			if (!_started) return;
			RecalculateSize();
		}
	}
	
	public void RequireUnload ()
	{
		_requireUnload = true;
		if (_ppmaterial != null)
			_ppmaterial.RequireUnload();
	}
	
	/// <summary>
	/// Writes the uvArea field into the four mesh UVs as is, without CorrectUVArea: vertex 0 gets
	/// (xMin, yMax), 1 gets (xMin, yMin), 2 gets (xMax, yMin) and 3 gets (xMax, yMax). It then
	/// pushes the array to the Unity mesh.
	/// </summary>
	public void UpdateUV ()
	{
		if (_mesh == null) return;
		_mesh.UVs[0].x = uvArea.xMin;
		_mesh.UVs[0].y = uvArea.yMax;
		_mesh.UVs[1].x = uvArea.xMin;
		_mesh.UVs[1].y = uvArea.yMin;
		_mesh.UVs[2].x = uvArea.xMax;
		_mesh.UVs[2].y = uvArea.yMin;
		_mesh.UVs[3].x = uvArea.xMax;
		_mesh.UVs[3].y = uvArea.yMax;
		_mesh.Mesh.uv = _mesh.UVs;
	}
	
	/// <summary>
	/// The new PPMaterial is retained before the old one is released, and any privately created
	/// material is destroyed, so afterwards _ownMaterial is false. Passing the current material
	/// again does nothing.
	/// </summary>
	public void SetMaterial (PPMaterial material)
	{
		if (_ppmaterial == material)
			return;
		_requireUnload = false; // not persisted currently
		material.Retain();
		if (_renderer != null)
			_renderer.sharedMaterial = material.material;
		if (_ppmaterial != null)
			_ppmaterial.Release();
		_ppmaterial = material;
		if (_material != null && _ownMaterial)
			DestroyImmediate(_material);
		_material = material.material;
		_ownMaterial = false;
	}

	void Start ()
	{
		if (_started) return;
		
		// Assigning through the property marks opacity as changed, so later reads return this
		// clamped value.
		if (!_opacityChanged)
			opacity = Mathf.Clamp01(startOpacity);
		if (opacityController != null)
			opacityController.Register(this);

		_started = true;
		
		// OnEnable has already run Init by this point, so the _renderer that RecalculateOpacity
		// uses is set.
		RecalculateOpacity();
		
		Init();
	}

	void OnEnable ()
	{
		// A mesh left from an earlier enable goes back to the factory so that Init acquires a
		// fresh one.
		if (_mesh != null)
		{
			PPQuadMeshFactory.Release(_mesh);
			_mesh = null;
		}
		Init();
		// The fresh quad is white and opaque, so the opacity is applied again once started.
		if (_started) RecalculateOpacity();
	}

	void OnDisable ()
	{
		// release material and mesh references to avoid leaks
		if (_renderer != null)
			_renderer.sharedMaterial = null;
		// A shared PPMaterial is released rather than destroyed; only a material owned by this
		// component is destroyed.
		if (_ppmaterial != null)
		{
			_ppmaterial.Release();
			_ppmaterial = null;
		}
		else if (_material != null && _ownMaterial)
			DestroyImmediate(_material);
		_material = null;
		_ownMaterial = false;
		if (_filter != null)
			_filter.sharedMesh = null;
		if (_mesh != null)
		{
			PPQuadMeshFactory.Release(_mesh);
			_mesh = null;
		}
	}

	void OnDestroy ()
	{
		if (opacityController != null)
			opacityController.Unregister(this);
	}
	
	/// <summary>
	/// Material order: an existing PPMaterial, then a material already held, then the material
	/// field, then a PPMaterial acquired from textureBundle, and last a hidden copy of the default
	/// material with texture as its main texture. With a material, a size (200, 100) becomes a
	/// rectangle at x -100, y -50, and the quad is acquired or adjusted to it. The MeshFilter and
	/// MeshRenderer are found or added either way.
	/// </summary>
	void Init ()
	{
		if (_ppmaterial != null)
		{
			_material = _ppmaterial.material;
			_ownMaterial = false;
		}
		else if (_material == null && material != null)
		{
			_material = material;
			_ownMaterial = false;
		}
		else if (_material == null && textureBundle != null)
		{
			_ppmaterial = textureBundle.AcquireMaterial();
			if (_requireUnload)
				_ppmaterial.RequireUnload();
			_material = _ppmaterial.material;
			_ownMaterial = false;
		}
		else if (_material == null && texture != null)
		{
			_material = new Material(PPGraphicsCore.current.configuration.GetDefaultMaterial());
			_material.hideFlags = HideFlags.HideAndDontSave;
			_material.mainTexture = texture;
			_ownMaterial = true;
		}

		if (_material != null)
		{
			Rect spriteArea = new Rect(- 0.5f * size.x, - 0.5f * size.y, size.x, size.y);
			PPGraphicsCore.current.CorrectSpriteArea(ref spriteArea);
			
			Rect uvArea = this.uvArea;
			PPGraphicsCore.current.CorrectUVArea(ref uvArea, _material.mainTexture);
			
			if (_mesh == null)
			{
				_mesh = PPQuadMeshFactory.Acquire(spriteArea, Vector2.one, Vector2.zero, uvArea, this);
			}
			else
			{
				_mesh.Adjust(spriteArea, Vector2.one, Vector2.zero, uvArea);
			}
		}
		
		_filter = GetComponent<MeshFilter>();
		if (_filter == null)
			_filter = gameObject.AddComponent<MeshFilter>();
		if (_mesh != null)
			_filter.sharedMesh = _mesh.Mesh;

		_renderer = GetComponent<MeshRenderer>();
		if (_renderer == null)
		{
			_renderer = gameObject.AddComponent<MeshRenderer>();
			_renderer.receiveShadows = false;
			_renderer.castShadows = false;
		}
		if (_material != null)
			_renderer.sharedMaterial = _material;
	}
	
	/// <summary>
	/// Combines parent and own opacity with PPUtilities.Mul01. At exactly 0 the renderer is
	/// switched off; otherwise every vertex alpha becomes floor(256 × opacity) capped at 255, e.g.
	/// 0.5 gives 128 and 1 gives 255.
	/// </summary>
	void RecalculateOpacity ()
	{
		_effectiveOpacity = PPUtilities.Mul01(_parentOpacity, _opacity);
		if (_effectiveOpacity == 0f)
		{
			_renderer.enabled = false;
			return;
		}
		_renderer.enabled = true;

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
	/// Reshapes only an existing mesh; CorrectUVArea is skipped when no material is set.
	/// </summary>
	void RecalculateSize ()
	{
		if (_mesh == null) return;

		Rect spriteArea = new Rect(- 0.5f * size.x, - 0.5f * size.y, size.x, size.y);
		PPGraphicsCore.current.CorrectSpriteArea(ref spriteArea);
		
		Rect uvArea = this.uvArea;
		if (_material != null)
			PPGraphicsCore.current.CorrectUVArea(ref uvArea, _material.mainTexture);
		
		_mesh.Adjust(spriteArea, Vector2.one, Vector2.zero, uvArea);
	}
	
	/// Sets opacity.
	public void ControllerOpacityChanged (float value)
	{
		// Stored even before Start, so the first RecalculateOpacity in Start already includes it.
		_parentOpacity = value;
		
		// do nothing, proceed at start if Start has not been called yet
		if (_started) RecalculateOpacity();
	}
}

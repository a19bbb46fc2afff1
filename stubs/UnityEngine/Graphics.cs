// Stand-in for the Unity engine: cameras, with Unity's orthographic maths, and the graphics types
// as data holders. Nothing is rendered here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;

		/// <summary>
		/// Always the whole screen's ratio and read-only here; in Unity aspect can be set and
		/// otherwise follows the camera's viewport rect.
		/// </summary>
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>
		/// The first enabled camera on a GameObject tagged MainCamera.
		/// </summary>
		public static Camera main
		{
			get
			{
				foreach (var camera in allCameras)
				{
					if (camera.gameObject.tag == "MainCamera")
						return camera;
				}
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				var list = new List<Camera>();
				foreach (var go in Host.gameObjects)
				{
					foreach (var c in go.components)
					{
						var camera = c as Camera;
						if (camera != null && camera.enabled && go.activeSelf && !camera.destroyed)
							list.Add(camera);
					}
				}
				return list.ToArray();
			}
		}

		/// <summary>
		/// An orthographic camera looking along +z: the screen's centre is the camera's position,
		/// its height spans twice orthographicSize.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			// Rotation, projection mode and viewport are ignored here, while Unity applies all
			// three; e.g. with orthographicSize 5 on a 1280 by 800 screen, x 0 maps to the
			// camera's x minus 8 and x 1280 to plus 8.
			var origin = transform.position;
			return new Vector3(
				origin.x + (2f * position.x / Screen.width - 1f) * orthographicSize * aspect,
				origin.y + (2f * position.y / Screen.height - 1f) * orthographicSize,
				origin.z + position.z);
		}
	}

	public sealed class Mesh : Object
	{
		Color32[] _colors32 = new Color32[0];
		List<int[]> _submeshes = new List<int[]> { new int[0] };

		/// <summary>
		/// vertices, uv and normals hand back the stored array, unlike Unity, which returns a new
		/// copy on every read.
		/// </summary>
		public Vector3[] vertices { get; set; }
		public Vector2[] uv { get; set; }
		public Vector3[] normals { get; set; }

		/// <summary>
		/// Read as a copy, as in Unity.
		/// </summary>
		public Color32[] colors32 { get { return (Color32[])_colors32.Clone(); } set { _colors32 = (Color32[])value.Clone(); } }

		public int subMeshCount
		{
			get { return _submeshes.Count; }
			set
			{
				while (_submeshes.Count < value)
					_submeshes.Add(new int[0]);
				_submeshes.RemoveRange(value, _submeshes.Count - value);
			}
		}

		/// <summary>
		/// All submeshes' triangles; setting it leaves one submesh.
		/// </summary>
		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				foreach (var s in _submeshes)
					all.AddRange(s);
				return all.ToArray();
			}
			set { _submeshes = new List<int[]> { (int[])value.Clone() }; }
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			_submeshes[submesh] = (int[])triangles.Clone();
		}

		public void Clear()
		{
			vertices = null;
			uv = null;
			normals = null;
			_colors32 = new Color32[0];
			_submeshes = new List<int[]> { new int[0] };
		}

		/// <summary>
		/// Nothing culls by bounds here.
		/// </summary>
		public void RecalculateBounds()
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		/// <summary>
		/// Returns the shared mesh itself, unlike Unity, where reading mesh first gives the filter
		/// its own copy of the shared mesh.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Renderer : Component
	{
		Material[] _materials = new Material[0];

		public bool enabled { get; set; }
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }

		public Renderer()
		{
			enabled = true;
			castShadows = true;
			receiveShadows = true;
		}

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set
			{
				if (_materials.Length == 0)
					_materials = new Material[1];
				_materials[0] = value;
			}
		}

		public Material[] sharedMaterials { get { return (Material[])_materials.Clone(); } set { _materials = (Material[])value.Clone(); } }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Material : Object
	{
		const string MainTexture = "_MainTex";
		readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (var pair in source._textures)
				_textures[pair.Key] = pair.Value;
			foreach (var pair in source._offsets)
				_offsets[pair.Key] = pair.Value;
			foreach (var pair in source._scales)
				_scales[pair.Key] = pair.Value;
		}

		public Shader shader { get; private set; }

		public Texture mainTexture { get { return GetTexture(MainTexture); } set { _textures[MainTexture] = value; } }

		public Vector2 mainTextureOffset { get { return GetTextureOffset(MainTexture); } set { SetTextureOffset(MainTexture, value); } }

		public Vector2 mainTextureScale
		{
			get
			{
				Vector2 scale;
				return _scales.TryGetValue(MainTexture, out scale) ? scale : Vector2.one;
			}
			set { _scales[MainTexture] = value; }
		}

		/// <summary>
		/// A property that the shader declares or that was set on this material.
		/// </summary>
		public bool HasProperty(string propertyName)
		{
			return _textures.ContainsKey(propertyName) || (shader != null && shader.properties.Contains(propertyName));
		}

		public Texture GetTexture(string propertyName)
		{
			Texture texture;
			return _textures.TryGetValue(propertyName, out texture) ? texture : null;
		}

		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 offset;
			return _offsets.TryGetValue(propertyName, out offset) ? offset : Vector2.zero;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			_offsets[propertyName] = offset;
		}
	}

	/// <summary>
	/// Shaders are the .shader files in the Shaders folder beside the running program; Find reads
	/// the name and the properties that each declares.
	/// </summary>
	public sealed class Shader : Object
	{
		static Dictionary<string, Shader> _shaders;

		internal readonly HashSet<string> properties = new HashSet<string>();

		public static Shader Find(string name)
		{
			if (_shaders == null)
			{
				_shaders = new Dictionary<string, Shader>();
				var folder = Path.Combine(AppContext.BaseDirectory, "Shaders");
				if (Directory.Exists(folder))
				{
					foreach (var file in Directory.GetFiles(folder, "*.shader"))
					{
						var source = File.ReadAllText(file);
						var shader = new Shader { name = Regex.Match(source, "Shader\\s+\"([^\"]+)\"").Groups[1].Value };
						foreach (Match m in Regex.Matches(source, "(?m)^\\s*(_\\w+)\\s*\\("))
							shader.properties.Add(m.Groups[1].Value);
						_shaders[shader.name] = shader;
					}
				}
			}
			Shader found;
			return _shaders.TryGetValue(name, out found) ? found : null;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public sealed class Font : Object
	{
		public Material material { get; set; }
	}

	public sealed class TextMesh : Component
	{
		public TextMesh()
		{
			color = Color.white;
			characterSize = 1f;
		}

		public string text { get; set; }
		public Color color { get; set; }
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public float characterSize { get; set; }
	}

	/// <summary>
	/// Editor drawing: nothing is drawn here.
	/// </summary>
	public static class Gizmos
	{
		public static Color color { get; set; }
		public static Matrix4x4 matrix { get; set; }

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}
	}
}

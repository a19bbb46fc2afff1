// Stand-in for the Unity engine: Resources reads the files of the Resources folder beside the
// running program, and TextAsset holds a text file's contents.
using System;
using System.IO;
using System.Text;
using LitJson;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		/// <summary>
		/// Finds the file named as the path plus one extension: a font file or a Font asked for
		/// gives a Font, a ScriptableObject asked for is filled from the file's JSON, anything else
		/// is a TextAsset. A missing file, or one of another type, gives null.
		/// </summary>
		public static Object Load(string path, Type type)
		{
			var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			var folder = Path.GetDirectoryName(full);
			var name = Path.GetFileName(full);
			if (!Directory.Exists(folder))
				return null;
			foreach (var file in Directory.GetFiles(folder, name + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(file) != name)
					continue;
				var extension = Path.GetExtension(file);
				Object asset;
				if (type == typeof(Font) || extension == ".ttf" || extension == ".otf")
					asset = new Font { material = new Material((Shader)null) };
				else if (typeof(ScriptableObject).IsAssignableFrom(type))
					asset = (Object)JsonMapper.ToObject(File.ReadAllText(file), type);
				else
					asset = new TextAsset(File.ReadAllBytes(file));
				asset.name = name;
				return type.IsInstanceOfType(asset) ? asset : null;
			}
			return null;
		}

		/// <summary>
		/// Frees the asset's data; Unity reloads it when it is used again.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			assetToUnload.unloaded = true;
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(byte[] bytes)
		{
			this.bytes = bytes;
		}

		public byte[] bytes { get; private set; }

		public string text { get { return Encoding.UTF8.GetString(bytes); } }
	}
}

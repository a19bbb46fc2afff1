// Stand-in for the Unity engine: what the device and the player report. The host sets the screen,
// the frame's touches, keys and mouse, and the device's answers; PlayerPrefs keeps a file.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace UnityEngine
{
	public static class Screen
	{
		static Screen()
		{
			width = 1024;
			height = 768;
		}

		public static int width { get; set; }
		public static int height { get; set; }
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>
	/// Touches and released keys last one frame; the mouse keeps its state until the host changes it.
	/// </summary>
	public static class Input
	{
		static Touch[] _touches = new Touch[0];
		static readonly HashSet<KeyCode> _keysUp = new HashSet<KeyCode>();
		static bool _button, _buttonBefore;

		public static int touchCount { get { return _touches.Length; } }

		public static Touch GetTouch(int index)
		{
			return _touches[index];
		}

		public static void SetTouches(params Touch[] touches)
		{
			_touches = touches;
		}

		public static void SetKeyUp(KeyCode key)
		{
			_keysUp.Add(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return _keysUp.Contains(key);
		}

		public static Vector3 mousePosition { get; set; }

		/// <summary>
		/// False, as on a phone, unless the host says a mouse is there.
		/// </summary>
		public static bool mousePresent { get; set; }

		/// <summary>
		/// Holds or lets go of the left button (the only one here).
		/// </summary>
		public static void SetMouseButton(bool held)
		{
			_button = held;
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && _button;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && _button && !_buttonBefore;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && !_button && _buttonBefore;
		}

		internal static void EndFrame()
		{
			_touches = new Touch[0];
			_keysUp.Clear();
			_buttonBefore = _button;
		}

		internal static void Reset()
		{
			EndFrame();
			_button = _buttonBefore = false;
			mousePresent = false;
		}
	}

	public static class Time
	{
		public static int frameCount { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public static class SystemInfo
	{
		static SystemInfo()
		{
			graphicsDeviceVersion = "OpenGL ES 2.0";
		}

		public static string graphicsDeviceVersion { get; set; }
	}

	public static class Application
	{
		static Application()
		{
			persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
			systemLanguage = SystemLanguage.English;
			genuine = true;
		}

		public static int targetFrameRate { get; set; }

		public static bool isPlaying { get { return true; } }

		public static string persistentDataPath { get; set; }

		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static SystemLanguage systemLanguage { get; set; }

		public static bool genuine { get; set; }

		public static bool genuineCheckAvailable { get; set; }
	}

	/// <summary>
	/// Kept in PlayerPrefs.json under Application.persistentDataPath.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> _values;
		static string _file;

		static Dictionary<string, string> values
		{
			get
			{
				var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (_values == null || _file != file)
				{
					_file = file;
					_values = File.Exists(file) ? JsonMapper.ToObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				}
				return _values;
			}
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string value;
			return values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			values[key] = value;
		}

		public static bool HasKey(string key)
		{
			return values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			values.Remove(key);
		}

		public static void Save()
		{
			var json = JsonMapper.ToJson(values);
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(_file, json);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}
}

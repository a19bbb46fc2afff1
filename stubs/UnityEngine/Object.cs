// Stand-in for the Unity engine: objects, GameObjects and components, with Unity's lifecycle.
// Not the engine: Host runs the frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int _nextId;
		readonly int _id = ++_nextId;
		internal bool destroyed;
		internal bool unloaded;
		string _name = string.Empty;

		public virtual string name { get { return _name; } set { _name = value; } }

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return _id;
		}

		/// <summary>
		/// A destroyed object compares equal to null, as in Unity.
		/// </summary>
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return (object)o != null && !o.destroyed;
		}

		/// <summary>
		/// Done at the end of the frame.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj)
				Host.pendingDestroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			Host.DestroyNow(obj);
		}

		/// <summary>
		/// No scene is loaded or unloaded here, so every object already lives on.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (var go in Host.gameObjects)
			{
				if (!go.activeSelf)
					continue;
				var c = go.GetComponent(type);
				if (c)
					return c;
			}
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			activeSelf = true;
			tag = "Untagged";
			Host.gameObjects.Add(this);
			transform = AddComponent<Transform>();
		}

		/// <summary>
		/// Any string is accepted, unlike Unity, which throws when the tag is not defined in the
		/// project.
		/// </summary>
		public string tag { get; set; }

		public Transform transform { get; private set; }

		public bool activeSelf { get; private set; }

		/// <summary>
		/// Components added to an inactive GameObject wake when it is activated, as after a scene
		/// load, so the host can set their fields first.
		/// </summary>
		public void SetActive(bool value)
		{
			if (activeSelf == value)
				return;
			if (!value)
			{
				foreach (var c in components.ToArray())
					Host.Disable(c);
			}
			activeSelf = value;
			if (!value)
				return;
			foreach (var c in components.ToArray())
			{
				if (!c.awoken)
					Host.Wake(c);
				else
					Host.Enable(c);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (var t in required.types)
				{
					if (t != null && !GetComponent(t))
						AddComponent(t);
				}
			}
			var component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			components.Add(component);
			if (activeSelf)
				Host.Wake(component);
			return component;
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Send(methodName, Host.NoArgument, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Send(methodName, value, options);
		}

		void Send(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (var c in components.ToArray())
			{
				if (c is MonoBehaviour && !c.destroyed)
					received |= Host.Invoke(c, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			foreach (var go in Host.gameObjects)
			{
				// Only the whole name of an active object matches here; Unity also accepts a
				// slash-separated path and checks activeInHierarchy.
				if (go.activeSelf && go.name == name)
					return go;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal bool awoken;

		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return gameObject.GetComponent(type);
		}

		public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			gameObject.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			gameObject.SendMessage(methodName, value, options);
		}
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		internal bool started;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
					return;
				if (!value)
					Host.Disable(this);
				_enabled = value;
				if (value)
					Host.Enable(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			var instance = (ScriptableObject)Activator.CreateInstance(type, true);
			Host.Invoke(instance, "Awake", Host.NoArgument);
			Host.Invoke(instance, "OnEnable", Host.NoArgument);
			return instance;
		}
	}

	public class Transform : Component
	{
		public Vector3 position { get; set; }

		/// <summary>
		/// Only the position goes in here; Unity's matrix also carries rotation, scale and the
		/// parent's transform.
		/// </summary>
		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.Translate(position); } }
	}
}

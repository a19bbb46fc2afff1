// Stand-in for the Unity engine: the host's part. Runs frames as Unity does (queued Java messages,
// Start, Update, then the pending Destroy calls), pauses and resumes, and clears the scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public static class Host
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly object NoArgument = new object();

		static readonly Queue<string[]> _messages = new Queue<string[]>();
		static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

		/// <summary>
		/// Runs one frame: the messages the Java side sent, Start for each behaviour not yet
		/// started, Update for each enabled one, then the Destroy calls of the frame.
		/// </summary>
		public static void RunFrame(float deltaTime = 1f / 60f)
		{
			Time.frameCount++;
			Time.deltaTime = deltaTime;

			while (_messages.Count > 0)
			{
				var message = _messages.Dequeue();
				var target = GameObject.Find(message[0]);
				if (target != null)
					target.SendMessage(message[1], message[2]);
				else
					Debug.LogError("SendMessage: object " + message[0] + " not found!");
			}

			var behaviours = ActiveBehaviours();
			foreach (var b in behaviours)
			{
				if (b && !b.started && b.enabled && b.gameObject.activeSelf)
				{
					b.started = true;
					Invoke(b, "Start", NoArgument);
				}
			}
			foreach (var b in behaviours)
			{
				if (b && b.started && b.enabled && b.gameObject.activeSelf)
					Invoke(b, "Update", NoArgument);
			}

			while (pendingDestroy.Count > 0)
			{
				var obj = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				DestroyNow(obj);
			}
			Input.EndFrame();
		}

		/// <summary>
		/// The player going to the background (true) or coming back (false).
		/// </summary>
		public static void Pause(bool paused)
		{
			foreach (var b in ActiveBehaviours())
				Invoke(b, "OnApplicationPause", paused);
		}

		/// <summary>
		/// Destroys every GameObject, as quitting the player does, and drops queued input and messages.
		/// </summary>
		public static void Reset()
		{
			foreach (var go in gameObjects.ToArray())
				DestroyNow(go);
			pendingDestroy.Clear();
			_messages.Clear();
			Input.Reset();
		}

		internal static void QueueMessage(string gameObject, string method, string message)
		{
			_messages.Enqueue(new[] { gameObject, method, message });
		}

		static List<MonoBehaviour> ActiveBehaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in gameObjects.ToArray())
			{
				if (!go.activeSelf)
					continue;
				foreach (var c in go.components)
				{
					var b = c as MonoBehaviour;
					if (b != null)
						list.Add(b);
				}
			}
			return list;
		}

		internal static void Wake(Component c)
		{
			c.awoken = true;
			Invoke(c, "Awake", NoArgument);
			Enable(c);
		}

		internal static void Enable(Component c)
		{
			var b = c as Behaviour;
			if (b != null && b.awoken && b.enabled && !b.destroyed && b.gameObject.activeSelf)
				Invoke(b, "OnEnable", NoArgument);
		}

		internal static void Disable(Component c)
		{
			var b = c as Behaviour;
			if (b != null && b.awoken && b.enabled && !b.destroyed && b.gameObject.activeSelf)
				Invoke(b, "OnDisable", NoArgument);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj)
				return;
			var go = obj as GameObject;
			var component = obj as Component;
			if (go != null)
			{
				foreach (var c in go.components.ToArray())
					DestroyNow(c);
				gameObjects.Remove(go);
			}
			else if (component != null)
			{
				if (component.awoken)
				{
					Disable(component);
					Invoke(component, "OnDestroy", NoArgument);
				}
				component.gameObject.components.Remove(component);
			}
			else if (obj is ScriptableObject)
			{
				Invoke(obj, "OnDisable", NoArgument);
				Invoke(obj, "OnDestroy", NoArgument);
			}
			obj.destroyed = true;
		}

		/// <summary>
		/// Runs a message: the most derived method of that name on the class or its bases, of any
		/// access, taking the argument if one is given (or nothing).
		/// </summary>
		internal static bool Invoke(object target, string name, object argument)
		{
			bool hasArgument = argument != NoArgument;
			var key = target.GetType().FullName + ":" + name + ":" + hasArgument;
			MethodInfo method;
			if (!_methods.TryGetValue(key, out method))
				_methods[key] = method = FindMethod(target.GetType(), name, hasArgument ? 1 : 0) ?? (hasArgument ? FindMethod(target.GetType(), name, 0) : null);
			if (method == null)
				return false;
			try
			{
				method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
			return true;
		}

		static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount)
						return m;
				}
			}
			return null;
		}
	}
}

// Stand-in for the Unity engine: its Java bridge. A Java class name reaches the C# class of that
// name under stubs/java/ (namespace for package), which stands in for the Java class.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		internal Type type;
		internal object instance;

		public AndroidJavaObject(string className, params object[] args)
		{
			type = FindClass(className);
			try
			{
				instance = Activator.CreateInstance(type, Unwrap(args));
			}
			catch (MissingMethodException)
			{
				throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " takes " + args.Length + " arguments");
			}
		}

		internal AndroidJavaObject(Type type, object instance)
		{
			this.type = type;
			this.instance = instance;
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(instance, methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Result<T>(Invoke(instance, methodName, args));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Invoke(null, methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Result<T>(Invoke(null, methodName, args));
		}

		public T Get<T>(string fieldName)
		{
			return Result<T>(Field(fieldName, false).GetValue(instance));
		}

		public T GetStatic<T>(string fieldName)
		{
			return Result<T>(Field(fieldName, true).GetValue(null));
		}

		public void SetStatic<T>(string fieldName, T value)
		{
			Field(fieldName, true).SetValue(null, value);
		}

		/// <summary>
		/// Drops this reference to the Java object; the object itself lives on where others hold it.
		/// </summary>
		public void Dispose()
		{
			instance = null;
		}

		internal static Type FindClass(string className)
		{
			var found = typeof(AndroidJavaObject).Assembly.GetType(className);
			if (found == null)
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			return found;
		}

		FieldInfo Field(string fieldName, bool isStatic)
		{
			var field = type.GetField(fieldName, BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance));
			if (field == null)
				throw new AndroidJavaException("java.lang.NoSuchFieldError: " + type.FullName + "." + fieldName);
			return field;
		}

		object Invoke(object target, string methodName, object[] args)
		{
			args = Unwrap(args);
			var flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			foreach (var method in type.GetMethods(flags))
			{
				if (method.Name != methodName || !Accepts(method.GetParameters(), args))
					continue;
				try
				{
					return method.Invoke(target, args);
				}
				catch (TargetInvocationException e)
				{
					// A .NET exception from the called method reaches the caller with its own type
					// here, unlike Unity, where an exception thrown in Java comes back as an
					// AndroidJavaException.
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
			throw new AndroidJavaException("java.lang.NoSuchMethodError: " + type.FullName + "." + methodName);
		}

		static bool Accepts(ParameterInfo[] parameters, object[] args)
		{
			if (parameters.Length != args.Length)
				return false;
			for (int i = 0; i < args.Length; i++)
			{
				var p = parameters[i].ParameterType;
				if (args[i] == null ? p.IsValueType : !p.IsInstanceOfType(args[i]))
					return false;
			}
			return true;
		}

		static object[] Unwrap(object[] args)
		{
			var result = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				var wrapped = args[i] as AndroidJavaObject;
				result[i] = wrapped != null ? wrapped.instance : args[i];
			}
			return result;
		}

		static T Result<T>(object value)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return value == null ? default(T) : (T)(object)new AndroidJavaObject(value.GetType(), value);
			if (value == null)
				return default(T);
			if (value is T)
				return (T)value;
			return (T)Convert.ChangeType(value, typeof(T));
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(FindClass(className), null)
		{
		}
	}
}

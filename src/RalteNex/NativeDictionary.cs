/*
 * Wraps a Java HashMap behind an object handle: Create makes one, AddString puts string pairs, and
 * Free disposes the Java reference.
 */
using UnityEngine;

namespace RalteNex
{
	public static class NativeDictionary
	{
		public static object Create (int capacity)
		{
			return new AndroidJavaObject ("java.util.HashMap", capacity);
		}

		public static void Free (object handle)
		{
			((AndroidJavaObject)handle).Dispose ();
		}

		public static void AddString (object handle, string key, string value)
		{
			((AndroidJavaObject)handle).Call<string> ("put", key, value);
		}
	}
}

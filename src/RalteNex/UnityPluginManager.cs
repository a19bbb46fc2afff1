/*
 * Caches the Java callback manager singleton, fetched once through getInstance, and holds a table
 * of one-shot callbacks keyed by id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex
{
	public static class UnityPluginManager
	{
		private static AndroidJavaObject _plugin;

		private static Dictionary<string, object> callbacks = new Dictionary<string, object> ();

		public static AndroidJavaObject plugin {
			get {
				if (_plugin == null) {
					using (var pluginClass = new AndroidJavaClass ("com.belsafen.tech.core.UnityCallbackManager")) {
						_plugin = pluginClass.CallStatic<AndroidJavaObject> ("getInstance");
					}
				}
				return _plugin;
			}
		}

		public static void StoreCallback<T> (string id, T callback)
		{
			if (id == null || callback == null)
				return;
			// A null id or callback stores nothing; a repeated id replaces the earlier callback.
			callbacks [id] = callback;
		}

		public static T ExtractCallback<T> (string id)
		{
			if (id == null)
				return default(T);
			object o;
			if (!callbacks.TryGetValue (id, out o))
				return default(T);
			// Removed on extraction, so each stored callback is returned once; a wrong T throws
			// InvalidCastException.
			callbacks.Remove (id);
			if (o == null)
				return default(T);
			return (T)o;
		}

		public static class Android
		{
			public static AndroidJavaObject RecoverData (string id)
			{
				return plugin.Call<AndroidJavaObject> ("recoverData", id);
			}
		}
	}
}

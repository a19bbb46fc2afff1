// Stand-in for the Java class java.util.HashMap, reached through the engine stand-in's Java bridge.
using System.Collections.Generic;

namespace java.util
{
	public class HashMap
	{
		internal readonly Dictionary<object, object> entries;

		public HashMap(int initialCapacity)
		{
			entries = new Dictionary<object, object>(initialCapacity);
		}

		/// <summary>
		/// Returns the value that the key had before, or null.
		/// </summary>
		public object put(object key, object value)
		{
			object previous;
			entries.TryGetValue(key, out previous);
			entries[key] = value;
			return previous;
		}
	}
}

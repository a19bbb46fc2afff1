// Stand-in for the game's Java callback manager: data that another Java stand-in stores for a
// callback, kept until C# recovers it by id.
using System.Collections.Generic;

namespace com.belsafen.tech.core
{
	public class UnityCallbackManager
	{
		static readonly UnityCallbackManager instance = new UnityCallbackManager();

		readonly Dictionary<string, object> data = new Dictionary<string, object>();
		int lastId;

		public static UnityCallbackManager getInstance()
		{
			return instance;
		}

		/// <summary>
		/// Returns the data stored under the id and forgets it.
		/// </summary>
		public object recoverData(string id)
		{
			object value;
			if (!data.TryGetValue(id, out value))
				return null;
			data.Remove(id);
			return value;
		}

		internal string storeData(object value)
		{
			var id = (++lastId).ToString();
			data[id] = value;
			return id;
		}
	}
}

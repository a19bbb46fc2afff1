/*
 * Serializable data: a component holds an owner reference and node entries, each with a Unity
 * object reference, a remember flag and string key/value pairs.
 */
using UnityEngine;

namespace RalteNex.NodeEditor
{
	/// <summary>
	/// Node container data.
	/// </summary>
	public class NodeContainerData : MonoBehaviour
	{
		public Object owner;

		public NodeContainerDataItem[] data;
	}

	[System.Serializable]
	public class NodeContainerDataItem
	{
		public Object node;

		public bool remember;
		
		public NodeContainerDataItemValue[] values;
	}

	[System.Serializable]
	public class NodeContainerDataItemValue
	{
		public string key;
		public string value;
	}
}

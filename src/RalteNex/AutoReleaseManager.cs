/*
 * Calls Release once on each registered object at the manager's next Update and then forgets it;
 * registering an object twice releases it twice.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex
{
	public class AutoReleaseManager : AutoSingletonBehaviour<AutoReleaseManager>
	{
		#region Fields

		List<IRefCountObject> _list;
			
		#endregion
		
		#region Constructors
		
		#endregion

		#region Methods

		protected override void DoAwake()
		{
			base.DoAwake();
		}

		public void Register(IRefCountObject obj)
		{
			if (obj == null)
				return;

			if (_list == null)
				_list = new List<IRefCountObject>(20);
			
			_list.Add(obj);		
		}

		void Update()
		{
			if (_list == null)
				return;

			// Count is reread on every pass, so objects registered from inside Release are
			// released in this same loop.
			for (var i = 0; i < _list.Count; ++i)
			{
				_list[i].Release();
			}
			_list.Clear();
		}

		#endregion
	}
}

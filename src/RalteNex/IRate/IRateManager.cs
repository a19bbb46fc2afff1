/*
 * Lazily created singleton, reachable only through current, whose TryShow, Show, SetAppStoreId and
 * SetLogging calls return without doing any work.
 */
using UnityEngine;

namespace RalteNex.IRate
{
	public sealed class IRateManager
	{
		#region Fields
		
		static IRateManager _current;
		
		#endregion
		
		#region Constructors
		
		IRateManager()
		{
		}
		
		#endregion

		#region Properties
		
		public static IRateManager current { get { return _current ?? (_current = new IRateManager()); } }

		#endregion
		
		#region Methods

		public void TryShow()
		{
		}
		
		public void Show()
		{
		}
		
		public void SetAppStoreId(int id)
		{
		}
		
		public void SetLogging(bool value)
		{
		}
		
		#endregion
	}
}

/*
 * Works like AutoSingletonBehaviour but never creates anything. current returns null when no T is
 * in the scene, and every Awake overwrites the registration, so with two instances the one
 * awakened last is current.
 */
using UnityEngine;

public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
	#region Fields - Static
	
	static T _current;
	
	#endregion
	
	#region Fields
	
	protected bool awaken;

	#endregion
	
	#region Constructors
	
	#endregion
	
	#region Properties
	
	public static T current { get { return _current != null ? _current : Load(); } set { _current = value; } }
	
	#endregion
	
	#region Methods
	
	static T Load()
	{
		var instance = (T)FindObjectOfType(typeof(T));
		if (instance == null)
		{
			return null;
		}
		
		instance.Awake();
		
		return instance;
	}
	
	protected void Awake()
	{
		if (awaken)
			return;
		awaken = true;
		
		_current = (T)this;
		DoAwake();
	}
	
	protected void OnDestroy()
	{
		// A replaced instance is no longer current, so destroying it neither clears the
		// registration nor runs DoDestroy.
		if (_current == this)
		{
			_current = null;
			DoDestroy();
		}
	}
	
	protected virtual void DoAwake() {}
	
	protected virtual void DoDestroy() {}

	#endregion
}

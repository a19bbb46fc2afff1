/*
 * Gives each component type T one scene instance, found or created on first read of current. Load
 * searches the scene and otherwise builds a new GameObject carrying T. Awake registers the first
 * instance and removes later duplicates, so only the registered instance runs DoAwake, and
 * OnDestroy runs DoDestroy only for it.
 */
using UnityEngine;

public class AutoSingletonBehaviour<T> : MonoBehaviour where T : AutoSingletonBehaviour<T>
{
	#region Fields - Static
	
	static T _current;
	
	#endregion
	
	#region Fields
	
	protected bool awaken;
	bool ownsObject;

	#endregion
	
	#region Constructors
	
	#endregion
	
	#region Properties
	
	public static T current { get { return _current != null ? _current : Load(); } set { _current = value; } }
	
	#endregion
	
	#region Methods - Static
	
	static T Load()
	{
		var instance = (T)FindObjectOfType(typeof(T));
		if (instance == null)
		{
			var go = new GameObject();
			instance = go.AddComponent<T>();
			instance.gameObject.name = instance.ResolveGameObjectName();
			instance.ownsObject = true;
		}
		
		// The awaken flag makes this a no-op if Unity has already run Awake on the component.
		instance.Awake();
		
		return instance;
	}

	#endregion
	
	#region Methods
	
	protected void Awake()
	{
		if (awaken)
			return;
		awaken = true;
		
		if (_current != null && _current != this)
		{
			if (ownsObject)
				Destroy(gameObject);
			else
				Destroy(this);
			return;
		}
		
		_current = (T)this;
		DoAwake();
	}
	
	protected void OnDestroy()
	{
		if (_current == this)
		{
			_current = null;
			DoDestroy();
		}
	}
	
	protected virtual void DoAwake() {}
	
	protected virtual void DoDestroy() {}
	
	protected virtual string ResolveGameObjectName()
	{
		return typeof(T).Name;
	}

	#endregion
}

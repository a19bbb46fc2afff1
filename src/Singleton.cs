/*
 * Lazy singleton for plain classes: current or Initialize build an instance with new T() and run
 * Awake, which registers it and calls DoAwake. Once the static destroyed flag is set, current
 * stops creating instances and returns whatever is stored.
 */
using UnityEngine;

public class Singleton<T> where T : Singleton<T>, new()
{
	#region Fields - Static
	
	static bool destroyed;
	
	static T _current;
	
	#endregion
	
	#region Fields

	[System.NonSerialized]
	protected bool awaken;

	#endregion
	
	#region Constructors
	
	public Singleton()
	{
	}
	
	#endregion
	
	#region Properties
	
	public static T current { get { return _current != null || destroyed ? _current : Load(); } set { _current = value; } }
	
	#endregion
	
	#region Methods - Static

	public static void Initialize()
	{
		if (_current == null && !destroyed)
			_current = Load();
	}
	
	static T Load()
	{
		var instance = new T();
		instance.Awake();
		
		return instance;
	}
	
	#endregion
	
	#region Methods

	void Awake()
	{
		if (awaken)
			return;
		awaken = true;
		
		// An instance built while another is registered is still returned by Load, but it is never
		// registered and never runs DoAwake.
		if (_current != null && _current != this)
			return;
		
		_current = (T)this;
		DoAwake();
	}
	
	void OnDestroy()
	{
		if (_current == this)
		{
			destroyed = true;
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

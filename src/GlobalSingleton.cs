/*
 * Keeps one instance per class T outside any scene; current or Initialize builds it with new T()
 * on first use and then runs its Awake hook.
 */
using UnityEngine;

public abstract class GlobalSingleton<T> where T : GlobalSingleton<T>, new()
{
	#region Fields - Static

	internal static T _current;
	
	#endregion
	
	#region Constructors
	
	protected GlobalSingleton() { }
	
	#endregion
	
	#region Properties
	
	public static T current { get {
			var inst = _current;
			if ((object)inst == null)
				inst = Load();
			return inst;
		} }
	
	#endregion
	
	#region Methods

	public static void Initialize()
	{
		if ((object)_current == null)
			Load();
	}
	
	static T Load()
	{
		if ((object)_current != null)
			return _current;
		
		// Assigned before Awake, so code in DoAwake that reads current gets this instance instead
		// of building a second one.
		_current = new T();
		
		_current.Awake();

		return _current;
	}
	
	protected virtual void DoAwake() {}

	internal virtual void Awake()
	{
		DoAwake();
	}

	#endregion
}

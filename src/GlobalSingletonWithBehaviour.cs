/*
 * Extends GlobalSingleton so each instance owns a helper component on a GameObject kept across
 * scene loads. Normal creation builds the helper in Awake. Recover instead rebuilds the singleton
 * around an existing helper, skips Awake, and runs Load(helper), which by default calls DoAwake.
 */
using System;
using UnityEngine;

public abstract class GlobalSingletonWithBehaviour<T, THelper> : GlobalSingleton<T>
	where T : GlobalSingletonWithBehaviour<T, THelper>, new()
	where THelper : GlobalSingletonHelper<T, THelper>
{
	#region Fields

	protected THelper _helper;

	#endregion

	#region Constructors

	protected GlobalSingletonWithBehaviour() {}

	#endregion

	#region Properties

	public bool isDestroyed { get; internal set; }

	#endregion

	#region Methods

	protected virtual string ResolveHelperName()
	{
		return typeof(T).Name;
	}

	protected virtual void DoDestroy() {}

	protected internal virtual void Save(THelper helper) {}

	protected internal virtual void Load(THelper helper)
	{
		DoAwake();
	}

	internal override void Awake()
	{
		var helperGo = new GameObject(ResolveHelperName());
		UnityEngine.Object.DontDestroyOnLoad(helperGo);
		_helper = helperGo.AddComponent<THelper>();
		// The helper is configured before base.Awake runs DoAwake, so DoAwake can already use
		// _helper.
		_helper.Configure((T)this);
		base.Awake();
	}

	internal void Destroy()
	{
		if (isDestroyed)
			return;

		// The flag makes DoDestroy run once; the static instance stays assigned.
		isDestroyed = true;
		DoDestroy();
	}

	internal static T Recover(THelper helper)
	{
		if ((object)_current == null)
		{
			_current = new T();
			_current._helper = helper;
			_current.Load(helper);
		}
		return _current;
	}

	#endregion
}

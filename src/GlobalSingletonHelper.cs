/*
 * Component paired with a GlobalSingletonWithBehaviour instance that ties it to Unity's lifecycle.
 * It forwards serialization callbacks so the singleton can save state or be rebuilt, and
 * destroying the helper destroys the singleton.
 */
using UnityEngine;

public abstract class GlobalSingletonHelper<T, THelper> : MonoBehaviour, ISerializationCallbackReceiver
	where T : GlobalSingletonWithBehaviour<T, THelper>, new()
	where THelper : GlobalSingletonHelper<T, THelper>
{
	#region Constructors

	protected GlobalSingletonHelper() {}

	#endregion

	#region Fields

	bool _isConfigured;
	
	protected T _singleton;

	#endregion

	#region Properties

	#endregion

	#region Methods

	void ISerializationCallbackReceiver.OnAfterDeserialize()
	{
		if ((object)_singleton == null)
			_singleton = GlobalSingletonWithBehaviour<T,THelper>.Recover((THelper)this);
	}

	void ISerializationCallbackReceiver.OnBeforeSerialize()
	{
		if ((object)_singleton != null)
			_singleton.Save((THelper)this);
	}

	public virtual void Configure(T singleton)
	{
		_singleton = singleton;
		_isConfigured = true;
	}

	protected virtual void OnEnable()
	{
		// A helper that was configured but no longer holds its singleton removes its own
		// GameObject.
		if (_isConfigured && (object)_singleton == null)
			Destroy(gameObject);
	}

	protected virtual void OnDestroy()
	{
		if ((object)_singleton != null)
		{
			_singleton.Destroy();
			_singleton = null;
		}
	}
	#endregion
}

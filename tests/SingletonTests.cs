/*
 * Test types for each singleton base, plus tests of how current is found, created, replaced and
 * ended. SceneSingleton is only found in the scene, while AutoSingleton and the plain singletons
 * build themselves on first use. The types with a helper tie their lifetime to a helper component
 * on a GameObject.
 */
using UnityEngine;
using Xunit;

public class SceneSingleton : SingletonBehaviour<SceneSingleton>
{
}

public class AutoSingleton : AutoSingletonBehaviour<AutoSingleton>
{
	public int awakes;

	protected override void DoAwake()
	{
		awakes++;
	}
}

public class Plain : GlobalSingleton<Plain>
{
	public int awakes;

	protected override void DoAwake()
	{
		awakes++;
	}
}

public class PlainSingleton : Singleton<PlainSingleton>
{
	public int awakes;

	protected override void DoAwake()
	{
		awakes++;
	}
}

/// <summary>
/// The helper component lives on a GameObject named after the singleton, and destroying that object
/// ends the singleton.
/// </summary>
public class Service : GlobalSingletonWithBehaviour<Service, ServiceHelper>
{
	public int awakes, destroys;

	public ServiceHelper helper { get { return _helper; } }

	protected override void DoAwake()
	{
		awakes++;
	}

	protected override void DoDestroy()
	{
		destroys++;
	}
}

public class ServiceHelper : GlobalSingletonHelper<Service, ServiceHelper>
{
}

public class Recovered : GlobalSingletonWithBehaviour<Recovered, RecoveredHelper>
{
	public RecoveredHelper helper { get { return _helper; } }
}

public class RecoveredHelper : GlobalSingletonHelper<Recovered, RecoveredHelper>
{
}

public class SingletonTests : Scene
{
	[Fact]
	public void SceneSingletonIsFoundAndALaterOneReplacesIt()
	{
		// Reading current creates nothing; it stays null until one is added.
		Assert.Null(SceneSingleton.current);
		var first = Add<SceneSingleton>();
		Assert.Same(first, SceneSingleton.current);
		var second = Add<SceneSingleton>();
		Assert.Same(second, SceneSingleton.current);
		Object.DestroyImmediate(second);
		// Destroying the newer instance makes the earlier one current again.
		Assert.Same(first, SceneSingleton.current);
	}

	[Fact]
	public void AutoSingletonIsMadeOnceAndASecondOneRemovesItself()
	{
		var current = AutoSingleton.current;
		// The first access builds the instance on a GameObject named after its type and runs
		// DoAwake once.
		Assert.Equal("AutoSingleton", current.gameObject.name);
		Assert.Equal(1, current.awakes);
		var second = Add<AutoSingleton>();
		Host.RunFrame();
		// A duplicate removes its own component within a frame but leaves its GameObject alive.
		Assert.False(second);
		Assert.True(second.gameObject);
		Assert.Same(current, AutoSingleton.current);

		Object.DestroyImmediate(current.gameObject);
		// Once the object is gone, the next access builds a new instance.
		Assert.NotSame(current, AutoSingleton.current);
	}

	[Fact]
	public void PlainSingletonsAreBuiltOnce()
	{
		Plain.Initialize();
		// DoAwake runs once, however often current is read after Initialize.
		Assert.Same(Plain.current, Plain.current);
		Assert.Equal(1, Plain.current.awakes);

		PlainSingleton.Initialize();
		Assert.Same(PlainSingleton.current, PlainSingleton.current);
		Assert.Equal(1, PlainSingleton.current.awakes);
	}

	[Fact]
	public void SingletonWithBehaviourEndsWithItsHelperAndRecoversAroundOne()
	{
		var service = Service.current;
		Assert.Equal(1, service.awakes);
		Assert.Same(service.helper, GameObject.Find("Service").GetComponent<ServiceHelper>());
		Object.Destroy(service.helper.gameObject);
		Host.RunFrame();
		// Destroying the helper ends the singleton: DoDestroy runs once, and current still returns
		// the ended instance.
		Assert.True(service.isDestroyed);
		Assert.Equal(1, service.destroys);
		Assert.Same(service, Service.current);

		var helper = new GameObject("Recovered").AddComponent<RecoveredHelper>();
		((ISerializationCallbackReceiver)helper).OnAfterDeserialize();
		Assert.Same(helper, Recovered.current.helper);
		Object.DestroyImmediate(helper.gameObject);
		Assert.True(Recovered.current.isDestroyed);
	}
}

/*
 * TimeManager keeps TimeControllers indexed by TimeGroup numbers, and each Update processes every
 * controller once, parents first. Processing folds local pause and scale, effects and the parent's
 * result into IsPaused, TimeScale and this frame's dt. WaitFor and Animate return pooled coroutine
 * enumerators that advance by that dt.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimeManager : AutoSingletonBehaviour<TimeManager>
{
	List<TimeController> controllers = new List<TimeController>();
	TimeController defaultController;

	public TimeController DefaultController
	{
		get { return defaultController ?? (defaultController = GetController(TimeGroup.Master)); }
	}
		
	/// <summary>
	/// Pads the list with nulls until index i exists. For example, from an empty list
	/// GetController(2) adds three slots and fills only slot 2. A negative index skips the loop and
	/// fails on the lookup.
	/// </summary>
	public TimeController GetController(int i)
	{
		while (controllers.Count <= i) controllers.Add(null);
		
		var c = controllers[i];
		if (c == null)
		{
			c = new TimeController();
			controllers[i] = c;
		}
		
		return c;
	}
	
	public void Update()
	{
		// Flags are cleared first so the second pass can skip controllers that were already
		// processed as some child's parent.
		for (var i = controllers.Count - 1; i >= 0; i--)
		{
			if (controllers[i] == null)
				continue;
			controllers[i].processed = false;
		}
		
		for (var i = controllers.Count - 1; i >= 0; i--)
		{
			if (controllers[i] == null || controllers[i].processed)
				continue;
			
			controllers[i].Process();
		}
	}
}

public class TimeController
{
	#region Fields

	internal bool processed;
	
	public bool localIsPaused;
	public float localTimeScale = 1;
	public float dt;
	public float total;
	
	/// <summary>
	/// given an instance of another TimeController, this time controller will be affected by the parent's effect.
	/// it will sync with it's local parent. it should not be a recursive relationship.
	/// </summary>
	public TimeController parent;

	List<TimeControllerEffect> effects = new List<TimeControllerEffect>();

	#endregion
	
	#region Properties

	public bool IsPaused { get; private set; }

	public float TimeScale { get; private set; }

	#endregion
	
	#region Miscellaneous
	
	static Stack<TimeControllerEffect> effectsCache = new Stack<TimeControllerEffect>();
	
	static Stack<WaitForEnumerator> waitCache = new Stack<WaitForEnumerator>();
	static Stack<AnimateEnumerator> animateCache = new Stack<AnimateEnumerator>();

	#endregion
	#region Methods

	public TimeControllerEffect AddEffect()
	{
		// A pooled effect is reset to scale 1 so a reused one starts neutral.
		var effect = effectsCache.Count > 0 ? effectsCache.Pop() : new TimeControllerEffect();
		effect.TimeScale = 1;
		effects.Add(effect);
		return effect;
	}

	public void RemoveEffect(TimeControllerEffect effect)
	{
		// Only an effect actually removed from this controller is pooled, so removing it twice
		// cannot put it in the pool twice.
		if (effect != null && effects.Remove(effect))
		{
			effectsCache.Push(effect);
		}
	}
	
	/// <summary>
	/// Wait the specified amount of time.
	/// </summary>
	public System.Collections.IEnumerator WaitFor(float time)
	{
		var item = waitCache.Count > 0 ? waitCache.Pop() : new WaitForEnumerator();
		item.WaitTime = time;
		item.Controller = this;
		// Reset makes the first MoveNext return true without counting time, so the starting frame
		// is not counted.
		item.Reset();
		
		return item;
	}
	
	/// <summary>
	/// Animate a value over the specified time, starting from the 'from' and ending at the 'to'.
	/// </summary>
	public System.Collections.IEnumerator Animate(float from, float to, float time, System.Action<float> animation)
	{
		// The start value is applied at call time, before the enumerator is first advanced.
		if (animation != null)
			animation(from);
		
		var item = animateCache.Count > 0 ? animateCache.Pop() : new AnimateEnumerator();
		item.From = from;
		item.To = to;
		item.AnimationTime = time;
		item.Animation = animation;
		item.Controller = this;
		item.Reset();
		
		return item;
	}
	
	class WaitForEnumerator : System.Collections.IEnumerator
	{
		public float WaitTime;
		public TimeController Controller;

		bool first;
		float time;
		
		public object Current { get { return null; } }
		
		public bool MoveNext()
		{
			if (first)
			{
				first = false;
				return true;
			}

			if (Controller.IsPaused)
				return true;
			
			time += Controller.dt;
			
			// For example, WaitTime 0.05 with dt 0.02 ends on the third timed step at 0.06. The
			// object then returns to the pool and must not be used again.
			if (time >= WaitTime)
			{
				waitCache.Push(this);
				return false;
			}
			return true;
		}
		
		public void Reset()
		{
			first = true;
			time = 0;
		}
	}
	
	class AnimateEnumerator : System.Collections.IEnumerator
	{
		public float From, To, AnimationTime;
		public System.Action<float> Animation;
		public TimeController Controller;

		bool first;
		float time, factor;
		
		public object Current { get { return null; } }
		
		public bool MoveNext()
		{
			if (first)
			{
				first = false;
				
				if (AnimationTime > 0)
				{
					// Units per second of controller time: 0 to 10 over 2 gives 5, so at time 0.5
					// the value is 2.5.
					factor = (To - From) / AnimationTime;
				}
				
				return true;
			}
			
			if (Controller.IsPaused)
				return true;
			
			time += Controller.dt;
			
			if (time >= AnimationTime) {
				// The last call passes exactly To even when time overshoots AnimationTime.
				if (Animation != null)
					Animation(To);
				Animation = null;
				// Pooled only now, so an Animate started from the callback takes another object.
				animateCache.Push(this);
				
				return false;
			}
			
			if (Animation != null)
				Animation(From + (time*factor));
			
			return true;
		}
		
		public void Reset()
		{
			first = true;
			time = 0;
		}
	}
	
	internal void Process() {
		processed = true;
		
		IsPaused = localIsPaused;
		TimeScale = localTimeScale;
		
		var effects = this.effects;
		for (var i = 0; i < effects.Count; i++) {
			var effect = effects[i];
			// A zero-scale effect pauses the controller outright and skips the remaining effects;
			// other scales multiply, so local 1 with effects 0.5 and 2 gives 1.
			if (effect.TimeScale == 0) {
				TimeScale = 0;
				IsPaused = true;
				break;
			}
			
			if (effect.TimeScale != 1) {
				TimeScale *= effect.TimeScale;
			}
		}
		
		if (parent != null) {
			if (!parent.processed)
				parent.Process();
			
			IsPaused |= parent.IsPaused;
			TimeScale *= parent.TimeScale;
		}
		
		if (IsPaused) {
			TimeScale = 0;
			dt = 0;
			return;
		}

		// For example, TimeScale 0.5 with Time.deltaTime 0.02 gives dt 0.01; a paused controller
		// gets dt 0 and total does not advance.
		dt = TimeScale * Time.deltaTime;
		total += dt;
	}
	#endregion
}

public class TimeControllerEffect
{
	/// <summary>
	/// Multiplies the owning controller's scale; a value of 0 pauses it.
	/// </summary>
	public float TimeScale;
}

public class TimeGroup
{
	public const int Master = 0;
	public const int Gui = 1;
	public const int Game = 2;
}

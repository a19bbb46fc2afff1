/*
 * Tests for TimeManager controllers. A controller's dt is the host frame time times its local
 * scale, its effects and its parent's scale, and it is zero while any of them pauses. WaitFor and
 * Animate are enumerators that these tests step once per frame.
 */
using System.Collections.Generic;
using Xunit;
using UnityEngine;

public class TimeTests : Scene
{
	[Fact]
	public void ControllersScaleAndPauseTheFrameTime()
	{
		var time = TimeManager.current;
		var master = time.DefaultController;
		var game = time.GetController(TimeGroup.Game);
		game.localTimeScale = 0.5f;
		Host.RunFrame(0.5f);
		// A 0.5 s frame at a local scale of 0.5 gives 0.25.
		Assert.Equal(0.25f, game.dt);
		Assert.Equal(0.5f, master.dt);
		Assert.Same(time.GetController(TimeGroup.Master), master);

		game.localIsPaused = true;
		Host.RunFrame(0.5f);
		Assert.True(game.IsPaused);
		Assert.Equal(0f, game.dt);
		// A paused frame adds nothing to total.
		Assert.Equal(0.25f, game.total);
	}

	[Fact]
	public void EffectsAndTheParentMultiplyAndAZeroEffectPauses()
	{
		var time = TimeManager.current;
		var parent = time.GetController(TimeGroup.Master);
		var child = time.GetController(TimeGroup.Gui);
		child.parent = parent;
		parent.localTimeScale = 0.5f;
		child.AddEffect().TimeScale = 0.5f;
		var fast = child.AddEffect();
		fast.TimeScale = 8f;
		Host.RunFrame(0.5f);
		// Parent 0.5 times effects 0.5 and 8 gives 2, so a 0.5 s frame counts as 1 s.
		Assert.Equal(2f, child.TimeScale);
		Assert.Equal(1f, child.dt);

		fast.TimeScale = 0f;
		Host.RunFrame(0.5f);
		Assert.True(child.IsPaused);
		child.RemoveEffect(fast);
		// Removing an effect that is already gone does nothing. Without the zero effect the scale
		// is 0.5 × 0.5 = 0.25.
		child.RemoveEffect(fast);
		Host.RunFrame(0.5f);
		Assert.Equal(0.25f, child.TimeScale);

		parent.localIsPaused = true;
		Host.RunFrame(0.5f);
		Assert.True(child.IsPaused);
		// A paused parent pauses the child.
		Assert.Equal(0f, child.dt);
	}

	[Fact]
	public void WaitForAndAnimateFollowTheControllersTime()
	{
		var controller = TimeManager.current.DefaultController;
		var values = new List<float>();
		var wait = controller.WaitFor(1f);
		var animate = controller.Animate(0f, 10f, 2f, values.Add);
		var jump = controller.Animate(1f, 3f, 0f, values.Add);
		// The first step reports the start values, 0 and 1.
		Assert.True(wait.MoveNext() && animate.MoveNext() && jump.MoveNext());

		Host.RunFrame(0.5f);
		Assert.True(wait.MoveNext() && animate.MoveNext());
		// A zero-length animation reports its end value, 3, after one frame and then finishes.
		Assert.False(jump.MoveNext());
		controller.localIsPaused = true;
		Host.RunFrame(0.5f);
		// The paused frame advances neither enumerator's time and adds no value.
		Assert.True(wait.MoveNext() && animate.MoveNext());
		controller.localIsPaused = false;
		Host.RunFrame(0.5f);
		// WaitFor(1) ends after two running frames, 0.5 + 0.5.
		Assert.False(wait.MoveNext());
		Assert.True(animate.MoveNext());
		Host.RunFrame(0.5f);
		Assert.True(animate.MoveNext());
		Host.RunFrame(0.5f);
		Assert.False(animate.MoveNext());
		// The animation reports 2.5, 5, 7.5 and 10 at 0.5, 1, 1.5 and 2 s of running time.
		Assert.Equal(new[] { 0f, 1f, 2.5f, 3f, 5f, 7.5f, 10f }, values);
	}

	[Fact]
	public void AnAnimateStartedFromTheFinalCallbackRunsItsOwnValues()
	{
		var controller = TimeManager.current.DefaultController;
		var values = new List<float>();
		System.Collections.IEnumerator chained = null;
		// When the first animation's callback reaches 1, it starts another Animate.
		var first = controller.Animate(0f, 1f, 0f, v => { if (v == 1f) chained = controller.Animate(10f, 20f, 1f, values.Add); });
		Assert.True(first.MoveNext());
		Host.RunFrame(0.5f);
		Assert.False(first.MoveNext());
		while (chained.MoveNext())
			Host.RunFrame(0.5f);
		// The chained animation reports only its own values, 10, 15 and 20, one per half-second
		// frame.
		Assert.Equal(new[] { 10f, 15f, 20f }, values);
	}
}

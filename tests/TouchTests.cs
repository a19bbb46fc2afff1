/*
 * Drives PPTouchManager through scripted frames: each test sets fake touch, mouse or key input,
 * runs one host frame, then checks which layer got the touch and its state. Layers are ordered by
 * camera depth, then by descending z, with the ground layer first. A new touch goes to the topmost
 * enabled layer whose area check passes. Screen positions are offset by (-512, -384), so 700,432
 * becomes 188,48.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TouchTests : Scene
{
	/// <summary>
	/// Main camera; one test destroys its game object and checks that a touch already held stays in
	/// its layer.
	/// </summary>
	readonly Camera camera;
	readonly PPTouchManager manager;

	public TouchTests()
	{
		camera = AddCamera(384f);
		manager = PPTouchManager.current;
	}

	/// <summary>
	/// Runs exactly one frame with the given touches as the whole input; calling it with none
	/// reports no fingers down.
	/// </summary>
	static void Frame(params Touch[] touches)
	{
		Input.SetTouches(touches);
		Host.RunFrame();
	}

	static Touch T(int finger, float x, float y, TouchPhase phase)
	{
		return new Touch { fingerId = finger, position = new Vector2(x, y), phase = phase };
	}

	[Fact]
	public void ATouchGoesToTheTopmostLayerThatAcceptsIt()
	{
		var bottom = manager.CreateLayer(60f);
		var top = manager.CreateLayer(50f);
		top.AreaCheckDelegate = p => p.x > 0f;

		Frame(T(0, 700f, 432f, TouchPhase.Began));
		var touch = top.Touches.Single();
		Assert.Equal(PPTouchState.Began, touch.State);
		// 700 - 512 = 188 and 432 - 384 = 48.
		Assert.Equal(new Vector2(188f, 48f), touch.Position);
		Frame(T(0, 710f, 432f, TouchPhase.Moved));
		Assert.Equal(PPTouchState.Moved, touch.State);
		Assert.Equal(new Vector2(198f, 48f), touch.Position);
		Assert.Equal(new Vector2(188f, 48f), touch.Origin);
		Frame(T(0, 710f, 432f, TouchPhase.Stationary));
		Assert.Equal(PPTouchState.Stationary, touch.State);
		Frame(T(0, 720f, 432f, TouchPhase.Ended));
		Assert.Equal(PPTouchState.Ended, touch.State);
		// An ended touch stays listed for its Ended frame and is removed on the next one.
		Frame();
		Assert.Empty(top.Touches);
		Assert.Empty(bottom.Touches);

		// x = 100 maps to -412, which fails top's check, so the touch falls through to bottom.
		Frame(T(1, 100f, 432f, TouchPhase.Began));
		Assert.Single(bottom.Touches);
		Assert.Empty(top.Touches);
	}

	[Fact]
	public void LayersAreOrderedByCameraDepthThenZAndDisabledOnesArePassedOver()
	{
		var front = AddCamera(384f, "Untagged");
		front.depth = 1f;
		var near = manager.CreateLayer(50f);
		var onFront = manager.CreateLayer(90f, front);
		var far = manager.CreateLayer(60f);
		// onFront sorts last because its camera has the higher depth; among the main-camera
		// layers, z 60 comes before z 50.
		Assert.Equal(new[] { manager.groundLayer, far, near, onFront }, manager.layers);

		onFront.IsEnabled = false;
		Frame(T(0, 10f, 10f, TouchPhase.Began));
		Assert.Single(near.Touches);

		near.AreaCheckDelegate = p => false;
		Frame(T(1, 10f, 10f, TouchPhase.Began));
		Assert.Single(far.Touches);
	}

	[Fact]
	public void RetainedHandlesShareTheTouchAndAnExclusiveOneCancelsTheOthers()
	{
		var layer = manager.CreateLayer();
		Frame(T(0, 10f, 10f, TouchPhase.Began));
		var touch = layer.Touches.Single();
		var kept = touch.Retain();
		// The exclusive handle keeps Began, while the plain touch and every shared handle now read
		// Canceled.
		var exclusive = touch.RetainExclusive();

		Assert.True(exclusive.IsExclusive);
		Assert.Equal(PPTouchState.Began, exclusive.State);
		Assert.Equal(PPTouchState.Canceled, touch.State);
		Assert.Equal(PPTouchState.Canceled, kept.State);
		// While an exclusive handle exists, new retains return null and upgrades fail.
		Assert.Null(kept.Retain());
		Assert.False(kept.UpgradeToExclusive());

		exclusive.Release();
		// Releasing the exclusive holder restores the shared state, so the upgrade now succeeds.
		Assert.Equal(PPTouchState.Began, kept.State);
		Assert.True(kept.UpgradeToExclusive());
		Assert.Equal(PPTouchState.Canceled, touch.State);

		Frame(T(0, 20f, 10f, TouchPhase.Ended));
		Frame();
		Assert.Empty(layer.Touches);
		// The handle outlives the touch's removal from the layer and keeps its final state and
		// position: 20 - 512 = -492.
		Assert.Equal(PPTouchState.Ended, kept.State);
		Assert.Equal(new Vector2(-492f, -374f), kept.Position);
		kept.Cancel();
		Assert.Equal(PPTouchState.Canceled, kept.State);
		kept.Release();
	}

	[Fact]
	public void ABeganOnATrackedFingerCancelsTheOldTouch()
	{
		var layer = manager.CreateLayer();
		Frame(T(0, 10f, 10f, TouchPhase.Began));
		var old = layer.Touches.Single();
		Frame(T(0, 30f, 10f, TouchPhase.Began));
		Assert.Equal(PPTouchState.Canceled, old.State);
		Assert.Equal(2, layer.Touches.Count);
		Frame();
		// Only the newer touch, which began at x = 30 (-482), remains once the canceled one is
		// dropped.
		Assert.Equal(new Vector2(-482f, -374f), layer.Touches.Single().Origin);
	}

	[Fact]
	public void EscapeCancelsOnlyTheTopmostEnabledLayerThatReceivesCancels()
	{
		var lower = manager.CreateLayer(50f);
		var upper = manager.CreateLayer(40f);
		var deaf = manager.CreateLayer(30f);
		deaf.ReceiveCancel = false;

		Input.SetKeyUp(KeyCode.Escape);
		Frame();
		// Order is ground, lower, upper, deaf; deaf ignores cancels, so upper takes it.
		Assert.Equal(new[] { false, false, true, false }, manager.layers.Select(l => l.Canceled));

		upper.IsEnabled = false;
		Input.SetKeyUp(KeyCode.Escape);
		Frame();
		Assert.True(lower.Canceled);
		Assert.False(upper.Canceled);
		Frame();
		// The Canceled flag lasts only for the frame in which the escape key came up.
		Assert.False(lower.Canceled);
	}

	[Fact]
	public void AReleasedLayerLeavesTheManagerAndIsPooledOnce()
	{
		var layer = manager.CreateLayer();
		PPTouchManager.ReleaseLayer(layer);
		PPTouchManager.ReleaseLayer(layer);
		Assert.DoesNotContain(layer, manager.layers);
		// Distinct objects here show the second release did not add the layer to the pool again.
		Assert.NotSame(manager.CreateLayer(), manager.CreateLayer());
	}

	[Fact]
	public void TheMouseClicksAndHoversLikeATouch()
	{
		var bottom = manager.CreateLayer(60f);
		var top = manager.CreateLayer(50f);
		top.AreaCheckDelegate = p => p.x > 0f;

		Input.mousePresent = true;
		Input.mousePosition = new Vector3(700f, 432f, 0f);
		Input.SetMouseButton(true);
		Frame();
		var click = top.Touches.Single();
		Assert.Equal(PPTouchState.Began, click.State);
		// The hover goes only to the layer that would take a click at that point.
		Assert.Equal(new Vector2(188f, 48f), top.Hover.Position);
		Assert.Null(bottom.Hover);
		Input.mousePosition = new Vector3(710f, 432f, 0f);
		Frame();
		Assert.Equal(PPTouchState.Moved, click.State);
		Frame();
		Assert.Equal(PPTouchState.Stationary, click.State);
		Input.SetMouseButton(false);
		Frame();
		Assert.Equal(PPTouchState.Ended, click.State);
		Frame();
		Assert.Empty(top.Touches);

		Input.mousePosition = new Vector3(100f, 432f, 0f);
		Frame();
		Assert.Null(top.Hover);
		Assert.Equal(new Vector2(-412f, 48f), bottom.Hover.Position);
	}

	[Fact]
	public void WithoutAMouseATouchReachesItsLayerOnceAndNothingHovers()
	{
		var layer = manager.CreateLayer();
		// Mouse button and position are set but mousePresent is not, so only the finger makes a
		// touch and no layer gets a hover.
		Input.mousePosition = new Vector3(10f, 10f, 0f);
		Input.SetMouseButton(true);
		Frame(T(0, 10f, 10f, TouchPhase.Began));
		Assert.Single(layer.Touches);
		Assert.All(manager.layers, l => Assert.Null(l.Hover));

		Object.DestroyImmediate(camera.gameObject);
		Frame();
		Assert.Single(layer.Touches);
	}

	[Fact]
	public void UpdateLayerKeepsTheLayersCamera()
	{
		var other = AddCamera(100f, "Untagged");
		var layer = manager.CreateLayer(50f, other);
		var nearer = manager.CreateLayer(40f, other);
		// A null camera keeps the layer's existing one; the new z of 30 moves it after nearer at
		// 40.
		manager.UpdateLayer(layer, 30f, null);
		Assert.Same(other, layer.camera);
		Assert.Equal(30f, layer.ZIndex);
		Assert.Equal(new[] { manager.groundLayer, nearer, layer }, manager.layers);
	}
}

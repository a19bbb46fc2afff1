/*
 * Routes finger and mouse input to a list of touch layers ordered by priority. Each frame
 * SyncTouches does the work. Update, RefreshTouches and a layer's Touches getter each run it at
 * most once per frame. It first removes touches that ended the frame before, then updates or adds
 * each finger and the mouse, and finally decides which layer gets the Escape cancel. A new touch
 * goes to the highest enabled layer whose area check accepts it and stays with that layer until it
 * ends. PPTouchInfo handles share one pooled PPTouchData through a retain count, and layers,
 * handles and data are all pooled for reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections.ObjectModel;

public enum PPTouchLayerMode
{
	CancelAll,
	Isolated
}

public enum PPTouchState
{
	Began,
	Moved,
	Stationary,
	Ended,
	Canceled
}

public class PPTouchManager : AutoSingletonBehaviour<PPTouchManager>, IComparer<PPTouchLayer>
{
	#region Internal

	/// <summary>
	/// Negative finger ids for the mouse: a held left button is tracked as MOUSE_CLICK and the
	/// pointer hover as MOUSE_HOVER.
	/// </summary>
	private const int MOUSE_CLICK = -1, MOUSE_HOVER = -2;

	/// <summary>
	/// Frame number of the last SyncTouches; -1 is never a frame number, so the first check always
	/// syncs.
	/// </summary>
	internal int SyncFrame = -1;

	/// <summary>
	/// Touches that ended or were canceled; they stay in their layer for the rest of the frame and
	/// are removed at the start of the next sync.
	/// </summary>
	readonly Queue<PPTouchInfo> removeTouchQueue = new Queue<PPTouchInfo>();

	/// <summary>
	/// Live touches keyed by finger id, each holding the manager's own handle.
	/// </summary>
	readonly Dictionary<int, PPTouchInfo> touches = new Dictionary<int, PPTouchInfo>();

	/// <summary>
	/// Static, so every manager shares it; layers land here after Clear and are popped again by the
	/// constructor and CreateLayer.
	/// </summary>
	internal static readonly Stack<PPTouchLayer> TouchLayerPool = new Stack<PPTouchLayer>();

	/// <summary>
	/// Orders layers from lowest to highest priority: the ground layer first, then by descending
	/// camera depth, then by descending ZIndex. Differences within float.Epsilon count as equal.
	/// </summary>
	int IComparer<PPTouchLayer>.Compare (PPTouchLayer a, PPTouchLayer b)
	{
		if (a == b)
			return 0;
		if (a == groundLayer)
			return -1;
		if (b == groundLayer)
			return 1;

		// Example: a at camera depth 2 and b at depth 0 give camDiff -2, so a sorts after b and is
		// tried before it.
		var camDiff = b.camera.depth - a.camera.depth;
		if (camDiff < -float.Epsilon)
			return 1;
		if (camDiff > float.Epsilon)
			return -1;

		// On the same camera, a lower ZIndex sorts later and so receives touches first: it is nearer
		// a camera that looks along +z. For example, a layer at z 50 is tried before one at z 60,
		// and the ground layer sits at z 1000.
		var zDiff = b.ZIndex - a.ZIndex;
		if (zDiff < -float.Epsilon)
			return -1;
		if (zDiff > float.Epsilon)
			return 1;

		return 0;
	}

	#endregion

	/// <summary>
	/// Read-only view of _layers, which stays sorted with the ground layer at index 0 and the layer
	/// tried first at the end.
	/// </summary>
	public ReadOnlyCollection<PPTouchLayer> layers { get; private set; }

	public PPTouchLayer groundLayer { get; private set; }

	readonly List<PPTouchLayer> _layers = new List<PPTouchLayer>();

	public PPTouchManager ()
	{
		// The ground layer has z 1000 and no camera, so its camera getter picks one when first
		// read; the comparer keeps it at index 0, below every other layer.
		this.groundLayer = TouchLayerPool.Count > 0 ? TouchLayerPool.Pop () : new PPTouchLayer ();
		this.groundLayer.Init (this, 1000, null);

		this.layers = this._layers.AsReadOnly ();
		this._layers.Add (this.groundLayer);
	}

	protected override void DoAwake ()
	{
		DontDestroyOnLoad (this.gameObject);
	}

	/// <summary>
	/// A layer already released has a null Manager after Clear, and one never added is not in the
	/// list, so either returns without pushing the layer onto the pool again.
	/// </summary>
	public static void ReleaseLayer (PPTouchLayer layer)
	{
		var manager = layer.Manager;
		if (manager == null)
			return;
		int index = manager._layers.IndexOf (layer);
		if (index < 0)
			return;

		manager._layers.RemoveAt (index);
		layer.Clear ();

		TouchLayerPool.Push (layer);
	}

	public PPTouchLayer CreateLayer (float z = 50, Camera camera = null,
	                                 PPTouchLayerMode mode = PPTouchLayerMode.CancelAll)
	{
		if (camera == null)
			camera = Camera.main;

		var layer = TouchLayerPool.Count > 0 ? TouchLayerPool.Pop () : new PPTouchLayer ();
		layer.Init (this, z, camera);

		// BinarySearch returns the complement of the insertion point when no equal layer exists;
		// with an equal one it returns its index and the new layer goes before it. Example:
		// ground, z 60, z 40 on one camera; a new z 50 layer gets ~2 and is inserted at index 2.
		var index = _layers.BinarySearch (layer, this);
		if (index < 0)
			index = ~index;
		_layers.Insert (index, layer);
		return layer;
	}

	public void UpdateLayer (PPTouchLayer layer, float z, Camera camera)
	{
		var index = _layers.IndexOf (layer);
		if (index < 0) {
			Debug.Log ("not found");
			return;
		}

		// A null or destroyed camera keeps the layer's current one. The layer is taken out before
		// the search because its sort key changed and BinarySearch needs the rest of the list in
		// order.
		layer.Update (z, camera ? camera : layer.camera);

		_layers.RemoveAt (index);
		index = _layers.BinarySearch (layer, this);
		if (index < 0)
			index = ~index;
		_layers.Insert (index, layer);
	}

	public void RefreshTouches ()
	{
		if (Time.frameCount != SyncFrame)
			SyncTouches ();
	}

	protected override void DoDestroy ()
	{
		// Every layer, the ground one included, is cleared and pooled, so the manager keeps none
		// after destruction.
		for (int iLayers = _layers.Count - 1; iLayers >= 0; iLayers--) {
			var layer = _layers [iLayers];
			layer.Clear ();
			TouchLayerPool.Push (layer);
		}
		_layers.Clear ();
	}

	internal void SyncTouches ()
	{
		// Set before any work so that code called during the sync, such as an area check reading
		// Touches, does not start a second one.
		SyncFrame = Time.frameCount;

		// Removing last frame's finished touches first lets each Ended or Canceled state be seen
		// during one frame.
		while (removeTouchQueue.Count > 0) {
			RemoveTouch (removeTouchQueue.Dequeue ());
		}

		int iTouch = Input.touchCount - 1;
		while (iTouch >= 0) {
			SyncTouch (iTouch);

			--iTouch;
		}

		// On a phone Unity also reports the first finger as the mouse, so only a real mouse counts.
		if (Input.mousePresent)
			SyncMouse ();

		var cancel = Input.GetKeyUp (KeyCode.Escape);

		// Walks from the top layer down: the first enabled layer with ReceiveCancel gets true when
		// Escape was released this frame, every other layer gets false. Example: the top layer is
		// disabled and the next accepts cancel, so only the second layer is canceled.
		for (int iLayers = _layers.Count - 1; iLayers >= 0; iLayers--) {
			if (!_layers [iLayers].IsEnabled || !_layers [iLayers].ReceiveCancel) {
				_layers [iLayers].Canceled = false;
				continue;
			}
			_layers [iLayers].Canceled = cancel;
			if (cancel)
				cancel = false;
		}
	}

	void Update ()
	{
		if (Time.frameCount != SyncFrame)
			SyncTouches ();
	}

	void SyncTouch (int i)
	{
		var touch = Input.GetTouch (i);
		// A Began for a finger still tracked means its earlier touch never reported an end; that
		// touch is marked Canceled and queued, and the new one replaces it in touches.
		if (touch.phase == TouchPhase.Began) {
			PPTouchInfo touchInfo;
			if (touches.TryGetValue (touch.fingerId, out touchInfo)) {
				touchInfo.Data.State = PPTouchState.Canceled;
				removeTouchQueue.Enqueue (touchInfo);
			}
			touchInfo = PPTouchInfo.Init (touch);
			AddTouch (touchInfo, touch.position);
		} else {
			PPTouchInfo touchInfo;
			// A finger whose Began no layer accepted has no entry and is ignored until it begins
			// again.
			if (!touches.TryGetValue (touch.fingerId, out touchInfo)) {
				return;
			}
			switch (touch.phase) {
			case TouchPhase.Moved:
				touchInfo.Data.ScreenPosition = touch.position;
				// Positions are converted with the camera of the owning layer, not of whatever
				// layer is now under the finger.
				touchInfo.Data.Position = touchInfo.Data.Layer.camera.ScreenToWorldPoint (touch.position);
				touchInfo.Data.State = PPTouchState.Moved;
				break;
			// Stationary keeps the last positions.
			case TouchPhase.Stationary:
				touchInfo.Data.State = PPTouchState.Stationary;
				break;
			case TouchPhase.Ended:
				touchInfo.Data.ScreenPosition = touch.position;
				touchInfo.Data.Position = touchInfo.Data.Layer.camera.ScreenToWorldPoint (touch.position);
				touchInfo.Data.State = PPTouchState.Ended;
				removeTouchQueue.Enqueue (touchInfo);
				break;
			case TouchPhase.Canceled:
				touchInfo.Data.ScreenPosition = touch.position;
				touchInfo.Data.Position = touchInfo.Data.Layer.camera.ScreenToWorldPoint (touch.position);
				touchInfo.Data.State = PPTouchState.Canceled;
				removeTouchQueue.Enqueue (touchInfo);
				break;
			}
		}
	}

	/// <summary>
	/// The left mouse button is the touch MOUSE_CLICK, treated as SyncTouch treats a finger. The
	/// pointer is the Hover of the topmost enabled layer that accepts it; the others lose theirs.
	/// </summary>
	void SyncMouse ()
	{
		var position = Input.mousePosition;
		PPTouchInfo touchInfo;
		// A press always starts a new MOUSE_CLICK touch.
		if (Input.GetMouseButtonDown (0)) {
			AddTouch (PPTouchInfo.InitMouse (MOUSE_CLICK), position);
		} else if (touches.TryGetValue (MOUSE_CLICK, out touchInfo)) {
			var moved = touchInfo.Data.ScreenPosition != (Vector2)position;
			touchInfo.Data.ScreenPosition = position;
			touchInfo.Data.Position = touchInfo.Data.Layer.camera.ScreenToWorldPoint (position);
			touchInfo.Data.State = moved ? PPTouchState.Moved : PPTouchState.Stationary;
			// The state is set to Moved or Stationary first and replaced by Ended when the button
			// is up, so the release position is still recorded.
			if (!Input.GetMouseButton (0)) {
				touchInfo.Data.State = PPTouchState.Ended;
				removeTouchQueue.Enqueue (touchInfo);
			}
		}

		var hovered = false;
		// Layers above the first accepting one that are disabled or reject the point also lose
		// their hover. The hover handle is not in touches, and its State stays Began because
		// nothing here changes it.
		for (int iLayers = _layers.Count - 1; iLayers >= 0; iLayers--) {
			var layer = _layers [iLayers];
			// As in AddTouch, the camera is read only for an enabled layer.
			var accepts = !hovered && layer.IsEnabled;
			var localPosition = accepts ? layer.camera.ScreenToWorldPoint (position) : Vector3.zero;
			if (!accepts || (layer.AreaCheckDelegate != null && !layer.AreaCheckDelegate (localPosition))) {
				if (layer.Hover != null)
					layer.Hover.Release ();
				layer.Hover = null;
				continue;
			}
			hovered = true;
			if (layer.Hover == null)
				layer.SetHover (PPTouchInfo.InitMouse (MOUSE_HOVER));
			layer.Hover.Data.ScreenPosition = position;
			layer.Hover.Data.Position = localPosition;
		}
	}

	void AddTouch (PPTouchInfo touchInfo, Vector3 position)
	{
		int i = _layers.Count - 1;
		while (i >= 0) {
			var layer = _layers [i];

			// A disabled layer is skipped before its camera is read.
			if (!layer.IsEnabled) {
				--i;
				continue;
			}

			var localPosition = layer.camera.ScreenToWorldPoint (position);

			if (layer.AreaCheckDelegate != null && !layer.AreaCheckDelegate (localPosition)) {
				--i;
				continue;
			}

			// Only the first accepting layer gets the touch. If none accepts, the touch never
			// enters touches, so later phases of that finger are ignored.
			layer.AddTouch (touchInfo);

			touchInfo.Data.ScreenOrigin = position;
			touchInfo.Data.ScreenPosition = position;
			touchInfo.Data.Origin = localPosition;
			touchInfo.Data.Position = localPosition;

			// Overwrites any older entry for this finger id; RemoveTouch compares Data so that
			// removing the old touch later leaves this one in place.
			touches [touchInfo.Data.FingerId] = touchInfo;

			break;
		}
	}

	void RemoveTouch (PPTouchInfo touchInfo)
	{
		touchInfo.Data.Layer.touches.Remove (touchInfo);
		PPTouchInfo touch;
		// The entry is removed only if it still belongs to this touch; after a repeated Began it
		// holds the newer touch with the same finger id.
		if (touches.TryGetValue (touchInfo.Data.FingerId, out touch)
		    && touch.Data == touchInfo.Data)
			touches.Remove (touchInfo.Data.FingerId);
		// Drops the manager's handle; the data returns to its pool once no other retained handle
		// remains.
		touchInfo.Release ();
	}
}

/// <summary>
/// Handle to one touch's PPTouchData. Retain makes more handles sharing the same data, each adding
/// to RetainCount, and one handle may claim exclusivity. After Release a handle's Data is null, so
/// it must not be read again.
/// </summary>
public class PPTouchInfo
{
	internal PPTouchData Data;

	public PPTouchInfo ()
	{
	}

	public Vector2 ScreenPosition { get { return Data.ScreenPosition; } }

	public Vector2 ScreenOrigin { get { return Data.ScreenOrigin; } }

	public Vector2 Position { get { return Data.Position; } }

	public Vector2 Origin { get { return Data.Origin; } }

	/// <summary>
	/// Example: handles A and B share data and B calls UpgradeToExclusive; A.State now reads
	/// Canceled while B reads the real state. Cancel on any handle makes all of them read Canceled.
	/// </summary>
	public PPTouchState State {
		get {
			if (Data.Canceled || (Data.Exclusive != null && Data.Exclusive != this))
				return PPTouchState.Canceled;
			return Data.State;
		}
	}

	public bool IsRetainedExclusive { get { return Data.Exclusive != null; } }

	public bool IsExclusive { get { return Data.Exclusive == this; } }

	readonly static Stack<PPTouchInfo> touchInfoPool = new Stack<PPTouchInfo> ();

	public PPTouchInfo Retain ()
	{
		// Returns null while any handle holds exclusivity, so a claimed touch cannot be shared.
		return IsRetainedExclusive ? null : Init (this);
	}

	public PPTouchInfo RetainExclusive ()
	{
		if (IsRetainedExclusive)
			return null;
		var t = Init (this);
		t.Data.Exclusive = t;
		return t;
	}

	/// <summary>
	/// Makes this existing handle exclusive instead of creating one; fails if any handle, this one
	/// included, already is.
	/// </summary>
	public bool UpgradeToExclusive ()
	{
		if (IsRetainedExclusive)
			return false;
		Data.Exclusive = this;
		return true;
	}

	/// <summary>
	/// Each handle, the manager's included, must be released once. The handle returns to the pool
	/// at once; when the count reaches zero the data is reset and pooled as well.
	/// </summary>
	public void Release ()
	{
		Data.RetainCount--;

		Data.Infos.Remove (this);
		touchInfoPool.Push (this);

		if (Data.Exclusive == this)
			Data.Exclusive = null;

		if (Data.RetainCount == 0)
			Data.Release ();

		// Later reads through this handle then throw instead of reading a recycled touch.
		Data = null;
	}

	public void Cancel ()
	{
		Data.Canceled = true;
	}

	/// <summary>
	/// Starts a new touch with one handle, count 1 and state Began; AddTouch writes the positions
	/// afterwards.
	/// </summary>
	internal static PPTouchInfo Init (Touch t)
	{
		var touchInfo = touchInfoPool.Count > 0 ? touchInfoPool.Pop () : new PPTouchInfo ();
		touchInfo.Data = PPTouchData.New ();
		touchInfo.Data.FingerId = t.fingerId;
		touchInfo.Data.RetainCount = 1;
		touchInfo.Data.State = PPTouchState.Began;
		touchInfo.Data.Infos.Add (touchInfo);
		return touchInfo;
	}

	internal static PPTouchInfo InitMouse (int fingerId)
	{
		var touchInfo = touchInfoPool.Count > 0 ? touchInfoPool.Pop () : new PPTouchInfo ();
		touchInfo.Data = PPTouchData.New ();
		touchInfo.Data.FingerId = fingerId;
		touchInfo.Data.RetainCount = 1;
		touchInfo.Data.State = PPTouchState.Began;
		touchInfo.Data.Infos.Add (touchInfo);
		return touchInfo;
	}

	/// <summary>
	/// Adds a handle to existing data without changing its state or exclusivity.
	/// </summary>
	internal static PPTouchInfo Init (PPTouchInfo t)
	{
		var touchInfo = touchInfoPool.Count > 0 ? touchInfoPool.Pop () : new PPTouchInfo ();
		touchInfo.Data = t.Data;
		touchInfo.Data.RetainCount++;
		touchInfo.Data.Infos.Add (touchInfo);
		return touchInfo;
	}
}

/// <summary>
/// State shared by all handles of one touch, recycled through New and Release.
/// </summary>
class PPTouchData
{
	public Vector2 ScreenPosition, ScreenOrigin, Position, Origin;

	public PPTouchState State;

	public int FingerId;

	public PPTouchLayer Layer;

	public bool Detached;

	public bool Canceled;

	public int RetainCount;

	public PPTouchInfo Exclusive;

	public PPTouchData ()
	{
	}

	static readonly Stack<PPTouchData> touchDataPool = new Stack<PPTouchData> ();

	public static PPTouchData New ()
	{
		return touchDataPool.Count > 0 ? touchDataPool.Pop () : new PPTouchData ();
	}

	public List<PPTouchInfo> Infos = new List<PPTouchInfo> ();

	/// <summary>
	/// Resets ownership and flags for reuse; positions, State and FingerId keep old values until
	/// they are written again.
	/// </summary>
	public void Release ()
	{
		Infos.Clear ();

		RetainCount = 0;
		Detached = false;
		Exclusive = null;
		Layer = null;
		Canceled = false;

		touchDataPool.Push (this);
	}
}

public class PPTouchLayer
{
	/// <summary>
	/// Live read-only view of the layer's touch list. The new GetEnumerator returns List's struct
	/// enumerator, so foreach over a TouchesCollection uses it instead of the interface enumerator.
	/// </summary>
	public class TouchesCollection:ReadOnlyCollection<PPTouchInfo>, System.Collections.Generic.IEnumerable<PPTouchInfo>
	{
		public new List<PPTouchInfo>.Enumerator GetEnumerator ()
		{
			return _list.GetEnumerator ();
		}

		List<PPTouchInfo> _list;

		public TouchesCollection (List<PPTouchInfo> list) : base (list)
		{
			_list = list;
		}
	}

	public float ZIndex { get; private set; }

	Camera _camera;

	/// <summary>
	/// Resolves lazily: a missing or destroyed camera is replaced by Camera.main, otherwise by the
	/// first camera whose culling mask includes layer 0. It still returns null when neither exists.
	/// </summary>
	public Camera camera {
		get {
			if (!_camera)
				_camera = Camera.main;
			if (!_camera) {
				var cameras = Camera.allCameras;
				for (int i = 0; i < cameras.Length; i++) {
					if ((cameras [i].cullingMask & 1) != 0) {
						_camera = cameras [i];
						break;
					}
				}
			}
			return _camera;
		}
		private set { _camera = value; }
	}

	/// <summary>
	/// Rewritten on every sync, so it is true only in the frame that Escape was released.
	/// </summary>
	public bool Canceled { get; internal set; }

	/// <summary>
	/// Used for both new and pooled layers; other settings keep the defaults set by the field
	/// initializers or by Clear.
	/// </summary>
	public void Init (PPTouchManager manager, float zIndex, Camera camera)
	{
		Manager = manager;
		ZIndex = zIndex;
		this.camera = camera;
	}

	internal void Update (float zIndex, Camera camera)
	{
		ZIndex = zIndex;
		this.camera = camera;
	}

	/// <summary>
	/// Receives the screen point converted by this layer's camera; false passes the touch or hover
	/// on to the next layer down, and null accepts every point.
	/// </summary>
	public Func<Vector3, bool> AreaCheckDelegate;

	internal List<PPTouchInfo> touches = new List<PPTouchInfo> ();
	public bool IsEnabled = true;

	readonly TouchesCollection readOnlyTouches;

	public PPTouchLayer ()
	{
		readOnlyTouches = new TouchesCollection (touches);
	}

	public TouchesCollection Touches {
		get {
			// Reading Touches syncs input first when this frame has not been synced yet.
			if (Manager.SyncFrame != Time.frameCount)
				Manager.SyncTouches ();
			return readOnlyTouches;
		}
	}

	public bool ReceiveCancel = true;

	public PPTouchManager Manager { get; private set; }

	public PPTouchInfo Hover { get; internal set; }

	internal void AddTouch (PPTouchInfo t)
	{
		t.Data.Layer = this;
		this.touches.Add (t);
	}

	internal void SetHover (PPTouchInfo t)
	{
		t.Data.Layer = this;
		Hover = t;
	}

	/// <summary>
	/// Restores the defaults so a pooled layer starts fresh; the camera is resolved again on its
	/// next read.
	/// </summary>
	internal void Clear ()
	{
		AreaCheckDelegate = null;
		touches.Clear ();
		Manager = null;
		Canceled = false;
		IsEnabled = true;
		ReceiveCancel = true;
		Hover = null;
		camera = null;
	}
}

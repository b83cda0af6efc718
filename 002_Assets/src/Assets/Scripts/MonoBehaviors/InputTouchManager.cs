/*
 * Turns raw touches and the left mouse button into per-frame clicks, hands each click to the
 * registered on-screen buttons and axes that contain it, and answers named queries that merge
 * those touch controls with Unity's Input buttons and axes. UI elements register through AddButton
 * and AddAxis, which create the manager component if none exists. Update rebuilds the
 * click-to-element mapping every frame, keeping each click only on the deepest elements that
 * contain it. The static queries read that mapping, filtered by a depth floor and a stack of panel
 * blocks, so a menu can mute every control outside its own hierarchy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/*
	CONTROLS:
	buttons and commands for user input


 */

[Serializable]
public class ClickInfo
{
	/// <summary>
	/// Touch fingerId, or -1 for the mouse; also the key of this click in current_clicks.
	/// </summary>
	public int clickID;
	/// <summary>
	/// Screen-space position in pixels, copied from Touch.position or Input.mousePosition.
	/// </summary>
	public Vector2 cam_pos;
	public Vector3 world_pos;
	/// <summary>
	/// Highest element depth that has claimed this click in the current frame; reset to -10000 each
	/// Update before elements are tested.
	/// </summary>
	public int depth;
	public TouchPhase state;
	/// <summary>
	/// Buttons and axes (TouchButton or TouchAxis) that currently hold this click, so they can be
	/// stripped when a deeper element takes it.
	/// </summary>
	public List<System.Object> list;
}

[Serializable]
public class TouchButton
{
	public mUITouchElement button;
	/// <summary>
	/// Clicks resolved to this button in the latest Update; cleared and refilled every frame.
	/// </summary>
	public List<ClickInfo> clicks = new List<ClickInfo>(12);
}
[Serializable]
public class TouchAxis
{
	public mUITouchAxis axis;
	public int axis_type;
	public List<ClickInfo> clicks = new List<ClickInfo>(12);
}

public class InputTouchManager : MonoBehaviour
{
	/// <summary>
	/// Single instance used by every static method; set in Awake or created by AddButton or
	/// AddAxis.
	/// </summary>
	private static InputTouchManager _manager;
	private GameObject virtual_cursor;
	private SkeletalSpriteOverride virtual_cursor_sprite;
	private Vector2 mouse_virtual_last;
	
	// Store the name of the menu that is blocking input
		
	private List<string> panel_blocks = new List<string>();
	/// <summary>
	/// Depth floor for IsValidButton and IsValidAxis: elements below it are ignored unless their
	/// depth is 9999.
	/// </summary>
	public int depth_block = -10000;
	[SerializeField]
	public List<TouchAxis> touchAxes = new List<TouchAxis>();

	[SerializeField]
	private List<TouchButton> touchButtons = new List<TouchButton>();
	
	private string virtual_cursor_prev_state = string.Empty;

	/// <summary>
	/// Live clicks keyed by clickID; an entry that reached Ended or Canceled survives into the next
	/// Update, so queries in the frame of the release can still see it.
	/// </summary>
	Dictionary<int, ClickInfo> current_clicks = new Dictionary<int, ClickInfo>(20);

	/// <summary>
	/// Only the last pushed block is checked by IsValidButton and IsValidAxis, so blocks act as a
	/// stack; the same name can be pushed more than once.
	/// </summary>
	public static void PushLayerBlock(string _panel_block)
	{
		if(_manager)
		{
			_manager.panel_blocks.Add(_panel_block);
		}
	}
	
	public static void PopLayerBlock()
	{
		if(_manager && _manager.panel_blocks != null && _manager.panel_blocks.Count > 0)
		{
			_manager.panel_blocks.RemoveAt(_manager.panel_blocks.Count-1);
		}
	}	

	/// <summary>
	/// Removes the first matching name wherever it sits in the list, not necessarily the top.
	/// </summary>
	public static void PopLayerBlock(string _panel_block)
	{
		if(_manager && _manager.panel_blocks != null && _manager.panel_blocks.Count > 0)
		{
			_manager.panel_blocks.Remove(_panel_block);
		}
	}
	
	public static void ResetLayerBlock()
	{
		if(_manager)
		{
			_manager.panel_blocks.Clear();
		}
	}
	
	public static bool HasLayerBlock()
	{
		return (_manager && _manager.panel_blocks != null && _manager.panel_blocks.Count > 0);
	}

	public static void SetDepthBlock(int _depth)
	{
		if(!_manager)
		{
			return;
		}
		_manager.depth_block = _depth;
	}
	
	/// <summary>
	/// Returns the same default as depth_block's initial value when no manager exists.
	/// </summary>
	public static int GetDepthBlock()
	{
		if(!_manager)
		{
			return -10000;
		}
		return _manager.depth_block;
	}
	
	/// <summary>
	/// Depth 9999 passes regardless of blocks. Otherwise the axis must be at or above depth_block
	/// and, when a panel block exists, WeldaTor.GameObjectUtil.FindParent must return a truthy
	/// result for its transform and the top block name. Reads _manager without a null check, so
	/// callers must make sure it exists.
	/// </summary>
	static bool IsValidAxis(TouchAxis _ta)
	{
		if(_ta.axis.GetDepth() == 9999) {
			return true;
		}
		return _ta.axis.GetDepth() >= _manager.depth_block && (_manager.panel_blocks.Count <= 0 || WeldaTor.GameObjectUtil.FindParent(_ta.axis.GetTransform(), _manager.panel_blocks[_manager.panel_blocks.Count-1]));
	}
	/// <summary>
	/// Same rule as IsValidAxis, applied to a button.
	/// </summary>
	static bool IsValidButton(TouchButton _tb)
	{
		if(_tb.button.GetDepth() == 9999) {
			return true;
		}
		return _tb.button.GetDepth() >= _manager.depth_block && (_manager.panel_blocks.Count <= 0 || WeldaTor.GameObjectUtil.FindParent(_tb.button.GetTransform(), _manager.panel_blocks[_manager.panel_blocks.Count-1]));
	}

	/// <summary>
	/// Starts from Unity's "&lt;name&gt;.x" and "&lt;name&gt;.y" input axes, then any valid touch
	/// axis with that name replaces the value when its magnitude is larger. If touch axes with the
	/// name exist but none is valid, the result is zero and hides the hardware axis too; for
	/// example, a stick at (0.5, 0) with a blocked on-screen axis of the same name yields (0, 0).
	/// </summary>
	public static Vector2 GetAxis(string _axis_name)
	{
		if(!_manager)
		{
			return Vector2.zero;
		}
		
		Vector2 axis;
		bool isValid = false;
		bool isFound = false;
		
		// Input.GetAxis throws when the axis is not defined in the input settings; the catch turns
		// that into 0, so touch-only names still work.
		try
		{
			axis.x = Input.GetAxis(_axis_name + ".x");
		}
		catch {
			axis.x = 0;
		}
		try
		{
			axis.y = Input.GetAxis(_axis_name + ".y");
		}
		catch {
			axis.y = 0;
		}

		foreach(TouchAxis t_axis in _manager.touchAxes) {	
			isFound |= t_axis.axis.GetName() == _axis_name;
			if(t_axis.axis.GetName() == _axis_name && IsValidAxis(t_axis)) {
				isValid = true;
				Vector2 t_a = t_axis.axis.GetAxis();
				if(axis.sqrMagnitude < t_a.sqrMagnitude)
					axis = t_a;
			}
		}
		if(isFound && !isValid)
			axis = Vector2.zero;
		
		return axis;
	}
	
	/// <summary>
	/// Returns the screen position of the first click on the first valid axis with this name, or
	/// zero when there is none.
	/// </summary>
	public static Vector2 GetAxisClick(string _but_name)
	{
		if(!_manager)
		{
			return Vector2.zero;
		}
		if(_manager.touchAxes != null && _manager.current_clicks != null) {
			foreach(TouchAxis t in _manager.touchAxes) {	
				if(t.axis.GetName() == _but_name && t.clicks.Count > 0 && IsValidAxis(t)) {
					return t.clicks[0].cam_pos;
				}
			}
		}
		return Vector3.zero;
	}
	
	/// <summary>
	/// Collects clicks from every valid axis with the name, in registration order; returns an empty
	/// array when the manager is missing.
	/// </summary>
	public static Vector2[] GetAllAxisClicks(string _but_name)
	{
		if(!_manager)
		{return new Vector2[0];}
		
		List<Vector2> val = new List<Vector2>();
		
		if(_manager.touchAxes != null && _manager.current_clicks != null) {
			foreach(TouchAxis t in _manager.touchAxes) {	
				if(t.axis.GetName() == _but_name && IsValidAxis(t)) {
					for(int i = 0; i < t.clicks.Count; i++)
						val.Add(t.clicks[i].cam_pos);
				}
			}
		}
		return val.ToArray();
	}

	public static void AddAxis(mUITouchAxis _axis)
	{
		if(!_manager) {
			_manager = GameManager.GetManagerObject().AddComponent< InputTouchManager >();
		}
		TouchAxis ta = new TouchAxis();
		ta.axis = _axis;
		ta.axis_type = 0;
		_manager.touchAxes.Add(ta);
	}
	/// <summary>
	/// Walks backwards so RemoveAt does not skip entries; every registration of the element is
	/// removed.
	/// </summary>
	public static void RemoveAxis(mUITouchAxis _axis)
	{
		if(!_manager)
		{return;}

		if(_manager.touchAxes != null) {
			for (int i = _manager.touchAxes.Count-1; i >= 0; i--) {
				if(_manager.touchAxes[i].axis == _axis)
					_manager.touchAxes.RemoveAt(i);
			}
		}
	}
	
	//check if the current gui matches the _but_name
	public static bool GetButtonState(string _but_name, TouchPhase _state)
	{
		if(!_manager)
		{return false;}

		// A _state of -1, as passed by GetButton, matches clicks in any phase. isFound records
		// whether any touch button has the name, and isValid whether at least one of them passes
		// the depth and block rules.
		bool isValid = false;
		bool isFound = false;

		if(_manager.touchButtons != null && _manager.current_clicks != null) {
			foreach(TouchButton b in _manager.touchButtons) 
			{
				if(b.button.GetName() == _but_name)
				{
					isFound = true;
					isValid |= IsValidButton(b);
					if(!IsValidButton(b))
						continue;
					
					foreach(ClickInfo c in b.clicks) 
					{
						// A matching touch click returns at once; otherwise the Unity Input button
						// of the same name is checked below.
						if((int)_state == -1 || c.state == _state) 
						{
							return true;
						}
					}
				}
			}
		}
		
		// The Input fallback is allowed only when no touch button has the name or one of them is
		// valid, so a blocked on-screen button also masks its hardware binding. An undefined Input
		// button throws and counts as not pressed. Any _state other than Ended or Began, including
		// -1, maps to Input.GetButton.
		bool ret = false;
		if(_state == TouchPhase.Ended) {
			try {
				ret |= (!isFound || isValid) && Input.GetButtonUp(_but_name);
			} catch {
				ret = false;
			}
		} else if(_state == TouchPhase.Began) {
			try {
				ret |= (!isFound || isValid) && Input.GetButtonDown(_but_name);
			}
			catch {
				ret = false;
			}
		} else {
			try {
				ret |= (!isFound || isValid) && Input.GetButton(_but_name);
			}
			catch {
				ret = false;
			}
		}
		return ret;		
	}
	public static bool GetButton(string _but_name)
	{
		return GetButtonState(_but_name, (TouchPhase)(-1));
	}
	public static bool GetButtonUp(string _but_name)
	{
		return GetButtonState(_but_name, TouchPhase.Ended);
	}
	public static bool GetButtonDown(string _but_name)
	{
		return GetButtonState(_but_name, TouchPhase.Began);
	}

	//check for the last button clicked on
	public static Vector2 GetButtonClick(string _but_name)
	{
		if(!_manager)
		{return Vector2.zero;}

		// Unlike GetAxisClick, no depth or block check is applied here; the first click of the
		// first button with the name is returned, or zero.
		if(_manager.touchButtons != null && _manager.current_clicks != null) {		
			foreach(TouchButton b in _manager.touchButtons) 
			{
				if(b.button.GetName() == _but_name && b.clicks.Count > 0) {
					return b.clicks[0].cam_pos;
				}
			}
		}
		return Vector3.zero;
	}

	//collect every click on the buttons with this name
	public static Vector2[] GetAllButtonClicks(string _but_name)
	{
		// Returns null rather than an empty array when no manager exists; otherwise it includes
		// clicks of every matching button without a validity check.
		if(!_manager)
		{return null;}

		List<Vector2> ret = new List<Vector2>();
		if(_manager.touchButtons != null && _manager.current_clicks != null) {
			foreach(TouchButton b in _manager.touchButtons) 
			{

				if(b.button.GetName() == _but_name) {
					for(int i = 0; i < b.clicks.Count; i++)
						ret.Add(b.clicks[i].cam_pos);
				}

			}
		}
		return ret.ToArray();
	}


	/// <summary>
	/// Creates the manager on the GameManager object when none exists, so registering a button is
	/// enough to start input routing.
	/// </summary>
	public static void AddButton(mUITouchElement _but)
	{
		if(!_manager) {
			_manager = GameManager.GetManagerObject().AddComponent< InputTouchManager >();
		}
		TouchButton but = new TouchButton();
		but.button = _but;
		_manager.touchButtons.Add(but);
	}
	public static void RemoveButton(mUITouchElement _but)
	{
		if(!_manager)
		{return;}

		if(_manager.touchButtons != null) {
			for (int i = _manager.touchButtons.Count-1; i >= 0; i--) {
				if(_manager.touchButtons[i].button == _but)
					_manager.touchButtons.RemoveAt(i);
			}
		}
	}
	
	/// <summary>
	/// Finds or instantiates the HandCursor object once and parents it to the adaptable camera.
	/// Each later call moves it by analog input or snaps it to the mouse, clamps it to the camera
	/// view and swaps its sprite set between "clicked" and "released".
	/// </summary>
	void HandleVirtualCursor()
	{
		if(!virtual_cursor)
		{
			virtual_cursor = GameObject.Find("HandCursor");
			if(!virtual_cursor)
			{
				virtual_cursor = Instantiate(Resources.Load("UI/HandCursor")) as GameObject;
				virtual_cursor.name = "HandCursor";
			}
			
			if(virtual_cursor) {
				virtual_cursor.transform.position = CameraAdaptable.cam_t.position;
				virtual_cursor.transform.parent = CameraAdaptable.cam_t;
				virtual_cursor_sprite = virtual_cursor.GetComponent<SkeletalSpriteOverride>();

			} else //if the prefab failed to load
			{
				return;
			}
		}
		
		// Once the virtual cursor exists, the system cursor is hidden and touches no longer
		// simulate mouse events.
		if(Screen.showCursor)
		{
			Screen.showCursor = false;
			Input.simulateMouseWithTouches = false;
		}
		
		// The cursor is hidden while MainMenu.IsMenuOpen(string.Empty) is false, a loading screen
		// is open, or the splash menu is open.
		if( !MainMenu.IsMenuOpen(string.Empty) || 
			MainMenu.IsLoadingOpen() ||
			MainMenu.IsMenuOpen("Menu.SplashScreen"))
		{
			if(virtual_cursor.activeSelf)
			{
				virtual_cursor.SetActive(false);
			}
			return;
		} 
		
		if(!virtual_cursor.activeSelf)
		{
			virtual_cursor.SetActive(true);
		}
		
		Vector3 l_virtual_cursor_pos = virtual_cursor.transform.localPosition;
		
		Vector2 l_analog_input_curser = GetAxis("menu_cursor");
		
		// The deadzone is compared on squared length, so 0.01 means length 0.1. The clamp at
		// 0.0212 makes (sq - 0.01) / 0.0112 fall in 0..1. Example: length 0.12 gives sq 0.0144, a
		// ratio of about 0.39 and a step of about 0.02 units. A fully pushed stick gives ratio 1
		// and a step of 0.1. The step is applied per call and is not scaled by frame time.
		float l_deadzone_sq = .01f;
		float l_analog_input_curser_sq = Mathf.Clamp(l_analog_input_curser.sqrMagnitude, .0f, .0212f);
		
		if(l_analog_input_curser_sq > l_deadzone_sq)
		{
			Vector2 l_analog_input_curser_normalized = l_analog_input_curser.normalized;
			
			float l_input_magnitude = Mathf.Clamp01((l_analog_input_curser_sq - l_deadzone_sq) / .0112f);
			
			
			if(l_input_magnitude < 0.99f)
				l_input_magnitude = Mathf.Lerp(.0f, .05f, l_input_magnitude);
			else
				l_input_magnitude = Mathf.Lerp(.05f, 0.1f, (l_input_magnitude - 0.99f)/.01f);
			
			l_virtual_cursor_pos += (l_input_magnitude * (Vector3)l_analog_input_curser_normalized);
		}
		
		// Any mouse movement overrides the stick and places the cursor at the mouse's world point
		// relative to the camera. mouse_virtual_last starts at zero, so the first call snaps to
		// the mouse unless it sits at the screen origin.
		if(mouse_virtual_last != (Vector2)Input.mousePosition)
		{
			l_virtual_cursor_pos = Camera.main.ScreenToWorldPoint(Input.mousePosition) - CameraAdaptable.cam_t.position;
			mouse_virtual_last = Input.mousePosition;
		}
		
		
		// Keeps the cursor inside the camera view, centred on the camera position.
		l_virtual_cursor_pos.x = Mathf.Clamp(l_virtual_cursor_pos.x, -CameraAdaptable.cam_size.x * .5f, CameraAdaptable.cam_size.x * .5f);
		l_virtual_cursor_pos.y = Mathf.Clamp(l_virtual_cursor_pos.y, -CameraAdaptable.cam_size.y * .5f, CameraAdaptable.cam_size.y * .5f);
		
		virtual_cursor.transform.localPosition = l_virtual_cursor_pos;

		
		bool l_grab = Input.GetMouseButton(0) || Input.GetButton("menu_cursor_click");
		string l_curr_state = l_grab ? "clicked" : "released";


		// Sprites change only when the state changes; the empty initial state forces a change on
		// the first call.
		if(l_curr_state != virtual_cursor_prev_state) {
				virtual_cursor_prev_state = l_curr_state;

				virtual_cursor_sprite.ResetSprites();
				virtual_cursor_sprite.ChangeSprites(virtual_cursor_prev_state);
		}

    }
	
	// Use this for initialization
	void Awake ()
	{
		// Keeps the first instance as the manager; later instances still run Update, but the
		// static queries never read them.
		if(!_manager) {
			_manager = this;
		}
		
	
		Debug.Log("ITM :FoJ: awake");
		
		DebugConsole.AddDebugInfoDelegate(DebugInfo);	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// removed touches that ended
		
		List<int> removal = new List<int>();
		// Clicks that ended or were cancelled in the previous frame are dropped now, one Update
		// after their last phase, so GetButtonUp could see them.
		foreach(ClickInfo cI in current_clicks.Values) {
			if(cI.state == TouchPhase.Ended || cI.state == TouchPhase.Canceled) {
				removal.Add(cI.clickID);
			
			}
			
		}
		for (int i = 0; i < removal.Count; i++) {
			current_clicks.Remove(removal[i]);
		}

		// update clicks with latest touches
		for (int i = 0; i < Input.touchCount; i++) {
			ClickInfo cur;
			Touch t = Input.touches[i];
			int id = t.fingerId;

			// An existing finger keeps its ClickInfo object, so references held in button and axis
			// lists stay current. Depth and the owner list are reset because ownership is worked
			// out again below every frame.
			if(current_clicks.ContainsKey(id)) {
				cur = current_clicks[id];
				cur.cam_pos = t.position;
				cur.world_pos = Camera.main.ScreenToWorldPoint(cur.cam_pos);
				cur.depth = -10000;
				cur.state = t.phase;
			} else {
				cur = new ClickInfo();
				cur.list = new List<System.Object>();
				cur.clickID = id;
				cur.cam_pos = t.position;
				cur.world_pos = Camera.main.ScreenToWorldPoint(cur.cam_pos);
				cur.depth = -10000;
				cur.state = t.phase;
			}
			cur.list.Clear();
			current_clicks[id] = cur;
		}
		
		// The mouse is used only when no touch is active, under id -1. A frame with no press,
		// release or hold yields Canceled and leaves the mouse entry as it was.
		bool has_touches = Input.touchCount > 0;
		if (!has_touches) {
			TouchPhase phase =
				Input.GetMouseButtonDown(0) ? TouchPhase.Began :
					Input.GetMouseButtonUp(0) ? TouchPhase.Ended :
						Input.GetMouseButton(0) ? TouchPhase.Moved :
							TouchPhase.Canceled;
						
			if(phase != TouchPhase.Canceled) {

				ClickInfo cur;
				int id = -1;
				if(current_clicks.ContainsKey(id)) {
					cur = current_clicks[id];
					cur.cam_pos = Input.mousePosition;
					cur.world_pos = Camera.main.ScreenToWorldPoint(cur.cam_pos);
					cur.depth = -10000;
					cur.state = phase;
				} else {
					cur = new ClickInfo();
					cur.list = new List<System.Object>();
					cur.clickID = id;
					cur.cam_pos = Input.mousePosition;
					cur.world_pos = Camera.main.ScreenToWorldPoint(cur.cam_pos);
					cur.depth = -10000;
					cur.state = phase;
				}
				cur.list.Clear();
				current_clicks[id] = cur;
			}
		}

		// Test all the UI buttons against the current clicks
		if (current_clicks != null)
		{
			if (touchButtons != null)
			{
				// Each button's click list is rebuilt from scratch. A click joins a button at the
				// same depth as its current owners, while a deeper button clears its earlier
				// owners and takes the click. Example: a click inside a panel at depth 0 and a
				// button on it at depth 5 ends up only on the button, whichever is tested first.
				foreach (TouchButton t in touchButtons)
				{
					t.clicks.Clear();

					foreach (ClickInfo cI in current_clicks.Values)
					{
						// check if the gui contains the point
						if (t.button == null || !t.button.IsInside(cI.cam_pos, cI.world_pos)) continue;

						if (!IsValidButton(t)) continue;

						int depth = t.button.GetDepth();
						
						if (depth == cI.depth) {
							t.clicks.Add(cI);
							cI.list.Add(t);
							
						}
						else if (depth > cI.depth) {
							// Clears each earlier owner's whole click list, not only its entry for
							// this click.
							foreach (System.Object o in cI.list) {
								if (o is TouchButton)
									(o as TouchButton).clicks.Clear();
								if (o is TouchAxis)
									(o as TouchAxis).clicks.Clear();
							}
							cI.list.Clear();
							cI.depth = depth;
							t.clicks.Add(cI);
							cI.list.Add(t);
						}
					}
				}
			}


			if (touchAxes != null)
			{
				// Axes use the same rule after buttons, so a deeper axis can take a click from
				// buttons, and a button keeps it against axes of lower depth.
				foreach (TouchAxis t in touchAxes)
				{
					t.clicks.Clear();

					foreach (ClickInfo cI in current_clicks.Values)
					{
						// check if the gui contains the point
						if (t.axis == null || !t.axis.IsInside(cI.cam_pos, cI.world_pos)) continue;

						if (!IsValidAxis(t)) continue;

						int depth = t.axis.GetDepth();
						
						if (depth == cI.depth) {
							t.clicks.Add(cI);
							cI.list.Add(t);
						}
						else if (depth > cI.depth) {
							foreach (System.Object o in cI.list) {
								if (o is TouchButton)
									(o as TouchButton).clicks.Clear();
								if (o is TouchAxis)
									(o as TouchAxis).clicks.Clear();
							}
							cI.list.Clear();
							cI.depth = depth;
							t.clicks.Add(cI);
							cI.list.Add(t);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Registered with DebugConsole in Awake; lists each click's id, phase and number of owners,
	/// followed by the owners' names.
	/// </summary>
	string DebugInfo()
	{
		string ret = "clicks: \n";
		foreach(ClickInfo cI in current_clicks.Values) {
			ret += cI.clickID + " : " + cI.state + " (" + cI.list.Count + ")\n";
			
			foreach(System.Object o in cI.list) {
				if(o is TouchAxis) {
					ret += "    " + ((o as TouchAxis).axis.GetName());
				} if(o is TouchButton) {
					ret += "    " + ((o as TouchButton).button.GetName());
				}
			}
		}
		return ret;
	}

}

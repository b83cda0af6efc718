/*
 * Acts as a pinch axis registered with InputTouchManager, matching touches that fall in a screen
 * rectangle or the world Box2D. Each Update reads the touches assigned to this axis name. With
 * exactly two touches, the frame-to-frame change in finger distance becomes pinch_value.x.
 * Otherwise that value decays at pinch_inertia or drops to zero, and y is always 0.
 */
using UnityEngine;

public class mUIPinchZone : MonoBehaviour, mUITouchAxis
{
	public string pinchZoneName = "pinch";
	public int depth;
	public float size_factor = 1f;
	public System.Collections.Generic.List<Rect> screenZones;
	public Box2D boxes;
	public float pinch_inertia;
	
	float last_pinch;
	int last_num_fingers;
	Vector2 pinch_value;
	
	#region mUITouchAxis implementation
	public int GetDepth ()
	{
		return depth;
	}
	
	public string GetName ()
	{
		return pinchZoneName;
	}
	
	public Transform GetTransform ()
	{
		return transform;
	}
	
	public bool IsInside (Vector2 cam_pos, Vector3 world_pos)
	{
		bool is_inside = false;
		
		// screenZones are pixel rects after OnEnable and are tested against cam_pos, while boxes
		// is tested against world_pos.
		if(screenZones != null)
			for(int i=0; !is_inside && i<screenZones.Count; i++)
				is_inside = is_inside || screenZones[i].Contains(cam_pos);
		if(boxes != null)
			is_inside = is_inside || boxes.Contains(world_pos);
		
		return is_inside;
	}
	
	public Vector2 GetAxis ()
	{
		return pinch_value;
	}
	#endregion
	
	string DebugInfo()
	{
		string s = string.Empty;
		
		s += "\n\nPINCH is_pinching?" + (last_pinch >= 0) + " , " + last_pinch + ") = (" + pinch_value.x + "," + pinch_value.y + ")\n";
		
		var axis_clicks = InputTouchManager.GetAllAxisClicks(pinchZoneName);
		if(axis_clicks != null)
		{
			for(int c=0; c<axis_clicks.Length; c++)
				s += "   c[" + c + "] = " + axis_clicks[c]+ "\n";
		}
		
		return s;
	}
	
	void OnEnable()
	{
		if(!string.IsNullOrEmpty(pinchZoneName))
			InputTouchManager.AddAxis(this);
		
		// Rect parts at or below 1 are screen fractions and become pixels here, e.g. x 0.5 on a
		// 1920-wide screen becomes 960.
		for(int i=0; i<screenZones.Count; i++)
		{
			Rect r = screenZones[i];
			if(r.x <= 1)
				r.x *= Screen.width;
			if(r.y <= 1)
				r.y *= Screen.height;
			if(r.width <= 1)
				r.width *= Screen.width;
			if(r.height <= 1)
				r.height *= Screen.height;
			screenZones[i] = r;
		}
	}
	
	void OnDisable()
	{
		if(!string.IsNullOrEmpty(pinchZoneName))
			InputTouchManager.RemoveAxis(this);
	}
	
	void Update()
	{
		Vector2 [] axis_clicks = InputTouchManager.GetAllAxisClicks(pinchZoneName);
		
		pinch_value.y = 0f;
		
		if(axis_clicks.Length == 2)
		{
			float current_pinch = Vector2.Distance(axis_clicks[0], axis_clicks[1]);
			
			// A rate is taken only when the previous frame also had two fingers, so a stale
			// last_pinch never causes a jump. Distances 200 then 260, with size_factor 1 and
			// cam_ppu 100, give 0.6.
			if(last_num_fingers == 2)
				pinch_value.x = (current_pinch - last_pinch) / (size_factor*CameraAdaptable.cam_ppu);
			
			last_pinch = current_pinch;
		}
		else
		{
			// E.g. inertia 2 and dt 0.1 move the value 0.2 closer to zero per frame.
			if(pinch_inertia > 0)
				pinch_value.x = Mathf.MoveTowards(pinch_value.x, 0, pinch_inertia*TimeManager.dt);
			else
				pinch_value.x = 0;
		}
		
		last_num_fingers = axis_clicks.Length;
	}
}

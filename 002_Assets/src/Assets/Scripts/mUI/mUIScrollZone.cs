/*
 * Reports each frame how far the average of the touches inside its area has moved, as a 2D axis
 * value. The area is a set of screen rectangles plus an optional Box2D. When no touches remain,
 * the value either decays by scroll_inertia per second or drops to zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class mUIScrollZone : MonoBehaviour, mUITouchAxis{
	public int depth = 0;
	public string	scrollZoneName = "scroll";
	
	public List<Rect> screenZones;
	public Box2D boxes;
	
	public float size_factor = 1.0f;
	
	public float scroll_inertia = 0;
	
	Vector2 last_touch;
	int last_num_fingers = 0;
	
	/// <summary>
	/// The per-frame movement of the touch centroid, divided by size_factor times pixels per unit.
	/// </summary>
	Vector2 scroll_value;
	
	public int GetDepth(){
		return depth;
	}
	
	public string GetName(){
		return scrollZoneName;
	}

	public Transform GetTransform(){ return transform; }
	
	public bool IsInside( Vector2 cam_pos, Vector3 world_pos ){
		
		bool bOut = false;
		if( screenZones != null ){
			// The loop stops at the first rectangle that holds the point.
			for(int i = 0; !bOut && i < screenZones.Count; i++){
				bOut |= screenZones[i].Contains( cam_pos );
			}
		}
		if( boxes != null ){
			bOut |= boxes.Contains( world_pos );
		}
		return bOut;
	}
	
	public Vector2 GetAxis(){
		return scroll_value;
	}
	
	void OnEnable(){
		if(!string.IsNullOrEmpty( scrollZoneName )){
			InputTouchManager.AddAxis(this);
		}
		
		for(int i = 0; i < screenZones.Count; i++){
			Rect zone = screenZones[i];
			
			// Values of 1 or less are read as fractions of the screen, e.g. a width of 0.5 on a
			// 1920-pixel screen becomes 960.
			if(zone.x <= 1)
				zone.x *= Screen.width;
			
			if(zone.y <= 1)
				zone.y *= Screen.height;
			
			if(zone.width <= 1)
				zone.width *= Screen.width;
			
			if(zone.height <= 1)
				zone.height *= Screen.height;
			
			screenZones[i] = zone;	
		}
		
	}
	
	void OnDisable(){
		if(!string.IsNullOrEmpty(scrollZoneName)){
			InputTouchManager.RemoveAxis(this);		
		}
	}
	
	void Update(){
		
		Vector2[] scroll_pos = InputTouchManager.GetAllAxisClicks( scrollZoneName );
		if(scroll_pos.Length > 0 ){
			Vector2  new_touch = scroll_pos[0];
			for(int i = 1; i < scroll_pos.Length; i++){
				new_touch += scroll_pos[i];
			}
			new_touch /= scroll_pos.Length;
			
			// The delta is skipped when the finger count changes, so adding or lifting a finger
			// does not make the centroid jump; the previous value stays for that frame.
			if(last_num_fingers == scroll_pos.Length) {
				scroll_value = (new_touch-last_touch)/(size_factor * CameraAdaptable.cam_ppu);
			}
			last_touch = new_touch;

		} else if( scroll_inertia > 0 ){
			// Momentum fades linearly to zero after release.
			scroll_value = Vector2.MoveTowards(scroll_value, Vector2.zero, scroll_inertia*TimeManager.dt);
		}else{
			scroll_value = Vector2.zero;
		}
		
		last_num_fingers = scroll_pos.Length;
	}
	
}

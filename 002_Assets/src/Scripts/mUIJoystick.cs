/*
 * A virtual joystick that registers with InputTouchManager as an axis under joystickName while
 * enabled. Each frame it takes the first touch reported for that axis and turns it into a world
 * offset from the joystick. It scales that offset from joyRange into a circle of radius joyRadius,
 * then moves the joystick_bull child toward it at joyRecoverySpeed. With no touch the stick eases
 * back toward the centre. GetAxis reshapes the normalized stick offset through joyInputCurve.
 */
using UnityEngine;

using System.Collections.Generic;

public class mUIJoystick : MonoBehaviour, mUITouchAxis {

	public string joystickName = "joystick";
	public float joyRadius = 15;
	public Vector2 joyRange = new Vector2(15, 15);
	public float joyRecoverySpeed = 200;
	public int depth;
    public List<Rect> screenZones;
    public Box2D boxes;
	
	private Transform _transform;	
	private Transform stick_t;
	private Vector3 stick_pos;
	private Vector2 joystick_value;
	
	public AnimationCurve joyInputCurve;
	
	public int GetDepth() {
		return depth;
	}
	
	public string GetName() {
		return joystickName;
	}
	
	public Transform GetTransform() {
		return transform;
	}
	
	public bool IsInside( Vector2 cam_pos, Vector3 world_pos) {
		bool hit = false;
		// test the screen rect
		if ( screenZones != null ) {
			for (int i = 0; !hit && i < screenZones.Count; ++i) {
				hit = hit || screenZones[i].Contains(cam_pos);
			}
		}
				
		if ( boxes != null ) {
			  hit = hit || boxes.Contains(world_pos);
		}
		
		return hit;
	}
	
	void Awake() {
		_transform = transform;		
		stick_t = _transform.FindChild("joystick_bull");
	}
	
	void OnEnable() {
		if ( !string.IsNullOrEmpty(joystickName) ) {
			InputTouchManager.AddAxis(this);
		}
	}
	
	void OnDisable() {
		if ( !string.IsNullOrEmpty(joystickName) ) {
			InputTouchManager.RemoveAxis(this);
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		Vector3 final_pos = new Vector3(0,0,-0.001f);
		Vector2[] joy_clicks = InputTouchManager.GetAllAxisClicks(joystickName);
		if (joy_clicks.Length > 0 ) {
			final_pos = Camera.main.ScreenToWorldPoint(joy_clicks[0]) - _transform.position;
		}
		
		// Example: with joyRange.x 30 and joyRadius 15, a touch 20 units to the right maps to 10.
		final_pos.x = final_pos.x * joyRadius/joyRange.x;
		final_pos.y = final_pos.y * joyRadius/joyRange.y;
		final_pos.z = 0;
				
		
		// Offsets beyond the radius are clamped to it, keeping their direction.
		if ( final_pos.sqrMagnitude > joyRadius * joyRadius ) {
			final_pos = final_pos.normalized * joyRadius;
		}
		
		stick_pos = Vector3.MoveTowards(stick_pos, final_pos, TimeManager.dt * joyRecoverySpeed);		       
		
		if ( stick_t )
			stick_t.localPosition = stick_pos; 
	
		// Because the stick stays within joyRadius, each component falls between -1 and 1.
		joystick_value.x = stick_pos.x/joyRadius; 
		joystick_value.y = stick_pos.y/joyRadius;
    }
	
	public Vector2 GetAxis() {
		float mag = joystick_value.magnitude;
		if ( mag <= 0.001f ) 
		    return Vector2.zero;
		
		// The direction is kept and the magnitude is replaced by joyInputCurve evaluated at it.
		// Magnitudes of 0.001 or less return zero rather than dividing by a tiny number.
		return joystick_value * (joyInputCurve.Evaluate(mag)/mag);
	}
}

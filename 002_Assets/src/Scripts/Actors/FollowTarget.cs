/*
 * Moves this object each LateUpdate to the target's position plus targetOffset, clamped so that a
 * view of CameraAdaptable.cam_size stays inside secureZone. Start looks up the target if none is
 * set, builds or reuses four box colliders that wall in collisionZone, and computes the first
 * clamp bounds. When cam_zoom drops below tar_zoom, the object glides toward the "fatality_focus"
 * object, then glides back to its clamped start point once zoom rises again or returns to 1. After
 * positioning, an active RumbleCamera request adds a sinusoidal shake to position and rotation.
 */
using UnityEngine;

public class FollowTarget : MonoBehaviour {
	
	public Transform target;
	
	float Ymax;
	float Ymin;
	float Xmax;
	float Xmin;
	public Vector2 targetOffset = new Vector2(0.0f, 0.0f);
	
	/// <summary>
	/// Centre-based rectangle: x,y is its middle, as Start derives each edge as centre plus or
	/// minus half the size.
	/// </summary>
	public Rect secureZone = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
	/// <summary>
	/// Also centre-based. Start walls it in when both rectangles have nonzero size, and IsPointSafe
	/// tests points against it.
	/// </summary>
	public Rect collisionZone = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
	/// <summary>
	/// Thickness of each wall collider built outside collisionZone.
	/// </summary>
	public float collisionDeltaSize = 2.0f;
	
	float CamMinPosY;
	float CamMaxPosY;
	float CamMinPosX;
	float CamMaxPosX;
	float sizeX;
	float sizeY;

	bool doZoomOut;
	public float smooth_speed = 1.0f;
	bool DoSmoothMove;
	/// <summary>
	/// End point of the current smooth move, either the fatality_focus position or the clamped
	/// start point.
	/// </summary>
	float desire_x;
	float desire_y;
	float last_offset_x;
	
	/// <summary>
	/// Position when the zoom-out move began, reused as the destination of the move back.
	/// </summary>
	float initPosX;
	float initPosY;
    /// <summary>
    /// Position written to the transform each frame. It is stepped during a smooth move and copied
    /// from the target otherwise.
    /// </summary>
    float prev_x;
    float prev_y;
	
	[System.Serializable]
	public class RumbleData {
		public float 		rumble_duration;
		public float 		rumble_freq;
		public float 		rumble_x;
		public float 		rumble_y;
		public float 		rumble_rot;
		
		public RumbleData() {}
		/// <summary>
		/// Reads comma-separated invariant-culture numbers in field order. Missing or unparseable
		/// tokens leave the field at 0. For example, "0.5,10" gives duration 0.5 and freq 10, with
		/// no shake amplitude.
		/// </summary>
		public RumbleData(string _data) {
			string[] _tokens = _data.Split(new string[] {","}, System.StringSplitOptions.RemoveEmptyEntries);
			if (_tokens.Length > 0)
				float.TryParse(_tokens[0], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out rumble_duration);
			if (_tokens.Length > 1)
				float.TryParse(_tokens[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out rumble_freq);
			if (_tokens.Length > 2)
				float.TryParse(_tokens[2], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out rumble_x);
			if (_tokens.Length > 3)
				float.TryParse(_tokens[3], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out rumble_y);
			if (_tokens.Length > 4)
				float.TryParse(_tokens[4], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out rumble_rot);
		}
	};
	
	TimeManager.Timer 		rumble_timer;
	[SerializeField] RumbleData 			rumbleData;
	
	public void Start() {
		if (!target) {
			GameObject _p = LevelManager.game_player;
			if (_p) {
				target = _p.transform;
			}
		}
		
		if (secureZone.width != 0.0f && secureZone.height != 0.0f && collisionZone.width != 0.0f && collisionZone.height != 0.0f) {
			//Level Collisions
			GameObject _up_collision = GameObject.Find("LevelCollisionUp");
			// Found by name, so an existing wall is reused rather than duplicated. Size and
			// position are reassigned either way.
			if (!_up_collision) {
				_up_collision = new GameObject("LevelCollisionUp");
				_up_collision.tag = "LevelCollision";
				_up_collision.layer = 12;
				_up_collision.AddComponent<BoxCollider2D>();
				_up_collision.AddComponent<GameElement>();
			}
			_up_collision.GetComponent<BoxCollider2D>().size = new Vector2(collisionZone.width, collisionDeltaSize);
			// The wall sits just past the edge. With y 0, height 10 and delta 2, its centre is at
			// 6, so it spans 5 to 7.
			_up_collision.transform.position = new Vector3(collisionZone.x, collisionZone.y + collisionZone.height / 2 + collisionDeltaSize / 2, 0.0f);
			
			GameObject _down_collision = GameObject.Find("LevelCollisionDown");
			if (!_down_collision) {
				_down_collision = new GameObject("LevelCollisionDown");
				_down_collision.tag = "LevelCollision";
				_down_collision.layer = 13;
				_down_collision.AddComponent<BoxCollider2D>();
				_down_collision.AddComponent<GameElement>();
			}
			_down_collision.GetComponent<BoxCollider2D>().size = new Vector2(collisionZone.width, collisionDeltaSize);
			_down_collision.transform.position = new Vector3(collisionZone.x, collisionZone.y - collisionZone.height / 2 - collisionDeltaSize / 2, 0.0f);
			
			GameObject _left_collision = GameObject.Find("LevelCollisionLeft");
			if (!_left_collision) {
				_left_collision = new GameObject("LevelCollisionLeft");
				_left_collision.tag = "LevelCollision";
				_left_collision.layer = 13;
				_left_collision.AddComponent<BoxCollider2D>();
				_left_collision.AddComponent<GameElement>();
			}
			// Side walls are taller by two thicknesses so they also close the corners beyond the
			// ends of the top and bottom walls.
			_left_collision.GetComponent<BoxCollider2D>().size = new Vector2(collisionDeltaSize, collisionZone.height + 2 * collisionDeltaSize);
			_left_collision.transform.position = new Vector3(collisionZone.x - collisionZone.width / 2 - collisionDeltaSize / 2, collisionZone.y, 0.0f);
			
			GameObject _right_collision = GameObject.Find("LevelCollisionRight");
			if (!_right_collision) {
				_right_collision = new GameObject("LevelCollisionRight");
				_right_collision.tag = "LevelCollision";
				_right_collision.layer = 13;
				_right_collision.AddComponent<BoxCollider2D>();
				_right_collision.AddComponent<GameElement>();
			}
			_right_collision.GetComponent<BoxCollider2D>().size = new Vector2(collisionDeltaSize, collisionZone.height + 2 * collisionDeltaSize);
			_right_collision.transform.position = new Vector3(collisionZone.x +  collisionZone.width / 2 + collisionDeltaSize / 2, collisionZone.y, 0.0f);
		} 
		
		Ymin = (secureZone.y - secureZone.height / 2);
		Ymax = (secureZone.y + secureZone.height / 2);
		Xmin = (secureZone.x - secureZone.width / 2);
		Xmax = (secureZone.x + secureZone.width / 2);

		// Half the view size is kept inside the zone. With Ymin -10, Ymax 10 and view height 6,
		// the centre is clamped to -7..7.
		sizeY = CameraAdaptable.cam_size.y * 0.5f;
		CamMinPosY = Ymin + sizeY;
		CamMaxPosY = Ymax - sizeY;
		
		sizeX = CameraAdaptable.cam_size.x * 0.5f;
		CamMinPosX = Xmin + sizeX;
		CamMaxPosX = Xmax - sizeX;

		// Reset to 0 leaves Remaining at 0, so no shake runs until RumbleCamera sets a duration.
		rumble_timer = new TimeManager.Timer(true, -1.0f);
		rumble_timer.Reset(0.0f);
	}
	
	public void SetNewTarget(Transform new_t) {
		target = new_t;
	}
	
	void LateUpdate() {
		// Clears the rotation DoRumble left on the previous frame.
		if (transform.rotation.z != 0.0f)
			transform.rotation = Quaternion.identity;

		if (target && !LevelManager.IsDuelLevel()) {
			// Bounds are only refreshed at zoom 1, so the values from the last unzoomed frame hold
			// during a zoom.
			if (CameraAdaptable.cam_zoom == 1.0f) {
				sizeY = CameraAdaptable.cam_size.y * 0.5f;
				CamMinPosY = Ymin + sizeY;
				CamMaxPosY = Ymax - sizeY;
				// If the view is larger than the zone, max collapses onto min, so the clamp pins
				// the position to min.
				if (CamMaxPosY < CamMinPosY) {
					CamMaxPosY = CamMinPosY;
				}
				
				sizeX = CameraAdaptable.cam_size.x * 0.5f;
				CamMinPosX = Xmin + sizeX;
				CamMaxPosX = Xmax - sizeX;
				if (CamMaxPosX < CamMinPosX) {
					CamMaxPosX = CamMinPosX;
				}
			}
			
			//Is time for the camera to Zoom Out?
			if (CameraAdaptable.cam_zoom < CameraAdaptable.tar_zoom && !DoSmoothMove) {
				// The check on DoSmoothMove makes this start only once per zoom-out.
				// GameObject.Find returns null when no active "fatality_focus" exists, so one must
				// be present.
				DoSmoothMove = true;
				doZoomOut = true;
				
				initPosX = transform.position.x;
				initPosY = transform.position.y;
				
				prev_x = initPosX;
				prev_y = initPosY;
				
				//Calculate desired position
				Vector3 pos = GameObject.Find("fatality_focus").transform.position;
				desire_x = pos.x;
				desire_y = pos.y;
			}
			
			if (doZoomOut) {
				// The return leg starts only after the outward move has finished, since
				// DoSmoothMove must already be false.
				if (CameraAdaptable.cam_zoom > CameraAdaptable.tar_zoom || CameraAdaptable.cam_zoom == 1.0f) {
					if (!DoSmoothMove) {
						DoSmoothMove = true;
						doZoomOut = false;
						
						prev_x = desire_x;
						prev_y = desire_y;
						
						desire_x = initPosX;
						desire_y = initPosY;
						
						//Calculate desired position
						desire_x = Mathf.Clamp(desire_x, CamMinPosX, CamMaxPosX);
						desire_y = Mathf.Clamp(desire_y, CamMinPosY, CamMaxPosY);
					}
				}
			} 
			
			if (DoSmoothMove) {
				// Each axis steps at most smooth_speed × game_dt. With speed 4 and dt 0.02, that
				// is 0.08 per frame. The axes finish independently, so the path can bend.
				prev_x = Mathf.MoveTowards(prev_x, desire_x, smooth_speed * TimeManager.game_dt);
				prev_y = Mathf.MoveTowards(prev_y, desire_y, smooth_speed * TimeManager.game_dt);
				
				// The move ends only when both axes have arrived.
				DoSmoothMove = !(Mathf.Approximately(prev_x, desire_x) && Mathf.Approximately(prev_y, desire_y));
			}
			else if (CameraAdaptable.cam_zoom == 1.0f){
				//No, just follow your target
				prev_y = (target.position.y + targetOffset.y);
				prev_x = (target.position.x + targetOffset.x);
				
				prev_x = Mathf.Clamp(prev_x, CamMinPosX, CamMaxPosX);
				prev_y = Mathf.Clamp(prev_y, CamMinPosY, CamMaxPosY);
			}
			
			float cz = transform.position.z;
			Vector3 newPos = new Vector3(prev_x, prev_y, cz);
			
			if (transform.position != newPos)
				transform.position = newPos;
			
			// The shake is added on top of the clamped position. The next frame overwrites it with
			// prev_x and prev_y, so offsets never accumulate.
			if (rumble_timer.Remaining() > 0.0f && !TimeManager.pause_game) {
				DoRumble();
			}
		}
	}
	
	public void UpdateTarget(){
	
	}
	
	void DoRumble() {
		// The phase runs over rumble_freq full cycles across the duration. For example, freq 3
		// gives three cycles.
		float timeDelta = rumble_timer.ElapsedTime() / rumble_timer.TotalTime() * Mathf.PI * 2.0f * rumbleData.rumble_freq;
		float lsin = Mathf.Sin(timeDelta);
		// lsin lies in -1..1, so Sin(lsin) reaches only about ±0.84 of the amplitude. Cos(lsin)
		// stays between about 0.54 and 1, so the y offset never changes sign.
		float ROTattackIntensity = Mathf.Sin(lsin) * rumbleData.rumble_rot;
		transform.localRotation = Quaternion.AngleAxis(ROTattackIntensity, Vector3.forward);
		
		Vector3 prev_pos = transform.position;
		float cdx = Mathf.Sin(lsin) * rumbleData.rumble_x;
		float cdy = Mathf.Cos(lsin) * rumbleData.rumble_y;
		
		prev_pos.x += cdx;
		prev_pos.y += cdy;
		transform.position = prev_pos;
	}
	
	public void RumbleCamera(RumbleData _new_rumble) {
		// Requests with zero or negative duration are ignored.
		if (_new_rumble.rumble_duration <= 0.0f)
			return;
			
		if (null == rumble_timer) {
			rumble_timer = new TimeManager.Timer(false, -1.0f);
		}
		
		// While a shake is active, a new one replaces it only if it is at least as strong on x, y
		// and rotation. An active x of 0.2 blocks a new x of 0.1.
		if (rumble_timer.Remaining() > 0.0f) {
			if (rumbleData.rumble_x > _new_rumble.rumble_x || rumbleData.rumble_y > _new_rumble.rumble_y || rumbleData.rumble_rot > _new_rumble.rumble_rot)
				return;
		}
		
		rumbleData = _new_rumble;	
		rumble_timer.Reset(rumbleData.rumble_duration);
	}

	void OnDrawGizmos() {
		// Uses the same nonzero-size condition as Start's walls and draws both rectangles, blue
		// for secure and red for collision.
		if (secureZone.width == 0.0f || secureZone.height == 0.0f || collisionZone.width == 0.0f || collisionZone.height == 0.0f)
			return;
		
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(new Vector3(secureZone.x - secureZone.width / 2, secureZone.y + secureZone.height / 2, 0.0f),
						new Vector3(secureZone.x + secureZone.width / 2, secureZone.y + secureZone.height / 2, 0.0f));
		Gizmos.DrawLine(new Vector3(secureZone.x - secureZone.width / 2, secureZone.y + secureZone.height / 2, 0.0f),
						new Vector3(secureZone.x - secureZone.width / 2, secureZone.y - secureZone.height / 2, 0.0f));
		Gizmos.DrawLine(new Vector3(secureZone.x + secureZone.width / 2, secureZone.y + secureZone.height / 2, 0.0f),
						new Vector3(secureZone.x + secureZone.width / 2, secureZone.y - secureZone.height / 2, 0.0f));
		Gizmos.DrawLine(new Vector3(secureZone.x - secureZone.width / 2, secureZone.y - secureZone.height / 2, 0.0f),
						new Vector3(secureZone.x + secureZone.width / 2, secureZone.y - secureZone.height / 2, 0.0f));
		
		Gizmos.color = Color.red;
		Gizmos.DrawLine(new Vector3(collisionZone.x - collisionZone.width / 2, collisionZone.y + collisionZone.height / 2, 0.0f),
						new Vector3(collisionZone.x + collisionZone.width / 2, collisionZone.y + collisionZone.height / 2, 0.0f));
		Gizmos.DrawLine(new Vector3(collisionZone.x - collisionZone.width / 2, collisionZone.y + collisionZone.height / 2, 0.0f),
						new Vector3(collisionZone.x - collisionZone.width / 2, collisionZone.y - collisionZone.height / 2, 0.0f));
		Gizmos.DrawLine(new Vector3(collisionZone.x + collisionZone.width / 2, collisionZone.y + collisionZone.height / 2, 0.0f),
						new Vector3(collisionZone.x + collisionZone.width / 2, collisionZone.y - collisionZone.height / 2, 0.0f));
		Gizmos.DrawLine(new Vector3(collisionZone.x - collisionZone.width / 2, collisionZone.y - collisionZone.height / 2, 0.0f),
						new Vector3(collisionZone.x + collisionZone.width / 2, collisionZone.y - collisionZone.height / 2, 0.0f));
	}
	
	/// <summary>
	/// The comparisons are strict, so edge points are outside, and a zero-size zone contains no
	/// point.
	/// </summary>
	public bool IsPointSafe(Vector2 _p) {
		return (_p.x > collisionZone.x - collisionZone.width * 0.5f && _p.x < collisionZone.x + collisionZone.width * 0.5f &&
				_p.y > collisionZone.y - collisionZone.height * 0.5f && _p.y < collisionZone.y + collisionZone.height * 0.5f);
	}
}

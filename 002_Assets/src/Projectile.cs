/*
 * Moves a pooled thrown object through a 2D scene. Its position is split into a ground-line root
 * transform and a skeleton drawn at a height offset above it, with a shadow marking the root.
 * Throw prepares a damage sensor from the object's HeroWeapon, places the object and starts a
 * lifetime timer. Update then moves it along its arc under gravity, passes damage to newly sensed
 * DamageBoxes, and calls DoImpact on ground contact or on a hit. Animation events call projEvent
 * and destroyEvent, and DoDestroy only sets a flag, so the next Update resets the object and hands
 * it back to PoolManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class Projectile : MonoBehaviour {
	
	// imagine that it is a rock thrown by the player
	// it can be destroyed with impact.

	private const float _proj_gravity = 10f; // 1 = 9.8;

	public float 		speed;
	private float 		orig_speed 			 = 0f;

	public float 		initialForceY 		 = 0f;
	private float 		orig_initialForceY 	 = 0f;
	private float 		cur_speed_y 	 	 = 0f;
	private float 		cur_speed_x 	 	 = 0f;
	
	private float 		proj_offset	 = 0f; // to adjust the skeleton to the visible speed value
	public float 		rotSpeed;
	private float 		orig_rotSpeed 		 = 0f;
	
	public float 		throwerOffset 		 = 0f; //to adjust the bring-out position
	private float 		orig_throwerOffset 	 = 0f;

	private Vector3 	direction;
	public bool 		destroyOnHit = false;
	private bool 		orig_destroyOnHit = false;
	
	public float 		lifetime = 0f;
	private float 		orig_lifetime = 0f;

	public string 		noHitFX;
	private string 		orig_noHitFX;

	private Transform 	_transform;
	private bool 		isFlying = false;

	/// <summary>
	/// Snapshots the inspector values so OnDisable can put them back, so that changes made during
	/// one use do not carry into the next pooled use.
	/// </summary>
	void Awake () {
		orig_speed 			 = speed;
		orig_initialForceY 	 = initialForceY;
		orig_rotSpeed 		 = rotSpeed;
		orig_throwerOffset 	 = throwerOffset;
		orig_destroyOnHit 	 = destroyOnHit;
		orig_lifetime 		 = lifetime;
		orig_noHitFX		 = noHitFX;
	}
	
	void OnDisable () {
		speed 			= orig_speed;
		initialForceY 	= orig_initialForceY;
		rotSpeed 		= orig_rotSpeed;
		throwerOffset 	= orig_throwerOffset;
		destroyOnHit 	= orig_destroyOnHit;
		lifetime 		= orig_lifetime;
		noHitFX 		= orig_noHitFX;
	}
	
	void OnEnable () {
		if (_transform == null) {
			_transform = transform;
		}
		if (!_anim) { 
			_anim = GetComponentInChildren<Animator>();
		}
		if (_anim && !_anim.enabled) { 
			_anim.enabled = true;
		}

		if (!_skel) {
			_skel = GetComponentInChildren<SkeletalSprite>();
		}
		if (_skel) {
			_skel.transform.position = _transform.position;
		}
		if (!b_shadow) {
			b_shadow = (_transform.FindChild("b_shadow")) ? _transform.FindChild("b_shadow").GetComponent<SpriteRenderer>() : null;
		}
		if (b_shadow) {
			b_shadow.enabled = false;
		}

		// The ground limit is read from the camera's FollowTarget collision zone; it is left
		// unchanged when no camera transform is set.
		if (CameraAdaptable.cam_t) {
			level_collision = CameraAdaptable.cam_t.GetComponent<FollowTarget>().collisionZone;
		}
	}
	
	private SensorObject 		_sensor;
	private List<GameObject> 	already_hit;
	private GameObject 			thrower;
	public void Throw (GameObject _thrower, Vector2 _pos, Vector2 _dir = default(Vector2)) {
		if (_transform == null) {
			OnEnable ();
		}
		thrower = _thrower;
		// Reuses a child sensor named ProjectileDamageSensor or creates one. Either way it starts
		// inactive, and Update enables it on the first frame after the throw.
		if (_sensor == null) {
			_sensor = SensorObject.GetSensorByName(gameObject, "ProjectileDamageSensor");
			if (_sensor) {
				_sensor.gameObject.SetActive(false);
			}
		}
		if (_sensor == null) {
			GameObject _o = new GameObject("ProjectileSensor");
			_o.transform.parent = transform;
			_sensor = _o.AddComponent<SensorObject>();
			_sensor.sensorName = "ProjectileDamageSensor";
			_sensor.sensorContinuous = false;
			_o.SetActive(false);
		}
		if (_sensor && _sensor.sensorInfo == null) {
			_sensor.sensorInfo = new SensorInfo();
		}

		// grab any damage data you have to apply and do it with sensor.info
		_hweap = GetComponent<HeroWeapon>();
		if (_hweap) {
			_sensor.sensorName = "ProjectileDamageSensor";
			_sensor.sensorContinuous = false;
			_sensor.sensorInfo.Copy(_hweap.attackInfo.attackZone);

			// A positive size multiplier from the thrower's model scales the sensor; zero or a
			// negative value leaves the copied size.
			float scale_mult = thrower.GetComponent<SetupCharacter>().GetModel().GetFloat(_hweap.attackInfo.atttackType + ".attack_size_mult");
			if (scale_mult > 0) {
				_sensor.sensorInfo.ScaleSensorSize(scale_mult);
			}

			ActionThrow _thrw = _thrower.GetComponent<ActionThrow>();
			_sensor.sensorLayers = _thrw.sensorLayers;
			_sensor.sensorTags = _thrw.sensorTags;

			// Attaching the sensor to the skeleton's damage socket makes it follow the drawn,
			// arcing sprite instead of the ground-line root.
			_sensor.transform.parent = _skel.GetSocketBone("damage_socket").socket_t;
			_sensor.transform.localPosition = Vector3.zero;
			_sensor.transform.localRotation = Quaternion.identity;
			_sensor.transform.localScale = Vector3.one;
		}

		isFlying = true;
		// already_hit is emptied on each throw, so each target can take damage once per throw.
		if (already_hit == null) {
			already_hit = new List<GameObject>();
		} else {
			already_hit.Clear();
		}
		direction = new Vector3(_dir.x, _dir.y, 0.0f);
		// Tilts the object by the vertical direction: a direction of (1, 0.5) gives a rotation of
		// -25 degrees.
		_transform.rotation = Quaternion.Euler(0f, 0f, -50f * direction.y);
		_transform.localScale = Vector3.one;
		_transform.position = new Vector3(_pos.x, _pos.y, 0.0f);

		lifetime_timer = new TimeManager.Timer();
		// A lifetime of 0 means the default of 15 seconds.
		lifetime_timer.Reset(lifetime != 0f ? lifetime : 15f);

		SkeletalSprite _t_skel = _thrower.GetComponent<SetupCharacter>().GetSkeletal();
		if (_t_skel) {
			_skel.isMirror = _t_skel.isMirror;
		}
		_anim.SetTrigger("throw");
		// With a shadow, the root drops to the thrower's ground line and proj_offset keeps the
		// height. For example, a thrower skeleton at y 2, a throwerOffset of 1 and a _pos.y of 3
		// give off_y 1 and proj_offset 2, so the root sits at y 1 and the skeleton stays at y 3.
		if (b_shadow) {
			b_shadow.enabled = true;
			float off_y = _t_skel.transform.position.y - throwerOffset;
			proj_offset = _transform.position.y - off_y;

			_transform.position = new Vector3(_transform.position.x, off_y, _transform.position.z);
			_skel.transform.position = new Vector3(_transform.position.x, _transform.position.y + proj_offset, _transform.position.z);
		}

		cur_speed_x = speed;
		cur_speed_y = initialForceY;
	}
	
	public void Update () {
		// Recovery runs at the start of the frame after DoDestroy; it restores transforms and
		// weapon values before the object goes back to the pool.
		if (recoverProjectile) {
			recoverProjectile = false;
			_transform.localRotation = Quaternion.identity;
			_transform.localScale = Vector3.one;
			if (_skel) {
				_skel.isMirror = false;
				_skel.transform.position = _transform.position;
				_skel.transform.localRotation = Quaternion.identity;
			}

			if (_hweap) {
				_hweap.RestoreValues();
			}
			
			PoolManager.RecoverObject(gameObject);
		}
		
		if (!isFlying){ 
			return;
		}
		// When the lifetime runs out, recovery is only flagged, so the rest of this frame's
		// movement still runs.
		if (lifetime_timer.HasElapsed()) {
			isFlying = false;
			DoDestroy ();
		}
		_transform.position += cur_speed_x * TimeManager.game_dt * direction;
		float bone_rot = (_skel.isMirror ? rotSpeed : -rotSpeed);
		_skel.transform.rotation = _skel.transform.rotation * Quaternion.Euler(0f, 0f, bone_rot * TimeManager.game_dt);

		// The arc applies only when initialForceY is nonzero. For example, an initial speed of 5
		// with gravity 10 peaks after 0.5 seconds at a height of 1.25 and returns to zero at about
		// 1 second.
		if (initialForceY != 0f) {
			proj_offset += cur_speed_y * TimeManager.game_dt;
			cur_speed_y -= _proj_gravity * TimeManager.game_dt;

			_skel.transform.position = _transform.position + Vector3.up * proj_offset;
		}

		// The object counts as grounded when its arc height reaches zero or when the root rises
		// above level_collision.y plus half its height.
		float level_ground = level_collision.y + (level_collision.height / 2.0f);
		if ((proj_offset <= 0f && initialForceY != 0f) || _transform.position.y > level_ground) {
			// hit the ground
			DoImpact(false);
		}
		// check if I should destory the component when I hit something, with the sensor
		if (_sensor && _sensor.gameObject.activeSelf) {
			// Damage data is rebuilt each frame from the weapon and the thrower's model; any
			// object already hit during this throw is skipped.
			DamageData _ddata = new DamageData();
			_ddata.damage = _hweap.attackInfo.damageAmmount;
			_ddata.attackType   = _hweap.attackInfo.atttackType;
			_ddata.damageModel  = thrower.GetComponent<SetupCharacter>().GetModel();
			_ddata.damageOrigin = transform;
			List<GameObject> _active_objs = new List<GameObject>(_sensor.SenseNow());
			foreach (GameObject _obj in _active_objs) {
				DamageBox _dbox = _obj.GetComponentInChildren<DamageBox>();
				if (_dbox && !already_hit.Contains(_obj)) {
					_obj.GetComponent<DamageBox>().SetDamageData(_ddata);
					already_hit.Add(_obj);
				}
			}
			
			// the sensors will do the rest of the work, just need to know if it has to destroy
			if (destroyOnHit && _sensor.sensed_objects.Count > 0) {
				// With destroyOnHit set, any sensed object triggers an impact as a hit, which
				// suppresses the no-hit effect.
				DoImpact(true);
			}
		}
		else if (!_sensor.gameObject.activeSelf) {
			_sensor.gameObject.SetActive(true);
		}
	}
	
	public void 		projEvent 	(AnimationEvent _evnt) {
		DoImpact(false);
	}
	
	public void 		DoImpact	(bool on_something) {
		// Returns before any change while Throw has not yet set a sensor and a thrower.
		if (_sensor == null || thrower == null){
			return;
		}
		if (_anim) { 
			_anim.SetTrigger("impact"); 
		}
		if (b_shadow) { 
			b_shadow.enabled = false; 
		}
		isFlying = false;
		// Snapping the root and skeleton to the sensor places the impact where the drawn object
		// was.
		_transform.position = _sensor.transform.position;
		_skel.transform.position = _transform.position;

		// The no-hit effect is taken from the pool only for ground impacts, and only when a path
		// is set.
		if (!on_something && !string.IsNullOrEmpty(noHitFX)) {
			SpawnInfo _spwnInfo = new SpawnInfo();
			_spwnInfo.spawnPath = noHitFX;
			_spwnInfo.spawnLocally = false;
			_spwnInfo.spawnParent = null;
			
			GameObject fxobj = PoolManager.GetPoolFX(_spwnInfo);
			fxobj.transform.position = transform.position;
		}
	}
	
	public void 		destroyEvent(AnimationEvent _evnt) {
		DoDestroy();
	}
	
	private bool 		recoverProjectile = false;
	private Animator 	_anim;
	private SkeletalSprite _skel;
	private SpriteRenderer 	b_shadow;
	private TimeManager.Timer lifetime_timer;
	public void 		DoDestroy 	() {
		// Only flags recovery; the next Update carries it out.
		recoverProjectile = true;
	}
	
	private Rect 		level_collision;
	private HeroWeapon 	_hweap;
}

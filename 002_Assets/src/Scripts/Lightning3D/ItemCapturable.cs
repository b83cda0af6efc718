/*
 * Controls a pickup that spawns into a short grace period and can then be collected by the hero's
 * foot collider. OnEnable enters the grace state with the trigger off, and Update ends it once
 * mercyTimer elapses. After that, Update either moves the item toward a followed player or runs
 * the lifetime timer, which blinks and then pools the item. Touching the trigger starts Capture,
 * which notifies the hero, spawner and level manager. It then either restores the item at its
 * start position after regenerate_timer or waits for the capture animation and pools it.
 */
using UnityEngine;
using System.Collections;

public class ItemCapturable : MonoBehaviour {
	public string captureCallback = string.Empty;

	public float regenerate_timer;
	public bool destroy_on_checkpoint;
	private bool is_consolidate;

	public float mercy_time = 0.5f;
	private bool mercy_state;

	public SpawnInfo fxSpawnInfo;

	public float timeItemActive;
	private float currTimeItAct;
	private bool activeInfinite;
	private TimeManager.Timer mercyTimer;
	private TimeManager.Timer itActTimer;

	public float speed;
	private Vector3 initPos;
	private float initRadius;

	private bool followPlayer; // follow when player is near
	private GameObject player;

	private bool itemActive;

	private Animator 	_anim;
	private bool isBlinking;

	public AudioClip captureSound;

	private Collider2D _levelCollider;
	private SensorObject _sensor;

	/// <summary>
	/// Adds a Rigidbody2D with no gravity or rotation when none exists. Also adds a
	/// LimitLevelCollider child on layer 14, sized to the root bone's sprite.
	/// </summary>
	void Awake() {
		Rigidbody2D _rb = GetComponent<Rigidbody2D>();
		if(!_rb) {
			Rigidbody2D _newrb = gameObject.AddComponent<Rigidbody2D>();
			_newrb.mass = 1f;
			_newrb.gravityScale = 0f;
			_newrb.fixedAngle = true;
		}

		Collider2D _col = GetColliderByName("LimitLevelCollider");
		if (!_col) {
			GameObject _lvlcol = new GameObject();
			BoxCollider2D _boxcol = _lvlcol.AddComponent<BoxCollider2D>();
			_lvlcol.name = "LimitLevelCollider";
			_lvlcol.transform.position = transform.position;
			_lvlcol.transform.parent = transform;
			_lvlcol.layer = 14;
			Transform _headt = transform.Find ("bones/b_root");
			if(_headt) {
				Transform _spriteref = _headt.GetComponent<BoneTip>().spriteRef;
				if(_spriteref) {
					Bounds _colliderref = _spriteref.GetComponent<SpriteRenderer>().bounds;
					_boxcol.size = new Vector2(_colliderref.size.x,  _colliderref.size.y);
					// Shifts the box up by one full sprite height from its current centre.
					_boxcol.center = new Vector2(_boxcol.center.x, _boxcol.center.y + _colliderref.size.y);
				}
			}
		}
	}

	public void OnEnable()
	{
		GetComponent<GameElement>().enabled = false;
		_anim = GetComponent<Animator>();
		_anim.SetTrigger("idle");

		currTimeItAct = timeItemActive;
		// A lifetime of 0 means the item never times out.
		activeInfinite = timeItemActive==0? true: false;
		itActTimer = new TimeManager.Timer(false, timeItemActive);
		_sensor = GetComponent<SensorObject>();
		if(_sensor) {
			_sensor.enabled = true;
		}

		_levelCollider = GetColliderByName("LimitLevelCollider");
		if(_levelCollider) _levelCollider.enabled = true;

		followPlayer = false;
		player = null;

		mercy_state = true;
		// The pickup trigger stays off during the grace period so the item cannot be collected as
		// it spawns; Update turns it back on.
		collider2D.enabled = false;
		itemActive = false;
		mercyTimer = new TimeManager.Timer(false, mercy_time);

		GetComponent<GameElement>().enabled = true;
	}

	void Start()
	{
		initPos = transform.position;
	}

	void Update() {
		if(mercy_state && mercyTimer.HasElapsed()) {
			mercy_state = false;
			collider2D.enabled = true;
			itemActive = true;

			if(_levelCollider) _levelCollider.enabled = false;
			if(_sensor) _sensor.enabled = true;
		}

		if(mercy_state || !itemActive) {
			return;
		}

		if(followPlayer && player) {
			// Steps at most speed * game_dt per frame, e.g. speed 4 and game_dt 0.02 give 0.08
			// units.
			transform.position = Vector3.MoveTowards (transform.position, player.transform.position, TimeManager.game_dt*speed);
		}else if(!followPlayer && !activeInfinite) {
			if (itActTimer.HasElapsed ()) {
				isBlinking = false;
				// Is time to gone away
				DestroyItem();
			} else if (itActTimer.Remaining() < 2f && !isBlinking) {
				// Blink is triggered once when under 2 seconds remain; isBlinking stops it from
				// retriggering every frame.
				isBlinking = true;
				_anim.SetTrigger("blink");
			}
		}
	}

	/// <summary>
	/// Needs OnEnable to have run first, since itActTimer is created there; 0 again means no
	/// timeout.
	/// </summary>
	public void SetTimeItemActive(float _time) {
		currTimeItAct = _time;
		activeInfinite = _time==0? true: false;
		itActTimer.Reset(currTimeItAct);
	}

    IEnumerator Capture(GameObject _hero) {
        AudioManager.PlaySound(captureSound, false, "SFX");

		if(_hero) {
			_hero.SendMessage(captureCallback, gameObject, SendMessageOptions.DontRequireReceiver);
			fxSpawnInfo.spawnParent = _hero.transform;
			FX.SpawnNewFX(fxSpawnInfo);
		}

		GameObject _spawn_o = GetComponent<ModelInfo>().GetGameObject("spawner_creator");
		if(_spawn_o) {
			_spawn_o.GetComponent<Spawner>().SpawnDead(gameObject);
		}


		LevelManager.ItemPicked(gameObject);
		ConsumeItem();

		if(regenerate_timer>0) {
			yield return new WaitForSeconds(regenerate_timer);
			RestoreItem(true);
		}else{
			// Waits one frame after the captured trigger, reads the next state once, then the
			// current state each frame, until normalizedTime reaches 1.
			yield return null;
			AnimatorStateInfo state = _anim.GetNextAnimatorStateInfo(0);
			while(state.normalizedTime <1f) {
				yield return null;
				state = _anim.GetCurrentAnimatorStateInfo(0);	
			}
			DestroyItem();
		}
	}

	void DestroyItem() {
		collider2D.enabled = false;
		itemActive = false;
		PoolManager.RecoverObject(gameObject);
	}

	void ConsumeItem() {
		collider2D.enabled = false;
		itemActive = false;
		_anim.SetTrigger("captured");
	}

	/// <summary>
	/// With false nothing happens. With true it resets position, animation, follow state and both
	/// timers, and re-enters the grace period.
	/// </summary>
	void RestoreItem(bool complete_restore) {
		if(complete_restore) {
			Collider2D _c = GetColliderByName("LimitLevelCollider");
			if(_c) _c.enabled = true;
			transform.position = initPos;
			_anim.SetTrigger("idle");			
			followPlayer = false;
			player = null;

			mercy_state = true;
			mercyTimer = new TimeManager.Timer (false,mercy_time);
			itActTimer.Reset(currTimeItAct);
			isBlinking = false;
		}
	}

	void RestartItem() {
		RestoreItem(true);
	}
	void ResumeItem() {
		RestoreItem(false);
	}

	void ConsolidateItem() {
	}

	/// <summary>
	/// Only a FootCollider starts following, and the sensor component is disabled while following.
	/// </summary>
	void FollowEnabled(GameObject _go) {
		if(_go.name == "FootCollider") {

			if(_sensor) {
				_sensor.enabled = false;
			}

			followPlayer = true;
			player = _go.transform.gameObject;
		}
	}

	void OnTriggerEnter2D(Collider2D other) {
		if(other.name == "FootCollider") {
			followPlayer = false;
			// The hero is taken as the foot collider's great-grandparent.
			StartCoroutine(Capture(other.transform.parent.parent.parent.gameObject));
		}
	}

	public Collider2D GetColliderByName(string _colliderName)
	{
		Transform _ct = transform.Find (_colliderName);
		if(_ct) return _ct.GetComponent<Collider2D>();
		
		return null;
	}
}

/*
 * Runs melee attacks. A request, from code or an animation event, is stored and then started on
 * the next Update as a coroutine. The coroutine configures one shared sensor from the chosen
 * AttackParameters and attaches it to a skeleton socket. Each frame, until the duration ends or a
 * cancel arrives, it hands a DamageData to every DamageBox the sensor reports. Attack parameters
 * come either from the held weapon or from attackList, which is indexed by attack type at awake.
 * The component also answers animation events that put weapon sprites on sockets, and it forwards
 * fatality and animator layer requests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ActionAttack : ActionGeneric {

	public List<AttackParameters> attackList;
	/// <summary>
	/// Filled from attackList in DoAwake and keyed by atttackType; a later entry with the same type
	/// replaces an earlier one.
	/// </summary>
	private Dictionary<string, AttackParameters> attacks_dict = new Dictionary<string, AttackParameters>();
	private Dictionary<string, AttackParameters> orig_attacks_dict;
	private TimeManager.Timer impact_timer;

	public LayerMask sensorLayers = -1;
	public string[] sensorTags = new string[] { };

	/// <summary>
	/// One sensor reused by every attack. It is found by name among existing sensors or created
	/// once as a child, and it is re-parented to the attack socket on each attack.
	/// </summary>
	private SensorObject _sensor_cache;

	/// <summary>
	/// Objects already damaged in the current attack, paired by index with their hit times in
	/// already_hit_time. Both lists are cleared at the start of each DoAttack and are shared by all
	/// running attacks.
	/// </summary>
	private List<GameObject> already_hit;
	private List<float> already_hit_time;

	private bool attackInfinite = false;
	/// <summary>
	/// Set by RequestAttack and consumed in Update, so several requests within one frame start a
	/// single attack with the last requested type.
	/// </summary>
	private bool has_requested_attack;
	private string requested_attack_type;
	private bool cancel_requested;

	public override void DoAwake() {
		base.DoAwake();

		if (_sensor_cache == null) {
			InitSensorAttack();
		}
		// setup the attacks dictionary
		foreach (AttackParameters _a in attackList) {
			attacks_dict[_a.atttackType] = _a;
		}
		orig_attacks_dict = attacks_dict;
	}

	public override void DoDisable()
	{
		attacks_dict = orig_attacks_dict;
	}

	/// <summary>
	/// Looks first for an existing sensor named ActionAttackSensor on this object and creates a
	/// non-continuous child sensor only when none is found. It also makes sure sensorInfo exists,
	/// because DoAttack copies the attack zone into it.
	/// </summary>
	private void InitSensorAttack() {
		// get the shared sensor
		if (_sensor_cache == null) {
			_sensor_cache = SensorObject.GetSensorByName(gameObject, "ActionAttackSensor");
		}
		
		if (_sensor_cache == null) {
			GameObject _go = new GameObject("AttackSensor");
			_go.transform.parent = transform;
			_sensor_cache = _go.AddComponent<SensorObject>();
			_sensor_cache.sensorName = "ActionAttackSensor";
			_sensor_cache.sensorContinuous = false;

			_go.SetActive(true);
		}
		
		if (_sensor_cache && _sensor_cache.sensorInfo == null) {
			_sensor_cache.sensorInfo = new SensorInfo();
		}
	}

	void Update() {

		if (has_requested_attack) {
			StartCoroutine(DoAttack());
			has_requested_attack = false;
		}
	}

	/// <summary>
	/// Animation event hook; the event's string parameter is the attack type key.
	/// </summary>
	private void attackEvent(AnimationEvent evnt_data)
	{
		RequestAttack(evnt_data.stringParameter);
	}

	public void RequestAttack(string attack_type) {
		has_requested_attack = true;
		requested_attack_type = attack_type;
	}

	/// <summary>
	/// Ends a running attack only at its next loop check, after which the flag is cleared. If no
	/// attack is running, the flag stays set and the next attack stops after its first pass.
	/// </summary>
	public void CancelAttack() {
		cancel_requested = true;
	}

	IEnumerator DoAttack() {

		if (already_hit == null) {
			already_hit = new List<GameObject>();
			already_hit_time = new List<float>();
		} else {
			already_hit.Clear();
			already_hit_time.Clear();
		}

		GameObject _weapon = _model.GetGameObject("weapon");

		SkeletalSprite.SocketInfo _skb_info = null;
		AttackParameters _attack_parameters;

		// With a held weapon and no special attack, the weapon's own attackInfo is used and
		// requested_attack_type is ignored. The socket is taken from the weapon's skeleton,
		// falling back to the character skeleton when it is not found there.
		if (_weapon && !_handler.QueryAction("IsSpecialAttack")) {
			_weapon.GetComponent<HeroWeapon>().UseWeapon();

			_attack_parameters = _weapon.GetComponent<HeroWeapon>().attackInfo;

			if (_weapon.GetComponent<SkeletalSprite>()) {
				_skb_info = _weapon.GetComponent<SkeletalSprite>().GetSocketBone(_attack_parameters.attackSocket);
			}

			if (_skb_info == null || string.IsNullOrEmpty(_skb_info.socket_name)) {
				if (_skel) {
					_skb_info = _skel.GetSocketBone(_attack_parameters.attackSocket);
				}
			}
		} else {
			// The requested type must exist in attackList, because the dictionary indexer throws
			// for an unknown key.
			_attack_parameters = attacks_dict[requested_attack_type];
			if (_skel) {
				_skb_info = _skel.GetSocketBone(_attack_parameters.attackSocket);
			}
		}

		// An empty socket info keeps the code below from dereferencing null when no socket bone is
		// found.
		if (_skb_info == null) {
			_skb_info = new SkeletalSprite.SocketInfo();
		}

		// play some sounds
		if (_attack_parameters.fxSoundsList != null && _attack_parameters.fxSoundsList.Count > 0) {
			int _sndid = Random.Range(0, _attack_parameters.fxSoundsList.Count);
			AudioManager.PlaySound(_attack_parameters.fxSoundsList[_sndid]);
		}
		// spawn the character weak fx
		if (! string.IsNullOrEmpty(_attack_parameters.fxSpawnInfo.spawnPath)) {
			_attack_parameters.fxSpawnInfo.spawnParent = transform;
			PoolManager.GetPoolFX(_attack_parameters.fxSpawnInfo);
		}

		// process the rumble data
		if (_attack_parameters.attackRumble != null && _attack_parameters.attackRumble.rumble_duration > 0f
			&& _model.GetFlag("isPlayer")
		) {
			CameraAdaptable.RumbleCamera(_attack_parameters.attackRumble);
		}

		// setup the sensor
		if (_sensor_cache == null) {
			InitSensorAttack();
		}
		_sensor_cache.sensorName = "ActionAttackSensor";
		_sensor_cache.sensorContinuous = false;
		_sensor_cache.sensorInfo.Copy(_attack_parameters.attackZone);
		// Per-type size modifier read from the model; only positive values are passed to
		// ScaleSensorSize, and zero or negative leaves the zone at its configured size.
		float attack_mult = _model.GetFloat(_attack_parameters.atttackType + ".attack_size_mult");
		if (attack_mult > 0) {
			_sensor_cache.sensorInfo.ScaleSensorSize(attack_mult);
		}
		_sensor_cache.sensorLayers = sensorLayers;
		_sensor_cache.sensorTags = sensorTags;

		// The sensor follows the socket bone with an identity local transform, so the attack zone
		// is placed relative to that bone.
		_sensor_cache.transform.parent = _skb_info.socket_t;
		_sensor_cache.transform.localPosition = Vector3.zero;
		_sensor_cache.transform.localRotation = Quaternion.identity;
		_sensor_cache.transform.localScale = Vector3.one;


		TimeManager.Timer _atk_timer = new TimeManager.Timer(false, -1f);
		// A negative attackDuration marks the attack as endless, and the loop then runs until
		// CancelAttack.
		attackInfinite = _attack_parameters.attackDuration < 0;
		_atk_timer.Reset(_attack_parameters.attackDuration);
		DamageData _dmg_data = new DamageData();
		_dmg_data.damage = _attack_parameters.damageAmmount;
		_dmg_data.attackType = _attack_parameters.atttackType;
		_dmg_data.damageModel = _model;
		_dmg_data.damageOrigin = transform;

		do {

			// With a positive attackFrequency, entries older than that many seconds are dropped so
			// the object can be hit again. For example, with frequency 0.5 and a hit at game time
			// 10.0, the object can be hit again after 10.5. Otherwise each object is hit at most
			// once per attack.
			if (_attack_parameters.attackFrequency > 0f) {
				for(int i = already_hit.Count - 1; i >= 0; i--) {
					if (TimeManager.game_time - already_hit_time[i] > _attack_parameters.attackFrequency) {
						already_hit.RemoveAt(i);
						already_hit_time.RemoveAt(i);
					}
				}
			}
	
			List<GameObject> _sense_result = new List<GameObject>( _sensor_cache.SenseNow() );

			if (_attack_parameters.attackOnlyFirstHit) {
				// Orders targets by horizontal distance to this object, nearest first; at
				// distances 3 and 1, the target at 1 comes first.
				_sense_result.Sort(
					delegate(GameObject _a, GameObject _b) {

						float _dist_a = Mathf.Abs(_a.transform.position.x - transform.position.x);
						float _dist_b = Mathf.Abs(_b.transform.position.x - transform.position.x);

						return (_dist_b - _dist_a) == 0f ? 0 : (_dist_b - _dist_a) < 0f ? 1 : -1;
					}
				);
			}
			bool _broke_armor = false;

			for (int _i = 0; _i < _sense_result.Count; _i++) {
				GameObject _go = _sense_result[_i];

				// The DamageBox may sit on the sensed object itself or on any child of its parent.
				DamageBox _db = _go.GetComponent<DamageBox>();
				if (! _db) {
					Transform _p = _sense_result[_i].transform.parent;
					if (_p) {
						_db = _p.GetComponentInChildren<DamageBox>();
					}
				}

				// Each object takes at most one hit per pass and none again until its entry
				// expires.
				if (_db && ! already_hit.Contains(_go)) {
					if (! _db.SetDamageData(_dmg_data)) {
						_broke_armor = true;
					}
					already_hit.Add(_go);
					already_hit_time.Add(TimeManager.game_time);
				}

				// In first-hit mode only the nearest sensed object is tried, even if it has no
				// DamageBox.
				if (_attack_parameters.attackOnlyFirstHit) {
					break;
				}
			}

			// True whenever the sensor reported anything, whether or not damage was applied.
			_model.SetFlag("last_attack_hit", _sense_result.Count > 0);

			// Yields one frame between sensor passes while the attack is still running.
			if (! _atk_timer.HasElapsed() && ! cancel_requested) {
				yield return null;
			}

		} while ((! _atk_timer.HasElapsed() || attackInfinite) && ! cancel_requested);
			// Clears the cancel flag so the next attack is not stopped by this one's cancel.
			_atk_timer.Reset(-1f);
			cancel_requested = false;
	}

	/// <summary>
	/// Looks up the parameters for the type, which must exist in attacks_dict, and assigns duration
	/// to their attackDuration; DoAttack treats a negative value as endless.
	/// </summary>
	public void SetAttackDuration(string requested_attack_type, float duration) {
		AttackParameters _attack_parameters = attacks_dict[requested_attack_type];
		_attack_parameters.attackDuration = duration;
	}

	/// <summary>
	/// The event string is split on ':' into a socket name and a new object name. For example,
	/// "hand:knife" creates an object named knife with a SpriteRenderer under the hand socket bone,
	/// at zero local offset. Both parts are required.
	/// </summary>
	private void weaponEvent(AnimationEvent evnt_data)
	{
		string[] _weapon_data = evnt_data.stringParameter.Split(new string[] { ":" }, System.StringSplitOptions.RemoveEmptyEntries);
		string _weapon_socket = _weapon_data[0];
		string _weapon_name = _weapon_data[1];

		Transform _weapon_bone_t = _skel.GetSocketBone(_weapon_socket).socket_t;

		GameObject _new_weapon = new GameObject(_weapon_name);
		_new_weapon.AddComponent<SpriteRenderer>();
		_new_weapon.transform.position = _weapon_bone_t.position;
		_new_weapon.transform.parent = _weapon_bone_t;	
		_new_weapon.transform.localPosition = Vector3.zero;
		_new_weapon.transform.localRotation = Quaternion.identity;
		_new_weapon.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Sets the animator float and the doing_fatality flag, triggers the go_fatality transition,
	/// and reports the matching display name; the index must be 0 to 5 for the name lookup.
	/// </summary>
	public void DoFatality(int _sel_fatality) {
		_anim.SetFloat("fatality_kill", (float) _sel_fatality);
		_model.SetFlag("doing_fatality", true);
		_handler.TriggerTransition("go_fatality");

		string _fatality_text = new string[] { "None", "Heart Attack", "Zombie Pruning", "Heads Up", "Gonzo Time", "Stamp Finisher" }[_sel_fatality];
		LevelManager.DoneFatality(_fatality_text);
	}

	public void SetWeaponLayer(int _layer, float _weight) {
		_anim.SetLayerWeight(_layer, _weight);
	}

}

/*
 * Throws a projectile when an animation event asks, storing the request and handling it in the
 * next Update. A held weapon of throw type is used if present. Otherwise a default projectile
 * weapon is thrown; it is spawned from the pool at awake and kept as a child. For the player, each
 * default throw lowers fish_count, which FishCaptured raises.
 */
using UnityEngine;

public class ActionThrow : ActionGeneric {

	public string throw_socket;

	public string defaultProjectileWeapon;
	public string defaultProjectileWeaponConfig;
	private GameObject default_weapon;

	public LayerMask sensorLayers = -1;
	public string[] sensorTags = new string[] { };

	private bool is_player;

	private bool has_requested_attack;
	

	public override void DoAwake() {
		base.DoAwake();

		is_player = _model.GetFlag("isPlayer");

		// The default weapon is created only when a spawn path is set; its config, if any, is
		// passed both to the spawn and to the HeroWeapon.
		if (! string.IsNullOrEmpty(defaultProjectileWeapon)) {
			SpawnInfo _si = new SpawnInfo();
			_si.spawnPath = defaultProjectileWeapon;
			if (! string.IsNullOrEmpty(defaultProjectileWeaponConfig)) {
				_si.spawnConfigs = new System.Collections.Generic.List<string>();
				_si.spawnConfigs.Add(defaultProjectileWeaponConfig);
			}
			_si.spawnParent = null;
			default_weapon = PoolManager.GetPoolFX(_si);

			if (default_weapon) {
				default_weapon.GetComponent<HeroWeapon>().weaponConfig = defaultProjectileWeaponConfig;
				default_weapon.transform.parent = transform;
				// Parked far from the character while it waits to be thrown.
				default_weapon.transform.localPosition = 99999.9f * Vector3.one;
				default_weapon.transform.localRotation = Quaternion.identity;
				default_weapon.transform.localScale = Vector3.one;
				default_weapon.SetActive(true);
			}
		}
	}

	void Update() {
		if (has_requested_attack) {
			has_requested_attack = false;
			DoThrow();
		}
	}

	private void throwEvent(AnimationEvent evntData)
	{
		has_requested_attack = true;
	}

	private void DoThrow() {

		GameObject _weapon = _model.GetGameObject("weapon");
		HeroWeapon _hw = (_weapon) ? _weapon.GetComponent<HeroWeapon>() : null;

		if (_hw && _hw.weaponType == WeaponType.Throw) {
			// we have a valid weapon
			_hw.ThrowWeapon(_model);
		} else if (default_weapon) {
			// use the default weapon

			_hw = default_weapon.GetComponent<HeroWeapon>();

			// fish_count never drops below zero, yet the throw still happens at zero.
			if (is_player) {
				int _amount = (int) _model.GetFloat("fish_count");

				if (_amount > 0) {
					_amount--;
					_model.SetFloat("fish_count", _amount);
				}
			}

			_hw.ThrowWeapon(_model);
		}
	}

	public void FishCaptured(GameObject _go) {
		int _amount = (int) _model.GetFloat("fish_count");
		// Adds the caught object's numberOfFishes to the count; the object must carry a ModelInfo.
		_amount += _go.GetComponent<ModelInfo>().GetInt("numberOfFishes");
		_model.SetFloat("fish_count", _amount);
	}
}

using UnityEngine;

// A weapon object: held in the owner's "weapon" socket and set as the owner's model "weapon" while equipped,
// or used as the template of the projectiles it throws.
public class HeroWeapon : MonoBehaviour {

	public AttackParameters attackInfo;
	public WeaponType weaponType;
	public string weaponConfig;		// config it was spawned with: its thrown copies get it too
	public int weaponUses;			// attacks before it breaks, 0 = never breaks

	private ModelInfo owner_model;
	private int uses_left;

	private AttackParameters orig_attackInfo;
	private WeaponType orig_weaponType;
	private int orig_weaponUses;

	void Awake() {
		orig_attackInfo = CopyAttack(attackInfo);
		orig_weaponType = weaponType;
		orig_weaponUses = weaponUses;
	}

	public void EquipWeapon(ModelInfo _owner, string _config) {
		GameObject prev_weapon = _owner.GetGameObject("weapon");
		if(prev_weapon && prev_weapon != gameObject) {
			prev_weapon.GetComponent<HeroWeapon>().UnequipWeapon();
		}
		owner_model = _owner;
		weaponConfig = _config;
		uses_left = weaponUses;
		_owner.SetGameObject("weapon", gameObject);
		SetOwnerWeaponType((float)weaponType);
		if(_owner.GetFlag("isPlayer")) {
			LevelManager.WeaponPicked(weaponType.ToString());
		}
	}

	public void UnequipWeapon() {
		if(owner_model) {
			if(owner_model.GetGameObject("weapon") == gameObject) { owner_model.SetGameObject("weapon", null); }
			if(owner_model.GetGameObject("weapon_inventory") == gameObject) { owner_model.SetGameObject("weapon_inventory", null); }
			SetOwnerWeaponType(0f);
			owner_model = null;
		}
		PoolManager.RecoverObject(gameObject);
	}

	// the owner's animator picks its attack machine by weapon type (StateIADash: -1 machine attack, 0 normal)
	void SetOwnerWeaponType(float _type) {
		SetupCharacter owner_char = owner_model.GetComponent<SetupCharacter>();
		if(owner_char && owner_char.GetAnimator()) {
			owner_char.GetAnimator().SetFloat("weapon_type", _type);
		}
	}

	public void UseWeapon() {
		uses_left--;
	}

	public void CheckWeaponState() {
		if(weaponUses > 0 && uses_left <= 0) {
			UnequipWeapon();
		}
	}

	// throws copies of this weapon from the owner's throw socket, toward where the owner faces;
	// "<name>.num_proj" copies spread over "<name>.arc" degrees when the owner's model asks for them (StateCenturion)
	public void ThrowWeapon(ModelInfo _owner) {
		SetupCharacter owner_char = _owner.GetComponent<SetupCharacter>();
		SkeletalSprite owner_skel = owner_char ? owner_char.GetSkeletal() : null;
		ActionThrow owner_throw = _owner.GetComponent<ActionThrow>();

		Vector2 pos = _owner.transform.position;
		SkeletalSprite.SocketInfo sock = (owner_skel && owner_throw) ? owner_skel.GetSocketBone(owner_throw.throw_socket) : null;
		if(sock != null) {
			pos = sock.socket_t.position;
		}
		float side = (owner_skel && owner_skel.isMirror) ? -1f : 1f;

		int num_proj = Mathf.Max(1, _owner.GetInt(name + ".num_proj"));
		float arc = _owner.GetFloat(name + ".arc");
		for(int i = 0; i < num_proj; i++) {
			float angle = num_proj > 1 ? Mathf.Deg2Rad * arc * ((float)i / (num_proj - 1) - 0.5f) : 0f;
			GameObject proj = PoolManager.GetPoolFX(new SpawnInfo(string.IsNullOrEmpty(weaponConfig) ? name : name + "|" + weaponConfig, null));
			if(proj) {
				proj.GetComponent<Projectile>().Throw(_owner.gameObject, pos, new Vector2(side * Mathf.Cos(angle), Mathf.Sin(angle)));
			}
		}

		if(owner_model == _owner) {
			UseWeapon();
			CheckWeaponState();
		}
	}

	// back to the prefab's values once a thrown copy is recovered (spawn configs may have changed them)
	public void RestoreValues() {
		attackInfo = CopyAttack(orig_attackInfo);
		weaponType = orig_weaponType;
		weaponUses = orig_weaponUses;
		uses_left = weaponUses;
	}

	// the attack with a zone, fx spawn and rumble of its own
	static AttackParameters CopyAttack(AttackParameters _src) {
		AttackParameters copy = new AttackParameters();
		copy.atttackType = _src.atttackType;
		copy.attackSocket = _src.attackSocket;
		copy.fxSoundsList = _src.fxSoundsList;
		copy.fxSpawnInfo.spawnPath = _src.fxSpawnInfo.spawnPath;
		copy.fxSpawnInfo.spawnConfigs = _src.fxSpawnInfo.spawnConfigs;
		copy.fxSpawnInfo.spawnLocation = _src.fxSpawnInfo.spawnLocation;
		copy.fxSpawnInfo.spawnLocally = _src.fxSpawnInfo.spawnLocally;
		copy.fxSpawnInfo.spawnSocket = _src.fxSpawnInfo.spawnSocket;
		if(_src.attackRumble != null) {
			copy.attackRumble = new FollowTarget.RumbleData();
			copy.attackRumble.rumble_duration = _src.attackRumble.rumble_duration;
			copy.attackRumble.rumble_freq = _src.attackRumble.rumble_freq;
			copy.attackRumble.rumble_x = _src.attackRumble.rumble_x;
			copy.attackRumble.rumble_y = _src.attackRumble.rumble_y;
			copy.attackRumble.rumble_rot = _src.attackRumble.rumble_rot;
		}
		copy.attackZone.Copy(_src.attackZone);
		copy.attackDuration = _src.attackDuration;
		copy.damageAmmount = _src.damageAmmount;
		copy.attackFrequency = _src.attackFrequency;
		copy.attackOnlyFirstHit = _src.attackOnlyFirstHit;
		return copy;
	}
}

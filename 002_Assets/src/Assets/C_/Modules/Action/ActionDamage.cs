/*
 * Turns incoming DamageData into health loss and reactions. DamageData carries the attacker's
 * damage, attack type, model and origin, while DamageFilter describes how this character reacts to
 * one attack type. ActionDamage indexes its filters by attack type and restores its editable
 * settings from snapshots when disabled. ApplyDamage rejects hits on a dead, unhittable or
 * invincible character, and front hits when only back damage counts. It then builds a multiplier
 * from the filter and both models' modifiers, subtracts health through the overridable
 * ApplyModelHealth, plays effects and triggers either the death or the hit transition.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class DamageData {
    public float damage;
    public string attackType;
    [HideInInspector] public ModelInfo damageModel;
    [HideInInspector] public Transform damageOrigin;
};

[System.Serializable]
public class DamageFilter {
    public string attackType;
    public float damageMultiplier = 1f;
    public SpawnInfo fxSpawnInfo;
    public List<AudioClip> fxSoundsList = new List<AudioClip>();
    public float deadType;
    public float stunProb = 0f;

    public DamageFilter() { }
    /// <summary>
    /// Copies field by field; the sound list is the same List object as the source's, not a
    /// duplicate.
    /// </summary>
    public DamageFilter(DamageFilter _copy) {
        attackType = _copy.attackType;
        damageMultiplier = _copy.damageMultiplier;
        fxSpawnInfo = _copy.fxSpawnInfo;
        fxSoundsList = _copy.fxSoundsList;
        deadType = _copy.deadType;;
        stunProb = _copy.stunProb;;
    }
};

public class ActionDamage : ActionGeneric {

    public bool onlyBackDamage = false;
    private bool orig_onlyBackDamage = false;
    public bool changeOrientationOnHit = false;
    private bool orig_changeOrientationOnHit = false;

    [SerializeField]
    public List<DamageFilter> damageFilterList = new List<DamageFilter>();
    public List<AudioClip> dismembermentSoundsList;

    private ActionMove _actMove;
    public DamageFilter genericDamageFilter;
    private DamageFilter orig_genericDamageFilter;
    /// <summary>
    /// Maps attack type to filter, built from damageFilterList. A repeated attack type keeps its
    /// last entry, and types not listed fall back to genericDamageFilter.
    /// </summary>
    protected Dictionary<string, DamageFilter> filters_dict;
    private Dictionary<string, DamageFilter> orig_filters_dict;

    public FollowTarget.RumbleData hardDamageRumble;
    public FollowTarget.RumbleData softDamageRumble;

    public override void DoAwake() {
        base.DoAwake();

        // check for null, preserving the previous load
        if (damageFilterList == null) {
            damageFilterList = new List<DamageFilter>();
        }
        // Reuses an existing dictionary, so a repeated DoAwake, which ApplyDamage can trigger,
        // refills it rather than allocating a new one.
        if (filters_dict == null) {
            filters_dict = new Dictionary<string, DamageFilter>(damageFilterList.Count);
        }
        filters_dict.Clear();
        foreach (DamageFilter f in damageFilterList) {
            filters_dict[f.attackType] = f;
        }
        _actMove = GetComponent<ActionMove>();
        orig_onlyBackDamage = onlyBackDamage;
        orig_changeOrientationOnHit = changeOrientationOnHit;
        // Snapshots of the serialized settings, copied filter by filter, which DoDisable restores.
        orig_genericDamageFilter = new DamageFilter(genericDamageFilter);
        orig_filters_dict = new Dictionary<string, DamageFilter>();
        foreach( KeyValuePair<string, DamageFilter> kvp in filters_dict ) {
            orig_filters_dict[kvp.Key] = new DamageFilter(kvp.Value);
        }
    }

    /// <summary>
    /// Unity enables the component after Awake, so the dictionary is rebuilt from damageFilterList
    /// on every enable and picks up list edits.
    /// </summary>
    public override void DoEnable()
    {
        filters_dict.Clear();
        foreach (DamageFilter f in damageFilterList) {
            filters_dict[f.attackType] = f;
        }
    }

    /// <summary>
    /// Restores the settings captured in DoAwake; the generic filter is a fresh copy each time, so
    /// later edits do not touch the snapshot.
    /// </summary>
    public override void DoDisable() {
        onlyBackDamage = orig_onlyBackDamage;
        changeOrientationOnHit = orig_changeOrientationOnHit;
        genericDamageFilter = new DamageFilter(orig_genericDamageFilter);
        filters_dict = new Dictionary<string, DamageFilter>(orig_filters_dict);
    }

    /// <summary>
    /// Returns false when the hit is ignored and true once damage and reactions are applied;
    /// damageOrigin and attackType must be set.
    /// </summary>
    public virtual bool ApplyDamage(DamageData _damageData) {

        if (_model.GetFloat("health") <= 0f) { 
            return false;
        }

        // if we can not be hit or we are in the invencible state we can not be hurt
        if ((_handler && _handler.QueryAction("CanNotBeHit"))
            || (_model && _model.GetFlag("is_invencible"))
        ) {
            return false;
        }

        // check for back damage condition
        bool _back_damage = (_damageData.damageOrigin.position.x > transform.position.x && _skel.isMirror)
            || (_damageData.damageOrigin.position.x < transform.position.x && !_skel.isMirror);
        if (! _back_damage && onlyBackDamage) {
            return false;
        }

        // if enabled, set as mirrored on back damage
        if (changeOrientationOnHit 
            && _back_damage
            && ! LevelManager.IsDoingFatality()
        ) {
            _skel.isMirror = ! _skel.isMirror;
        }

        // Builds the filter dictionary on demand if a hit arrives before DoAwake has run.
        if (filters_dict == null) {
            DoAwake();
        } 
        DamageFilter _filter;
        filters_dict.TryGetValue(_damageData.attackType, out _filter);
		if (_filter == null) {
			_filter = genericDamageFilter;
		}

        // static base apply of damage multiplier
        float _current_damage_mult = _filter.damageMultiplier;

        // additive mult to take the shield away
        float _add_mult;
        // Shield factors are 1 minus the model's shield value, floored at 0.001, so damage is
        // reduced but never zeroed; shield 0.4 gives 0.6 and shield 1.5 gives 0.001.
        if (_damageData.attackType.Contains("proj_")) {
            _add_mult = Mathf.Max(0.001f, 1f - _model.GetFloat("throw.shield_mult"));
            if (_add_mult > 0) {
                _current_damage_mult *= _add_mult;
            }
        }
        if (_damageData.attackType == "fire_pyre") {
            _add_mult = Mathf.Max(0.001f, 1f - _model.GetFloat("fire_pyre.shield_mult"));
            if (_add_mult > 0) {
                _current_damage_mult *= _add_mult;
            }
        }
        // The boss shield applies when the attacker is tagged Boss.
        if (_damageData.damageModel 
            && _damageData.damageModel.gameObject.CompareTag("Boss")
        ) {
            _add_mult = Mathf.Max(0.001f, 1f - _model.GetFloat("boss.shield_mult"));
            if (_add_mult > 0) {
                _current_damage_mult *= _add_mult;
            }
        }

        // multiplicative part based on the hitmult of the actor
        if (_damageData.damageModel) {
            float _mult = _damageData.damageModel.GetFloat("hit_multiplier");
            if (_mult > 0f) {
                _current_damage_mult *= _mult;
            }

            if (_damageData.attackType == "proj_fish") {
                _mult = _damageData.damageModel.GetFloat("fish.damage_mult");
                if (_mult > 0f) {
                    _current_damage_mult *= _mult;
                }
            } else if (_damageData.attackType.StartsWith("special_")) {
                _mult = _damageData.damageModel.GetFloat(_damageData.attackType + ".damage_mult");
                if (_mult > 0f) {
                    _current_damage_mult *= _mult;
                }
            } else {
                _mult = _damageData.damageModel.GetFloat("power.damage_mult");
                if (_mult > 0f) {
                    _current_damage_mult *= _mult;
                }
            }

            if (_damageData.damageModel.GetGameObject("weapon") != null) {
                _mult = _damageData.damageModel.GetFloat("weapon.damage_mult");
                if (_mult > 0f) {
                    _current_damage_mult *= 1f + _mult;
                }
            }

            if (gameObject.CompareTag("Boss")) {
                _mult = _damageData.damageModel.GetFloat("boss.damage_mult");
                if (_mult > 0f) {
                    _current_damage_mult *= 1f + _mult;
                }   
            }
        }

        // we didnt need to do anything
        if (_current_damage_mult <= 0f) {
            return false;
        }

        // we can apply the damage
        float _updated_damage_ammount = _damageData.damage * _current_damage_mult;

        // Goes through the overridable ApplyModelHealth, so subclasses such as
        // ActionDamageCenturion can divert the damage.
        ApplyModelHealth(_damageData.damage * _current_damage_mult);

        // play some sounds
        if (_filter.fxSoundsList != null && _filter.fxSoundsList.Count > 0) {
            int _sndid = UnityEngine.Random.Range(0, _filter.fxSoundsList.Count);
            AudioManager.PlaySound(_filter.fxSoundsList[_sndid]);
        }
        // spawn the character weak fx
        if (! string.IsNullOrEmpty(_filter.fxSpawnInfo.spawnPath)) {
            _filter.fxSpawnInfo.spawnParent = _skel.transform;
            PoolManager.GetPoolFX(_filter.fxSpawnInfo);
        }

        // reset the attack trigger if the mob has been hurted
        if (_anim.GetBool("attack")) {
            _anim.ResetTrigger("attack");
        }
        if (_actMove) {
            _actMove.ForceStopMovement();
        }

        // reset the counter on hit
        if (_model.GetInt("open_attack") >= 0) {
            _model.SetInt("open_attack", -1);
        }

        // trigger to die or hit
        if (_model.GetFloat("health") <= 0f) {
            // A negative deadType picks 0 to 3 at random; dismemberment sounds play only for
            // random picks of 1 to 3.
            int _dead_type = (int) (_filter.deadType < 0f ? UnityEngine.Random.Range(0, 4) : _filter.deadType);

            // play the dismemberment sounds
            if (_filter.deadType < 0f 
                && dismembermentSoundsList != null && dismembermentSoundsList.Count > 0
                && _dead_type > 0 && _dead_type < 4
            ) {
                int _sndid = UnityEngine.Random.Range(0, dismembermentSoundsList.Count);
                AudioManager.PlaySound(dismembermentSoundsList[_sndid]);
            }

            // select the animation on the dead
            _anim.SetFloat("deadType", (float) _dead_type);

            // trigger die animation
            if (_handler) {
                // A dying player first uses the one-time character switch and clears
                // canSwitchChar; without it, the die transition runs. All of the player's
                // transitions are then disabled.
                if (_model.GetFlag("isPlayer") && LevelManager.canSwitchChar) {
                    LevelManager.canSwitchChar = false;
                    LevelManager.SwitchCharacter();
                } else {
                    _handler.TriggerTransition("die");
                }
                if (_model.GetFlag("isPlayer")) {
                    _handler.DisableAllTransitions();
                }
                // if boss, make the player invencible
                if (gameObject.CompareTag("Boss")) {
                    LevelManager.PlayerInvencible(true);
                }
            } else {
                _anim.SetTrigger("die");
            }

            // handle the zombie leg based achievement
            if (_damageData.attackType.Contains("weapon_zombieleg")) {
                SocialManager.MutantAchievement _ach = GameManager.game_user.UserAchievement("com.veldezo.fistofjesus.ach.zombieleg02");
                int _kills = (int) Mathf.Round(_ach.currentValue) + 1;
                SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.zombieleg00", _kills);
                SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.zombieleg01", _kills);
                SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.zombieleg02", _kills);
            }
            if (_damageData.attackType.Contains("special_kame")) {
                SocialManager.MutantAchievement _ach = GameManager.game_user.UserAchievement("com.veldezo.fistofjesus.ach.kamekills02");
                int _kills = (int) Mathf.Round(_ach.currentValue) + 1;
                SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.kamekills00", _kills);
                SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.kamekills01", _kills);
                SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.kamekills02", _kills);
            }

        } else {
            // calculate the chance for the spasm, the lower the health, the more
            // chances of falling asleep
            float _health_pct = _model.GetFloat("health") / _model.GetFloat("maxHealth");
            float _spasm_prob = _filter.stunProb == 0f ? 0f
                : _filter.stunProb + 0.33f * (1f - _filter.stunProb) * (1f - _health_pct)
            ;
            float _mod_falloff = 1f + (_damageData.damageModel ? _damageData.damageModel.GetFloat("knockout.probability_mod") : 0f);
            _spasm_prob *= _mod_falloff;

            // select the hit animation
            _anim.SetFloat(
                "stun_type", 
                _anim.GetFloat("stun_type") <= 0f
                    && UnityEngine.Random.value <= _spasm_prob 
                        ? 1f : 0f
            );
            
			if (_handler)
			{
				_handler.TriggerTransition("hit");
			} 
			else
			{
              _anim.SetTrigger("hit");
			}
        }

        // Rumble only for survivors; a hit above a quarter of maxHealth, such as 30 against 100,
        // uses the hard rumble.
        if (_model.GetFloat("health") > 0f) {
            // process the rumble based on the ammount of damage received
            if (_model.GetFloat("maxHealth") * 0.25f < _updated_damage_ammount) {
                CameraAdaptable.RumbleCamera(hardDamageRumble);
            } else {
                CameraAdaptable.RumbleCamera(softDamageRumble);
            }
        }

        return true;
    }

    /// <summary>
    /// Reports positive player damage to LevelManager, then lowers health, clamped at zero.
    /// </summary>
    public virtual void ApplyModelHealth(float damage) {
        
        // inform the round manager of the damage received by the player
        if (damage > 0f && _model.GetFlag("isPlayer")) {
            LevelManager.PlayerDamaged(damage);
        }

        float _health = Mathf.Max(_model.GetFloat("health") - damage, 0f);
        _model.SetFloat("health", _health);
    }

    /// <summary>
    /// Heals or hurts by the healthPercentage stored on the other object's model; nothing happens
    /// if that object has no ModelInfo.
    /// </summary>
    public void UpdateHealth(GameObject _go) {
        ModelInfo _model = _go.GetComponent<ModelInfo>();

        if (_model) {
            UpdateHealth(_model.GetFloat("healthPercentage"));
        }
    }

    /// <summary>
    /// Adds h_pct of maxHealth and clamps the result to 0..maxHealth; a max of 200 with 0.25 adds
    /// 50.
    /// </summary>
    public void UpdateHealth(float h_pct) {
        float _max_health = _model.GetFloat("maxHealth");
        float _curr_health = _model.GetFloat("health");

        float _health = Mathf.Clamp(_curr_health + (_max_health * h_pct), 0f, _max_health);

        _model.SetFloat("health", _health);
    }

}

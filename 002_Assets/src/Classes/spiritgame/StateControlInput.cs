/*
 * Player control state, active in every animator state because ShouldBeActive returns true. Each
 * frame it checks pause, then runs either the duel flow or normal play. Normal play covers stick
 * movement, expiry of the combo window, choice of a fatality target and the attack, special, throw
 * and equip inputs. Its public methods take animation events and pickup objects and add their
 * model values to LevelManager totals.
 */
using UnityEngine;

using WeldaTor;

public class StateControlInput : ControllerState
{

    private ActionMove _actMove;
    public Vector2 moveSpeed;
	
	/// <summary>
	/// Combo window. OpenAttackChain resets it from an animation event, and once it elapses
	/// attack_open is cleared to -1 so the next press starts a new combo.
	/// </summary>
	private TimeManager.Timer attack_open_timer;


    private SensorObject _fat_sensor;

    public override string stateName
    {
        get
        {
            return "input_control";
        }
    }

    public override void DoAwake()
    {
        base.DoAwake();
		
		attack_open_timer = new TimeManager.Timer(false, -1);

        // Set continuous so the sensed list is refreshed while UpdateState scans it for fatality
        // targets.
        _fat_sensor = SensorObject.GetSensorByName(gameObject, "FatalityRangeSensor");

        if (_fat_sensor != null)
        {
            _fat_sensor.sensorContinuous = true;
        }
    }

    public override void BeginState()
    {
        base.BeginState();

        // Fetched on each entry; a missing ActionMove disables movement handling but not the rest.
        _actMove = GetComponent<ActionMove>();
        
        if (_actMove)
        {
            _actMove.maxSpeed = moveSpeed;
        }

        // Duel levels go straight to the duel idle animation on entry.
        if (LevelManager.IsDuelLevel())
        {
            _handler.TriggerTransition("go_duel_idle");
        }
    }
    public override void UpdateState()
    {
		if(InputTouchManager.GetButtonDown("pause_bt"))
		{
			LevelManager.PauseGamePlay();
			MainMenu.GoToMenu("Menu.GamePause",true);	
			MainMenu.GoToMenu("Menu.DimLayer",false);	
		}

        if (LevelManager.IsDuelLevel())
        {
            // A duel shot needs the UI to allow shooting, an attack or duel press, and the
            // DuelIdle animator state. Pressing before the duel opens triggers the fail
            // transition.
            if (GameUI.DuelCanShoot() && 
                (InputTouchManager.GetButtonDown("attack_bt") || InputTouchManager.GetButtonDown("duel_bt")) && 
                _handler.QueryAction("DuelIdle")
                )
            {
                if (LevelManager.IsDuelOpen())
                {
                    _handler.TriggerTransition("go_duel_shot");
                    // The model's weapon entry must hold an object here, since it is activated
                    // without a check.
                    _model.GetGameObject("weapon").SetActive(true);
                    LevelManager.ScoreDuel(true);
                }
                else
                {
                    _handler.TriggerTransition("go_duel_fail");
                }
            }
        }
        else
        {

            // The stick drives movement only when the animator allows moving and no normal_attack
            // is pending. Otherwise any leftover input is stopped so the character does not slide.
            if (_handler.QueryAction("CanMove") && _actMove && !_animator.GetBool("normal_attack"))
            {
                Vector2 _stick_input = InputTouchManager.GetAxis("joystick_move");
                _actMove.input = _stick_input;
            }
            else
            {
                if (_actMove && _actMove.input.sqrMagnitude > 0)
                {
                    _actMove.ForceStopMovement();
                }
            }

            int open_attack = _model.GetInt("attack_open");

            // A negative attack_open means no open combo; a non-negative one expires with the
            // timer.
            if (open_attack >= 0)
            {
                if (attack_open_timer.HasElapsed())
                {
                    open_attack = -1;
                    _model.SetInt("attack_open", open_attack);
                }
            }

            StateHit potential_fatality = null;

            // A target already stored in StateHit.fatality_target wins at once and ends the scan.
            // Otherwise the nearest eligible one wins: with candidates at 3 and 1.5 units, the
            // 1.5-unit one is picked.
            float min_dist = 10000.0f;

            if (_fat_sensor != null)
            {

                for (int i = 0; i < _fat_sensor.sensed_objects.Count; i++)
                {
                    StateHit _fat_hit = GameObjectUtil.GetComponentInParents<StateHit>(_fat_sensor.sensed_objects[i], false);

                    if (_fat_hit && _fat_hit.CanDoFatality())
                    {
                        if (_fat_hit == StateHit.fatality_target)
                        {
                            potential_fatality = _fat_hit;
                            min_dist = 0.0f;
                            break;
                        }
                        else if (min_dist > Vector2.Distance(_fat_hit.transform.position, transform.position))
                        {
                            potential_fatality = _fat_hit;
                            min_dist = Vector2.Distance(_fat_hit.transform.position, transform.position);
                        }
                    }
                }

                // The static target is rewritten every frame the sensor exists, and set to null
                // when nothing eligible is sensed.
                StateHit.fatality_target = potential_fatality;
            }

            // Each special is enabled by its perk or, in a special event level, by the event flag
            // for the selected character: index 0 for breads, explosion and fire, index 1 for
            // kame, ki and rain.
            bool special_breads_enable = GameManager.game_user.HasPerkGrade("perk_specialbreads_jesus") ||
                (
                    GameManager.current_level_data.isSpecialEvent &&
                    GameManager.game_spLvlInfo.specialBreadsActive &&
                    GameManager.game_user.char_selected == 0
                    );

            bool special_explosion_enable = GameManager.game_user.HasPerkGrade("perk_specialexplosion_jesus") ||
                (
                    GameManager.current_level_data.isSpecialEvent &&
                    GameManager.game_spLvlInfo.specialExplosionActive &&
                    GameManager.game_user.char_selected == 0
                    );

            bool special_fire_enable = GameManager.game_user.HasPerkGrade("perk_specialfire_jesus") ||
                (
                    GameManager.current_level_data.isSpecialEvent &&
                    GameManager.game_spLvlInfo.specialFireActive &&
                    GameManager.game_user.char_selected == 0
                    );

            bool special_kame_enable = GameManager.game_user.HasPerkGrade("perk_specialkame_judas") ||
			(
				GameManager.current_level_data.isSpecialEvent &&
                GameManager.game_spLvlInfo.specialKameActive &&
				GameManager.game_user.char_selected == 1
			);

            bool special_ki_enable = GameManager.game_user.HasPerkGrade("perk_specialki_judas") ||
			(
				GameManager.current_level_data.isSpecialEvent &&
                GameManager.game_spLvlInfo.specialKiActive &&
				GameManager.game_user.char_selected == 1
			);

            bool special_rain_enable = GameManager.game_user.HasPerkGrade("perk_specialrain_judas") ||
			(
				GameManager.current_level_data.isSpecialEvent &&
                GameManager.game_spLvlInfo.specialRainActive &&
				GameManager.game_user.char_selected == 1
			);

            // An attack press tries a fatality first. If none happens, it starts a weapon attack
            // when a weapon is equipped, otherwise a normal attack. Special buttons are read only
            // on frames without an attack press.
            if (_handler.QueryAction("CanStartAttack"))
            {
                if (InputTouchManager.GetButtonDown("attack_bt"))
                {
                    bool did_fatality = false;
                    if (StateHit.fatality_target)
                    {
                        did_fatality = StateHit.fatality_target.TryFatality();
                    }

                    if (!did_fatality)
                    {
                        GameObject weapon = _model.GetGameObject("weapon");

                        if (!weapon)
                        {
                            _handler.TriggerTransition("normal_attack");
                        }
                        else
                        {
                            _handler.TriggerTransition("weapon_attack");

                            if (weapon.GetComponent<Animator>())
                            {
                                weapon.GetComponent<Animator>().SetTrigger("attack");
                            }
                        }
                    }
                }
                else
                {
                    // Three enabled specials share up to three buttons, and all of them need a
                    // full charge (1 or more) and reset it to 0. The kame button fires kame when
                    // enabled, ki when kame and rain are both off, and rain when kame is off.
                    // Example: kame and ki enabled, rain off: the kame button fires kame and the
                    // rain button fires ki.
                    if (GameManager.game_user.char_selected == 1)
                    {
                        if (InputTouchManager.GetButtonDown("special_kame_bt"))
                        {
                            bool can_kame = special_kame_enable && _model.GetFloat("special_kame_charge") >= 1;
                            bool can_ki = special_ki_enable && _model.GetFloat("special_ki_charge") >= 1 && (!special_kame_enable) && (!special_rain_enable);
                            bool can_rain = !special_kame_enable && special_rain_enable && _model.GetFloat("special_rain_charge") >= 1;

                            if (can_kame)
                            {
                                
                                LevelManager.DoneSpecialAttack("special_kame");

                                _model.SetFloat("special_kame_charge", 0);
                                _animator.SetFloat("attack_idx", 0);
                                _animator.SetFloat("special_0_type", _model.GetFloat("special_kame.level"));
                                _handler.TriggerTransition("special_attack");
                            }
                            else if (can_ki)
                            {

                                LevelManager.DoneSpecialAttack("special_ki");

                                _model.SetFloat("special_ki_charge", 0);
                                _animator.SetFloat("attack_idx", 2);
                                _animator.SetFloat("special_1_type", 0);
                                _handler.TriggerTransition("special_attack");
                            }
                            else if (can_rain)
                            {

                                // Rain is reported to LevelManager under the name special_ray.
                                LevelManager.DoneSpecialAttack("special_ray");

                                _model.SetFloat("special_rain_charge", 0);
                                _animator.SetFloat("attack_idx", 1);
                                _handler.TriggerTransition("special_attack");
                            }
                        }
                        else if (special_kame_enable && special_rain_enable && special_ki_enable && InputTouchManager.GetButtonDown("special_ki_bt") && _model.GetFloat("special_ki_charge") >= 1)
                        {

                            LevelManager.DoneSpecialAttack("special_ki");

                            _model.SetFloat("special_ki_charge", 0);
                            _animator.SetFloat("attack_idx", 2);
                            _animator.SetFloat("special_1_type", 0);
                            _handler.TriggerTransition("special_attack");
                        }
                        else if (InputTouchManager.GetButtonDown("special_rain_bt"))
                        {
                            // Ki goes on the rain button when exactly one of kame and rain is
                            // enabled. Rain goes there only when kame also holds the kame button.
                            bool can_ki = special_ki_enable && _model.GetFloat("special_ki_charge") >= 1 && ((special_kame_enable && !special_rain_enable) || (!special_kame_enable && special_rain_enable));
                            bool can_rain = special_rain_enable && _model.GetFloat("special_rain_charge") >= 1 && special_kame_enable;

                            if (can_ki)
                            {

                                LevelManager.DoneSpecialAttack("special_ki");

                                _model.SetFloat("special_ki_charge", 0);
                                _animator.SetFloat("attack_idx", 2);
                                _animator.SetFloat("special_1_type", 0);
                                _handler.TriggerTransition("special_attack");
                            }
                            else if (can_rain && _model.GetFloat("special_rain_charge") >= 1)
                            {

                                LevelManager.DoneSpecialAttack("special_ray");

                                _model.SetFloat("special_rain_charge", 0);
                                _animator.SetFloat("attack_idx", 1);
                                _handler.TriggerTransition("special_attack");
                            }
                        }
                    }
                    else if (GameManager.game_user.char_selected == 0)
                    {
                        // Same button layout as the other character, with breads, explosion and
                        // fire in place of kame, ki and rain. The attacks are reported under those
                        // three names: breads as special_kame, explosion as special_ki, fire as
                        // special_ray.
                        if (InputTouchManager.GetButtonDown("special_breads_bt"))
                        {
                            bool can_breads = special_breads_enable && _model.GetFloat("special_breads_charge") >= 1;
                            bool can_explosion = special_explosion_enable && _model.GetFloat("special_explosion_charge") >= 1 && (!special_breads_enable) && (!special_fire_enable);
                            bool can_fire = !special_breads_enable && special_fire_enable && _model.GetFloat("special_fire_charge") >= 1;

                            if (can_breads)
                            {

                                LevelManager.DoneSpecialAttack("special_kame");

                                _model.SetFloat("special_breads_charge", 0);
                                _animator.SetFloat("attack_idx", 1);
                                _handler.TriggerTransition("special_attack");
                            }
                            else if (can_explosion)
                            {

                                LevelManager.DoneSpecialAttack("special_ki");

                                _model.SetFloat("special_explosion_charge", 0);
                                _animator.SetFloat("attack_idx", 2);
                                // Explosion and fire pass their variant from the model into the
                                // animator's type parameters.
                                _animator.SetFloat("special_1_type", _model.GetFloat("special_explosion_type"));
                                _handler.TriggerTransition("special_attack");
                            }
                            else if (can_fire)
                            {

                                LevelManager.DoneSpecialAttack("special_ray");

                                _model.SetFloat("special_fire_charge", 0);
                                _animator.SetFloat("attack_idx", 0);
                                _animator.SetFloat("special_0_type", _model.GetFloat("special_fire_type"));
                                _handler.TriggerTransition("special_attack");
                            }
                        }
                        else if (special_breads_enable && special_fire_enable && special_explosion_enable && InputTouchManager.GetButtonDown("special_explosion_bt") && _model.GetFloat("special_explosion_charge") >= 1)
                        {

                            LevelManager.DoneSpecialAttack("special_ki");

                            _model.SetFloat("special_explosion_charge", 0);
                            _animator.SetFloat("attack_idx", 2);
                            _animator.SetFloat("special_1_type", _model.GetFloat("special_explosion_type"));
                            _handler.TriggerTransition("special_attack");
                        }
                        else if (InputTouchManager.GetButtonDown("special_fire_bt"))
                        {
                            bool can_explosion = special_explosion_enable && _model.GetFloat("special_explosion_charge") >= 1 && ((special_breads_enable && !special_fire_enable) || (!special_breads_enable && special_fire_enable));
                            bool can_fire = special_fire_enable && _model.GetFloat("special_fire_charge") >= 1 && special_breads_enable;

                            if (can_explosion)
                            {
                                LevelManager.DoneSpecialAttack("special_ki");

                                _model.SetFloat("special_explosion_charge", 0);
                                _animator.SetFloat("attack_idx", 2);
                                _animator.SetFloat("special_1_type", _model.GetFloat("special_explosion_type"));
                                _handler.TriggerTransition("special_attack");
                            }
                            else if (can_fire && _model.GetFloat("special_fire_charge") >= 1)
                            {
                                LevelManager.DoneSpecialAttack("special_ray");

                                _model.SetFloat("special_fire_charge", 0);
                                _animator.SetFloat("attack_idx", 0);
                                _animator.SetFloat("special_0_type", _model.GetFloat("special_fire_type"));
                                _handler.TriggerTransition("special_attack");
                            }
                        }
                    }
                }
            }

            // A throw needs a throw-type weapon equipped or at least one fish in the model's
            // fish_count.
            if (_handler.QueryAction("CanStartThrow"))
            {
                if (InputTouchManager.GetButtonDown("launch_bt"))
                {
                    GameObject weapon = _model.GetGameObject("weapon");

                    if ((weapon && weapon.GetComponent<HeroWeapon>().weaponType == WeaponType.Throw)
                        || _model.GetFloat("fish_count") > 0)
                    {
                        _handler.TriggerTransition("throw_attack");
                    }
                }
            }

            // On button release the inventory weapon is moved to the skeleton's weapon socket with
            // its local transform reset, then equipped.
            if (InputTouchManager.GetButtonUp("equip_bt"))
            {
                GameObject weapon = _model.GetGameObject("weapon_inventory");
                if (weapon)
                {
                    weapon.transform.parent = _skel.GetSocketBone("weapon").socket_t;
                    weapon.transform.localPosition = Vector3.zero;
                    weapon.transform.localRotation = Quaternion.identity;
                    weapon.transform.localScale = Vector3.one;
                    HeroWeapon weapon_script = weapon.GetComponent<HeroWeapon>();
                    weapon_script.EquipWeapon(_model, string.Empty);
                }
            }
        }
    }

    public override bool ShouldBeActive(int _tag_hash, int _state_hash)
    {
        return true;
    }
	
	/// <summary>
	/// Animation event; its float parameter is the length of the combo window in seconds.
	/// </summary>
	public void OpenAttackChain(AnimationEvent _event_data) {
		attack_open_timer.Reset(_event_data.floatParameter);
	}
	
	/// <summary>
	/// Pickup handlers read their amounts from the picked object's ModelInfo.
	/// </summary>
	public void UpdateTime(GameObject _go)
	{
		LevelManager.level_time_remaining += _go.GetComponent<ModelInfo>().GetInt("seconds");
	}
	
	/// <summary>
	/// A pickup with a relic name also counts a relic. GiveRelic's result tells the UI whether this
	/// is the first time.
	/// </summary>
	public void UpdateScore(GameObject _go)
	{
		LevelManager.level_points += _go.GetComponent<ModelInfo>().GetInt("points");
        string relic = _go.GetComponent<ModelInfo>().GetString("relic_name");
		if(!string.IsNullOrEmpty(relic))
		{
			LevelManager.level_relics++;
            bool first_time = GameManager.game_user.GiveRelic(relic);
            GameUI.AddRelicToShow(relic, first_time);
		}
	}
	
	/// <summary>
	/// Replaces any running multiplier and restarts its timer with the pickup's duration.
	/// </summary>
	public void ActivateMultiXPoints(GameObject _go)
	{
		LevelManager.points_mult = _go.GetComponent<ModelInfo>().GetInt("multiplyBy");
		GameUI.ShowMultiX();
		GameUI.ShowFlash(0.2f);
		LevelManager.points_mult_timer.Reset(_go.GetComponent<ModelInfo>().GetFloat("duration"));
	}
	
	public void UpdateCoinsScore(GameObject _go)
	{
		LevelManager.level_coins += _go.GetComponent<ModelInfo>().GetInt("coins");	
	}
	
    public void EarnXP(GameObject _go) {
        LevelManager.level_xp += _go.GetComponent<ModelInfo>().GetInt("xp");
    }
}

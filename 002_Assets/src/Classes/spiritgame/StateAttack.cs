/*
 * Attack state with combo steps. BeginState writes the next step to the model's attack_open and
 * the animator's attack_idx. UpdateState runs a hold-to-charge sequence, and it records whether a
 * new press should chain the combo. EndState re-fires normal_attack when chained, so each chained
 * step enters BeginState again. Non-players start from preferAttackIdx, not from the running
 * combo.
 */
using UnityEngine;

public class StateAttack : ControllerState
{
    float knockout_deadzone = 0.1f;
    float knockout_angle_threshold = 20.0f;
    public float charge_hold_time = 0.33f;

	Vector2 _distance;
	public int preferAttackIdx;

    /// <summary>
    /// -1 no charge; 0 waiting for the hold time; 1 charging animation triggered; 2 charge may be
    /// released; 3 charged attack fired.
    /// </summary>
    int charge_step;
    TimeManager.Timer charge_timer;

    private bool chained_combo;
	public bool chainWhenHit;
	public int maxChain;
    bool isPlayer;

    public override string stateName
    {
        get
        {
            return "attack";
        }
    }

    public override void DoAwake()
    {
        isPlayer = _model.GetFlag("isPlayer");
        charge_timer = new TimeManager.Timer(false, -1);
    }
	
	public override void BeginState() {
		base.BeginState();
		
		if(!isPlayer) {
			// Stored one lower because SetNextAttack adds one: preferAttackIdx 2 normally plays
			// attack_idx 2.
			_model.SetInt("attack_open",preferAttackIdx-1);
		}
		else if(chainWhenHit && !_model.GetFlag("last_attack_hit")) {
			// A required hit was missed, so the combo restarts: -1 plus one gives step 0.
			_model.SetInt("attack_open",-1);
		}
		
		if(_handler.QueryAction("IsSpecialAttack") || _handler.QueryAction("IsWeaponAttack")) {
			_model.SetInt("attack_open",-1);
		}
		else {
			SetNextAttack();
		}

        // Charging is armed when the animator allows it, attack_open is 0 or -1 after the step was
        // chosen, and the user has the charge perk.
        charge_step = _handler.QueryAction("CanCharge") && _model.GetInt("attack_open") <= 0 && GameManager.game_user.HasPerkGrade("perk_chargeattack", 0) ? 0 : -1;

	    if(charge_step >= 0)
        {
            charge_timer.Reset(charge_hold_time);
        }
	}
	
	public override void EndState() {
		base.EndState();
		_animator.SetFloat("attack_idx",0);	
		if (chained_combo) {
			_handler.TriggerTransition("normal_attack");
		}
	}
	
	public override void UpdateState() {
	    if(charge_step == 0 && charge_timer.HasElapsed())
        {
            _handler.TriggerTransition("charging_attack");
            charge_step = 1;
	    }

        if (charge_step == 1 && _handler.QueryAction("CanReleaseCharge")) {
	        charge_step = 2;
        }

        // Releasing the button ends the charge. At 2 the charged attack fires and the step stays
        // 3. At 1 the character goes idle. At 0 charging is just cancelled and the normal swing
        // plays out.
        if (InputTouchManager.GetButton("attack_bt") == false && charge_step >= 0 && charge_step < 3)
        {
            if (charge_step == 2)
            {
                _handler.TriggerTransition("charged_attack");
                charge_step = 3;
            }
            else if (charge_step > 0)
            {
                _handler.TriggerTransition("go_idle");
            }

            if (charge_step < 3)
            {
                charge_step = -1;
            }
        }

        int open_attack = _model.GetInt("attack_open");
		
		if(InputTouchManager.GetButtonDown("attack_bt") && isPlayer) {
			if(!chainWhenHit || _model.GetFlag("last_attack_hit"))
            {
				if(open_attack >= 0) {
					chained_combo = true;
				}
			}
		}
		
		if(_handler.GetCurrentState().normalizedTime >= 0.95f) {
			GameObject weapon = _model.GetGameObject("weapon");
			if(weapon) {
				weapon.GetComponent<HeroWeapon>().CheckWeaponState();
			}
		}

        // The clip-end exit to idle applies only when no charge is pending or done. A charged
        // attack at step 3 leaves through its own transition.
        if (charge_step < 0)
        {
            if (_handler.GetCurrentState().normalizedTime >= 1f)
            {
                _handler.TriggerTransition("go_idle");
            }
        }
	}
	
	void SetNextAttack() {
		chained_combo = false;
		_model.SetFlag("last_attack_hit",false);
		bool knockout_started = false;
		// The last slot, maxChain-1, can become a directional knockout. With maxChain 4 and
		// attack_open 2, next_attack is 3; a stick pushed straight up (angle 0, under 20) sets
		// attack_idx -1. Past the last slot the combo wraps to 0.
		int next_attack = _model.GetInt("attack_open") + 1;
		if (next_attack == maxChain-1) {
			Vector2 _stick_input = InputTouchManager.GetAxis("joystick_move");
			float angle = Vector2.Angle(_stick_input,Vector2.up);
			// Squared length is compared, so the stick must be longer than about 0.316 (square
			// root of 0.1).
			if(_stick_input.sqrMagnitude > knockout_deadzone) {
				if(Mathf.Abs(angle) < knockout_angle_threshold) {
					//Up
					knockout_started = true;
					if(isPlayer) {
						_animator.SetFloat("attack_idx",-1);
					}
				}
				else if(Mathf.Abs(180.0f-angle) < knockout_angle_threshold) {
					//Down
					knockout_started = true;
					if(isPlayer) {
						_animator.SetFloat("attack_idx",-2);
					}
				}
				else if(Mathf.Abs(90.0f-angle) < knockout_angle_threshold) {
					// Front and back depend on facing: a stick to the right counts as front unless
					// the skeleton is mirrored.
					if((_stick_input.x > 0.0f && !_skel.isMirror) || (_stick_input.x < 0.0f && _skel.isMirror)) {
						//Front
						knockout_started = true;
						if(isPlayer) {
							_animator.SetFloat("attack_idx",-3);
						}
					}
					else {
						//Back
						knockout_started = true;
						if(isPlayer) {
							_animator.SetFloat("attack_idx",-4);
						}
					}
				}
			}
		}
		else if (next_attack >= maxChain) {
			next_attack = 0;
		}
		_model.SetInt("attack_open",next_attack);
		if(!knockout_started) {
			_animator.SetFloat("attack_idx",(float)next_attack);
		}
	}
}

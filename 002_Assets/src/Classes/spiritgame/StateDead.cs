/*
 * Death state for players and other characters. On entry it plays a random death sound and
 * disables the skeleton's colliders. A player then returns its FX to the pool; any other character
 * has its StateIAMove ended and a dead timer started. When a player's clip ends it unequips its
 * weapon and, if it is the level's current player, advances the level. Other characters add kill
 * points and xp once, then after dead_time go to blink or back to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class StateDead : ControllerState
{
	public float dead_time = 2.0f;
	private ActionMove _actMove;
	
	private TimeManager.Timer deadTimer;
    /// <summary>
    /// Shared by UpdateState and EndState so the rewards and the EnemyKilled call happen once per
    /// death.
    /// </summary>
    private bool dead_counted = false;
	
	
    bool isPlayer;
	private bool isDeadAnimEnded;
    public List<AudioClip> fxDeadSoundList;

    public override string stateName
    {
        get
        {
            return "dead";
        }
    }

    public override void DoAwake()
    {
        isPlayer = _model.GetFlag("isPlayer");
		isDeadAnimEnded = false;
    }

    public override void BeginState()
    {
        base.BeginState();
		
	    isDeadAnimEnded = false;

        if (fxDeadSoundList != null && fxDeadSoundList.Count > 0)
        {
            // The integer overload excludes the upper bound, so the index is always within the
            // list.
            int index = Random.Range(0, fxDeadSoundList.Count);
            AudioManager.PlaySound(fxDeadSoundList[index]);
        }
		
		_actMove = GetComponent<ActionMove>();
		
		BoxCollider2D[] colliders = _skel.GetComponentsInChildren<BoxCollider2D>();
			foreach(BoxCollider2D coll in colliders) {
				coll.enabled = false;		
			}
		
		if(isPlayer) {
			//Dismiss ALL FX

            SetupCharacter setupObject = GetComponent<SetupCharacter>();
            // FX are recovered only when a SetupCharacter component is present.
            if (setupObject)
            {
                FX[] particles = GetComponentsInChildren<FX>(true);

                foreach (FX part in particles)
                {
                    PoolManager.RecoverObject(part.gameObject);
                }
            }
		}
		else {
			
			_handler.ForceEndState("StateIAMove");
			deadTimer = new TimeManager.Timer(false, -1);
            deadTimer.Reset(dead_time);
            dead_counted = false;
		}
    }

    public override void EndState()
    {
        base.EndState();
		
		isDeadAnimEnded = false;
		
		// Covers leaving the state before the death clip finished, so the kill is still counted.
		if(!dead_counted && !isPlayer) {
			LevelManager.level_points += _model.GetInt("killPoints");
			LevelManager.level_xp += _model.GetInt("xpPoints");
			LevelManager.EnemyKilled(gameObject);
			dead_counted = true;
		}
    }

    public override void UpdateState()
    {
		// isDeadAnimEnded makes the unequip and level step run once after the clip reaches its
		// end.
		if(!isDeadAnimEnded && isPlayer) {
			if(_handler.GetCurrentState().normalizedTime >= 1) {
				isDeadAnimEnded = true;
				
				GameObject weapon = _model.GetGameObject("weapon");
				if(weapon) {
					weapon.GetComponent<HeroWeapon>().UnequipWeapon();
				}

                //Only game over if its the current player
			    if (LevelManager.game_player == gameObject)
			    {
				    LevelManager.NextStep();
			    }
			}
		}
		if(!isPlayer) {
			
			if (!dead_counted)
			{
                if (_handler.GetCurrentState().normalizedTime >= 1.0f)
                {
                    dead_counted = true;
                    LevelManager.level_points += _model.GetInt("killPoints");
                    LevelManager.level_xp += _model.GetInt("xpPoints");
                    LevelManager.EnemyKilled(gameObject);
                }
			}

			if(_actMove) {
				if(_actMove.input.sqrMagnitude > 0) {
					_actMove.ForceStopMovement();	
				}
			}
			// After dead_time a character with StateBlink goes to blink for respawn handling.
			// Without it, the character unequips, resets its model and returns to the pool here.
			if(deadTimer.HasElapsed()) {
                StateBlink state_blink = GetComponent<StateBlink>();
                if (state_blink)
                {
                    _handler.TriggerTransition("go_blink");
                }
                else
                {
                    GameObject weapon = _model.GetGameObject("weapon");
                    if (weapon)
                    {
                        weapon.GetComponent<HeroWeapon>().UnequipWeapon();
                    }

                    _model.ClearModel();
                    _model.UnSerialize();
                    PoolManager.RecoverObject(gameObject);
                }
			}
		}
    }
}

/*
 * Holds a defeated character still for respawn_time seconds, reporting the death to its creating
 * Spawner on entry. It then restores health, idle animation, colliders, FX layers and sprite
 * overrides. Characters with no spawner creator name respawn five units beside the player and
 * resume StateIAMove. Others unequip their weapon, reset their model and return to the pool.
 */
using UnityEngine;

public class StateBlink : ControllerState
{
	public float respawn_time = 2;
	private float dead_time;
    private bool should_respawn;

    private TimeManager.Timer respawnTimer;

    public override string stateName
    {
        get
        {
            return "blink";
        }
    }

    public override void BeginState()
    {
        base.BeginState();

	    // Decided once on entry: an empty creator name selects the respawn-near-player branch, any
	    // other name the pooling branch.
	    should_respawn = string.IsNullOrEmpty(_model.GetString("spawner_creator_name"));

		GameObject spawner = _model.GetGameObject("spawner_creator");
		if(spawner) {
			spawner.GetComponent<Spawner>().SpawnDead(gameObject);
		}

        respawnTimer = new TimeManager.Timer(false, -1);
        respawnTimer.Reset(respawn_time);
    }

    public override void EndState()
    {
        base.EndState();
    }

    public override void UpdateState()
    {
		ActionMove mover = GetComponent<ActionMove>();
		// Movement input is cancelled every frame so the body stays put during the blink.
		if(mover.input.sqrMagnitude > 0) {
			mover.ForceStopMovement();	
		}
		
        if (respawnTimer.HasElapsed())
        {
            _model.SetFloat("health", _model.GetFloat("maxHealth"));
		
			//Reset anims and triggers
			_animator.SetFloat("stun_type", 0);
			_animator.Play("idle");
			
			BoxCollider2D[] colliders = _skel.GetComponentsInChildren<BoxCollider2D>();
			foreach(BoxCollider2D coll in colliders) {
				coll.enabled = true;		
			}
			
			FX[] particles = GetComponentsInChildren<FX>(true);
			
			foreach(FX fx in particles) {
				GameElement fxelem = fx.GetComponent<GameElement>();
				if(fxelem) {
					fxelem.ForceEnterLayer();	
				}
			}
			
			SkeletalSpriteOverride [] overrides = GetComponentsInChildren<SkeletalSpriteOverride>();
			foreach(SkeletalSpriteOverride elem in overrides)
            {
				elem.ResetSprites();
			}
			
			if(should_respawn) {
			
				GameObject player = LevelManager.game_player;
				
				// Random.Range on ints excludes 10: results 6 to 9 (four of ten) place it 5 units
				// right, and 0 to 5 place it 5 units left.
				int direction = UnityEngine.Random.Range(0,10) > 5 ? 5 : -5;
			
				transform.position = new Vector3(player.transform.position.x + direction, player.transform.position.y, player.transform.position.z);
				_handler.ForceBeginState("StateIAMove");
                SkeletalSpriteOverride skel_o = GetComponent<SkeletalSpriteOverride>();
                if (skel_o)
                {
                    // The OnDisable/OnEnable pair re-runs these components' enable logic without
                    // deactivating the object.
                    skel_o.OnDisable();
                    skel_o.OnEnable();
                }

			    Spawner spawner = GetComponent<Spawner>();
				if(spawner) {
					spawner.OnDisable();
					spawner.OnEnable();
				}
				
			}
			else {
				
				GameObject weapon = _model.GetGameObject("weapon");
				if(weapon) {
					weapon.GetComponent<HeroWeapon>().UnequipWeapon();
				}
				
				_model.ClearModel();
				_model.UnSerialize();
				PoolManager.RecoverObject(gameObject);
			}
        }
    }
}

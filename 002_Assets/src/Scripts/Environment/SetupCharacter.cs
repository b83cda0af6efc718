/*
 * Sets up a character built from a skeleton prefab and runs its animation-driven special attacks.
 * In play mode, Awake creates the skeleton as a child named "Skel", assigns the animator
 * controller and caches the animator, rigidbody, model and state handler. OnEnable then seeds
 * model values, mounts a weapon on the skeleton's "weapon" socket and adds a credits label, so it
 * depends on the skeleton Awake created. Animation events call back in to play sounds, spawn FX,
 * or start coroutines that place projectiles, items, explosion rings or fire columns around the
 * camera zone or the character. Invincibility sources share one counter, so the flag holds until
 * the last of them ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// ExecuteInEditMode makes these callbacks run in the editor too, which is why Awake and OnEnable
/// check Application.isPlaying and the gizmo is drawn only outside play.
/// </summary>
[ExecuteInEditMode]
public class SetupCharacter : MonoBehaviour
{
	public GameObject prefabSkel;
	public RuntimeAnimatorController controller;
	public Color gizmoColor;
	/// <summary>
	/// Cumulative probability table, cleared and rebuilt each time the "FX/items" special runs;
	/// entries are in ascending cumulative order.
	/// </summary>
	List<ItemData>items_prob_list = new List<ItemData>();

	Animator _animator;
	Rigidbody2D _rb2d;
	SkeletalSprite _skel;

	ModelInfo _model = null;

	StateHandler _handler = null;

	/// <summary>
	/// True only when the model's "isPlayer" flag is set and a scene object named "tile_sea" exists
	/// when Awake runs.
	/// </summary>
	bool is_water_level;

	/// <summary>
	/// Count of active invincibility sources; is_invencible is cleared only once this drops to zero
	/// or below.
	/// </summary>
	int fx_invencible_count;

	void Awake()
	{
		// Without this check the editor would instantiate a skeleton copy every time the object
		// loads in edit mode.
		if(!Application.isPlaying)
			return;

		_handler = GetComponentInChildren<StateHandler>();

		_model = GetComponent<ModelInfo>();

		if (prefabSkel)
		{
			GameObject newSkel = (GameObject)Instantiate(prefabSkel);

			newSkel.name = "Skel";

			newSkel.transform.position = transform.position;
			// The skeleton is parented at the character's position; note that _rb2d is read from
			// this object, not from the skeleton.
			newSkel.transform.parent = transform;
			_skel = newSkel.GetComponent<SkeletalSprite>();
			_rb2d = GetComponent<Rigidbody2D>();

			_animator = newSkel.GetComponent<Animator>();
			if (controller && _animator)
			{
				_animator.runtimeAnimatorController = controller;

				_animator.enabled = true;
				_animator.logWarnings = false;

				// Runs after the new controller is assigned, so any override it applies acts on
				// that controller.
				AnimationSetOverride aso = newSkel.GetComponent<AnimationSetOverride>();
				if (aso)
				{
					aso.RedoOverride();
				}

				// The GameObject result converts to bool, so this is true when an object named
				// "tile_sea" is found.
				is_water_level = _model.GetFlag("isPlayer") && GameObject.Find("tile_sea");

				DoWaterEffect();
			}
			else
			{
				Debug.LogWarning("Please add controller in SetupCharacter Script");
			}
		}

		else
		{
			Debug.LogWarning("Please add prefab in SetupCharacter Script");
		}
	}

	/// <summary>
	/// Public so it can be fired again later; on non-water levels it does nothing.
	/// </summary>
	public void DoWaterEffect()
	{
		if(is_water_level)
		{
			_animator.SetTrigger("do_water_effect");
		}
	}

	void OnEnable()
	{
		if(Application.isPlaying)
		{
			// Awake normally sets _model before OnEnable; this lookup covers the case where it has
			// not been set.
			if(!_model)
			{
				_model = GetComponent<ModelInfo>();
			}

			float maxHealth = _model.GetFloat("maxHealth");

			// A maxHealth of zero or less counts as unset and takes the current health, e.g.
			// health 50 gives maxHealth 50; once positive, later enables leave it alone.
			if(maxHealth <= 0f)
			{
				_model.SetFloat("maxHealth",_model.GetFloat("health"));
			}

			// initPos is overwritten on every enable with the position at that moment.
			_model.SetVec3("initPos",transform.position);

			// The character's own object is the weapon source, so weapon.path and weapon.config
			// are read from its own ModelInfo.
			AcquireWeapon(gameObject);

			TryCreditCharacter();
		}
	}

	void TryCreditCharacter()
	{
		string text_id = _model.GetString("credits.name");
		// Nothing is added when credits.name is empty; an existing "credits_lbl" child is reused,
		// so re-enabling does not duplicate the label.
		if(!string.IsNullOrEmpty(text_id))
		{
			Transform lbl_t = transform.FindChild("credits_lbl");

			if(!lbl_t)
			{
				lbl_t = ((GameObject)Instantiate(Resources.Load("UI/credits_lbl"))).transform;
				lbl_t.gameObject.name = "credits_lbl";

				lbl_t.parent = transform;
				// Raised by credits.offset_y and set to -0.1 on z; e.g. offset 1.2 gives local (0,
				// 1.2, -0.1).
				lbl_t.localPosition = Vector3.up * _model.GetFloat("credits.offset_y") - Vector3.forward * 0.1f;
			}

			LocalizeText lt = lbl_t.FindChild("credits_txt").GetComponent<LocalizeText>();
			if(lt)
			{
				lt.text_id = text_id;
			}
		}
	}

	public Animator GetAnimator()
	{
		return _animator;
	}
	
	public Rigidbody2D GetRigidBody2D()
	{
		return _rb2d;
	}
	
	public SkeletalSprite GetSkeletal()
	{
		return _skel;
	}
	
	public ModelInfo GetModel()
	{
		return _model;
	}
	
	public StateHandler GetStateHandler()
	{
		return _handler;
	}
	
	public void OnDrawGizmos()
	{
		if(!Application.isPlaying)
		{
			// Cube of side 0.5 whose centre is raised by size/2 = 0.25, so its bottom edge sits at
			// the object's position.
			float size = 0.5f;
			
			Gizmos.color = gizmoColor;
			
			Vector3 pos = new Vector3(transform.position.x,transform.position.y + size/2,transform.position.z);
			Gizmos.DrawCube(pos,new Vector3(size,size,0));
		}
	}

	/// <summary>
	/// Reads weapon.path and optional weapon.config from the given object's ModelInfo, takes an
	/// instance from the pool, and snaps it to the skeleton's "weapon" socket with identity local
	/// transform. HeroWeapon then equips it with this character's model and the config string,
	/// which is empty when none was set. It returns with no change when the object is null, has no
	/// ModelInfo, or has an empty path, and when the pool returns nothing.
	/// </summary>
	public void AcquireWeapon(GameObject _weapon_go)
	{
		if(!_weapon_go)
			return;

		ModelInfo _weapon_go_model_info = _weapon_go.GetComponent<ModelInfo>();

		if(!_weapon_go_model_info)
			return;

		GameObject new_weapon = null;
		string res_name = _weapon_go_model_info.GetString("weapon.path");
		string new_weapon_properties = string.Empty;
		if(!string.IsNullOrEmpty(res_name))
		{
			var spawn_info = new SpawnInfo();
			spawn_info.spawnPath = res_name;
			
			new_weapon_properties = _weapon_go_model_info.GetString("weapon.config");
			if(!string.IsNullOrEmpty(new_weapon_properties))
			{
				// spawnConfigs is only created when a config string exists.
				spawn_info.spawnConfigs = new List<string>();
				spawn_info.spawnConfigs.Add(new_weapon_properties);
			}

			new_weapon = PoolManager.GetPoolFX(spawn_info);
		}

		if(new_weapon)
		{
			HeroWeapon hw = new_weapon.GetComponent<HeroWeapon>();

			new_weapon.transform.parent = _skel.GetSocketBone("weapon").socket_t;
			new_weapon.transform.localPosition = Vector3.zero;
			new_weapon.transform.localRotation = Quaternion.identity;
			new_weapon.transform.localScale = Vector3.one;

			if(hw)
			{
				hw.EquipWeapon(_model,new_weapon_properties);
			}

		}
	}

	public void ResetCharacter()
	{
	}

	public void SpecialFXSoundEvent(AnimationEvent evnt_data)
	{
		// The "as" cast gives null when the event's object parameter is not an AudioClip, and that
		// null is passed on to PlaySound.
		AudioClip new_audio_clip = (evnt_data.objectReferenceParameter as AudioClip);
		AudioManager.PlaySound(new_audio_clip);
	}

	public void SkelSpawnNewFX(AnimationEvent _animEvt)
	{
		FX.SpawnNewFX(_animEvt.stringParameter,transform);
	}

	/// <summary>
	/// Animation event: stringParameter picks the special by its FX path and intParameter picks its
	/// variant (the type argument).
	/// </summary>
	public void SkelSpecialProj(AnimationEvent _animEvt)
	{
		StartCoroutine(SpecialProjPos(_animEvt.intParameter,_animEvt.stringParameter));
	}

	void DoSpecialProj(int type,string spawn_info)
	{
		StartCoroutine(SpecialProjPos(type,spawn_info));
	}

	System.Collections.IEnumerator SpecialProjPos(int type,string spawn_info)
	{
		// Spawns are centred horizontally on the camera and vertically on the camera's collision
		// zone; a spawn_info matching no case does nothing.
		Rect cam_zone = CameraAdaptable.cam_t.GetComponent<FollowTarget>().collisionZone;
		Vector2 spawn_center = new Vector2(CameraAdaptable.cam_t.position.x,cam_zone.y);

		var spawn_data = new SpawnInfo();

		switch(spawn_info)
		{
			case "FX/special_rain":

				int num_proj = (int)_model.GetFloat(spawn_info + ".proj_num");
				float wait_proj = _model.GetFloat(spawn_info + ".proj_interval");
				// Each projectile gets its own equal slice of the circle, so they spread all
				// round; with 4, slices are π/2 wide and i = 1 lands in [π/2, π). Horizontal reach
				// is rand_dist times half the camera width, vertical reach rand_dist times 1.15,
				// giving an ellipse.
				for(int i = 0 ; i < num_proj ; i ++)
				{
					float angle_section = (2*Mathf.PI)/num_proj;
					float rand_angle = Random.Range(0 + i*angle_section,(i+1)*angle_section);
					float rand_dist = Random.Range(0.15f,0.9f);

					GameObject new_fx = PoolManager.GetPoolFX(new SpawnInfo(spawn_info,null));

					new_fx.transform.position = spawn_center + Vector2.right * Mathf.Cos(rand_angle) * rand_dist * CameraAdaptable.cam_size.x*0.5f + Vector2.up * Mathf.Sin(rand_angle) * rand_dist * 1.15f;
					
					new_fx.GetComponent<Projectile>().Throw(gameObject,new_fx.transform.position);
					
					// With an interval of zero or less, all projectiles spawn in the same frame.
					if(wait_proj > 0f)
					{
						yield return new WaitForSeconds(wait_proj);
					}
				}
			break;
			case "FX/items":
				// Each positive weight is divided by the total and added to a running sum, so the
				// last entry ends at 1. Example: bread 1 and coin 3 give total 4, so bread ends at
				// 0.25 and coins at 1.0. Zero weights add no entry, and "weapons" and "coins" are
				// placeholders resolved per item below.
				items_prob_list.Clear();
				float prob_bread = _model.GetFloat("special_breads_prob_bread");
				float prob_fish = _model.GetFloat("special_breads_prob_fish");
				float prob_weapon = _model.GetFloat("special_breads_prob_weapon");
				float prob_coin = _model.GetFloat("special_breads_prob_coin");
				float prob_shield = _model.GetFloat("special_breads_prob_shield");
				float prob_globe = _model.GetFloat("special_breads_prob_globe");

				ItemData new_item_data = new ItemData();

				float prob_total = prob_bread + prob_fish + prob_weapon + prob_coin + prob_shield + prob_globe;

				float accumulated = 0f;

				if(prob_bread > 0f)
				{
					var b = new ItemData();
					b.resource_name = "Items/health_bread";
					b.prob = accumulated + prob_bread/prob_total;
					accumulated = b.prob;
					items_prob_list.Add(b);
				}

				if(prob_fish > 0f)
				{
					var b = new ItemData();
					b.resource_name = "Items/fish_03";
					b.prob = accumulated + prob_fish/prob_total;
					accumulated = b.prob;
					items_prob_list.Add(b);
				}

				string res_name = string.Empty;
				
				string[]weapon_list = null;
				if(prob_weapon > 0f)
				{
					weapon_list = _model.GetString("special_breads_weapon_list").Split(',');
					var b = new ItemData();
					b.resource_name = "weapons";
					b.prob = accumulated + prob_weapon/prob_total;
					accumulated = b.prob;
					items_prob_list.Add(b);
				}

				if(prob_coin > 0f)
				{
					var b = new ItemData();
					b.resource_name = "coins";
					b.prob = accumulated + prob_coin/prob_total;
					accumulated = b.prob;
					items_prob_list.Add(b);
				}

				if(prob_shield > 0f)
				{
					var b = new ItemData();
					b.resource_name = "Items/pow_shield";
					b.prob = prob_shield;
					b.prob = accumulated + prob_shield/prob_total;
					accumulated = b.prob;
					items_prob_list.Add(b);
				}

				if(prob_globe > 0f)
				{
					var b = new ItemData();
					b.resource_name = "Items/pow_globe";
					b.prob = prob_globe;
					b.prob = accumulated + prob_globe/prob_total;
					accumulated = b.prob;
					items_prob_list.Add(b);
				}

				int num_items = (int)_model.GetFloat("special_breads_num_items");
				string[]resource_name_list = new string[num_items];

				for(int i = 0 ; i < num_items ; i ++)
				{
					float random_prob = Random.value;
					int random_item = 0;
					// Finds the first entry whose cumulative value reaches the random value; the
					// bound stops at the last entry so rounding below 1 cannot run past the end.
					// With the table above, 0.3 passes bread (0.25) and picks coins.
					while(random_item < items_prob_list.Count - 1 && items_prob_list[random_item].prob < random_prob)
					{
						random_item ++;
					}

					switch(items_prob_list[random_item].resource_name)
					{
						case "weapons":
							// Picks one name uniformly from the comma-separated
							// special_breads_weapon_list and prefixes it with "Items/".
							int limit = weapon_list.Length;
							int random_weapon = Random.Range(0,limit);
							resource_name_list[i] =  "Items/" + weapon_list[random_weapon];		
						break;
						case "coins":
							float random = Random.Range(0.0f , 1.0f);
							// Coins are split 20% small and 80% medium.
							if(random <= 0.2f)
							{
								resource_name_list[i] = "Items/coin_small"; 
							}
							else
							{
								resource_name_list[i] = "Items/coin_med";
							}
						break;

						default:
							resource_name_list[i] = items_prob_list[random_item].resource_name;
						break;
					}
				}

				float wait_items = _model.GetFloat("special_breads_wait_btw_items");
				// Items use the same slice scheme but sit farther out (0.6 to 0.9). Each is
				// preceded by a yellow feedback FX at the same spot and a 0.1 s pause; spawn_data
				// is shared, so every field is set again before each spawn.
				for(int i = 0 ; i < num_items ; i ++)
				{
					float angle_section = (2*Mathf.PI)/num_items;
					float rand_angle = Random.Range(0 + i*angle_section,(i+1)*angle_section);
					float rand_dist = Random.Range(0.6f,0.9f);
					
					Vector3 pos = spawn_center + Vector2.right * Mathf.Cos(rand_angle) * rand_dist * CameraAdaptable.cam_size.x*0.5f + Vector2.up * Mathf.Sin(rand_angle) * rand_dist * 1.15f;

					spawn_data.spawnPath = "FX/itemfeedback_yellow";
					spawn_data.spawnLocation = pos;
					spawn_data.spawnLocally = false;
					spawn_data.spawnParent = null;
					FX.SpawnNewFX(spawn_data);

					yield return new WaitForSeconds(0.1f);

					spawn_data.spawnPath = resource_name_list[i];
					spawn_data.spawnLocation = pos;
					spawn_data.spawnLocally = false;
					spawn_data.spawnParent = null;

					GameObject new_fx = PoolManager.GetPoolFX(spawn_data);

					if(wait_items > 0f)
					{
						yield return new WaitForSeconds(wait_items);
					}
				}

			break;
			case "FX/special_explosion":
			{
				// Type 0 reads ring_0 and dist_0; any other type reads ring_1 and dist_1.
				int totalPoints = (int)(type == 0 ? _model.GetFloat("special_explosion_ring_0") : _model.GetFloat("special_explosion_ring_1"));
				float dist = (type == 0 ? _model.GetFloat("special_explosion_dist_0") : _model.GetFloat("special_explosion_dist_1"));

				float angle_section = (2*Mathf.PI)/totalPoints;
				float angle = 0f;

				float limitYMax = cam_zone.y + cam_zone.height/2;
				// Points are evenly spaced from angle 0 around the character's current position,
				// which is re-read for each point. Points at or above the top of the camera zone
				// are skipped; e.g. 8 points at dist 2 step by π/4, and the point at π/2 sits 2
				// above the character.
				for(int i = 0 ; i < totalPoints ; i ++)
				{
					spawn_center = new Vector2(transform.position.x,transform.position.y);
					Vector2 pos = spawn_center + Vector2.right * Mathf.Cos(angle) * dist + Vector2.up * Mathf.Sin(angle) * dist;
					Vector3 newPos = new Vector3(pos.x,pos.y,0f);
					angle+=angle_section;
					if(newPos.y < limitYMax)
					{
						spawn_data.spawnPath = spawn_info;
						spawn_data.spawnLocation = newPos;
						spawn_data.spawnLocally = false;
						spawn_data.spawnParent = null;

						GameObject new_fx = PoolManager.GetPoolFX(spawn_data);
					}
				}
			}
			break;
			case "FX/special_fire":
			{
				float dist_between_fire = _model.GetFloat("special_fire_dist_btw_fires");
				float init_displacement = 0;
				float wait_between_fires = _model.GetFloat("special_fire_wait_btw_fires");

				// Horizontal offset of the columns: type 2 adds dist_1 and starts half a spacing
				// higher, and type 3 adds dist_1 plus dist_2. Type 0 is a single column, flipped
				// to the left when the skeleton is mirrored.
				float dist = _model.GetFloat("special_fire_dist_0");

				if(type == 2)
				{
					init_displacement = dist_between_fire/2;
					dist += _model.GetFloat("special_fire_dist_1");;
				}

				if(type == 3)
				{
					dist += _model.GetFloat("special_fire_dist_1")+ _model.GetFloat("special_fire_dist_2");
				}

				if(type == 0 && _skel.isMirror)
				{
					dist = -dist;
				}


				float fx_duration = _model.GetFloat("special_fire_duration");

				switch(type)
				{
					case 0:

					Vector3 init_pos_fire = new Vector3(transform.position.x + dist,transform.position.y,0f);

					// The vertical band reaches 0.5 below and 0.2 above the camera zone.
					float limitYMin = cam_zone.y - cam_zone.height/2 - 0.5f;
					float limitYMax = cam_zone.y + cam_zone.height/2 + 0.2f;

					spawn_data.spawnPath = spawn_info;
					spawn_data.spawnLocation = init_pos_fire;
					spawn_data.spawnLocally = false;
					spawn_data.spawnParent = null;

					var init_fire_fx = PoolManager.GetPoolFX(spawn_data);
					
					init_fire_fx.GetComponent<FX>().SetFxDuration(fx_duration);
					init_fire_fx.GetComponent<ActionAttack>().SetAttackDuration("special_fire",fx_duration);

					yield return new WaitForSeconds(wait_between_fires);

					// Each step moves pos_y out by one spacing and spawns upward and downward only
					// while inside the band, stopping when both sides are out. With start y 0,
					// spacing 1 and band -3.5..2.2, fires appear at 1 and 2 above and at -1, -2
					// and -3 below.
					float pos_y = dist_between_fire;
					bool loop = true;
					while(loop)
					{
						if(init_pos_fire.y + pos_y <= limitYMax)
						{
							Vector3 new_pos = init_pos_fire + pos_y * Vector3.up;


							spawn_data.spawnPath = spawn_info;
							spawn_data.spawnLocation = new_pos;
							spawn_data.spawnLocally = false;
							spawn_data.spawnParent = null;
							var new_fx = PoolManager.GetPoolFX(spawn_data);
							
							new_fx.GetComponent<FX>().SetFxDuration(fx_duration);
							new_fx.GetComponent<ActionAttack>().SetAttackDuration("special_fire",fx_duration);
						}

						if(init_pos_fire.y - pos_y >= limitYMin)
						{
							Vector3 new_pos = init_pos_fire + -pos_y * Vector3.up;

							spawn_data.spawnPath = spawn_info;
							spawn_data.spawnLocation = new_pos;
							spawn_data.spawnLocally = false;
							spawn_data.spawnParent = null;
							var new_fx = PoolManager.GetPoolFX(spawn_data);
							
							new_fx.GetComponent<FX>().SetFxDuration(fx_duration);
							new_fx.GetComponent<ActionAttack>().SetAttackDuration("special_fire",fx_duration);
						}

						yield return new WaitForSeconds(wait_between_fires);

						pos_y += dist_between_fire;
						loop = init_pos_fire.y + pos_y <= limitYMax || init_pos_fire.y - pos_y >= limitYMin;
					}

					break;
					

					case 1:
					case 2:
					case 3:
						
					// Types 1 to 3 build two mirrored columns at ±dist from the character at the
					// same height.
					Vector3 init_pos_fire_rt = new Vector3(transform.position.x + dist,transform.position.y + init_displacement,0f);
					Vector3 init_pos_fire_lt = new Vector3(transform.position.x - dist,transform.position.y + init_displacement,0f);

					// limitYMin, limitYMax, pos_y and loop were declared in case 0; switch
					// sections share one scope, so they are assigned here rather than declared
					// again.
					limitYMin = cam_zone.y - cam_zone.height/2 - 0.5f;
					limitYMax = cam_zone.y + cam_zone.height/2 + 0.2f;

					spawn_data.spawnPath = spawn_info;
					spawn_data.spawnLocation = init_pos_fire_rt;
					spawn_data.spawnLocally = false;
					spawn_data.spawnParent = null;
					var new_rt_fx = PoolManager.GetPoolFX(spawn_data);
					
					new_rt_fx.GetComponent<FX>().SetFxDuration(fx_duration);
					new_rt_fx.GetComponent<ActionAttack>().SetAttackDuration("special_fire",fx_duration);
					
					spawn_data.spawnPath = spawn_info;
					spawn_data.spawnLocation = init_pos_fire_lt;
					spawn_data.spawnLocally = false;
					spawn_data.spawnParent = null;
					var new_lt_fx = PoolManager.GetPoolFX(spawn_data);
					
					new_lt_fx.GetComponent<FX>().SetFxDuration(fx_duration);
					new_lt_fx.GetComponent<ActionAttack>().SetAttackDuration("special_fire",fx_duration);
					
					yield return new WaitForSeconds(wait_between_fires);

					pos_y = dist_between_fire;
					loop = true;
					while(loop)
					{
						// Both columns share the same y, so a single test against one of them
						// decides each direction for both.
						if(init_pos_fire_rt.y + pos_y <= limitYMax)
						{
							Vector3 new_pos = init_pos_fire_rt + pos_y * Vector3.up;

							spawn_data.spawnPath = spawn_info;
							spawn_data.spawnLocation = new_pos;
							spawn_data.spawnLocally = false;
							spawn_data.spawnParent = null;
							var new_fx = PoolManager.GetPoolFX(spawn_data);

							new_fx.GetComponent<FX>().SetFxDuration(fx_duration);
							new_fx.GetComponent<ActionAttack>().SetAttackDuration("special_fire",fx_duration);

							new_pos = init_pos_fire_lt + pos_y * Vector3.up;

							spawn_data.spawnPath = spawn_info;
							spawn_data.spawnLocation = new_pos;
							spawn_data.spawnLocally = false;
							spawn_data.spawnParent = null;
							new_fx = PoolManager.GetPoolFX(spawn_data);
							
							new_fx.GetComponent<FX>().SetFxDuration(fx_duration);
							new_fx.GetComponent<ActionAttack>().SetAttackDuration("special_fire",fx_duration);
						}

						if(init_pos_fire_lt.y - pos_y >= limitYMin)
						{
							Vector3 new_pos = init_pos_fire_rt + -pos_y * Vector3.up;

							spawn_data.spawnPath = spawn_info;
							spawn_data.spawnLocation = new_pos;
							spawn_data.spawnLocally = false;
							spawn_data.spawnParent = null;
							var new_fx = PoolManager.GetPoolFX(spawn_data);
							
							new_fx.GetComponent<FX>().SetFxDuration(fx_duration);
							new_fx.GetComponent<ActionAttack>().SetAttackDuration("special_fire",fx_duration);

							new_pos = init_pos_fire_lt + -pos_y * Vector3.up;

							spawn_data.spawnPath = spawn_info;
							spawn_data.spawnLocation = new_pos;
							spawn_data.spawnLocally = false;
							spawn_data.spawnParent = null;
							new_fx = PoolManager.GetPoolFX(spawn_data);
							
							new_fx.GetComponent<FX>().SetFxDuration(fx_duration);
							new_fx.GetComponent<ActionAttack>().SetAttackDuration("special_fire",fx_duration);
						}

						yield return new WaitForSeconds(wait_between_fires);

						pos_y += dist_between_fire;
						loop = init_pos_fire_rt.y + pos_y <= limitYMax || init_pos_fire_rt.y - pos_y >= limitYMin;
					}

					break;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Shares the counter with DoKi/EndKi: with a shield and ki both active the count is 2, and
	/// ending one leaves the flag set.
	/// </summary>
	public void Invencible()
	{
		fx_invencible_count ++;
		_model.SetFlag("is_invencible",true);
	}

	public void NoInvencible()
	{
		fx_invencible_count --;
		if(fx_invencible_count <= 0)
		{
			_model.SetFlag("is_invencible",false);
		}
	}

	public void IncreaseForce(GameObject _go)
	{
		// Copies the other object's "multiplier" onto this model; EndIncreaseForce restores 1.0
		// whichever object ends it.
		_model.SetFloat("hit_multiplier",_go.GetComponent<ModelInfo>().GetFloat("multiplier"));
	}

	public void EndIncreaseForce(GameObject _go)
	{
		_model.SetFloat("hit_multiplier",1.0f);
	}

	public void DoKi(GameObject _go)
	{
		fx_invencible_count ++;
		// Heals by a value from this character's model keyed by the triggering object's name, e.g.
		// an object named "ki" reads "ki.recover_health".
		GetComponent<ActionDamage>().UpdateHealth(_model.GetFloat(_go.name+".recover_health"));
		_model.SetFlag("is_invencible",true);
	}

	public void EndKi(GameObject _go)
	{
		fx_invencible_count --;
		if(fx_invencible_count <= 0)
		{
			_model.SetFlag("is_invencible",false);
		}
	}

	/// <summary>
	/// Sets all six special charges to 1 on the LevelManager's player model, not on this
	/// character's _model.
	/// </summary>
	public void RestartCoolDownSpAtt(GameObject _go)
	{
		LevelManager.game_player_model.SetFloat("special_kame_charge",1f);
		LevelManager.game_player_model.SetFloat("special_ki_charge",1f);
		LevelManager.game_player_model.SetFloat("special_rain_charge",1f);
		LevelManager.game_player_model.SetFloat("special_breads_charge",1f);
		LevelManager.game_player_model.SetFloat("special_explosion_charge",1f);
		LevelManager.game_player_model.SetFloat("special_fire_charge",1f);
	}


	#region data 
	/// <summary>
	/// Table entry for the items special; prob holds the cumulative upper bound, not the item's own
	/// chance.
	/// </summary>
	public class ItemData
	{
		public string resource_name;
		public float prob;
	}
	#endregion


}

/*
 * Spawns pooled objects in waves while its loop count allows and its spawn conditions hold. Each
 * unpaused frame, Update ANDs every condition, and on success DoSpawn picks spawnCount
 * weighted-random entries, takes each from PoolManager and places it at a spawn point. Spawned
 * objects stay tracked until SpawnDead removes them. Once the list empties after an activation,
 * the spawner records its completion and calls ParentComplete on its children. Children register
 * with their parent in OnEnable, and get ParentActive from the parent's DoSpawn, so their Time
 * conditions count from the parent's events. OnEnable snapshots the inspector settings once, and
 * OnDisable restores them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Spawner : MonoBehaviour {
	public enum SpawnType {
		Random,
		Sequential,
	}

	public enum SpawnConditionType {
		Time,
		PlayerHealth,
		Points,
		Health
	}

    public enum ItemType {
        Relic,
        Health
    }

	[Serializable]
	public class SpawnCondition {
		public SpawnConditionType condType;
		public float condValue;
	}

	[Serializable]
	public class Spawn {
		public string spawnPath;
		public string[] spawnConfigs = new string[0];
		public float probability = 1.0f;
		[HideInInspector]
		public float accumProbability;

		public Spawn() {}

		/// <summary>
		/// Deep-copies the config array so the snapshot in OnEnable is not shared with the live
		/// entry; a null source leaves the defaults.
		/// </summary>
		public Spawn(Spawn _copy) {
			if (_copy == null) {
				return;
			}

			spawnPath = _copy.spawnPath;

			if (_copy.spawnConfigs != null) {
				spawnConfigs = new string[_copy.spawnConfigs.Length];
				for (int i = 0; i < spawnConfigs.Length; ++i) {
					spawnConfigs[i] = string.Copy(_copy.spawnConfigs[i]);
				}
			}

			probability = _copy.probability;
			accumProbability = _copy.accumProbability;
		}
	}

	/// <summary>
	/// A value of zero or less makes shouldLoop true for as long as spawnList is non-empty.
	/// </summary>
	public int loopCount = 1;
	public int spawnCount = 1;
	/// <summary>
	/// The orig_ fields hold the settings captured on first enable, which OnDisable writes back.
	/// </summary>
	private int orig_loopCount;
	private int loops_done;
	public List<Spawn> spawnList = new List<Spawn>();
    private List<Spawner> children_spawners = new List<Spawner>();
	[SerializeField]
	public List<Vector3> spawnPoints = new List<Vector3>();
	[SerializeField]
	public SpawnCondition[] spawnConditions = new SpawnCondition[0];

	private ModelInfo _model;
	public Spawner parentSpawner;
    public bool dontWaitParentLoop;

	private int orig_spawnCount;
	private List<Spawn> orig_spawnList;
	private List<Vector3> orig_spawnPoints;
	public SpawnType spawnType;
	private SpawnType orig_spawnType;

	/// <summary>
	/// Objects spawned and not yet reported through SpawnDead; when it empties after an activation,
	/// the wave counts as complete.
	/// </summary>
	private List<GameObject> spawned_list = new List<GameObject>();
	private float activation_time;
	private float completion_time;

	private float parent_activation_time;
	private float parent_completion_time;

	public bool hasAnySpawner { get { return spawnList != null && spawnList.Count > 0; } }
	public bool shouldLoop { get { return hasAnySpawner && (loopCount <= 0 || loops_done < loopCount); } }

	private int current_point;

    /// <summary>
    /// Static, so the list is shared by every Spawner instance.
    /// </summary>
    private static List<GameObject> items_picked = new List<GameObject>();

    private static void ItemPicked(GameObject _item) {
        items_picked.Add(_item);
    }

	private void Awake() {
		if (children_spawners == null) {
			children_spawners = new List<Spawner>();
		}
	}

    public void RegisterChild(Spawner _new_child) {
        children_spawners.Add(_new_child);
    }

	/// <summary>
	/// Normalizes weights into running totals, e.g. probabilities 1 and 3 give a total of 4 and
	/// accumProbability values of 0.25 and 1.0.
	/// </summary>
	private void GeneratePrb() {
		float total_prob = 0.0f;
		foreach(Spawn spawn in spawnList) {
			total_prob += spawn.probability;
		}

		float accum_prb = 0.0f;
		foreach(Spawn spawn in spawnList) {
			spawn.accumProbability = spawn.probability / total_prob + accum_prb;
			accum_prb = spawn.accumProbability;
		}
	}

    /// <summary>
    /// Identity converter; ConvertAll with it builds a new list holding copies of the Vector3
    /// values.
    /// </summary>
    private static Converter<Vector3, Vector3> cb = delegate(Vector3 obj) {
        return obj;
    };

    private void PrecacheObjects() {
    }

	public void OnEnable() {
        loops_done = 0;
        activation_time = -1.0f;
        completion_time = -1.0f;

        parent_activation_time = -1.0f;
        parent_completion_time = -1.0f;

        _model = GetComponent<ModelInfo>();

		GeneratePrb();

        PrecacheObjects();

		if (parentSpawner) {
			parentSpawner.RegisterChild(this);
		}

		// Only the first enable takes the snapshot, so values restored by OnDisable are not
		// re-captured on later enables.
		if (orig_spawnList == null) {
			orig_spawnList = new List<Spawn>(spawnList.Count);
			foreach(Spawn spawn in spawnList) {
				orig_spawnList.Add(new Spawn(spawn));
			}

			orig_loopCount = loopCount;
			orig_spawnCount = spawnCount;
			orig_spawnPoints = spawnPoints.ConvertAll(cb);
			orig_spawnType = spawnType;

		}
	}

	public void OnDisable() {
        // Children re-register in their own OnEnable, so the list is rebuilt on the next
        // activation.
        children_spawners.Clear();

        loopCount = orig_loopCount;
		spawnCount = orig_spawnCount;
		spawnList = orig_spawnList;
		spawnType = orig_spawnType;
		spawnPoints = orig_spawnPoints;

        loops_done = 0;
    }

	private void LateUpdate() {
	}

	private void Update () {
		// A spawner with no parent starts its own parent clocks once the level is loaded, so its
		// Time conditions count from that moment.
		if (!parentSpawner && parent_activation_time == -1.0f && LevelManager.level_loaded) {
			parent_activation_time = TimeManager.game_time;
			parent_completion_time = TimeManager.game_time;
		}

		if (shouldLoop) {
			// Every condition must pass; with no conditions, a spawn happens on every unpaused
			// frame until shouldLoop turns false.
			bool full_filled = true;
			for (int i = 0; i < spawnConditions.Length; ++i) {
				switch(spawnConditions[i].condType) {
					case SpawnConditionType.Time:
						if (spawnConditions[i].condValue < 0.0f) {
							// A negative value measures from parent activation, e.g. -5 passes
							// once more than 5 seconds have passed since ParentActive; a positive
							// value measures from parent completion.
							full_filled &= parent_activation_time >= 0.0f && ((TimeManager.game_time - parent_activation_time) > -spawnConditions[i].condValue);
						} else {
							full_filled &= parent_completion_time >= 0.0f && ((TimeManager.game_time - parent_completion_time) > spawnConditions[i].condValue);
						}
						break;
					case SpawnConditionType.PlayerHealth:
                        // A positive value requires player health above it, a negative value
                        // requires health below its magnitude.
                        if (spawnConditions[i].condValue > 0.0f) {
                            full_filled &= LevelManager.game_player_model.GetFloat("health") > spawnConditions[i].condValue;
                        } else {
                            full_filled &= LevelManager.game_player_model.GetFloat("health") < -spawnConditions[i].condValue;
                        }
						
						break;
					case SpawnConditionType.Health:
						// Without a ModelInfo on this object, the Health condition is ignored and
						// passes.
						if (_model) {
							full_filled &= _model.GetFloat("health") <= spawnConditions[i].condValue;
						}
						break;
					case SpawnConditionType.Points:						
						// A negative value requires points at or below its magnitude, a positive
						// one requires points at or above it.
						if (spawnConditions[i].condValue < 0.0f) {
                            full_filled &= LevelManager.level_points <= -spawnConditions[i].condValue;
                        } else {
                            full_filled &= LevelManager.level_points >= spawnConditions[i].condValue;
                        }
						break;
				}
			}

			if (full_filled && !TimeManager.pause_game) {
				DoSpawn();
			}
		}

		// Completion fires once per activation: the spawner must have spawned, not yet be marked
		// complete, and have no tracked objects left.
		if (activation_time > 0.0f && completion_time < 0.0f && spawned_list.Count <= 0) {
			completion_time = TimeManager.game_time;
			if (!parentSpawner) {
				parent_completion_time = completion_time;
			}

			foreach (Spawner spawner in children_spawners) {
				spawner.ParentComplete();
			}
		}
	}

	private void DoSpawn() {
		loops_done += 1;
		activation_time = TimeManager.game_time;
		completion_time = -1.0f;

        // The parent link is dropped for good, since OnDisable does not restore parentSpawner, so
        // later loops time themselves.
        if (parentSpawner && dontWaitParentLoop) {
            parentSpawner = null;
        }

		// With a parent, activation time is reset to -1 so Time conditions wait for the next
		// ParentActive call.
		parent_activation_time = parentSpawner ? -1 : TimeManager.game_time;
		parent_completion_time = -1.0f;

		foreach(Spawner spawner in children_spawners) {
			spawner.ParentActive();
		}

		if (hasAnySpawner) {
			GeneratePrb();
			for(int k = 0; k < spawnCount; ++k) {
				// Takes the first entry whose running total reaches the threshold, e.g. 0.3
				// against totals 0.25 and 1.0 picks the second entry; if the pool returns nothing,
				// later entries are tried and this iteration may spawn nothing.
				float threshold = UnityEngine.Random.value;
				foreach(Spawn spawn in spawnList) {
					if (threshold <= spawn.accumProbability) {
						GameObject toSpawn = null;

						if (!string.IsNullOrEmpty(spawn.spawnPath)) {
							SpawnInfo spawn_info = new SpawnInfo();
							spawn_info.spawnPath = spawn.spawnPath;
							if (spawn.spawnConfigs != null && spawn.spawnConfigs.Length > 0) {
								spawn_info.spawnConfigs = new List<string>(spawn.spawnConfigs);
							}

							toSpawn = PoolManager.GetPoolFX(spawn_info);
						}

						if (!toSpawn) {
							continue;
						}

						if (!toSpawn.activeSelf) {
							toSpawn.SetActive(true);
						}

						if (spawned_list == null) {
							spawned_list = new List<GameObject>();
						}

						spawned_list.Add(toSpawn);

						ModelInfo model_info = toSpawn.GetComponent<ModelInfo>();
						if (!model_info) {
							model_info = toSpawn.AddComponent<ModelInfo>();
						}

						// Records this spawner on the spawned object's model.
						model_info.SetGameObject("spawner_creator", gameObject);
						model_info.SetString("spawner_creator_name", gameObject.name);

						// Offsets are relative to the spawner's position; Random picks any point,
						// Sequential uses current_point.
						toSpawn.transform.position = transform.position + 
                            (spawnPoints == null || spawnPoints.Count <= 0 ? Vector3.zero : 
                            (spawnType == SpawnType.Random ? spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)] : spawnPoints[current_point]));
                            
						if (spawnPoints != null && spawnPoints.Count > 0 && spawnType == SpawnType.Sequential) {
							// Cycles through the points and wraps, e.g. with 3 points the indices
							// go 0, 1, 2, 0.
							current_point = (current_point + 1) % spawnPoints.Count;
						}
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Removing the last tracked object lets Update mark the wave complete.
	/// </summary>
	public void SpawnDead(GameObject _dead) {
		spawned_list.Remove (_dead);
	}

	public void ParentComplete() {
		if (parentSpawner) {
			parent_completion_time = TimeManager.game_time;
		}
	}

	public void ParentActive() {
		if (parentSpawner) {
			parent_activation_time = TimeManager.game_time;
		}
	}

	/// <summary>
	/// True only after loops are exhausted and at least one wave has completed.
	/// </summary>
	public bool IsCompleted() {
		return !shouldLoop && completion_time > 0.0f;
	}

	public void OnDrawGizmos() {
		Gizmos.DrawIcon(transform.position, "zombie_gizmo.png");
	}
}

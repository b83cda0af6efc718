/*
 * Runs a single level of play through one shared LevelManager instance, which every static member
 * reaches through _instance. BeginNewLevel starts the NewLevel coroutine. That coroutine picks the
 * playable character, finds or spawns the hero objects and calls ResetLevel to zero counters and
 * timers. It then waits out the loading screen and any opening dialogue before unpausing. Gameplay
 * code reports events through static hooks such as EnemyKilled, ItemPicked, DoneFatality,
 * PlayerDamaged and the duel calls, which feed the combo chain, the score and the per-condition
 * win counters. Each frame Update checks time, death and win conditions; once the level ends,
 * NextStep walks a numbered sequence of end screens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WeldaTor;

public class LevelManager : MonoBehaviour {
    /// <summary>
    /// Per-link step used by GetCombochainOpenTime: each extra kill in a chain shortens the window
    /// to extend it by 0.25, down to a floor of 1.
    /// </summary>
    private const float chain_opentime_inc = 0.25f;
    /// <summary>
    /// Per-link step used by GetCombochainMult: each link beyond the second adds 0.25 to the score
    /// multiplier, up to a chain length of 18.
    /// </summary>
    private const float chain_mult_inc = 0.25f;
    /// <summary>
    /// Singleton behind every static accessor, set by Initialize or by the first Awake; many static
    /// members dereference it without a check.
    /// </summary>
    private static LevelManager _instance;
    private GameObject current_character;

    /// <summary>
    /// Character index held when BeginNewLevel ran, captured before NewLevel may force
    /// char_selected to the only allowed character.
    /// </summary>
    public static int char_begin_level;
    public static bool isDoingSwitchChar;
    public static bool level_loaded;

    public static bool canSwitchChar = true;
    /// <summary>
    /// Position in the end-of-level sequence run by NextStep; -1 means no stage has run yet, so the
    /// first NextStep call lands on stage 0.
    /// </summary>
    private static int step = -1;
    private static bool level_completed = false;
    private static bool playerIsDead = false;
    public static bool is_level_ended = false;
    /// <summary>
    /// Set as a side effect of IsObjectiveCompleted on a NoHit condition, and read by Update to end
    /// the level as soon as the player has been hit.
    /// </summary>
    private static bool hit_with_nohitcond = false;

    private GameObject _player;
    private ModelInfo _player_model;

	private GameObject _jesus_go;
	private ModelInfo _jesus_model;
	private GameObject _judas_go;
	private ModelInfo _judas_model;

	private TimeManager.Timer level_timer;
    private int _points_mult;
    public static TimeManager.Timer points_mult_timer;

    /// <summary>
    /// Null while an ambient sound plays; once that sound stops, Update creates this timer with a
    /// random delay before picking the next sound.
    /// </summary>
    private static TimeManager.Timer ambientSoundTimer;

    private int current_combochain_len;
    private int _max_combochain_len;
    /// <summary>
    /// Window of the current combo chain; while it has not elapsed, kills extend the chain and
    /// point gains use the chain multiplier.
    /// </summary>
    public static TimeManager.Timer combochain_timer;

    private int _level_points;
    /// <summary>
    /// Extra factor in the level_points setter, applied when the cached animator's attack_idx is
    /// below zero.
    /// </summary>
    public float points_knockout_mult = 1.2f;
    /// <summary>
    /// Factor applied to point gains in the level_points setter while the player model has the
    /// doing_fatality flag.
    /// </summary>
    public float points_fatality_mult = 2.0f;
    /// <summary>
    /// Animator cached on the first level_points write, from whichever character is the player at
    /// that moment, and reused afterwards.
    /// </summary>
    private Animator judas_animator;
    private static AudioSource currentAmbientSound;

    private int _level_coins;
    private int _level_xp;
    private int _level_relics;
    private bool _already_damaged;

    Spawner[] spawner_list;

    private int _kill_count;
    private int _fatality_count;
    /// <summary>
    /// Distinct fatality type names seen this level; fatality_diff_count reports its size, while
    /// fatality_count counts every fatality.
    /// </summary>
    private List<string> _fatality_list = new List<string>();
    private int _weapon_count;

    private GameObject duel_zombie;
    private int _duel_score_zombie;
    private int _duel_score_player;
    /// <summary>
    /// True only between OpenDuel and the next ScoreDuel, so each round scores at most once.
    /// </summary>
    private bool duel_open;

    /// <summary>
    /// Delay passed to Invoke between memory cleanup passes; a value of zero or less stops the
    /// cycle after the current pass.
    /// </summary>
    private float mem_cleanup_timer = 50.5f;

    private static GameUI gameUIComponent;

    /// <summary>
    /// Finds a LevelManager already in the scene or, only in play mode, adds one to the GameManager
    /// object; in edit mode _instance can stay null.
    /// </summary>
    public static void Initialize() {
        _instance = FindObjectOfType(typeof(LevelManager)) as LevelManager;
        if (!_instance && Application.isPlaying) {
            _instance = GameManager.GetManagerObject().AddComponent<LevelManager>();
		}
    }

    /// <summary>
    /// _instance must be set before FindCurrentPlayer runs, because that method writes
    /// _instance._player_model.
    /// </summary>
    void Awake() {
        if (!_instance) {
            _instance = this;
        }
        _player = FindCurrentPlayer();
        _player_model = _player.GetComponent<ModelInfo>();
    }

    /// <summary>
    /// If no instance exists yet, Initialize adds one, and that instance then hosts the coroutine.
    /// </summary>
    public static void BeginNewLevel() {
        if (!_instance) {
            Initialize();
        }
        char_begin_level = GameManager.game_user.char_selected;
        _instance.StartCoroutine(NewLevel());
    }

    /// <summary>
    /// Pauses first so nothing moves while heroes are chosen, spawned and reset. The final unpause
    /// happens only after the loading screen is gone and any opening dialogue has closed.
    /// </summary>
    public static IEnumerator NewLevel() {
        PauseGamePlay();

        // Platform availability decides the character. Single-character platforms lock switching
        // and force index 1 or 0. On a platform with both characters, switching is allowed only
        // when the level data also allows both; otherwise the level's single character is forced.
        switch (GameManager.CharsAvailableCurrPlatform) {
            case GameManager.GameLevelData.CharactersAvailableType.OnlyJudas:
                canSwitchChar = false;
                GameManager.game_user.char_selected = 1;
                break;
            case GameManager.GameLevelData.CharactersAvailableType.OnlyJesus:
                canSwitchChar = false;
                GameManager.game_user.char_selected = 0;
                break;
            case GameManager.GameLevelData.CharactersAvailableType.BothCharacters:
                canSwitchChar = GameManager.current_level_data.charactersAvailable == GameManager.GameLevelData.CharactersAvailableType.BothCharacters;
                if (!canSwitchChar) {
                    GameManager.game_user.char_selected = GameManager.current_level_data.charactersAvailable == GameManager.GameLevelData.CharactersAvailableType.OnlyJesus ? 0 : 1;
                }
                break;
        }
		
		// Special events override the platform choice: switching is off, OnlyJesus selects index
		// 0, and any other setting, including BothCharacters, selects index 1.
		if (GameManager.current_level_data.isSpecialEvent) {
			canSwitchChar = false;
			GameManager.game_user.char_selected = GameManager.current_level_data.charactersAvailable == GameManager.GameLevelData.CharactersAvailableType.OnlyJesus ? 0 : 1;
		}

		// A null player ends the coroutine here, leaving gameplay paused and level_loaded
		// unchanged.
		_instance._player = _instance.FindCurrentPlayer();
        if (_instance._player == null) {
            yield break;
        }
        _instance._player_model = _instance._player.GetComponent<ModelInfo>();

        ResetLevel();

		AudioManager.StopMusic();
		AudioManager.PlayMusic(GameManager.current_level_data.levelMusic, "Music", true);
		// Starts one randomly chosen ambient sound now; clearing the timer lets Update schedule
		// the next one once this sound stops.
		if (GameManager.current_level_data.ambientSoundsList != null && GameManager.current_level_data.ambientSoundsList.Count > 0) {
			ambientSoundTimer = null;
			int soundSelected = Random.Range(0, GameManager.current_level_data.ambientSoundsList.Count);
			currentAmbientSound = AudioManager.PlaySound(GameManager.current_level_data.ambientSoundsList[soundSelected], false, "SFX");
		}
		CameraAdaptable.SetZones(GameManager.current_level_data.secureZone, GameManager.current_level_data.collisionZone);
			// Perks are applied to both hero models, whichever is active, using the special-event
			// variant on event levels.
			if (GameManager.current_level_data.isSpecialEvent)
			{
				GameManager.game_user.ApplyUserPerksSpecialLevel(_instance._jesus_model, _instance._judas_model);
			} else{
				GameManager.game_user.ApplyUserPerks(_instance._jesus_model, _instance._judas_model);
			}

        GameUI.ConnectPlayerHealthBar();
		GameUI.ChangeUIbyChar(true);

        // Pausing again also freezes the animators of any objects now under the four paused
        // layers, including those added since the first call.
        PauseGamePlay();
        gameUIComponent = CameraAdaptable.cam_t.FindChild("GameUI").GetComponent<GameUI>();
        GameUI.ConnectBossHealthBar();

        if (GameManager.current_loading_screen) {
            GameManager.current_loading_screen.GetComponent<LoadingScreen>().Disappear();
        }

        // Bonus levels are duels; Update skips its win-condition checks for them.
        if (GameManager.current_level_data.isBonus) {
            GameUI.ShowDuelCountdown();
        }

        // Waits one frame at a time until the loading screen object is gone, so nothing below runs
        // while it is still on screen.
        while (GameManager.current_loading_screen) {
            yield return null;
        }

        Resources.UnloadUnusedAssets();

        // Waits in two phases: first until the dialog box becomes active, then until it is hidden
        // again. Without the first wait, the second loop would exit before the dialog had opened.
        if (GameManager.current_level_data != null && GameManager.current_level_data.beginLvlDialogue != null && GameManager.current_level_data.beginLvlDialogue.Count > 0) {
            GameUI.ShowDialog(GameManager.current_level_data.beginLvlDialogue);
            Transform _dialog = CameraAdaptable.cam_t.FindChild("GameUI/dialog_box");
            while (!_dialog.gameObject.activeSelf) {
                yield return null;
            }
            while (_dialog.gameObject.activeSelf) {
                yield return null;
            }
        }

        level_loaded = true;
        UnpauseGamePlay();
    }

    /// <summary>
    /// Puts every per-level value back to its start. NewLevel calls it before play; ResumeLevel
    /// does not, so a continue keeps score, time and progress.
    /// </summary>
    public static void ResetLevel() {
        CameraAdaptable.cam_t.GetComponent<FollowTarget>().SetNewTarget(game_player.transform);

        // Win conditions live on the shared level data, so their counters must be zeroed here or a
        // replay would start with the previous run's progress.
        if (GameManager.current_level_data.levelWinConditions == null) {
            GameManager.current_level_data.levelWinConditions = new List<GameManager.GameLevelData.LevelWinCondition>();
        }

        for (int a = 0; a < GameManager.current_level_data.levelWinConditions.Count; a++) {
            GameManager.current_level_data.levelWinConditions[a].winCount = 0;
            GameManager.current_level_data.levelWinConditions[a].lastPercentage = 0f;
        }

        PlayerInvencible(false);

        is_level_ended = false;
        step = -1;

        // Timers are created once and then reused; the level timer restarts from levelTime on each
        // reset.
        if (_instance.level_timer == null) {
            _instance.level_timer = new TimeManager.Timer(false, -1f);
        }
        _instance.level_timer.Reset(GameManager.current_level_data.levelTime);

        if (points_mult_timer == null) {
            points_mult_timer = new TimeManager.Timer(false, -1f);
        }
        if (combochain_timer == null) {
            combochain_timer = new TimeManager.Timer(false, -1f);
        }

        // Both timers are reset with -1, the same value ResetComboChain uses to close a chain.
        points_mult_timer.Reset(-1f);
        combochain_timer.Reset(-1f);

        _instance._level_points = 0;
        _instance._points_mult = 1;

        _instance.current_combochain_len = 0;
        max_combochain_len = 0;

		_instance._level_coins = 0;
        _instance._level_xp = 0;
        // already_damaged and the counters below go through static properties that all write to
        // _instance.
        already_damaged = false;
        hit_with_nohitcond = false;

        kill_count = 0;
        fatality_count = 0;
        _instance._fatality_list.Clear();

        // The spawner list is captured once per reset. NoMoreEnemies checks only these spawners,
        // and an empty list means that condition never passes.
        _instance.spawner_list = GameObjectUtil.FindAllObjectsOfTypeInScene<Spawner>();

        _instance._duel_score_zombie = 0;
        _instance._duel_score_player = 0;

		InputTouchManager.ResetLayerBlock();

		StateIAMove.FreeAllSlots();

        //boost weapon
        GameManager.GameLevelData.WeaponOffer[] _offers = GameManager.current_level_data.weaponOffers;
        // A boost weapon chosen in the menu is used only when its index fits the offers array; a
        // negative index means none was chosen.
        if (_offers != null && MainMenu.boostWeapon >= 0 && MainMenu.boostWeapon < _offers.Length) {
            SpawnInfo weaponFX = new SpawnInfo();
            weaponFX.spawnPath = _offers[MainMenu.boostWeapon].waeponPath;
            if (!string.IsNullOrEmpty(_offers[MainMenu.boostWeapon].weaponConfig)) {
                weaponFX.spawnConfigs = new List<string>();
                weaponFX.spawnConfigs.Add(_offers[MainMenu.boostWeapon].weaponConfig);
            }
            // The pooled weapon object is parented to the player and registered as
            // weapon_inventory. It is kept active but moved to 99999.9 on every axis, far outside
            // the play area, while the UI shows its thumbnail.
            GameObject inv_fx_go = PoolManager.GetPoolFX(weaponFX);
            if (inv_fx_go) {
                inv_fx_go.transform.parent = game_player.transform;
                game_player_model.SetGameObject("weapon_inventory", inv_fx_go);
                inv_fx_go.SetActive(true);
                inv_fx_go.transform.position = 99999.9f * Vector3.one;
                GameUI.ChangeWeaponInventory(_offers[MainMenu.boostWeapon].weaponThumb);
            }
        }
    }

    /// <summary>
    /// Continue after death: both heroes are deactivated and reset to their reference pose, and
    /// FindCurrentPlayer reactivates the selected one. Health is then refilled to maxHealth and
    /// play resumes without calling ResetLevel.
    /// </summary>
    public static void ResumeLevel() {
		if( _instance._judas_go ) {
			_instance._judas_go.SetActive ( false );
			_instance._judas_go.GetComponent<SetupCharacter> ().GetSkeletal ().RestoreRefPose();
			_instance._judas_go.GetComponent<SetupCharacter> ().GetStateHandler().EnableAllTransitions();
		}
		if( _instance._jesus_go ) {
			_instance._jesus_go.SetActive ( false );
			_instance._jesus_go.GetComponent<SetupCharacter> ().GetSkeletal ().RestoreRefPose();
			_instance._jesus_go.GetComponent<SetupCharacter> ().GetStateHandler().EnableAllTransitions();
		}
		
        _instance._player = _instance.FindCurrentPlayer();
		_instance._player_model = _instance._player.GetComponent<ModelInfo>();

		// Same availability rules as NewLevel, without the special-event override.
		switch (GameManager.CharsAvailableCurrPlatform) {
		case GameManager.GameLevelData.CharactersAvailableType.OnlyJudas:
			canSwitchChar = false;
			GameManager.game_user.char_selected = 1;
			break;
		case GameManager.GameLevelData.CharactersAvailableType.OnlyJesus:
			canSwitchChar = false;
			GameManager.game_user.char_selected = 0;
			break;
		case GameManager.GameLevelData.CharactersAvailableType.BothCharacters:
			canSwitchChar = GameManager.current_level_data.charactersAvailable == GameManager.GameLevelData.CharactersAvailableType.BothCharacters;
			if (!canSwitchChar) {
				GameManager.game_user.char_selected = GameManager.current_level_data.charactersAvailable == GameManager.GameLevelData.CharactersAvailableType.OnlyJesus ? 0 : 1;
			}
			break;
		}

		GameUI.ChangeUIbyChar(true);
		
		AudioManager.StopMusic();
		AudioManager.PlayMusic(GameManager.current_level_data.levelMusic, "Music", true);
		
		
		if( _instance._judas_go ) {
			_instance._judas_model.SetFloat("health", _instance._judas_model.GetFloat("maxHealth"));
			_instance._judas_go.GetComponent<SetupCharacter> ().GetAnimator ().SetTrigger("restart");
		}
		if( _instance._jesus_go ) {
			_instance._jesus_model.SetFloat("health", _instance._jesus_model.GetFloat("maxHealth"));
			_instance._jesus_go.GetComponent<SetupCharacter> ().GetAnimator ().SetTrigger("restart");
		}
		
		
        // Gives the resumed player the continue invincibility effect on its ki_socket, plus the
        // water effect.
        SetupCharacter _p = game_player.GetComponent<SetupCharacter>();
        if (_p) {
            StateHandler _sh = game_player.GetComponent<StateHandler>();
            _sh.EnableAllTransitions();

            SpawnInfo invencibleFX = new SpawnInfo();
            invencibleFX.spawnPath = "FX/powup_defence";
            invencibleFX.spawnConfigs = new List<string>(1);
            invencibleFX.spawnConfigs.Add("fx/continue_invencible");
            invencibleFX.spawnParent = _p.transform;
            invencibleFX.spawnLocally = true;
            invencibleFX.spawnSocket = "ki_socket";
            FX.SpawnNewFX(invencibleFX);
            _p.DoWaterEffect();
        }
        // Puts step back to -1 so that the next level end restarts the NextStep sequence at stage
        // 0.
        is_level_ended = false;
        step = -1;

        // Fades out the game-over overlay that DoEndLevelAnim faded in for a dead player.
        GameUI.GameOverFadeOut();
        UnpauseGamePlay();
    }

    /// <summary>
    /// Does nothing when no player model can be found.
    /// </summary>
    public static void PlayerInvencible(bool _invencible) {
        if (!game_player_model) {
            return;
        }
        game_player_model.SetFlag("is_invencible", _invencible);
    }

    /// <summary>
    /// Stops after the frame that ends the level, so NextStep is called from here only once per
    /// ending; ResumeLevel clears is_level_ended so checking starts again.
    /// </summary>
    void Update() {
        if (is_level_ended) {
            return;
        }

        // Ambient loop: when the wait timer elapses, a random sound starts and the timer is
        // dropped. When there is no timer and the last sound has stopped, a new timer starts with
        // a random delay within SoundDelayRange.
        if (GameManager.current_level_data.ambientSoundsList != null && GameManager.current_level_data.ambientSoundsList.Count > 0) {
            if (ambientSoundTimer != null && ambientSoundTimer.HasElapsed()) {
                ambientSoundTimer = null;
                int soundSelected = Random.Range(0, GameManager.current_level_data.ambientSoundsList.Count);
                currentAmbientSound = AudioManager.PlaySound(GameManager.current_level_data.ambientSoundsList[soundSelected], false, "SFX");
            } else if (ambientSoundTimer == null && !currentAmbientSound.isPlaying) {
                ambientSoundTimer = new TimeManager.Timer(true, -1f);
                float soundTime = Random.Range(GameManager.current_level_data.SoundDelayRange.x, GameManager.current_level_data.SoundDelayRange.y);
                ambientSoundTimer.Reset(soundTime);
            }

        }

        // An open chain whose window has elapsed is closed and folded into max_combochain_len.
        if (current_combochain_len > 0 && combochain_timer.HasElapsed()) {
            ResetComboChain();
        }

        // Duel levels skip this block; they end only through ResetNextDuel.
        if (!IsDuelLevel()) {
            // A level with no win conditions never counts as completed. The loop stops at the
            // first unmet condition, so later conditions, and the NoHit side effect, are not
            // checked that frame.
            level_completed = GameManager.current_level_data.levelWinConditions.Count > 0;
            for (int a = 0; level_completed && a < GameManager.current_level_data.levelWinConditions.Count; a++) {
                level_completed = level_completed && IsObjectiveCompleted(a);
            }

            // Zero health counts as death only when switching is off; with switching allowed, zero
            // health does not end the level here.
            playerIsDead = game_player_model.GetFloat("health") <= 0f && !canSwitchChar;

            // Running out of time, death, a NoHit breach or completion ends the level, but never
            // while gameplay is paused.
            is_level_ended = (level_time_remaining <= 0f || playerIsDead || hit_with_nohitcond || level_completed);
            is_level_ended = is_level_ended && !TimeManager.pause_game;
        }

        if (is_level_ended) {
            if (playerIsDead) {
                GameUI.ShowFlash(0.2f, Color.red);
            }
            NextStep();
        }
    }

    public static bool IsLevelCompleted() {
        return level_completed;
    }

    public static bool IsPlayerDead() {
        return playerIsDead;
    }

    public static bool IsLevelEnded() {
        return is_level_ended;
    }

    public static bool IsDoingFatality() {
        return game_player_model != null && game_player_model.GetFlag("doing_fatality");
    }

    /// <summary>
    /// Returns false for an index past the list or when no instance exists. Counted goals pass at
    /// the target: winCount 5 against winValue 5 passes, 4 does not.
    /// </summary>
    public static bool IsObjectiveCompleted(int objective_id) {
        if (_instance == null) {
            return false;
        }

        bool _ret = false;

        if (objective_id < GameManager.current_level_data.levelWinConditions.Count) {
            GameManager.GameLevelData.LevelWinCondition _win_condition = GameManager.current_level_data.levelWinConditions[objective_id];
            switch (_win_condition.winCondition) {
                case GameManager.GameLevelData.WinConditionType.JustSurvive:
                    _ret = (level_time_remaining <= 0f);
                    break;
                // A spawner blocks completion only when it matches winTag by tag, name or model
                // flag, is active in the hierarchy and is not completed; the loop stops at the
                // first blocker. An empty spawner list leaves the result false.
                case GameManager.GameLevelData.WinConditionType.NoMoreEnemies:
                    foreach(Spawner _spawner in _instance.spawner_list) {
                        ModelInfo _spawned_mi = _spawner.GetComponent<ModelInfo>();
                        bool _has_tag = _spawner.gameObject.tag == _win_condition.winTag ||
                                        _spawner.name == _win_condition.winTag ||
                                        (_spawned_mi && _spawned_mi.GetFlag(_win_condition.winTag));
                        _ret = !_has_tag || !_spawner.gameObject.activeInHierarchy || _spawner.IsCompleted();
                        if (!_ret) {
                            break;
                        }
                    }
                    break;
                // Side effect: records whether the player was hit, which Update uses to end the
                // level early.
                case GameManager.GameLevelData.WinConditionType.NoHit:
                    _ret = !already_damaged;
                    hit_with_nohitcond = already_damaged;
                    break;
                case GameManager.GameLevelData.WinConditionType.KillEnemiesType:
                case GameManager.GameLevelData.WinConditionType.PickItems:
                case GameManager.GameLevelData.WinConditionType.UseSpecialAttack:
                case GameManager.GameLevelData.WinConditionType.DoFatality:
                    _ret = _win_condition.winCount >= _win_condition.winValue;
                    break;
                case GameManager.GameLevelData.WinConditionType.GetPoints:
                    _ret = level_points >= _win_condition.winValue;
                    break;
                case GameManager.GameLevelData.WinConditionType.GetCoins:
                    _ret = level_coins >= _win_condition.winValue;
                    break;
            }
        }

        return _ret;
    }

    /// <summary>
    /// Progress from 0 to 1 for the UI. Counted goals divide progress by the target, so 3 of 5
    /// gives 0.6, and a target of 0 gives 1 because winCount &gt;= 0. Pass/fail goals report only 0
    /// or 1.
    /// </summary>
    public static float getObjectivePercentage(int objective_id) {
        if (_instance == null) {
            return 0f;
        }

        float _ret = 0f;

        if (objective_id < GameManager.current_level_data.levelWinConditions.Count) {
            GameManager.GameLevelData.LevelWinCondition _win_condition = GameManager.current_level_data.levelWinConditions[objective_id];
            switch (_win_condition.winCondition) {
                case GameManager.GameLevelData.WinConditionType.JustSurvive:
                    _ret = (level_time_remaining <= 0f) ? 1f : 0f;
                    break;
                case GameManager.GameLevelData.WinConditionType.NoMoreEnemies:
                    foreach (Spawner _spawner in _instance.spawner_list) {
                        ModelInfo _spawned_mi = _spawner.GetComponent<ModelInfo>();
                        bool _has_tag = _spawner.gameObject.tag == _win_condition.winTag ||
                                        _spawner.name == _win_condition.winTag ||
                                        (_spawned_mi && _spawned_mi.GetFlag(_win_condition.winTag));
                        if (!_has_tag || !_spawner.gameObject.activeInHierarchy || _spawner.IsCompleted()) {
                            _ret = 1f;
                        } else {
                            _ret = 0f;
                            break;
                        }
                    }
                    break;
                // NoHit shows full progress only after time has run out without damage; during
                // play it reads 0.
                case GameManager.GameLevelData.WinConditionType.NoHit:
                    if (level_time_remaining <= 0f) {
                        _ret = already_damaged ? 0f : 1f;
                    } else {
                        _ret = 0f;
                    }
                    break;
                case GameManager.GameLevelData.WinConditionType.KillEnemiesType:
                case GameManager.GameLevelData.WinConditionType.PickItems:
                case GameManager.GameLevelData.WinConditionType.UseSpecialAttack:
                case GameManager.GameLevelData.WinConditionType.DoFatality:
                    _ret = _win_condition.winCount >= _win_condition.winValue ? 1f : (float)_win_condition.winCount/(float)_win_condition.winValue;
                    break;
                case GameManager.GameLevelData.WinConditionType.GetPoints:
                    _ret = level_points >= _win_condition.winValue ? 1f : (float)level_points/(float)_win_condition.winValue;
                    break;
                case GameManager.GameLevelData.WinConditionType.GetCoins:
                    _ret = level_coins >= _win_condition.winValue ? 1f : (float)level_coins/(float)_win_condition.winValue;
                    break;
            }
        }

        return _ret;
    }

    /// <summary>
    /// Finds or creates the hero objects and activates the one matching char_selected. Returns that
    /// object, which is null if that character was not created; NewLevel checks for this.
    /// </summary>
    GameObject FindCurrentPlayer() {
        // The default spawn point is the camera position flattened to z 0; a hero found in the
        // Heros layer replaces it with that hero's position.
        Vector3 _new_player_pos = CameraAdaptable.cam_t.position;
        _new_player_pos.z = 0f;

		bool create_jesus = (GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.BothCharacters || GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.OnlyJesus);
		bool create_judas = (GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.BothCharacters || GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.OnlyJudas);

		// Special events override the platform: OnlyJudas creates only _judas_go, while both
		// OnlyJesus and BothCharacters create only _jesus_go.
		if (GameManager.current_level_data.isSpecialEvent) {
			switch( GameManager.current_level_data.charactersAvailable ) {
			case GameManager.GameLevelData.CharactersAvailableType.OnlyJudas:
				create_jesus = false;
				create_judas = true;
				break;
			case GameManager.GameLevelData.CharactersAvailableType.OnlyJesus:
				create_jesus = true;
				create_judas = false;
				break;
			case GameManager.GameLevelData.CharactersAvailableType.BothCharacters:
				create_jesus = true;
				create_judas = false;
				break;
			}
		}

		// Heroes are first looked up among the Heros children by the names Jesus and Judas, so
		// objects already there are reused instead of being instantiated again.
		if ( !_jesus_go || !_judas_go ) {
			for (int i = 0; i < LayerManager.GetChildCount ("Heros"); i++) {
				GameObject go = LayerManager.GetChildByIdx (i, "Heros").gameObject;
				if ( go ) {
					if( go.name == "Jesus" ) {
						_jesus_go = go;
						_jesus_model = _jesus_go.GetComponent<ModelInfo>();
						_new_player_pos = _jesus_go.transform.position;
					} else if( go.name == "Judas" ) {
						_judas_go = go;
						_judas_model = _judas_go.GetComponent<ModelInfo>();
						_new_player_pos = _judas_go.transform.position;
					}
				}
			}
		}

		// New heroes get the names the lookup above expects, and start active only when selected.
		if( !_jesus_go && create_jesus ) {
			_jesus_go = (GameObject)Instantiate(Resources.Load("Players/JesusPlayer"));
			_jesus_go.name = "Jesus";
			_jesus_model = _jesus_go.GetComponent<ModelInfo>();
			_jesus_go.transform.position = _new_player_pos;
			_jesus_go.SetActive(GameManager.game_user.char_selected == 0);
		}
		if( !_judas_go && create_judas ) {
			_judas_go = (GameObject)Instantiate(Resources.Load("Players/JudasPlayer"));
			_judas_go.name = "Judas";
			_judas_model = _judas_go.GetComponent<ModelInfo>();
			_judas_go.transform.position = _new_player_pos;
			_judas_go.SetActive(GameManager.game_user.char_selected == 1);
		}

		// The selected character is shown and the other hidden when the selected one is allowed;
		// otherwise Jesus is shown if allowed, else Judas. Example: char_selected 1 on a
		// Jesus-only setup falls to the third branch and shows _jesus_go.
		if( GameManager.game_user.char_selected == 0 && create_jesus ) {
			if( _jesus_go && !_jesus_go.activeSelf ) {
				_jesus_go.SetActive(true);
			}
			if( _judas_go && _judas_go.activeSelf ) {
				_judas_go.SetActive(false);
			}
		} else if( GameManager.game_user.char_selected == 1 && create_judas ) {
			if( _jesus_go && _jesus_go.activeSelf ) {
				_jesus_go.SetActive(false);
			}
			if( _judas_go && !_judas_go.activeSelf ) {
				_judas_go.SetActive(true);
			}
		} else if ( create_jesus ) {
			if( _jesus_go && !_jesus_go.activeSelf ) {
				_jesus_go.SetActive(true);
			}
			if( _judas_go && _judas_go.activeSelf ) {
				_judas_go.SetActive(false);
			}
		} else {
			if( _jesus_go && _jesus_go.activeSelf ) {
				_jesus_go.SetActive(false);
			}
			if( _judas_go && !_judas_go.activeSelf ) {
				_judas_go.SetActive(true);
			}
		}

		// Re-enables every BoxCollider2D under each allowed hero's skeleton.
		if( create_judas ) {
			foreach( BoxCollider2D _box in _judas_go.GetComponent<SetupCharacter>().GetSkeletal().GetComponentsInChildren<BoxCollider2D>() ) {
				_box.enabled = true;
			}
		}
		if( create_jesus ) {
			foreach( BoxCollider2D _box in _jesus_go.GetComponent<SetupCharacter>().GetSkeletal().GetComponentsInChildren<BoxCollider2D>() ) {
				_box.enabled = true;
			}
		}
		
		// Writes through _instance rather than this, which is why Awake sets _instance first.
		_instance._player_model = GameManager.game_user.char_selected == 0 ? _jesus_model : _judas_model;

		return GameManager.game_user.char_selected == 0 ? _jesus_go : _judas_go;
    }

    /// <summary>
    /// Lazily finds the player when the cached object is missing or destroyed; returns null without
    /// an instance.
    /// </summary>
    public static GameObject game_player {
        get {
            if (!_instance) {
                return null;
            }
            if (!_instance._player) {
                _instance._player = _instance.FindCurrentPlayer();
            }
            return _instance._player;
        }
    }

    /// <summary>
    /// The model is cached separately and rebuilt from the player object when missing.
    /// </summary>
    public static ModelInfo game_player_model {
        get {
            if (!_instance) {
                return null;
            }
            if (!_instance._player_model) {
                if (!_instance._player) {
                    _instance._player = _instance.FindCurrentPlayer();
                }
                _instance._player_model = _instance._player ? _instance._player.GetComponent<ModelInfo>() : null;
            }
            return _instance._player_model;
        }
    }
	
	public static ModelInfo jesus_model {
		get {
			return _instance._jesus_model;
		}
	}
	public static ModelInfo judas_model {
		get {
			return _instance._judas_model;
		}
	}

	/// <summary>
	/// Reads 0 without an instance or timer; the setter restarts the level timer with the given
	/// remaining time.
	/// </summary>
	public static float level_time_remaining {
        get { return _instance != null && _instance.level_timer != null ? _instance.level_timer.Remaining() : 0f; }
        set { if (_instance != null && _instance.level_timer != null) { _instance.level_timer.Reset(value); } }
    }

    public static float level_time_elapsed {
        get { return _instance == null || _instance.level_timer == null ? 0f : _instance.level_timer.ElapsedTime(); }
    }

    public static int points_mult {
        get { return _instance._points_mult; }
        set { _instance._points_mult = value; }
    }
    public static int combochainValue {
        get { return _instance.current_combochain_len; }
    }

    /// <summary>
    /// Highest chain reached this level; ResetComboChain raises it when a chain closes.
    /// </summary>
    public static int max_combochain_len {
        get { return _instance._max_combochain_len; }
        set { _instance._max_combochain_len = value; }
    }

    /// <summary>
    /// Score multiplier for a chain length. Lengths up to 2 give 1; each further link adds 0.25, so
    /// 6 gives 2 and 18 gives 5. Length 19 jumps to 7, and 20 or more give 10.
    /// </summary>
    private static float GetCombochainMult(int chain_len) {
        if (chain_len == 19) {
            return 7f;
        } else if (chain_len >= 20) {
            return 10f;
        }
        return 1f + Mathf.Max(0f, (chain_len-2) * chain_mult_inc);
    }

    /// <summary>
    /// Window to extend the chain after a kill: length 1 gives 1 + 18 × 0.25 = 5.5, length 15 gives
    /// 2, and 19 or more stay at 1.
    /// </summary>
    private static float GetCombochainOpenTime(int chain_len) {
        return 1f + Mathf.Max(0f, (19-chain_len) * chain_opentime_inc);
    }

    /// <summary>
    /// Closes the running chain. Achievement progress is reported only when the chain beats the
    /// third combo achievement's stored value, rounded, plus one. Example: 9.6 rounds to 10, plus 1
    /// is 11, so a chain of 12 reports and 11 does not.
    /// </summary>
    public static void ResetComboChain() {
        combochain_timer.Reset(-1f);
        SocialManager.MutantAchievement _current_ach = GameManager.game_user.UserAchievement("com.veldezo.fistofjesus.ach.combo02");
        int _real_current = (int) Mathf.Round(_current_ach.currentValue) + 1;
        if (_real_current < _instance.current_combochain_len) {
            SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.combo00", _instance.current_combochain_len);
            SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.combo01", _instance.current_combochain_len);
            SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.combo02", _instance.current_combochain_len);
        }
        // Folds the finished chain into the level maximum; a chain of length zero changes nothing.
        if (_instance != null && _instance.current_combochain_len > 0) {
            max_combochain_len = Mathf.Max(max_combochain_len, _instance.current_combochain_len);
            _instance.current_combochain_len = 0;
        }
    }

    /// <summary>
    /// The setter treats the written value as the raw new total, takes the difference from the
    /// current score and scales only that gain, so callers write level_points += n.
    /// </summary>
    public static int level_points {
        get {return _instance != null ? _instance._level_points : 0;}
        set {
            // Ignored when there is no player or instance; game_player already returns null when
            // _instance is missing.
            if (game_player == null || _instance == null) {
                return;
            }

            if (_instance.judas_animator == null) {
                _instance.judas_animator = game_player.GetComponent<SetupCharacter>().GetAnimator();
            }

            // Example: a gain of 100 with points_mult 2 active and an open chain of 6 (×2) becomes
            // 400. A fatality doubles that, and fatality.pts_mult counts only above 1. The final
            // cast truncates toward zero.
            float _final_new_pts = value - _instance._level_points;
            // Each multiplier applies only while its timer runs. The knockout factor depends on
            // attack_idx being below zero, and weapon.pts_mult counts only while a weapon is held.
            _final_new_pts *= points_mult_timer.HasElapsed() ? 1f : points_mult;
            _final_new_pts *= combochain_timer.HasElapsed() ? 1f : GetCombochainMult(_instance.current_combochain_len);
            if (IsDoingFatality()) {
                _final_new_pts *= _instance.points_fatality_mult;
                _final_new_pts *= Mathf.Max (1f, game_player_model.GetFloat("fatality.pts_mult"));
            }
            if (_instance.judas_animator) {
                _final_new_pts *= _instance.judas_animator.GetFloat("attack_idx")<0f ? _instance.points_knockout_mult : 1f;
            }
            if (game_player_model.GetGameObject("weapon") != null) {
                _final_new_pts *= Mathf.Max (1f, game_player_model.GetFloat("weapon.pts_mult"));
            }

            _instance._level_points += (int) _final_new_pts;
        }
    }

    public static int level_coins {
        get { return _instance._level_coins; }
        set { _instance._level_coins = value; }
    }

    public static int level_xp {
        get { return _instance._level_xp; }
        set { _instance._level_xp = value; }
    }

    public static int level_relics {
        get { return _instance._level_relics; }
        set { _instance._level_relics = value; }
    }

    /// <summary>
    /// Set by PlayerDamaged and read by the NoHit condition.
    /// </summary>
    public static bool already_damaged {
        get { return _instance._already_damaged; }
        set { _instance._already_damaged = value; }
    }

    public static int kill_count {
        get { return _instance._kill_count; }
        set { _instance._kill_count = value; }
    }

    public static int fatality_count {
        get { return _instance._fatality_count; }
        set { _instance._fatality_count = value; }
    }

    public static int fatality_diff_count {
        get { return _instance._fatality_list.Count; }
    }

    public static int weapon_count {
        get { return _instance ? _instance._weapon_count : 0; }
        set {
            if (!_instance) {
                return;
            }
            _instance._weapon_count = value;
        }
    }

    /// <summary>
    /// Counts a picked item toward every PickItems condition whose winTag matches the item's tag,
    /// name or a model flag, only while time remains. Unlike kills, an empty winTag is not treated
    /// as match-anything here.
    /// </summary>
    public static void ItemPicked(GameObject _item) {
        if (_instance == null) {
            return;
        }

        ModelInfo _mi = _item.GetComponent<ModelInfo>();

        for (int a=0; a < GameManager.current_level_data.levelWinConditions.Count; a++) {
            if (GameManager.current_level_data.levelWinConditions[a].winCondition == GameManager.GameLevelData.WinConditionType.PickItems) {
                bool _has_tag = (level_time_remaining > 0f) &&
                                (_item.gameObject.tag == GameManager.current_level_data.levelWinConditions[a].winTag ||
                                 _item.name == GameManager.current_level_data.levelWinConditions[a].winTag ||
                                (_mi && _mi.GetFlag(GameManager.current_level_data.levelWinConditions[a].winTag)));

                if (_has_tag) {
                    GameManager.current_level_data.levelWinConditions[a].winCount++;
                }
            }
        }
    }

    /// <summary>
    /// Each reported kill updates the kill counter, the achievements, matching KillEnemiesType
    /// conditions and the combo chain.
    /// </summary>
    public static void EnemyKilled(GameObject _enemy) {
        if (_instance == null) {
            return;
        }

        // Objects tagged Item are left out of kill_count but still extend the combo and count
        // toward achievements and conditions.
        if (_enemy.tag != "Item") {
            kill_count++;
        }

        // Progress is the third kill achievement's stored value, rounded, plus one, reported to
        // all three kill achievements.
        SocialManager.MutantAchievement _current_ach = GameManager.game_user.UserAchievement("com.veldezo.fistofjesus.ach.zombiekill02");
        int _real_current = (int) Mathf.Round(_current_ach.currentValue) + 1;
        SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.zombiekill00", _real_current);
        SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.zombiekill01", _real_current);
        SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.zombiekill02", _real_current);

        ModelInfo _mi = _enemy.GetComponent<ModelInfo>();

        for (int a=0; a < GameManager.current_level_data.levelWinConditions.Count; a++) {
            if (GameManager.current_level_data.levelWinConditions[a].winCondition == GameManager.GameLevelData.WinConditionType.KillEnemiesType) {
                // An empty winTag counts any kill; otherwise the enemy must match by tag, name or
                // model flag. Kills after time runs out are ignored.
                bool _has_tag = (level_time_remaining > 0f) && 
                                (string.IsNullOrEmpty(GameManager.current_level_data.levelWinConditions[a].winTag) || 
                                 (_enemy.gameObject.tag == GameManager.current_level_data.levelWinConditions[a].winTag ||
                                 _enemy.name == GameManager.current_level_data.levelWinConditions[a].winTag ||
                                 (_mi && _mi.GetFlag(GameManager.current_level_data.levelWinConditions[a].winTag))));
                if(_has_tag) {
                    GameManager.current_level_data.levelWinConditions[a].winCount++;
                }
            }
        }

        // Each kill lengthens the chain and reopens its window, which shrinks as the chain grows.
        _instance.current_combochain_len++;
        combochain_timer.Reset(GetCombochainOpenTime(_instance.current_combochain_len));
    }

    /// <summary>
    /// Runs on _instance, so an instance must already exist.
    /// </summary>
    public static void SwitchCharacter() {
        _instance.StartCoroutine(_instance.DoCharacterSwitch());
    }

    /// <summary>
    /// The character index flips between 0 and 1. Gameplay is paused for the whole switch, but both
    /// heroes' animators are set back to speed 1 so their switch animations still play.
    /// </summary>
    IEnumerator DoCharacterSwitch() {
        if (!_instance) {
            Initialize();
        }

        GameManager.game_user.char_selected = (GameManager.game_user.char_selected+1) % 2;

        isDoingSwitchChar = true;
        PauseGamePlay();

        GameObject prev_player = _player;
        SetupCharacter prev_char = prev_player.GetComponent<SetupCharacter>();
        GameObject next_player = GameManager.game_user.char_selected == 0 ? _jesus_go : _judas_go;
        SetupCharacter next_char = next_player.GetComponent<SetupCharacter>();

        next_player.transform.position = prev_player.transform.position;
        prev_char.GetAnimator().speed = 1f;
        next_char.GetAnimator().speed = 1f;

        next_char.GetSkeletal().isMirror = prev_char.GetSkeletal().isMirror;

        // The death check chooses the exit animation and decides whether the old hero stays
        // visible.
        bool char_is_dead = _player_model.GetFloat("health") <= 0f;

        prev_char.GetStateHandler().TriggerTransition("go_switch_" + (char_is_dead ? "death" : "out"));
        bool out_anim_playing = false;
        // Waits at least one frame, then until the state handler leaves the switching-out action
        // or the current state reaches normalizedTime 1.
        do {
            yield return null;
            out_anim_playing = prev_char.GetStateHandler().QueryAction(char_is_dead ? "IsSwitchingDeath" : "IsSwitchingOut") && prev_char.GetStateHandler().GetCurrentState().normalizedTime < 1f;
        } while (out_anim_playing);

        // From here _player and _player_model refer to the incoming hero, so the invincibility
        // flag below lands on the new character.
        _player = next_player;
        _player_model = next_player.GetComponent<ModelInfo>();
        CameraAdaptable.cam_t.GetComponent<FollowTarget>().SetNewTarget(next_player.transform);

        // A living hero has its effects paused and is hidden and reset to its reference pose; a
        // dead hero stays in the scene.
        if (!char_is_dead) {
			FX[] all_subFX = prev_player.GetComponentsInChildren<FX>(true);
			foreach(FX sub_fx in all_subFX) {
				sub_fx.PauseFX();
			}

			prev_player.SetActive(false);
			prev_char.GetSkeletal().RestoreRefPose();
        } else {
            _player_model.SetFlag("is_invencible", true);
        }

		GameUI.ConnectPlayerHealthBar();
		GameUI.ChangeUIbyChar(false);

		// Activated at scale zero so it stays invisible until the switch-in state starts, then
		// restored to full scale.
		next_player.SetActive(true);
        next_player.transform.localScale = Vector3.zero;

        next_char.GetStateHandler().TriggerTransition("go_switch_in");
        while (!next_char.GetStateHandler().QueryAction("IsSwitchingIn")) {
            yield return null;
        }

        next_player.transform.localScale = Vector3.one;
        // Waits at least one frame, then until the switch-in action ends.
        do {
            yield return null;
        } while (next_char.GetStateHandler().QueryAction("IsSwitchingIn"));

        // After replacing a dead hero, the newcomer gets its state transitions enabled and the
        // continue invincibility effect, as in ResumeLevel.
        if (char_is_dead) {
            SetupCharacter _p = _player.GetComponent<SetupCharacter>();
            if (_p) {
                StateHandler _sh = _player.GetComponent<StateHandler>();
                _sh.EnableAllTransitions();

                SpawnInfo invencibleFX = new SpawnInfo();
                invencibleFX.spawnPath = "FX/powup_defence";
                invencibleFX.spawnConfigs = new List<string>(1);
                invencibleFX.spawnConfigs.Add("fx/continue_invencible");
                invencibleFX.spawnParent = _p.transform;
                invencibleFX.spawnLocally = true;
                invencibleFX.spawnSocket = "ki_socket";
                FX.SpawnNewFX(invencibleFX);
            }
        }
		_player.GetComponent<SetupCharacter>().DoWaterEffect();
        foreach (BoxCollider2D _box in  next_char.GetSkeletal().GetComponentsInChildren<BoxCollider2D>()) {
            _box.enabled = true;
        }

        UnpauseGamePlay();

        // Cleared only at the very end of the coroutine, after unpausing.
        isDoingSwitchChar = false;
    }

    /// <summary>
    /// Counts a special attack toward UseSpecialAttack conditions; an empty winTag accepts any
    /// type, and none count once time has run out.
    /// </summary>
    public static void DoneSpecialAttack(string _special_type) {
        if (_instance == null) {
            return;
        }

        for (int a=0; a < GameManager.current_level_data.levelWinConditions.Count; a++) {
            if (GameManager.current_level_data.levelWinConditions[a].winCondition == GameManager.GameLevelData.WinConditionType.UseSpecialAttack) {
                bool _has_tag = (level_time_remaining > 0f) && (string.IsNullOrEmpty(GameManager.current_level_data.levelWinConditions[a].winTag) || _special_type == GameManager.current_level_data.levelWinConditions[a].winTag);
                if(_has_tag) {
                    GameManager.current_level_data.levelWinConditions[a].winCount++;
                }
            }
        }
    }

    /// <summary>
    /// Every fatality raises fatality_count, and a new type name is also added to the distinct
    /// list; matching DoFatality conditions count only while time remains.
    /// </summary>
    public static void DoneFatality(string _fatality_type) {
        if (_instance == null) {
            return;
        }
        // Only this one type reports achievement progress, using the third such achievement's
        // stored value, rounded, plus one.
        if (_fatality_type == "Heart Attack") {
            SocialManager.MutantAchievement _current_ach = GameManager.game_user.UserAchievement("com.veldezo.fistofjesus.ach.fatheart02");
            int _real_current = (int) Mathf.Round(_current_ach.currentValue) + 1;
            SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.fatheart00", _real_current);
            SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.fatheart01", _real_current);
            SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.fatheart02", _real_current);
        }
        fatality_count++;
        if (!_instance._fatality_list.Contains(_fatality_type)) {
            _instance._fatality_list.Add(_fatality_type);
        }

        for (int a=0; a < GameManager.current_level_data.levelWinConditions.Count; a++) {
            if (GameManager.current_level_data.levelWinConditions[a].winCondition == GameManager.GameLevelData.WinConditionType.DoFatality) {
                bool _has_tag = (level_time_remaining > 0f) && (string.IsNullOrEmpty(GameManager.current_level_data.levelWinConditions[a].winTag) || _fatality_type == GameManager.current_level_data.levelWinConditions[a].winTag);
                if(_has_tag) {
                    GameManager.current_level_data.levelWinConditions[a].winCount++;
                }
            }
        }
    }

    /// <summary>
    /// Any hit, whatever its damage, marks the level as damaged and closes the combo chain.
    /// </summary>
    public static void PlayerDamaged(float _damage) {
        if (_instance == null) {
            return;
        }

        already_damaged = true;

        ResetComboChain();
    }

    public static void WeaponPicked(string _weapon_type) {
        weapon_count++;
    }

    public static void ObjectDestroyed(string _object_destroyed) {
        
    }

    public static bool IsTutorialLevel() {
        return (GameManager.current_level_data == null ? false : GameManager.current_level_data.isTutorial);
    }

    /// <summary>
    /// Registers the opponent that ScoreDuel and ResetNextDuel drive.
    /// </summary>
    public static void RegisterZombieDuel(GameObject _zombie) {
        if (_instance) {
            _instance.duel_zombie = _zombie;
        }
    }

    public static int duel_score_zombie {
        get { return _instance ? _instance._duel_score_zombie : 0; }
    }

    public static int duel_score_player {
        get { return _instance ? _instance._duel_score_player : 0; }
    }

    public static bool IsDuelLevel() {
        return (GameManager.current_level_data == null ? false : GameManager.current_level_data.isBonus);
    }

    public static void OpenDuel() {
        if (_instance) {
            _instance.duel_open = true;
        }
    }

    public static bool IsDuelOpen() {
        return _instance ? _instance.duel_open : false;
    }

    /// <summary>
    /// Scores only an open round: the loser enters go_duel_dead, the round closes and the UI moves
    /// on; calls while the round is closed do nothing.
    /// </summary>
    public static void ScoreDuel(bool player_wins) {
        if (_instance.duel_open) {
            if (player_wins) {
                _instance._duel_score_player++;
                _instance.duel_zombie.GetComponent<StateHandler>().TriggerTransition("go_duel_dead");
            } else {
                _instance._duel_score_zombie++;
                _instance._player.GetComponent<StateHandler>().TriggerTransition("go_duel_dead");
            }
            _instance.duel_open = false;
            GameUI.GoNextDuel(player_wins);
        }
    }

    /// <summary>
    /// The first side to reach 3 wins ends the duel, and completion requires the player to be that
    /// side. Returns true when another round follows, after both fighters go back to idle with
    /// their weapons hidden. Example: 3–1 ends completed, 2–3 ends failed, 2–2 continues.
    /// </summary>
    public static bool ResetNextDuel() {
        is_level_ended = duel_score_player == 3 || duel_score_zombie == 3;
        level_completed = duel_score_player == 3;
        // Duels never count as a death, so NextStep does not show the continue menu.
        playerIsDead = false;
        if (is_level_ended) {
            NextStep();
        } else {
            if (_instance && _instance.duel_zombie) {
                _instance.duel_zombie.GetComponent<StateHandler>().TriggerTransition("go_duel_idle");
                _instance.duel_zombie.GetComponent<ModelInfo>().GetGameObject("weapon").SetActive(false);
            }
            if (_instance && _instance._player) {
                _instance._player.GetComponent<StateHandler>().TriggerTransition("go_duel_idle");
                _instance._player.GetComponent<ModelInfo>().GetGameObject("weapon").SetActive(false);
            }
        }
        return !is_level_ended;
    }

    public static bool IsSpecialLevel() {
        return GameManager.current_level_data == null ? false : GameManager.current_level_data.isSpecialEvent;
    }

    /// <summary>
    /// Advances the end sequence: 0 end animation, 1 continue menu, 2 banner, 3 end dialogue, 4 and
    /// above result menus. Stages with nothing to show call NextStep themselves; the others wait
    /// for another call. Example: a completed level with no end dialogue runs 0 and 1 at once, then
    /// waits at 2.
    /// </summary>
    public static void NextStep() {
        step++;

        if (_instance == null) {
            return;
        }

        switch(step) {
            case 0:
                DoEndLevelAnim();
                break;
            case 1:
                ShowMenuContinue();
                break;
            case 2:
                GameUI.ShowBanner();
                break;
            case 3:
                DoEndLevelDialog();
                break;
            default:
                DoEndLevel();
                break;
        }
    }

    /// <summary>
    /// A surviving player hears the completion or failure sound and moves straight on; a dead
    /// player gets the game-over fade, and the sequence waits there.
    /// </summary>
    static void DoEndLevelAnim() {
        AudioManager.PlayMusic(MainMenu.GetMainMenuMusic(), "Music", false);
        if (!playerIsDead) {
            AudioManager.PlaySound(level_completed ? AudioManager.game_sounds.nivelCompletado : AudioManager.game_sounds.muerteJugador, false, "SFX");
        }

        if (level_completed) {
            NextStep();
        } else if (!playerIsDead) {
            NextStep();
        } else {
            GameUI.GameOverFadeIn();
        }
    }

    /// <summary>
    /// Only a dead player gets the continue menu and coin counter; everyone else passes straight
    /// through.
    /// </summary>
    static void ShowMenuContinue() {
        PauseGamePlay();

        if (playerIsDead) {
            MainMenu.GoToMenu("Menu.Continue", true);
            MainMenu.GoToMenu("Menu.CoinCounter", false);
        } else {
            NextStep();
        }
    }

    /// <summary>
    /// The end dialogue is shown only for a completed level that defines one.
    /// </summary>
    static void DoEndLevelDialog() {
        PauseGamePlay();

        if (level_completed && GameManager.current_level_data != null && GameManager.current_level_data.endLvlDialogue != null
        && GameManager.current_level_data.endLvlDialogue.Count > 0) {
            GameUI.ShowDialog(GameManager.current_level_data.endLvlDialogue);
        } else {
            NextStep();
        }
    }

    /// <summary>
    /// Closes any running chain first so max_combochain_len includes it, then opens the result menu
    /// and its overlays. That menu is BonusEndPrize for a won duel, PostGame for any other
    /// completed level and GameOver otherwise.
    /// </summary>
    public static void DoEndLevel() {
        ResetComboChain();
        PauseGamePlay();
        
        DebugConsole.Log(level_completed + " ? LEVEL ENDED = " + level_time_remaining + "," + game_player_model.GetFloat("health"));

        MainMenu.GoToMenu(level_completed ? (IsDuelLevel() ? "Menu.BonusEndPrize" : "Menu.PostGame") : "Menu.GameOver", true);
        MainMenu.GoToMenu("Menu.DimLayer", false);
        MainMenu.GoToMenu("Menu.CoinCounter", false);
        MainMenu.GoToMenu("Menu.StarCounter", false);
        MainMenu.GoToMenu("Menu.SettingsButton", false);
        MainMenu.GoToMenu("Menu.SoulsBar", false);
    }

    /// <summary>
    /// Freezes every animator under the Zombies, Bosses, Heros and Items layers and raises
    /// TimeManager.pause_game, which also keeps Update from ending the level.
    /// </summary>
    public static void PauseGamePlay() {
    
        for (int i=0; i < LayerManager.GetChildCount("Zombies"); i++) {
            Animator[] _anims = LayerManager.GetChildByIdx(i, "Zombies").GetComponentsInChildren<Animator>();
            foreach(Animator _anim in _anims) {
                _anim.speed = 0f;
            }
        }

        for (int i=0; i < LayerManager.GetChildCount("Bosses"); i++) {
            Animator[] _anims = LayerManager.GetChildByIdx(i, "Bosses").GetComponentsInChildren<Animator>();
            foreach(Animator _anim in _anims) {
                _anim.speed = 0f;
            }
        }


        for (int i=0; i < LayerManager.GetChildCount("Heros"); i++) {
            Animator[] _anims = LayerManager.GetChildByIdx(i, "Heros").GetComponentsInChildren<Animator>();
            foreach(Animator _anim in _anims) {
                _anim.speed = 0f;
            }
        }

        for (int i=0; i < LayerManager.GetChildCount("Items"); i++) {
            Animator[] _anims = LayerManager.GetChildByIdx(i, "Items").GetComponentsInChildren<Animator>();
            foreach(Animator _anim in _anims) {
                _anim.speed = 0f;
            }
        }

        TimeManager.pause_game = true;
    }

    /// <summary>
    /// Inverse of PauseGamePlay: sets speed 1 for every animator in the same four layers, then
    /// clears the pause flag.
    /// </summary>
    public static void UnpauseGamePlay() {

        for (int i=0; i < LayerManager.GetChildCount("Zombies"); i++) {
            Animator[] _anims = LayerManager.GetChildByIdx(i, "Zombies").GetComponentsInChildren<Animator>();
            foreach(Animator _anim in _anims) {
                _anim.speed = 1f;
            }
        }

        for (int i=0; i < LayerManager.GetChildCount("Bosses"); i++) {
            Animator[] _anims = LayerManager.GetChildByIdx(i, "Bosses").GetComponentsInChildren<Animator>();
            foreach(Animator _anim in _anims) {
                _anim.speed = 1f;
            }
        }

        for (int i=0; i < LayerManager.GetChildCount("Heros"); i++) {
            Animator[] _anims = LayerManager.GetChildByIdx(i, "Heros").GetComponentsInChildren<Animator>();
            foreach(Animator _anim in _anims) {
                _anim.speed = 1f;
            }
        }

        for (int i=0; i < LayerManager.GetChildCount("Items"); i++) {
            Animator[] _anims = LayerManager.GetChildByIdx(i, "Items").GetComponentsInChildren<Animator>();
            foreach(Animator _anim in _anims) {
                _anim.speed = 1f;
            }
        }

        TimeManager.pause_game = false;
    }

    /// <summary>
    /// Starts one unload pass; that pass reschedules this method, so after the first call it
    /// repeats every mem_cleanup_timer.
    /// </summary>
    private void CleanupMemory() {
        StartCoroutine(CleanupMemoryDelayed());
    }

    IEnumerator CleanupMemoryDelayed() {
        // Waits for the unload operation to finish before scheduling the next pass.
        yield return Resources.UnloadUnusedAssets();
        if (mem_cleanup_timer > 0) {
            Invoke("CleanupMemory", mem_cleanup_timer);
        }
    }
}

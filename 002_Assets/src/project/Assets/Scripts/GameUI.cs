/*
 * Drives the in-game HUD: each frame, Update reads level state from LevelManager and GameManager
 * and pushes it into counters, buttons and sliding panels that OnEnable finds as named children. A
 * single instance is kept in a static field so other game code can reach it through static entry
 * points (relics, multipliers, flashes, dialogs, end banner, duel rounds, character switch),
 * several of which call Initialize first when that field is unset. Relic and objective
 * notifications, the multiplier label and the duel round sequence are small integer state machines
 * that Update advances one step per frame. A static call therefore only sets state, and the
 * visible change plays out over the following frames. The end-level banner runs as a coroutine
 * that pauses gameplay and hands control back to LevelManager.NextStep when it finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Expects to sit on a UI root whose children carry the exact names and paths looked up in OnEnable
/// and in the static methods. Renaming a child in the scene breaks the matching lookup.
/// </summary>
public class GameUI : MonoBehaviour {

    #region Variables

    // Player Information
    [SerializeField]
    public List<charHealthBarUI> characters;
    public GameObject winFeedbackFX;
    /// <summary>
    /// Duration handed to the banner timer in _ShowBanner. Gameplay stays paused and NextStep waits
    /// until that timer elapses.
    /// </summary>
    public float TimeShowingBanner;

    // Attack "combochain"
    mUILayout combochain_ui;
    mUICounter combochain_counter;
    GameObject combochain_grade;
    /// <summary>
    /// Restarted to grade_duration on every frame the chain is shown. It keeps counting only after
    /// the chain drops below 3, which is the window in which the grade stamp is visible.
    /// </summary>
    TimeManager.Timer combochain_showgrade_timer;
    float combochain_speed = 2f;
    /// <summary>
    /// How long the grade stamp stays after the chain ends, before the counter slides out.
    /// </summary>
    float grade_duration = 3.5f;
    public Sprite[] combochainGradeStamps;
    /// <summary>
    /// Stamp chosen from the last chain value of 3 or more, kept so the grade can be drawn after
    /// the chain itself has ended.
    /// </summary>
    int combochain_stamp_idx = 0;

    // Equip Button Icon
    GameObject equip_bt;
    SpriteRenderer attack_bt;
    /// <summary>
    /// Tint of the attack button while the current fatality target reports its fatality as open;
    /// otherwise the button is white.
    /// </summary>
    public Color attack_fatality_color = Color.red;



    // Health Bar
    Transform boss_t;
    /// <summary>
    /// Set in ConnectPlayerHealthBar from the "health_bar" child.
    /// </summary>
    HealthUIBar playerHealthBar;

    // Timer
    mUICounter time_counter;

    // Score
    mUICounter score_counter;

    // Projectiles
    mUICounter projectiles_counter;

    // Switch Character
    public AudioClip noSwitchCharSound;

    // Special Buttons
    Transform special_type_0_bt;
    Transform special_type_1_bt;
    Transform special_type_2_bt;
    Transform special_type_3_bt;
    Transform special_type_4_bt;
    Transform special_type_5_bt;

    // Top Change Char
    Animator ui_avatars_anim;
    /// <summary>
    /// Non-null only while a non-immediate avatar swap is playing. Update clears it when it elapses
    /// and then calls UpdateUIChar.
    /// </summary>
    TimeManager.Timer avatars_anim_timer;

    // Points Feedback
    Animator pts_anim;

    // Chain Feedback
    public List<Sprite> multiX_sprites_list;
    /// <summary>
    /// 0 = label hidden, 1 = shown while the multiplier runs, 2 = blinking during its last moments.
    /// ShowMultiX sets it and UpdateMultiX advances it.
    /// </summary>
    int multiX_lbl_state = 0;
    Transform multiX_lbl_t;
    Animator multiX_lbl_anim;

    // Panel for relic
    List<RelicData> relicsToShowList = new List<RelicData>();
    /// <summary>
    /// Its offsetValue_x slides between 0 (rest) and -1 (fully shown) in UpdateRelics.
    /// </summary>
    mUILayout panel_relic_ui;
    Transform panel_relic_t;
    SpriteRenderer relic_icon;
    SpriteRenderer relic_background;
    /// <summary>
    /// Not read or written in this class; the relic sequence is tracked by notifyRelicState
    /// instead.
    /// </summary>
    bool is_showing_relic;

    /// <summary>
    /// Index 0 is the background for an already-known relic and index 1 for a new one, so at least
    /// two sprites are needed.
    /// </summary>
    public Sprite[] relicBackgrounds;

    /// <summary>
    /// Offset units moved per unit of TimeManager.game_dt. With 2 the full 0 to -1 slide takes half
    /// a unit of game time.
    /// </summary>
    public float panel_relic_speed = 2f;
    public float panel_relic_duration = 1f;
    TimeManager.Timer show_relic_timer;
    /// <summary>
    /// -1 = idle; 0 = take the next queued relic; 1 = slide in; 2 = hold; 3 = slide out, then back
    /// to 0. AddRelicToShow moves it from -1 to 0 when a relic is queued.
    /// </summary>
    int notifyRelicState = -1;

    // Level win conditions
    List<notifyState> level_win_conditions_notified;
    private enum notifyState { no_checked, to_notify, notified }

    // Panel for objective
    Transform panel_objective_t;
    mUILayout panel_objective_ui;
    TextMesh objective_msg;

    /// <summary>
    /// Offset units per game_dt for the objective panel. At 1, the 0 to -0.9 slide takes 0.9 units
    /// of game time.
    /// </summary>
    public float panel_objective_speed = 1f;
    /// <summary>
    /// Hold time once the objective panel is fully in, before it slides out.
    /// </summary>
    public float panel_objective_static_duration = 2f;

    TimeManager.Timer show_objective_timer;

    /// <summary>
    /// -1 = idle; 0 = dequeue the next condition; 1 = slide in; 2 = hold; 3 = slide out and hide,
    /// then back to 0.
    /// </summary>
    int notifyObjectiveState = -1;
    /// <summary>
    /// FIFO of win-condition indices waiting for their turn on the objective panel.
    /// </summary>
    List<int> wc_toNotify = new List<int>();
    /// <summary>
    /// Indices of win conditions already reported at 100%. IsNotified checks this list so a
    /// finished condition is never queued again.
    /// </summary>
    List<int> wc_notified = new List<int>();

    /// <summary>
    /// Index of the condition whose text is on the panel, or -1 when none is. It lets a new change
    /// to that same condition update the panel in place instead of queuing it.
    /// </summary>
    int currentObjectiveOnUI = -1;

    // Duel countdown UI
    public Vector2 duelReadyTimeRange = new Vector2(1f, 1.5f);
    /// <summary>
    /// Time GoNextDuel puts on duel_timer after a round is decided, before the end-of-round fade
    /// starts.
    /// </summary>
    public float duelEndRoundWait = 2f;
    /// <summary>
    /// Length of the fade in and fade out, both driven by duel_timer.
    /// </summary>
    public float duelEndRoundFade = 0.75f;
    Animator duel_count_anim;
    GameObject duel_score;
    /// <summary>
    /// Duel sequence step: 0 = not running, 1 = fade in, 2 = countdown, 3 = random wait, 4 and 5 =
    /// duel open, 6 = end-of-round wait, 7 = fade out, 8 = finished. DuelCanShoot allows steps 2 to
    /// 5.
    /// </summary>
    int duel_step;
    TimeManager.Timer duel_timer;
    Transform duel_score_player_t;
    Transform duel_score_zombie_t;
    SpriteRenderer duel_fade;

    // Flash level clear
    GameObject flash_obj;

    public Color EndLevelTxtOK= Color.green;
    public Color EndLevelTxtFail = Color.red;

    // Using a singleton to hold a reference to this
    // class even if the "manager" is not yet
    // created.
    static GameUI _instance;
    #endregion
    /// <summary>
    /// Registers this object as the singleton and puts the HUD root at the world origin.
    /// </summary>
    void Awake() {
        _instance = this;
        transform.position = Vector3.zero;        

    }

    /// <summary>
    /// Fallback for static callers that run before Awake: searches the scene for a GameUI. If none
    /// exists, _instance stays null and callers that check it return without doing anything.
    /// </summary>
    public static void Initialize() {

        if (!_instance) {
            _instance = FindObjectOfType(typeof(GameUI)) as GameUI;
        }
    }

    /// <summary>
    /// Caches every child reference the rest of the class uses. Each path must exist or
    /// GetComponent throws here, so the scene hierarchy and these strings must change together.
    /// </summary>
    public void OnEnable() {
       // Initializing instance vars
        time_counter = transform.FindChild("time_pnl/time_counter").GetComponent<mUICounter>();
        score_counter = transform.FindChild("pts_pnl/pts_counter").GetComponent<mUICounter>();

        attack_bt = transform.FindChild("atack_bt").GetComponent<SpriteRenderer>();
        equip_bt = transform.FindChild("equip_bt").gameObject;

        combochain_ui = transform.FindChild("combochain_counter").GetComponent<mUILayout>();
        combochain_counter = transform.FindChild("combochain_counter/combochain_num").GetComponent<mUICounter>();
        combochain_grade = transform.FindChild("combochain_counter/combochain_grade_lbl").gameObject;
        // The grade timer is created once and kept across re-enables. Resetting it to zero on each
        // enable means no stale grade carries over.
        if (combochain_showgrade_timer == null) {
            combochain_showgrade_timer = new TimeManager.Timer(false);
        }
        combochain_showgrade_timer.Reset(0);

        // The launch button is shown only if the user has the throw perk at grade 0 or the level
        // counts as special.
        transform.FindChild("launch_bt").gameObject.SetActive(GameManager.game_user.HasPerkGrade("perk_throw_judas", 0) || LevelManager.IsSpecialLevel());
        transform.FindChild("launch_bt").GetComponent<mUILayout>().SetDirty(false);

        projectiles_counter = transform.FindChild("launch_bt/n_projectiles").GetComponent<mUICounter>();

        // Points animator for "blinking" the circle counter
        pts_anim = transform.FindChild("pts_pnl").GetComponent<Animator>();
        panel_relic_t = transform.FindChild("panel_relic");
        panel_relic_ui = panel_relic_t.GetComponent<mUILayout>();
        relic_icon = transform.FindChild("panel_relic/panel_relic_icon").GetComponent<SpriteRenderer>();
        relic_background = transform.FindChild("panel_relic/panel_bg").GetComponent<SpriteRenderer>();

        // Relic and objective state machines are put back to idle on enable. Relics already in
        // relicsToShowList stay queued until AddRelicToShow restarts the machine.
        notifyRelicState = -1;

        panel_objective_t = transform.FindChild("panel_objective");
        panel_objective_ui = panel_objective_t.GetComponent<mUILayout>();
        objective_msg = panel_objective_t.FindChild("panel_objective_lbl").GetComponent<TextMesh>();
        notifyObjectiveState = -1;
        currentObjectiveOnUI = -1;

        special_type_0_bt = transform.FindChild("special_kame_bt");
        special_type_1_bt = transform.FindChild("special_ki_bt");
        special_type_2_bt = transform.FindChild("special_rain_bt");
        special_type_3_bt = transform.FindChild("special_breads_bt");
        special_type_4_bt = transform.FindChild("special_explosion_bt");
        special_type_5_bt = transform.FindChild("special_fire_bt");

        ui_avatars_anim = transform.FindChild("health_bar/panel_icons_cont").GetComponent<Animator>();

        flash_obj = transform.FindChild("flash_screen").gameObject;

        duel_count_anim = transform.FindChild("duel_countdown_anim").GetComponent<Animator>();
        duel_step = 0;

        // Refreshes the HUD at once. Update returns early if the player does not exist yet, so
        // this has no effect in that case.
        Update();
    }

    #region Update

    /// <summary>
    /// Every branch after the player check depends on LevelManager's player and model, so nothing
    /// is refreshed until a player exists.
    /// </summary>
    void Update() {

        // Player not available yet
        if (!LevelManager.game_player) {
            return;
        }

        // End Avatar animations
        if (avatars_anim_timer != null && avatars_anim_timer.HasElapsed()) {
            avatars_anim_timer = null;
            UpdateUIChar();
        }

        // Timer's player time
        if (time_counter) {
            // The remaining level time is truncated to an int for display, so 12.9 shows as 12.
            time_counter.SetCounter((int)LevelManager.level_time_remaining);
        }



        // Score Player
        if (score_counter) {
            score_counter.SetCounter(LevelManager.level_points);
        }

        // Equip button
        GameObject weapon_holder_obj = LevelManager.game_player_model.GetGameObject("weapon_inventory");        
        // The equip button appears only when an inventory weapon exists and it is a different
        // object from the one currently held. SetActive is called only on a change.
        bool weapon_available = weapon_holder_obj != null && weapon_holder_obj!=LevelManager.game_player_model.GetGameObject("weapon");
        if (weapon_available && !equip_bt.activeSelf) {
            equip_bt.SetActive(true);
        } else if (!weapon_available && equip_bt.activeSelf) {
            equip_bt.SetActive(false);
        }

        // Attack combochain Level
        bool combochain_show = (LevelManager.combochainValue >= 3);
        if (combochain_show) {
            // show counter
            if (!combochain_ui.gameObject.activeSelf) {
                combochain_ui.gameObject.SetActive(true);
            }
            combochain_counter.SetCounter(LevelManager.combochainValue);
            // Re-armed every frame the chain is alive, so the grade countdown only begins once the
            // chain falls below 3.
            combochain_showgrade_timer.Reset(grade_duration);
            if (combochain_grade.activeSelf) {
                combochain_grade.SetActive(false);
            }
            // Slide-in
            if (combochain_ui.offsetValue_x < 0) {
                // With combochain_speed 2 and game_dt 0.016 the offset moves 0.032 per frame, so
                // sliding from -1 to 0 takes about 32 frames.
                combochain_ui.offsetValue_x = Mathf.MoveTowards(combochain_ui.offsetValue_x, 0, combochain_speed * TimeManager.game_dt);
                combochain_ui.SetDirty(false);
            }
            // Clamped to the stamp array. With 5 stamps a chain of 7 uses index 4, and a chain of
            // 3 uses index 3.
            combochain_stamp_idx = Mathf.Clamp(LevelManager.combochainValue, 0, combochainGradeStamps.Length - 1);
        } else if (!combochain_showgrade_timer.HasElapsed()) {
            // show grade
            if (!combochain_grade.activeSelf && combochain_stamp_idx >= 0 && combochain_stamp_idx < combochainGradeStamps.Length) {
                (combochain_grade.renderer as SpriteRenderer).sprite = combochainGradeStamps[combochain_stamp_idx];
                combochain_grade.SetActive(true);
            }
        } else {
            if (combochain_ui.offsetValue_x > -1) {
                // Slide-out
                combochain_ui.offsetValue_x = Mathf.MoveTowards(combochain_ui.offsetValue_x, -1, combochain_speed * TimeManager.game_dt);
                combochain_ui.SetDirty(false);
            } else {
                // hide
                if (combochain_ui.gameObject.activeSelf) {
                    combochain_ui.gameObject.SetActive(false);
                }
            }            
        }

        // Attack button
        if (StateHit.fatality_target != null) {
            attack_bt.color = StateHit.fatality_target.IsFatalityOpen() ?
                attack_fatality_color : Color.white;
        } else {
            attack_bt.color = Color.white;
        }

        // Multix
        UpdateMultiX();

        UpdateRelics();

        UpdateObjectives();

        // Flash
        UpdateFlash();

        // Boss UI Health Bar
        if (!health_boss_bar_t) {
            // Looked up lazily so a missing boss bar child is retried every frame instead of
            // failing once.
            health_boss_bar_t = transform.Find("health_boss_bar");
        }
        // While the boss bar is hidden and the Bosses layer has children, a connection is
        // attempted every frame. ConnectBossHealthBar hides the bar again if no active boss is
        // found, so this retries until one appears.
        if (health_boss_bar_t && !health_boss_bar_t.gameObject.activeSelf && LayerManager.GetChildCount("Bosses") > 0) {
            ConnectBossHealthBar();
        }

        // Projectiles
        if (projectiles_counter && LevelManager.game_player_model) {
            // fish_count is stored as a float on the model and truncated for the counter.
            int fishes = (int)LevelManager.game_player_model.GetFloat("fish_count");
            projectiles_counter.SetCounter(fishes);
        }

        // Duel Level countdown
        if (LevelManager.IsDuelLevel()) {
            UpdateDuelCountdown();
        }
    }
    #endregion

    #region Attack
    public static void ChangeWeaponInventory(Sprite weapon_thumb) {        
        if (_instance == null) {
            Initialize();
        }
        if (_instance) {
            (_instance.equip_bt.transform.FindChild("sockets/icon_socket/equip_bt_sprite").renderer as SpriteRenderer).sprite = weapon_thumb;
        }        
    }
    #endregion


    #region Health bars
    // Player Health Bar
    public static void ConnectPlayerHealthBar() {
        if (_instance == null) {
            Initialize();
        }
        if (!_instance) {
            return;
        }
        // If the "health_bar" child is missing, playerHealthBar keeps any earlier value and may
        // still be null when SetCharacter is called below.
        Transform health_bar_t = _instance.transform.Find("health_bar");
        if (health_bar_t) {
            _instance.playerHealthBar = health_bar_t.GetComponent<HealthUIBar>();
        }

        GameObject player_go = LevelManager.game_player;
        if (player_go) {
            _instance.playerHealthBar.SetCharacter(LevelManager.game_player);
        }
    }

    // Boss Health Bar
    public static void ConnectBossHealthBar() {
        if (_instance == null) {
            Initialize();
        }
        if (!_instance) {
            return;
        }
        // Also refreshes the cached transform that Update uses for its retry check.
        _instance.health_boss_bar_t = _instance.transform.Find("health_boss_bar");
        if (_instance.health_boss_bar_t) {
            _instance.health_boss_bar_t.gameObject.SetActive(true);
            HealthUIBar healthBar_script = _instance.health_boss_bar_t.GetComponent<HealthUIBar>();

            // The first active child of the Bosses layer wins. char_t is cleared after each
            // inactive entry, so after the loop null means no active boss was found.
            Transform char_t = null;
            for (int i = 0; i < LayerManager.GetChildCount("Bosses"); i++) {
                char_t = LayerManager.GetChildByIdx(i, "Bosses");
                if (char_t && char_t.gameObject.activeSelf) {
                    healthBar_script.SetCharacter(char_t.gameObject);
                    // The boss model's health_bar_UI_index selects which name and icon sprites
                    // from characters label the bar.
                    int char_idx = char_t.GetComponent<ModelInfo>().GetInt("health_bar_UI_index");
                    healthBar_script.SetHealthBarImg(_instance.characters[char_idx].charName, _instance.characters[char_idx].charIcon);
                    break;
                }
                char_t = null;
            }

            // Hiding the bar when no boss is active lets Update's per-frame check call this again
            // later.
            if (!char_t) {
                _instance.health_boss_bar_t.gameObject.SetActive(false);
            }
        }
    }
    #endregion


    #region Dialogs
    public static void ShowDialog(List<GameManager.GameLevelData.DialogueBox> _conversation) {
        if (_instance == null) {
            Initialize();
        }
        if (!_instance) {
            return;
        }

        Transform dialogViewer_t = _instance.transform.FindChild("dialog_box");
        if (dialogViewer_t) {
            // The dialog coroutine runs on this MonoBehaviour, so disabling the HUD stops an
            // in-progress dialog.
            _instance.StartCoroutine(dialogViewer_t.GetComponent<GameDialog>().Init(_conversation));
        }
    }
    #endregion  // Dialogs

    #region EndLevel
    public static void ShowBanner() {
        // We pause the game while the banner is shown                
        LevelManager.PauseGamePlay();
        if (!LevelManager.IsPlayerDead()) {
            _instance.StartCoroutine(_instance._ShowBanner());
        } else {
            LevelManager.UnpauseGamePlay();
            LevelManager.NextStep();
        }
    }

    /// <summary>
    /// Shows the win or lose banner, waits TimeShowingBanner, hides it, then unpauses before
    /// calling NextStep. Unpausing first means the next step starts with gameplay running.
    /// </summary>
    IEnumerator _ShowBanner() {

        // Banner
        Transform transMsgEndLvlTxt = transform.FindChild("msg_end_lvl/msg_end_lvl_txt");
        LocalizeText lclText = transMsgEndLvlTxt.GetComponent<LocalizeText>();

        transMsgEndLvlTxt.parent.gameObject.SetActive(true);
        Animator _anim = transform.FindChild("msg_end_lvl").GetComponent<Animator>();
        if (LevelManager.IsLevelCompleted()) {
            // On duel levels a win uses the bonus animation and duel-specific text ids; other
            // levels use the completed or not-completed ids.
            string animation_name = LevelManager.IsDuelLevel() ? "ui_endgame_message_win_bonus" : "ui_endgame_message_win";
            _anim.Play(animation_name);
            lclText.text_id = LevelManager.IsDuelLevel() ? "YOU WIN" : "levelCompleted";

            transMsgEndLvlTxt.GetComponent<TextMesh>().color = EndLevelTxtOK;
        } else {
            _anim.Play("ui_endgame_message");
            lclText.text_id = LevelManager.IsDuelLevel() ? "YOU LOSE" : "levelNoCompleted";

            transMsgEndLvlTxt.GetComponent<TextMesh>().color = EndLevelTxtFail;
        }

        TimeManager.Timer timer = new TimeManager.Timer(true, TimeShowingBanner);

        // Polls once per frame until the banner timer has elapsed.
        while (!timer.HasElapsed()) {
            yield return null;
        }
        transMsgEndLvlTxt.parent.gameObject.SetActive(false);

        LevelManager.UnpauseGamePlay();

        // Next try
        LevelManager.NextStep();
    }
    #endregion


    #region buttons    
    // Pause game
    public void Pause_click() {
        // Gameplay is paused before the pause menu and dim layer are opened.
        LevelManager.PauseGamePlay();
        MainMenu.GoToMenu("Menu.GamePause", true);
        MainMenu.GoToMenu("Menu.DimLayer", false);
    }

    // Switch character button
    public void SwitchCharacter_click() {
        // A switch is refused during a special attack, when switching is disabled, after the level
        // ends, while a switch is already running, or while the game is paused.
        if (LevelManager.game_player.GetComponent<SetupCharacter>().GetStateHandler().QueryAction("IsSpecialAttack") || !LevelManager.canSwitchChar || LevelManager.IsLevelEnded() || LevelManager.isDoingSwitchChar || TimeManager.pause_game) {
            // The refusal sound plays only when switching is disabled on a platform that offers
            // both characters. The other refusals are silent.
            if (!LevelManager.canSwitchChar && GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.BothCharacters) {
                AudioManager.PlaySound(noSwitchCharSound, false, "SFX");
            }
            return;
        }

        LevelManager.SwitchCharacter();
    }
    #endregion

    #region UI
    /// <summary>
    /// Cached boss bar transform, filled lazily by Update and refreshed by ConnectBossHealthBar.
    /// </summary>
    Transform health_boss_bar_t;
    // Avatars and special buttons
    public static void ChangeUIbyChar(bool immediate=false) {
        switch (GameManager.game_user.char_selected) {
            case 0:
                if (immediate) {
                    // The two-avatar pose is used only when both the platform and the current
                    // level allow both characters; otherwise the single-avatar pose plays.
                    if (GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.BothCharacters && GameManager.current_level_data.charactersAvailable == GameManager.GameLevelData.CharactersAvailableType.BothCharacters) {
                        _instance.ui_avatars_anim.Play("UI_avatar_JesusACT_JudasWAIT");
                    } else {
                        _instance.ui_avatars_anim.Play("UI_avatar_OnlyJesus");
                    }                    
                } else {
                    _instance.ui_avatars_anim.Play("UI_avatar_swap_Judas_to_Jesus");
                    _instance.avatars_anim_timer = new TimeManager.Timer(false);
                    _instance.avatars_anim_timer.Reset(.15f);
                }

                // Kame
                if (_instance.special_type_0_bt.gameObject.activeInHierarchy) {
                    _instance.special_type_0_bt.gameObject.SetActive(false);
                }               
                // Ki
                if (_instance.special_type_1_bt.gameObject.activeInHierarchy) {
                    _instance.special_type_1_bt.gameObject.SetActive(false);
                }               
                //Hell Rain
                if (_instance.special_type_2_bt.gameObject.activeInHierarchy) {
                    _instance.special_type_2_bt.gameObject.SetActive(false);
                }               
                // Breads
                bool _specialBreadsActive = GameManager.game_user.HasPerkGrade("perk_specialbreads_jesus", 0) ||
                    (GameManager.current_level_data.isSpecialEvent && (GameManager.game_spLvlInfo.specialBreadsActive && GameManager.game_user.char_selected == 0));
                // Explosion
                bool _specialExplosionActive = GameManager.game_user.HasPerkGrade("perk_specialexplosion_jesus", 0) ||
                    (GameManager.current_level_data.isSpecialEvent && (GameManager.game_spLvlInfo.specialExplosionActive && GameManager.game_user.char_selected == 0));
                // Fire
                bool _specialFireActive = GameManager.game_user.HasPerkGrade("perk_specialfire_jesus", 0) ||
                    (GameManager.current_level_data.isSpecialEvent && (GameManager.game_spLvlInfo.specialFireActive && GameManager.game_user.char_selected == 0));

                _instance.special_type_3_bt.gameObject.SetActive(_specialBreadsActive);
                _instance.special_type_3_bt.GetComponent<mUILayout>().SetDirty(false);

                _instance.special_type_4_bt.gameObject.SetActive(_specialExplosionActive);
                // Layout position Explosion and Fire buttons
                if (!_specialBreadsActive && !_specialFireActive && _specialExplosionActive) {
                    _instance.special_type_4_bt.GetComponent<mUIButton>().but_name = "special_breads_bt";
                } else if (_specialExplosionActive && (!_specialBreadsActive || !_specialFireActive)) {
                    _instance.special_type_4_bt.GetComponent<mUIButton>().but_name = "special_fire_bt";
                } else {
                    _instance.special_type_4_bt.GetComponent<mUIButton>().but_name = "special_explosion_bt";
                }
                _instance.special_type_4_bt.GetComponent<mUILayout>().SetDirty(false);

                _instance.special_type_5_bt.gameObject.SetActive(_specialFireActive);
                // Layout position fire button
                if (!_specialBreadsActive && _specialFireActive) {
                    _instance.special_type_5_bt.GetComponent<mUIButton>().but_name = "special_breads_bt";
                } else {
                    _instance.special_type_5_bt.GetComponent<mUIButton>().but_name = "special_fire_bt";
                }
                _instance.special_type_5_bt.GetComponent<mUILayout>().SetDirty(false);

                break;
            case 1:
                if (immediate) {
                    if (GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.BothCharacters && GameManager.current_level_data.charactersAvailable == GameManager.GameLevelData.CharactersAvailableType.BothCharacters) {
                        _instance.ui_avatars_anim.Play("UI_avatar_JudasACT_JesusWAIT");
                    } else {
                        _instance.ui_avatars_anim.Play("UI_avatar_OnlyJudas");
                    }
                } else {
                    _instance.ui_avatars_anim.Play("UI_avatar_swap_Jesus_to_Judas");
                    _instance.avatars_anim_timer = new TimeManager.Timer(false);
                    _instance.avatars_anim_timer.Reset(.15f);
                }

                // Breads
                if (_instance.special_type_3_bt.gameObject.activeInHierarchy) {
                    _instance.special_type_3_bt.gameObject.SetActive(false);
                }
                // Explosion
                if (_instance.special_type_4_bt.gameObject.activeInHierarchy) {
                    _instance.special_type_4_bt.gameObject.SetActive(false);
                }               
                // Fire
                if (_instance.special_type_5_bt.gameObject.activeInHierarchy) {
                    _instance.special_type_5_bt.gameObject.SetActive(false);
                }
                // Kame
                bool _specialKameActive = GameManager.game_user.HasPerkGrade("perk_specialkame_judas", 0) ||
                    (GameManager.current_level_data.isSpecialEvent && (GameManager.game_spLvlInfo.specialKameActive && GameManager.game_user.char_selected == 1));
                // Ki
                bool _specialKiActive = GameManager.game_user.HasPerkGrade("perk_specialki_judas", 0) ||
                    (GameManager.current_level_data.isSpecialEvent && (GameManager.game_spLvlInfo.specialKiActive && GameManager.game_user.char_selected == 1));
                // Rain
                bool _specialRainActive = GameManager.game_user.HasPerkGrade("perk_specialrain_judas", 0) ||
                    (GameManager.current_level_data.isSpecialEvent && (GameManager.game_spLvlInfo.specialRainActive && GameManager.game_user.char_selected == 1));

                _instance.special_type_0_bt.gameObject.SetActive(_specialKameActive);
                _instance.special_type_0_bt.GetComponent<mUILayout>().SetDirty(false);

                _instance.special_type_1_bt.gameObject.SetActive(_specialKiActive);
                // Layout position Ki and Rain buttons
                if (!_specialKameActive && !_specialRainActive && _specialKiActive) {
                    _instance.special_type_1_bt.GetComponent<mUIButton>().but_name = "special_kame_bt";
                } else if (_specialKiActive && (!_specialKameActive || !_specialRainActive)) {
                    _instance.special_type_1_bt.GetComponent<mUIButton>().but_name = "special_rain_bt";
                } else {
                    _instance.special_type_1_bt.GetComponent<mUIButton>().but_name = "special_ki_bt";
                }
                _instance.special_type_1_bt.GetComponent<mUILayout>().SetDirty(false);

                _instance.special_type_2_bt.gameObject.SetActive(_specialRainActive);
                // Layout position rain button
                if (!_specialKameActive && _specialRainActive) {
                    _instance.special_type_2_bt.GetComponent<mUIButton>().but_name = "special_kame_bt";
                } else {
                    _instance.special_type_2_bt.GetComponent<mUIButton>().but_name = "special_rain_bt";
                }
                _instance.special_type_2_bt.GetComponent<mUILayout>().SetDirty(false);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs after a swap animation ends. When switching is no longer possible it plays the pose
    /// with the other character marked dead; otherwise it leaves the swap result as it is.
    /// </summary>
    public void UpdateUIChar() {
        if (!LevelManager.canSwitchChar) {
            switch (GameManager.game_user.char_selected) {
                case 0:
                    ui_avatars_anim.Play("UI_avatar_JesusACT_JudasDEAD");
                    break;
                case 1:
                    ui_avatars_anim.Play("UI_avatar_JudasACT_JesusDEAD");
                    break;
            }
        }
    }

    public static void GameOverFadeIn() {
        Transform fader = _instance.transform.FindChild("game_over_background");
        if (fader) {
            fader.gameObject.SetActive(true);
        }
    }

    public static void GameOverFadeOut() {
        Transform fader = _instance.transform.FindChild("game_over_background");
        if (fader) {
            fader.gameObject.SetActive(false);
        }
    }
    #endregion


    #region relic
    [System.Serializable]
    public class charHealthBarUI {
        public Sprite charName;
        public Sprite charIcon;
    }

    private class RelicData {
        public string name;
        public bool new_relic;
    }

    /// <summary>
    /// Queues a relic for the slide-in panel. The machine is woken only if idle, so a relic added
    /// during an animation waits in the list and is picked up when the current one returns to state
    /// 0.
    /// </summary>
    public static void AddRelicToShow(string relicName, bool showNewRelic) {
        if (_instance == null) {
            Initialize();
        }
        RelicData relicParams = new RelicData();
        relicParams.name = relicName;
        relicParams.new_relic = showNewRelic;
        _instance.relicsToShowList.Add(relicParams);
        if (_instance.notifyRelicState == -1) {
            _instance.notifyRelicState = 0;
        }
    }

    /// <summary>
    /// Life of relic_show animation
    /// </summary>
    void UpdateRelics() {

        // -1 means idle; nothing is drawn or moved until AddRelicToShow wakes the machine.
        if (notifyRelicState == -1) {
            return;
        }
        switch (notifyRelicState) {
            case 0:
                if (relicsToShowList.Count > 0) {
                    // The queue is FIFO: the oldest relic is removed and shown first.
                    RelicData relicParams = relicsToShowList[0];
                    relicsToShowList.RemoveAt(0);

                    if (relicParams.new_relic) {
                        relic_background.sprite = relicBackgrounds[1];
                    } else {
                        relic_background.sprite = relicBackgrounds[0];
                    }
                    relic_icon.sprite = GameManager.GetRelicSprite(relicParams.name);
                    panel_relic_t.gameObject.SetActive(true);
                    notifyRelicState = 1;
                } else  {
                    // The queue is empty, so the machine goes back to idle until the next
                    // AddRelicToShow.
                    notifyRelicState = -1;
                }
                break;
            case 1:
                if (panel_relic_ui.offsetValue_x > -1) {
                    // Slides toward -1 by panel_relic_speed * game_dt per frame. With speed 2 the
                    // trip takes half a unit of game time.
                    panel_relic_ui.offsetValue_x = Mathf.MoveTowards(panel_relic_ui.offsetValue_x, -1, panel_relic_speed * TimeManager.game_dt);
                } else {
                    // A new hold timer is created each time a relic reaches its shown position.
                    show_relic_timer = new TimeManager.Timer(false);
                    show_relic_timer.Reset(_instance.panel_relic_duration);
                    notifyRelicState = 2;
                }
                break;
            case 2:
                if (show_relic_timer.HasElapsed()) {
                    notifyRelicState = 3;
                }
                break;
            case 3:
                if (panel_relic_ui.offsetValue_x < 0) {
                    panel_relic_ui.offsetValue_x = Mathf.MoveTowards(panel_relic_ui.offsetValue_x, 0, panel_relic_speed * TimeManager.game_dt);
                }  else {
                    // Back at rest, state 0 either shows the next queued relic or goes idle.
                    notifyRelicState = 0;
                }
                break;
        }
    }

    #endregion  // RELIC


    #region Objectives
    /// <summary>
    /// Life of the bar that shows a win condition's progress once it changes by its notify percentage or completes
    /// </summary>
    void UpdateObjectives() {

        // Win conditions are only read once the level reports it has loaded.
        if (!LevelManager.level_loaded) {
            return;
        }

        float currPercentage = 0;

        // A condition is reported when it reaches 100%, or when it has risen by at least
        // notifyPercentage since the last report. Approximately is used so a float step equal to
        // the threshold still counts. Example: last 0.20, notify 0.25, current 0.45 gives a
        // difference of about 0.25, so it is reported and last becomes 0.45.
        for (int i = 0; i < GameManager.current_level_data.levelWinConditions.Count; i++) {
            currPercentage = LevelManager.getObjectivePercentage(i);
            float lastPercentage = GameManager.current_level_data.levelWinConditions[i].lastPercentage;
            float diffPercentage = currPercentage - lastPercentage;
            float notifyPercentage = GameManager.current_level_data.levelWinConditions[i].notifyPercentage;
            // true if not notified, value change and value change more than notifyPercentage OR value is 100
            if (!IsNotified(i) &&
                (currPercentage == 1 || (diffPercentage > notifyPercentage)
                || Mathf.Approximately(diffPercentage, notifyPercentage))) {
                GameManager.current_level_data.levelWinConditions[i].lastPercentage = currPercentage;

                // The condition already on the panel: its text is refreshed in place, and a panel
                // that is holding or sliding out goes back to sliding in from its current offset
                // instead of queuing a second showing.
                if (currentObjectiveOnUI == i) {
                    if (currPercentage == 1) {
                        // Reaching 100% adds the index to wc_notified so IsNotified blocks any
                        // later report of it.
                        wc_notified.Add(i);
                    }
                    objective_msg.text = GameManager.current_level_data.levelWinConditions[i].ToString();
                    panel_objective_t.FindChild("panel_objective_lbl").GetComponent<mUILayout>().SetDirty(false);
                    switch (notifyObjectiveState) {
                        case 2:
                        case 3:
                            // dont to wait the end the animation, is on, update static text, state 1
                            notifyObjectiveState = 1;
                            break;
                    }
                } else {
                    // Any other reported condition joins the queue. The panel machine is woken
                    // only if it is idle.
                    wc_toNotify.Add(i);
                    if (notifyObjectiveState == -1) {
                        notifyObjectiveState = 0;
                    }
                    
                    if (currPercentage == 1) {
                        wc_notified.Add(i);
                    }
                }
                
            }
        }

        if (notifyObjectiveState == -1) {
            return;
        }

        switch (notifyObjectiveState) {
            case 0:
                // The next queued condition becomes the one on the panel. With an empty queue the
                // machine goes idle and currentObjectiveOnUI is cleared so later updates queue
                // normally.
                if (wc_toNotify.Count > 0) {
                    objective_msg.text = GameManager.current_level_data.levelWinConditions[wc_toNotify[0]].ToString();
                    panel_objective_t.FindChild("panel_objective_lbl").GetComponent<mUILayout>().SetDirty(false);
                    currentObjectiveOnUI = wc_toNotify[0];
                    wc_toNotify.RemoveAt(0);
                    notifyObjectiveState = 1;
                } else {
                    notifyObjectiveState = -1;
                    currentObjectiveOnUI = -1;
                }
                break;
            case 1:  // Panel win condition slide-in
                panel_objective_t.gameObject.SetActive(true);
                // The objective panel stops at -0.9, not -1 as the relic panel does.
                if (panel_objective_ui.offsetValue_x > -0.9f) {
                    panel_objective_ui.offsetValue_x = Mathf.MoveTowards(panel_objective_ui.offsetValue_x, -0.9f, panel_objective_speed * TimeManager.game_dt);
                    panel_objective_ui.SetDirty(false);
                } else {
                    // Panel win condition completed animation
                    if(LevelManager.getObjectivePercentage(currentObjectiveOnUI) == 1){
                        panel_objective_t.GetComponent<Animator>().Play("objectiveCompleted");
                    }
                    show_objective_timer = new TimeManager.Timer(true);
                    show_objective_timer.Reset(panel_objective_static_duration);
                    notifyObjectiveState = 2;
                }
                break;
            case 2:  // Duration of static panel_win_condition
                if (show_objective_timer.HasElapsed()) {
                    notifyObjectiveState = 3;
                }
                break;
            case 3:  // Panel win condition slide-out
                if (panel_objective_ui.offsetValue_x < 0) {
                    panel_objective_ui.offsetValue_x = Mathf.MoveTowards(panel_objective_ui.offsetValue_x, 0, panel_objective_speed * TimeManager.game_dt);
                    panel_objective_ui.SetDirty(false);
                } else {
                    // Animation stop, Panel hide
                    panel_objective_t.gameObject.SetActive(false);
                    // Before the next condition is shown, the animator is put back in its
                    // not-completed state so a completed look does not carry over.
                    panel_objective_t.GetComponent<Animator>().Play("objectiveNoCompleted");
                    notifyObjectiveState = 0;
                }
                break;
        }
    }

    /// <summary>
    /// Linear search of wc_notified; the list holds at most one entry per finished condition.
    /// </summary>
    private bool IsNotified(int _pos) {
        for (int i = 0; i < wc_notified.Count; i++) {
            if (wc_notified[i] == _pos) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when more than one condition is still unfinished, or when exactly one is unfinished and
    /// the head of the queue is a condition below 100%. Example: 3 conditions with 2 finished gives
    /// count 1, so the result depends on the queue head.
    /// </summary>
    private bool CanShowObjective() {
        int count = GameManager.current_level_data.levelWinConditions.Count - wc_notified.Count;
        // If here are more winconditions tha it have to notify
        bool otherCondition = (count > 1);
        // The last condition just to complete but notification hasn't began.
        bool oneConditionToComplete = ((count == 1) && 
            (wc_toNotify.Count > 0 && LevelManager.getObjectivePercentage(wc_toNotify[0]) != 1));
        return (otherCondition || oneConditionToComplete);
    }
    #endregion  // Win Conditions

    #region MultiX
    /// <summary>
    /// Called for show multiplier point for objects with POINT_MULTIPLIER_2 OR POINT_MULTIPLIER_3
    /// </summary>
    public static void ShowMultiX() {
        if (_instance == null) {
            Initialize();
        }
        if (_instance) {
            // The label's life cycle is restarted at state 1 on every call, even when it is
            // already showing.
            _instance.multiX_lbl_state = 1;
            if (!_instance.multiX_lbl_t) {
                _instance.multiX_lbl_t = _instance.transform.FindChild("multiX_lbl");
            }
            if (!_instance.multiX_lbl_anim) {
                _instance.multiX_lbl_anim = _instance.multiX_lbl_t.GetComponent<Animator>();
            }
            // Multiplier 2 uses the first sprite and 3 the second. Any other value keeps whatever
            // sprite the label had before.
            switch (LevelManager.points_mult) {
                case 2:
                    _instance.multiX_lbl_t.GetComponent<SpriteRenderer>().sprite = _instance.multiX_sprites_list[0];
                    break;
                case 3:
                    _instance.multiX_lbl_t.GetComponent<SpriteRenderer>().sprite = _instance.multiX_sprites_list[1];
                    break;
            }
            _instance.multiX_lbl_t.gameObject.SetActive(true);
            _instance.multiX_lbl_anim.SetTrigger("boing");
            _instance.pts_anim.SetTrigger("boing");
        }
    }

    /// <summary>
    /// Life ofmulti-point visual animation image
    /// </summary>
    private void UpdateMultiX() {
        // Follows LevelManager.points_mult_timer. The label starts blinking when less than 1
        // remains, and the label and points animators are stopped and hidden once that timer has
        // elapsed. State 0 does nothing.
        switch (multiX_lbl_state) {
            case 1:
                if (LevelManager.points_mult_timer.Remaining() < 1) {
                    multiX_lbl_state = 2;
                    multiX_lbl_anim.SetTrigger("blink");
                }
                break;
            case 2:
                if (LevelManager.points_mult_timer.HasElapsed()) {
                    multiX_lbl_state = 0;
                    multiX_lbl_anim.SetTrigger("stop");
                    multiX_lbl_t.gameObject.SetActive(false);
                    _instance.pts_anim.SetTrigger("stop");
                }
                break;
        }
    }
    #endregion  // MultiX


    #region Level Clear
    /// <summary>
    /// Created on the first ShowFlash and reused for every later flash.
    /// </summary>
    TimeManager.Timer flash_timer;

    /// <summary>
    /// White flash of the given duration.
    /// </summary>
    public static void ShowFlash(float flash_duration) {
        ShowFlash(flash_duration, Color.white);
    }

    public static void ShowFlash(float flash_duration, Color flash_color) {

        if (!_instance) {
            return;
        }

        if (_instance.flash_timer == null) {
            _instance.flash_timer = new TimeManager.Timer( true );
        }
        // Restarting the timer lets a new flash replace one that is still running.
        _instance.flash_timer.Reset(flash_duration);
        // Alpha starts at 0; UpdateFlash raises it and lowers it again over the timer.
        flash_color.a = 0;
        (_instance.flash_obj.renderer as SpriteRenderer).color = flash_color;
        _instance.flash_obj.SetActive(true);
    }

    void UpdateFlash() {
        if (flash_timer != null && flash_timer.Remaining() > 0) {            
            // With r = remaining / total, PingPong(r, 0.5) doubled gives 0 at r = 1, 1 at r = 0.5
            // and 0 at r = 0. The flash fades in over the first half and out over the second half.
            float alpha = 2*Mathf.PingPong(flash_timer.Remaining() / flash_timer.TotalTime(), .5f);
            Color alpha_color = ( (_instance.flash_obj.renderer as SpriteRenderer).color );
            alpha_color.a = alpha;
            (_instance.flash_obj.renderer as SpriteRenderer).color = alpha_color;
        } else if (_instance.flash_obj.activeSelf) {
            _instance.flash_obj.SetActive(false);
        }
    }

    public static void SplashBlood(Vector3 blood_pos, float _rad) {
        // Roughly one third each: "a" when the first draw is below 0.33, otherwise "b" or "c" by a
        // second independent draw split at 0.5.
        string bl_color = Random.value < 0.33f ? "a" : Random.value < 0.5f ? "b" : "c";
        SpawnInfo sp = new SpawnInfo();
        sp.spawnPath = "FX/blood_screen_" + bl_color;
        sp.spawnParent = CameraAdaptable.cam_t;
        sp.spawnLocally = true;
        // Converts the world position to an offset from the camera, the spawn parent, and scatters
        // it by up to half of _rad on each axis. For _rad 2 the splash lands within 1 unit of
        // blood_pos horizontally and vertically.
        sp.spawnLocation = blood_pos - sp.spawnParent.position + _rad * ( Random.value - 0.5f ) * Vector3.up + _rad * ( Random.value - 0.5f ) * Vector3.right;
        // A fixed z of 0.1 places every splash at the same depth relative to the camera.
        sp.spawnLocation.z = 0.1f;
        FX.SpawnNewFX(sp);
    }
    #endregion  // Level Clear


    #region Duel Level
    public static void ShowDuelCountdown() {
        if (!_instance) {
            return;
        }

        // Hides every direct child of the HUD, then turns back on only the pause button, the duel
        // score and, if present, the fade sprite.
        foreach(Transform t in _instance.transform) {
            t.gameObject.SetActive( false );
        }
        _instance.transform.FindChild( "pause_bt" ).gameObject.SetActive( true );
        _instance.transform.FindChild( "duel_score" ).gameObject.SetActive( true );

        Transform duel_fade = _instance.transform.FindChild( "duel_fade" );
        if (duel_fade) {
            _instance.duel_fade = duel_fade.renderer as SpriteRenderer;
            duel_fade.gameObject.SetActive( true );
        }

        _instance.duel_score_player_t = _instance.transform.FindChild( "duel_score/duel_score_player" );
        _instance.duel_score_zombie_t = _instance.transform.FindChild( "duel_score/duel_score_enemy" );
        // The first three round markers of each side start hidden; GoNextDuel reveals them from
        // the scores.
        _instance.duel_score_player_t.GetChild( 0 ).gameObject.SetActive( false );
        _instance.duel_score_player_t.GetChild( 1 ).gameObject.SetActive( false );
        _instance.duel_score_player_t.GetChild( 2 ).gameObject.SetActive( false );
        _instance.duel_score_zombie_t.GetChild( 0 ).gameObject.SetActive( false );
        _instance.duel_score_zombie_t.GetChild( 1 ).gameObject.SetActive( false );
        _instance.duel_score_zombie_t.GetChild( 2 ).gameObject.SetActive( false );

        // Starts step 1, the fade in, lasting duelEndRoundFade.
        _instance.duel_timer = new TimeManager.Timer( false, _instance.duelEndRoundFade );
        _instance.duel_step = 1;
        LevelManager.ResetNextDuel();
    }

    void UpdateDuelCountdown() {
        if (duel_step > 0 && duel_timer != null) {
            // Black screen fade in (step 1) fade out (step 7)
            if (duel_step == 1) {
                // a = 2 * remaining. With duelEndRoundFade 0.75 it goes from 1.5 down to 0. Lerp
                // clamps its parameter, so the camera stays 0.5 up until 0.5 remains and then
                // moves to the origin while keeping its z. The fade alpha falls with it.
                float a = 2f*duel_timer.Remaining( );
                CameraAdaptable.cam_t.position = Vector3.Lerp( Vector3.zero + CameraAdaptable.cam_t.position.z*Vector3.forward , 0.5f*Vector3.up + CameraAdaptable.cam_t.position.z*Vector3.forward , a  );
                if (duel_fade) {
                    duel_fade.color = new Color(duel_fade.color.r, duel_fade.color.g, duel_fade.color.b, a);
                }
            } else if (duel_step == 7) {
                // a = 1 - 2 * remaining. With 0.75 on the timer it is negative at first, so the
                // camera holds at the origin, then moves toward 0.5 down while the fade rises to
                // full once 0.5 remains.
                float a = 1f - 2f * duel_timer.Remaining();
                CameraAdaptable.cam_t.position = Vector3.Lerp(Vector3.zero + CameraAdaptable.cam_t.position.z*Vector3.forward, -0.5f * Vector3.up + CameraAdaptable.cam_t.position.z*Vector3.forward, a);
                if (duel_fade) {
                    duel_fade.color = new Color(duel_fade.color.r, duel_fade.color.g, duel_fade.color.b, a);
                }
            }

            // Timer finished
            if (duel_timer.HasElapsed()) {
                if (duel_step == 1) {
                    // fadeIn to fadeOut -> step 2
                    duel_step++;
                    // The countdown phase lasts 3 units of timer time, with the duel button and
                    // countdown animation visible.
                    duel_timer.Reset(3);
                    _instance.transform.FindChild("duel_bt").gameObject.SetActive(true);
                    duel_count_anim.gameObject.SetActive(true);
                } else if (duel_step == 2) {
                    // countdown to countdown.0 -> step 3
                    duel_step++;
                    // The wait before the duel opens is random, so the opening moment cannot be
                    // timed from the countdown.
                    duel_timer.Reset(Random.Range(duelReadyTimeRange.x,duelReadyTimeRange.y));
                } else if (duel_step == 3) {
                    // countdown.0 to player action -> step 4
                    duel_step++;
                    // The timer is not reset here. It has already elapsed, so step 4 also passes
                    // on the next frame and moves to step 5.
                    duel_count_anim.Play( "ui_duel_countdown_0" );
                    LevelManager.OpenDuel();
                } else if (duel_step == 4) {
                    // step 5
                    duel_step++;
                    // Step 5 has no branch of its own; the sequence stays there until GoNextDuel
                    // moves it to 6.
                    duel_timer.Reset(0);
                } else if (duel_step == 6) {
                    // countdown to fadeOut -> step 7
                    duel_step++;
                    duel_timer.Reset(duelEndRoundFade);
                    transform.FindChild("duel_bt").gameObject.SetActive(false);
                    duel_count_anim.gameObject.SetActive(false);
                } else if (duel_step == 7) {
                    // step 7 to step 1 or step 8
                    duel_step = (LevelManager.ResetNextDuel() ? 1 : duel_step + 1);
                    duel_timer.Reset( duelEndRoundFade );
                }
            }
        }
    }

    /// <summary>
    /// Called when a round is decided. Round markers are shown from the scores, and the step goes
    /// up by one with the end-of-round wait on the timer. When called from step 5, that leads to
    /// step 6.
    /// </summary>
    public static void GoNextDuel(bool player_wins_round) {
        if (!_instance) {
            return;
        }

        for (int i = 0; i < _instance.duel_score_player_t.childCount; ++i) {
            // Markers up to the score are shown. Example: a score of 2 shows children 0 and 1 and
            // hides the rest.
            _instance.duel_score_player_t.GetChild( i ).gameObject.SetActive( i < LevelManager.duel_score_player );
        }
        for (int i = 0; i < _instance.duel_score_zombie_t.childCount; ++i) {
            _instance.duel_score_zombie_t.GetChild( i ).gameObject.SetActive( i < LevelManager.duel_score_zombie);
        }

        _instance.duel_step++;
        _instance.duel_timer.Reset( _instance.duelEndRoundWait );
    }

    public static bool DuelCanShoot() {
        // Shooting is allowed from the countdown (step 2) until the round is decided (step 6). It
        // is false when there is no instance.
        return _instance && _instance.duel_step > 1 && _instance.duel_step < 6;
    }
    #endregion  // Duel Level
}

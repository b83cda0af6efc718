/*
 * Plays a character's hit reaction: it picks a hit side, holds the body kinematic, and times
 * either a short cooldown or a longer stun. When the hit is a stun and the user owns a divine
 * perk, a fatality gauge is attached to the character, and only the gauge of the static
 * fatality_target is shown. TryFatality checks the gauge's timing window. On success, GoFatalityGo
 * pauses the rest of the game, plays the player's fatality against this character, waits for
 * LevelManager to finish, restores the scene and sets health to zero. The static doing_fatality
 * flag is shared by all instances, so one fatality runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StateHit : ControllerState
{
  public float normalHitCooldown = 0.5f;
  public float stunDuration = 1.5f;
  public float fatality_speed = 1f;
  /// <summary>
  /// -1 means no hit since the last DoEnable; otherwise it holds the last side used, 0 or 1.
  /// </summary>
  float hit_type = -1f;

  TimeManager.Timer stun_timer;
  Vector2 _distance;
  Rigidbody2D _rb2d;

  // -----------------------------------------------------------------
  public GameObject fatality_ui;
  private GameObject _fatality;
  private Animator _fatality_anim;
  private bool is_stunned;
  public AudioClip fatalityHitSound;

  /// <summary>
  /// Static, so it is shared by all characters; CanDoFatality checks it.
  /// </summary>
  private static bool doing_fatality;
  private static StateHit _fatality_target;
  public static StateHit fatality_target { get { return _fatality_target; } set { _fatality_target = value; } }

  Transform ui_backdrop_focus;

  // -----------------------------------------------------------------
  public override string stateName
  {
    get
    {
      return "hit";
    }
  }

  // -----------------------------------------------------------------
  public override void DoEnable()
  {
    // Makes the first hit after enabling pick a random side again.
    hit_type = -1f;
  }

  // -----------------------------------------------------------------
  public override void BeginState()
  {
    base.BeginState();

    // random hit type
    if (hit_type < 0f)
      hit_type = Random.Range(0, 2);
    else
      hit_type = hit_type == 0f ? 1f : 0f; // contrato (troca o lado)
    // The int overload of Random.Range excludes 2, so the first hit uses side 0 or 1, and each
    // later hit flips to the other side.
    _animator.SetFloat("hit_type", hit_type);

    // The body is fetched once and stays kinematic for the whole hit; EndState sets it back.
    if (_rb2d == null) _rb2d = gameObject.GetComponent<Rigidbody2D>();
    _rb2d.isKinematic = true; // não me empurra por fora

    // é stun?
    is_stunned = _animator.GetFloat("stun_type") > 0f;

    // zero timers
    if (stun_timer == null) stun_timer = new TimeManager.Timer(false, -1f);
    // The timer is created once. A stun lasts stunDuration and any other hit lasts
    // normalHitCooldown.
    stun_timer.Reset(is_stunned ? stunDuration : normalHitCooldown);

    // True when the user holds grade 0 of any of the four divine perks; the perk loop in
    // GoFatalityGo depends on at least one being owned.
    bool has_perk = GameManager.game_user.HasPerkGrade("perk_divine01", 0) || 
      GameManager.game_user.HasPerkGrade("perk_divine02", 0) ||
      GameManager.game_user.HasPerkGrade("perk_divine03", 0) ||
      GameManager.game_user.HasPerkGrade("perk_divine04", 0);

    // fatality?
    if (is_stunned && fatality_ui != null && has_perk)
    {
      _fatality = Instantiate(fatality_ui) as GameObject;
      _fatality.name = fatality_ui.name;

      SkeletalSprite.SocketInfo s = _skel.GetSocketBone("gauge_socket");
      _fatality.transform.parent = s.socket_t;
      _fatality.transform.localPosition = Vector3.zero;
      _fatality.transform.localRotation = Quaternion.identity;
      _fatality.transform.localScale = Vector3.one;

      // Gauge speed is fatality_speed times one minus the player's speed mod, with a floor of
      // 0.05. Example: speed 1 with mod 0.3 gives 0.7, and a mod of 1.2 gives -0.2, which is
      // raised to 0.05.
      float mod = 1f - LevelManager.game_player_model.GetFloat("fatality.speed_mod");
      _fatality_anim = _fatality.GetComponent<Animator>();
      if (_fatality_anim)
      {
        _fatality_anim.speed = Mathf.Max(0.05f, fatality_speed * mod);
      }
    }
  }

  // -----------------------------------------------------------------
  public override void EndState()
  {
    base.EndState();

    // stun_type is cleared only when the timer has run out; if the state ends sooner, the value
    // stays set on the animator.
    if (stun_timer.HasElapsed())
    {
      _animator.SetFloat("stun_type", 0f);
    }
    stun_timer.Reset(-1.0f);
    is_stunned = false;

    if (_fatality)
    {
      Destroy(_fatality);
      _fatality = null;
      _fatality_anim = null;
    }

    // Undoes the kinematic setting made in BeginState.
    _rb2d.isKinematic = false;
  }

  // -----------------------------------------------------------------
  public override void UpdateState()
  {
    // Only the gauge of the current fatality_target stays visible; other characters hide theirs.
    if (_fatality_anim != null)
    {
      // se não for a atual eu mato
      if (this == _fatality_target && !_fatality_anim.gameObject.activeSelf) _fatality_anim.gameObject.SetActive(true);
      if (this != _fatality_target && _fatality_anim.gameObject.activeSelf) _fatality_anim.gameObject.SetActive(false);
    }
    if (is_stunned)
    {
      // A stun also ends early when something else sets stun_type to zero. Non-stunned hits are
      // not ended from here.
      if (stun_timer.HasElapsed() || 
        _animator.GetFloat("stun_type") == 0.0f)
      {
        _handler.TriggerTransition("go_idle");
      }
    }
  }

  public bool CanDoFatality()
  {
    // Also false on every character while any fatality is playing, because doing_fatality is
    // static.
    return (is_stunned && !doing_fatality);
  }

  public bool IsFatalityOpen()
  {
    bool open = false;
    if (_fatality != null && _fatality_anim != null)
    {
      // Taking normalized time modulo 0.5 splits each loop into two halves, and the window is open
      // near each half's boundary. Example: 1.45 gives 0.45, open; 1.2 gives 0.2, closed; 2.03
      // gives 0.03, open. Without a gauge the window is closed.
      float norm_time = (_fatality_anim.GetCurrentAnimatorStateInfo(0).normalizedTime % 0.5f);
      open = norm_time < 0.075 || norm_time > 0.42;
    }
    return open;
  }

  // funcao q chama a gameplay no caso de sucesso
  public bool TryFatality()
  {
    bool ret = IsFatalityOpen();

    // The coroutine starts even on a miss, but it does nothing when given false.
    StartCoroutine(GoFatalityGo(ret));

    return ret;
  }

  // funcao q executa a fatality
  public IEnumerator GoFatalityGo(bool _ok)
  {
    if (_ok)
    {
      // Set first, so CanDoFatality refuses other characters for the whole sequence.
      doing_fatality = true;

      Destroy(_fatality);

      InputTouchManager.SetDepthBlock(10000);
      // ativo camera lenta
      CameraAdaptable.DoZoom(2.0f);
      GameUI.ShowFlash(0.15f, Color.red);

      // pause zombies
      TimeManager.pause_game = true;
      // Freezes the animators found under the layer manager, then restarts only the player's and
      // this character's.
      Animator[] all_anim_in_play = LayerManager.LayerManagerObject().GetComponentsInChildren<Animator>();
      foreach (Animator _a in all_anim_in_play)
      {
        _a.speed = 0f;
      }

      // activate
      GameObject _judas = LevelManager.game_player;
      Animator _judas_anim = _judas.GetComponentInChildren<Animator>();

      _judas_anim.speed = 1f;
      _animator.speed = 1f;

      // get random perk
      int selected_fatality = 0;
      // Retries random perks 1 to 4 until it finds one the user owns; ToString("00") turns 3 into
      // "perk_divine03". Success needs a gauge, and a gauge is only created when such a perk is
      // owned.
      do
      {
        selected_fatality = Random.Range(1, 5);
      } while (!GameManager.game_user.HasPerkGrade("perk_divine" + selected_fatality.ToString("00"), 0));

      // animaqões
      ActionAttack _judas_at = _judas.GetComponent<ActionAttack>();
      if (_judas_at)
      { // for some reason banners are different
        _judas_at.SetWeaponLayer(3, 0f);
        _judas_at.DoFatality(selected_fatality);
      }
      // Passes the chosen fatality to the animator as a negative deadType, for example -3.
      _animator.SetFloat("deadType", -(float)selected_fatality);

      _handler.TriggerTransition("go_fatality"); // os outros ja estao paradinhos

      // troco de lado
      SkeletalSprite _judas_skel = _judas.GetComponentInChildren<SkeletalSprite>();
      SkeletalSprite z_skel = GetComponentInChildren<SkeletalSprite>();
      // Places this character 0.7 units to the player's right, or to the left when the player is
      // mirrored, and 0.05 lower for fatality 3. It is then mirrored opposite to the player.
      transform.position = _judas.transform.position + Vector3.right * (_judas_skel.isMirror ? -0.7f : 0.7f) - Vector3.up * (selected_fatality == 3 ? 0.05f : 0.0f);
      z_skel.isMirror = !_judas_skel.isMirror;

      // change layer
      GameElement j_gelem = _judas.GetComponent<GameElement>();
      GameElement z_gelem = GetComponent<GameElement>();
      z_gelem.ChangeLayer("FatalityPlane");
      j_gelem.ChangeLayer("FatalityPlane");

      // backdrop
      GameObject ui_backdrop = CameraAdaptable.cam_t.FindChild("GameUI/fatality_backdrop").gameObject;
      ui_backdrop.SetActive(true);

      ui_backdrop_focus = ui_backdrop.transform.FindChild("fatality_focus");
      // The focus is centred between the two characters, 0.4 units up, and unparented so it keeps
      // that world position until it is reparented at the end.
      ui_backdrop_focus.position = (transform.position + _judas.transform.position) * 0.5f + Vector3.up * 0.4f;
      ui_backdrop_focus.parent = null;

      ui_backdrop_focus.localScale = new Vector3(4, 4, 1);

      // espera terminar a fatality
      do
      {
        // Waits one frame at a time until LevelManager reports the fatality finished.
        yield return null;
      } while (LevelManager.IsDoingFatality());

      // judas end fatality
      if (_judas_at)
      { // for some reason banners are different
        _judas_at.SetWeaponLayer(3, 1f);
      }

      // antes de poder ter morrido ele muda
      ui_backdrop.SetActive(false);
      ui_backdrop_focus.parent = ui_backdrop.transform;


      // change layer back
      j_gelem.ChangeLayer("GamePlane");
      z_gelem.ChangeLayer("GamePlane");

      // desativo camera lenta
      CameraAdaptable.DoZoom(1.0f);
      // If the level ended during the fatality, the game stays paused and input stays blocked.
      if (!LevelManager.is_level_ended)
      {
        // unpausa zombies
        all_anim_in_play = LayerManager.LayerManagerObject().GetComponentsInChildren<Animator>();
        foreach (Animator _a in all_anim_in_play)
        {
          // Animators destroyed during the fatality are skipped.
          if (_a != null)
          {
            _a.speed = 1f;
          }
        }
        TimeManager.pause_game = false;
        InputTouchManager.SetDepthBlock(-1000);
      }

      // state_hit -> state_ko
      _model.SetFloat("health", 0f);
      // The flag stays set until this point, so no other fatality can start while the scene is
      // being restored.
      doing_fatality = false;
    }
  }

  private void OnDisable()
  {
    // Because the flag is static, disabling any StateHit during a fatality resets zoom, input
    // blocking and pause. It also destroys this instance's backdrop focus if one was unparented.
    if (doing_fatality)
    {
      if(ui_backdrop_focus)
        Destroy(ui_backdrop_focus.gameObject);
      CameraAdaptable.cam_zoom = 1f;
      InputTouchManager.SetDepthBlock(-1000);
      TimeManager.pause_game = false;
      doing_fatality = false;
    }
  }
}

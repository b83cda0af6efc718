/*
 * Drives an enemy through a repeating cycle: dash to one of two limits, wait, attack, stay
 * vulnerable for a while, then dash toward the other side. Four booleans hold the current phase,
 * and the enemy is invincible in every phase except the vulnerable one. Each frame after the phase
 * logic, health is compared with healthPctChangeBehaviour. Once it falls to that fraction, the
 * handler swaps this state for StateIAMove.
 */
using UnityEngine;

public class StateIADash : ControllerState
{
  public Vector2 dashSpeed = new Vector2(2.1f, 2.1f);
  public float waitAttack = 1f;
  public float waitVulnerable = 1f;

  public float healthPctChangeBehaviour = 0.5f;

  ActionMove _act_move;
  ActionAttack _act_attack;
  Transform _player;

  public Vector2 dashLimitLeft;
  public float dashLimitLeftSize;
  public Vector2 dashLimitRight;
  public float dashLimitRightSize;
  TimeManager.Timer wait_timer;
  Vector2 dash_target;
  bool is_dashing, is_attacking, is_waiting, is_vulnerable;

  // -----------------------------------------------------------------
  public override string stateName
  {
    get
    {
      return "ai_dash";
    }
  }

  // -----------------------------------------------------------------
  public override void BeginState()
  {
    base.BeginState();

    _act_move = GetComponent<ActionMove>();
    _act_move.maxSpeed = dashSpeed;
    _act_attack = GetComponent<ActionAttack>();

    _animator.SetFloat("weapon_type", -1f); // so machine attack

    if (wait_timer == null) wait_timer = new TimeManager.Timer(false, -1f);
    wait_timer.Reset(-1f);

    _model.SetFlag("is_invencible", true);
  }

  // -----------------------------------------------------------------
  public override void EndState()
  {
    base.EndState();
    _animator.SetFloat("weapon_type", 0f); // normal machines
  }

  // -----------------------------------------------------------------
  public override void UpdateState()
  {
    if (_player == null && LevelManager.game_player)
    {
      _player = LevelManager.game_player.transform;
    }

    if (_player == null) return;

    // Movement also stops while the animator is frozen at speed 0, as GoFatalityGo does to other
    // characters.
    if (_handler.QueryAction("IsDead") || _animator.speed <= 0f)
    {
      _act_move.ForceStopMovement();
      return;
    }

    // faço logica normal aqui
    if (is_dashing)
    {
      // Arrival depends on which limit the target came from: heading for the left limit, the dash
      // ends once x drops below it; heading right, once x passes above it.
      if ((dashLimitLeft.x == dash_target.x && transform.position.x < dash_target.x) ||
        (dashLimitRight.x == dash_target.x && transform.position.x > dash_target.x))
      {
        is_dashing = false;
        is_waiting = true;
        is_attacking = false;
        is_vulnerable = false;
        _act_attack.CancelAttack();

        _act_move.ForceStopMovement();
        // Collisions are off for the whole dash and come back on at arrival, before the enemy
        // turns toward the player.
        _skel.transform.FindChild("collisions").gameObject.SetActive(true);

        _skel.isMirror = _player.position.x < transform.position.x;

        wait_timer.Reset(waitAttack);
      }
      else
      {
        // Input is reapplied if something zeroed it mid-dash; a squared magnitude of 0.01 means a
        // length of 0.1 or less.
        if (_act_move.input.sqrMagnitude <= 0.01f)
        {
          _act_move.input = (dash_target - (Vector2)transform.position).normalized;
        }
      }
    }
    // se não é o primeiro, então eu verifico o estado
    else if (is_waiting)
    {
      if (wait_timer.HasElapsed())
      {
        is_dashing = false;
        is_waiting = false;
        is_attacking = true;
        is_vulnerable = false;
        _handler.TriggerTransition("do_attack");
        _animator.SetFloat("is_vulnerable", 1f);
      }
    }
    else if (is_attacking)
    {
      // The vulnerable window starts once the animator no longer answers the IsAttacking query.
      if (!_handler.QueryAction("IsAttacking"))
      {
        is_dashing = false;
        is_waiting = false;
        is_attacking = false;
        is_vulnerable = true;
        wait_timer.Reset(waitVulnerable);

        _model.SetFlag("is_invencible", false);
      }
    }
    else if (is_vulnerable)
    {
      // Clearing all four flags sends the next frame into the dash branch.
      if (wait_timer.HasElapsed())
      {
        is_dashing = false;
        is_waiting = false;
        is_attacking = false;
        is_vulnerable = false;
        _animator.SetFloat("is_vulnerable", 0f);

        _model.SetFlag("is_invencible", true);
      }
    }
    else
    {
      is_dashing = true;
      is_waiting = false;
      is_attacking = false;
      is_vulnerable = false;
      _act_attack.RequestAttack("lazarus_dash");
      _act_move.maxSpeed = dashSpeed;
      _skel.transform.FindChild("collisions").gameObject.SetActive(false);

      float target_x, target_y, target_size;

      // Targets alternate: if the last target was not at the left limit's x, the dash goes left,
      // otherwise right. dash_target starts at zero, so the first dash goes left unless
      // dashLimitLeft.x is zero.
      if (dashLimitLeft.x != dash_target.x)
      {
        target_x = dashLimitLeft.x;
        target_y = dashLimitLeft.y;
        target_size = dashLimitLeftSize;
      }
      else
      {
        target_x = dashLimitRight.x;
        target_y = dashLimitRight.y;
        target_size = dashLimitRightSize;
      }

      Vector2 delta = _player.position - transform.position;

      dash_target.x = target_x;
      // The target y is where the line from the enemy through the player reaches target x, clamped
      // to the limit's segment. Example: with the enemy at (0,0), the player at (2,1) and target x
      // at -4, y is -2; with a limit y of 0 and size 2, it clamps to -1.
      dash_target.y = transform.position.y + delta.y * (target_x - transform.position.x) / delta.x;
      dash_target.y = Mathf.Clamp(dash_target.y, target_y - 0.5f * target_size, target_y + 0.5f * target_size);
      _act_move.input = (dash_target - (Vector2)transform.position).normalized;
    }

    // caso a vida chegue no nivel desejado, muda o comportamento e volta para o estado de move
    float curHealth = _model.GetFloat("health");
    float maxHealth = _model.GetFloat("maxHealth");
    float healthPct = curHealth / maxHealth;
    // Example: 50 of 100 health gives 0.5, which meets the default threshold. Both handler calls
    // match states by class name.
    if (healthPct <= healthPctChangeBehaviour)
    {
      _handler.ForceEndState("StateIADash");
      _handler.ForceBeginState("StateIAMove");
    }
  }

  void OnDrawGizmos()
  {
    Gizmos.color = Color.blue;

    // The vertical segments show the y range each dash target is clamped to.
    Gizmos.DrawLine(dashLimitLeft - 0.5f * dashLimitLeftSize*Vector2.up, dashLimitLeft + 0.5f * dashLimitLeftSize * Vector2.up);
    Gizmos.DrawLine(dashLimitRight - 0.5f * dashLimitRightSize * Vector2.up, dashLimitRight + 0.5f * dashLimitRightSize * Vector2.up);
  }
}

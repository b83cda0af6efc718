/*
 * Moves an enemy toward the hero and makes it attack. Enemies share two static attack slots beside
 * the hero. Only a slot holder closes to attackDistance and triggers "do_attack" when its timer
 * has elapsed; the others wait at waitDistance on their own side. A slot is claimed in UpdateState
 * and released on EndState, on DoDisable, or when the hero is gone or this character is dead.
 * FreeAllSlots clears both slots for everyone, because the array outlives any single instance.
 */
using UnityEngine;

public class StateIAMove : ControllerState
{
  public Vector2 moveSpeed = new Vector2(1f, 0.5f);
  public float attackDistance = 0.6f; // from the hero, in an attack slot
  public float waitDistance = 1.5f;   // from the hero, while both slots are taken
  public float attackWait = 1f;       // between two attacks

  // attack slots around the hero (0 left, 1 right): an enemy takes a free one to approach and attack
  static StateIAMove[] attack_slots = new StateIAMove[2];

  ActionMove _act_move;
  int my_slot = -1;
  TimeManager.Timer attack_timer;

  // -----------------------------------------------------------------
  public override string stateName
  {
    get
    {
      return "ai_move";
    }
  }

  public static void FreeAllSlots()
  {
    for (int i = 0; i < attack_slots.Length; i++) attack_slots[i] = null;
  }

  void FreeSlot()
  {
    // The owner check stops this enemy from freeing a slot that FreeAllSlots cleared and another
    // enemy then took.
    if (my_slot >= 0 && attack_slots[my_slot] == this) attack_slots[my_slot] = null;
    my_slot = -1;
  }

  // -----------------------------------------------------------------
  public override void BeginState()
  {
    base.BeginState();
    _act_move = GetComponent<ActionMove>();
    _act_move.maxSpeed = moveSpeed;

    // The timer is made once and reused. Each entry restarts it, so a fresh state waits attackWait
    // seconds before its first attack.
    if (attack_timer == null) attack_timer = new TimeManager.Timer(false, -1f);
    attack_timer.Reset(attackWait);
  }

  public override void EndState()
  {
    base.EndState();
    FreeSlot();
    _act_move.ForceStopMovement();
  }

  public override void DoDisable()
  {
    FreeSlot();
  }

  // -----------------------------------------------------------------
  public override void UpdateState()
  {
    GameObject player = LevelManager.game_player;
    if (!player || _handler.QueryAction("IsDead"))
    {
      FreeSlot();
      _act_move.ForceStopMovement();
      return;
    }
    if (_handler.QueryAction("IsAttacking"))
    {
      _act_move.ForceStopMovement();
      return;
    }

    Vector2 player_pos = player.transform.position;
    // side is 1 when the enemy stands right of the hero. It tries the slot on its own side first,
    // then the other one, and keeps whatever it got until it frees it.
    int side = player_pos.x < transform.position.x ? 1 : 0;
    if (my_slot < 0)
    {
      if (!attack_slots[side]) my_slot = side;
      else if (!attack_slots[1 - side]) my_slot = 1 - side;
      if (my_slot >= 0) attack_slots[my_slot] = this;
    }

    // Example: hero at x 0 with attackDistance 0.6 puts slot 1 at x 0.6 and slot 0 at x -0.6. An
    // enemy on the right with no slot waits at x 1.5. The hero's y is kept.
    Vector2 target = player_pos + Vector2.right * (my_slot >= 0 ?
      (my_slot == 1 ? attackDistance : -attackDistance) :
      (side == 1 ? waitDistance : -waitDistance));
    Vector2 delta = target - (Vector2)transform.position;

    // 0.1 is the arrival tolerance. Inside it the enemy stops, faces the hero through isMirror,
    // and may attack.
    if (delta.magnitude > 0.1f)
    {
      _act_move.input = delta.normalized;
    }
    else
    {
      _act_move.ForceStopMovement();
      _skel.isMirror = player_pos.x < transform.position.x;

      // Only slot holders attack. The timer restarts right after the transition, so attacks come
      // at least attackWait apart.
      if (my_slot >= 0 && attack_timer.HasElapsed())
      {
        _handler.TriggerTransition("do_attack");
        attack_timer.Reset(attackWait);
      }
    }
  }
}

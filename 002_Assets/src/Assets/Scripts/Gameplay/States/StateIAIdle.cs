/*
 * Chases the player while idle: the direction goes to ActionMove and the distance to the
 * animator's speed, and an attack is triggered when closer than 0.6 units.
 */
using UnityEngine;

public class StateIAIdle : ControllerState
{
  ActionMove _actMove;
  Vector2 deltaMov;
  GameObject _player;

  public override string stateName
  {
    get
    {
      return "idle";
    }
  }

  public override void BeginState()
  {
    base.BeginState();
    _actMove = gameObject.GetComponent<ActionMove>();
    _player = LevelManager.game_player;

    deltaMov = _player.transform.position - transform.position;

    if (deltaMov.magnitude < 0.6)
    {
      deltaMov.x = 0f;
      deltaMov.y = 0f;

      // This trigger goes through the handler, so DisableAllTransitions blocks it; the one in
      // UpdateState is set on the animator directly.
      _handler.TriggerTransition("do_attack");
    }
  }

  public override void EndState()
  {
    base.EndState();
  }

  public override void UpdateState()
  {
    // vou deixar dinamico por enquanto
    _player = LevelManager.game_player;

    deltaMov = _player.transform.position - transform.position;

    // Zeroing the offset stops movement and sets speed to 0 while attacking.
    if (deltaMov.magnitude < 0.6)
    {
      deltaMov.x = 0f;
      deltaMov.y = 0f;
      _animator.SetTrigger("do_attack");
    }

    _actMove.input = deltaMov.normalized;
    _actMove.UpdateMovement();
    _animator.SetFloat("speed", deltaMov.magnitude);
  }
}

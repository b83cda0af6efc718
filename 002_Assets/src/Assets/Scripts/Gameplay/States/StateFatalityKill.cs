/*
 * On leaving the fatality-kill state, zeroes the fatality_kill animator float and clears the
 * doing_fatality model flag.
 */
using UnityEngine;

public class StateFatalityKill : ControllerState
{
  public override string stateName { get { return "fatalityKill"; } }

  public override void EndState()
  {
    base.EndState();
    _animator.SetFloat("fatality_kill", 0f);
    _model.SetFlag("doing_fatality", false);
  }
}

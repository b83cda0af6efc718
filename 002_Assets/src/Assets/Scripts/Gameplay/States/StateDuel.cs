/*
 * Runs a character's part in a duel. On entry each side turns to face its opponent, and a zombie
 * also hides its weapon and registers itself with LevelManager. While the duel is open, a zombie
 * waits a random delay drawn from duelTimeRange, then fires, shows its weapon and scores the duel.
 */
using UnityEngine;

public class StateDuel : ControllerState
{
  [MinMax(0f, 0.9f)]
  public Vector2 duelTimeRange;
  TimeManager.Timer duel_wait;

  public override string stateName { get { return "duel"; } }

  public override void BeginState()
  {
    base.BeginState();
    duel_wait = null;
    // The player faces the ZombieDuel object; isMirror is true when that object is to the player's
    // left.
    if (_model.GetFlag("isPlayer"))
    {
      _skel.isMirror = LayerManager.GetGroup("Zombies")._parent.FindChild("ZombieDuel").position.x < transform.position.x;
    }
    else
    {
      _skel.isMirror = LevelManager.game_player.transform.position.x < transform.position.x;

      _model.GetGameObject("weapon").SetActive(false); // desativo o objeto da arma
      LevelManager.RegisterZombieDuel(gameObject);
    }
  }

  public override void EndState()
  {
    base.EndState();
    duel_wait = null;
  }

  public override void UpdateState()
  {
    if (!_model.GetFlag("isPlayer"))
    {
      if (LevelManager.IsDuelOpen())
      {
        if (duel_wait == null)
        {
          duel_wait = new TimeManager.Timer(false);
          duel_wait.Reset(Random.Range(duelTimeRange.x, duelTimeRange.y));
        }

        // The open check is repeated when the timer fires. Clearing the timer lets a new random
        // delay start next frame if the duel stays open.
        if (duel_wait != null && duel_wait.HasElapsed())
        {
          if (LevelManager.IsDuelOpen())
          {
            _handler.TriggerTransition("go_duel_shot");
            _model.GetGameObject("weapon").SetActive(true); // ativo o objeto da arma
            LevelManager.ScoreDuel(false);
          }

          duel_wait = null;
        }
      }
      else
      {
        // Dropping the timer means the next opening of the duel draws a fresh delay.
        if (duel_wait != null) duel_wait = null;
      }
    }
  }
}

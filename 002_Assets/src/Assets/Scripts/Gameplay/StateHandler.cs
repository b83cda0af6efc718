/*
 * Keeps a character's gameplay states in step with its Animator. Every ControllerState component
 * on the object sits in one of three lists: inactive, active or forced. Whenever the animator's
 * state name or tag hash changes, UpdateStates moves states between the inactive and active lists,
 * calling EndState and BeginState as it does. Active and forced states get UpdateState each frame
 * unless the game is paused. Forced states move in and out only through ForceBeginState and
 * ForceEndState, so animator changes never end them. Named queries from the inspector are hashed
 * once in InitHandler and answer QueryAction, which TriggerTransition can use to gate animator
 * triggers.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SetupCharacter))]  // garanto q teremos um modelo associado
public class StateHandler : MonoBehaviour
{
  [System.Serializable]
  public class StateQuery
  {
    public string query_name;
    public string[] state_tags;
  }
  /// <summary>
  /// Hashed form of one state_tags entry. tag_hash is compared against both the animator tag and
  /// the state name, and neg is set when the entry was written with a leading '!'.
  /// </summary>
  public class StateQueryCached
  {
    public int tag_hash;
    public bool neg;
  }

  private Animator _animator;
  private AnimatorStateInfo _state;
  private List<ControllerState> force_states;
  private List<ControllerState> active_states;
  private List<ControllerState> inactive_states;
  /// <summary>
  /// Name and tag hashes seen by the last UpdateStates; comparing the current hashes against these
  /// is what detects a state change.
  /// </summary>
  private int prev_state;
  private int prev_tag;
  /// <summary>
  /// While set, both TriggerTransition overloads return without touching the animator.
  /// </summary>
  private bool cancelTransitions;

  // -----------------------------------------------------------------
  [SerializeField]
  public StateQuery[] stateQueries;
  /// <summary>
  /// Maps each query name to its cached entries and is built by InitHandler; a slot is null where
  /// the inspector tag was empty.
  /// </summary>
  private Dictionary<string, StateQueryCached[]> state_queries_dict;

  // -----------------------------------------------------------------
  public bool QueryAction(string _query)
  {
    // The first entry whose hash equals the current tag or name decides the result: true, or false
    // if that entry is negated. When nothing matches, the result is the neg of the last non-empty
    // entry. Example: {"Idle","Run"} in state Jump gives false, {"!Dead"} in Jump gives true, and
    // {"!Dead"} in Dead gives false. An unknown query gives false.
    bool result = false;
    if (state_queries_dict.ContainsKey(_query))
    {
      foreach(StateQueryCached state_query in state_queries_dict[_query])
      {
        if (state_query == null) continue; // empty tag entry
        if (state_query.tag_hash == _state.tagHash || state_query.tag_hash == _state.nameHash)
        {
          return !state_query.neg;
        }
        result = state_query.neg;
      }
    }
    return result;
  }

  public void DisableAllTransitions() { cancelTransitions = true; }
  public void EnableAllTransitions() { cancelTransitions = false; }
  public void TriggerTransition(string _transition)
  {
    if (cancelTransitions) return; // não posso fazer nada

    if (_animator)_animator.SetTrigger(_transition);
  }

  // -----------------------------------------------------------------
  public bool TriggerTransition(string _transition, string _query)
  {
    if (cancelTransitions) return false; // não posso fazer nada

    // Returns true when the query passed and the trigger was requested, so callers can tell
    // whether the query allowed it.
    if (QueryAction(_query))
    {
      TriggerTransition(_transition);
      return true;
    }
    return false;
  }

  // -----------------------------------------------------------------
  public void ForceBeginState(string _forced_state)
  {
    // Forced states are left out of the end and begin checks in UpdateStates until ForceEndState.
    // A state that is already active just moves, without a second BeginState; an inactive one is
    // begun here. Matching is by class name, so every component of that class is moved.
    for (int i = active_states.Count - 1; i >= 0; --i)
    {
      if (active_states[i].GetType().Name == _forced_state)
      {
        force_states.Add(active_states[i]);
        active_states.RemoveAt(i);
      }
    }
    for (int i = inactive_states.Count - 1; i >= 0; --i)
    {
      if (inactive_states[i].GetType().Name == _forced_state)
      {
        force_states.Add(inactive_states[i]);
        inactive_states[i].BeginState();
        inactive_states.RemoveAt(i);
      }
    }
  }
  public void ForceEndState(string _forced_state)
  {
    // On release, the state returns to active if the current animator state still wants it, and
    // keeps running without a new BeginState. Otherwise it is ended and put back in the inactive
    // list. Add comes before RemoveAt because both read force_states[i].
    for (int i = force_states.Count - 1; i >= 0; --i)
    {
      if (force_states[i].GetType().Name == _forced_state)
      {
        if (force_states[i].ShouldBeActive(_state.tagHash, _state.nameHash))
        {
          active_states.Add(force_states[i]);
          force_states.RemoveAt(i);
        }
        else
        {
          inactive_states.Add(force_states[i]);
          force_states[i].EndState();
          force_states.RemoveAt(i);
        }
      }
    }
  }

  // -----------------------------------------------------------------
  public void ResetAnimation()
  {
    // Restarts the state last read by UpdateStates from normalized time 0.
    _animator.Play(_state.nameHash, -1, 0f);
  }

  // -----------------------------------------------------------------
  void Awake()
  {
    // OnDisable and UpdateStates also call InitHandler, so this runs only when nothing has set the
    // animator yet.
    if (!_animator)
    {
      InitHandler();
    }
  }
  void OnDisable()
  {
    // Ends running states before InitHandler rebuilds the lists, which puts every state back in
    // the inactive list. Zeroing the previous hashes makes the next update treat the current
    // animator state as a change, so matching states begin again.
    for (int i = active_states.Count - 1; i >= 0; --i)
    {
      active_states[i].EndState();
    }
    for (int i = force_states.Count - 1; i >= 0; --i)
    {
      force_states[i].EndState();
    }
    prev_state = prev_tag = 0;
    InitHandler();
  }

  // -----------------------------------------------------------------
  void InitHandler()
  {
    // SetupCharacter is guaranteed by RequireComponent, and the animator it returns is what every
    // later step reads.
    _animator = GetComponent<SetupCharacter>().GetAnimator();
    inactive_states = new List<ControllerState>(GetComponents<ControllerState>());
    active_states = new List<ControllerState>(inactive_states.Count);
    force_states = new List<ControllerState>(inactive_states.Count);

    // cacheio os estados pra evitar os Hashes em runtime
    if (state_queries_dict == null)
      state_queries_dict = new Dictionary<string, StateQueryCached[]>(stateQueries.Length);
    else
      state_queries_dict.Clear();

    // A tag written as "!Dead" becomes neg = true with the hash of "Dead". If a query_name is
    // repeated, only the tags of its last entry are kept.
    foreach (StateQuery stateQuery in stateQueries)
    {
      StateQueryCached[] stateQueryCached_list = new StateQueryCached[stateQuery.state_tags.Length];
      for (int i = 0; i < stateQuery.state_tags.Length; ++i)
      {
        if (!string.IsNullOrEmpty(stateQuery.state_tags[i]))
        {
          stateQueryCached_list[i] = new StateQueryCached();
          stateQueryCached_list[i].neg = stateQuery.state_tags[i][0] == '!';
          stateQueryCached_list[i].tag_hash = Animator.StringToHash(stateQuery.state_tags[i].Substring(stateQueryCached_list[i].neg?1:0));
        }
      }
      state_queries_dict[stateQuery.query_name] = stateQueryCached_list;
    }
  }

  // -----------------------------------------------------------------
  void Update()
  {
    UpdateStates();
  }

  // quando desativo objetos no meio do caminho do attack eventualmente fica dessincronizado
  public void UpdateStates()
  {
    if (!_animator)
    {
      InitHandler();
    }

    if (_animator)
    {
      // o estado das animacoes
      for (int i = 0; i < 1; ++i)
      {
        // Only layer 0 is read. During a transition the destination state is used, so states
        // switch when the transition starts rather than when it ends.
        _state = _animator.IsInTransition(i) ? _animator.GetNextAnimatorStateInfo(i) : _animator.GetCurrentAnimatorStateInfo(i);
        bool state_has_changed = prev_state != _state.nameHash;
        bool tag_has_changed = prev_tag != _state.tagHash;

        // Ending comes before updating, so a state that no longer applies gets no UpdateState this
        // frame.
        if (state_has_changed || tag_has_changed)
        {
          for (int j = active_states.Count - 1; j >= 0; --j)
          {
            if (!active_states[j].ShouldBeActive(_state.tagHash, _state.nameHash))
            {
              inactive_states.Add(active_states[j]);
              active_states[j].EndState();
              active_states.RemoveAt(j);
            }
          }
        }

        for (int j = 0; j < active_states.Count; ++j)
        {
          // While TimeManager.pause_game is set, no state is updated, but the end and begin checks
          // still run.
          if (!TimeManager.pause_game)
          {
            active_states[j].UpdateState();
          }
        }

        for (int j = force_states.Count - 1; j >= 0; --j)
        {
          if (!TimeManager.pause_game)
          {
            force_states[j].UpdateState();
          }
        }

        // States begun here get their first UpdateState on the next frame, because the update
        // loops have already run.
        if (state_has_changed || tag_has_changed)
        {
          for (int j = inactive_states.Count - 1; j >= 0; --j)
          {
            if (inactive_states[j].ShouldBeActive(_state.tagHash, _state.nameHash))
            {
              active_states.Add(inactive_states[j]);
              inactive_states[j].BeginState();
              inactive_states.RemoveAt(j);
            }
          }
        }
      }

      // Saved after all checks, so the next frame compares against this frame's state.
      prev_state = _state.nameHash;
      prev_tag = _state.tagHash;
    }
  }

  // -----------------------------------------------------------------
  public AnimatorStateInfo GetCurrentState()
  {
    // Returns the info read by the last UpdateStates, not a fresh animator query.
    return _state;
  }
}

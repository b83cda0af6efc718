/*
 * Base component for one character state, queried and driven by a sibling StateHandler. Awake
 * caches the model, skeleton and animator, hashes state_tags, optionally force-starts this state
 * under its class name, then runs the subclass DoAwake hook. ShouldBeActive reports a match when
 * either the given tag hash or state hash equals one of the cached tag hashes.
 */
using UnityEngine;

public class ControllerState : MonoBehaviour {

    [HideInInspector]
    public int[] state_tags_hashes;
	public string[] state_tags;
    public bool forceBeginAtStart;

    public virtual string stateName
    {
        get
        {
            return "generic";
        }
    }
	
	protected SkeletalSprite _skel;
	protected Animator _animator;
	protected StateHandler _handler;
    protected ModelInfo _model;
	
	void Awake()
    {
        _model = GetComponent<ModelInfo>();//model handler
		
		SetupCharacter _setup = GetComponent<SetupCharacter>();
        _skel = _setup.GetSkeletal();
        _animator = _setup.GetAnimator();

		// Built once in Awake, so ShouldBeActive compares ints each frame; editing state_tags
		// after Awake does not change matching.
		state_tags_hashes = new int[state_tags.Length];
		for(int i = 0; i < state_tags.Length; i++) {
			state_tags_hashes[i] = Animator.StringToHash(state_tags[i]);
		}

        _handler = GetComponent<StateHandler>();
			
		if(forceBeginAtStart)
			_handler.ForceBeginState(this.GetType().Name);

        // Runs last, so subclass DoAwake code can rely on _model, _skel, _animator and _handler
        // being set.
        DoAwake();
    }

    void OnEnable()
    {
        if (forceBeginAtStart)
            _handler.ForceBeginState(this.GetType().Name);
        DoEnable();
    }

    void OnDisable()
    {
        DoDisable();
    }
	
	public virtual void DoAwake () {

    }
	
    public virtual void DoEnable()
    {
    }

    public virtual void DoDisable()
    {
    }
	
	public virtual void BeginState() {
    }
	
	public virtual void EndState() {
    }
	
    public virtual void UpdateState()
    {
    }

    public virtual bool ShouldBeActive(int _tag_hash, int _state_hash)
    {
        for (int i = 0; i < state_tags_hashes.Length; i++)
        {
            if (state_tags_hashes[i] == _tag_hash || state_tags_hashes[i] == _state_hash)
            {
                return true;
            }
        }

        return false;
    }
}

/*
 * Base for action components. Awake resolves the animator, skeleton, model and state handler,
 * through SetupCharacter in children when present or by searching children directly, and then
 * calls DoAwake. Enable and disable forward to DoEnable and DoDisable, which subclasses override.
 */
using UnityEngine;

public class ActionGeneric : MonoBehaviour {
	
	protected SetupCharacter _setupChar;
	protected Animator _anim;
	protected SkeletalSprite _skel;
	protected ModelInfo _model;
	protected StateHandler _handler;

	void Awake() {
		_setupChar = GetComponentInChildren<SetupCharacter>();
		if (_setupChar) {
			_anim = _setupChar.GetAnimator();
			_skel = _setupChar.GetSkeletal();
			_model = _setupChar.GetModel();
			_handler = _setupChar.GetStateHandler();
		} else {
			_anim = GetComponentInChildren<Animator>();
			_skel = GetComponentInChildren<SkeletalSprite>();
			_model = GetComponentInChildren<ModelInfo>();
			_handler = GetComponentInChildren<StateHandler>();
		}


		// Called after the references are set, so overrides can use them.
		DoAwake();
	}

    void OnEnable()
    {
        DoEnable();
    }

    void OnDisable()
    {
        DoDisable();
    }

	public virtual void DoAwake() { }
    public virtual void DoEnable() { }
    public virtual void DoDisable() { }
}

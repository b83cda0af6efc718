/*
 * Replaces animation clips on the first Animator in this object or its children by wrapping its
 * controller in an AnimatorOverrideController that maps each original clip to a replacement. This
 * happens in Awake when overrideAtStart is set, or on demand through RedoOverride.
 */
using System;
using UnityEngine;

public class AnimationSetOverride : MonoBehaviour
{

    private Animator _animator;
    [SerializeField]
    private AnimationClipOverride[] clipOverrides;

    public bool overrideAtStart = true;

    [Serializable]
    public class AnimationClipOverride {

        public AnimationClip originalClip;
        public AnimationClip overrideWith;
    }

    public void Awake () {
        if (overrideAtStart) {
            RedoOverride();
        }

    }

    public void RedoOverride () {

        _animator = GetComponentInChildren<Animator>();

        AnimatorOverrideController overrideController = new AnimatorOverrideController();
        // The new override wraps whatever controller is current, so calling RedoOverride again
        // layers a new override on top of the previous one.
        overrideController.runtimeAnimatorController = _animator.runtimeAnimatorController;

        foreach (AnimationClipOverride item in clipOverrides) {
            overrideController[item.originalClip] = item.overrideWith;
        }   

        _animator.runtimeAnimatorController = overrideController;
    }

}

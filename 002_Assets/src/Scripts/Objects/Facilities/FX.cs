/*
 * Runs one pooled visual effect. InitFx attaches it to an owner and may hand back an already
 * running copy instead; otherwise it plays the start animation and sound and starts WaitForFXEnd
 * unless StayVisible is set. WaitForFXEnd waits either for the animator to finish its idle state
 * or for a timed duration. It then triggers the destroy animation, waits for it to play out,
 * notifies the owner and returns the object to the pool. PauseFX and OnEnable let a timed effect
 * resume with the time it had left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class FX : MonoBehaviour {

    /// <summary>
    /// Message names sent to the owner object when the effect starts and ends; a missing receiver
    /// is not an error.
    /// </summary>
    public string notifyBeginFx = string.Empty;
    public string notifyEndFx = string.Empty;
    public bool null_bool = false;
    /// <summary>
    /// Zero or less means the end is driven by the animator; above zero it is a time, which the
    /// owner's ModelInfo value may replace.
    /// </summary>
    public float fx_duration = 0f;
    private bool fx_paused = false;
    /// <summary>
    /// Time that the next WaitForFXEnd waits, set from fx_duration in InitFx or to the remaining
    /// time in PauseFX.
    /// </summary>
    private float actual_duration = 0f;
    /// <summary>
    /// When set, an effect with the same name already running on the owner is extended rather than
    /// duplicated.
    /// </summary>
    public bool regenerateFX = false;
    public bool StayVisible = false;

    public float particleSystemScale = 1f;
    public AudioClip fx_sound;

    private Animator anim;
    private GameObject objectToAttachFX;
    private ParticleSystem ps;

    private TimeManager.Timer fx_timer;

    void OnEnable()
    {
        // Unity stops coroutines when an object is deactivated, so a paused effect restarts its
        // wait here with the time saved by PauseFX.
        if (fx_paused)
        {
            StartCoroutine(WaitForFXEnd());
        }
    }

    public void PauseFX()
    {
        if (fx_timer != null && !fx_timer.HasElapsed())
        {
            fx_paused = true;
            actual_duration = fx_timer.Remaining();
        }
    }

    /// <summary>
    /// Restarts the existing timer; fx_timer must already exist, which InitFx checks before calling
    /// this on an older effect.
    /// </summary>
    public void SetFxDuration(float _newDuration)
    {
        fx_timer.Reset(_newDuration);
    }

    IEnumerator WaitForFXEnd()
    {
        // Untimed effect: with no Animator the loop is skipped and the effect ends at once.
        if (fx_duration <= 0f)
        {
            //wait until "start" animation has ended
            while (anim && (!anim.GetCurrentAnimatorStateInfo(0).IsName("base.idle_FX") || anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f))
            {
                yield return null;
            }
        }
        else
        {
            if (objectToAttachFX)
            {
                ModelInfo owner_model = objectToAttachFX.GetComponent<ModelInfo>();

                // The owner's multiplier is skipped on resume so that the saved remaining time is
                // not scaled twice.
                if(owner_model && !fx_paused)
                {
                    float mult_duration = owner_model.GetFloat(name + ".duration_mult");
                    if(mult_duration > 0)
                        actual_duration *= mult_duration;
                }
            }

            fx_paused = false;
            fx_timer = new TimeManager.Timer(false, -1f);
            fx_timer.Reset(actual_duration);
            while (!fx_timer.HasElapsed())
            {
                yield return null;
            }
        }
        //start "destroy" animation
        if (anim)
            anim.SetTrigger("destroy");
        // Without an Animator the default state has nameHash 0, which makes both waits below fall
        // through.
        AnimatorStateInfo state = anim ? anim.GetCurrentAnimatorStateInfo(0) : new AnimatorStateInfo();

        AnimatorStateInfo old_state = state;
        // Waits for the trigger to move the animator out of the state it was in.
        while (state.nameHash != 0 && old_state.nameHash == state.nameHash)
        {
            yield return null;
            state = anim.GetCurrentAnimatorStateInfo(0);
        }

        //wait "destroy" animation end
        while (old_state.nameHash != 0 && state.length > 0 && state.normalizedTime < 1 && !state.loop)
        {
            yield return null;
            state = anim.GetCurrentAnimatorStateInfo(0);
        }

        if (objectToAttachFX)
        {
            objectToAttachFX.SendMessage(notifyEndFx, this.gameObject, SendMessageOptions.DontRequireReceiver);
        }

        DisableFX();
    }

    public void DisableFX()
    {
        PoolManager.RecoverObject(this.gameObject);
    }

    public void AnimSpawnNewFX(AnimationEvent _animEvt)
    {
        // Animation event hook: the event's string names the effect, which is attached to the
        // owner or, when there is none, to this object.
        SpawnNewFX(_animEvt.stringParameter, objectToAttachFX ? objectToAttachFX.transform : this.transform);
    }

    public static void SpawnNewFX(string _info, Transform _parent)
    {
        SpawnNewFX(new SpawnInfo(_info, _parent));
    }

    public static void SpawnNewFX(SpawnInfo _info)
    {
        PoolManager.GetPoolFX(_info);
    }

    public GameObject InitFx(GameObject parent_object)
    {
        // A null parent skips the duplicate check, the duration lookup and the begin message.
        objectToAttachFX = parent_object;
        if(objectToAttachFX)
        {
            if (regenerateFX)
            {
                FX old_fx = null;
                FX[] old_fxs = objectToAttachFX.GetComponentsInChildren<FX>(true);
                foreach (FX fx in old_fxs)
                {
                    // Matches by GameObject name, so pooled copies must keep the same name; the
                    // first match other than this object is taken.
                    if (fx.name == name && fx.gameObject != gameObject)
                    {
                        old_fx = fx;
                        break;
                    }
                }
                // This new instance goes back to the pool, and the older one, with its timer
                // restarted at fx_duration, is returned instead.
                if (old_fx && old_fx.fx_timer != null && !old_fx.fx_timer.HasElapsed())
                {
                    old_fx.SetFxDuration(old_fx.fx_duration);
                    PoolManager.RecoverObject(gameObject);
                    return old_fx.gameObject;
                }
            }


            float loaded_fx_duration = -1;

            ModelInfo owner_model = objectToAttachFX.GetComponent<ModelInfo>();

            if(owner_model)
            {
                loaded_fx_duration = owner_model.GetFloat(name + ".duration");
            }

            // The owner's value overrides only timed effects, and only when it is positive; an
            // untimed effect stays untimed.
            if (fx_duration > 0 && loaded_fx_duration > 0)
                fx_duration = loaded_fx_duration;

            objectToAttachFX.SendMessage(notifyBeginFx, this.gameObject, SendMessageOptions.DontRequireReceiver);
        }

        actual_duration = fx_duration;

        anim = GetComponent<Animator>();
        if (anim)
            anim.Play("start_FX");

        if (fx_sound)
            AudioManager.PlaySound(fx_sound, false, "SFX");

        // With StayVisible set no end wait runs, so the effect stays until something returns it to
        // the pool.
        if (!StayVisible)
            StartCoroutine(WaitForFXEnd());

        return gameObject;
    }
}

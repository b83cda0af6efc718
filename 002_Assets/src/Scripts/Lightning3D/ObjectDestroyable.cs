/*
 * Drives a breakable object from its health ratio, which the animator receives every frame. At
 * zero health, the hitbox is disabled and the sound and level notice fire once. The object returns
 * to the pool when its non-looping animation finishes.
 */
using UnityEngine;

public class ObjectDestroyable : MonoBehaviour {

	public float mercyTimeItemSpawned;
	public float timeItemSpawnedActive;

	private ModelInfo _model;

	private bool destroyed;
	public AudioClip destroySound;

	private Animator _animator;
	private Transform hitbox_t;

	void Awake() {

		_model = GetComponent<ModelInfo>();
		// Starting health becomes maxHealth, so the ratio starts at 1; e.g. health 30 of 40 feeds
		// 0.75.
		_model.SetFloat("maxHealth", _model.GetFloat("health"));

		_animator = GetComponent<Animator>();
		if(_animator) { _animator.logWarnings = false; }

		hitbox_t = transform.Find ("collisions/HitBox");
		if(hitbox_t) { hitbox_t.gameObject.SetActive(true); }
	}

	void Update() {

		// Check object status
		float healthPercentage= _model.GetFloat("health") / _model.GetFloat("maxHealth");
		_animator.SetFloat ("health", healthPercentage);

		// Check if this element will be destroyed
		if(healthPercentage <= 0) {

			if(!destroyed) {

				if(hitbox_t) { hitbox_t.gameObject.SetActive(false); }

				destroyed = true;
				AudioManager.PlaySound(destroySound, false, "SFX");
				LevelManager.ObjectDestroyed(name);
			}

			AnimatorStateInfo animState = GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
			if(!animState.loop && animState.normalizedTime >= 1) {
				if(name.Contains("break_jar")) {
					// Jars read the third jar achievement's current value and report that value
					// plus one to all three tiers.
					SocialManager.MutantAchievement ach = GameManager.game_user.UserAchievement("com.veldezo.fistofjesus.ach.jardestroy02");
					int new_num = (int)Mathf.Round(ach.currentValue)+1;
					SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.jardestroy00", new_num);
					SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.jardestroy01", new_num);
					SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.jardestroy02", new_num);

				}
				PoolManager.RecoverObject (gameObject);
			}

		}
	}
}

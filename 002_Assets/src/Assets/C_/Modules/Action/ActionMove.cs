/*
 * Drives a 2D rigidbody each physics step. Velocity moves toward the input scaled by maxSpeed, the
 * skeleton is mirrored by input direction, and the animator's speed follows the result.
 */
using UnityEngine;

public class ActionMove : MonoBehaviour {

	Rigidbody2D _rb2d;
	private Vector2 desireVel;
	/// <summary>
	/// Dead zone: an input x within ±0.05 leaves the facing unchanged.
	/// </summary>
	const float change_direction_threshold = 0.05f;

	SkeletalSprite _skSp;
	Animator _animator;
	ModelInfo _model;

	Vector2 _input;
	public Vector2 input {
		set {
			_input = value;
		}
		get {
			return _input;
		}
	}

	Vector2 _maxSpeed;
	public Vector2 maxSpeed {
		set {
			_maxSpeed = value;
		}
		get {
			return _maxSpeed;
		}
	}

	/// <summary>
	/// Largest velocity change per second; with a fixed_dt of 0.02, velocity changes by at most 20
	/// per step.
	/// </summary>
	float _inertia = 1000f;

	/// <summary>
	/// Requires SetupCharacter and ModelInfo on this same object.
	/// </summary>
	void Awake () {
		_rb2d = GetComponent<SetupCharacter>().GetRigidBody2D();
		_skSp = GetComponent<SetupCharacter>().GetSkeletal();
		_animator = _skSp.GetComponent<Animator>();
		_model = GetComponent<ModelInfo>();
	}

	public void ForceStopMovement() {
		input = Vector2.zero;
		desireVel = Vector2.zero;
		_rb2d.velocity = desireVel;
	}

	public void UpdateMovement() {
	}

	void FixedUpdate () {

		if (TimeManager.pause_game) {
			_rb2d.velocity = Vector2.zero;
			return;
		}

		if (input.x > change_direction_threshold && _skSp.isMirror) {
			_skSp.isMirror = false;
		} else if (input.x < -change_direction_threshold && ! _skSp.isMirror) {
			_skSp.isMirror = true;
		}

		Vector2 _move_speed = maxSpeed;
		// speed_up adds to a base of 1, so −0.5 halves the speed; at −1 or below the multiplier is
		// skipped and maxSpeed is used unchanged.
		float _mult_speed = 1f + _model.GetFloat("speed_up");
		if (_mult_speed > 0f) {
			_move_speed *= _mult_speed;
		}

		desireVel = Vector2.MoveTowards(desireVel, 
										Vector2.Scale(input, _move_speed), 
										TimeManager.fixed_dt * _inertia);
        
		_rb2d.velocity = desireVel;


		if (_animator) {
			_animator.SetFloat("speed", desireVel.magnitude);
		}

	}
}

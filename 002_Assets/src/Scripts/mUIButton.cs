/*
 * A touch button that registers with InputTouchManager under but_name while enabled, and is
 * hit-tested through screen rectangles, Box2D children and colliders. Update runs a small state
 * machine. A touch-down starts the Pressed coroutine, a touch-up after that starts Released, and
 * Released calls Clicked if it finishes undisturbed; losing the touch after the press animation
 * has finished cancels instead. Both coroutines push the button down and darken it through the
 * Custom/ButtonShader property _ValueShift, timed by an Animator state or by press_duration. The
 * label is a localized TextMesh child, and with buttonAutosize the background is widened to the
 * label's layout width plus 2.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class mUIButton : MonoBehaviour, mUITouchElement {

	public string but_name = string.Empty;
	public string but_text = string.Empty;
	public string clickCB = string.Empty;
	
	public float buttonSize;
	public bool buttonAutosize;
    public List<Rect> screenZones;
    	
	private List<Box2D> boxes;
	private List<Collider> colliders;
	public bool doBoxFromRenderer;
	
	public GameObject clickParent;
	
	private Animator _animator;
	private Transform bg_bt;
	private Transform text_bt;
	
	private Vector3 but_orig;
	public int depth;
	public float press_duration;
	public float press_displace;
	public float press_darkness;
	public int press_steps;
	
	private bool is_disable = false;	
	
	public AudioClip press_sound;
	
	private int state;            // 0: not pressed. 1: pressed. 2: done pressing. Changed to pressed. 3: release. Changed to not pressing
	
	public int GetDepth() {
		return depth;
	}
	
	
	public string GetName() {
		return but_name;
	}
	
	public Transform GetTransform() {
		return transform;
	}
	
	public bool IsActive () {
		return !is_disable;
	}
	
	// Use this for initialization
	void Awake () {
		_animator = GetComponent<Animator>();
		
		Rect b_rect = new Rect();
		float scale = Screen.height * 0.5f / Camera.main.orthographicSize;
		b_rect.width = transform.localScale.x * scale;
		b_rect.height = transform.localScale.y * scale;
		b_rect.center = new Vector2(transform.localPosition.x * scale + Screen.width * 0.5f, transform.localPosition.y * scale + Screen.height * 0.5f);
		bg_bt = transform.FindChild("button_bg");
		text_bt = transform.FindChild("button_text");
		// The label is looked up first as the direct child button_text, then under the sockets
		// path.
		if ( text_bt == null )
		    text_bt = transform.FindChild("sockets/button_socket/button_text");		
		if ( text_bt != null )
		    text_bt.GetComponent<TextMesh>().text = LocalizationManager.GetText(but_text);		
				
		RegenerateTouchZones();
		
		// let's see if we have to autoresize again
		if ( text_bt != null ) {
			mUILayout _textLayout = text_bt.GetComponent<mUILayout>();
			
			if ( _textLayout) {
				// The button width is the label frame width plus 2 units of padding; it is applied
				// only when buttonAutosize is set and the width differs.
				float button_width = _textLayout.GetUIFrame().width + 2;
				if ( buttonAutosize && buttonSize != button_width )
					SetButtonSize(button_width);
			}
		}
	}
	
	void OnEnable() {
		// A button with an empty but_name is never registered with InputTouchManager.
		if ( !string.IsNullOrEmpty(but_name) ) {
			InputTouchManager.AddButton(this);
		}
		
		// Resetting _ValueShift to 1 undoes any darkening left by a press that was cancelled or
		// disabled partway through.
		if ( renderer && renderer.material && renderer.material.shader.name == "Custom/ButtonShader" ) {
			renderer.material.SetFloat("_ValueShift", 1);
		}
		
		ReparseButtonText();
	}
	
	void ReparseButtonText() {
		if ( text_bt == null )
		    text_bt = transform.FindChild("button_text");
		if ( text_bt == null )
		    text_bt = transform.FindChild("sockets/button_socket/button_text");		
		if ( text_bt != null )
		    text_bt.GetComponent<TextMesh>().text = LocalizationManager.GetText(but_text);		
	}
	
	public static void ReparseAllButtonText() {
		foreach (mUIButton button in FindObjectsOfType(typeof(mUIButton)) ) {
			button.ReparseButtonText();
		}
	}
	
	void OnDisable() {
		if ( !string.IsNullOrEmpty(but_name) ) {
			InputTouchManager.RemoveButton(this);
			// If no press ever recorded an origin, the current position is taken as the origin, so
			// Cancel does not snap the button to the local origin.
			if ( but_orig == Vector3.zero )
				but_orig = transform.localPosition;
			Cancel();
		}
	}
    
    /// <summary>
    /// Any zone value of 1 or less is treated as a fraction of the screen and converted to pixels;
    /// for example, x 0.5 on a 1920-wide screen becomes 960. Each call with doBoxFromRenderer set
    /// adds one more Box2D component to the object.
    /// </summary>
    public void RegenerateTouchZones() {
		// if we use relative positions, then convert the screenZone to pixels
		for (int i=0; i<screenZones.Count; ++i) {
		    Rect rect = screenZones[i];
			if ( rect.x <= 1 )
		        rect.x *= Screen.width;
			if ( rect.y <= 1 )
		        rect.y *= Screen.height;
			if ( rect.width <= 1 )
		        rect.width *= Screen.width;
			if ( rect.height <= 1 )
		        rect.height *= Screen.height;
			screenZones[i] = rect;
		}
		
		boxes = new List<Box2D>(GetComponentsInChildren<Box2D>());
		colliders = new List<Collider>(GetComponentsInChildren<Collider>());
		
		if ( doBoxFromRenderer && renderer != null ) {
			// create the box to produce the center
			Box2D _box = gameObject.AddComponent<Box2D>();
	        // The box is first built from the renderer's world bounds, then re-centred by
	        // subtracting the object's position, so it is stored relative to the transform.
	        _box.box_rect = new Rect(renderer.bounds.min.x, renderer.bounds.min.y, renderer.bounds.size.x, renderer.bounds.size.y);
			_box.box_rect.center -= new Vector2(transform.position.x, transform.position.y);

			boxes.Add(_box);
		
		}
		

    }
	
	void Update () {
		if ( is_disable )
		    return;
		
		// At most one transition happens per frame. If Released starts while Pressed is still
		// running, Pressed sees state 3, stops applying its effects and does not set state 2.
		if ( state == 0 && InputTouchManager.GetButtonDown(but_name) ) {
			// if we click and were not clicked previously, lets start the state
			StartCoroutine(Pressed());
		} else if ( (state == 1 || state == 2) && InputTouchManager.GetButtonUp(but_name) ) {
			// if the finger is released while on, then we do the second action
			StartCoroutine(Released());
		} else if ( state == 2 && !InputTouchManager.GetButton(but_name) ) {
			// the button has been clicked before, but now is released before doing the anim
			Cancel();
		}
		
	}
	
	void LateUpdate() {
		if ( text_bt != null ) {
			mUILayout _textLayout = text_bt.GetComponent<mUILayout>();
			
			if ( _textLayout) {
				float button_width = text_bt.GetComponent<mUILayout>().GetUIFrame().width + 2;
				if ( buttonAutosize && buttonSize != button_width )
					SetButtonSize(button_width);
			}
		}
	}
	
	/// <summary>
	/// Cancel only resets the state and the position. A running coroutine keeps looping but applies
	/// no more effects, because the state is no longer 1 or 3, so Released will not call Clicked.
	/// </summary>
	public void Cancel() {
		state = 0;
		
		if ( _animator ) {
			_animator.Play("button_canceled");
		}
		
		transform.localPosition = but_orig;
	}
	
	public IEnumerator Pressed() {
		if ( state == 0 )
			but_orig = transform.localPosition;
		
		state = 1;	
		
		
		// With an Animator, the length of the current state replaces press_duration as the wait
		// time.
		float anim_wait = press_duration;
		if ( _animator ) {
			_animator.Play("button_pressed");
			anim_wait = _animator.GetCurrentAnimatorStateInfo(0).length;
		}
		
		// do the animation
		float total_wait = anim_wait;
		
		// The loop ends only when the remaining wait is used up and, if there is an Animator, its
		// current state has reached normalized time 1.
		while(anim_wait > 0 || (_animator && _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)) {
			yield return null;
			
			if ( _animator ) {
				anim_wait = (1 - _animator.GetCurrentAnimatorStateInfo(0).normalizedTime) * _animator.GetCurrentAnimatorStateInfo(0).length;
			} else {
				anim_wait -= TimeManager.dt;
			}
			
			if ( state == 1 ) {			
				// do the after animation effects
				float anim_value = press_steps <= 0 ? 1-anim_wait/total_wait : Mathf.Floor(press_steps * (1 - anim_wait/total_wait)) / press_steps;
				anim_value = Mathf.Clamp(anim_value, 0, 1);
				
				if ( press_displace > 0 )
					transform.localPosition = but_orig + Vector3.down * anim_value * press_displace;
					
				if ( press_darkness > 0 && renderer && renderer.material.shader.name == "Custom/ButtonShader" ) {
					renderer.material.SetFloat("_ValueShift", 1 - anim_value * press_darkness);
				}
			}
		}
		
		// State moves to 2 only if nothing changed it during the animation.
		if ( state == 1 )
			state = 2;
	}
	
	public IEnumerator Released() {
		// do the release of the animation
		state = 3;	
		
		
		float anim_wait = press_duration;
		if ( _animator ) {
			_animator.Play("button_released");
			anim_wait = _animator.GetCurrentAnimatorStateInfo(0).length;
		}
		
		// do the animation
		float total_wait = anim_wait;
		
		while(anim_wait > 0 || (_animator && _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)) {
			yield return null;
			
			if ( _animator ) {
				anim_wait = (1 - _animator.GetCurrentAnimatorStateInfo(0).normalizedTime) * _animator.GetCurrentAnimatorStateInfo(0).length;
			} else {
				anim_wait -= TimeManager.dt;
			}
			
			if ( state == 3 ) {			
				// do the after animation effects
				float anim_value = press_steps <= 0 ? anim_wait/total_wait : Mathf.Floor(press_steps * (anim_wait/total_wait)) / press_steps;
				anim_value = Mathf.Clamp(anim_value, 0, 1);
				
				if ( press_displace > 0 )
					transform.localPosition = but_orig + Vector3.down * anim_value * press_displace;
					
				if ( press_darkness > 0 && renderer && renderer.material.shader.name == "Custom/ButtonShader" ) {
					renderer.material.SetFloat("_ValueShift", 1 - anim_value * press_darkness);
				}
			}
		}

		if ( state == 3 )
		    Clicked();
		// State always returns to 0 when the release ends, whether or not it clicked.
		state = 0;
	}
	
	public void Clicked() {
		if ( press_sound)
		    AudioManager.PlaySound(press_sound, false, "SFX");
		
		if ( clickParent != null && !string.IsNullOrEmpty(clickCB) )
		    clickParent.SendMessage(clickCB, but_name, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// A disabled button never hits. Otherwise the tests stop at the first match: screen zones in
	/// pixel coordinates, then boxes in world coordinates, then each collider, tested with a ray
	/// from world_pos along +Z for up to 1000 units.
	/// </summary>
	public bool IsInside( Vector2 cam_pos, Vector3 world_pos) {
		bool hit = false;
		if ( is_disable )
		    return false;
		
		// test the screen rect
		if ( screenZones != null ) {
			for (int i = 0; !hit && i < screenZones.Count; ++i) {
				hit = hit || screenZones[i].Contains(cam_pos);
			}
		}
				
		if ( boxes != null ) {
			  for (int i = 0; !hit && i < boxes.Count; ++i) {
					hit = hit || boxes[i].Contains(world_pos);
				}
		}
		
		if ( colliders != null ) {
			for (int i = 0; !hit && i < colliders.Count; ++i) {
				Ray _aux = new Ray(world_pos, Vector3.forward);
				RaycastHit info;
				hit = hit || colliders[i].Raycast(_aux, out info, 1000f);
			}
		}
		
		return hit;
	}

	public void SetActiveButton (bool _state) {
		is_disable = ! _state;
	}
	
	public void UpdateButtonEditor() {
		if ( bg_bt == null )
		    bg_bt = transform.FindChild("button_bg");
		if ( text_bt == null )
		    text_bt = transform.FindChild("button_text");
		if ( text_bt == null )
		    text_bt = transform.FindChild("sockets/button_socket/button_text");
		if ( text_bt )
		    text_bt.GetComponent<TextMesh>().text = LocalizationManager.GetText(but_text);		
		if ( bg_bt ) {
			// Dividing by the parent's lossy x scale makes the background's world width equal
			// buttonSize; y and z are left as they are.
			bg_bt.localScale = new Vector3(buttonSize/bg_bt.parent.lossyScale.x, bg_bt.localScale.y, bg_bt.localScale.z);
		    bg_bt.GetComponent<mUILayout>().SetDirty(false);
		}
	}
	
	public void SetButtonSize(float _new_size) {
		buttonSize = _new_size;
		if ( bg_bt ) {
			bg_bt.localScale = new Vector3(buttonSize/bg_bt.parent.lossyScale.x, bg_bt.localScale.y, bg_bt.localScale.z);
		    bg_bt.GetComponent<mUILayout>().SetDirty(false);
		}
	}
	
	public void ChangeButtonText(string _new_text, string add_text = "")
	{
		but_text = _new_text;
		if (text_bt == null)
		    text_bt = transform.FindChild("button_text");
		if (text_bt == null)
		    text_bt = transform.FindChild("sockets/button_socket/button_text");
		if (text_bt != null)
			text_bt.GetComponent<TextMesh>().text = LocalizationManager.GetText(but_text) + (string.IsNullOrEmpty(add_text) ? "" : " " + add_text);
	}
}

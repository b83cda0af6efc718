/*
 * Shows an integer as a row of digit sprites with shadow copies, counting toward number_display
 * over countTime. Whenever the shown value changes, digits are created or destroyed to match
 * numberDigits, or the value's own digit count when numberDigits is not positive. New digits are
 * chained with mUILayout so each sits to the right of the previous one, interDigitSpace apart, and
 * their sprites are then set from numberSprites and shadowSprites. counterSound plays once when a
 * count begins.
 */
using UnityEngine;
using System.Collections.Generic;

public class mUICounter : MonoBehaviour {

	public string sortingLayerName;
	public int sortingOrder;
	
	public Sprite[] numberSprites = new Sprite[10];
	public Sprite[] shadowSprites = new Sprite[10];	
	public int numberDigits;
	
	public int number_display;
	private int prev_display;
	private float inter_display;
	
	public float countTime;
	
	private mUILayout _layout;
	
	public float interDigitSpace;
	public AudioClip counterSound;
	
	private List<SpriteRenderer> sprite_display;
	
	private float last_change;
	private float last_value;
	
	private AudioSource currentSound;
	
	public void SetCounter(int _new_number) {
		number_display = _new_number;
	}
	
	public void ClearCounter() {
		// The digits are rebuilt only when the shown value next changes, so clearing alone leaves
		// the counter empty.
		foreach (SpriteRenderer digit in sprite_display) Destroy(digit.gameObject);
		sprite_display.Clear();
	}
	
	// Use this for initialization
	void Awake () {
		currentSound = null;
		_layout = GetComponent<mUILayout>();
		last_change = -1;
		inter_display = number_display;
		// This initial value makes the first Update, called just below, see a change and build the
		// digits, unless number_display equals it.
		prev_display = -9999;
		Update();
	}
	
	private void EnsureDigits() {
		int num_of_digits = numberDigits > 0 ? numberDigits : NumOfDigits(prev_display);
		if ( sprite_display == null ) {
			sprite_display = new List<SpriteRenderer>();
		}
		
		int old_size = sprite_display.Count;
		if (old_size < num_of_digits ) {
			// need more digits
			mUILayout last_digit = old_size > 0 ? sprite_display[old_size-1].GetComponent<mUILayout>() : null;
			for (int i=old_size; i<num_of_digits; ++i) {
				// create more digits
				GameObject _digit = new GameObject("digit_"+i);
				_digit.transform.parent = transform;
				_digit.transform.localPosition = new Vector3(0, 0, 0);
				// The inverse of the digit's lossy scale gives it a world scale of 1, whatever the
				// counter's own scale.
				_digit.transform.localScale = new Vector3(1/_digit.transform.lossyScale.x,1/_digit.transform.lossyScale.y,1);
				
				SpriteRenderer sprite = _digit.AddComponent<SpriteRenderer>();
				sprite.sortingLayerName = string.IsNullOrEmpty(sortingLayerName) ? "UI" : sortingLayerName;
				sprite.sortingOrder = sortingOrder;
				// save it
				sprite_display.Add(sprite);
				
				// create a shadow
				GameObject _shadow = Instantiate(_digit) as GameObject;
				_shadow.name = "shadow";
				_shadow.transform.parent = _digit.transform;
				_shadow.transform.localPosition = new Vector3(0, 0, 0.001f);
				_shadow.transform.localScale = Vector3.one;
				
				mUILayout new_layout = _digit.AddComponent<mUILayout>();
				// The first digit gets a layout with no parent; each later digit is anchored to
				// the right edge and middle of the one before it.
				if (last_digit) {
					new_layout.SetParentX(last_digit);
					new_layout.offsetType_x = RefType.global;
					new_layout.ref_corner_x = RefAnchorHorizontal.right;
					new_layout.offsetValue_x = interDigitSpace;
					new_layout.SetParentY(last_digit);
					new_layout.ref_corner_y = RefAnchorVertical.middle;
					new_layout.offsetValue_y = 0;
				} 
				
				last_digit = new_layout;
			}
		} else if ( old_size > num_of_digits ) {
			int destroy_digints = old_size - num_of_digits;
			// Surplus digits are destroyed from the end of the list, which keeps the chain of
			// layouts intact.
			for ( int i=1; i<=destroy_digints; ++i) {
				// destroy the last gameobject
				Destroy(sprite_display[old_size - i].gameObject);
				sprite_display.RemoveAt( old_size - i );
			}
		}
	}
	
	private int NumOfDigits(int num) {
		int _digits = 0;
		
		// This counts the powers of ten that are no greater than num: 345 passes 1, 10 and 100,
		// giving 3. Zero or a negative number gives 1.
		for ( int i=1; i <= num; i = i * 10) {
			++_digits;
		}
		
		return _digits > 0 ? _digits : 1;
	}
	
	void Update () {
		if ( number_display != prev_display ) {
			// start playing the sound
			if ( counterSound && last_change < 0 ){
				currentSound = AudioManager.PlaySound(counterSound, false, "SFX");
			}
			
			
			// last_change and last_value mark where the current count started. Counting from 0 to
			// 100 with countTime 2 shows 25 after 0.5 time units.
			if ( last_change < 0 ) {
				last_change = TimeManager.time;
				last_value = inter_display;
			}
			
			if ( countTime <= 0) 
			    inter_display = number_display;
			else
			    inter_display = Mathf.Lerp(last_value, (float)number_display, (TimeManager.time - last_change)/countTime);
			
			
			// prev_display holds the truncated shown value, not the target, so Update keeps
			// running until the count reaches number_display.
			prev_display = (int)inter_display;
			// The sign is dropped; negative numbers are drawn as their absolute value.
			int i_remaining = prev_display < 0 ? -prev_display : prev_display;
			
			// create or delete the number of digits we need
			EnsureDigits();

			// Digits are filled from the last one in the list using the remainder by 10. A fixed
			// width pads with zeros, so 42 with 4 digits shows 0042.
			for (int i=sprite_display.Count-1; i>=0; --i) {
				sprite_display[i].sprite = numberSprites[i_remaining % 10];
				sprite_display[i].transform.FindChild("shadow").GetComponent<SpriteRenderer>().sprite = shadowSprites[i_remaining % 10];
				i_remaining /= 10;
				
				// make sure the centers are right
				sprite_display[i].GetComponent<mUILayout>().SetDirty(false);
			}
			
			if ( _layout )
				_layout.SetDirty(false);
				
		} else if ( last_change >= 0) {
			// Once the value has settled, the count resets, so the next change starts a new count
			// and plays the sound again.
			last_change = -1;
		}
	}
}

/*
 * Each frame this fills a charge meter toward full. The target charge and its fill time are read
 * from the player model under chargeValueName, and progress is drawn through the material's
 * _LimitY float, stored as charge minus one, so -1 is empty and 0 is full. At full the mUIButton
 * is enabled and blinks between blinkColor and black; below full it is disabled. The current
 * charge is written back to the model each frame unless the target is exactly 1.
 */
using UnityEngine;

public class UIChargeButton : MonoBehaviour {

	public string chargeValueName;
	private float current_charge;
	private float destiny_charge;
	
	private Material charge_material;
	private mUIButton _but;
	
	private bool boing;
	private Animator _anim;
	
	private float last_charge_speedup;
	
	public float blinkOnTime = 0.1f;
	public float blinkOffTime = 0.1f;
	public int blinkMax = 3;
	public Color blinkColor;
	
	private int blinkCount;
	
	private TimeManager.Timer blink_timer;
	private bool is_blinking;

	// Use this for initialization
	void Start () {
		_anim = GetComponent<Animator>();
		_but = GetComponent<mUIButton>();
		current_charge = 0;
		charge_material = transform.FindChild("sprites/b_charge_sprite").renderer.material;
		blink_timer = new TimeManager.Timer(false, -1);
	}
	
	// Update is called once per frame
	void Update () {
		if ( !LevelManager.game_player )
            return;
        
        destiny_charge = LevelManager.game_player_model.GetFloat(chargeValueName);
		// Progress is read back from the shader value rather than kept in a field, so the material
		// is the only store of it; for example, _LimitY -0.4 gives a charge of 0.6.
		current_charge = 1 + charge_material.GetFloat("_LimitY");
		
		if (!boing && current_charge < destiny_charge && destiny_charge == 1) {
			boing = true;
			_anim.Play("button_updating");
		} else
		if (current_charge > destiny_charge && destiny_charge == 0) {
			// special case for last Rage - reset button to empty
			current_charge = destiny_charge;
		}
		
		
		float value = LevelManager.game_player_model.GetFloat(chargeValueName+"_time");
		
		float angerSpeedup = LevelManager.game_player_model.GetFloat("special.charge_speedup");
		if ( angerSpeedup > 0 )
					value *= 1 - angerSpeedup;
		
		if (boing) {
			// While the target is 1, the fill time collapses, and the Max below lifts it to 1. A
			// fill time of 20 becomes 0.002 and then 1, so the meter completes within about one
			// unit of game time.
			value *= 0.0001f;
		}
		
		// The fill time is at least 1, so each step of game_dt/value is never larger than game_dt.
		// With a fill time of 10 and a speedup of 0.5, the value is 5, and the meter goes from 0
		// to 1 over 5 time units.
		value = Mathf.Max(1,value);
		
		if ( current_charge < 1 )
		    current_charge = Mathf.MoveTowards(current_charge, 1, TimeManager.game_dt/value);
		
		if ( current_charge >= 1) {  
				if (boing && _but.IsActive()) {
					_anim.Play("button_stop_updating");
				    boing = false;
				}
		
			    if ( !_but.IsActive() ) {
					_but.SetActiveButton(true);
					charge_material.SetColor("_Color", blinkColor);
					blink_timer.Reset(blinkOnTime);
					is_blinking = true;
					blinkCount = 0;
				}

			    // Each on phase followed by an off phase counts as one blink. When blinkMax is
			    // positive, blinking stops after blinkMax off phases, leaving the meter black.
			    // When blinkMax is 0 or less, it blinks for as long as the charge stays full.
			    if ( blink_timer.HasElapsed() ) {
					// debug control of blink amount:
					if ( blinkMax <= 0 || blinkCount < blinkMax) {
						// are we blinking ON the button?
						if ( !is_blinking ) {
							charge_material.SetColor("_Color", blinkColor);
							blink_timer.Reset(blinkOnTime);
							is_blinking = true;
						} else { // then we're blinking the OFF state
							++blinkCount;
							charge_material.SetColor("_Color", Color.black);
							blink_timer.Reset(blinkOffTime);
							is_blinking = false;
						}
					}
				}
		
		} else if ( current_charge < 1 ) {
		    if ( _but.IsActive() ) {
				_but.SetActiveButton(false);
				charge_material.SetColor("_Color", Color.black);
			}
		}
		
		charge_material.SetFloat("_LimitY", -1 + current_charge);
		// only save if we didn't reset the charge
		if ( destiny_charge != 1 )
		    LevelManager.game_player_model.SetFloat(chargeValueName, current_charge);
	}	
}

/*
 * Shows the player's level on the profile button as "Lvl. " plus two digits, e.g. 7 as "Lvl. 07",
 * rewriting it only when the level changes.
 */
using UnityEngine;

public class MenuPanelProfileButton : MonoBehaviour {

	mUIButton 	profile_button;
	int 		last_user_level;
	
	void OnEnable() {
		
		profile_button = transform.FindChild("profile_bt").GetComponent<mUIButton>();
		
		last_user_level = -1;
		Update();
	}
	
	void Update() {
		if (last_user_level!=GameManager.game_user.level) {
			
			last_user_level=GameManager.game_user.level;
			profile_button.ChangeButtonText("Lvl. "+last_user_level.ToString("00"), string.Empty);
			
		}
	}
}

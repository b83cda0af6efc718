using UnityEngine;

public class MenuPanelSplashScreen : MonoBehaviour {
	
	// Local values of the panel
	private bool waiting_click = false;
	
	/******************************************************************************/
	// EVENTS
	/******************************************************************************/
	
	// Active events every time that the panel desappear or appear
	protected void OnEnable() {
		// Taps are ignored until the splash animation calls EndSplashAnim.
		waiting_click = false;
		GameManager.UpdateMusicAndSFXConfiguration();
	}
	
	// Check panel events
	protected void Update() {
		// Detect when the user touch one button and change the state or simulate puting the player
		if(waiting_click && InputTouchManager.GetButtonUp("gamelobby_screen")) {
			// Cleared before loading so one tap starts only one menu load.
			waiting_click = false;
			GameManager.showAds = false;
			
			// Load the next or first menu
			GameManager.LoadMenu(false);
		}
	}
	
	/******************************************************************************/
	// ANIM CALLBACK EVENTS
	/******************************************************************************/
	
	// Sound event
	public void SoundEvent(AnimationEvent evnt_data) {
		AudioClip auClip = evnt_data.objectReferenceParameter as AudioClip;
		AudioManager.PlaySound(auClip);
	}
	
	// End splash animation
	public void EndSplashAnim() {
		waiting_click = true;
		AudioManager.PlayMusic(MainMenu.GetMainMenuMusic());
		
		// Deactivate facebook button if user its already connected
		WeldaTor.Social.FacebookSocialPlatform facebook_pltm = (WeldaTor.Social.FacebookSocialPlatform)SocialManager.GetPlatform("facebook");
		// A missing platform or local user counts as not connected, leaving the Facebook button
		// visible. The cast above throws if the platform is another type.
		bool is_connected = (facebook_pltm != null) && (facebook_pltm.localUser != null) && (facebook_pltm.localUser.authenticated); 
		transform.FindChild("fb_button").gameObject.SetActive(!is_connected);
	}
}

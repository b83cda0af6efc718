/*
 * The panel shows and edits the game user's settings: sound and music volume sliders, the push
 * notification toggle, language, the promo code, the profile image and the Facebook and Google
 * Play login buttons. OnEnable finds child objects by path and caches them in fields, sets the
 * button sprites from stored values, then runs Update once. Update then polls every frame for
 * slider drags, profile image changes and login state changes. Button sprites are swapped only
 * when a polled state differs from its cached flag. The click handlers change
 * GameManager.game_user, and the static SchedulePushNotifications works without a panel instance.
 */
using UnityEngine;
using WeldaTor;
using WeldaTor.Social;

public class MenuPanelSettings : MenuPanel {	
	
	// Local components of the panel
	private mUILayout sfx_layout;
	private mUILayout music_layout;
	
	// Control buttons
	private SkeletalSpriteOverride push_not_but;
	private bool is_pushnot;
	private SkeletalSpriteOverride fb_but;
	/// <summary>
	/// Holds the Facebook login state the button currently shows, so Update resets its sprites only
	/// when FB.IsLoggedIn changes, not every frame.
	/// </summary>
	private bool is_fblogin;
	private SkeletalSpriteOverride gc_but;
	private bool is_gclogin;
	
	// User profile
	private int last_image;
	private SpriteRenderer user_spRdr;
	private UnityEngine.SocialPlatforms.ILocalUser fb_user;
	private bool forceUpdate;
	
	/******************************************************************************/
	// EVENTS
	/******************************************************************************/
	
	// Active events every time that the panel desappear or appear
	protected void OnEnable() {
		base.OnEnable();
		
		// Get panel local component references
		sfx_layout = transform.FindChild("panel_soundfx_bg/set_volume_slider").GetComponent<mUILayout>();
		music_layout = transform.FindChild("panel_soundmusic_bg/set_volume_slider").GetComponent<mUILayout>();
		
		// Initilize user panel values
		last_image = -1;
		user_spRdr = transform.FindChild("other_buttons/panel_user_profile_bt/sockets/button_socket/button_img").GetComponent<SpriteRenderer>();
		// The Facebook local user is fetched once per enable and reused by the Facebook click
		// handler and by UpdateUserImageProfile.
		fb_user = SocialManager.GetPlatform("facebook").localUser;
		// last_image was just reset to -1, so this call always tries to apply the image. If it
		// can't, Update keeps retrying because last_image still differs from user_image.
		UpdateUserImageProfile();
		
		// Initialize panel buttons
		push_not_but = transform.FindChild("panel_pushnot_bg/panel_pushnot_bt").GetComponent<SkeletalSpriteOverride>();
		if(push_not_but && push_not_but.gameObject.activeInHierarchy) {
			push_not_but.ResetSprites();
			push_not_but.ChangeSprites(GameManager.game_user.push_notif_active ? "selected" : "deselected");
		}
		
		// The flag starts false so the button first shows "logout"; the Update call at the end of
		// OnEnable switches it to "login" when Facebook is already logged in.
		is_fblogin = false;
		fb_but = transform.FindChild("social_buttons/panel_social_fb_bt").GetComponent<SkeletalSpriteOverride>();
		if(fb_but && fb_but.gameObject.activeInHierarchy) {
			fb_but.ResetSprites();
			fb_but.ChangeSprites(is_fblogin ? "login" : "logout");
		}
		
		is_gclogin = false;
		gc_but = transform.FindChild("social_buttons/panel_social_gc_bt").GetComponent<SkeletalSpriteOverride>();
		if(gc_but && gc_but.gameObject.activeInHierarchy) {
			gc_but.ResetSprites();
			gc_but.ChangeSprites(is_gclogin ? "login_googleplay" : "logout_googleplay");
		}
		
		// Check if user has redeemed code in order to hide unused items
		if(GameManager.game_user.promo_code == "-redeemed-") {
			// The "-redeemed-" value marks a used code: the counter is hidden and the redeemed
			// label shown instead.
			transform.FindChild("panel_promo_code/code_number").gameObject.SetActive(false);
			transform.FindChild("panel_promo_code/code_redeemed_lbl").gameObject.SetActive(true);
		}
		else {
			transform.FindChild("panel_promo_code/code_number").gameObject.SetActive(true);
			transform.FindChild("panel_promo_code/code_redeemed_lbl").gameObject.SetActive(false);
			
			// The promo code is stored as text; Convert.ToInt32 throws on non-numeric or
			// out-of-range text, and the catch then shows 0. For example, "1234" shows 1234 and
			// "abc" shows 0.
			try {
				transform.FindChild("panel_promo_code/code_number").GetComponent<mUICounter>().SetCounter(System.Convert.ToInt32(GameManager.game_user.promo_code));
			}
			catch {				
				transform.FindChild("panel_promo_code/code_number").GetComponent<mUICounter>().SetCounter(0);
			}
		}
		
		// Get configuration over panels
		sfx_layout.offsetValue_x = GameManager.game_user.sfxVol * 0.88f;
		// Volumes in the 0 to 1 range are scaled to a slider offset; 0.5 becomes 0.44 and full
		// volume becomes 0.88.
		music_layout.offsetValue_x = GameManager.game_user.musicVol * 0.88f;
		// Running Update here applies the profile image, slider state and login sprites at once
		// instead of on the next frame.
		Update();
	}
	
	// Check panel events
	protected void Update () {
		base.Update();
		
		// If the profile img has change, reload it
		if(last_image != GameManager.game_user.user_image)
			UpdateUserImageProfile();
		
		// Update SFX sound sliders and display its values
		Vector2 sfx_dir = InputTouchManager.GetAxis("settings_soundfx_scroll");
		// Any nonzero horizontal drag is added to the current SFX value and clamped to 0..1; for
		// example, 0.9 plus 0.2 gives 1. The result goes to the AudioManager, the saved user value
		// and the slider offset.
		if(Mathf.Abs(sfx_dir.x) > 0) {
			float origSfx = AudioManager.GetAudioCategoryValue("SFX");
			origSfx = Mathf.Clamp((sfx_dir.x + origSfx), 0, 1);
			AudioManager.SetAudioCategoryValue("SFX", origSfx);
			AudioManager.SetCurrentMusicVolume();
			GameManager.game_user.sfxVol = origSfx;
			sfx_layout.offsetValue_x = origSfx * 0.88f;
		}
		
		// Update music sliders and display its values
		Vector2 music_dir = InputTouchManager.GetAxis("settings_soundmusic_scroll");
		if(Mathf.Abs(music_dir.x) > 0) {
			float origMusic = AudioManager.GetAudioCategoryValue("Music");
			origMusic = Mathf.Clamp((music_dir.x + origMusic), 0, 1);
			AudioManager.SetAudioCategoryValue("Music", origMusic);
			AudioManager.SetCurrentMusicVolume();
			GameManager.game_user.musicVol = origMusic;
			music_layout.offsetValue_x = origMusic * 0.88f;
		}
		
		sfx_layout.SetDirty(false);
		music_layout.SetDirty(false);
		
		// Check facebook login
		if(FB.IsLoggedIn && !is_fblogin) {
			if(fb_but) {
				fb_but.ResetSprites();
				fb_but.ChangeSprites("login");
			}
			is_fblogin = true;
		}
		else if(!FB.IsLoggedIn && is_fblogin) {
			if(fb_but) {
				fb_but.ResetSprites();
				fb_but.ChangeSprites("logout");
			}
			is_fblogin = false;
		}
		
		// Check googleplay login
		bool gc_login = false;
		// Both null checks keep gc_login false when the Google Play platform or its local user is
		// absent.
		if ( (SocialManager.GetPlatform("googleplay")!=null) && (SocialManager.GetPlatform("googleplay").localUser!=null) ) {
			gc_login = SocialManager.GetPlatform("googleplay").localUser.authenticated;
		}
		if( (gc_login) && !is_gclogin ) {
			if(gc_but) {
				gc_but.ResetSprites();
				gc_but.ChangeSprites("login_googleplay");
			}
			is_gclogin = true;
		}
		else if( (!gc_login) && is_gclogin ) {
			if(gc_but) {
				gc_but.ResetSprites();
				gc_but.ChangeSprites("logout_googleplay");
			}
			is_gclogin = false;
		}
	}
	
	/******************************************************************************/
	// ANIM CALLBACK EVENTS
	/******************************************************************************/
	
	// Ok
	private void SettingsOk_click() {
		HidePanel();
	}
	
	// Quit
	private void SettingsQuit_click() {
		Application.Quit();
	}
	
	// Facebook
	private void SettingsSocialFB_click() {
		// Without a cached Facebook user the click does nothing. Logging in sets user_image to 0,
		// so Update sees the change and loads the Facebook photo once it is available. Logging out
		// sets user_image to 1, so a built-in image replaces the photo.
		if (fb_user != null) {
			if(!fb_user.authenticated) {
				SocialManager.AuthenticatedService("facebook");
				GameManager.game_user.user_image = 0;
				forceUpdate = true;
			}
			else {
				((WeldaTor.Social.FacebookSocialUser)fb_user).UnAuthenticate();
				GameManager.game_user.user_image = 1;
			}
		}
	}	
	
	// Googleplay
	private void SettingsSocialGC_click() {
		// The click starts authentication if the platform, its user or its login is missing; only
		// an authenticated user gets the achievements screen.
		if ( (SocialManager.GetPlatform("googleplay")==null) || (SocialManager.GetPlatform("googleplay").localUser==null) || (!SocialManager.GetPlatform("googleplay").localUser.authenticated) ) {
			SocialManager.AuthenticatedService("googleplay");
		}
		else {
			SocialManager.GetPlatform("googleplay").ShowAchievementsUI();
		}
	}
	
	// Credits
	private void SettingsCredits_click() {
		GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine(GameManager.LoadLevel(-2000));
	}
	
	// Toggle to activate or deactive push notifications
	private void SettingsPushNotToggle_click(){
		GameManager.game_user.push_notif_active = !GameManager.game_user.push_notif_active;
		if(push_not_but) {
			push_not_but.ResetSprites();
			push_not_but.ChangeSprites(GameManager.game_user.push_notif_active ? "selected" : "deselected");
		}
	}
	
	// User profile
	private void SettingsUserProfile_click() {
		MainMenu.GoToMenu("Menu.UserProfile");
	}
	
	// Selecting diferent lenguages from buttons
	private void SettingsLenguage_click(string but_language) {
		string lang = string.Empty;
		// The default label falls through to the English case, so any unknown button name selects
		// English.
		switch(but_language) {
		case "settings_lang_spanish_bt":
			lang = "spanish";
			break;
		case "settings_lang_german_bt":
			lang = "german";
			break;
		default:
		case "settings_lang_english_bt":
			lang = "english";
			break;
		}
		
		// Select a diferent language if is neccesary
		if(lang != GameManager.game_user.user_language) {
			// The language is reloaded only when it differs, so clicking the current language does
			// nothing.
			GameManager.game_user.user_language = lang;
			LocalizationManager.LoadLanguage(lang, true);
		}
	}
	
	/******************************************************************************/
	// INTERNAL METHODS
	/******************************************************************************/
	
	// Update the actual panel user image profile
	private void UpdateUserImageProfile() {
		// Its IUser social associated
		if(GameManager.game_user.user_image == 0) {
			// Check if has loaded
			if( (fb_user != null) && (fb_user.authenticated) && (fb_user.image != null) ) {
				// When user_image is 0 but the photo isn't ready, nothing here changes and
				// last_image stays stale, so Update calls this again each frame until the photo
				// arrives.
				forceUpdate = false;
				Texture2D userTexture = fb_user.image;
				if(userTexture) {
					// Obtain the sprite that match with the user image texture
					Sprite userSprite = Sprite.Create(userTexture, new Rect(0, 0, userTexture.width, userTexture.height), new Vector2(0.5f, 0.5f), 180);
					// A new sprite is built from the whole texture with a centered pivot at 180
					// pixels per unit, and it is shown at 0.76 scale.
					user_spRdr.sprite = userSprite;				
					user_spRdr.transform.localScale = new Vector3(0.76f, 0.76f, 1f);
				}
				last_image = GameManager.game_user.user_image;
			}
		}
		// Its in game image
		else {
			// Get image by code
			user_spRdr.sprite = MainMenu.GetDefaultUserImage(GameManager.game_user.user_image);
			// Built-in images go back to unit scale, undoing the 0.76 scale used for the Facebook
			// photo.
			user_spRdr.transform.localScale = new Vector3(1f, 1f, 1f);
			last_image = GameManager.game_user.user_image;
		}
	}
	
	/******************************************************************************/
	// EXTERNAL OBJECT METHODS
	/******************************************************************************/
	
	// Add push notifications scheduled actions
	public static void SchedulePushNotifications(){
		if(GameManager.game_user.push_notif_active) {
			// All pending local notifications are cancelled first, so repeated calls don't stack
			// copies. When the toggle is off, nothing is cancelled or scheduled.
			ZendaRen.CancelAllLocalNotifications();
			
			// Four reminders are scheduled relative to the current UTC time: the "first" texts at
			// 7 and 30 days, the "second" texts at 15 and 3 days.
			System.DateTime date = System.DateTime.UtcNow.AddDays(7);
			string msg = LocalizationManager.GetText("push_not_first_msg");
			string alert = LocalizationManager.GetText("push_not_first_alert");
			ZendaRen.ScheduleLocalNotification(new ZendaRen.MTNotification(){fireDate=date, alertAction=alert, alertBody=msg});
			
			date = System.DateTime.UtcNow.AddDays(15);
			msg = LocalizationManager.GetText("push_not_second_msg");
			alert = LocalizationManager.GetText("push_not_second_alert");
			ZendaRen.ScheduleLocalNotification(new ZendaRen.MTNotification(){fireDate=date, alertAction=alert, alertBody=msg});
			
			date = System.DateTime.UtcNow.AddDays(30);
			msg = LocalizationManager.GetText("push_not_first_msg");
			alert = LocalizationManager.GetText("push_not_first_alert");
			ZendaRen.ScheduleLocalNotification(new ZendaRen.MTNotification(){fireDate=date, alertAction=alert, alertBody=msg});
			
			date = System.DateTime.UtcNow.AddDays(3);
			msg = LocalizationManager.GetText("push_not_second_msg");
			alert = LocalizationManager.GetText("push_not_second_alert");
			ZendaRen.ScheduleLocalNotification(new ZendaRen.MTNotification(){fireDate=date, alertAction=alert, alertBody=msg});
		}
	}
}

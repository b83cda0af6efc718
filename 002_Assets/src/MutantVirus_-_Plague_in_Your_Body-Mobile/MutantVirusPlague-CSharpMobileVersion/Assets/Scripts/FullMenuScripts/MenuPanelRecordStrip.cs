/*
 * Builds and runs a menu panel that shows the level leaderboard: the player's own row (picture,
 * short name, points, rank) and a scrolling list of rows made by cloning a hidden template.
 * OnEnable finds the social buttons, picks the level and its board, then calls
 * UpdateRecordByLevel. That call fills the rows either from social friends or, for level ids above
 * 9999, from every board entry with a local login, loading those profiles through asynchronous
 * callbacks. Each frame, Update keeps the Facebook and Google Play buttons in step with login
 * state, resizes the strip background and applies scroll input. strip_size and friend_count are
 * shared between the fill methods and Update.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using System.Collections.Generic;

public class MenuPanelRecordStrip : MenuPanel {
	
	/// <summary>
	/// Layout of the "record_strip" child; its offsetValue_y is the scroll position that Update
	/// clamps.
	/// </summary>
	private mUILayout strip_layout;
	
	private GameObject record_box_tpl;
	private Transform friend_records;
	private Transform opponent_records;
	private GameObject fb_but;
	
	private GameObject gc_but;
	/// <summary>
	/// Cached sprite override for the Google Play button, so Update can swap sprites without
	/// looking it up again.
	/// </summary>
	private SkeletalSpriteOverride gc_but_skelSprOvrr;
	/// <summary>
	/// Mirrors the sprite currently shown on the Google Play button, so Update swaps sprites only
	/// when the login state changes.
	/// </summary>
	private bool is_gclogin;
	
	private int level_id;
	/// <summary>
	/// Height of the strip background as a y scale, also used to size the Box2D; the fill methods
	/// set it and Update recomputes it.
	/// </summary>
	private float strip_size;
	/// <summary>
	/// Count of leaderboard rows created by UpdateRecordStrip; Update resizes the strip only when
	/// it is above 1.
	/// </summary>
	private int friend_count;
	/// <summary>
	/// 1-based rank of the player on the board, or -1 when not found, which shows as "--".
	/// </summary>
	private int my_rank;
	
    private SocialManager.MutantLeaderboard current_board;
	
	/// <summary>
	/// Turns the Animator off and puts the scroll offset back at -0.4, the same lower bound that
	/// Update's clamp uses, so the strip opens at the top.
	/// </summary>
	public void OnShow()
	{
		base.OnShow();
		
        GetComponent<Animator>().enabled=false;
        if (strip_layout) {
            strip_layout.offsetValue_y=-0.4f;
            strip_layout.SetDirty();
        }
        Debug.Log("record strip: animator - "+GetComponent<Animator>().enabled);
	}
    
    /// <summary>
    /// Turns the Animator back on before the base class hides the panel; OnDisable does the same.
    /// </summary>
    public override void HidePanel()
    {
        GetComponent<Animator>().enabled=true;
        base.HidePanel();
        Debug.Log("record strip: animator - "+GetComponent<Animator>().enabled);
    }
	
	/// <summary>
	/// Each enable resets both social buttons to their logged-out sprites and sets is_gclogin to
	/// false, so Update's first frame switches the Google Play sprite if the user is already signed
	/// in.
	/// </summary>
	void OnEnable () {
		
		base.OnEnable();
		
		fb_but = transform.FindChild("record_strip/panel_social_fb_bt").gameObject;
		fb_but.GetComponent<SkeletalSpriteOverride>().ResetSprites();
        fb_but.GetComponent<SkeletalSpriteOverride>().ChangeSprites("logout");
		
		gc_but = transform.FindChild("record_strip/panel_social_gc_bt").gameObject;
		gc_but_skelSprOvrr = gc_but.GetComponent<SkeletalSpriteOverride>();
		gc_but_skelSprOvrr.ResetSprites();
		is_gclogin = false;
        gc_but_skelSprOvrr.ChangeSprites("logout_googleplay");
		
		// A level being played takes priority; otherwise the level last chosen in the menu is
		// used.
		if (GameManager.current_level_data!=null) {
			level_id = GameManager.current_level_data.levelID;
		} else {
			level_id = MainMenu.last_selected_level;
		}
        
        // current_board is null if the board dictionary is missing, has no entry for the level, or
        // the level id is negative; both fill methods then build no rows.
        current_board = (SocialManager.scoreBoards_Dict!=null && SocialManager.scoreBoards_Dict.ContainsKey(level_id) && level_id>=0) ? SocialManager.scoreBoards_Dict[level_id] : null;
	
		// Looked up before UpdateRecordByLevel, because that call runs Update, which scrolls
		// through strip_layout.
		strip_layout = transform.FindChild("record_strip").GetComponent<mUILayout>();
        
        UpdateRecordByLevel();
	}
	void OnDisable () {
		base.OnDisable();
        GetComponent<Animator>().enabled = true;
	}
	
	
	void Update () {
		
		// Defaults to true, so the Facebook button stays hidden when the platform or its local
		// user is missing. It shows only when Facebook exists and is not signed in.
		bool fb_auth = true;
		if (SocialManager.GetPlatform("facebook")!=null && SocialManager.GetPlatform("facebook").localUser!=null) {
			fb_auth = SocialManager.GetPlatform("facebook").localUser.authenticated;
		}
		// Equal values mean the button's visibility no longer matches the login state, so it is
		// flipped and its layout marked dirty.
		if (fb_auth==fb_but.activeSelf) {
			fb_but.SetActive(!fb_auth);
			fb_but.GetComponent<mUILayout>().SetDirty();
		}
		// Defaults to false, so a missing Google Play platform counts as logged out.
		bool gc_auth = false;
		if (SocialManager.GetPlatform("googleplay")!=null && SocialManager.GetPlatform("googleplay").localUser!=null) {
			gc_auth = SocialManager.GetPlatform("googleplay").localUser.authenticated;
		}
		if (gc_auth && !is_gclogin) {
			if (gc_but) {
				gc_but_skelSprOvrr.ResetSprites();
            	gc_but_skelSprOvrr.ChangeSprites("login_googleplay");
			}
			is_gclogin = true;
		} else if (!gc_auth && is_gclogin) {
			if (gc_but) {
				gc_but_skelSprOvrr.ResetSprites();
            	gc_but_skelSprOvrr.ChangeSprites("logout_googleplay");
			}
			is_gclogin = false;
		}
		
		// Recomputes the background height from the friend rows plus 14.375 for each visible
		// social button. For example, with cam_size.y 10 the screen-fill minimum is
		// (10-0.8111102)*36 ≈ 330.8. Five friends give 34.25+125 = 159.25, so 330.8 is used, and
		// two visible buttons add 28.75. The scale is reapplied only when the value changes.
		if (current_board!=null && friend_count>1) {
			float max_fcount = (CameraAdaptable.cam_size.y-0.8111102f)*180/5.0f;

			float new_ss = Mathf.Max(max_fcount,34.25f+25*friend_count);
			
			new_ss += (fb_but.activeSelf? 14.375f : 0)+(gc_but.activeSelf? 14.375f : 0);
			if (new_ss!=strip_size){
				strip_size=new_ss;
				transform.FindChild("record_strip/menu_records_inside").localScale = new Vector3(1,strip_size,1);
			}
		}
		
		// Scroll input moves the strip offset, clamped between -0.4 and the layout frame height
		// minus the camera height.
		float axis_dir = InputTouchManager.GetAxis("record_strip_scroll").y;
		if (Mathf.Abs(axis_dir)>0)
		{
			strip_layout.offsetValue_y+=axis_dir;
			
			strip_layout.offsetValue_y = Mathf.Clamp(strip_layout.offsetValue_y,-0.4f,strip_layout.GetUIFrame().height-CameraAdaptable.cam_size.y);

			strip_layout.SetDirty();
		}
	}
	
	/// <summary>
	/// Level ids above 9999 use the opponent-style board. Other levels fill the friend board, then
	/// run Update once so the background size and button states are right before the next frame.
	/// </summary>
	public void UpdateRecordByLevel() {
		if (level_id>9999) {
			UpdateRecordStripSpecial();
		} else {
			UpdateRecordStrip();
			Update();
		}
	}
	
	public void UpdateRecordStrip() {
 		if (level_id>9999) return;
		// FILL SOCIAL PLAYERS LEADERBOARD	
		
		ILocalUser localUser = null;
		foreach (GameManager.UserData.SocialUserInfo social_login in GameManager.game_user.social_logins)
        	{
					if (SocialManager.GetPlatform(social_login.service)==null) continue;
	            	ILocalUser local = SocialManager.GetPlatform(social_login.service).localUser;
	            	if (local!=null && local.authenticated) {
		                localUser = local;
		                
		                if (localUser.image) {
		                	// With a Facebook or Steam picture available, user_image is set to 0.
		                	if (social_login.service=="facebook" || social_login.service=="steam") GameManager.game_user.user_image=0;
		                	break;
		                }
	            	}
        	}
		
		if (localUser!=null && localUser.authenticated) {	
			Texture2D userImage = localUser.image;
			if (userImage) {
				SpriteRenderer own_record_icon = transform.FindChild("record_strip/own_record_panel/menu_records_own_thumb").GetComponent<SpriteRenderer>();
				// The sprite is made at 180 pixels per unit, and the 51/width, 51/height scale
				// makes it 51/180 units square whatever the texture size. A 100-pixel texture
				// gives a sprite 100/180 units wide, and scale 0.51 brings it to 51/180.
				Sprite newSprite = Sprite.Create(userImage, new Rect(0,0,userImage.width,userImage.height),new Vector2(0.5f,0.5f),180);
				own_record_icon.sprite = newSprite;
				own_record_icon.color = Color.white;
				own_record_icon.transform.localScale = new Vector3((51.0f/userImage.width),(51.0f/userImage.height),1.0f);
				own_record_icon.GetComponent<mUILayout>().SetDirty();
			}
			TextMesh own_user_name = transform.FindChild("record_strip/own_record_panel/menu_records_own_name").GetComponent<TextMesh>();
			// Shows only the first word of the name, split on space, dot or underscore, so "John
			// Smith" becomes "John"; an empty name shows "JUDAS".
			own_user_name.text = String.IsNullOrEmpty(localUser.userName)? "JUDAS" : localUser.userName.Split(new string[]{" ",".","_"},StringSplitOptions.RemoveEmptyEntries)[0];

		}
		
		int own_points = GameManager.game_user.GetLevelRecord(level_id).points;
		TextMesh own_user_points = transform.FindChild("record_strip/own_record_panel/menu_records_own_pts").GetComponent<TextMesh>();
		own_user_points.text = own_points.ToString();
		
		// Starting height that fills the visible area; it is raised below if there are enough
		// rows.
		strip_size = (CameraAdaptable.cam_size.y-0.8111102f)*180/5.0f;
		
		record_box_tpl = transform.FindChild("record_strip/friend_records/record_panel_tmpl").gameObject;
		friend_records = transform.FindChild("record_strip/friend_records");
		// Removes rows from earlier fills but keeps the template, which is then hidden so only
		// clones show.
		for (int i=friend_records.childCount-1;i>=0;i--) {
			if (friend_records.GetChild(i)!=record_box_tpl.transform) Destroy(friend_records.GetChild(i).gameObject);
		}
		record_box_tpl.SetActive(false);
		
		friend_count = 0;
		my_rank = -1;
		
		mUILayout last_friend_box = null; 
        if (current_board != null && current_board.scores!=null && current_board.scores.Count>0) 
            for (int i=0;i<current_board.scores.Count;++i) {	   
				
				IUserProfile player = null;
			    // Uses the first login on this entry that SocialManager knows as a social friend
			    // and that has an image; without an image the last resolved friend is kept.
			    // Entries with no resolved friend get no row.
			    foreach (GameManager.UserData.SocialUserInfo social_login in current_board.scores[i].logins)
			    {
			        if (SocialManager.GetSocialFriend(social_login.service,social_login.id)==null) continue;
			        player = SocialManager.GetSocialFriend(social_login.service,social_login.id);
			        if (player!=null && player.image) break;
					// Reached only when this local login is itself resolved by GetSocialFriend and
					// no image break came first. friend_count+1 is the rank this entry's row is
					// about to receive.
					if (social_login.service=="local" && social_login.id==GameManager.game_user._id) my_rank=friend_count+1;
			    }
                if (player !=null) {
					friend_count++;
					
					GameObject new_friend = Instantiate(record_box_tpl) as GameObject;
					// Row names carry the board index padded to three digits, for example
					// "friend_007".
					new_friend.name = "friend_"+i.ToString("000");
					new_friend.SetActive(true);
					new_friend.transform.position = record_box_tpl.transform.position;
					new_friend.transform.parent = friend_records;
					
					// Each earlier row is anchored (center, top) to the row created after it,
					// chaining the rows into a vertical list.
					if (last_friend_box!=null) {
					   	last_friend_box.parentUI_x = new_friend;
						last_friend_box.ref_corner_x = RefAnchorHorizontal.center;
						
						last_friend_box.parentUI_y = new_friend;
						last_friend_box.ref_corner_y = RefAnchorVertical.top;
					}
					
					last_friend_box = new_friend.GetComponent<mUILayout>();
					last_friend_box.SetDirty();
					
					TextMesh friend_rank = new_friend.transform.FindChild("menu_records_pos").GetComponent<TextMesh>();
					friend_rank.text = friend_count.ToString();
					TextMesh friend_points = new_friend.transform.FindChild("menu_records_pts").GetComponent<TextMesh>();
					friend_points.text = current_board.scores[i].points.ToString();
					TextMesh friend_name = new_friend.transform.FindChild("menu_records_name").GetComponent<TextMesh>();
					if (!String.IsNullOrEmpty(player.userName)) friend_name.text = player.userName.Split(new string[]{" ","_",".","-"},StringSplitOptions.RemoveEmptyEntries)[0];
					
					if (player.image) {
						SpriteRenderer friend_icon = new_friend.transform.FindChild("menu_records_thumb").GetComponent<SpriteRenderer>();
						Sprite newSprite = Sprite.Create(player.image, new Rect(0,0,player.image.width,player.image.height),new Vector2(0.5f,0.5f),180);
						friend_icon.sprite = newSprite;
						friend_icon.color = Color.white;
						friend_icon.transform.localScale = new Vector3((51.0f/player.image.width),(51.0f/player.image.height),1.0f);
					}
                }
            }
		
		// With one row or none, all children are hidden and the strip keeps its screen-fill
		// height. Otherwise it grows to at least 63+25 per row, where 63 is 34.25 plus both 14.375
		// button allowances; four rows give 163.
		if (friend_count<=1) {
			for (int i=friend_records.childCount-1;i>=0;i--) {
				friend_records.GetChild(i).gameObject.SetActive(false);
			}
		} else {
			strip_size = Mathf.Max(63.0f+25*friend_count,strip_size);
		}
		
		TextMesh own_user_rank = transform.FindChild("record_strip/own_record_panel/menu_records_own_pos").GetComponent<TextMesh>();
		own_user_rank.text = my_rank<1? "--" : my_rank.ToString();
		
		transform.FindChild("record_strip/menu_records_inside").localScale = new Vector3(1,strip_size,1);
		// The collision box gets a tenth of the strip height and is offset downward by half of
		// that; a strip of 330 gives height 33 at y -16.5.
		transform.FindChild("record_strip").GetComponent<Box2D>().box_rect.height = strip_size/10.0f;
		transform.FindChild("record_strip").GetComponent<Box2D>().box_rect.y = -strip_size/20.0f;
	}
    
    /// <summary>
    /// Same own-row and sizing logic as UpdateRecordStrip, but rows are not limited to friends.
    /// Every board entry with a "local" login gets a row, whose text and picture are filled later
    /// by LoadUser callbacks.
    /// </summary>
    public void UpdateRecordStripSpecial() {

		// FILL SOCIAL PLAYERS LEADERBOARD	
		
		ILocalUser localUser = null;
		foreach (GameManager.UserData.SocialUserInfo social_login in GameManager.game_user.social_logins)
        	{
					if (SocialManager.GetPlatform(social_login.service)==null) continue;
	            	ILocalUser local = SocialManager.GetPlatform(social_login.service).localUser;
	            	if (local!=null && local.authenticated) {
		                localUser = local;
		                
		                if (localUser.image) {
		                	break;
		                }
	            	}
        	}
		
		if (localUser!=null && localUser.authenticated) {	
			Texture2D userImage = localUser.image;
			if (userImage) {
				SpriteRenderer own_record_icon = transform.FindChild("record_strip/own_record_panel/menu_records_own_thumb").GetComponent<SpriteRenderer>();
				Sprite newSprite = Sprite.Create(userImage, new Rect(0,0,userImage.width,userImage.height),new Vector2(0.5f,0.5f),180);
				own_record_icon.sprite = newSprite;
				own_record_icon.color = Color.white;
				own_record_icon.transform.localScale = new Vector3((51.0f/userImage.width),(51.0f/userImage.height),1.0f);
				own_record_icon.GetComponent<mUILayout>().SetDirty();
			}
			TextMesh own_user_name = transform.FindChild("record_strip/own_record_panel/menu_records_own_name").GetComponent<TextMesh>();
			own_user_name.text = String.IsNullOrEmpty(localUser.userName)? "JUDAS" : localUser.userName.Split(new string[]{" ",".","_"},StringSplitOptions.RemoveEmptyEntries)[0];

		}
		
		int own_points = GameManager.game_user.GetLevelRecord(level_id).points;
		TextMesh own_user_points = transform.FindChild("record_strip/own_record_panel/menu_records_own_pts").GetComponent<TextMesh>();
		own_user_points.text = own_points.ToString();
		
		strip_size = (CameraAdaptable.cam_size.y-0.8111102f)*180/5.0f;
		
		record_box_tpl = transform.FindChild("record_strip/friend_records/record_panel_tmpl").gameObject;
		opponent_records = transform.FindChild("record_strip/friend_records");
		for (int i=opponent_records.childCount-1;i>=0;i--) {
			if (opponent_records.GetChild(i)!=record_box_tpl.transform) Destroy(opponent_records.GetChild(i).gameObject);
		}
		record_box_tpl.SetActive(false);
		
		my_rank = -1;
		
		mUILayout last_friend_box = null; 
        if (current_board != null && current_board.scores!=null && current_board.scores.Count>0) 
            for (int i=0;i<current_board.scores.Count;++i) {	   
				
				// Indexes the entry's logins by service; a later login for the same service
				// replaces an earlier one.
				Dictionary<string,GameManager.UserData.SocialUserInfo> player_logins = new Dictionary<string, GameManager.UserData.SocialUserInfo>();
                foreach (GameManager.UserData.SocialUserInfo social_login in current_board.scores[i].logins)
			    {
			        player_logins[social_login.service] = social_login;
			        // Rank here is the raw position in the board's score list, not a count of
			        // created rows.
			        if (social_login.service=="local" && social_login.id==GameManager.game_user._id) my_rank=i+1;
			    }
				GameManager.UserData.SocialUserInfo local_login = null;
				if (player_logins.ContainsKey("local")) {
					local_login = player_logins["local"];
				}
				if (local_login==null) {
					continue;
				}
					GameObject new_friend = Instantiate(record_box_tpl) as GameObject;
					// The row is named after the local id, so the asynchronous callback can find
					// its panel by name.
					new_friend.name = "user_"+local_login.id;
					new_friend.SetActive(true);
					new_friend.transform.position = record_box_tpl.transform.position;
					new_friend.transform.parent = opponent_records;
					
					if (last_friend_box!=null) {
					   	last_friend_box.parentUI_x = new_friend;
						last_friend_box.ref_corner_x = RefAnchorHorizontal.center;
						
						last_friend_box.parentUI_y = new_friend;
						last_friend_box.ref_corner_y = RefAnchorVertical.top;
					}
					
					last_friend_box = new_friend.GetComponent<mUILayout>();
					last_friend_box.SetDirty();
					
					// The callback runs when the profile arrives and does something only when
					// exactly one profile is returned.
					SocialManager.LoadUser(local_login.id, local_login.service, (IUserProfile[] opponents) => {
						if (opponents.Length==1) {
							string user_unitname = "user_"+opponents[0].id;
							int rank_indx = 0;
							// The rank shown is the panel's child index. With the kept template
							// first among the children, the first added panel reads 1, and rank
							// minus one indexes the score list for the points.
							for (int i2=0;i2<opponent_records.transform.childCount;i2++) {
								string opponent_name = opponent_records.transform.GetChild(i2).name;
								if (opponent_name==user_unitname) rank_indx=i2;
							}
							GameObject opponent_panel = opponent_records.transform.Find(user_unitname).gameObject;
							TextMesh friend_rank = opponent_panel.transform.FindChild("menu_records_pos").GetComponent<TextMesh>();
							friend_rank.text = rank_indx.ToString();
							TextMesh friend_points = opponent_panel.transform.FindChild("menu_records_pts").GetComponent<TextMesh>();
							friend_points.text = current_board.scores[rank_indx-1].points.ToString();
							TextMesh friend_name = opponent_panel.transform.FindChild("menu_records_name").GetComponent<TextMesh>();
							if (!String.IsNullOrEmpty(opponents[0].userName)) friend_name.text = opponents[0].userName.Split(new string[]{" ","_",".","-"},StringSplitOptions.RemoveEmptyEntries)[0];
						
							if (opponents[0].image) {
								SpriteRenderer friend_icon = opponent_panel.transform.FindChild("menu_records_thumb").GetComponent<SpriteRenderer>();
								Sprite newSprite = Sprite.Create(opponents[0].image, new Rect(0,0,opponents[0].image.width,opponents[0].image.height),new Vector2(0.5f,0.5f),180);
								friend_icon.sprite = newSprite;
								friend_icon.color = Color.white;
								friend_icon.transform.localScale = new Vector3((51.0f/opponents[0].image.width),(51.0f/opponents[0].image.height),1.0f);
							}
						}
					});
            }
		
		// Sizing uses the total score count instead of the number of created rows; a board with
		// one entry or none hides all rows.
		if (current_board!=null && current_board.scores!=null) {
			if (current_board.scores.Count <=1) {
				for (int i=opponent_records.childCount-1;i>=0;i--) {
					opponent_records.GetChild(i).gameObject.SetActive(false);
				}
			} else {
				strip_size = Mathf.Max(63.0f+25*current_board.scores.Count,strip_size);
			}
		}
		
		TextMesh own_user_rank = transform.FindChild("record_strip/own_record_panel/menu_records_own_pos").GetComponent<TextMesh>();
		own_user_rank.text = my_rank<1? "--" : my_rank.ToString();
		
		transform.FindChild("record_strip/menu_records_inside").localScale = new Vector3(1,strip_size,1);
		transform.FindChild("record_strip").GetComponent<Box2D>().box_rect.height = strip_size/10.0f;
		transform.FindChild("record_strip").GetComponent<Box2D>().box_rect.y = -strip_size/20.0f;
	}
	
	void LogFBPostCallback(string response) {
	    Debug.Log(response);
	}
	
	void PostOwnRecord_click() {
		string link = LocalizationManager.GetText("fb_post_link_android");
		// Fills the post text by replacing "__0__" with the localized level name and "__1__" with
		// the player's points for the level.
		string text = LocalizationManager.GetText("fb_post_text").Replace("__0__",LocalizationManager.GetText(GameManager.GetLevelData(level_id).levelName)).Replace("__1__",GameManager.game_user.GetLevelRecord(level_id).points.ToString());
		FB.Feed("", link, LocalizationManager.GetText("fb_post_title"), LocalizationManager.GetText("fb_post_caption"), text, LocalizationManager.GetText("fb_post_image"));
		Dictionary<string, string> myParams = new Dictionary<string, string>();
		myParams["userID"] = GameManager.game_user._id;
		// The "level" parameter carries LevelManager.level_time_remaining, not the level id.
		myParams["level"] = LevelManager.level_time_remaining.ToString();
		myParams["points"] = GameManager.game_user.GetLevelRecord(level_id).points.ToString();
		FlurryAgent.Instance.fLogEvent("post_record", myParams);
	}
	
	void RecordsSocialFB_click() {
		SocialManager.AuthenticatedService("facebook");
	}
	
	/// <summary>
	/// Starts Google Play sign-in when the platform, its user or its authentication is missing;
	/// otherwise opens the platform's leaderboard UI.
	/// </summary>
	void RecordsSocialGC_click() {
		
		if (SocialManager.GetPlatform("googleplay")==null || SocialManager.GetPlatform("googleplay").localUser==null || !SocialManager.GetPlatform("googleplay").localUser.authenticated) {
			SocialManager.AuthenticatedService("googleplay");
		} else {
			SocialManager.GetPlatform("googleplay").ShowLeaderboardUI();
        }
	}
}

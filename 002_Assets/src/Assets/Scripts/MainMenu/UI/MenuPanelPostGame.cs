/*
 * Drives the post-level results panel, counting each figure up on screen one after another and
 * then settling the level's rewards. OnEnable resets the labels and state and sets panel_phase to
 * -1, so the first Update starts on item 0. Each Update eases the active TextMesh from prev_val
 * towards target_val. Once the shown value reaches the target, the next item is chosen, until
 * every item is done. When the score sequence ends, the player is credited, the level record is
 * saved, an analytics event is logged and the buttons appear. The info view only runs after that,
 * through PostGameInfo_click.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MenuPanelPostGame : MenuPanel
{
		
	/// <summary>
	/// Shown one at a time as the final-score counter passes each threshold.
	/// </summary>
	GameObject star0;
	GameObject star1;
	GameObject star2;
	
	SpriteRenderer grade_lbl;

	/// <summary>
	/// Ordered coins, xp, relics, final score; the index is the score-mode panel_phase.
	/// </summary>
	List<TextMesh> score_text = new List<TextMesh>();
	/// <summary>
	/// Ordered points, souls, combo, health, time, weapons, punishments; the index is the info-mode
	/// panel_phase, matching the switch in Update.
	/// </summary>
	List<TextMesh> info_text = new List<TextMesh>();
	
	bool showing_info = false;
	bool completed_score = false;
	bool completed_info = false;

	/// <summary>
	/// Indexed by star count minus one; with fewer sprites than stars the label keeps its current
	/// sprite.
	/// </summary>
	public Sprite[] levelGradeSprites;
	
	/// <summary>
	/// Length of one count-up animation, in TimeManager.time units; zero or less makes each value
	/// jump straight to its target.
	/// </summary>
	public float incTime = 1;
	/// <summary>
	/// Lowest rate the counter may run at, so small values finish before incTime has passed.
	/// </summary>
	public float minIncSpeed = 8;
	
	public AudioClip starSound;
	public AudioClip coinsSound;
	public AudioClip pointsSound;
	AudioClip currentSound = null;
	
	/// <summary>
	/// Bonus weights applied by ComputeLevelPoints.
	/// </summary>
	public int pts_combo = 50;
	public int pts_health = 1000;
	public int pts_time = 1000;
	public int pts_weapon = 100;
	public int pts_fatality = 1000;
	
	/// <summary>
	/// Start time of the current count-up; the lerp fraction is measured from here.
	/// </summary>
	float last_change;
	/// <summary>
	/// Index of the item being counted in the active list: -1 before the first item, and equal to
	/// the list count for one step when a sequence finishes.
	/// </summary>
	int panel_phase;
	TextMesh updating_text = null;
	/// <summary>
	/// True while the LevelUp menu is open; this freezes the xp counter.
	/// </summary>
	bool showing_levelup = false;
	/// <summary>
	/// target_val is the value counted to, prev_val the starting value, and inter_display the value
	/// shown now; the next item starts only when inter_display equals target_val.
	/// </summary>
	float target_val;
	float prev_val;
	float inter_display;
	
	void OnEnable()
	{
		if( GameManager.current_level_data == null ) return;
		
		if(!GameManager.game_user.app_reviewed && LayerManager.GetChildCount("Bosses") > 0 ){
			MainMenu.showReminderReview = true;
		}
		
		// The base panel is enabled before the level id check, so a -1 level still opens the panel
		// but skips the results setup.
		base.OnEnable();
		if( GameManager.game_level_id == -1 ) return;
		
		//hide contents
		transform.FindChild("panel_bt_continue").gameObject.SetActive( false );
		transform.FindChild("panel_bt_info").gameObject.SetActive( false );
		transform.FindChild("panel_bt_retry").gameObject.SetActive( false );
		transform.FindChild("panel_final_score/score_final_info").gameObject.SetActive( false );
		transform.FindChild("panel_score_coins/score_num/score_coin").gameObject.SetActive( false );
		transform.FindChild("panel_score_xp/score_lvl_info").gameObject.SetActive( false );
		transform.FindChild("panel_score_relics/score_relic_info").gameObject.SetActive( false );
		
		star0 = transform.FindChild("panel_stars/star_0").gameObject;
		star0.SetActive( false );
		star1 = transform.FindChild("panel_stars/star_1").gameObject;
		star1.SetActive( false );
		star2 = transform.FindChild("panel_stars/star_2").gameObject;
		star2.SetActive( false );
		grade_lbl = transform.FindChild("panel_score_excellent").renderer as SpriteRenderer;
		if(levelGradeSprites.Length > 0 )
			grade_lbl.sprite = null;
			
		TextMesh title = transform.FindChild("panel_title").GetComponent<TextMesh>();
		title.text = GameManager.current_level_data.levelName;

		score_text = new List<TextMesh>();
		info_text = new List<TextMesh>();
		
		// Add order sets each list's index-to-phase mapping used in Update.
		TextMesh t;
		t = transform.FindChild("panel_info_score/score_num").GetComponent<TextMesh>();
		t.text = string.Empty;
		info_text.Add( t );
		
		t = transform.FindChild("panel_info_souls/score_num").GetComponent<TextMesh>();
		t.text = string.Empty;
		info_text.Add( t );
		
		t = transform.FindChild("panel_info_combo/score_num").GetComponent<TextMesh>();
		t.text = string.Empty;
		info_text.Add( t );
		
		t = transform.FindChild("panel_info_health/score_num").GetComponent<TextMesh>();
		t.text = string.Empty;
		info_text.Add( t );
		
		t = transform.FindChild("panel_info_time/score_num").GetComponent<TextMesh>();
		t.text = string.Empty;
		info_text.Add( t );
		
		t = transform.FindChild("panel_info_weapons/score_num").GetComponent<TextMesh>();
		t.text = string.Empty;
		info_text.Add( t );
		
		t = transform.FindChild("panel_info_punishments/score_num").GetComponent<TextMesh>();
		t.text = string.Empty;
		info_text.Add( t );
		
		
		t = transform.FindChild("panel_score_coins/score_num").GetComponent<TextMesh>();
		t.text = string.Empty;
		score_text.Add( t );
		
		t = transform.FindChild("panel_score_xp/score_num").GetComponent<TextMesh>();
		t.text = string.Empty;
		score_text.Add( t );
		
		t = transform.FindChild("panel_score_relics/score_num").GetComponent<TextMesh>();
		t.text = string.Empty;
		score_text.Add( t );
		
		t = transform.FindChild("panel_final_score/score_num").GetComponent<TextMesh>();
		t.text = string.Empty;
		score_text.Add( t );
		
		// All three are zero, so the first Update sees the counter as finished and moves straight
		// to phase 0.
		target_val = 0;
		inter_display = 0;
		prev_val = 0;
			
		completed_score = false;
		completed_info = false;
		showing_info = false;
		
		// Score panels are shown first and info panels hidden; PostGameInfo_click flips this.
		foreach (Transform c in transform) {
			if( c.name.StartsWith( "panel_info_" ) )
				c.gameObject.SetActive( showing_info );
			if( c.name.StartsWith( "panel_score_" ) )
				c.gameObject.SetActive( !showing_info );
		}
		
		last_change = TimeManager.time;
		updating_text = null;
		panel_phase = -1;
		
		if( GameManager.game_level_id >= 0 && _anim )
			_anim.Play( "side.side" );
		
	}
	
	void Update()
	{
		base.Update();
		if( !is_showing ) return;
		
		
		if( updating_text )
		{
			// While counting xp, the counter is capped at the points needed for the next level, so
			// the level-up check below can fire at exactly that threshold.
			float final_val = (!showing_info && panel_phase == 1) ? Mathf.Min(target_val, GameManager.game_user.PointsForNextLevel()) : target_val;
			
			float val_diff = Mathf.Abs(prev_val-final_val);
			// Example with incTime 1 and minIncSpeed 8: a gap of 4 would run at 4 per unit, below
			// 8, so it takes 4/8 = 0.5; a gap of 100 takes the full 1.
			float inc_time = (val_diff / incTime) < minIncSpeed ? (val_diff / minIncSpeed) : incTime;
	
			// Resetting last_change each frame keeps the lerp at its start, so counting resumes
			// from zero once the LevelUp menu closes.
			if( showing_levelup ) last_change = TimeManager.time;
			else
			{
				inter_display = incTime <= 0 ? target_val : Mathf.Lerp(prev_val, final_val, (TimeManager.time - last_change) / inc_time);
				
				// The sound is requested every frame while the counter is still below its end
				// value.
				if( currentSound && inter_display < final_val )
					AudioManager.PlaySound( currentSound, false, "SFX" );
			}
			
			updating_text.text = ((int)inter_display).ToString();
			
			//set the additional mults
			if (showing_info && !completed_info)
			{
				if (panel_phase == 3)
				{
					updating_text.text += "%"; //show hp as a percentage
				}
				else if (panel_phase == 5) //weapons
				{
					// The weapon count is drawn as repeated "x " marks rather than a number.
					updating_text.text = string.Empty;
					for (int w = 0; w < inter_display; w++)
					{
						updating_text.text += "x ";
					}
				}
			}
			else if (!completed_score)
			{
				if( panel_phase == 1 )
				{
					int next_lvl_pts = GameManager.game_user.PointsForNextLevel();
					updating_text.text += " / " + next_lvl_pts;
					
					// Once the LevelUp menu has closed, counting goes on towards the leftover xp
					// stored in user.xp.
					if( showing_levelup && !transform.parent.FindChild("Menu.LevelUp").gameObject.activeSelf )
					{
						showing_levelup = false;
						target_val = GameManager.game_user.xp;
					}
					// Example: xp 80, next level 100, earned 50. The target is 130, capped to 100.
					// On reaching 100 the level goes up, xp and target become 30, and counting
					// restarts from 0 once the menu closes.
					if (inter_display >= next_lvl_pts){
						GameManager.game_user.level++;
						prev_val = 0;
						inter_display = 0;
						GameManager.game_user.xp = (int)(target_val - next_lvl_pts);
						target_val -= next_lvl_pts;
						MainMenu.GoToMenu( "Menu.LevelUp" );
						showing_levelup = true;
						
						SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.faithlevel00", GameManager.game_user.level);
						SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.faithlevel01", GameManager.game_user.level);
						SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.faithlevel02", GameManager.game_user.level);
					}
					updating_text.transform.parent.FindChild("score_lvl_info").GetComponent<TextMesh>().text = " Lvl." + GameManager.game_user.level;
				}
				else if( panel_phase == 3 )
				{
					// Example with levelStarFull 10000 and margin 0.7: above 10000 gives 3 stars,
					// above 7000 gives 2, anything else 1. The stars turn on as the counter
					// climbs.
					int numStars = (inter_display > GameManager.current_level_data.levelStarFull) ? 3 : ((inter_display > (GameManager.current_level_data.levelStarFull*GameManager.current_level_data.levelStarMargin))?2:1);
					if( numStars >= 1 && !star0.activeSelf ){
						star0.SetActive( true );
						AudioManager.PlaySound( starSound, false, "SFX" );
					}
					if( numStars >= 2 && !star1.activeSelf ){
						star1.SetActive( true );
						AudioManager.PlaySound( starSound, false, "SFX" );
					}
					if( numStars >= 3 && !star2.activeSelf ){
						star2.SetActive( true );
						AudioManager.PlaySound( starSound, false, "SFX" );
					}
					
					if((numStars-1) < levelGradeSprites.Length)
					{
						grade_lbl.sprite = levelGradeSprites[numStars-1];
						grade_lbl.GetComponent<mUILayout>().SetDirty(false);
					}
				}
			}
			
			updating_text.GetComponent<mUILayout>().SetDirty(false);
		}


		// Advances only the sequence of the view now shown, and only until that sequence is
		// complete.
		if( (showing_info && !completed_info) || (!showing_info && !completed_score) )
		{
			int item_count = showing_info ? info_text.Count : score_text.Count;
			
			// The item changes only after the counter has landed exactly on its target and no
			// level-up is pending.
			if( !showing_levelup && inter_display == target_val && panel_phase <= item_count )
			{
				panel_phase++;
				
				if( panel_phase < item_count ){
					updating_text = showing_info ? info_text[panel_phase] : score_text[panel_phase];
					inter_display = 0;
					prev_val = 0;
					if( showing_info )
					{
						currentSound = pointsSound;
						
						switch( panel_phase )
						{
						case 0: target_val = LevelManager.level_points; break;
						case 1: target_val = LevelManager.kill_count; break;
						case 2: target_val = LevelManager.max_combochain_len; break;
						case 3: target_val = ((int)((100.0f * LevelManager.game_player_model.GetFloat("health")) / LevelManager.game_player_model.GetFloat("maxHealth"))); break;
						case 4: target_val = LevelManager.level_time_remaining; break;
						case 5: target_val = LevelManager.weapon_count; break;
						case 6: target_val = LevelManager.fatality_diff_count; break;
						}
					}
					else
					{
						switch( panel_phase )
						{
						case 0: {
							// A multiplier below 1 is raised to 1. The scaled total is written
							// back to LevelManager.level_coins, so the later coin credit and the
							// analytics event both use it.
							float coinMult = Mathf.Max( 1, LevelManager.game_player_model.GetFloat("coin.mult") );
							LevelManager.level_coins = (int)Mathf.Floor(LevelManager.level_coins * coinMult);
							target_val = LevelManager.level_coins;
							updating_text.transform.FindChild("score_coin").gameObject.SetActive( true );
							currentSound = coinsSound;
						} break;
						case 1: {
							// The player's xp is updated at once to the full new total, and
							// counting starts from the old xp; the level-up logic above then takes
							// away each level's threshold.
							float xpMult = Mathf.Max( 1, LevelManager.game_player_model.GetFloat("xp.mult") );
							LevelManager.level_xp = (int)Mathf.Round(LevelManager.level_xp * xpMult);
							prev_val = GameManager.game_user.xp;
							inter_display = prev_val;
							target_val = LevelManager.level_xp + GameManager.game_user.xp;
							GameManager.game_user.xp = (int)target_val;
							updating_text.transform.parent.FindChild("score_lvl_info").gameObject.SetActive( true );
							currentSound = pointsSound;
						} break;
						case 2: target_val = LevelManager.level_relics;
							updating_text.transform.parent.FindChild("score_relic_info").gameObject.SetActive( false );
							break;
						case 3:
							// level_points is overwritten with the bonus total, so the info view's
							// points row, shown later, displays this total.
							LevelManager.level_points = ComputeLevelPoints();
							target_val = LevelManager.level_points;
							break;
						}
					}
					
					last_change = TimeManager.time;
				}
				else if( showing_info )
				{
					completed_info = true;
					panel_phase = -1;
				}
				else
				{
					
					// Rewards are credited once, because completed_score blocks this branch until
					// the next OnEnable.
					completed_score = true;
					panel_phase = -1;
					
					GameManager.game_user.user_coins += LevelManager.level_coins;
					GameManager.game_user.saved_souls += LevelManager.kill_count;
     				
					GameManager.UserData.LevelRecord pr_rec = GameManager.game_user.GetLevelRecord(GameManager.game_level_id);
					// A stored record with no stars, together with a valid id, is treated as the
					// level's first clear.
					if(pr_rec.stars <= 0 && pr_rec.level_id >= 0)
					{
						MainMenu.openedNextLevel = true;
						
						//UNLOCK SPECIAL EVENT
						if(GameManager.current_level_data.levelID == 14 && !GameManager.game_user.special_event_unlocked)
						{
							GameManager.game_user.special_event_unlocked = true;
							GameManager.game_user.spEvNotiToShow = GameManager.spEvNotifType.unlocked;
						}
					}
					
					if( GameManager.current_level_data.levelID == 49 )
					{
						MainMenu.showEndGameScreen = true;
					}
     				
					GameManager.UserData.LevelRecord rec = new GameManager.UserData.LevelRecord();
					rec.level_id = GameManager.game_level_id;
					rec.points = LevelManager.level_points;
					// Uses the same star thresholds as the final-score counter, but read from
					// game_level_data.
					rec.stars = LevelManager.level_points > GameManager.game_level_data.levelStarFull ? 3 : (LevelManager.level_points > (GameManager.game_level_data.levelStarFull * GameManager.game_level_data.levelStarMargin)?2:1);
					
					// Levels with ids of 10000 or more save their record only while the
					// special-level info reports open.
					if( GameManager.current_level_data.levelID < 10000 ||
					   (GameManager.current_level_data.levelID >= 10000 && GameManager.game_spLvlInfo.IsOpen()))
						GameManager.game_user.SetLevelRecord( rec );
					
					Dictionary<string, string > eventInfo = new Dictionary<string, string>(); 
					eventInfo["userID"] = GameManager.game_user._id;
					eventInfo["level"] = rec.level_id.ToString();
					eventInfo["stars"] = rec.stars.ToString();
					eventInfo["points"] = rec.points.ToString();
					eventInfo["times_played"] = rec.times_played.ToString();
					eventInfo["coins_earned"] = LevelManager.level_coins.ToString();
					eventInfo["completed"] = "OK";
					FlurryAgent.Instance.fLogEvent("level_ended", eventInfo);
					
					transform.FindChild("panel_bt_continue").gameObject.SetActive( true );
					transform.FindChild("panel_bt_info").gameObject.SetActive( true );
					// Retry is hidden for special events.
					transform.FindChild("panel_bt_retry").gameObject.SetActive(GameManager.current_level_data.isSpecialEvent ? false : true);
					
					mUILayout cont = transform.FindChild("panel_bt_continue").GetComponent<mUILayout>();
					mUILayout info = transform.FindChild("panel_bt_info").GetComponent<mUILayout>();
					
					// Special levels draw continue and info closer together.
					if(LevelManager.IsSpecialLevel())
					{
						cont.offsetValue_x = 1;
						info.offsetValue_x = -1;
					}
					else
					{
						cont.offsetValue_x = 1.75f;
						info.offsetValue_x = -1.75f;
					}

					if( GameManager.game_level_id >= 0 )
						MainMenu.GoToMenu( "Menu.RecordStrip" );
					
					// The bonus prize menu opens only while the user lacks the event's relic
					// reward at grade 0.
					if(GameManager.current_level_data.isSpecialEvent && !GameManager.game_user.HasPerkGrade(GameManager.game_spLvlInfo.relicReward, 0))
					{
						MainMenu.GoToMenu("Menu.BonusEndPrize");
					}
					
					
				}
			}
			
		}
	}
	
	void OnDisable()
	{
        // The record strip opened when the score sequence finished is hidden along with this
        // panel.
        MainMenu.HideMenu( "Menu.RecordStrip" );
		base.OnDisable();
	}
	
	/// <summary>
	/// Example: 5000 base points, combo 10, full health, half the time left, 2 weapons, 1
	/// punishment, default weights. The total is 5000 + 500 + 1000 + 500 + 200 + 1000 = 8200.
	/// </summary>
	int ComputeLevelPoints()
	{
		float final = LevelManager.level_points;
		
		final += pts_combo * LevelManager.max_combochain_len;
		
		final += (int)(pts_health * (LevelManager.game_player_model.GetFloat("health") / LevelManager.game_player_model.GetFloat("maxHealth")));
		
		final += (int)(pts_time * (LevelManager.level_time_remaining / GameManager.current_level_data.levelTime));
		
		final += pts_weapon * LevelManager.weapon_count;
		
		final += pts_fatality * LevelManager.fatality_diff_count;
		
		return ( (int)final );
	}
	
	//----------------------------------------------------------------
	// BUTTON CALLBACKS
	//----------------------------------------------------------------
	void PostGameContinue_click()
	{
		// Buttons do nothing until the score sequence has finished and rewards are credited.
		if( !completed_score ) return;
		
		HidePanel();
		MainMenu.last_level_completed = true;
		GameManager.LoadMenu( true );
	}
	
	void PostGameRetry_click()
	{
		if( !completed_score ) return;
		
		HidePanel();
        // Restores the character chosen when the level began, then reloads the same level through
        // a coroutine on the GameManager component.
        GameManager.game_user.char_selected = LevelManager.char_begin_level;
		GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine( GameManager.LoadLevel( GameManager.game_level_id ) );
	}
	
	void PostGameInfo_click()
	{
		if( !completed_score ) return;
		
		// The first switch to info starts its count-up in Update; later switches only toggle
		// visibility, because completed_info stays true.
		showing_info = !showing_info;
		foreach (Transform c in transform) {
			if( c.name.StartsWith( "panel_info_" ) )
				c.gameObject.SetActive( showing_info );
			if( c.name.StartsWith( "panel_score_" ) )
				c.gameObject.SetActive( !showing_info );
		}
	}
}

/*
 * Shows the special-event notice in one of three modes, chosen by the user's pending notice type:
 * an unlock message, a live countdown inviting play, or the top-three winners with the player's
 * own rank. OnEnable sets which child panels are visible, then clears the pending type. In
 * countdown mode, Update refreshes the remaining time each frame and starts the winners requests
 * once the event closes. Two coroutines fetch the winners and the player's rank from a data server
 * and fill placeholders as the replies arrive. OnHidden routes the player to the event, to an
 * update notice, or to the offers notice.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using WeldaTor;

public class MenuPanelNotifSpecialEvent : MenuPanel {
    /// <summary>
    /// Countdown label, looked up only in timer mode. Update reads it only while updateTime is
    /// true.
    /// </summary>
    TextMesh special_event_time_remaining;
    DateTime end_date;
	bool updateTime = false;
	/// <summary>
	/// Set by the two buttons and read in OnHidden to choose the next menu.
	/// </summary>
	bool participate = false;

	/// <summary>
	/// Layout offsets for the player's star marker, indexed by rank minus one for ranks 1 to 3.
	/// </summary>
	Vector2[] your_star = new Vector2[]{
		new Vector2(-0.11f, 0.26f),
		new Vector2(-0.42f, 0.14f),
		new Vector2(0.18f, 0.14f)};
		
	// Use this for initialization
	void Start () {
	}

	void Update(){
		base.Update();
		
		// Once the event is no longer open, the countdown shows zero, updateTime is cleared so
		// this branch runs only once, and the winners and rank requests start.
		if(updateTime){
			if (GameManager.game_spLvlInfo.IsOpen())
			{
				special_event_time_remaining.text = GameManager.game_spLvlInfo.GetTimeRemaining();
			}else{
				special_event_time_remaining.text = "0d 0h 0m 0s";
				updateTime = false;
				transform.FindChild("panel_sp_winners/wn_star").gameObject.SetActive(false);
				transform.FindChild("panel_sp").gameObject.SetActive(false);
				StartCoroutine(LoadWinners(GameManager.game_spLvlInfo.levelID));            	
            	StartCoroutine(UpdateMyPosSpEvRanking(GameManager.game_spLvlInfo.levelID));			
			}
		}
	}
	
	void OnEnable () {
        base.OnEnable();
		updateTime = false;
		
		SpecialLvlInfo spLvlInfo = GameManager.game_spLvlInfo;
		// Each case sets which child panels, rank labels and the accept button are visible for
		// that mode. Any other value leaves them as they were.
		switch(GameManager.game_user.spEvNotiToShow){
        case GameManager.spEvNotifType.unlocked:
			transform.FindChild("panel_sp_title_1").GetComponent<LocalizeText>().text_id = "unlocked";					
			transform.FindChild("panel_sp_title_1").gameObject.SetActive(true);					
			transform.FindChild("panel_sp_wanna_play").gameObject.SetActive(false);					
			transform.FindChild("panel_sp_winners").gameObject.SetActive(false);	
			transform.FindChild("panel_sp").gameObject.SetActive(true);
			transform.FindChild("panel_sp_msg").GetComponent<LocalizeText>().text_id = "sp_msg_1";
			transform.FindChild("panel_sp_msg").gameObject.SetActive(true);
			transform.FindChild("menu_panel/panel_player_rank_lbl").gameObject.SetActive(false);
			transform.FindChild("menu_panel/panel_player_rank_bg").gameObject.SetActive(false);
			transform.FindChild("panel_bt_accept").gameObject.SetActive(true);
            break;
        // Only this mode hides the accept button and starts the per-frame countdown.
        case GameManager.spEvNotifType.eventWithTimer:
            //Activo todo el panel
            special_event_time_remaining = transform.FindChild("panel_sp_wanna_play/panel_lbl_sp_time/sp_timebar_lbl").GetComponent<TextMesh>();
            updateTime = true;
            transform.FindChild("panel_sp_title_1").gameObject.SetActive(false);
            transform.FindChild("panel_sp_wanna_play").gameObject.SetActive(true);
            transform.FindChild("panel_sp_winners").gameObject.SetActive(false);
            transform.FindChild("panel_sp").gameObject.SetActive(true);
			transform.FindChild("panel_sp_msg").GetComponent<LocalizeText>().text_id = "sp_msg_2";
			transform.FindChild("panel_sp_msg").gameObject.SetActive(true);
			transform.FindChild("menu_panel/panel_player_rank_lbl").gameObject.SetActive(false);
			transform.FindChild("menu_panel/panel_player_rank_bg").gameObject.SetActive(false);
			transform.FindChild("panel_bt_accept").gameObject.SetActive(false);
			break;
		// Winners mode starts both server requests at once. The player's star marker stays hidden
		// until the rank reply places it.
		case GameManager.spEvNotifType.winners:
			transform.FindChild("panel_sp_winners/wn_star").gameObject.SetActive(false);
			transform.FindChild("panel_sp").gameObject.SetActive(false);
			transform.FindChild("panel_sp_title_1").GetComponent<LocalizeText>().text_id = "winners";
			transform.FindChild("panel_sp_title_1").gameObject.SetActive(true);
			transform.FindChild("panel_sp_winners").gameObject.SetActive(true);
			transform.FindChild("menu_panel/panel_player_rank_lbl").gameObject.SetActive(true);
			transform.FindChild("menu_panel/panel_player_rank_bg").gameObject.SetActive(true);
			transform.FindChild("panel_bt_accept").gameObject.SetActive(true);
			StartCoroutine(LoadWinners(GameManager.game_spLvlInfo.levelID));            	
        	StartCoroutine(UpdateMyPosSpEvRanking(GameManager.game_spLvlInfo.levelID));
			break;
		default:
			break;
		}
		// Cleared after every mode, so each pending notice is shown once.
		GameManager.game_user.spEvNotiToShow = GameManager.spEvNotifType.nothingToShow;
    }

    void Participate_click()
    {
        participate = true;
        HidePanel();
    }
    void Close_click()
    {
        participate = false;
        HidePanel();
    }
    /// <summary>
    /// Posts the user and level to the data server and reads an integer position from the JSON
    /// reply. A request error is printed and leaves the rank label untouched. A position above 0 is
    /// shown as the rank, and anything else as no rank.
    /// </summary>
    System.Collections.IEnumerator UpdateMyPosSpEvRanking(int _level){
        WWWForm form = new WWWForm();
        form.AddField("cmd","specialrankingpos");
        form.AddField("user_id",GameManager.game_user._id);
        form.AddField("level_id",_level.ToString());
        
        WWW _sync = new WWW("http://dataserver.game.example/",form);
        yield return _sync;
        
        if (!string.IsNullOrEmpty(_sync.error)){
            print (":SYNC: Error special event position -> " + _sync.error);
            yield break;
        }
        
        var _specialEvInfo = new JSON();
        _specialEvInfo.serialized = _sync.text;
        int pos = _specialEvInfo.ToInt("position");
        if (pos > 0){
            transform.FindChild("menu_panel/panel_player_rank_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("YOUR RANK IS: ") + pos;
        }else{
            transform.FindChild("menu_panel/panel_player_rank_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("NO RANK");
        }
        // Ranks 1 to 3 show the star marker at the matching offset; for example, rank 2 uses
        // your_star[1]. Coins from coinsReward[pos-1] are added only when the winners panel is
        // active.
        if (pos < 4 && pos > 0){
            transform.FindChild("panel_sp_winners/wn_star").gameObject.SetActive(true);
			if (transform.FindChild("panel_sp_winners").gameObject.activeSelf) // paid with the winners notice, once an event
				GameManager.game_user.user_coins += GameManager.game_spLvlInfo.coinsReward[pos-1];
			mUILayout starLayout = transform.FindChild("panel_sp_winners/wn_star").GetComponent<mUILayout>();
            starLayout.offsetValue_x = your_star[pos-1].x;
            starLayout.offsetValue_y = your_star[pos-1].y;
        }
    }
    
    /// <summary>
    /// Requests the winner list for the level. Before the request, the three winner slots show "--"
    /// with their ranked coin rewards, and the invitation, event and message panels are hidden. The
    /// view therefore keeps this layout even if the request fails.
    /// </summary>
    System.Collections.IEnumerator LoadWinners(int _level){
        
        WWWForm form = new WWWForm();
        form.AddField("cmd","winnerslist");
        form.AddField("level_id",_level.ToString());

		//Seteo los valores iniciales
		transform.FindChild("panel_sp_winners/winner_1/wn_info_box/wn_pts").GetComponent<TextMesh>().text = "--";
		transform.FindChild("panel_sp_winners/winner_1/wn_info_box/wn_name").GetComponent<TextMesh>().text = "--";			
		transform.FindChild("panel_sp_winners/winner_1/wn_reward_lbl").GetComponent<TextMesh>().text = "1º - " + GameManager.game_spLvlInfo.coinsReward[0];
		transform.FindChild("panel_sp_winners/winner_2/wn_info_box/wn_pts").GetComponent<TextMesh>().text = "--";
		transform.FindChild("panel_sp_winners/winner_2/wn_info_box/wn_name").GetComponent<TextMesh>().text = "--";	
		transform.FindChild("panel_sp_winners/winner_2/wn_reward_lbl").GetComponent<TextMesh>().text = "2º - " + GameManager.game_spLvlInfo.coinsReward[1];
		transform.FindChild("panel_sp_winners/winner_3/wn_info_box/wn_pts").GetComponent<TextMesh>().text = "--";
		transform.FindChild("panel_sp_winners/winner_3/wn_info_box/wn_name").GetComponent<TextMesh>().text = "--";	
		transform.FindChild("panel_sp_winners/winner_3/wn_reward_lbl").GetComponent<TextMesh>().text = "3º - " + GameManager.game_spLvlInfo.coinsReward[2];
		transform.FindChild("panel_sp_wanna_play").gameObject.SetActive(false);
		transform.FindChild("panel_sp").gameObject.SetActive(false);
		transform.FindChild("panel_sp_msg").gameObject.SetActive(false);
		
		
		
        WWW _sync = new WWW("http://dataserver.game.example/",form);
		yield return _sync;
		
		if (!string.IsNullOrEmpty(_sync.error)){
			print (":SYNC: Error LoadWinners -> " + _sync.error);
			yield break;
		}

        var special_winners = new JSON();
        special_winners.serialized = _sync.text;

        // i numbers the slots in reply order, so the first winner in the array fills winner_1.
        int i = 0;
        
		foreach(var _sw in special_winners.ToArray<JSON>("winners")){
			string winner_id = "panel_sp_winners/winner_"+ (i+1);
			Transform t = this.transform.FindChild(winner_id);
			
			//Seteamos los puntos
			t.FindChild("wn_info_box/wn_pts").GetComponent<TextMesh>().text = _sw.ToJSON("levelRecords")["points"].ToString();
			
			//Busco el login local
			var logins = new Dictionary<string, GameManager.UserData.SocialUserInfo>();
			foreach(var _login in _sw.ToArray<JSON>("social_logins")){
				
				var _socialuserinfo			= new GameManager.UserData.SocialUserInfo();
				_socialuserinfo.service = _login["service"].ToString();
				_socialuserinfo.id      = _login["id"].ToString();
				
				logins[_login["service"].ToString()] = _socialuserinfo;
				
			}
			
			GameManager.UserData.SocialUserInfo login = null;

			// Only the login whose service is local is used to look up a name and picture. A
			// winner without one keeps the "--" placeholder name.
			if (logins.ContainsKey("local")) login = logins["local"];
			
			if (login != null)
			SocialManager.LoadUser(login.id, login.service, (users) => {
				// Results other than exactly one user are ignored.
				if (users.Length == 1) {
					
					if (users[0].userName != null){
						// Only the first word of the name is shown, splitting on space,
						// underscore, dot and hyphen; for example, "first_second" gives "first".
						t.FindChild("wn_info_box/wn_name").GetComponent<TextMesh>().text = 
						users[0].userName.Split(new string[]{" ", "_" , "." , "-"}, StringSplitOptions.RemoveEmptyEntries)[0];
					}
					
					if (users[0].image)
					{
						
						Transform t2 = t.FindChild("wn_info_box/wn_thumb");
						SpriteRenderer sr =t2.GetComponent<SpriteRenderer>();
						Sprite thumb_user = Sprite.Create(users[0].image, new Rect(0, 0, users[0].image.width, users[0].image.height), new Vector2(0.5f,0.5f),180.0f);
						sr.sprite = thumb_user;
						sr.color = Color.white;
						// Scaling by 51 over the pixel size makes every picture end up the same
						// size. A 102-pixel-wide image at 180 pixels per unit gets x scale 0.5,
						// giving 51/180 units, the same as a 51-pixel image at scale 1.
						sr.transform.localScale = new Vector3(51.0f/users[0].image.width,51.0f/users[0].image.height,1);
						
					}
				}
			});
			i++;
		}
	}
	
	/// <summary>
	/// Participating opens the event menu only when the game version is at least the event's
	/// required version; otherwise it opens the update notice. Closing goes on to the offers
	/// notice. The level to play is read from the event spot on the map under the main camera.
	/// </summary>
	public override void OnHidden()
    {
        if (participate)
        {
            if (GameManager.game_user.game_version >= GameManager.game_spLvlInfo.gameVersion)
            {
                MainMenu.last_selected_level = Camera.main.transform.FindChild("MainMenu/Menu.MapGalilea/map_container/map_spots/map_spot_lvl_spevent").GetComponent<MapSpotLevel>().levelID;
                MainMenu.GoToMenu("Menu.SpecialEvent",false);
            }
            else
            {
                // Open Update Game
                MainMenu.GoToMenu("Menu.NotifUpdateGame",false);
            }

        }
        else
        {
            GameManager.TryNotifOffers();
        }
	}

}

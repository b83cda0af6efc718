/*
 * Presents a miracle for the level last selected on the main menu, and lets the player work it
 * with enough stars or buy it with coins. Each opening resets a screen-step counter, uses the
 * user's star total to decide whether the work or buy button shows, and fills the picture, star
 * counters and text from the thumb entry whose levelID matches. NextScreen_click steps from the
 * picture to the info panel. MiracleWork_click works the miracle, charges coins, or sends the
 * player to the coin shop; on success it swaps in the worked picture, and the next screen click
 * hides the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuPanelMiracleInfo : MenuPanel {
	[System.Serializable]
	public class MiracleThumbInfo{
		public int levelID;
		public Sprite pendingThumb;
		public Sprite workedThumb;
		public string labelID;
		public int buyCoins;
	}
	
	GameObject miracle_info_panel;
	GameObject miracle_buy_panel;
	mUICounter star_target;
	mUICounter star_user;
	mUIButton work_bt;
	mUIButton buy_bt;
	TextMesh miracle_info_txt;
	public AudioClip miracleSound;
	public float showMiracleThumbTime = 1.5f;
	TimeManager.Timer show_thumb_timer;
	bool showing_miracle_end;
	/// <summary>
	/// Screen step: 0 shows the picture, 1 waits on the info panel, and 2 closes on the next click.
	/// </summary>
	int nextScreen;
	
	public MiracleThumbInfo[] miracleThumbs;
	SpriteRenderer miracle_img;
	bool has_stars = false;
	MiracleThumbInfo selected_thumb = null;
	
	/// <summary>
	/// Linear search that returns the first entry with a matching levelID. Returns null when none
	/// match or the array is unset.
	/// </summary>
	MiracleThumbInfo GetMiracleThumb(int _level){
		if (miracleThumbs!=null){
			foreach(MiracleThumbInfo _item in miracleThumbs){
				if (_item.levelID == _level) return _item;
			}
		}
		return null;
	}
		
	void OnEnable(){ 
		base.OnEnable();

		nextScreen = 0;
		int miracle_stars = GameManager.GetLevelData(MainMenu.last_selected_level).miracleStars;
		// Enough stars means a total at least equal to the level's requirement; for example, 12
		// stars against a need of 12 counts.
		has_stars = GameManager.game_user.stars >= miracle_stars;
		
		miracle_img = transform.FindChild("miracle_img").renderer as SpriteRenderer;
		selected_thumb = GetMiracleThumb(MainMenu.last_selected_level);
		if (selected_thumb!=null){
			miracle_img.sprite = selected_thumb.pendingThumb;
		}

		miracle_info_panel = transform.FindChild("miracle_info_panel").gameObject;
		miracle_info_panel.SetActive(false);
		
		work_bt = transform.FindChild("miracle_info_panel/miracle_bt_work").GetComponent<mUIButton>();
		work_bt.gameObject.SetActive(has_stars);
		
		miracle_buy_panel = transform.FindChild("miracle_info_panel/miracle_buy_panel").gameObject;
		buy_bt = transform.FindChild("miracle_info_panel/miracle_buy_panel/miracle_bt_buy").GetComponent<mUIButton>();
		// The price is kept as the button text and parsed back in MiracleWork_click. With no thumb
		// entry, it is "0".
		buy_bt.but_text =  (selected_thumb!=null)? selected_thumb.buyCoins.ToString() : "0";
		// The buy panel shows only when stars fall short and a thumb entry exists. A level without
		// an entry therefore offers neither work nor buy when the player is short of stars.
		miracle_buy_panel.SetActive(!has_stars && selected_thumb!=null);
		
		star_target = transform.FindChild("miracle_info_panel/star_counter_panel/star_target_counter").GetComponent<mUICounter>();
		star_user = transform.FindChild("miracle_info_panel/star_counter_panel/star_user_counter").GetComponent<mUICounter>();
		star_target.SetCounter(miracle_stars);
		star_user.SetCounter(GameManager.game_user.stars);
		
		miracle_info_txt = transform.FindChild("miracle_info_panel/miracle_info_lbl").GetComponent<TextMesh>();
		if (selected_thumb!=null){
			// The __0__ placeholder in the localized text is replaced by the star requirement.
			miracle_info_txt.text = LocalizationManager.GetText(selected_thumb.labelID).Replace("__0__", miracle_stars.ToString());
		}

		
	}
	
	public void Update()
	{
		base.Update();
	}
	void MiracleClose_click(string _name){
		HidePanel();
	}
	void MiracleWork_click(string _name){
		bool miracleDone = false;
		int miracleCost = int.Parse(buy_bt.but_text);
		// Stars take priority: a player with enough stars is never charged, even if coins are
		// available.
		if (has_stars){
			miracleDone = true;

			Dictionary<string,string> flurryParams = new Dictionary<string, string>();
			flurryParams["userID"] 		= GameManager.game_user._id;
			flurryParams["miracle"] 	= MainMenu.last_selected_level.ToString();	
			flurryParams["with_stars"] 	= "OK";
			flurryParams["stars"] 		= GameManager.game_user.stars.ToString();	
			flurryParams["price"] 		= miracleCost.ToString();	
			FlurryAgent.Instance.fLogEvent("miracle_done",flurryParams);
		}else if ( miracleCost <= GameManager.game_user.user_coins ){
			// purchase this miracle !!!
			Dictionary<string,string> flurryParams = new Dictionary<string, string>();
			flurryParams["userID"] 		= GameManager.game_user._id;
			flurryParams["buy_code"] 	= "miracle_" + MainMenu.last_selected_level.ToString();
			flurryParams["game_time"]	= GameManager.game_user.game_time.ToString();		
			flurryParams["coins_earned"]	= GameManager.game_user.user_coins.ToString();		
			flurryParams["price"] 		= miracleCost.ToString();	
			FlurryAgent.Instance.fLogEvent("buy_done",flurryParams);

			// Coins are deducted only after the buy event has recorded the balance before payment.
			// A price equal to the balance is allowed and leaves zero.
			GameManager.game_user.user_coins -= miracleCost;
			miracleDone = true;

			flurryParams = new Dictionary<string, string>();
			flurryParams["userID"] 		= GameManager.game_user._id;
			flurryParams["miracle"] 	= MainMenu.last_selected_level.ToString();	
			flurryParams["with_coins"] 	= "OK";
			flurryParams["stars"] 		= GameManager.game_user.stars.ToString();	
			flurryParams["price"] 		= miracleCost.ToString();	
			FlurryAgent.Instance.fLogEvent("miracle_done",flurryParams);
		}else{
			// With too few stars and coins, this opens the coin shop without working the miracle,
			// and nextScreen stays at 1.
			MainMenu.GoToMenu("Menu.CoinShop",false);
		}
		
		if (miracleDone){
			AudioManager.PlaySound(miracleSound,false,"SFX");
			// Moves from step 1 to step 2, so the next screen click closes the panel.
			nextScreen++;
			GameManager.game_user.WorkMiracle(MainMenu.last_selected_level);
			if (selected_thumb!=null){
				miracle_img.sprite = selected_thumb.workedThumb;
			}
				
			// Hiding the info panel leaves the worked picture in view.
			miracle_info_panel.SetActive(false);
		}
	}
	void NextScreen_click(string _name){
		switch(nextScreen){
		case 0:
			miracle_info_panel.SetActive(true);
			nextScreen++;
			break;
		// Clicks are ignored while the info panel is open, until a miracle is worked.
		case 1:
			// wait for miracle to end
			break;
		case 2:
			HidePanel();
			// Reset here as well as in OnEnable.
			nextScreen = 0;
			break;
			
		}
	}
	
	

}

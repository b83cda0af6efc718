/*
 * Runs the timed "continue?" offer after a level is lost. OnEnable shows the illustration for the
 * selected character, writes the price onto the yes button and starts a one-second start delay.
 * Update then swaps in a countdown of `time` seconds, writes the whole seconds left to the label,
 * and takes the "no" path when the countdown runs out. ContinueYes_click pauses the countdown. If
 * the player has too few coins it opens the coin shop, and Update resumes the countdown once the
 * shop is inactive; otherwise it charges the coins, plays the animation, waits one second and
 * resumes the level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuPanelContinue : MenuPanel
{
	/// <summary>
	/// Countdown length in seconds, started after the one-second delay; the label first shows it
	/// whole, e.g. 9 gives "9".
	/// </summary>
	public float time = 9;
	
	private TextMesh continueTime;
	
	/// <summary>
	/// Holds the one-second start delay first, then is replaced by the countdown timer in Update.
	/// </summary>
	TimeManager.Timer waitForSeconds;
	TimeManager.Timer delay;
	
	/// <summary>
	/// Set while the coin shop is open, so Update knows it must resume the countdown when the shop
	/// closes.
	/// </summary>
	bool timerIsPaused = false;
	/// <summary>
	/// Once true, Update does nothing more, and a second tap on yes returns at once.
	/// </summary>
	bool stopTime = false;
	bool initDelay = false;
	
	Transform menu_coinShop_t;
	Animator anim;
	
	int buttonPrice;
	
	private void OnEnable()
	{
		base.OnEnable();
		
		menu_coinShop_t = transform.parent.FindChild("Menu.CoinShop");
		
		Transform t;
		// char_selected 0 shows the jesus illustration and any other value shows judas; anim comes
		// from the visible one so ContinueYes_click plays its trigger.
		if(GameManager.game_user.char_selected == 0){
			transform.Find("panel_ilust_judas").gameObject.SetActive(false);
			t = transform.Find("panel_ilust_jesus");
			t.gameObject.SetActive(true);
			anim = t.gameObject.GetComponent<Animator>();
		}else{
			transform.Find("panel_ilust_jesus").gameObject.SetActive(false);
			t = transform.Find("panel_ilust_judas");	
			t.gameObject.SetActive(true);
			anim = t.gameObject.GetComponent<Animator>();
		}
		
		continueTime = transform.Find("panel_time_lbl").GetComponent<TextMesh>();
		
		buttonPrice = GameManager.current_level_data.continuePrice;
		mUIButton yesButton = transform.Find("panel_continue_bt").GetComponent<mUIButton>();
		
		yesButton.ChangeButtonText(yesButton.but_text, buttonPrice.ToString());
		
		// Resets all state on every enable, so a panel shown again starts the delay and countdown
		// from scratch.
		timerIsPaused = false;
		stopTime = false;
		initDelay = true;
		continueTime.text = time.ToString();
		waitForSeconds = new TimeManager.Timer(true,1);
	}
	
	private void Update()
	{
		base.Update();
		
		if(stopTime)
			return;
		
		// The coin shop was opened from here and is now closed, so the paused countdown continues
		// where it stopped.
		if(menu_coinShop_t && !menu_coinShop_t.gameObject.activeInHierarchy && timerIsPaused == true){
			timerIsPaused = false;
			waitForSeconds.Resume();
		}
		// Start-delay phase: after one second the countdown timer replaces it.
		if(initDelay){
			if(waitForSeconds.HasElapsed()){
				initDelay = false;
				waitForSeconds = new TimeManager.Timer(true,time);
			}
		}else{
			if(!waitForSeconds.HasElapsed()){
				// Floor shows whole seconds, e.g. 4.7 remaining gives "4".
				continueTime.text = Mathf.Floor(waitForSeconds.Remaining()).ToString();
			}else{
				// Running out of time counts as a "no".
				ContinueNo_click();
			}
		}
	}
	
	/// <summary>
	/// Runs as a coroutine because it waits one second for the animation before resuming the level.
	/// </summary>
	IEnumerator ContinueYes_click()
	{
		// already paid, resuming
		if(stopTime)
			yield break;
		
		waitForSeconds.Pause();
		timerIsPaused = true;
		
		// User cant buy continue yet
		if(GameManager.game_user.user_coins < buttonPrice){
			MainMenu.GoToMenu("Menu.CoinShop", false);
		}else{
			Dictionary<string, string> continue_p = new Dictionary<string, string>();
			continue_p["userID"] = GameManager.game_user._id;
			continue_p["level"] = GameManager.game_level_data.levelID.ToString();
			continue_p["time_left"] = LevelManager.level_time_remaining.ToString();
			continue_p["coins_earned"] = LevelManager.level_coins.ToString();
			continue_p["price"] = buttonPrice.ToString();
			continue_p["continue"] = "YES";
			
			FlurryAgent.Instance.fLogEvent("level_continue", continue_p);
			
			Dictionary<string, string> buy_p = new Dictionary<string, string>();
			buy_p["userID"] = GameManager.game_user._id;
			buy_p["buy_code"] = "continue_lvl_" + GameManager.game_level_data.levelID.ToString();
			buy_p["game_time"] = GameManager.game_user.game_time.ToString();
			buy_p["coins_earned"] = GameManager.game_user.user_coins.ToString();
			buy_p["price"] = buttonPrice.ToString();
	
			FlurryAgent.Instance.fLogEvent("buy_done", buy_p);
			
			// Coins are taken only after both events are logged, so buy_done reports the balance
			// from before the purchase.
			GameManager.game_user.user_coins -= buttonPrice;
			
			anim.SetTrigger("ContinueYES");
			waitForSeconds.Pause();
			// Stops Update, so the countdown can't reach the "no" path during the one-second wait.
			stopTime = true;
			delay = new TimeManager.Timer(true,1);
			while (!delay.HasElapsed())
			{
				yield return null;
			}
			
			LevelManager.ResumeLevel();
			
			MainMenu.LeaveMenus(false);
			HidePanel();
		}
	}
	
	/// <summary>
	/// Logs the refusal with the same fields as the "yes" event, then advances the level flow with
	/// NextStep.
	/// </summary>
	void ContinueNo_click()
	{
		Dictionary<string, string> continue_p = new Dictionary<string, string>();
		continue_p["userID"] = GameManager.game_user._id;
		continue_p["level"] = GameManager.game_level_data.levelID.ToString();
		continue_p["time_left"] = LevelManager.level_time_remaining.ToString();
		continue_p["coins_earned"] = LevelManager.level_coins.ToString();
		continue_p["price"] = buttonPrice.ToString();
		continue_p["continue"] = "NO";
		
		FlurryAgent.Instance.fLogEvent("level_continue", continue_p);
		
		LevelManager.NextStep();
		
	}
}

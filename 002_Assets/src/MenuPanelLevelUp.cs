/*
 * Shows the level-up choice between two perk upgrades, lets the player pick one and grants it on
 * accept. OnEnable asks GameManager for two improvement perks, fills any missing slot with
 * gift_coins, and writes each perk's icon and next-grade tooltip onto the two option buttons.
 * Clicking an option stores it in option_selected and replays the selected or deselected animation
 * on both buttons. Update shows the accept button only once a choice exists. Accept grants the
 * perk, may set a training code for a later notice, logs an analytics event and hides the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuPanelLevelUp : MenuPanel {
	string levelup_a;
	string levelup_b;
	
	/// <summary>
	/// True only while the first-visit tutorial is showing in this opening; the click handlers use
	/// it to advance or hide the tutorial steps.
	/// </summary>
	bool tutorialEnabled = false;
	int old_touch_depth_block=0;
	/// <summary>
	/// Name of the chosen perk. An empty value means no choice yet, which hides the accept button
	/// and makes accept do nothing.
	/// </summary>
	string option_selected;
		
	// Use this for initialization
	void OnEnable () {
		base.OnEnable();
		tutorialEnabled = false;

		TextMesh panel_lbl = transform.FindChild("panel_lbl").GetComponent<TextMesh>();
		panel_lbl.text = "LEVEL " + GameManager.game_user.level.ToString("00") + "!";

		// If fewer than two perks come back, each missing slot becomes gift_coins, so both buttons
		// always carry a name. With none, both buttons show the same gift.
		string[] improvement_perks = GameManager.GetGiftImprovement(2);
		levelup_a = improvement_perks.Length>0 ? improvement_perks[0] : "gift_coins";
		levelup_b = improvement_perks.Length>1 ? improvement_perks[1] : "gift_coins";
		
		transform.FindChild("panel_lvlup_option_0").GetComponent<mUIButton>().but_name = levelup_a;
		(transform.FindChild("panel_lvlup_option_0/weapon_select_icon").renderer as SpriteRenderer).sprite = 
			GameManager.GetPerkIcon(levelup_a);
		// The tooltip describes the grade the player would reach, which is one above the current
		// grade.
		string lvlup_tooltip = GameManager.GetPerkTooltip(levelup_a,GameManager.game_user.UserPerkGrade(levelup_a)+1);
		transform.FindChild("panel_lvlup_option_0/panel_info_text").GetComponent<TextMesh>().text = lvlup_tooltip;
		
		transform.FindChild("panel_lvlup_option_1").GetComponent<mUIButton>().but_name = levelup_b;
		(transform.FindChild("panel_lvlup_option_1/weapon_select_icon").renderer as SpriteRenderer).sprite = 
			GameManager.GetPerkIcon(levelup_b);
		lvlup_tooltip = GameManager.GetPerkTooltip(levelup_b,GameManager.game_user.UserPerkGrade(levelup_b)+1);
		transform.FindChild("panel_lvlup_option_1/panel_info_text").GetComponent<TextMesh>().text = lvlup_tooltip;
		
		// Cleared on each opening so a choice from an earlier level-up does not carry over.
		option_selected = "";
		
		// Called at once so the accept button and the tutorial are in the right state on the first
		// frame.
		Update();
	}
		
	public void Update()
	{
		base.Update();
		// The user flag is cleared right away, so the tutorial starts at most once.
		// tutorialEnabled keeps it from restarting while this panel stays open.
		if (is_showing && !tutorialEnabled && GameManager.game_user.lvlUpTutorialFirstVisit){
			GameManager.game_user.lvlUpTutorialFirstVisit = false;
			tutorialEnabled = true;
			transform.FindChild("PanelLvlUp_tutorial_step1").gameObject.SetActive(true);
		}
		transform.FindChild("panel_bt_accept").gameObject.SetActive(!string.IsNullOrEmpty(option_selected));
			
	}
	void LevelUpOption_click(string option)
	{
		if (tutorialEnabled){
			transform.FindChild("PanelLvlUp_tutorial_step1").gameObject.SetActive(false);
			transform.FindChild("PanelLvlUp_tutorial_step2").gameObject.SetActive(true);
		}
			
		// Both buttons are replayed on every click, so choosing one deselects the other. If both
		// hold gift_coins, both show as selected.
		option_selected = option;
		transform.FindChild("panel_lvlup_option_0").GetComponent<Animator>().Play(
		transform.FindChild("panel_lvlup_option_0").GetComponent<mUIButton>().but_name==option_selected ? "button_selected" : "button_deselected");

		transform.FindChild("panel_lvlup_option_1").GetComponent<Animator>().Play(
		transform.FindChild("panel_lvlup_option_1").GetComponent<mUIButton>().but_name==option_selected ? "button_selected" : "button_deselected");
	}
	
	void LevelUpAccept_click()
	{
		// Step two is hidden even when no option was chosen, before the early return below.
		if (tutorialEnabled){
			transform.FindChild("PanelLvlUp_tutorial_step2").gameObject.SetActive(false);
		}
		if (string.IsNullOrEmpty(option_selected)) return;

		// The codes set here are read later by the training notice to pick its icon. For example,
		// perk_specialkame_judas sets -1004, which is shown with the fourth icon.
		switch(option_selected){
			case "perk_chargeattack":
				GameManager.last_training_unlocked = -1001;
				break;
			case "perk_throw_judas":
				// Choosing this perk also grants perk_throw_jesus, with the same -1 argument used
				// for the chosen perk.
				GameManager.game_user.GivePerk("perk_throw_jesus",-1);
				GameManager.last_training_unlocked = -1002;
				break;
			case "perk_divine01":
			case "perk_divine02":
			case "perk_divine03":
			case "perk_divine04":
				// The divine training code is set only when HasPerkGrade with grade 0 is false for
				// all four divine perks. The check runs before the new perk is given below.
				bool divine_owned = GameManager.game_user.HasPerkGrade("perk_divine01",0)
									|| GameManager.game_user.HasPerkGrade("perk_divine02",0)
									|| GameManager.game_user.HasPerkGrade("perk_divine03",0)
									|| GameManager.game_user.HasPerkGrade("perk_divine04",0);
				if (!divine_owned) GameManager.last_training_unlocked = -1005;
				break;
			case "perk_specialkame_judas":
				GameManager.last_training_unlocked = -1004;
				break;
			case "perk_specialki_judas":
				GameManager.last_training_unlocked = -1006;
				break;
			case "perk_specialrain_judas":
				GameManager.last_training_unlocked = -1003;
				break;
			case "perk_specialbreads_jesus":
				GameManager.last_training_unlocked = -1009;
				break;
			case "perk_specialexplosion_jesus":
				GameManager.last_training_unlocked = -1007;
				break;
			case "perk_specialfire_jesus":
				GameManager.last_training_unlocked = -1008;
				break;
		}
		// GivePerk runs after the switch, so the checks above see the user's perks as they were
		// before this choice.
		GameManager.game_user.GivePerk(option_selected,-1);
		Dictionary<string,string> flurryParams = new Dictionary<string, string>();
		flurryParams["userID"] 		= GameManager.game_user._id;
		flurryParams["faith_level"]	= GameManager.game_user.level.ToString();
		flurryParams["play_level"]	= GameManager.game_level_id.ToString();
		flurryParams["perk_selected"] = option_selected;	
		FlurryAgent.Instance.fLogEvent("level_up",flurryParams);
		HidePanel();

	}
}

/*
 * End-of-level prize panel for bonus and special-event levels. OnEnable runs the base show and
 * hides the three stars. It then either awards a random perk from the bonus level's gift list and
 * saves a star record, or awards the special event's relic; labels, icon and button sprite follow
 * the same branch. OnShow reveals the earned stars once the panel is shown, and OnDisable swaps
 * the bonus dim layer back to the normal one.
 */
using UnityEngine;

public class MenuPanelBonusEndPrize : MenuPanel {
	
	private GameObject star0;
	private GameObject star1;
	private GameObject star2;
	
	public void OnEnable() {
		base.OnEnable();

		GameObject g = transform.FindChild("panel_bt_accept").gameObject;
		SkeletalSpriteOverride spt_sp = g.GetComponent<SkeletalSpriteOverride>();
		spt_sp.ResetSprites();
		
		star0 = transform.FindChild("panel_stars/star_0").gameObject;
		star0.SetActive(false);
		star1 = transform.FindChild("panel_stars/star_1").gameObject;
		star1.SetActive(false);
		star2 = transform.FindChild("panel_stars/star_2").gameObject;
		star2.SetActive(false);
		
		if(GameManager.current_level_data.isBonus) 
		{
			// Random.Range with ints excludes the upper bound, so any entry of the gift list can
			// be picked and the index stays inside it.
			int perk_index = Random.Range(0, GameManager.current_level_data.bonusPerksGifts.Length);
			string perk = GameManager.current_level_data.bonusPerksGifts[perk_index];
			GameManager.game_user.GivePerk(perk, -1);
			transform.FindChild("panel_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("title_bonus");
			transform.FindChild("panel_info_txt").GetComponent<LocalizeText>().text_id = "notif_duel_reward";
			(transform.FindChild("panel_bonusprice/perk_icon").renderer as SpriteRenderer).sprite = GameManager.GetPerkIcon(perk);
			transform.FindChild("panel_bonusprice/bonus_price_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("name." + perk);
			
			spt_sp.ChangeSprites("next");
			
			// The normal dim layer opened by the base OnEnable is replaced by the bonus one, and
			// the coin and star counters open over it.
			MainMenu.HideMenu("Menu.DimLayer");					
			MainMenu.GoToMenu("Menu.DimLayerBonus");
			MainMenu.GoToMenu("Menu.CoinCounter");
			MainMenu.GoToMenu("Menu.StarCounter");
			
			GameManager.UserData.LevelRecord _rec = new GameManager.UserData.LevelRecord();
			// Stars are 3 minus the duel score; for example, a score of 1 records 2 stars with 0
			// points. A score of 3 or more gives no stars.
			int stars = (3 - LevelManager.duel_score_zombie);
			_rec.level_id = GameManager.game_level_id;
			_rec.points = 0;
			_rec.stars = stars;
			GameManager.game_user.SetLevelRecord(_rec);
		}
		else
		{
			GameManager.game_user.GivePerk(GameManager.game_spLvlInfo.relicReward, -1);
			transform.FindChild("panel_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("title_special");
			transform.FindChild("panel_info_txt").GetComponent<LocalizeText>().text_id = "msg_specialevent";
			(transform.FindChild("panel_bonusprice/perk_icon").renderer as SpriteRenderer).sprite = GameManager.GetPerkIcon(GameManager.game_spLvlInfo.relicReward);
			transform.FindChild("panel_bonusprice/bonus_price_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("name." + GameManager.game_spLvlInfo.relicReward);
			
			spt_sp.ChangeSprites("accept");
		}
			
	}
	
	/// <summary>
	/// The normal dim layer is reopened before base.OnDisable, which pops the input block and hides
	/// the dim layer again if no block remains.
	/// </summary>
	private void OnDisable() {
		MainMenu.HideMenu("Menu.DimLayerBonus");
		MainMenu.GoToMenu("Menu.DimLayer");					
		
		base.OnDisable();
	}
	
	public void OnShow() {	
		base.OnShow();
		
		if (GameManager.current_level_data.isBonus) {
			int stars = (3 - LevelManager.duel_score_zombie);
			
			// Stars appear cumulatively, so 2 stars activates star_0 and star_1.
			if (stars >= 1 && !star0.activeSelf)
				star0.SetActive(true);
			if (stars >= 2 && !star1.activeSelf)
				star1.SetActive(true);
			if (stars >= 3 && !star2.activeSelf)
				star2.SetActive(true);
		}
	}

	
		
	/// <summary>
	/// Bonus levels leave to the menu scene; special events just close the panel.
	/// </summary>
	private void BonusPrizeContinue_click() {
		if(GameManager.current_level_data.isBonus) {
			GameManager.LoadMenu(true);
		}
		else
			HidePanel();
	}
}

/*
 * Fills the pre-game panel each time it is enabled, using the level chosen in
 * MainMenu.last_selected_level: title, earned stars, up to three weapon offers, one cloned row per
 * win condition, and the bonus prizes and price. It then swaps the dim layer to match the level
 * type. SelectWeaponOffer toggles one offer by its transform name into selected_weapon_offer.
 * PregamePlay_click reads that name to set MainMenu.boostWeapon, charges for the weapon and bonus,
 * marks the level as played and starts the load. OnDisable undoes the dim-layer swap, and
 * PregameClose_click may refund the special-event price.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuPanelPreGame : MenuPanel 
{
	//LEVEL DATA
	private GameManager.GameLevelData selected_gld;
	private LocalizeText level_title;
	
	//EXTRA
	public void OnShow()
	{
		base.OnShow();
	}
	
	private Transform objective_info_prefab;
	/// <summary>
	/// Three slots found under panel_weapon_offer in OnEnable; slot i shows
	/// selected_gld.weaponOffers[i].
	/// </summary>
	private Transform[] weapon_offers = new Transform[3];
	/// <summary>
	/// Transform name of the chosen slot, or empty when none is picked; PregamePlay_click maps it
	/// back to a slot index.
	/// </summary>
	private string  selected_weapon_offer = string.Empty;
	
	private static Color objective_color_info = new Color(0.84705883f, 0.8f, 0.64705884f);
	
	private void OnEnable()
	{
		base.OnEnable();
		// -1 means no level is chosen, so the panel keeps what it showed before and selected_gld
		// keeps its earlier value.
		if (MainMenu.last_selected_level==-1) return;
		
		selected_gld = GameManager.GetLevelData(MainMenu.last_selected_level);
		level_title = transform.FindChild("panel_title").GetComponent<LocalizeText>();
		level_title.text_id = selected_gld.levelName;
		
		int stars_level = GameManager.game_user.GetLevelRecord(MainMenu.last_selected_level).stars;
		// Each star turns on once the record reaches its count, e.g. 2 stars shows star_0 and
		// star_1 only.
		transform.FindChild("panel_stars/star_0").gameObject.SetActive( stars_level >= 1 );
		transform.FindChild("panel_stars/star_1").gameObject.SetActive( stars_level >= 2 );
		transform.FindChild("panel_stars/star_2").gameObject.SetActive( stars_level >= 3 );
		// Bonus levels replace the objectives and weapon offers with the bonus objective and prize
		// panels.
		transform.FindChild("panel_objective_list").gameObject.SetActive( !selected_gld.isBonus );
		transform.FindChild("panel_weapon_offer").gameObject.SetActive( !selected_gld.isBonus );
		transform.FindChild("panel_bonus_objective").gameObject.SetActive( selected_gld.isBonus );
		transform.FindChild("panel_bonus_prices").gameObject.SetActive( selected_gld.isBonus );
		
		//WEAPON OFFER
		selected_weapon_offer = string.Empty;
		weapon_offers[0] = transform.FindChild("panel_weapon_offer/panel_weapon_0");
		weapon_offers[0].localScale = Vector3.one;
		weapon_offers[1] = transform.FindChild("panel_weapon_offer/panel_weapon_1");
		weapon_offers[1].localScale = Vector3.one;
		weapon_offers[2] = transform.FindChild("panel_weapon_offer/panel_weapon_2");
		weapon_offers[2].localScale = Vector3.one;
		
		for (int i=0; i<weapon_offers.Length; i++) {
			weapon_offers[i].gameObject.SetActive(true);
		
			// A slot is offered only if the level has an entry at that index with a non-empty
			// path; with two offers, slot 2 is shown blocked with the lock icon.
			if (selected_gld != null && selected_gld.weaponOffers != null && 
				selected_gld.weaponOffers.Length > i  && !string.IsNullOrEmpty(selected_gld.weaponOffers[i].waeponPath) ) {
				weapon_offers[i].FindChild("weapon_select_icon").GetComponent<SpriteRenderer>().sprite = selected_gld.weaponOffers[i].weaponThumb;
				// Gives the button the same name that SelectWeaponOffer and PregamePlay_click
				// compare with the slot names.
				weapon_offers[i].GetComponent<mUIButton>().but_name = weapon_offers[i].name;
				// While free weapons remain, every available offer shows FREE; otherwise the price
				// uses group separators ("N0"), e.g. 1500 as 1,500 in an English culture.
				weapon_offers[i].FindChild("weapon_price").GetComponent<TextMesh>().text = (GameManager.game_user.free_weapon>0) ? "FREE" : selected_gld.weaponOffers[i].weaponPrice.ToString("N0") ;
				weapon_offers[i].FindChild("weapon_price").GetComponent<mUILayout>().SetDirty(false);
				
				weapon_offers[i].GetComponent<Animator>().Play("button_deselected");
				weapon_offers[i].GetComponent<mUIButton>().SetActiveButton(true);
				weapon_offers[i].FindChild("weapon_locked_icon").gameObject.SetActive(false);
				// An active price coin marks the slot as purchasable; SelectWeaponOffer only
				// updates slots where it is on.
				weapon_offers[i].FindChild("weapon_price_coin").gameObject.SetActive(true);
				
			} else {
				weapon_offers[i].GetComponent<Animator>().Play("button_blocked");
				weapon_offers[i].GetComponent<mUIButton>().SetActiveButton(false);
				weapon_offers[i].FindChild("weapon_locked_icon").gameObject.SetActive(true);
				weapon_offers[i].FindChild("weapon_price_coin").gameObject.SetActive(false);
			}
		}
		//WEAPON OFFER
		
		//DESTROY previous OBJECTIVES
		objective_info_prefab = transform.FindChild("panel_objective_list/panel_objective_info");
		// Rows cloned on an earlier enable are named "objective_N" and are removed here, while the
		// template row is kept.
		foreach (Transform _t in objective_info_prefab.parent){
			if (_t.name.StartsWith("objective_")) Destroy(_t.gameObject);
		}
		
		//INSTANTIATE INFO OBJECTIVES
		mUILayout mui_prev = null;
		for (int i=0; i<selected_gld.levelWinConditions.Count; i++) {
			// One row is cloned from the template for each win condition.
			GameObject obj_info = Instantiate(objective_info_prefab.gameObject) as GameObject;
			obj_info.name = "objective_" + i;
			Transform t_info = obj_info.transform;
			
			t_info.FindChild("mission_description").GetComponent<TextMesh>().text = 
					selected_gld.levelWinConditions[i].ToStringFormat2();
			(t_info.FindChild("mission_bg").renderer as SpriteRenderer).color = 
					(t_info.FindChild("mission_bg_corner_ul").renderer as SpriteRenderer).color = 
					(t_info.FindChild("mission_bg_corner_dl").renderer as SpriteRenderer).color = 
					(t_info.FindChild("mission_bg_corner_ur").renderer as SpriteRenderer).color = 
					(t_info.FindChild("mission_bg_corner_dr").renderer as SpriteRenderer).color = objective_color_info;
			
			t_info.FindChild("mission_done").gameObject.SetActive(false);
			t_info.FindChild("mission_fail").gameObject.SetActive(false);
			t_info.transform.parent = objective_info_prefab.parent;
			
			mUILayout mui = obj_info.GetComponent<mUILayout>();
			t_info.localPosition = Vector3.zero;
			
			// Each row after the first is centred on the previous row and placed 0.09 below its
			// bottom edge; the first row keeps the template's layout.
			if (mui_prev) {
				mui.SetParentX(mui_prev);
				mui.offsetType_x = RefType.global;
				mui.ref_corner_x = RefAnchorHorizontal.center;
				mui.offsetValue_x = 0.0f;
				
				mui.SetParentY(mui_prev);
				mui.offsetType_y = RefType.self;
				mui.offsetValue_y = -0.09f;
				mui.ref_corner_y = RefAnchorVertical.bottom;
				mui.bInside_y = false;
			}
			mui_prev = mui;
			mui_prev.SetDirty(false);
			obj_info.SetActive(true);
		}
		// The template is hidden so only the clones show, but it stays in place for the next
		// enable.
		objective_info_prefab.gameObject.SetActive(false);
		
		//Change bonus prices
		int bpg_length = selected_gld.bonusPerksGifts.Length; 
		// Expects a panel_bonusprices_N child for each gift; the icon and localized name both come
		// from the gift key, e.g. "name." + key.
		for (int i=0; i<bpg_length; i++) {
			
			(transform.FindChild("panel_bonus_prices/panel_bonusprices_"+i+"/perk_icon")
				.renderer as SpriteRenderer).sprite = GameManager.GetPerkIcon( selected_gld.bonusPerksGifts[i] );
			
			transform.FindChild("panel_bonus_prices/panel_bonusprices_"+i+"/bonus_price_lbl")
				.GetComponent<TextMesh>().text = LocalizationManager.GetText("name."+ selected_gld.bonusPerksGifts[i]);
		}
		
		GameManager.UserData.LevelRecord lvlRec = GameManager.game_user.GetLevelRecord(selected_gld.levelID);
		// Stars of -1 mean the level was never played, because PregamePlay_click writes 0 on the
		// first start; in that case the free-play text replaces the coin price, icon and info.
		string bonusPrice = (lvlRec.stars>=0) ? selected_gld.bonusPrice.ToString() : LocalizationManager.GetText("PLAY ONCE FREE");
		
		transform.FindChild("panel_bonus_objective/bonus_coins/bonus_coin_num").GetComponent<LocalizeText>().text_id = bonusPrice;
		transform.FindChild("panel_bonus_objective/bonus_coins/bounus_coin_icon").gameObject.SetActive(lvlRec.stars>=0);
		transform.FindChild("panel_bonus_objective/bonus_coins/bonus_coin_info").gameObject.SetActive(lvlRec.stars>=0);
		
		
		// Only one alternate dim layer is shown, checked in this order: bonus, then tutorial, then
		// special event; OnDisable checks in the same order to undo it.
		if (selected_gld.isBonus) {
			MainMenu.HideMenu("Menu.DimLayer");
			MainMenu.GoToMenu("Menu.DimLayerBonus");
			
		} else if (selected_gld.isTutorial){
			MainMenu.HideMenu("Menu.DimLayer");
			MainMenu.GoToMenu("Menu.DimLayerTutorial");
			
		} else if (selected_gld.isSpecialEvent){
			MainMenu.HideMenu("Menu.DimLayer");
			MainMenu.GoToMenu("Menu.DimLayerSpecial");
			
		}
		// Negative IDs get neither the record strip nor the side animation; IDs of 10000 and above
		// get the animation but no record strip.
		if (selected_gld.levelID >= 0)  {
			if (selected_gld.levelID < 10000) {
				MainMenu.GoToMenu("Menu.RecordStrip");
			}
			if (_anim) _anim.Play("side.side");
		}
	}
	
	private void OnDisable() {
		MainMenu.HideMenu("Menu.RecordStrip");
		// The null checks cover a panel that is disabled before any level data was loaded.
		if (selected_gld != null && selected_gld.isBonus) {
			MainMenu.HideMenu("Menu.DimLayerBonus");
			MainMenu.GoToMenu("Menu.DimLayer");
			
		} else if (selected_gld != null && selected_gld.isTutorial){
			MainMenu.HideMenu("Menu.DimLayerTutorial");
			MainMenu.GoToMenu("Menu.DimLayer");
			
		} else if (selected_gld != null && selected_gld.isSpecialEvent){
			MainMenu.HideMenu("Menu.DimLayerSpecial");
			MainMenu.GoToMenu("Menu.DimLayer");
			
		}
		base.OnDisable();
	}
	
	private void PregamePlay_click() {
		
		//PREVENT play_button LONG PRESS
		if (GameManager.current_loading_screen) return;
		
		MainMenu.boostWeapon = -1;
		
		// Stays -1 when no slot name matches the selection.
		for (int i=0; i<weapon_offers.Length; i++) {
			if (weapon_offers[i].name == selected_weapon_offer) MainMenu.boostWeapon = i;
		}
		//FLURRY
		//boostWeapon
		if (MainMenu.boostWeapon>=0) {
			// A free weapon credit is used before coins; only a paid boost is logged and deducted.
			// The coin check is made in SelectWeaponOffer when the offer is picked.
			if (GameManager.game_user.free_weapon>0) {
				GameManager.game_user.free_weapon--;
			} else {
				Dictionary<string, string> parameters = new Dictionary<string, string>( );
				parameters["userID"] = GameManager.game_user._id;
				parameters["buy_code"] = "booster_" + selected_gld.weaponOffers[MainMenu.boostWeapon].waeponPath
													+ "_lvl"+MainMenu.last_selected_level;
				parameters["game_time"] = GameManager.game_user.game_time.ToString();
				parameters["coins_earned"] = GameManager.game_user.user_coins.ToString();
				parameters["price"] = selected_gld.weaponOffers[MainMenu.boostWeapon].weaponPrice.ToString();
				
				FlurryAgent.Instance.fLogEvent("buy_done", parameters);
				GameManager.game_user.user_coins -= selected_gld.weaponOffers[MainMenu.boostWeapon].weaponPrice;
			}
			SocialManager.MutantAchievement ach = GameManager.game_user.UserAchievement("com.veldezo.fistofjesus.ach.equip02");
			// All three equip achievements are reported with the same count: the rounded current
			// value of one of them plus one.
			int val = (int)Mathf.Round(ach.currentValue);
			val += 1;
			SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.equip00", val);	//equip00
			SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.equip01", val);	//equip01
			SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.equip02", val);	//equip02
		}
		
		//write user record
		GameManager.UserData.LevelRecord lvlRec = GameManager.game_user.GetLevelRecord(selected_gld.levelID);
		// On the first start, the record changes from -1 to 0 stars, and level 0 also turns ads
		// off.
		if (lvlRec.stars==-1) { 
			if(selected_gld.levelID==0){
				GameManager.showAds = false;
			}
			lvlRec.stars = 0;
			GameManager.game_user.SetLevelRecord(lvlRec);
		}
		// Uses up the special event's free first play.
		if (selected_gld.isSpecialEvent && GameManager.game_spLvlInfo.firstPlayFree) {
			GameManager.game_spLvlInfo.firstPlayFree = false;
		}
		
		//BONUS CHARGE
		if (selected_gld.isBonus && lvlRec.stars>0) {
			if (GameManager.game_user.user_coins < selected_gld.bonusPrice) {
				MainMenu.GoToMenu("Menu.CoinShop");
				return;
			}
			
			Dictionary<string, string> parameters = new Dictionary<string, string>( );
			parameters["userID"] = GameManager.game_user._id;
			parameters["buy_code"] = "bonus_lvl"+MainMenu.last_selected_level;
			parameters["game_time"] = GameManager.game_user.game_time.ToString();
			parameters["coins_earned"] = GameManager.game_user.user_coins.ToString();
			parameters["price"] = selected_gld.bonusPrice.ToString();
			
			FlurryAgent.Instance.fLogEvent("buy_done", parameters);
			GameManager.game_user.user_coins -= selected_gld.bonusPrice;	
		}
		
		//start level LOAD
		GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine(GameManager.LoadLevel(MainMenu.last_selected_level));
		
	}
	
	private void PregameClose_click() {
		// Adds specialPrice back to the coins for a special level once its free first play is no
		// longer available.
		if (selected_gld != null && selected_gld.isSpecialEvent && !GameManager.game_spLvlInfo.firstPlayFree) {
			GameManager.game_user.user_coins += GameManager.game_spLvlInfo.specialPrice;
		}
		HidePanel();
		
		// Also hides the record strip that OnEnable opened.
		transform.parent.FindChild("Menu.RecordStrip").GetComponent<MenuPanel>().HidePanel();
	}
	
	/// <summary>
	/// Clicking the selected slot again clears it. If a newly picked offer costs more than the
	/// coins and no free weapon remains, the coin shop opens and the selection is cleared, so that
	/// slot plays deselected.
	/// </summary>
	private void SelectWeaponOffer(string _offer) {
		if (selected_weapon_offer==_offer) {
			selected_weapon_offer=string.Empty;
		} else { 
			selected_weapon_offer = _offer;
		}
		
		for (int i=0; i<weapon_offers.Length; i++) {
			if (weapon_offers[i].FindChild("weapon_price_coin").gameObject.activeSelf) {
				if (weapon_offers[i].name==selected_weapon_offer && 
						selected_gld.weaponOffers[i].weaponPrice > GameManager.game_user.user_coins && 
						GameManager.game_user.free_weapon <= 0) { 
					MainMenu.GoToMenu("Menu.CoinShop");
					selected_weapon_offer = string.Empty;
				}
				weapon_offers[i].GetComponent<Animator>().Play(
						weapon_offers[i].name==selected_weapon_offer ? "button_selected" : "button_deselected" );
			}
		}
	}
	
}

/*
 * Drives the profile menu panel with four tabs: two character perk shops, a paged relic shop and
 * an XP summary. OnEnable finds every child transform and animator by path, picks the starting tab
 * from GameManager state and the platform's available characters, then calls UpdateTabs.
 * UpdateTabs lowers the previously chosen tab button, raises the new one, shows one content panel
 * and refills it from GameManager.game_user data. Buy, page, tooltip and tutorial click handlers
 * change user data or selection and then refill only the affected panel, so the transform fields
 * set in OnEnable must exist before any handler runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Menu panel built on MenuPanel; every field below is filled in OnEnable, so none is valid before
/// the panel is first enabled.
/// </summary>
public class MenuPanelJudasProfile : MenuPanel {

	//Panels
	private Transform panel_judas;
	/// <summary>
	/// Content roots for the four tabs; UpdateTabs keeps exactly one of them active for a known tab
	/// name and hides all four otherwise.
	/// </summary>
	private Transform panel_jesus;
	/// <summary>
	/// Holds the relic slots named relic_colection_{c}_relic_{r}, the collection rows and the page
	/// buttons and label used by UpdatePanelRelics.
	/// </summary>
	private Transform panel_relics;
	/// <summary>
	/// Holds the level and XP labels and the panel_xp_perk_list slots filled by UpdatePanelXP.
	/// </summary>
	private Transform panel_xp;
	
	//Tabs
	private Transform panel_bt_tabjesus;
	/// <summary>
	/// Tab buttons; the selected one is moved to z 0 with a 0.05 x offset, and the one it replaces
	/// goes back to z 1.01 with a 0.1 offset.
	/// </summary>
	private Transform panel_bt_tabjudas;
	/// <summary>
	/// The Jesus and Judas tab buttons are also the parents of the mini character animators.
	/// </summary>
	private Transform panel_bt_tabrelics;
	/// <summary>
	/// The relics tab button, restored to its resting offset and depth whenever another tab is
	/// selected after it.
	/// </summary>
	private Transform panel_bt_tabxp;
	
	//Tab Characters
	private Transform mini_jesus_t;
	/// <summary>
	/// Only the mini characters available on the current platform are looked up, so one of these
	/// pairs stays null for single-character platforms.
	/// </summary>
	private Transform mini_judas_t;
	/// <summary>
	/// UpdateTabs checks CharsAvailableCurrPlatform before each Play call so it touches only the
	/// animators OnEnable filled.
	/// </summary>
	private Animator mini_jesus_anim;
	/// <summary>
	/// Played with mini_character_idle when its own tab is selected and mini_character_stop
	/// otherwise.
	/// </summary>
	private Animator mini_judas_anim;
	/// <summary>
	/// Side panel sprite tinted with the color of the selected tab, or black for an unknown tab
	/// name.
	/// </summary>
	private SpriteRenderer panel_lateral_renderer;
	
	//Tooltip
	private mUILayout panel_tooltip;
	/// <summary>
	/// Arrow part of the tooltip; PerkTooltip_click flips its anchor and offset so it points back
	/// at the touched icon.
	/// </summary>
	private mUILayout tooltip_tip;
	/// <summary>
	/// Receives the tooltip text returned by GameManager.GetPerkTooltip.
	/// </summary>
	private TextMesh panel_tooltip_text;
    
    /// <summary>
    /// One icon per owned grade; its count also sets the highest grade, since a perk whose grade
    /// reaches gradeIcons.Count is treated as full and loses its buy button.
    /// </summary>
    public List<Sprite> gradeIcons= new List<Sprite>();
    //Audio
	public AudioClip buyUpgradeSound;
	/// <summary>
	/// Only buyUpgradeSound is played in this class, after a successful perk purchase.
	/// </summary>
	public AudioClip cannotBuySound;

	//Colors
	public Color colorJudas;
	/// <summary>
	/// Tab colors applied to panel_lateral_renderer by UpdateTabs.
	/// </summary>
	public Color colorJesus;
	public Color colorRelics;
	public Color colorXP;
	
	//Relics
	public Color colorCollectionDone;
	/// <summary>
	/// Tint of a relic collection row's background sprites, chosen by whether the user owns that
	/// collection.
	/// </summary>
	public Color colorCollectionPending;

	//Text
	private TextMesh relic_page_text;

	//Current
	private string last_selected_tab = string.Empty;
	/// <summary>
	/// Tab names in use are profile_jesus_tab, profile_judas_tab, profile_relics_tab and
	/// profile_xp_tab; any other value falls to the default branch of UpdateTabs.
	/// </summary>
	private string selected_tab;
	/// <summary>
	/// Zero-based relic page; UpdatePanelRelics clamps it, so the page handlers may step past
	/// either end.
	/// </summary>
	private int selected_relics_page;
	
	//Unique
	private string[] xp_perk_name_list = {
		"perk_bosspower", 
		"perk_bossshield", 
		"perk_fatalityspeed", 
		"perk_knockoutprob", 
		"perk_fireshield", 
		"perk_specialcharge", 
		"perk_speedup", 
		"perk_throwshield",
		"perk_weaponduration", 
		"perk_weaponpower"
	};


	/// <summary>
	/// Unity calls this each time the panel is shown, so all lookups and the starting tab are
	/// redone on every opening.
	/// </summary>
	private void OnEnable(){

        // Lets MenuPanel run its own enable logic before this panel's setup.
        base.OnEnable();   
		// char_selected 0 maps to the Jesus tab; any other value maps to the Judas tab.
		string judas_jesus_selected= GameManager.game_user.char_selected ==0? "profile_jesus_tab" : "profile_judas_tab";
		// A tab stored in GameManager.selected_tab wins over the character default; an empty
		// string means none was stored.
		selected_tab = GameManager.selected_tab == string.Empty? judas_jesus_selected: GameManager.selected_tab;
        
		panel_bt_tabjesus = transform.FindChild("panel_bt_tabs/panel_bt_tabjesus");
		panel_bt_tabjudas = transform.FindChild("panel_bt_tabs/panel_bt_tabjudas");
		panel_bt_tabrelics = transform.FindChild("panel_bt_tabs/panel_bt_tabrelics");
		panel_bt_tabxp = transform.FindChild("panel_bt_tabs/panel_bt_tabxp");
		// The platform overrides the starting tab: a single-character platform forces that
		// character's tab and hides the other tab button.
		switch (GameManager.CharsAvailableCurrPlatform)
		{
			case GameManager.GameLevelData.CharactersAvailableType.BothCharacters:
			{
				mini_jesus_t = transform.FindChild("panel_bt_tabs/panel_bt_tabjesus/sockets/button_socket/mini_jesus");
				mini_jesus_anim = mini_jesus_t.GetComponent<Animator>();
				// RedoOverride is called on each mini character's AnimationSetOverride after it is
				// found, before UpdateTabs plays any state on its animator.
				mini_jesus_t.GetComponent<AnimationSetOverride>().RedoOverride();
				
				mini_judas_t = transform.FindChild("panel_bt_tabs/panel_bt_tabjudas/sockets/button_socket/mini_judas");
				mini_judas_anim = mini_judas_t.GetComponent<Animator>();
				mini_judas_t.GetComponent<AnimationSetOverride>().RedoOverride();
			}
			break;
			
			case GameManager.GameLevelData.CharactersAvailableType.OnlyJudas:
			{
				// Forced here even if GameManager.selected_tab named the Jesus tab, whose button
				// is hidden below.
				selected_tab = "profile_judas_tab";

				mini_judas_t = transform.FindChild("panel_bt_tabs/panel_bt_tabjudas/sockets/button_socket/mini_judas");
				mini_judas_anim = mini_judas_t.GetComponent<Animator>();
				mini_judas_t.GetComponent<AnimationSetOverride>().RedoOverride();

				panel_bt_tabjesus.gameObject.SetActive(false);
			}
			break;
			
			case GameManager.GameLevelData.CharactersAvailableType.OnlyJesus:
			{
				// Forced here even if GameManager.selected_tab named the Judas tab, whose button
				// is hidden below.
				selected_tab = "profile_jesus_tab";
				
				mini_jesus_t = transform.FindChild("panel_bt_tabs/panel_bt_tabjesus/sockets/button_socket/mini_jesus");
				mini_jesus_anim = mini_jesus_t.GetComponent<Animator>();
				mini_jesus_t.GetComponent<AnimationSetOverride>().RedoOverride();
	
				panel_bt_tabjudas.gameObject.SetActive(false);
			}
			break;
		}
		
		// Each opening starts the relic list at its first page.
		selected_relics_page = 0;

		panel_judas = transform.FindChild("profile_tab_judas");
		panel_jesus = transform.FindChild("profile_tab_jesus");
		panel_relics = transform.FindChild("profile_tab_relics");
		panel_xp = transform.FindChild("profile_tab_xp");
		
		// The tooltip is found and hidden before UpdateTabs, because each panel refill also hides
		// it.
		panel_tooltip = transform.FindChild("profile_perk_tooltip").GetComponent<mUILayout>();
		tooltip_tip = panel_tooltip.transform.FindChild("profile_tooltip_panel/panel_tip").GetComponent<mUILayout>();
		panel_tooltip_text = panel_tooltip.transform.FindChild("profile_tooltip_lbl").GetComponent<TextMesh>();
		
		panel_tooltip.gameObject.SetActive(false);
		
		// Page label whose text is built from the localized pagination_text template.
		relic_page_text = panel_relics.FindChild("relics_page_lbl").GetComponent<TextMesh>();

		panel_lateral_renderer = transform.FindChild("menu_panel/panel_lateral").renderer as SpriteRenderer;
		
        // Must come last: it uses every transform, animator and renderer looked up above.
        UpdateTabs();
    }

	/// <summary>
	/// Also runs when the panel is hidden, so it decides what the map screen does next.
	/// </summary>
	private void OnDisable()
	{	
        // Lets MenuPanel run its own disable logic first.
        base.OnDisable();
		// Reads the tab stored in GameManager, not this panel's selected_tab; a stored relics tab
		// is cleared so the next opening falls back to the character default.
		if(GameManager.selected_tab == "profile_relics_tab")
		{
			GameManager.selected_tab = string.Empty;
			GameManager.TryNotifDaily();
		}
		else
		{
			// Any other case finds MapZoomScroll among the parent's children and calls
			// SuccessLevelFX on it.
			MapZoomScroll map = transform.parent.GetComponentInChildren<MapZoomScroll>();
			map.SuccessLevelFX();
		}
	}

    /// <summary>
    /// Tab button click handler taking the tab name.
    /// </summary>
    private void TabButton_click(string tab_selected)
    {
        // Clicking the tab already shown does nothing, which also keeps last_selected_tab from
        // being set to the current tab.
        if (selected_tab == tab_selected)
        {
            return;
        }

        // Remembered so UpdateTabs can return that tab button to its resting offset and depth.
        last_selected_tab = selected_tab;

        selected_tab = tab_selected;
        UpdateTabs();
    }

	/// <summary>
	/// Shows each first-visit tutorial once, while the panel is showing and the matching tab is
	/// open.
	/// </summary>
	void Update(){
		// Keeps MenuPanel's per-frame update running.
		base.Update();
		if(is_showing){
			if(GameManager.game_user.upgradesTutorialFirstVisit || GameManager.game_user.reliquaeTutorialFirstVisit ){
				// Either character tab shows the upgrades tutorial.
				if(selected_tab == "profile_judas_tab" || selected_tab == "profile_jesus_tab"){
					if(GameManager.game_user.upgradesTutorialFirstVisit){
						// The flag is cleared before the overlay appears, so the tutorial is not
						// opened again on later frames or visits.
						GameManager.game_user.upgradesTutorialFirstVisit = false;
						transform.FindChild("panel_upgrade_tutorial").gameObject.SetActive(true);
						// Sorting order 1 lifts the highlighted perk row above the tutorial
						// overlay; upgrades_tutorial_click sets it back to 0.
						changeOrderOfLayerUpgradeElement(1);
					}
				}else if(selected_tab == "profile_relics_tab" &&  GameManager.game_user.reliquaeTutorialFirstVisit){
					// Cleared first for the same reason; the first relic trio and its collection
					// icon are then raised to sorting order 1, and reliquae_tutorial_click
					// restores 0.
					GameManager.game_user.reliquaeTutorialFirstVisit = false;
					transform.FindChild("panel_reliquae_tutorial").gameObject.SetActive(true);
					(transform.FindChild("profile_tab_relics/relic_colection_0_relic_0/relic_icon").renderer as SpriteRenderer).sortingOrder = 1;
					(transform.FindChild("profile_tab_relics/relic_colection_0_relic_1/relic_icon").renderer as SpriteRenderer).sortingOrder = 1;
					(transform.FindChild("profile_tab_relics/relic_colection_0_relic_2/relic_icon").renderer as SpriteRenderer).sortingOrder = 1;
					(transform.FindChild("profile_tab_relics/relic_perk_collection_0/perk_icon").renderer as SpriteRenderer).sortingOrder = 1;
				}
			}
		}
	}
    
    /// <summary>
    /// Applies selected_tab to the view: resets the previous button, activates one panel, sets tab
    /// button, animators and side color, then refills that panel.
    /// </summary>
    private void UpdateTabs()
    {		
        //Update last tab
        switch (last_selected_tab)
        {
            // Resting state for a button that is no longer selected: 0.1 offset and z 1.01, behind
            // the selected button at z 0; an empty or unknown name matches no case.
            case "profile_jesus_tab":
                panel_bt_tabjesus.GetComponent<mUILayout>().offsetValue_x = 0.1f;
                Vector3 pos = panel_bt_tabjesus.localPosition;
                panel_bt_tabjesus.localPosition = new Vector3(pos.x, pos.y, 1.01f);
                break;

            case "profile_judas_tab":
                panel_bt_tabjudas.GetComponent<mUILayout>().offsetValue_x = 0.1f;
                Vector3 pos2 = panel_bt_tabjudas.localPosition;
                panel_bt_tabjudas.localPosition = new Vector3(pos2.x, pos2.y, 1.01f);
                break;

            case "profile_relics_tab":
                panel_bt_tabrelics.GetComponent<mUILayout>().offsetValue_x = 0.1f;
                Vector3 pos3 = panel_bt_tabrelics.localPosition;
                panel_bt_tabrelics.localPosition = new Vector3(pos3.x, pos3.y, 1.01f);
                break;

            case "profile_xp_tab":
                panel_bt_tabxp.GetComponent<mUILayout>().offsetValue_x = 0.1f;
                Vector3 pos4 = panel_bt_tabxp.localPosition;
                panel_bt_tabxp.localPosition = new Vector3(pos4.x, pos4.y, 1.01f);
                break;
        }
		
		//Update current tab
		switch (selected_tab)
		{
			// Each branch activates one content panel, brings its button to the front, stops the
			// mini characters not belonging to it, tints the side panel and calls its refill
			// method.
			case "profile_jesus_tab":
			{
				panel_judas.gameObject.SetActive(false);
				panel_jesus.gameObject.SetActive(true);
				panel_relics.gameObject.SetActive(false);
				panel_xp.gameObject.SetActive(false);
				
				panel_bt_tabjesus.GetComponent<mUILayout>().offsetValue_x = 0.05f;
				Vector3 pos = panel_bt_tabjesus.localPosition;
				panel_bt_tabjesus.localPosition = new Vector3(pos.x, pos.y, 0f);
				mini_jesus_anim.Play("mini_character_idle");
				// With only Jesus available, mini_judas_anim was never assigned, so it is stopped
				// only when both characters exist.
				if(GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.BothCharacters)
					mini_judas_anim.Play("mini_character_stop");
				
				panel_lateral_renderer.color = colorJesus;
				
				UpdatePanelJesus();
			}
			break;
			
			case "profile_judas_tab":
			{
				panel_judas.gameObject.SetActive(true);
				panel_jesus.gameObject.SetActive(false);
				panel_relics.gameObject.SetActive(false);
				panel_xp.gameObject.SetActive(false);
				
				panel_bt_tabjudas.GetComponent<mUILayout>().offsetValue_x = 0.05f;
				Vector3 pos = panel_bt_tabjudas.localPosition;
				panel_bt_tabjudas.localPosition = new Vector3(pos.x, pos.y, 0f);
				// Same guard for mini_jesus_anim, which exists only when Jesus is available.
				if(GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.BothCharacters)
					mini_jesus_anim.Play("mini_character_stop");
				mini_judas_anim.Play("mini_character_idle");
				
				panel_lateral_renderer.color = colorJudas;
				
				UpdatePanelJudas();
			}
			break;
			
			case "profile_relics_tab":
			{
				panel_judas.gameObject.SetActive(false);
				panel_jesus.gameObject.SetActive(false);
				panel_relics.gameObject.SetActive(true);
				panel_xp.gameObject.SetActive(false);
				
				panel_bt_tabrelics.GetComponent<mUILayout>().offsetValue_x = 0.05f;
				Vector3 pos = panel_bt_tabrelics.localPosition;
				panel_bt_tabrelics.localPosition = new Vector3(pos.x, pos.y, 0f);
				// Relics and XP tabs stop each mini character that exists on the current platform.
				if(GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.BothCharacters
				   || GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.OnlyJesus)
					mini_jesus_anim.Play("mini_character_stop");
				if(GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.BothCharacters
				   || GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.OnlyJudas)
					mini_judas_anim.Play("mini_character_stop");
				
				panel_lateral_renderer.color = colorRelics;
				
				UpdatePanelRelics();
			}
			break;
			
			case "profile_xp_tab":
			{
				panel_judas.gameObject.SetActive(false);
				panel_jesus.gameObject.SetActive(false);
				panel_relics.gameObject.SetActive(false);
				panel_xp.gameObject.SetActive(true);
				
				panel_bt_tabxp.GetComponent<mUILayout>().offsetValue_x = 0.05f;
				Vector3 pos = panel_bt_tabxp.localPosition;
				panel_bt_tabxp.localPosition = new Vector3(pos.x, pos.y, 0f);
				if(GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.BothCharacters
				   || GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.OnlyJesus)
					mini_jesus_anim.Play("mini_character_stop");
				if(GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.BothCharacters
				   || GameManager.CharsAvailableCurrPlatform == GameManager.GameLevelData.CharactersAvailableType.OnlyJudas)
					mini_judas_anim.Play("mini_character_stop");
				
				panel_lateral_renderer.color = colorXP;
				
				UpdatePanelXP();
			}
			break;
			
			// Reached for a tab name matching no case: hides every panel and paints the side panel
			// black, without calling any refill method.
			default:
			{
				panel_judas.gameObject.SetActive(false);
				panel_jesus.gameObject.SetActive(false);
				panel_relics.gameObject.SetActive(false);
				panel_xp.gameObject.SetActive(false);
				
				mini_jesus_anim.Play("mini_character_stop");
				mini_judas_anim.Play("mini_character_stop");
				
				panel_lateral_renderer.color = Color.black;
			}
			break;
		}
    }

    /// <summary>
    /// Refills each perk_* child of the Jesus tab from the user's grade; children with other names
    /// are skipped. Layout matches UpdatePanelJudas apart from child names and the tooltip path
    /// prefix.
    /// </summary>
    private void UpdatePanelJesus()
    {
        panel_tooltip.gameObject.SetActive(false);

        foreach (Transform perk_item in panel_jesus)
        {
            string name = perk_item.name;

            if (!name.StartsWith("perk_"))
            {
                continue;
            }

            (perk_item.FindChild("perk_icon").renderer as SpriteRenderer).sprite = GameManager.GetPerkIcon(name);
            perk_item.FindChild("jesus_buy_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("name." + name);

            // A negative grade means the perk is locked; grade 0 is unlocked with no upgrades
            // bought.
            int curGrade = GameManager.game_user.UserPerkGrade(name);
            // Looks up the grade that the next purchase would reach; it can be null, so the price,
            // button name and level text below are set only when it exists.
            GameManager.PlayerPerk.PerkGrade next_grade = GameManager.GetPerkGrade(name, curGrade + 1);

            bool is_locked = curGrade < 0;
            // Level locked means the next grade requires a higher user level than the current one.
            bool is_lvlLocked = next_grade != null && next_grade.level > GameManager.game_user.level;
            bool is_full = (curGrade >= gradeIcons.Count) ;

            mUIButton but = perk_item.FindChild("jesus_buy_bt").GetComponent<mUIButton>();
            // The buy button shows only when the perk is unlocked, not level locked and below
            // gradeIcons.Count.
            but.gameObject.SetActive(!is_lvlLocked && !is_locked && !is_full);
            if (next_grade != null)
            {
                // Price formatted with N0 group separators, so 12500 shows as 12,500 under an
                // invariant or English culture.
                but.ChangeButtonText(next_grade.price.ToString("N0"), string.Empty);
                // Named buy.<perk>; JudasBuy_click splits on '.' and reads the perk name from the
                // second part, so perk names must not contain '.'.
                but.but_name = "buy." + name;
            }

            // Grade icon index: with 5 icons, grade 0 gives -1 and hides the icon, grade 3 gives
            // 2, and grade 7 is capped at 4.
            int idx = Mathf.Min(curGrade - 1, gradeIcons.Count - 1);
            if (idx >= 0)
            {
                perk_item.FindChild("buy_lvl_icon").gameObject.SetActive(true);
                (perk_item.FindChild("buy_lvl_icon").renderer as SpriteRenderer).sprite = gradeIcons[idx];
            }
            else
            {
                perk_item.FindChild("buy_lvl_icon").gameObject.SetActive(false);
            }

            if (is_locked)
            {
                perk_item.FindChild("perk_icon/buy_upgrade_bar").gameObject.SetActive(false);
            }
            else
            {
                perk_item.FindChild("perk_icon/buy_upgrade_bar").gameObject.SetActive(true);
                foreach (Transform bg in perk_item.FindChild("perk_icon/buy_upgrade_bar"))
                {
                    // Bar segment number is the last character of the child name, so
                    // upgrade_bggrd_3 gives 3; only single-digit suffixes 0 to 9 parse as
                    // intended.
                    int i = int.Parse(bg.name.Substring(bg.name.Length - 1));
                    foreach (Transform full in bg)
                    {
                        if (full.name.StartsWith("upgrade_fullgrd"))
                        {
                            // Fills segments below the grade: grade 3 fills segments 0, 1 and 2.
                            full.gameObject.SetActive(i < curGrade);
                        }
                    }
        
                }
            }
			
			
			// Level lock marker appears for an unlocked perk whose next grade needs a higher user
			// level.
			perk_item.FindChild("buy_lvllocked").gameObject.SetActive(is_lvlLocked && !is_locked && !is_locked);
            if (next_grade != null)
            {               
                // Level padded to two digits, so level 7 reads Lvl 07.
                perk_item.FindChild("buy_lvllocked/buy_lvlnum").GetComponent<TextMesh>().text = "Lvl " + next_grade.level.ToString("00");
            }

            //Update button name for tooltip
            but = perk_item.FindChild("perk_icon").GetComponent<mUIButton>();
            // Tooltip id is a child path, a '.', then the perk name; PerkTooltip_click finds the
            // icon from the path part and the perk from the name part.
            but.but_name = "profile_tab_jesus/" + name + "/perk_icon." + name;
            // Marks the row's layout dirty after its content changed.
            perk_item.GetComponent<mUILayout>().SetDirty(false);
        }
    }

    /// <summary>
    /// Refills the Judas tab's perk_* rows with icon, localized name, buy button, grade icon,
    /// upgrade bar and level lock, using the same grade rules as UpdatePanelJesus.
    /// </summary>
    private void UpdatePanelJudas()
    {
        panel_tooltip.gameObject.SetActive(false);

        foreach (Transform perk_item in panel_judas)
        {
            string name = perk_item.name;

            if (!name.StartsWith("perk_"))
            {
                continue;
            }

			//icon
            (perk_item.FindChild("perk_icon").renderer as SpriteRenderer).sprite = GameManager.GetPerkIcon(name);
			
			//name
			perk_item.FindChild("judas_buy_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("name." + name);

			//buy button
            int curGrade = GameManager.game_user.UserPerkGrade(name);
            // Grade after the next purchase; null when none exists, in which case price, button
            // name and level text keep their previous values.
            GameManager.PlayerPerk.PerkGrade next_grade = GameManager.GetPerkGrade(name, curGrade + 1);

            bool is_locked = curGrade < 0;
            bool is_lvlLocked = next_grade != null && next_grade.level > GameManager.game_user.level;
            // Reaching gradeIcons.Count grades counts as fully upgraded and hides the buy button.
            bool is_full = (curGrade >= gradeIcons.Count);

            mUIButton but = perk_item.FindChild("judas_buy_bt").GetComponent<mUIButton>();
            but.gameObject.SetActive(!is_lvlLocked && !is_locked && !is_full);
            if (next_grade != null)
            {
                but.ChangeButtonText(next_grade.price.ToString("N0"), string.Empty);
                but.but_name = "buy." + name;
            }

			//buy level
            int idx = Mathf.Min(curGrade - 1, gradeIcons.Count - 1);
            if (idx >= 0)
            {
                perk_item.FindChild("buy_lvl_icon").gameObject.SetActive(true);
                (perk_item.FindChild("buy_lvl_icon").renderer as SpriteRenderer).sprite = gradeIcons[idx];
            }
            else
            {
                perk_item.FindChild("buy_lvl_icon").gameObject.SetActive(false);
            }
			
			//upgrade bar
            if (is_locked)
            {
                perk_item.FindChild("perk_icon/buy_upgrade_bar").gameObject.SetActive(false);
            }
            else
            {
                perk_item.FindChild("perk_icon/buy_upgrade_bar").gameObject.SetActive(true);
                foreach (Transform bg in perk_item.FindChild("perk_icon/buy_upgrade_bar"))
                {
                    // Segment i is filled when i is below the current grade.
                    int i = int.Parse(bg.name.Substring(bg.name.Length - 1));
                    foreach (Transform full in bg)
                    {
                        if (full.name.StartsWith("upgrade_fullgrd"))
                        {
                            full.gameObject.SetActive(i < curGrade);
                        }
                    }
        
                }
            }

			//lvl locked
			perk_item.FindChild("buy_lvllocked").gameObject.SetActive(is_lvlLocked && !is_locked && !is_locked);
            if (next_grade != null)
            {               
                perk_item.FindChild("buy_lvllocked/buy_lvlnum").GetComponent<TextMesh>().text = "Lvl " + next_grade.level.ToString("00");
            }

            //Update button name for tooltip
            but = perk_item.FindChild("perk_icon").GetComponent<mUIButton>();
            // Path prefix profile_tab_judas matches this tab's root, so the tooltip handler can
            // find the icon again.
            but.but_name = "profile_tab_judas/" + name + "/perk_icon." + name;
			
			perk_item.GetComponent<mUILayout>().SetDirty(false);
        }
    }

    /// <summary>
    /// Shows one page of six relics as two collections of three, plus the collection perk for each
    /// trio and page navigation.
    /// </summary>
    private void UpdatePanelRelics()
    {
        panel_tooltip.gameObject.SetActive(false);

        // Six relics per page with integer division, so 12 relics give 2 pages.
        int pages = (int)(Mathf.Ceil(GameManager.relic_list.Count / 6));
        string text = LocalizationManager.GetText("pagination_text");
		// Keeps the page index within 0 and pages - 1 after the page handlers step it; 2 pages and
		// a requested page 2 clamp to 1.
		selected_relics_page = Mathf.Clamp(selected_relics_page, 0, pages - 1);
		// Template placeholders __0__ and __1__ receive the one-based page and the page count,
		// e.g. 1 and 2.
		relic_page_text.text = text.Replace("__0__", (selected_relics_page + 1).ToString()).Replace("__1__", pages.ToString());

        // Previous button only after the first page, next button only before the last.
        panel_relics.FindChild("relics_bt_prevpage").gameObject.SetActive(selected_relics_page > 0);
        panel_relics.FindChild("relics_bt_nextpage").gameObject.SetActive(selected_relics_page < pages - 1);

        int perk_collection = 0;
        int relic = 0;

        // Page p covers relic_list indexes 6p to 6p + 5; page 1 reads indexes 6 to 11.
        for (int i = selected_relics_page * 6; i < (selected_relics_page + 1) * 6; i++)
        {

            GameManager.RelicInfo r = GameManager.relic_list[i];
            // The relic counter picks the slot within a trio and perk_collection picks the trio,
            // so slots run relic_colection_0_relic_0 to relic_colection_1_relic_2.
            Transform panel = panel_relics.FindChild("relic_colection_" + perk_collection + "_relic_" + relic);
            TextMesh relic_buy_lbl = panel.FindChild("relic_buy_lbl").GetComponent<TextMesh>();
            mUIButton relic_bt = panel.FindChild("relic_buy_bt").GetComponent<mUIButton>();
            Transform relic_icon = panel.FindChild("relic_icon");
            SpriteRenderer icon_renderer = relic_icon.GetComponent<SpriteRenderer>();

            relic_buy_lbl.text = r.name;
            icon_renderer.sprite = r.icon;
            // Tooltip id built as path.relicname, split on '.' by PerkTooltip_click.
            relic_icon.GetComponent<mUIButton>().but_name = "profile_tab_relics/" + panel.name + "/relic_icon." + r.name;

            bool has_relic = GameManager.game_user.HasRelic(r.name);

            // Priced relics get an enabled buy button brought forward in z; free relics get a
            // disabled button pushed back.
            if (r.price > 0)
            {
                // Re-enabling happens only if an earlier refill disabled it, so the z shift is not
                // repeated on every refill.
                if (!relic_bt.enabled)
                {
                    relic_bt.enabled = true;
                    Vector3 aux = relic_bt.transform.localPosition;
                    relic_bt.transform.localPosition = new Vector3(aux.x, aux.y, -0.005000114f);
                }

                // Owned relics hide their buy button.
                relic_bt.gameObject.SetActive(!has_relic);
                relic_bt.ChangeButtonText(r.price.ToString("N0"), string.Empty);
                // Named buy.<slot>.<relic>; RelicBuy_click reads the slot from the second part and
                // the relic from the third.
                relic_bt.but_name = "buy." + panel.name + "." + r.name;
            }
            else
            {
                relic_bt.enabled = false;
                Vector3 aux = relic_bt.transform.localPosition;
                relic_bt.transform.localPosition = new Vector3(aux.x, aux.y, 0.005000114f);
            }

            //Show if unlocked
            panel.FindChild("relic_done").gameObject.SetActive(has_relic);

            panel.GetComponent<mUILayout>().SetDirty(false);

            // After each third relic the collection row for that trio is filled and counting
            // restarts for the next trio.
            relic++;
            if (relic >= 3)
            {
                // Global collection index: page 1, second trio gives 1 + 2 * 1 = 3.
                int num = perk_collection + 2 * selected_relics_page;

                string name;
				name = GameManager.relic_collection_list[perk_collection + 2*selected_relics_page];

                Transform panel2 = panel_relics.FindChild("relic_perk_collection_" + perk_collection);
                Transform perk_icon = panel2.FindChild("perk_icon");
                (perk_icon.renderer as SpriteRenderer).sprite = GameManager.GetPerkIcon(name);
                perk_icon.GetComponent<mUIButton>().but_name = "profile_tab_relics/" + panel2.name + "/perk_icon." + name;
                panel2.FindChild("judas_buy_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("name." + name);

                // Every child of the matching collection background takes the done or pending
                // color.
                foreach (Transform bg in panel_relics.FindChild("panel_relic_collection_" + perk_collection))
                {
                    (bg.renderer as SpriteRenderer).color = GameManager.game_user.HasRelicCollection(num) ? colorCollectionDone : colorCollectionPending;
                }
				
				panel2.GetComponent<mUILayout>().SetDirty(false);

                relic = 0;
                perk_collection++;
            }
        }

    }

    /// <summary>
    /// Shows XP progress and lists the perks the user has unlocked, in xp_perk_name_list order.
    /// </summary>
    private void UpdatePanelXP()
    {
		panel_tooltip.gameObject.SetActive(false);
		
		// Shown as current XP over PointsForNextLevel.
		panel_xp.FindChild("panel_score_xp/score_num").GetComponent<TextMesh>().text = GameManager.game_user.xp + " / " + GameManager.game_user.PointsForNextLevel();
		panel_xp.FindChild("panel_score_xp/score_lvl_info").GetComponent<TextMesh>().text = "Lvl." + GameManager.game_user.level;
		panel_xp.FindChild("panel_score_xp/score_num").GetComponent<mUILayout>().SetDirty(false);
		
		// Kept outside the slot loop so each perk in the list fills at most one slot.
		int i = 0;
		foreach (Transform perk_xp in panel_xp.FindChild("panel_xp_perk_list"))
		{
			string name = string.Empty;
			// Advances to the next perk with grade 0 or higher; if the user owns perks 1 and 4 of
			// the list, slot 0 gets perk_bossshield and slot 1 perk_specialcharge.
			while (i < xp_perk_name_list.Length)
			{
				name = xp_perk_name_list[i];
				i++;
				if (GameManager.game_user.UserPerkGrade(name) >= 0)
				{
					break;
				}
				// Reset so a slot stays empty once the list runs out with no owned perk left.
				name = string.Empty;
			}
			
			Transform icon = perk_xp.FindChild("perk_icon");
			Transform label = perk_xp.FindChild("judas_buy_lbl");
			
			if (!string.IsNullOrEmpty(name))
			{
				(icon.renderer as SpriteRenderer).sprite = GameManager.GetPerkIcon(name);
				// Tooltip id path is the slot inside panel_xp_perk_list, followed by '.' and the
				// perk name.
				icon.GetComponent<mUIButton>().but_name = "profile_tab_xp/panel_xp_perk_list/" + perk_xp.name + "." + name;
				
				icon.gameObject.SetActive(true);
				label.GetComponent<TextMesh>().text = LocalizationManager.GetText("name." + name);
				label.gameObject.SetActive(true);
			}
			else
			{
				// Slots past the last owned perk hide icon and label.
				icon.gameObject.SetActive(false);
				label.gameObject.SetActive(false);
			}
			
			perk_xp.GetComponent<mUILayout>().SetDirty(false);
		}
    }

    /// <summary>
    /// Buy handler for perk buttons named buy.&lt;perk&gt;; arrStr[1] is the perk name.
    /// </summary>
    private void JudasBuy_click(string buy_selected)
    {
        String[] arrStr = buy_selected.Split('.');

        // GivePerk returns whether the purchase succeeded; on false nothing in the view changes.
        bool bought = GameManager.game_user.GivePerk(arrStr[1], -1);

        if (bought)
        {           
            // Any tab other than the Jesus tab looks in the Judas panel for the icon to play the
            // effect on.
            Transform icon = (selected_tab == "profile_jesus_tab") ?
                panel_jesus.FindChild(arrStr[1] + "/perk_icon") :
                panel_judas.FindChild(arrStr[1] + "/perk_icon");

            FX.SpawnNewFX("FX/buysomething_fx", icon);
            AudioManager.PlaySound(buyUpgradeSound, false, "SFX");

            // Refills only the current character panel so the new grade, price and bar show.
            if (selected_tab == "profile_jesus_tab")
            {
                UpdatePanelJesus();
            }
            else
            {
                UpdatePanelJudas();
            }
        }
    }

    /// <summary>
    /// Buy handler for relic buttons named buy.&lt;slot&gt;.&lt;relic&gt;.
    /// </summary>
    private void RelicBuy_click(string buy_selected)
    {
        string[] arrStr = buy_selected.Split('.');

        // The third part is the relic name; the second, the slot, only locates the icon for the
        // effect.
        bool bought = GameManager.game_user.BuyRelic(arrStr[2]);

        if (bought)
        {
            Transform icon = panel_relics.FindChild(arrStr[1] + "/relic_icon");

            FX.SpawnNewFX("FX/buysomething_fx", icon);
			
			// Called after a successful relic purchase and before the relic page is refilled.
			GameManager.TryNotifRelic();

            // Refill shows the new ownership, hides the buy button and recolors collection rows.
            UpdatePanelRelics();
        }
    }

    /// <summary>
    /// Storing the current tab here lets the next UpdateTabs, after reopening, return this tab
    /// button to its resting state.
    /// </summary>
    private void ProfileClose_click()
    {
        last_selected_tab = selected_tab;

        panel_tooltip.gameObject.SetActive(false);
        HidePanel();
    }

    /// <summary>
    /// No upper check here; UpdatePanelRelics clamps the page.
    /// </summary>
    private void ProfileNextPage_click()
    {
        selected_relics_page++;
        UpdatePanelRelics();
    }

    /// <summary>
    /// Stepping below 0 is clamped back to 0 by UpdatePanelRelics.
    /// </summary>
    private void ProfilePrevPage_click()
    {
        selected_relics_page--;
        UpdatePanelRelics();
    }

    private void TooltipDeactivate_click()
    {
        panel_tooltip.gameObject.SetActive(false);
    }

    /// <summary>
    /// Argument is a child path, '.', and a perk name, as set by the refill methods.
    /// </summary>
    private void PerkTooltip_click(string _perk_clicked)
    {
        panel_tooltip.gameObject.SetActive(false);

        string[] arrStr = _perk_clicked.Split('.');

        // On the Judas tab the tooltip describes the next grade (current + 1); on other tabs it
        // describes the current grade.
        string perk_des = GameManager.GetPerkTooltip(arrStr[1], GameManager.game_user.UserPerkGrade(arrStr[1]) + (selected_tab == "profile_judas_tab" ? 1 : 0));
        panel_tooltip_text.text = perk_des;

        Transform touched_icon = transform.FindChild(arrStr[0]);
        // Icons right of the camera center open the tooltip to the left, anchored by its right
        // corner, and the reverse on the left side.
        bool open_right = touched_icon != null && ((touched_icon.position.x - CameraAdaptable.cam_t.position.x) > 0f);
        panel_tooltip.parentUI_x = touched_icon.gameObject;
        panel_tooltip.ref_corner_x = open_right ? RefAnchorHorizontal.left : RefAnchorHorizontal.right;

        panel_tooltip.parentUI_y = touched_icon.gameObject;
        tooltip_tip.ref_corner_x = open_right ? RefAnchorHorizontal.right : RefAnchorHorizontal.left;
        // The tip sits on the side facing the icon and is moved 0.25 inward from that edge.
        tooltip_tip.offsetValue_x = open_right ? -0.25f : 0.25f;

        // Activated last, after its text and anchors are set.
        panel_tooltip.gameObject.SetActive(true);
    }
	
	/// <summary>
	/// Closes the upgrades tutorial and returns the highlighted perk row to sorting order 0.
	/// </summary>
	private void upgrades_tutorial_click(){
		transform.FindChild("panel_upgrade_tutorial").gameObject.SetActive(false);
		changeOrderOfLayerUpgradeElement(0);
	}

	
	/// <summary>
	/// Closes the relic tutorial and puts back the sorting order raised in Update.
	/// </summary>
	private void reliquae_tutorial_click(){
		transform.FindChild("panel_reliquae_tutorial").gameObject.SetActive(false);
		(transform.FindChild("profile_tab_relics/relic_colection_0_relic_0/relic_icon").renderer as SpriteRenderer).sortingOrder = 0;
		(transform.FindChild("profile_tab_relics/relic_colection_0_relic_1/relic_icon").renderer as SpriteRenderer).sortingOrder = 0;
		(transform.FindChild("profile_tab_relics/relic_colection_0_relic_2/relic_icon").renderer as SpriteRenderer).sortingOrder = 0;
		(transform.FindChild("profile_tab_relics/relic_perk_collection_0/perk_icon").renderer as SpriteRenderer).sortingOrder = 0;
	}

	
	/// <summary>
	/// Sets one sorting order on every sprite and text part of the power perk row in the selected
	/// character tab, used to lift the row above the tutorial overlay (1) and restore it (0).
	/// </summary>
	private void changeOrderOfLayerUpgradeElement(int order){
		// Any tab except the Jesus tab targets the Judas row.
		string selectedTabString = (selected_tab == "profile_jesus_tab") ? "profile_tab_jesus/perk_power_jesus/" : "profile_tab_judas/perk_power_judas/";
		string buyButtonSelectedTabString = (selected_tab == "profile_jesus_tab") ? "jesus_buy_bt/" : "judas_buy_bt/";
		(transform.FindChild(selectedTabString + buyButtonSelectedTabString + "sockets/button_socket/button_coin").renderer as SpriteRenderer).sortingOrder = order;
		mUIFontOverride buyLabel1 = transform.FindChild(selectedTabString + buyButtonSelectedTabString + "sockets/button_socket/button_text").GetComponent<mUIFontOverride>();
		buyLabel1.spriteOrder = order;
		// Toggling enabled makes Unity run the component's disable and enable callbacks again
		// after spriteOrder changes.
		buyLabel1.enabled = false;
		buyLabel1.enabled = true;
		mUIFontOverride buyLabel2 = transform.FindChild(selectedTabString + buyButtonSelectedTabString + "sockets/button_socket/button_text/button_text_shadow").GetComponent<mUIFontOverride>();
		buyLabel2.spriteOrder = order;
		buyLabel2.enabled = false;
		buyLabel2.enabled = true;
		(transform.FindChild(selectedTabString + buyButtonSelectedTabString + "sprites/b_root_sprite").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_icon_bg/panel_bg").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_icon_bg/panel_border_dw").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_icon_bg/panel_border_lt").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_icon_bg/panel_border_rt").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_icon_bg/panel_border_up").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_icon_bg/panel_corner_dl").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_icon_bg/panel_corner_dr").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_icon_bg/panel_corner_ul").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_icon_bg/panel_corner_ur").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_info_bg/panel_bg").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_info_bg/panel_border_dw").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_info_bg/panel_border_lt").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_info_bg/panel_border_rt").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_info_bg/panel_border_up").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_info_bg/panel_corner_dl").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_info_bg/panel_corner_dr").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_info_bg/panel_corner_ul").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "panel_info_bg/panel_corner_ur").renderer as SpriteRenderer).sortingOrder = order;
		// The label path follows the selected tab in the same way as the button path.
		string priceLabelStyleSelectedTab = (selected_tab == "profile_jesus_tab") ? "jesus_buy_lbl/" : "judas_buy_lbl/";
		mUIFontOverride priceLabel = transform.FindChild(selectedTabString + priceLabelStyleSelectedTab).GetComponent<mUIFontOverride>();
		priceLabel.spriteOrder = order;
		priceLabel.enabled = false;
		// Toggled off and on again, as with the buy button labels.
		priceLabel.enabled = true;
		(transform.FindChild(selectedTabString + "perk_icon").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_0/upgrade_emptygrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_0/upgrade_fullgrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_1").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_1/upgrade_emptygrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_1/upgrade_fullgrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_2").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_2/upgrade_emptygrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_2/upgrade_fullgrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_3").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_3/upgrade_emptygrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_3/upgrade_fullgrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_4").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_4/upgrade_emptygrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_4/upgrade_fullgrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_5").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_5/upgrade_emptygrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_5/upgrade_fullgrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_6").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_6/upgrade_emptygrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_6/upgrade_fullgrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_7").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_7/upgrade_emptygrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_7/upgrade_fullgrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_8").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_8/upgrade_emptygrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_8/upgrade_fullgrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_9").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_9/upgrade_emptygrd_0").renderer as SpriteRenderer).sortingOrder = order;
		(transform.FindChild(selectedTabString + "perk_icon/buy_upgrade_bar/upgrade_bggrd_9/upgrade_fullgrd_0").renderer as SpriteRenderer).sortingOrder = order;
	}
}

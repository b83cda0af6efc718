/*
 * Shows the perk awarded for the relic collection whose index is held in
 * GameManager.last_relic_collection_award. The panel is left unfilled when that index is outside
 * relic_collection_list. Hiding it opens the profile menu on its relics tab, unless that menu is
 * already open.
 */
using UnityEngine;

public class MenuPanelNotifRelic : MenuPanel {
	
	// Use this for initialization
	public void OnEnable () {
        base.OnEnable();
        if (GameManager.last_relic_collection_award<0 || GameManager.last_relic_collection_award>=GameManager.relic_collection_list.Count) return;
        string perk_icon = GameManager.relic_collection_list[GameManager.last_relic_collection_award];
        (transform.FindChild("panel_relicperk/perk_icon").renderer as SpriteRenderer).sprite = GameManager.GetPerkIcon(perk_icon);
        transform.FindChild("panel_relicperk/relic_perk_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("name." + perk_icon) + "\n" +
                                                                                                GameManager.GetPerkTooltip(perk_icon,0);
		
	}
    void NotifRelicOk_click()
    {
        HidePanel();
    }
	public void OnHide()
	{
        base.OnHide();
        if (!MainMenu.IsMenuOpen("Menu.JudasProfile")){
            GameManager.selected_tab = "profile_relics_tab";
            MainMenu.GoToMenu("Menu.JudasProfile",false);
        }
		
	}

}

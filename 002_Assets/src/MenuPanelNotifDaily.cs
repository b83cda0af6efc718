/*
 * Shows the daily perk for the user's current day, building its key from the day number (for
 * example, day 3 gives perk_daily_day3). Fills the icon, name and grade-0 tooltip, and tries the
 * training notice next when hidden.
 */
using UnityEngine;

public class MenuPanelNotifDaily : MenuPanel {
	
	// Use this for initialization
	public void OnEnable () {
        base.OnEnable();
        string perk_icon = "perk_daily_day" + GameManager.game_user.souls_current_day.ToString("0");
        (transform.FindChild("panel_dailyperk/perk_icon").renderer as SpriteRenderer).sprite = GameManager.GetPerkIcon(perk_icon);
        transform.FindChild("panel_dailyperk/daily_perk_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("name." + perk_icon) + "\n" +
                                                                                                GameManager.GetPerkTooltip(perk_icon,0);
		
	}
    void NotifDailyOk_click()
    {
        HidePanel();
    }
	public void OnHide()
	{
        base.OnHide();
        GameManager.TryNotifTraining();    // Try open new panel		
	}

}

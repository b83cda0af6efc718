/*
 * Shows the daily souls challenge. OnEnable fills the progress bar and the "saved / target" label,
 * sets the icon for the current day, and colours each of the five day perk panels as past or
 * complete, current, or future. Update refreshes the remaining-time label every frame, and the
 * accept button only hides the panel.
 */
using UnityEngine;

public class MenuPanelDailyKills : MenuPanel {

    public Sprite[] soulsDayIcons;
    public Color okDayIconColor;
    public Color okDayTextColor;
    public Color currentDayIconColor;
    public Color currentDayTextColor;
    public Color normalDayTextColor;

    private TextMesh souls_time;

    void OnEnable()
    {
        base.OnEnable();

        Material bar_mat = transform.FindChild("souls_saved_panel/souls_bar_fill").renderer.material;
        // _LimitX is minus the missing share of today's target, clamped to 0..1; e.g. target 100
        // with 40 saved gives -0.6, and 100 or more saved gives 0.
        if(bar_mat)
            bar_mat.SetFloat("_LimitX", -Mathf.Clamp((1f * (GameManager.game_user.SoulsTargetForToday() - GameManager.game_user.saved_souls)) / GameManager.game_user.SoulsTargetForToday(),0,1));

        TextMesh todayScoreBar = transform.FindChild("souls_saved_panel_lbl").GetComponent<TextMesh>();
        if (todayScoreBar)
            todayScoreBar.text = GameManager.game_user.saved_souls.ToString("0000") + " / " + GameManager.game_user.SoulsTargetForToday().ToString("0000");

        souls_time = transform.FindChild("souls_saved_timebar_lbl").GetComponent<TextMesh>();
        if (souls_time)
            souls_time.text = GameManager.game_user.SoulsTimeString();

        SpriteRenderer actualDayIcon = transform.FindChild("souls_saved_panel/souls_bar_day").renderer as SpriteRenderer;
        if (actualDayIcon)
            actualDayIcon.sprite = soulsDayIcons[GameManager.game_user.souls_current_day - 1];

        int actual_day = GameManager.game_user.SoulsCurrentDay();
        // Fixed to five days; expects children panel_day1_perk through panel_day5_perk.
        for (int i = 1; i <= 5; i++)
        {
            // A day is complete if it is already past, or if it is today and the target has been
            // reached.
            bool current_day_complete = actual_day > i || (actual_day == i && GameManager.game_user.saved_souls >= GameManager.game_user.SoulsTargetForToday());

            Transform day_panel = transform.FindChild("panel_day" + i + "_perk");

            string perkCode = "perk_daily_day" + i.ToString("0");
            (day_panel.FindChild("day_perk_icon").renderer as SpriteRenderer).sprite = GameManager.GetPerkIcon(perkCode);
            // The tooltip describes the next grade of the perk, one above the grade the user
            // holds.
            day_panel.FindChild("panel_info_text").GetComponent<TextMesh>().text = GameManager.GetPerkTooltip(perkCode, GameManager.game_user.UserPerkGrade(perkCode) + 1);

            // Past or complete days use the ok colours, today (not yet complete) uses the current
            // colours, and future days get a fully transparent icon with the normal text colour.
            Color newColor = actual_day > i || current_day_complete ? okDayIconColor : (actual_day == i ? currentDayIconColor : new Color(0,0,0,0));
            foreach (Transform perkPiece in day_panel.FindChild("panel_perk"))
            {
                (perkPiece.renderer as SpriteRenderer).color = newColor;
            }
            newColor = actual_day > i || current_day_complete ? okDayTextColor : (actual_day == i ? currentDayTextColor : normalDayTextColor);
            foreach (Transform bgPiece in day_panel.FindChild("panel_info_bg"))
            {
                (bgPiece.renderer as SpriteRenderer).color = newColor;
            }
            day_panel.FindChild("day_tittle").GetComponent<TextMesh>().color = (actual_day > i || current_day_complete ? okDayTextColor : (actual_day == i ? currentDayTextColor : normalDayTextColor));

            day_panel.FindChild("day_perk_done").gameObject.SetActive(current_day_complete);
        }
    }

	public void Update()
	{
		base.Update();
		
		// Refreshed every frame so the remaining time keeps counting while the panel is open.
		if(souls_time)
			souls_time.text = GameManager.game_user.SoulsTimeString();
	}

    void DailyKillAccept_click()
    {
        HidePanel();
    }
}

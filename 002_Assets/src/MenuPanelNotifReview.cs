/*
 * Rating marks the user as having reviewed and opens the store page. Later closes the panel, and
 * hiding it tries the end-game notice.
 */
using UnityEngine;

public class MenuPanelNotifReview : MenuPanel {
	
    void NotifReview_click()
    {
		GameManager.game_user.app_reviewed = true;
		Application.OpenURL ("market://details?id=com.example.game");
    }
    void NotifReviewLater_click()
    {
        HidePanel();
    }
	public void OnHide()
	{
        base.OnHide();
        GameManager.TryNotifEndGame();
		
	}

}

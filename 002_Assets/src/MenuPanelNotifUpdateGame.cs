/*
 * Opens the store page to update the game, or closes on later.
 */
using UnityEngine;

public class MenuPanelNotifUpdateGame : MenuPanel {
	
    void Upate_click()
    {
		Application.OpenURL ("market://details?id=com.example.game");
    }
    void Later_click()
    {
        HidePanel();
    }
}

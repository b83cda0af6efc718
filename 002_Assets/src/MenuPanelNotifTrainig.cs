/*
 * Tells the player a training is unlocked and offers to open it now or later. OnEnable maps the
 * training code in GameManager.last_training_unlocked to one of nine icons. On hide, the panel
 * either moves the map to that training's spot for the pre-game menu, or returns to the last level
 * played. The code is then reset to 0 and the notification chain continues.
 */
using UnityEngine;

public class MenuPanelNotifTrainig : MenuPanel {
	public Sprite[] trainigIcons;
	bool open_tut=false;
	
	public void OnEnable(){
        base.OnEnable();
		// With fewer than nine icons, the icon is left unchanged, so every index below is in
		// range.
		if (trainigIcons.Length<9) return;
		SpriteRenderer sr = transform.FindChild("panel_training/training_icon").renderer as SpriteRenderer;
		switch(GameManager.last_training_unlocked){
			case -1001:
				sr.sprite = trainigIcons[0];
				break;
			case -1002:
				sr.sprite = trainigIcons[1];
				break;
			case -1005:
				sr.sprite = trainigIcons[2];
				break;
			case -1004:
				sr.sprite = trainigIcons[3];
				break;
			case -1006:
				sr.sprite = trainigIcons[4];
				break;
			case -1003:
				sr.sprite = trainigIcons[5];
				break;
			case -1007:
				sr.sprite = trainigIcons[6];
				break;
			case -1008:
				sr.sprite = trainigIcons[7];
				break;
			case -1009:
				sr.sprite = trainigIcons[8];
				break;
			// Unknown codes use the same icon as -1003.
			default:
				sr.sprite = trainigIcons[5];
				break;			                                
		}
	}
	void NotifTrainingGo_click()
    {
		open_tut = true;
		HidePanel();
    }
    void NotifTrainingLater_click()
    {
		open_tut = false;
        HidePanel();
    }
	public void OnHide()
	{
        base.OnHide();
		if (open_tut){
			// TUTORIAL 
			GameManager.load_menu_panel = "Menu.PreGame";
			// The training code itself serves as the level id for the map spot.
			MainMenu.last_selected_level = GameManager.last_training_unlocked;
			MapZoomScroll mapZoom = this.transform.parent.GetComponentInChildren<MapZoomScroll>();
			mapZoom.GoToSpot(MainMenu.last_selected_level);
		}else{
			// GO TO LAST LEVEL
			MainMenu.last_selected_level = GameManager.game_user.last_level_played;
		}
		GameManager.last_training_unlocked = 0;
        GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine(GameManager.EndTryNotifications());
	}

}

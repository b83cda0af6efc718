using UnityEngine;

public class MenuPanelUserProfile : MenuPanel {
	
	// In game user images, by GameManager.game_user.user_image
	public Sprite[] defaultUserImages;
}

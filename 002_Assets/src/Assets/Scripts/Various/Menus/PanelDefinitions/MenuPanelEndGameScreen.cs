/*
 * Builds the end-of-game screen. On enable it brings the coin and star counters forward to z 0,
 * disables the coin buy button, and shows the photo and first name of an authenticated social
 * user. It also shows the summed points of the first 50 levels and starts a random phrase. The
 * continue button undoes the counter changes, unblocks menu input and hides the panel, and another
 * button posts a Facebook feed story.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class MenuPanelEndGameScreen : MenuPanel
{
	public string[] phraseCodes;
	private int current_idx;
	
	private TextMesh phrase;
	
	private Transform coinCounter_t;
	private Transform starCounter_t;
	
	private void Start()
	{
	}
	
	private void OnEnable()
	{
		base.OnEnable();
		
		coinCounter_t = transform.parent.FindChild("Menu.CoinCounter");
		coinCounter_t.localPosition = new Vector3(coinCounter_t.localPosition.x,coinCounter_t.localPosition.y,0);
		
		Transform coinBuyButton_t = coinCounter_t.FindChild("coin_buy_bt");
		coinBuyButton_t.GetComponent<mUIButton>().SetActiveButton(false);
		
		starCounter_t = transform.parent.FindChild("Menu.StarCounter");
		starCounter_t.localPosition = new Vector3(starCounter_t.localPosition.x,starCounter_t.localPosition.y,0);
		
		
		ILocalUser localUser = null;
		// Keeps the last authenticated user found, but stops at the first one that has a profile
		// image.
		foreach (GameManager.UserData.SocialUserInfo info in GameManager.game_user.social_logins)
        {
            if (SocialManager.GetPlatform(info.service) == null)
                continue;

            ILocalUser localUserIt = SocialManager.GetPlatform(info.service).localUser;
            if (localUserIt != null && localUserIt.authenticated)
            {
                localUser = localUserIt;

                // Exitimos cuando hay una foto que no sea default
                if (localUser.image)
                    break;
            }
        }
		
		// Foto de perfil
		if(localUser != null && localUser.authenticated){
			Texture2D userPhoto = localUser.image;
			if(userPhoto){
				SpriteRenderer sr = transform.FindChild("own_record_panel/menu_records_own_thumb").GetComponent<SpriteRenderer>();
				// Sprite is built at 180 pixels per unit, and the scale below makes any photo the
				// same size; e.g. a 102-pixel-wide photo gets x scale 0.5.
				Sprite photoSprite = Sprite.Create(userPhoto, new Rect(0,0,userPhoto.width,userPhoto.height), new Vector2(.5f,.5f), 180);
				sr.sprite = photoSprite;
				sr.color = Color.white;
				sr.transform.localScale = new Vector3(51.0f/userPhoto.width, 51.0f/userPhoto.height,1);
				sr.GetComponent<mUILayout>().SetDirty(false);
			}
			
			TextMesh tr = transform.FindChild("own_record_panel/menu_records_own_name").GetComponent<TextMesh>();
			// Shows only the first word of the name, e.g. "Ana Lopez" becomes "Ana", and "JUDAS"
			// if the name is empty.
			tr.text = string.IsNullOrEmpty(localUser.userName) ? "JUDAS" : localUser.userName.Split(new string[]{" "},System.StringSplitOptions.RemoveEmptyEntries)[0];
		}
		
		int sum = 0;
		GameManager.UserData.LevelRecord level;
		// Expects full_level_list to hold at least 50 levels; it sums the record points of the
		// first 50.
		for(int i=0;i<50;i++){
			level = GameManager.game_user.GetLevelRecord(GameManager.full_level_list[i].levelID);
			sum += level.points;
		}
		
		Transform myPoints = transform.FindChild("own_record_panel/menu_records_own_pts");
		myPoints.GetComponent<TextMesh>().text = sum.ToString();
		myPoints.GetComponent<mUILayout>().SetDirty(false);
		
		phrase = transform.FindChild("end_phrase_lbl").GetComponent<TextMesh>();
		// Picks a random start; NextPhrase_click shows it and moves the index on.
		current_idx = Random.Range(0, phraseCodes.Length);
		NextPhrase_click();
		
	}
	
	private void Update()
	{
		base.Update();
	}
	
	void NextPhrase_click()
	{
		phrase.text = LocalizationManager.GetText(phraseCodes[current_idx]);
		// Wraps around, e.g. with 3 phrases, index 2 is shown and then the index returns to 0.
		current_idx++;
		current_idx = current_idx % phraseCodes.Length;
	}
	
	void EndScreenContinue_click()
	{
		MainMenu.blockInput = false;
		// Puts the counters back at z -2 and re-enables the buy button that OnEnable turned off.
		coinCounter_t.localPosition = new Vector3(coinCounter_t.localPosition.x,coinCounter_t.localPosition.y,
												  -2);
		coinCounter_t.FindChild("coin_buy_bt").GetComponent<mUIButton>().SetActiveButton(true);
		
		starCounter_t.localPosition = new Vector3(starCounter_t.localPosition.x,starCounter_t.localPosition.y, -2);
		HidePanel();
		GameManager.TryNotifRelic();
	}
	
	void EndScreenPostFB_click()
	{
		string linkPostFB = LocalizationManager.GetText("fb_post_link_android");
		// Facebook SDK feed dialog; only the link, title, caption, text and image are filled, and
		// the other arguments are left empty or null.
		FB.Feed(
			string.Empty, 
			linkPostFB, 
			LocalizationManager.GetText("fb_post_end_game_title"),
			LocalizationManager.GetText("fb_post_end_game_caption"),
			LocalizationManager.GetText("fb_post_end_game_text"),
			LocalizationManager.GetText("fb_post_image"),
			string.Empty, 
			string.Empty, 
			string.Empty, 
			string.Empty, 
			null, 
			null);
	}
}

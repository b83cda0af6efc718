using UnityEngine;
using WeldaTor;
using System;
using System.Collections;

/// <summary>
/// Special event panel showing the reward, ranking, price and a live countdown; it also pays for
/// and launches the event level.
/// </summary>
public class MenuPanelSpecialEvent : MenuPanel {
	
	// Local components of the panel
	private TextMesh special_event_time_remaining;
	
	// Local values of the panel
	private DateTime dateTimeEnd;
	private TimeSpan remaining;
	/// <summary>
	/// True only while an open event is shown. Update clears it when the event closes and swaps in
	/// the same ended layout that OnEnable uses.
	/// </summary>
	private bool updateTime = false;
	private bool participate = false;

	/******************************************************************************/
	// EVENTS
	/******************************************************************************/
	
	// Check panel events
	protected void Update () {
		base.Update();
		
		// Update each frame timebar
		if(updateTime) {
			if(GameManager.game_spLvlInfo.IsOpen()) {				
				special_event_time_remaining.text = GameManager.game_spLvlInfo.GetTimeRemaining();
			}
			else {
				updateTime = false;
				transform.FindChild("panel_special_event/panel_end_event_lbl").gameObject.SetActive(true);
				transform.FindChild("panel_special_event/panel_time").gameObject.SetActive(false);
				transform.FindChild("panel_accept_bt").gameObject.SetActive(true);
				transform.FindChild("panel_special_event/panel_game_price").gameObject.SetActive(false);
				transform.FindChild("panel_play_bt").gameObject.SetActive(false);
			}			
		}
	}
	
	// Active events every time that the panel desappear or appear
	protected void OnEnable() {
		base.OnEnable();
		
		// Desactivar la capa de oscurecimiento y la cortina de viento
		MainMenu.HideMenu("Menu.DimLayer");
		MainMenu.GoToMenu("Menu.DimLayerSpecial");
		
		// Check if special even nis still open and update its values
		SpecialLvlInfo spLvlInfo = GameManager.game_spLvlInfo;
		if(spLvlInfo == null) {
			// Without event info the panel keeps whatever it showed last, and no countdown or
			// ranking request starts.
			return;
		}
		
		// Get reward and change its icon and name
		transform.FindChild("panel_relic/panel_relic_name_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("name."+GameManager.game_spLvlInfo.relicReward);
		transform.FindChild("panel_relic/panel_relic_icon").GetComponent<SpriteRenderer>().sprite = GameManager.GetPerkIcon(GameManager.game_spLvlInfo.relicReward);
		
		// Set default message
		transform.FindChild("panel_special_event/panel_rank_lbl").GetComponent<TextMesh>().text = LocalizationManager.GetText("YOUR RANK IS: ")+"--";
		// coinsReward must hold at least three entries, or indexing throws.
		transform.FindChild("panel_special_event/panel_reward_1_lbl").GetComponent<TextMesh>().text = "1º - "+spLvlInfo.coinsReward[0];
		transform.FindChild("panel_special_event/panel_reward_2_lbl").GetComponent<TextMesh>().text = "2º - "+spLvlInfo.coinsReward[1];
		transform.FindChild("panel_special_event/panel_reward_3_lbl").GetComponent<TextMesh>().text = "3º - "+spLvlInfo.coinsReward[2];
		// The rank label keeps "--" until this request answers. It runs on every enable, whether
		// the event is open or closed.
		StartCoroutine(UpdateMyPosSpEvRanking(GameManager.game_spLvlInfo.levelID));
		
		if(spLvlInfo.IsOpen()) {
			// Activar el grupo de elementos adecuado para hacer la temporizacion
			transform.FindChild("panel_special_event/panel_end_event_lbl").gameObject.SetActive(false);
			
			// Obtener el texto de tiempo y activar la temporizacion para que lo actualice cada frame
			special_event_time_remaining = transform.FindChild("panel_special_event/panel_time/timebar_lbl").GetComponent<TextMesh>();
			updateTime = true;
			transform.FindChild("panel_special_event/panel_time").gameObject.SetActive(true);
			
			// Acciones sobre los botones
			transform.FindChild("panel_accept_bt").gameObject.SetActive(false);
			
			// Mostrar el precio de jugar a esta partida
			transform.FindChild("panel_special_event/panel_game_price/panel_price_lbl").GetComponent<LocalizeText>().text_id = spLvlInfo.firstPlayFree ? "PLAY ONCE FREE": spLvlInfo.specialPrice.ToString();
			// With firstPlayFree the label gets the PLAY ONCE FREE text id, and the coin icon and
			// price caption are hidden; otherwise the price itself is the text id.
			transform.FindChild("panel_special_event/panel_game_price/panel_price_coin").gameObject.SetActive(!spLvlInfo.firstPlayFree);
			transform.FindChild("panel_special_event/panel_game_price/panel_price_game_lbl").gameObject.SetActive(!spLvlInfo.firstPlayFree);
			transform.FindChild("panel_play_bt").gameObject.SetActive(true);
		}
		else {
			// Activar el grupo de elementos adecuado para hacer la temporizacion
			transform.FindChild("panel_special_event/panel_end_event_lbl").gameObject.SetActive(true);
			transform.FindChild("panel_special_event/panel_time").gameObject.SetActive(false);
			
			// Acciones sobre los botones
			transform.FindChild("panel_accept_bt").gameObject.SetActive(true);
			
			// Mostrar el precio de jugar a esta partida
			transform.FindChild("panel_special_event/panel_game_price").gameObject.SetActive(false);
			transform.FindChild("panel_play_bt").gameObject.SetActive(false);
		}
		MainMenu.GoToMenu("Menu.RecordStrip");
		
		// Set initial animation
		if(_anim) {
			_anim.Play("side.side");
		}
	}
	
	/******************************************************************************/
	// ANIM CALLBACK EVENTS
	/******************************************************************************/
	
	// Start special level
	private void Participate_click() {
		if(!GameManager.game_spLvlInfo.firstPlayFree) {
			// Coins equal to the price are enough. Short of coins, the shop opens and this panel
			// stays; otherwise the price is deducted here, before the level starts.
			if(GameManager.game_user.user_coins < GameManager.game_spLvlInfo.specialPrice) {
				MainMenu.GoToMenu("Menu.CoinShop");
				return;
			}
			else {
				GameManager.game_user.user_coins -= GameManager.game_spLvlInfo.specialPrice;
			}
		}
		HidePanel();
		// OnHidden reads and clears this flag to open the pre-game menu for the event level
		// instead of trying offer notifications.
		participate = true;
	}
	
	// Close
	private void Close_click() {
		HidePanel();
		// Menu.RecordStrip, opened in OnEnable, is a sibling under the same parent.
		transform.parent.FindChild("Menu.RecordStrip").GetComponent<MenuPanel>().HidePanel();
		MainMenu.HideMenu("Menu.DimLayerSpecial");
	}
	
	// Override hidden method when its needed
	public override void OnHidden() {
		if(participate) {
			participate = false;
			MainMenu.last_selected_level = GameManager.game_spLvlInfo.levelID;
			MainMenu.GoToMenu("Menu.PreGame");
		}
		else {
			// Check if needs to show panel notif
			GameManager.TryNotifOffers();
		}
	}
	
	/******************************************************************************/
	// SPECIAL EVENT RANKING INTERNAL METHODS
	/******************************************************************************/	
	
	// Get my actual position on the ranking
	private IEnumerator UpdateMyPosSpEvRanking(int _level) {
		WWWForm form = new WWWForm();
		form.AddField("cmd", "specialrankingpos");
		form.AddField("user_id", GameManager.game_user._id);
		form.AddField("level_id", _level.ToString());
		WWW _sync = new WWW("http://data.game.example/", form);
		yield return _sync;
		// On a network error the rank label keeps its "--" placeholder.
		if (!string.IsNullOrEmpty(_sync.error)) {
			print(":SYNC: Error special event position -> " + _sync.error);
			yield break;
		}
		else {
			// Get position from json data
			JSON position = new JSON();
			TextMesh rank_lbl_tmesh = transform.FindChild("panel_special_event/panel_rank_lbl").GetComponent<TextMesh>();
			if(_sync.text.Length == 0) {
				rank_lbl_tmesh.GetComponent<TextMesh>().text = LocalizationManager.GetText("NO RANK");
			}
			else {
				position.serialized = _sync.text;
				int pos = position.ToInt("position");
				// A position of -1 shows NO RANK, the same as an empty reply.
				if(pos == -1) {
					rank_lbl_tmesh.text = LocalizationManager.GetText("NO RANK");
				}
				else {
					rank_lbl_tmesh.text = LocalizationManager.GetText("YOUR RANK IS: ")+pos;
				}
			}			
		}
	}
}

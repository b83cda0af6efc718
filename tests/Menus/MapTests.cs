using UnityEngine;
using Xunit;

namespace Menus {

public class MapTests
{
	/// <summary>
	/// Reads the sprite a spot shows. Map names those sprites "normal", "blocked" and "miracle", so
	/// the asserts compare these names.
	/// </summary>
	static string Spot(string spot) { return MenuScene.Find("Menu.MapGalilea/map_container/map_spots/" + spot).GetComponent<SpriteRenderer>().sprite.name; }

	[Fact] // Job 4: spots open or locked by the records; a spot's level opens the miracle, special event, update or pre-game panel.
	public void MapSpotsAndLevelSelect()
	{
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		Host.Step();
		Assert.Equal("normal", Spot("map_spot_lvl_0"));
		Assert.Equal("blocked", Spot("map_spot_lvl_1"));
		// One star on level 0 opens level 1. The spot shows the change after the next step.
		GameManager.game_user.SetLevelRecord(new GameManager.UserData.LevelRecord { level_id = 0, points = 10, stars = 1 });
		Host.Step();
		Assert.Equal("normal", Spot("map_spot_lvl_1"));
		MapZoomScroll map = MenuScene.Panel("Menu.MapGalilea").GetComponent<MapZoomScroll>();
		// "level.5" is the miracle spot; Panels gives the miracle thumb levelID 5.
		map.SelectedLevel("level.5");
		Assert.True(MenuScene.Open("Menu.MiracleInfo"));
		map.SelectedLevel("level.1");
		Assert.True(MenuScene.Open("Menu.PreGame") && MainMenu.last_selected_level == 1);
		// With the event at gameVersion 2 and the user's game_version not yet 2, the update notice
		// opens instead of the special event. Once the user is at 2 too, the event opens.
		GameManager.game_spLvlInfo.gameVersion = 2;
		map.SelectedLevel("level.10000");
		Assert.True(MenuScene.Open("Menu.NotifUpdateGame") && !MenuScene.Open("Menu.SpecialEvent"));
		GameManager.game_user.game_version = 2;
		map.SelectedLevel("level.10000");
		Assert.True(MenuScene.Open("Menu.SpecialEvent"));
		// Refreshing every thumb is checked only by NoErrors.
		foreach (MapSpotLevel s in map.GetComponentsInChildren<MapSpotLevel>()) s.UpdateRecordThumb();
		MenuScene.NoErrors();
	}

	[Fact] // Job 4: going to a spot centres the map on it, when the screen's shape scales the map too.
	public void GoToSpotCentresTheMap()
	{
		World.Reset();
		// A 4:3 screen against the 16:9 map piece (1152x648 at 180 pixels per unit = 6.4x3.6
		// units, the camera's safe zone) makes the map scale.
		Screen.SetResolution(1024, 768, true);
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		// Moved off centre so the map has to move to reach the spot.
		MenuScene.Find("Menu.MapGalilea/map_container/map_spots/map_spot_lvl_1").localPosition = new Vector3(0.5f, 0.2f, 0);
		MenuScene.Panel("Menu.MapGalilea").GetComponent<MapZoomScroll>().GoToSpot(1);
		Host.Step();
		// Compared to two decimal places.
		Assert.Equal(Camera.main.transform.position.x, MenuScene.Find("Menu.MapGalilea/map_container/map_char_selected").position.x, 2);
		MenuScene.NoErrors();
	}

	static GameObject PreGame(int coins)
	{
		World.Reset();
		// Offer 0 costs 300. Offer 1 holds no data and shows as locked.
		MenuScene.Boot(gm => GameManager.GetLevelData(0).weaponOffers = new[] {
			new GameManager.GameLevelData.WeaponOffer { waeponPath = "Weapons/sword", weaponPrice = 300, weaponThumb = new Sprite() },
			new GameManager.GameLevelData.WeaponOffer() });
		// The level is known to be loaded once this marker appears.
		Host.RegisterScene("Level-01", () => new GameObject("level_01_marker"));
		GameManager.game_user.coins = coins;
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		// The pre-game reads the selected level when it opens.
		MainMenu.last_selected_level = 0;
		MainMenu.GoToMenu("Menu.PreGame");
		return MenuScene.Panel("Menu.PreGame");
	}

	[Fact] // Job 5: the level's weapon offers, a bought offer charged on play, and play loading the level.
	public void PreGameChargesTheOfferAndLoadsTheLevel()
	{
		GameObject pre = PreGame(1000);
		Assert.Equal("300", MenuScene.Text("Menu.PreGame/panel_weapon_offer/panel_weapon_0/weapon_price"));
		Assert.True(MenuScene.Find("Menu.PreGame/panel_weapon_offer/panel_weapon_1/weapon_locked_icon").gameObject.activeSelf);
		Assert.True(MenuScene.Open("Menu.RecordStrip"));
		pre.SendMessage("SelectWeaponOffer", "panel_weapon_0");
		Assert.True(MenuScene.Find("Menu.PreGame/panel_weapon_offer/panel_weapon_0").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("button_selected"));
		pre.SendMessage("PregamePlay_click");
		// 1000 - 300 = 700.
		Assert.Equal(700, GameManager.game_user.coins);
		// boostWeapon holds the index of the bought offer; ResetStatics starts it at -1.
		Assert.Equal(0, MainMenu.boostWeapon);
		Assert.Equal(0, GameManager.game_user.GetLevelRecord(0).stars);
		// The waits are bounded, so a load that never comes fails the asserts instead of hanging.
		for (int i = 0; i < 5 && !GameManager.current_loading_screen; i++) Host.Step();
		// The curtain is put in idle by hand, as PassLoading does.
		GameManager.current_loading_screen.GetComponent<Animator>().SetState(0, "base.idle_FX", "", 0f);
		for (int i = 0; i < 10 && !GameObject.Find("level_01_marker"); i++) Host.Step();
		Assert.NotNull(GameObject.Find("level_01_marker"));
		Assert.False(MenuScene.Open(""));
		Assert.Equal(0, GameManager.game_user.last_level_played);
		MenuScene.NoErrors();
	}

	[Fact] // Job 5: the pre-game opened with no level selected closes.
	public void PreGameWithoutLevelCloses()
	{
		// No level is selected, so last_selected_level keeps ResetStatics' -1.
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		MainMenu.GoToMenu("Menu.PreGame");
		MenuScene.Click("Menu.PreGame", "PregameClose_click");
		Host.Step();
		Assert.False(MenuScene.Open("Menu.PreGame"));
		MenuScene.NoErrors();
	}

	[Fact] // Job 5: an offer the user can't pay opens the coin shop and stays unselected; close hides the panel and the strip.
	public void PreGameShortOfCoinsAndClose()
	{
		// 100 coins is short of the 300 offer.
		GameObject pre = PreGame(100);
		pre.SendMessage("SelectWeaponOffer", "panel_weapon_0");
		Assert.True(MenuScene.Open("Menu.CoinShop"));
		Assert.True(MenuScene.Find("Menu.PreGame/panel_weapon_offer/panel_weapon_0").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("button_deselected"));
		pre.SendMessage("PregameClose_click");
		MenuScene.Panel("Menu.RecordStrip").SendMessage("OnHide");
		Host.Step();
		Assert.False(MenuScene.Open("Menu.PreGame") || MenuScene.Open("Menu.RecordStrip"));
		// A refused offer charges nothing.
		Assert.Equal(100, GameManager.game_user.coins);
		MenuScene.NoErrors();
	}
}
}

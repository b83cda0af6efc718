using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Menus {

public class SpecialEventTests
{
	// The studio publishes an event open since an hour ago for two days; the user has a synced record of it.
	static void OpenEvent(int points)
	{
		World.Reset();
		JsonObject ev = JsonNode.Parse(ConfigManager.ReadConfigFile("specialEvent/special_data.json")).AsObject();
		ev["spLvlVersion"] = 2;
		// Formatted with the invariant culture, so the start string is the same on any machine.
		ev["dateTimeStart_str"] = DateTime.Now.AddHours(-1).ToString("MM/dd/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
		// 48 hours from one hour ago keeps the event open for the whole test.
		ev["duration"] = 48;
		GameServer.PublishSpecialEvent(ev.ToJsonString());
		MenuScene.Boot();
		// The boot's sync with the server needs a few frames before the user's data is changed.
		Host.Run(3);
		GameManager.game_user.special_event_unlocked = true;
		GameManager.game_user.coins = 1000;
		// With zero points no record is added, so the user has not played the event.
		if (points > 0) GameManager.game_user.levelRecords.Add(new GameManager.UserData.LevelRecord { level_id = 10000, points = points, stars = 2 });
		// The record is synced to the server before the map opens, so the rank and winners come
		// from it.
		GameManager.UpdateServerUserInfo();
		Host.Run(3);
		MainMenu.GoToMenu("Menu.MapGalilea", true);
	}

	[Fact] // Job 17: the open event shows its price, reward and the rank the server gives; participate (free once, then charged) opens its pre-game; close goes on to the offers.
	public void SpecialEventParticipateAndClose()
	{
		OpenEvent(700);
		Assert.True(GameManager.game_spLvlInfo.IsOpen());
		MainMenu.GoToMenu("Menu.SpecialEvent");
		Host.Run(2);
		Assert.True(MenuScene.Open("Menu.DimLayerSpecial") && MenuScene.Open("Menu.RecordStrip"));
		// The server ranks the user's only record first.
		Assert.Equal(LocalizationManager.GetText("YOUR RANK IS: ") + "1", MenuScene.Text("Menu.SpecialEvent/panel_special_event/panel_rank_lbl"));
		Assert.Equal("1º - 5000", MenuScene.Text("Menu.SpecialEvent/panel_special_event/panel_reward_1_lbl"));
		Assert.Contains("h ", MenuScene.Text("Menu.SpecialEvent/panel_special_event/panel_time/timebar_lbl"));
		MenuScene.Click("Menu.SpecialEvent", "Participate_click");
		Host.Step();
		// The first participation is free: the pre-game opens on level 10000 and the coins stay at
		// 1000.
		Assert.True(MenuScene.Open("Menu.PreGame") && MainMenu.last_selected_level == 10000);
		Assert.Equal(1000, GameManager.game_user.coins);
		// With the free play spent, participation is charged: 1000 − 300 = 700.
		GameManager.game_spLvlInfo.firstPlayFree = false;
		MainMenu.GoToMenu("Menu.SpecialEvent");
		MenuScene.Click("Menu.SpecialEvent", "Participate_click");
		Host.Step();
		Assert.Equal(700, GameManager.game_user.coins);
		MainMenu.GoToMenu("Menu.SpecialEvent");
		MenuScene.Click("Menu.SpecialEvent", "Close_click");
		Host.Step();
		Assert.False(MenuScene.Open("Menu.SpecialEvent") || MenuScene.Open("Menu.DimLayerSpecial"));
		MenuScene.NoErrors();
	}

	[Fact] // Job 18: the notice of the opened event shows its timer and participate opens the event; the winners notice lists the server's winners and pays the user's prize, once, though the event ends under it.
	public void SpecialEventNotifications()
	{
		OpenEvent(900);
		GameManager.TryNotifSpecialEvent();
		Assert.True(MenuScene.Open("Menu.NotifSpecialEvent"));
		// Once shown, the notice clears the user's pending notice type.
		Assert.Equal(GameManager.spEvNotifType.nothingToShow, GameManager.game_user.spEvNotiToShow);
		Host.Step();
		Assert.Contains("d ", MenuScene.Text("Menu.NotifSpecialEvent/panel_sp_wanna_play/panel_lbl_sp_time/sp_timebar_lbl"));
		MenuScene.Click("Menu.NotifSpecialEvent", "Participate_click");
		Host.Step();
		Assert.True(MenuScene.Open("Menu.SpecialEvent") && !MenuScene.Open("Menu.NotifSpecialEvent"));
		GameManager.game_user.spEvNotiToShow = GameManager.spEvNotifType.winners;
		MainMenu.GoToMenu("Menu.NotifSpecialEvent");
		Host.Run(3);
		// The third child of the winners panel holds the user's own 900 points.
		Assert.Equal("900", MenuScene.Find("Menu.NotifSpecialEvent/panel_sp_winners").GetChild(2).FindChild("wn_info_box/wn_pts").GetComponent<TextMesh>().text);
		Assert.True(MenuScene.Find("Menu.NotifSpecialEvent/panel_sp_winners/wn_star").gameObject.activeSelf);
		// The user's prize is paid on the winners notice: 1000 + 5000 = 6000.
		Assert.Equal(6000, GameManager.game_user.coins);
		// Ending the event under the open notice must not pay the prize a second time.
		GameManager.game_spLvlInfo.dateTimeEnd = DateTime.Now;
		Host.Run(3);
		Assert.Equal(6000, GameManager.game_user.coins);
		MenuScene.NoErrors();
	}

	[Fact] // Job 18: the event ending under its open notice loads the winners there; the winners notice after it pays the prize once, a winner without a local login listed too.
	public void SpecialEventEndsUnderTheNoticeAndPaysOnce()
	{
		OpenEvent(900);
		GameManager.TryNotifSpecialEvent();
		Host.Step();
		// The event ends while its open notice shows, which loads the winners into that notice.
		GameManager.game_spLvlInfo.dateTimeEnd = DateTime.Now;
		Host.Run(3);
		MenuScene.Click("Menu.NotifSpecialEvent", "Close_click");
		// Without social logins the user is a winner with no local login, and must still be
		// listed.
		GameManager.game_user.social_logins.Clear();
		GameManager.UpdateServerUserInfo();
		Host.Run(3);
		GameManager.TryNotifSpecialEvent();
		Host.Run(3);
		Assert.True(MenuScene.Open("Menu.NotifSpecialEvent"));
		Assert.Equal("900", MenuScene.Text("Menu.NotifSpecialEvent/panel_sp_winners/winner_1/wn_info_box/wn_pts"));
		// The prize is paid once over both notices: 1000 + 5000 = 6000.
		Assert.Equal(6000, GameManager.game_user.coins);
		MenuScene.NoErrors();
	}

	[Fact] // Job 17: the menu scene loaded under a level (the level is the loaded scene, the menu waits hidden) still syncs the studio's event.
	public void SpecialEventSyncsUnderALevel()
	{
		World.Reset();
		JsonObject ev = JsonNode.Parse(ConfigManager.ReadConfigFile("specialEvent/special_data.json")).AsObject();
		ev["spLvlVersion"] = 2;
		GameServer.PublishSpecialEvent(ev.ToJsonString());
		// A bare menu scene with only the event's map spot and MainMenu is enough for the sync.
		Host.RegisterScene("MainMenuScene", () => {
			GameObject menu = new GameObject("MainMenu");
			MenuScene.Kid(menu.transform, "Menu.MapGalilea/map_container/map_spots/map_spot_lvl_spevent").AddComponent<MapSpotLevel>();
			menu.AddComponent<MainMenu>();
		});
		// The level is started first, so the menu scene is loaded under it.
		Host.StartScene("Level-01", () => {
			GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
			cam.AddComponent<Camera>();
			cam.AddComponent<CameraAdaptable>();
		});
		MainMenu.Initialize();
		Host.Run(5);
		// The menu waits hidden under the level, but the event version 2 is still synced.
		Assert.False(MenuScene.Menu.activeSelf);
		Assert.Equal(2f, GameManager.game_spLvlInfo.spLvlVersion);
	}

	[Fact] // Job 19: the record strip shows the own record and no rank without friends; posting the record logs it; Facebook login stays signed out.
	public void RecordStripOwnRecordAndPost()
	{
		World.Reset();
		MenuScene.Boot();
		GameManager.game_user.levelRecords.Add(new GameManager.UserData.LevelRecord { level_id = 0, points = 1234, stars = 2 });
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		MainMenu.last_selected_level = 0;
		MainMenu.GoToMenu("Menu.RecordStrip");
		// OnShow is sent by hand before the strip's labels are read.
		MenuScene.Panel("Menu.RecordStrip").SendMessage("OnShow");
		Host.Step();
		Assert.Equal("1234", MenuScene.Text("Menu.RecordStrip/record_strip/own_record_panel/menu_records_own_pts"));
		// Without friends no position is given, so it shows "--".
		Assert.Equal("--", MenuScene.Text("Menu.RecordStrip/record_strip/own_record_panel/menu_records_own_pos"));
		Assert.True(MenuScene.Find("Menu.RecordStrip/record_strip/panel_social_fb_bt").gameObject.activeSelf);
		MenuScene.Click("Menu.RecordStrip", "RecordsSocialFB_click");
		MenuScene.Click("Menu.RecordStrip", "PostOwnRecord_click");
		Host.Run(3);
		Assert.Contains(GameServer.Events, e => e["eventID"] == "post_record");
		// The Facebook login stays signed out, so its button is still offered.
		Assert.True(MenuScene.Find("Menu.RecordStrip/record_strip/panel_social_fb_bt").gameObject.activeSelf);
		MenuScene.NoErrors();
	}
}
}

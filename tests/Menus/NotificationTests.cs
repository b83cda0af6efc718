using UnityEngine;
using Xunit;

namespace Menus {

public class NotificationTests
{
	/// <summary>
	/// Clicks a panel's button, steps once so the hide finishes, then requires the panel to be
	/// closed.
	/// </summary>
	static void Close(string panel, string click)
	{
		MenuScene.Click(panel, click);
		Host.Step();
		Assert.False(MenuScene.Open(panel), panel);
	}

	[Fact] // Job 3: review, relic collection (through the profile's relics tab), daily kills and training each hand on when they hide; the chain ends on the pre-game of the training.
	public void NotificationChainHandsOn()
	{
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		MainMenu.showReminderReview = true;
		// Three relics give the relic collection notice something to report.
		for (int i = 0; i < 3; i++) GameManager.game_user.relicList.Add("relic_" + i);
		GameManager.game_user.SoulsCurrentDay();
		GameManager.game_user.souls = -1;
		// The first-visit tutorials are turned off so they do not open between the notices.
		GameManager.game_user.upgradesTutorialFirstVisit = GameManager.game_user.reliquaeTutorialFirstVisit = false;
		GameManager.last_training_unlocked = -1001;
		GameManager.TryNotifSpecialEvent();
		Assert.True(MenuScene.Open("Menu.NotifReview"));
		Close("Menu.NotifReview", "NotifReviewLater_click");
		Assert.True(MenuScene.Open("Menu.NotifRelicCollection"));
		// Showing the relic notice does not grant its perk grade.
		Assert.Equal(0, GameManager.game_user.UserPerkGrade("perk_relic_more_health"));
		Close("Menu.NotifRelicCollection", "NotifRelicOk_click");
		// The relic notice's OK hands on to the profile opened on its relics tab, not straight to
		// the next notice.
		Assert.True(MenuScene.Find("Menu.JudasProfile/profile_tab_relics").gameObject.activeSelf);
		Close("Menu.JudasProfile", "ProfileClose_click");
		Assert.True(MenuScene.Open("Menu.NotifDailyKills"));
		Close("Menu.NotifDailyKills", "NotifDailyOk_click");
		Assert.True(MenuScene.Open("Menu.NotifTrainingUnlock"));
		Close("Menu.NotifTrainingUnlock", "NotifTrainingGo_click");
		Host.Run(2);
		// The training's Go needs two frames before its pre-game and tutorial dim layer show.
		Assert.True(MenuScene.Open("Menu.PreGame") && MenuScene.Open("Menu.DimLayerTutorial"));
		Assert.Equal(-1001, MainMenu.last_selected_level);
		// The chain must leave no menu panel queued for loading.
		Assert.Equal(string.Empty, GameManager.load_menu_panel);
		MenuScene.NoErrors();
	}

	[Fact] // Job 21: review marks the app reviewed, the daily notice names today's perk, training later goes back to the last level, update game's later closes.
	public void NotificationButtons()
	{
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		MainMenu.GoToMenu("Menu.NotifReview");
		MenuScene.Click("Menu.NotifReview", "NotifReview_click");
		// Review marks the app reviewed but leaves its notice open.
		Assert.True(GameManager.game_user.app_reviewed && MenuScene.Open("Menu.NotifReview"));
		MainMenu.GoToMenu("Menu.NotifDailyKills");
		Assert.StartsWith(LocalizationManager.GetText("name.perk_daily_day1"), MenuScene.Text("Menu.NotifDailyKills/panel_dailyperk/daily_perk_lbl"));
		GameManager.game_user.last_level_played = 3;
		GameManager.last_training_unlocked = -1002;
		MainMenu.GoToMenu("Menu.NotifTrainingUnlock");
		Assert.Equal("training_1", MenuScene.Find("Menu.NotifTrainingUnlock/panel_training/training_icon").GetComponent<SpriteRenderer>().sprite.name);
		// Later selects the user's last played level again and sets last_training_unlocked back to
		// 0.
		Close("Menu.NotifTrainingUnlock", "NotifTrainingLater_click");
		Assert.Equal(3, MainMenu.last_selected_level);
		Assert.Equal(0, GameManager.last_training_unlocked);
		MainMenu.GoToMenu("Menu.NotifUpdateGame");
		Close("Menu.NotifUpdateGame", "Later_click");
		MenuScene.NoErrors();
	}

	[Fact] // Job 20: the end-game screen blocks the menu input, sums the records, cycles its phrases, and continue hands on to the relic notice.
	public void EndGameScreen()
	{
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		MainMenu.GoToMenu("Menu.CoinCounter");
		MainMenu.GoToMenu("Menu.StarCounter");
		// Two records on different levels: 1200 + 800 points = 2000 in the own record label.
		GameManager.game_user.levelRecords.Add(new GameManager.UserData.LevelRecord { level_id = 0, points = 1200, stars = 3 });
		GameManager.game_user.levelRecords.Add(new GameManager.UserData.LevelRecord { level_id = 49, points = 800, stars = 1 });
		MainMenu.showEndGameScreen = true;
		GameManager.TryNotifEndGame();
		// Input to the menu stays blocked while the end-game screen is open, until continue.
		Assert.True(MenuScene.Open("Menu.EndGameScreen") && MainMenu.blockInput);
		Assert.Equal("2000", MenuScene.Text("Menu.EndGameScreen/own_record_panel/menu_records_own_pts"));
		string first = MenuScene.Text("Menu.EndGameScreen/end_phrase_lbl");
		MenuScene.Click("Menu.EndGameScreen", "NextPhrase_click");
		Assert.NotEqual(first, MenuScene.Text("Menu.EndGameScreen/end_phrase_lbl"));
		// Relics are added just before continue so the relic notice has something to hand on to.
		for (int i = 0; i < 3; i++) GameManager.game_user.relicList.Add("relic_" + i);
		Close("Menu.EndGameScreen", "EndScreenContinue_click");
		Assert.False(MainMenu.blockInput);
		Assert.True(MenuScene.Open("Menu.NotifRelicCollection"));
		MenuScene.NoErrors();
	}
}
}

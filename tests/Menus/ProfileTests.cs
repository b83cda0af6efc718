using UnityEngine;
using Xunit;

namespace Menus {

public class ProfileTests
{
	// With a second page of relics, two more collections.
	static GameObject Profile(int coins, int level)
	{
		World.Reset();
		MenuScene.Boot(gm => {
			// Indices 6 to 11 with collection i / 3 give collections 2 and 3 of three relics each,
			// priced 700 to 1200.
			for (int i = 6; i < 12; i++) gm.relicList.Add(new GameManager.RelicInfo { name = "relic_" + i, collection = i / 3, price = 100 * (i + 1) });
			gm.relicCollectionPerksList.AddRange(new[] { "perk_relic_more_coins", "perk_relic_more_xp" });
		});
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		GameManager.game_user.coins = coins;
		GameManager.game_user.level = level;
		// The first-visit tutorials are turned off so they do not cover the profile's tabs.
		GameManager.game_user.upgradesTutorialFirstVisit = GameManager.game_user.reliquaeTutorialFirstVisit = false;
		MainMenu.GoToMenu("Menu.JudasProfile");
		return MenuScene.Panel("Menu.JudasProfile");
	}

	[Fact] // Job 11: a perk grade and a relic bought with coins, the tabs, the perk tooltip and the relic pages.
	public void ProfileBuysPerksAndRelics()
	{
		GameObject p = Profile(2000, 5);
		Assert.True(MenuScene.Find("Menu.JudasProfile/profile_tab_jesus").gameObject.activeSelf);
		p.SendMessage("JudasBuy_click", "buy.perk_power_jesus");
		Assert.Equal(1, GameManager.game_user.UserPerkGrade("perk_power_jesus"));
		// The first grade of perk_power_jesus costs 500: 2000 − 500 = 1500, which the buy button
		// then shows.
		Assert.Equal(1500, GameManager.game_user.coins);
		// The separator is normalised so the check holds whatever thousands separator the culture
		// uses.
		Assert.Equal("1,500", MenuScene.Text("Menu.JudasProfile/profile_tab_jesus/perk_power_jesus/jesus_buy_bt/button_text").Replace(".", ","));
		p.SendMessage("PerkTooltip_click", "profile_tab_jesus/perk_power_jesus/perk_icon.perk_power_jesus");
		Assert.True(MenuScene.Find("Menu.JudasProfile/profile_perk_tooltip").gameObject.activeSelf);
		p.SendMessage("TabButton_click", "profile_relics_tab");
		Assert.True(MenuScene.Find("Menu.JudasProfile/profile_tab_relics").gameObject.activeSelf && !MenuScene.Find("Menu.JudasProfile/profile_tab_jesus").gameObject.activeSelf);
		// Switching tab also hides the open perk tooltip.
		Assert.False(MenuScene.Find("Menu.JudasProfile/profile_perk_tooltip").gameObject.activeSelf);
		p.SendMessage("RelicBuy_click", "buy.relic_colection_0_relic_1.relic_1");
		Assert.True(GameManager.game_user.HasRelic("relic_1"));
		// relic_1 costs 200: 1500 − 200 = 1300.
		Assert.Equal(1300, GameManager.game_user.coins);
		Assert.True(MenuScene.Find("Menu.JudasProfile/profile_tab_relics/relic_colection_0_relic_1/relic_done").gameObject.activeSelf);
		// With the two extra collections the relics need a second page, so the next-page button
		// shows.
		Assert.True(MenuScene.Find("Menu.JudasProfile/profile_tab_relics/relics_bt_nextpage").gameObject.activeSelf);
		p.SendMessage("ProfileNextPage_click");
		// The second page starts at relic_6 and has no next page after it.
		Assert.Equal("relic_6", MenuScene.Text("Menu.JudasProfile/profile_tab_relics/relic_colection_0_relic_0/relic_buy_lbl"));
		Assert.False(MenuScene.Find("Menu.JudasProfile/profile_tab_relics/relics_bt_nextpage").gameObject.activeSelf);
		p.SendMessage("ProfilePrevPage_click");
		Assert.Equal("relic_0", MenuScene.Text("Menu.JudasProfile/profile_tab_relics/relic_colection_0_relic_0/relic_buy_lbl"));
		MenuScene.NoErrors();
	}

	[Fact] // Job 11: a grade above the user's level is locked and not sold; short of coins the shop opens instead.
	public void ProfileRefusesLockedOrUnpaidGrades()
	{
		// Level 1 keeps the perk's first grade locked, and 100 coins are short of relic_1's 200.
		GameObject p = Profile(100, 1);
		Assert.False(MenuScene.Find("Menu.JudasProfile/profile_tab_jesus/perk_power_jesus/jesus_buy_bt").gameObject.activeSelf);
		Assert.True(MenuScene.Find("Menu.JudasProfile/profile_tab_jesus/perk_power_jesus/buy_lvllocked").gameObject.activeSelf);
		// A click on the locked grade changes nothing, even though the buy button is hidden.
		p.SendMessage("JudasBuy_click", "buy.perk_power_jesus");
		Assert.Equal(0, GameManager.game_user.UserPerkGrade("perk_power_jesus"));
		p.SendMessage("TabButton_click", "profile_relics_tab");
		p.SendMessage("RelicBuy_click", "buy.relic_colection_0_relic_1.relic_1");
		Assert.False(GameManager.game_user.HasRelic("relic_1"));
		Assert.True(MenuScene.Open("Menu.CoinShop"));
		// Falling back to the shop leaves the coins untouched.
		Assert.Equal(100, GameManager.game_user.coins);
		MenuScene.NoErrors();
	}

	[Fact] // Job 12: a miracle short of stars is bought with coins (the shop when short), or worked with the stars; close hides it.
	public void MiracleWithCoinsOrStars()
	{
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		GameManager.game_user.coins = 100;
		MainMenu.last_selected_level = 5;
		MainMenu.GoToMenu("Menu.MiracleInfo");
		GameObject m = MenuScene.Panel("Menu.MiracleInfo");
		// With no stars recorded the work button is hidden and only buying is offered.
		Assert.False(MenuScene.Find("Menu.MiracleInfo/miracle_info_panel/miracle_bt_work").gameObject.activeSelf);
		m.SendMessage("MiracleWork_click", "miracle_bt_buy");
		// 100 coins are short of the miracle's price, so the shop opens and the miracle stays
		// unworked.
		Assert.True(MenuScene.Open("Menu.CoinShop") && !GameManager.game_user.IsMiracleWorked(5));
		GameManager.game_user.coins = 1000;
		m.SendMessage("MiracleWork_click", "miracle_bt_buy");
		Assert.True(GameManager.game_user.IsMiracleWorked(5));
		// The miracle costs 500: 1000 − 500 = 500.
		Assert.Equal(500, GameManager.game_user.coins);
		Assert.Equal("worked", MenuScene.Find("Menu.MiracleInfo/miracle_img").GetComponent<SpriteRenderer>().sprite.name);
		m.SendMessage("MiracleClose_click", "close");
		Host.Step();
		Assert.False(MenuScene.Open("Menu.MiracleInfo"));
		GameManager.game_user.miracles_worked.Clear();
		// Three stars on level 0 are enough to work the miracle without paying, so the coins stay
		// at 500.
		GameManager.game_user.levelRecords.Add(new GameManager.UserData.LevelRecord { level_id = 0, stars = 3 });
		MainMenu.GoToMenu("Menu.MiracleInfo");
		m.SendMessage("MiracleWork_click", "miracle_bt_work");
		Assert.True(GameManager.game_user.IsMiracleWorked(5));
		Assert.Equal(500, GameManager.game_user.coins);
		MenuScene.NoErrors();
	}

	[Fact] // Job 12: a miracle the panel has no picture for still opens and is worked with the stars.
	public void MiracleWithoutThumbWorks()
	{
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		// An empty thumb list leaves the panel without a picture for any miracle.
		MenuScene.Panel("Menu.MiracleInfo").GetComponent<MenuPanelMiracleInfo>().miracleThumbs = new MenuPanelMiracleInfo.MiracleThumbInfo[0];
		GameManager.game_user.levelRecords.Add(new GameManager.UserData.LevelRecord { level_id = 0, stars = 3 });
		MainMenu.last_selected_level = 5;
		MainMenu.GoToMenu("Menu.MiracleInfo");
		MenuScene.Click("Menu.MiracleInfo", "MiracleWork_click", "miracle_bt_work");
		Assert.True(GameManager.game_user.IsMiracleWorked(5));
		MenuScene.NoErrors();
	}

	[Fact] // Job 13: the souls bar and the day perks follow the souls saved; reaching today's target gives the day's perk.
	public void DailyKillsFollowTheSouls()
	{
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		MainMenu.GoToMenu("Menu.SoulsBar");
		Assert.Equal(1, GameManager.game_user.SoulsCurrentDay());
		GameManager.game_user.saved_souls = 4;
		Host.Step();
		// Four of ten souls fill the bar to 4 / 10 − 1 = −0.6; at ten (below) it reaches 0.
		Assert.Equal(-0.6f, MenuScene.Find("Menu.SoulsBar/souls_saved_panel/souls_bar_fill").renderer.material.GetFloat("_LimitX"), 3);
		MainMenu.GoToMenu("Menu.DailyKills");
		// Both counts are padded to four digits.
		Assert.Equal("0004 / 0010", MenuScene.Text("Menu.DailyKills/souls_saved_panel_lbl"));
		Assert.False(MenuScene.Find("Menu.DailyKills/panel_day1_perk/day_perk_done").gameObject.activeSelf);
		MenuScene.Click("Menu.DailyKills", "DailyKillAccept_click");
		Host.Step();
		Assert.False(MenuScene.Open("Menu.DailyKills"));
		GameManager.game_user.saved_souls = 10;
		// Reaching the target by setting saved_souls grants no perk grade by itself.
		Assert.Equal(0, GameManager.game_user.UserPerkGrade("perk_daily_day1"));
		MainMenu.GoToMenu("Menu.DailyKills");
		Assert.True(MenuScene.Find("Menu.DailyKills/panel_day1_perk/day_perk_done").gameObject.activeSelf);
		// The souls bar picks up the new count only on the next step.
		Host.Step();
		Assert.Equal(0f, MenuScene.Find("Menu.SoulsBar/souls_saved_panel/souls_bar_fill").renderer.material.GetFloat("_LimitX"), 3);
		MenuScene.NoErrors();
	}

	[Fact] // Job 22: the profile button shows the user's faith level.
	public void ProfileButtonShowsTheLevel()
	{
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.ProfileButton", true);
		// The level is shown padded to two digits.
		Assert.Equal("Lvl. 01", MenuScene.Text("Menu.ProfileButton/profile_bt/button_text"));
		GameManager.game_user.level = 12;
		Host.Step();
		Assert.Equal("Lvl. 12", MenuScene.Text("Menu.ProfileButton/profile_bt/button_text"));
		MenuScene.NoErrors();
	}
}
}

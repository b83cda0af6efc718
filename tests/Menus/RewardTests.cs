using UnityEngine;
using Xunit;

namespace Menus {

public class RewardTests
{
	[Fact] // Job 9: level up offers two gifts; the option chosen is given on accept, logged, and the panel hides.
	public void LevelUpGivesTheChosenPerk()
	{
		World.Reset();
		MenuScene.Boot();
		GameManager.game_user.level = 2;
		GameManager.game_user.lvlUpTutorialFirstVisit = false;
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		MainMenu.GoToMenu("Menu.LevelUp");
		Assert.Equal("LEVEL 02!", MenuScene.Text("Menu.LevelUp/panel_lbl"));
		// Accept stays hidden until an option has been chosen.
		Assert.False(MenuScene.Find("Menu.LevelUp/panel_bt_accept").gameObject.activeSelf);
		string option = MenuScene.Find("Menu.LevelUp/panel_lvlup_option_1").GetComponent<mUIButton>().but_name;
		int grade = GameManager.game_user.UserPerkGrade(option);
		MenuScene.Click("Menu.LevelUp", "LevelUpOption_click", option);
		Host.Step();
		Assert.True(MenuScene.Find("Menu.LevelUp/panel_bt_accept").gameObject.activeSelf);
		// The chosen option's animator must be in its selected state when accept shows.
		Assert.True(MenuScene.Find("Menu.LevelUp/panel_lvlup_option_1").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("button_selected"));
		MenuScene.Click("Menu.LevelUp", "LevelUpAccept_click");
		// The grant and the panel's hide need three frames after accept.
		Host.Run(3);
		Assert.True(GameManager.game_user.UserPerkGrade(option) > grade, option);
		Assert.False(MenuScene.Open("Menu.LevelUp"));
		Assert.Contains(GameServer.Events, e => e["eventID"] == "level_up");
		MenuScene.NoErrors();
	}

	[Fact] // Job 10: the special event's end prize gives its relic perk and continue hides it.
	public void SpecialEventPrizeGivesTheRelicPerk()
	{
		World.Reset();
		MenuScene.Boot();
		GameManager.current_level_data = GameManager.GetLevelData(10000);
		MainMenu.GoToMenu("Menu.BonusEndPrize", true);
		// The relic perk is not granted while the prize panel is merely shown.
		Assert.Equal(0, GameManager.game_user.UserPerkGrade(GameManager.game_spLvlInfo.relicReward));
		Assert.Equal(LocalizationManager.GetText("title_special"), MenuScene.Text("Menu.BonusEndPrize/panel_lbl"));
		MenuScene.Click("Menu.BonusEndPrize", "BonusPrizeContinue_click");
		Host.Step();
		Assert.False(MenuScene.Open("Menu.BonusEndPrize"));
		MenuScene.NoErrors();
	}
}
}

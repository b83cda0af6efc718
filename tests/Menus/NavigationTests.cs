using UnityEngine;
using Xunit;

namespace Menus {

public class NavigationTests
{
	/// <summary>
	/// The dim layer and the touch layer block open with the panel, and both must go with it once
	/// its own close has run.
	/// </summary>
	[Fact] // Job 1: open, dim and block, hide by the panel's own close, leave and come back.
	public void PanelsOpenHideAndLeave()
	{
		World.Reset();
		// The boot hook adds the update-game panel, with its later button, to the menu used by
		// this test.
		MenuScene.Boot(null, m => MenuScene.MenuPanel<MenuPanelNotifUpdateGame>(m, "Menu.NotifUpdateGame", "panel_bt_later:B"));
		MainMenu.GoToMenu("Menu.NotifUpdateGame");
		Assert.True(MenuScene.Open("Menu.NotifUpdateGame") && MenuScene.Open("Menu.DimLayer") && InputTouchManager.HasLayerBlock());
		MenuScene.Click("Menu.NotifUpdateGame", "Later_click");
		// The hide takes one step to finish, so the panel, the dim layer and the block are checked
		// only after it.
		Host.Step();
		Assert.False(MenuScene.Open("Menu.NotifUpdateGame") || MenuScene.Open("Menu.DimLayer") || InputTouchManager.HasLayerBlock());
		MainMenu.GoToMenu("Menu.CoinCounter");
		MainMenu.HideMenu("Menu.CoinCounter");
		Assert.False(MenuScene.Open("Menu.CoinCounter"));
		// Without the flag the menus are left at once; the flagged leave below takes a step to
		// finish.
		MainMenu.LeaveMenus();
		Assert.False(MenuScene.Open(""));
		// With the flag, GoToMenu also opens what Open("") checks, which the plain leave above had
		// closed.
		MainMenu.GoToMenu("Menu.StarCounter", true);
		Assert.True(MenuScene.Open("") && MenuScene.Open("Menu.StarCounter"));
		MainMenu.LeaveMenus(true);
		Host.Step();
		Assert.False(MenuScene.Open("Menu.StarCounter"));
		MenuScene.NoErrors();
	}

	[Fact] // Job 1: the coin counter counts up to the user's coins with one counter sound.
	public void CoinCounterCountsWithOneSound()
	{
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.CoinCounter", true);
		Host.Step();
		mUICounter counter = MenuScene.Find("Menu.CoinCounter/coin_counter_panel/coin_counter").GetComponent<mUICounter>();
		counter.counterSound = new AudioClip { name = "coins" };
		counter.countTime = 0.5f;
		GameManager.game_user.coins += 100;
		int sounds = 0;
		// Sixty steps at a count time of half a second give the counter room to reach the total.
		for (int i = 0; i < 60; i++)
		{
			Host.Step();
			// Sounds may hang under the camera or under the managers' object, so both are
			// searched.
			foreach (Transform t in new[] { CameraAdaptable.cam_t, GameManager.GetManagerObject().transform })
				foreach (Transform s in t) if (s.name == "sound_tmp_coins") { s.name = "played"; sounds++; }
		}
		Assert.Equal(GameManager.game_user.coins, counter.number_display);
		// Exactly one sound over the whole count-up, not one per step.
		Assert.Equal(1, sounds);
		MenuScene.NoErrors();
	}

	[Fact] // Job 2: the splash's click loads the map behind the loading screen, with the counters and buttons.
	public void SplashClickOpensTheMap()
	{
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.SplashScreen", true);
		MenuScene.Menu.GetComponent<MainMenu>().MenuSplash_click();
		// Only after the loading screen has passed are the map, its counters and its buttons
		// expected.
		MenuScene.PassLoading();
		Assert.Null(GameObject.Find("loading_screen"));
		foreach (string m in new[] { "Menu.MapGalilea", "Menu.CoinCounter", "Menu.StarCounter", "Menu.ProfileButton", "Menu.SettingsButton", "Menu.SoulsBar" })
			Assert.True(MenuScene.Open(m), m);
		Assert.False(MenuScene.Open("Menu.SplashScreen"));
		// Time must run again at normal speed once the map is shown.
		Assert.Equal(1f, Time.timeScale);
		MenuScene.NoErrors();
	}
}
}

using UnityEngine;
using Xunit;

namespace Menus {

public class ShopSettingsTests
{
	[Fact] // Job 14: the shop shows the store's prices and the active offer; a purchase the billing leaves unpaid fails and gives nothing.
	public void CoinShopUnpaidPurchaseFails()
	{
		World.Reset();
		MenuScene.Boot();
		GameManager.game_user.level = 3;
		// With level 3 and 7200 seconds played the shop's offer is active, as asserted below.
		GameManager.game_user.time_played = 7200;
		GameManager.game_user.coins = 10;
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		MainMenu.GoToMenu("Menu.CoinShop");
		Assert.Equal("0.99", MenuScene.Text("Menu.CoinShop/panel_coin_offer_0/buy_coins_00/button_text"));
		Assert.True(MarketPlace.IsOfferActive());
		Assert.Equal("50%", MenuScene.Text("Menu.CoinShop/coin_offer_0_discount/coin_offer_0_discount_lbl_0"));
		Assert.Equal("3750 DENARII", MenuScene.Text("Menu.CoinShop/panel_coin_offer_0/coin_offer_lbl"));
		Host.Step();
		// The offer's time bar is filled in only after a step.
		Assert.StartsWith("23h ", MenuScene.Text("Menu.CoinShop/panel_offer/offer_timebar_lbl"));
		// Without an approved purchase the billing leaves it unpaid, so the bar reads FAILED and
		// the coins stay at 10.
		MenuScene.Click("Menu.CoinShop", "CoinShopBuy_click", "buy_coins_00");
		Host.Step();
		Assert.Equal("FAILED", MenuScene.Text("Menu.CoinShop/processing_bar/processing_txt"));
		Assert.Equal(10, GameManager.game_user.coins);
		// The processing bar stays up for a while after the result, then hides.
		Host.RunSeconds(2);
		Assert.False(MenuScene.Find("Menu.CoinShop/processing_bar").gameObject.activeSelf);
		MenuScene.NoErrors();
	}

	[Fact] // Job 14: a purchase the test itself has paid gives the product's coins with the offer, and ends the ads.
	public void CoinShopPaidPurchaseGivesCoins()
	{
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		MainMenu.GoToMenu("Menu.CoinShop");
		string money_spent = null;
		var send_event = FlurryAgent.SendEventFunction;
		// The original send function is kept and called, so other events still go out while
		// money_spent is captured.
		FlurryAgent.SendEventFunction = (id, p) => { if (id == "coins_shop") money_spent = p["money_spent"]; send_event(id, p); };
		// Only the next purchase is approved, so this click is the one that is paid.
		com.weldator.marketplace.MarketPlaceGooglePlay.ApproveNextPurchase();
		MenuScene.Click("Menu.CoinShop", "CoinShopBuy_click", "buy_coins_01");
		Host.Step();
		Assert.Equal("SUCCESS", MenuScene.Text("Menu.CoinShop/processing_bar/processing_txt"));
		// The money logged is the price shown on the bought product's button.
		Assert.Equal(MenuScene.Text("Menu.CoinShop/panel_coin_offer_1/buy_coins_01/button_text"), money_spent);
		Assert.Equal(5000, GameManager.game_user.coins);
		Assert.True(GameManager.game_user.money_buy_done);
		// After a money purchase the ads notice is hidden.
		Assert.False(MenuScene.Find("Menu.CoinShop/advice_ads_lbl").gameObject.activeSelf);
		MenuScene.NoErrors();
	}

	static GameObject Settings()
	{
		World.Reset();
		MenuScene.Boot();
		// The splash's animation is ended first so the splash does not stay over the settings.
		MenuScene.Panel("Menu.SplashScreen").SendMessage("EndSplashAnim");
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		MainMenu.GoToMenu("Menu.SettingsPanel");
		return MenuScene.Panel("Menu.SettingsPanel");
	}

	[Fact] // Job 15: the language buttons switch the language; the sound and music sliders set the volumes and the user's settings.
	public void SettingsLanguageAndVolumes()
	{
		GameObject s = Settings();
		string english = LocalizationManager.GetText("PAUSE");
		s.SendMessage("SettingsLenguage_click", "settings_lang_spanish_bt");
		Assert.Equal("spanish", GameManager.game_user.user_language);
		Assert.NotEqual(english, LocalizationManager.GetText("PAUSE"));
		// Moving the sound slider by 0.25 from its 0.5 default gives 0.75.
		Input.SetAxis("settings_soundfx_scroll.x", 0.25f);
		Host.Step();
		// The sound axis is zeroed before the music slider moves, or the next step would move
		// both.
		Input.SetAxis("settings_soundfx_scroll.x", 0f);
		// −0.5 from the 0.5 default takes the music down to 0.
		Input.SetAxis("settings_soundmusic_scroll.x", -0.5f);
		Host.Step();
		Assert.Equal(0.75f, GameManager.game_user.sfxVol, 3);
		Assert.Equal(0f, GameManager.game_user.musicVol, 3);
		Assert.Equal(0.75f, AudioManager.GetAudioCategoryValue("SFX"), 3);
		Assert.Equal(0.66f, MenuScene.Find("Menu.SettingsPanel/panel_soundfx_bg/set_volume_slider").GetComponent<mUILayout>().offsetValue_x, 3);
		MenuScene.NoErrors();
	}

	[Fact] // Job 15: push toggle (notifications scheduled on pause only when on), logins answered not signed in, user profile, credits and quit.
	public void SettingsPushLoginsAndButtons()
	{
		GameObject s = Settings();
		Host.RegisterScene("Credits", () => new GameObject("credits_marker"));
		GameManager.GetManagerObject().SendMessage("OnApplicationPause", true);
		// While push notifications are on, pausing schedules four of them.
		Assert.Equal(4, com.weldator.pushnotifications.ZendaRens.Scheduled.Count);
		// Cleared so that the second pause is measured alone.
		com.weldator.pushnotifications.ZendaRens.Scheduled.Clear();
		s.SendMessage("SettingsPushNotToggle_click");
		Assert.False(GameManager.game_user.push_notif_active);
		GameManager.GetManagerObject().SendMessage("OnApplicationPause", true);
		Assert.Empty(com.weldator.pushnotifications.ZendaRens.Scheduled);
		s.SendMessage("SettingsSocialFB_click");
		s.SendMessage("SettingsSocialGC_click");
		Host.Run(3);
		Assert.False(SocialManager.GetPlatform("facebook").localUser.authenticated || SocialManager.GetPlatform("googleplay").localUser.authenticated);
		// With both logins left signed out the user's picture stays at 0.
		Assert.Equal(0, GameManager.game_user.user_image);
		s.SendMessage("SettingsUserProfile_click");
		Assert.True(MenuScene.Open("Menu.UserProfile"));
		s.SendMessage("SettingsCredits_click");
		// Steps up to five frames for the loading screen, then forces its animator to idle so the
		// load goes on.
		for (int i = 0; i < 5 && !GameManager.current_loading_screen; i++) Host.Step();
		GameManager.current_loading_screen.GetComponent<Animator>().SetState(0, "base.idle_FX", "", 0f);
		// The credits scene may need several more frames; the marker proves it was loaded.
		for (int i = 0; i < 10 && !GameObject.Find("credits_marker"); i++) Host.Step();
		Assert.NotNull(GameObject.Find("credits_marker"));
		s.SendMessage("SettingsQuit_click");
		Assert.True(Host.quitRequested);
		MenuScene.NoErrors();
	}

	[Fact] // Job 16: the user profile opens on a first run, and the settings show the user's in-game picture from it.
	public void UserProfilePanel()
	{
		World.Reset();
		MenuScene.Boot();
		MainMenu.GoToMenu("Menu.MapGalilea", true);
		GameManager.ShowUserProfile();
		Assert.True(MenuScene.Open("Menu.UserProfile"));
		MenuScene.Panel("Menu.UserProfile").GetComponent<MenuPanel>().HidePanel();
		Host.Step();
		Assert.False(MenuScene.Open("Menu.UserProfile"));
		GameManager.game_user.user_image = 2;
		MainMenu.GoToMenu("Menu.SettingsPanel");
		// The user image 2 is shown with the sprite named user_1.
		Assert.Equal("user_1", MenuScene.Find("Menu.SettingsPanel/other_buttons/panel_user_profile_bt/sockets/button_socket/button_img").GetComponent<SpriteRenderer>().sprite.name);
		MenuScene.NoErrors();
	}
}
}

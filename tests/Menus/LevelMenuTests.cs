using UnityEngine;
using Xunit;

namespace Menus {

/// <summary>
/// xUnit builds a new instance for every fact and disposes it afterwards, so each fact begins
/// without the previous one's level.
/// </summary>
public class LevelMenuTests : System.IDisposable
{
	public void Dispose() { LevelScene.End(); }

	static bool Active(string path) { return MenuScene.Find(path).gameObject.activeSelf; }
	/// <summary>
	/// The price of 100 sets the sums the continue facts expect: 150 coins leave 50, 250 leave 150,
	/// and 50 is short, which opens the coin shop.
	/// </summary>
	static GameObject OnlyJesus() { return MenuScene.InLevel(l => { l.charactersAvailable = GameManager.GameLevelData.CharactersAvailableType.OnlyJesus; l.continuePrice = 100; }); }
	// The last hero killed: the game over fade, then his dead clip ends (what opens Continue).
	static void Die(GameObject hero)
	{
		// The hero is named as his own damage origin.
		hero.GetComponent<ActionDamage>().ApplyDamage(new DamageData { damage = 500f, attackType = "zombie_bite", damageOrigin = hero.transform });
		Host.Step();
		LevelScene.Play(hero, "dead", "dead", 1f);
		Host.Step();
	}
	// The loading curtain of a reload until the level runs again (the hero idle).
	static GameObject Reloaded()
	{
		MenuScene.PassLoading();
		// Waits at most 60 steps, so a level that never loads fails the asserts that follow
		// instead of hanging the run.
		for (int i = 0; i < 60 && !LevelManager.level_loaded; i++) Host.Step();
		LevelScene.Play(LevelManager.game_player, "idle", "idle");
		return LevelManager.game_player;
	}

	[Fact] // Job 6: the level's end tallies coins, xp and points, lights the stars, saves the record, opens level up; info; continue to the map.
	public void PostGameTalliesTheLevelAndSavesTheRecord()
	{
		// With 700 points against a full-star mark of 600, the record is expected to hold three
		// stars.
		GameObject hero = MenuScene.InLevel(l => l.levelStarFull = 600);
		int coins = GameManager.game_user.user_coins;
		LevelManager.level_coins = 40; LevelManager.level_xp = 30; LevelManager.level_points = 700;
		for (int i = 0; i < 3; i++) LevelManager.EnemyKilled(hero);
		Host.Step();
		Host.RunSeconds(1f);
		Assert.True(MenuScene.Open("Menu.PostGame"));
		// The first press only moves the tally on: after it the results stay open and level up
		// shows.
		MenuScene.Click("Menu.PostGame", "PostGameContinue_click");
		Host.RunSeconds(3f);
		Assert.True(MenuScene.Open("Menu.PostGame"));
		Assert.True(MenuScene.Open("Menu.LevelUp"));
		Assert.Equal(2, GameManager.game_user.level);
		// Level up is hidden by hand so that the rest of the tally can play out.
		MainMenu.HideMenu("Menu.LevelUp");
		Host.RunSeconds(8f);
		Assert.True(Active("Menu.PostGame/panel_stars/star_2") && Active("Menu.PostGame/panel_bt_continue"));
		Assert.Equal(coins + 40, GameManager.game_user.user_coins);
		GameManager.UserData.LevelRecord rec = GameManager.game_user.GetLevelRecord(LevelScene.Level.levelID);
		Assert.Equal(3, rec.stars);
		Assert.Equal(LevelManager.level_points.ToString(), MenuScene.Text("Menu.PostGame/panel_final_score/score_num"));
		// The shown score equals level_points, yet the saved record must pass 2700, so the record
		// counts more than the level points alone.
		Assert.True(rec.points > 2700, rec.points.ToString());
		Assert.True(MainMenu.openedNextLevel);
		Assert.Contains(GameServer.Events, e => e["eventID"] == "level_ended" && e["parameters"].Contains("\"stars\":3"));
		Assert.True(MenuScene.Open("Menu.RecordStrip"));
		Assert.Equal(rec.points.ToString(), MenuScene.Text("Menu.RecordStrip/record_strip/own_record_panel/menu_records_own_pts"));
		Assert.Equal("1", MenuScene.Text("Menu.RecordStrip/record_strip/own_record_panel/menu_records_own_pos"));
		MenuScene.Click("Menu.PostGame", "PostGameInfo_click");
		Assert.True(Active("Menu.PostGame/panel_info_score") && !Active("Menu.PostGame/panel_score_coins"));
		// The second press, after the info panel, is the one that leaves for the map.
		MenuScene.Click("Menu.PostGame", "PostGameContinue_click");
		MenuScene.PassLoading();
		Assert.True(MainMenu.last_level_completed);
		Assert.Null(GameManager.current_level_data);
		Assert.True(MenuScene.Open("Menu.MapGalilea") && MenuScene.Open("Menu.JudasProfile"));
		Assert.False(GameObject.Find("LevelLayers"));
	}

	[Fact] // Job 7: pause opens settings and resumes; the time running out ends in game over, whose retry replays the level; quitting from pause goes to the map.
	public void GameOverAndPause()
	{
		// A level time of 2 seconds lets the 4-second run below end in game over.
		GameObject hero = MenuScene.InLevel(l => l.levelTime = 2f);
		LevelScene.Press("pause_bt");
		Assert.True(MenuScene.Open("Menu.GamePause") && TimeManager.pause_game);
		Assert.Equal("PAUSE", MenuScene.Find("Menu.GamePause/panel_lbl").GetComponent<LocalizeText>().text_id);
		MenuScene.Click("Menu.GamePause", "GameOverSettings_click");
		Assert.True(MenuScene.Open("Menu.SettingsPanel"));
		MenuScene.Click("Menu.GamePause", "GameOverResume_click");
		Assert.False(MainMenu.IsMenuOpen(null) || TimeManager.pause_game);
		// Set after the resume so that game over shows this score. It is checked in "N0" format in
		// the same culture, so the separator does not matter.
		LevelManager.level_points = 1234;
		Host.RunSeconds(4f);
		Assert.True(MenuScene.Open("Menu.GameOver"));
		Assert.Equal("GAME OVER", MenuScene.Find("Menu.GameOver/panel_lbl").GetComponent<LocalizeText>().text_id);
		Assert.Equal(1234.ToString("N0"), MenuScene.Text("Menu.GameOver/panel_score/score_num"));
		Assert.True(Active("Menu.GameOver/panel_objective_list/objective_0/mission_fail") && Active("Menu.GameOver/panel_bt_retry"));
		Assert.Contains(GameServer.Events, e => e["eventID"] == "level_ended" && e["parameters"].Contains("\"completed\":\"KO\""));
		MenuScene.Click("Menu.GameOver", "GameOverRetry_click");
		hero = Reloaded();
		Assert.False(MainMenu.IsMenuOpen(null) || TimeManager.pause_game);
		Assert.Equal(0, LevelManager.level_points);
		// The replay restarts the clock near the full 2 seconds, with some room for the steps
		// already run.
		Assert.InRange(LevelManager.level_time_remaining, 1.5f, 2f);
		LevelScene.Press("pause_bt");
		MenuScene.Click("Menu.GamePause", "GameOverContinue_click");
		MenuScene.PassLoading();
		Assert.True(MenuScene.Open("Menu.MapGalilea") && MenuScene.Open("Menu.JudasProfile"));
		Assert.Contains(GameServer.Events, e => e["eventID"] == "level_ended" && e["parameters"].Contains("Abandoned"));
	}

	[Fact] // Job 8: short of coins, continue opens the coin shop and holds the clock; paying resumes the hero; declining or the timeout go on to game over.
	public void ContinuePaysAndResumesOrGoesOn()
	{
		GameObject hero = OnlyJesus();
		Die(hero);
		Assert.True(MenuScene.Open("Menu.Continue") && MenuScene.Open("Menu.CoinCounter"));
		Assert.True(Active("Menu.Continue/panel_ilust_jesus") && !Active("Menu.Continue/panel_ilust_judas"));
		GameManager.game_user.user_coins = 50;
		MenuScene.Click("Menu.Continue", "ContinueYes_click");
		Host.Step();
		Assert.True(MenuScene.Open("Menu.CoinShop"));
		// Twelve seconds with the shop open still leave Continue showing, which shows that the
		// countdown is held.
		Host.RunSeconds(12f);
		Assert.True(MenuScene.Open("Menu.Continue"));
		MainMenu.HideMenu("Menu.CoinShop");
		GameManager.game_user.user_coins = 150;
		MenuScene.Click("Menu.Continue", "ContinueYes_click");
		Host.RunSeconds(1.5f);
		// 150 minus the price of 100.
		Assert.Equal(50, GameManager.game_user.user_coins);
		Assert.False(MainMenu.IsMenuOpen(null) || TimeManager.pause_game || LevelManager.IsLevelEnded());
		Assert.Equal(hero.GetComponent<ModelInfo>().GetFloat("maxHealth"), hero.GetComponent<ModelInfo>().GetFloat("health"));
		Assert.Contains(GameServer.Events, e => e["eventID"] == "buy_done" && e["parameters"].Contains("continue_lvl_1"));
		// Returns the revived hero to idle so the second death plays from a normal state.
		LevelScene.Play(hero, "idle", "idle");
		Die(hero);
		Assert.True(MenuScene.Open("Menu.Continue"));
		// No choice is made this time, so the countdown runs out and records "NO".
		Host.RunSeconds(12f);
		Assert.True(MenuScene.Open("Menu.GameOver"));
		Assert.Contains(GameServer.Events, e => e["eventID"] == "level_continue" && e["parameters"].Contains("\"continue\":\"NO\""));
	}

	[Fact] // Job 8: a second press of continue while the paid one plays charges nothing more.
	public void ContinueChargesOnce()
	{
		Die(OnlyJesus());
		GameManager.game_user.user_coins = 250;
		MenuScene.Click("Menu.Continue", "ContinueYes_click");
		Host.Step();
		// One step after the paid press, while the continue still plays.
		MenuScene.Click("Menu.Continue", "ContinueYes_click");
		Host.RunSeconds(1.5f);
		// 250 minus a single price of 100.
		Assert.Equal(150, GameManager.game_user.user_coins);
		Assert.False(MainMenu.IsMenuOpen(null) || LevelManager.IsLevelEnded());
	}

	[Fact] // Job 8: declining to continue goes straight on to game over.
	public void ContinueNoEndsTheLevel()
	{
		Die(OnlyJesus());
		MenuScene.Click("Menu.Continue", "ContinueNo_click");
		Host.RunSeconds(1f);
		Assert.True(MenuScene.Open("Menu.GameOver") && !MenuScene.Open("Menu.Continue"));
	}

	[Fact] // Job 8: short of coins in the first second, the coin shop closed lets the countdown run on to game over.
	public void ContinueCountsOnAfterTheShopCloses()
	{
		Die(OnlyJesus());
		GameManager.game_user.user_coins = 50;
		MenuScene.Click("Menu.Continue", "ContinueYes_click");
		Host.Step();
		// With the shop closed, the countdown runs again.
		MainMenu.HideMenu("Menu.CoinShop");
		Host.RunSeconds(12f);
		Assert.True(MenuScene.Open("Menu.GameOver"));
	}

	[Fact] // Job 22: the level's end dialog types its lines, skips ahead, brings in the speakers and, closed, goes on to the results.
	public void EndDialogPlaysThenShowsTheResults()
	{
		GameObject hero = MenuScene.InLevel(l => l.endLvlDialogue = new System.Collections.Generic.List<GameManager.GameLevelData.DialogueBox> {
			new GameManager.GameLevelData.DialogueBox { charName = "fb_post_title", message = "push_not_first_msg", image = new Sprite { name = "jesus" } },
			new GameManager.GameLevelData.DialogueBox { charName = "Enemy", message = "sp_msg_2", image = new Sprite { name = "zombie" }, showOnTheRight = true } },
			() => {
				GameObject box = MenuScene.Kid(GameObject.Find("GameUI").transform, "dialog_box", "dialog_box/dialog_msg:TY", "dialog_box/dialog_char_name:T", "dialog_box/dialog_imgL:SY", "dialog_box/dialog_imgR:SY").transform.parent.gameObject;
				GameDialog d = box.AddComponent<GameDialog>(); d.timeBetweenChars = 0.05f; d.timeBeforeShowDialog = 0.5f;
				// Kept inactive until the end of the level brings up the dialog.
				box.SetActive(false);
			});
		for (int i = 0; i < 3; i++) LevelManager.EnemyKilled(hero);
		Host.RunSeconds(2f);
		Transform box = CameraAdaptable.cam_t.FindChild("GameUI/dialog_box");
		Assert.True(box.gameObject.activeSelf);
		Assert.False(MenuScene.Open("Menu.PostGame"));
		Assert.Equal("Fist of Jesus", box.FindChild("dialog_char_name").GetComponent<TextMesh>().text);
		string typed = box.FindChild("dialog_msg").GetComponent<TextMesh>().text;
		// xUnit's StartsWith takes the prefix first: the localized message must begin with the
		// part typed so far.
		Assert.StartsWith(typed, LocalizationManager.GetText("push_not_first_msg"));
		Assert.NotEqual(LocalizationManager.GetText("push_not_first_msg"), typed);
		// The first click completes the typing; the second moves to the next speaker.
		box.SendMessage("NextDialog_click");
		Host.RunSeconds(0.1f);
		Assert.Equal(LocalizationManager.GetText("push_not_first_msg"), box.FindChild("dialog_msg").GetComponent<TextMesh>().text);
		box.SendMessage("NextDialog_click");
		Host.Step();
		Assert.Equal("enemy", box.FindChild("dialog_char_name").GetComponent<TextMesh>().text);
		// The left speaker is greyed while the right one speaks.
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f), box.FindChild("jesus").GetComponent<SpriteRenderer>().color);
		Assert.Equal("zombie", box.FindChild("zombie").GetComponent<SpriteRenderer>().sprite.name);
		box.SendMessage("DialogClose_click");
		Host.Run(3);
		Assert.False(box.gameObject.activeSelf || box.FindChild("jesus") || box.FindChild("zombie"));
		Assert.True(MenuScene.Open("Menu.PostGame"));
	}


	[Fact] // Job 10: a duel won 3-1 ends in the bonus prize: its gift given, two stars saved; continue goes to the map.
	public void DuelBonusPrizeGivesTheGiftAndLeaves()
	{
		GameObject z = null;
		// -2 is the duel level's id, which the record check below reads.
		MenuScene.BootLevel(null, () => z = LevelScene.DuelZombie(), -2);
		LevelScene.ArmHero();
		MenuScene.Panel("Menu.BonusEndPrize").AddComponent<Animator>();
		GameObject hero = LevelScene.Load();
		LevelScene.Play(hero, "duel_idle", "duel_idle"); LevelScene.Play(z, "duel_idle", "duel_idle");
		LevelScene.UntilDuelOpens();
		Host.RunSeconds(0.6f);
		for (int r = 0; r < 3; r++) { LevelScene.UntilDuelOpens(); LevelScene.Press("attack_bt"); }
		int coins = GameManager.game_user.user_coins;
		Host.RunSeconds(4f);
		Assert.True(MenuScene.Open("Menu.BonusEndPrize") && MenuScene.Open("Menu.DimLayerBonus"));
		Assert.Equal(coins + 250, GameManager.game_user.user_coins);
		Assert.Equal(LocalizationManager.GetText("title_bonus"), MenuScene.Text("Menu.BonusEndPrize/panel_lbl"));
		Assert.Equal("Coins", MenuScene.Text("Menu.BonusEndPrize/panel_bonusprice/bonus_price_lbl"));
		Assert.Equal(2, GameManager.game_user.GetLevelRecord(-2).stars);
		// OnShow is called by hand so that the stars light.
		MenuScene.Click("Menu.BonusEndPrize", "OnShow");
		// The stars are counted from zero, so star_1 lit and star_2 dark means two stars.
		Assert.True(Active("Menu.BonusEndPrize/panel_stars/star_1") && !Active("Menu.BonusEndPrize/panel_stars/star_2"));
		MenuScene.Click("Menu.BonusEndPrize", "BonusPrizeContinue_click");
		MenuScene.PassLoading();
		Assert.True(MenuScene.Open("Menu.MapGalilea") && MenuScene.Open("Menu.JudasProfile") && !MenuScene.Open("Menu.BonusEndPrize"));
		Assert.Null(GameManager.current_level_data);
	}

	// The level's objectives met with these points, and the post-game tally played to its end.
	static void Win(GameObject hero, int points)
	{
		LevelManager.level_points = points;
		for (int i = 0; i < 3; i++) LevelManager.EnemyKilled(hero);
		// Twelve seconds cover the whole post-game tally.
		Host.RunSeconds(12f);
	}

	[Fact] // Job 6: the special event's level won while the event is open saves its record, which the event's ranking reads.
	public void PostGameSavesTheSpecialEventRecord()
	{
		MenuScene.BootLevel(null, () => {
			foreach (string n in new[] { "Background", "Deco", "Projectiles", "Spawners" }) new GameObject(n);
			foreach (string h in new[] { "Jesus", "Judas" }) { GameObject p = (GameObject)Object.Instantiate(Resources.Load("Players/" + h + "Player")); p.name = h; p.transform.parent = GameObject.Find("LevelLayers/Heros").transform; }
			new GameObject("SpecialEvent").AddComponent<SpecialLvlLoader>(); }, 10000);
		var ev = System.Text.Json.Nodes.JsonNode.Parse(ConfigManager.ReadConfigFile("specialEvent/special_data.json")).AsObject();
		// A start one hour back opens the event. The invariant culture keeps the "MM/dd/yyyy
		// HH:mm" text the same on every machine.
		ev["dateTimeStart_str"] = System.DateTime.Now.AddHours(-1).ToString("MM/dd/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
		ConfigManager.SaveEncryptedConfig(Application.persistentDataPath + "/Configs/specialEvent/special_data.json", ev.ToJsonString());
		// Reloads the event data so that it reads the file just saved.
		GameManager.game_spLvlInfo.LoadSpecialLevelData();
		Win(LevelScene.Load(), 6000);
		Assert.True(GameManager.game_user.GetLevelRecord(10000).points >= 6000);
	}

	[Fact] // Job 6: retry replays the level with the hero it began with; a poorer second run keeps the best record.
	public void PostGameRetryReplaysAndKeepsTheBestRecord()
	{
		GameObject hero = MenuScene.InLevel();
		Win(hero, 700);
		int best = GameManager.game_user.GetLevelRecord(LevelScene.Level.levelID).points;
		// Changed after the win, so the retry has to bring back the hero the level began with.
		GameManager.game_user.char_selected = 1;
		MenuScene.Click("Menu.PostGame", "PostGameRetry_click");
		hero = Reloaded();
		Assert.Equal(0, GameManager.game_user.char_selected);
		Assert.Equal("Jesus", hero.name);
		Assert.False(MenuScene.Open("Menu.PostGame") || MenuScene.Open("Menu.RecordStrip"));
		// A zero-point run must not replace the better record, and it must not add a second record
		// for the level.
		Win(hero, 0);
		Assert.True(LevelManager.level_points < best);
		Assert.Equal(best, GameManager.game_user.GetLevelRecord(LevelScene.Level.levelID).points);
		Assert.Single(GameManager.game_user.levelRecords, r => r.level_id == LevelScene.Level.levelID);
	}
}
}

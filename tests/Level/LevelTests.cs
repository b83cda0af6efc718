using UnityEngine;
using Xunit;

public class LevelTests : System.IDisposable
{
	public void Dispose() { LevelScene.End(); }

	static GameObject Zombie(Vector3 at)
	{
		GameObject z = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Zombies/zombie" });
		z.transform.position = at;
		LevelScene.Play(z, "move", "move");
		return z;
	}
	static float Health(GameObject go) { return go.GetComponent<ModelInfo>().GetFloat("health"); }
	static void Hit(GameObject hero, string attack)
	{
		hero.GetComponent<SetupCharacter>().GetSkeletal().SendMessage("attackEvent", new AnimationEvent { stringParameter = attack });
		Host.Run(2);
	}

	[Fact] // 1. Load, start and reset a level
	public void LoadLevelStartsTheLevelAndResetLevelClearsItsCounters()
	{
		GameObject hero = LevelScene.Start();
		Assert.True(LevelManager.level_loaded && !TimeManager.pause_game);
		Assert.Equal("Jesus", hero.name);
		Assert.Equal("Heros", hero.transform.parent.name);
		Assert.False(GameObject.Find("Judas"));
		Assert.InRange(LevelManager.level_time_remaining, 59f, 60f);
		LevelManager.level_points += 50;
		LevelManager.EnemyKilled(hero);
		LevelManager.ResetLevel();
		Assert.Equal(0, LevelManager.level_points);
		Assert.Equal(0, GameManager.current_level_data.levelWinConditions[0].winCount);
	}

	[Fact] // 2. Move the hero: joystick_move -> StateControlInput -> ActionMove
	public void TheJoystickMovesTheHeroAndTurnsHim()
	{
		GameObject hero = LevelScene.Start();
		float x = hero.transform.position.x;
		Input.SetAxis("joystick_move.x", 1f);
		Host.RunSeconds(0.5f);
		Assert.InRange(hero.transform.position.x - x, 0.8f, 1.1f);
		Input.SetAxis("joystick_move.x", -1f);
		Host.Run(5);
		Assert.True(hero.GetComponent<SetupCharacter>().GetSkeletal().isMirror);
	}

	[Fact] // 3. Melee: attack_bt -> StateAttack; attackEvent -> ActionAttack -> sensor -> DamageBox -> ActionDamage
	public void AnAttackChainHitsTheZombieInFront()
	{
		GameObject hero = LevelScene.Start();
		GameObject z = Zombie(hero.transform.position + new Vector3(0.6f, 0, 0));
		LevelScene.Press("attack_bt");
		Assert.True(LevelScene.Anim(hero).GetBool("normal_attack"));
		LevelScene.Play(hero, "attack_01", "attack");
		Assert.Equal(0, hero.GetComponent<ModelInfo>().GetInt("attack_open"));
		Hit(hero, "normal_attack_01");
		Assert.Equal(20f, Health(z));
		Assert.True(LevelScene.Anim(z).GetBool("hit"));
		Assert.True(hero.GetComponent<ModelInfo>().GetFlag("last_attack_hit"));
		Input.SetButton("attack_bt", true); Host.Step(); Input.SetButton("attack_bt", false);
		LevelScene.Play(hero, "attack_02", "move");
		Assert.True(LevelScene.Anim(hero).GetBool("normal_attack"));
	}

	[Fact] // 7. Damage, death and character switch
	public void AHeroKilledWithBothCharactersSwitchesToJudas()
	{
		GameObject jesus = LevelScene.Start();
		DamageData dd = new DamageData { damage = 150f, attackType = "zombie_bite", damageOrigin = jesus.transform };
		Assert.True(jesus.GetComponent<ActionDamage>().ApplyDamage(dd));
		Assert.True(LevelManager.isDoingSwitchChar && TimeManager.pause_game);
		Assert.True(LevelScene.Anim(jesus).GetBool("go_switch_death"));
		LevelScene.Play(jesus, "switch_death", "switch_death", 1f);
		GameObject judas = LevelManager.game_player;
		Assert.Equal("Judas", judas.name);
		Assert.True(judas.activeSelf);
		LevelScene.Play(judas, "switch_in", "switch_in");
		LevelScene.Play(judas, "idle", "idle");
		Assert.False(LevelManager.isDoingSwitchChar || TimeManager.pause_game);
		Assert.False(LevelManager.canSwitchChar);
		CameraAdaptable.cam_t.FindChild("GameUI").GetComponent<GameUI>().SwitchCharacter_click();
		Assert.False(LevelManager.isDoingSwitchChar);
	}

	[Fact] // 13. Pause and resume
	public void PauseButtonPausesTheGameAndOpensThePauseMenu()
	{
		GameObject hero = LevelScene.Start();
		LevelScene.Press("pause_bt");
		Assert.True(TimeManager.pause_game);
		Assert.True(MainMenu.IsMenuOpen("Menu.GamePause"));
		Assert.Equal(0f, LevelScene.Anim(hero).speed);
		float t = LevelManager.level_time_remaining;
		Host.RunSeconds(1f);
		Assert.Equal(t, LevelManager.level_time_remaining);
		LevelManager.UnpauseGamePlay();
		Host.RunSeconds(1f);
		Assert.Equal(1f, LevelScene.Anim(hero).speed);
		Assert.InRange(t - LevelManager.level_time_remaining, 0.9f, 1.1f);
	}

	[Fact] // 12. Level end: objectives done -> banner -> results
	public void CompletingTheObjectivesEndsTheLevelWithTheResults()
	{
		GameObject hero = LevelScene.Start();
		for (int i = 0; i < 3; i++) LevelManager.EnemyKilled(hero);
		Host.Step();
		Assert.True(LevelManager.IsLevelEnded() && LevelManager.IsLevelCompleted());
		Assert.True(CameraAdaptable.cam_t.FindChild("GameUI/msg_end_lvl").gameObject.activeSelf);
		Host.RunSeconds(1f);
		Assert.True(MainMenu.IsMenuOpen("Menu.PostGame"));
		Assert.True(TimeManager.pause_game);
	}

	[Fact] // 12. Level end when the last hero dies: game over fade, continue, resume
	public void ALastHeroDeathOffersToContinueAndResumeLevelRestoresHim()
	{
		GameObject hero = LevelScene.Start(l => l.charactersAvailable = GameManager.GameLevelData.CharactersAvailableType.OnlyJesus);
		Assert.False(LevelManager.canSwitchChar);
		hero.GetComponent<ActionDamage>().ApplyDamage(new DamageData { damage = 500f, attackType = "zombie_bite", damageOrigin = hero.transform });
		Host.Step();
		Assert.True(LevelManager.IsPlayerDead());
		Assert.True(CameraAdaptable.cam_t.FindChild("GameUI/game_over_background").gameObject.activeSelf);
		LevelScene.Play(hero, "dead", "dead", 1f);
		Host.Step();
		Assert.True(MainMenu.IsMenuOpen("Menu.Continue"));
		LevelManager.ResumeLevel();
		Assert.Equal(hero.GetComponent<ModelInfo>().GetFloat("maxHealth"), Health(hero));
		Assert.False(LevelManager.IsLevelEnded() || TimeManager.pause_game);
	}

	[Fact] // 15. Camera follow, bounds, zoom and rumble
	public void TheCameraFollowsTheHeroInsideTheSecureZoneAndZooms()
	{
		GameObject hero = LevelScene.Start(l => l.secureZone = new Rect(0, 0, 10f, 3.6f));
		hero.transform.position = new Vector3(1f, 0, 0);
		Host.Step();
		Assert.Equal(1f, CameraAdaptable.cam_t.position.x, 3);
		hero.transform.position = new Vector3(20f, 0, 0);
		Host.Step();
		Assert.Equal(5f - CameraAdaptable.cam_size.x / 2, CameraAdaptable.cam_t.position.x, 3);
		CameraAdaptable.RumbleCamera(new FollowTarget.RumbleData("0.5,2,0.1,0.1,5"));
		Host.Run(5);
		Assert.NotEqual(0f, CameraAdaptable.cam_t.rotation.eulerAngles.z);
		Transform focus = CameraAdaptable.cam_t.FindChild("GameUI/fatality_backdrop/fatality_focus");
		focus.parent.gameObject.SetActive(true);
		focus.parent = null; focus.position = new Vector3(6f, 0.5f, 0);
		float x = CameraAdaptable.cam_t.position.x;
		CameraAdaptable.DoZoom(2f);
		Host.RunSeconds(0.5f);
		Assert.InRange(CameraAdaptable.cam_t.position.x - x, 0.4f, 0.6f);
		Assert.Equal(2f, CameraAdaptable.cam_zoom);
		Assert.Equal(0.5f, CameraAdaptable.cam_t.localScale.x, 3);
	}

	[Fact] // 16. HUD: timer, points, health bar, combo counter, flash
	public void TheHudShowsTimePointsHealthAndCombo()
	{
		GameObject hero = LevelScene.Start();
		Transform ui = CameraAdaptable.cam_t.FindChild("GameUI");
		LevelManager.level_points += 70;
		hero.GetComponent<ActionDamage>().ApplyModelHealth(25f);
		for (int i = 0; i < 3; i++) LevelManager.EnemyKilled(new GameObject("z"));
		Host.Step();
		Assert.Equal(59, ui.FindChild("time_pnl/time_counter").GetComponent<mUICounter>().number_display);
		Assert.Equal(70, ui.FindChild("pts_pnl/pts_counter").GetComponent<mUICounter>().number_display);
		Assert.Equal(0.75f, ui.FindChild("health_bar/sprites/b_health_sprite").localScale.x, 3);
		Assert.True(ui.FindChild("combochain_counter").gameObject.activeSelf);
		Assert.Equal(3, ui.FindChild("combochain_counter/combochain_num").GetComponent<mUICounter>().number_display);
		GameUI.ShowFlash(0.2f);
		Host.Step();
		Assert.True(ui.FindChild("flash_screen").gameObject.activeSelf);
		Host.RunSeconds(0.3f);
		Assert.False(ui.FindChild("flash_screen").gameObject.activeSelf);
	}

	[Fact] // 20. Game clock and timers, frozen while paused
	public void GameTimersStopWhilePausedAndRealTimersDoNot()
	{
		LevelScene.Start();
		TimeManager.Timer game = new TimeManager.Timer(false, 1f), real = new TimeManager.Timer(true, 1f);
		LevelManager.PauseGamePlay();
		Host.RunSeconds(1.5f);
		Assert.False(game.HasElapsed());
		Assert.True(real.HasElapsed());
		LevelManager.UnpauseGamePlay();
		Host.RunSeconds(0.5f);
		Assert.InRange(game.Remaining(), 0.45f, 0.55f);
		game.Pause(); Host.RunSeconds(1f); game.Resume();
		Assert.InRange(game.Remaining(), 0.45f, 0.55f);
	}
}

using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class LevelTests : System.IDisposable
{
	/// <summary>
	/// Runs after every test, so the exception check in End applies to each one.
	/// </summary>
	public void Dispose() { LevelScene.End(); }

	static GameObject Zombie(Vector3 at)
	{
		// Taken from the pool, as the spawner does, and put in move so it acts without waiting for
		// a transition.
		GameObject z = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Zombies/zombie" });
		z.transform.position = at;
		LevelScene.Play(z, "move", "move");
		return z;
	}
	static float Health(GameObject go) { return go.GetComponent<ModelInfo>().GetFloat("health"); }
	static void Hit(GameObject hero, string attack)
	{
		// Sends the attack clip's event straight to the rig. The two frames let the sensor and the
		// damage resolve.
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
		// The level clock has already started counting down while the load runs.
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
		// 2 units/s × 0.5 s = 1 unit. The range allows for frame stepping.
		Assert.InRange(hero.transform.position.x - x, 0.8f, 1.1f);
		Input.SetAxis("joystick_move.x", -1f);
		Host.Run(5);
		Assert.True(hero.GetComponent<SetupCharacter>().GetSkeletal().isMirror);
	}

	[Fact] // 3. Melee: attack_bt -> StateAttack; attackEvent -> ActionAttack -> sensor -> DamageBox -> ActionDamage
	public void AnAttackChainHitsTheZombieInFront()
	{
		GameObject hero = LevelScene.Start();
		// 0.6 in front, inside the 0.8 box at attack_socket's 0.4 offset.
		GameObject z = Zombie(hero.transform.position + new Vector3(0.6f, 0, 0));
		LevelScene.Press("attack_bt");
		Assert.True(LevelScene.Anim(hero).GetBool("normal_attack"));
		LevelScene.Play(hero, "attack_01", "attack");
		LevelScene.Anim(hero).ResetTrigger("normal_attack");	// taken by the transition into attack_01
		Assert.Equal(0, hero.GetComponent<ModelInfo>().GetInt("attack_open"));
		Hit(hero, "normal_attack_01");
		// 30 health − 10 from normal_attack_01 = 20.
		Assert.Equal(20f, Health(z));
		Assert.True(LevelScene.Anim(z).GetBool("hit"));
		Assert.True(hero.GetComponent<ModelInfo>().GetFlag("last_attack_hit"));
		// Pressed and released during attack_01. The frame of the release is run by the Play
		// below.
		Input.SetButton("attack_bt", true); Host.Step(); Input.SetButton("attack_bt", false);
		// Tagged move, which CanStartAttack accepts. The press made during attack_01 is expected
		// to set normal_attack again here.
		LevelScene.Play(hero, "attack_02", "move");
		Assert.True(LevelScene.Anim(hero).GetBool("normal_attack"));
	}

	[Fact] // 7. Damage, death and character switch
	public void AHeroKilledWithBothCharactersSwitchesToJudas()
	{
		GameObject jesus = LevelScene.Start();
		// 150 exceeds the hero's 100 health. The damage comes from the hero himself, so no
		// attacker is involved.
		DamageData dd = new DamageData { damage = 150f, attackType = "zombie_bite", damageOrigin = jesus.transform };
		Assert.True(jesus.GetComponent<ActionDamage>().ApplyDamage(dd));
		Assert.True(LevelManager.isDoingSwitchChar && TimeManager.pause_game);
		Assert.True(LevelScene.Anim(jesus).GetBool("go_switch_death"));
		// Ending the switch_death clip is what brings Judas in.
		LevelScene.Play(jesus, "switch_death", "switch_death", 1f);
		GameObject judas = LevelManager.game_player;
		Assert.Equal("Judas", judas.name);
		Assert.True(judas.activeSelf);
		LevelScene.Play(judas, "switch_in", "switch_in");
		LevelScene.Play(judas, "idle", "idle");
		Assert.False(LevelManager.isDoingSwitchChar || TimeManager.pause_game);
		// Both characters have now been used, so the switch button must do nothing.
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
		// The animators are frozen, as well as the clock.
		Assert.Equal(0f, LevelScene.Anim(hero).speed);
		float t = LevelManager.level_time_remaining;
		Host.RunSeconds(1f);
		// The level time is compared exactly, because a paused clock must not move at all.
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
		// With only Jesus there is nothing to switch to, so this death ends the level.
		GameObject hero = LevelScene.Start(l => l.charactersAvailable = GameManager.GameLevelData.CharactersAvailableType.OnlyJesus);
		Assert.False(LevelManager.canSwitchChar);
		hero.GetComponent<ActionDamage>().ApplyDamage(new DamageData { damage = 500f, attackType = "zombie_bite", damageOrigin = hero.transform });
		Host.Step();
		Assert.True(LevelManager.IsPlayerDead());
		Assert.True(CameraAdaptable.cam_t.FindChild("GameUI/game_over_background").gameObject.activeSelf);
		// The end of the death clip is what opens Menu.Continue.
		LevelScene.Play(hero, "dead", "dead", 1f);
		Host.Step();
		Assert.True(MainMenu.IsMenuOpen("Menu.Continue"));
		LevelManager.ResumeLevel();
		// Resuming puts the hero back at full health.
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
		// The focus is taken out of the camera hierarchy so it stays at world x 6 while the camera
		// zooms toward it.
		focus.parent = null; focus.position = new Vector3(6f, 0.5f, 0);
		float x = CameraAdaptable.cam_t.position.x;
		CameraAdaptable.DoZoom(2f);
		Host.RunSeconds(0.5f);
		// The camera moves about 0.5 in 0.5 s toward the focus.
		Assert.InRange(CameraAdaptable.cam_t.position.x - x, 0.4f, 0.6f);
		Assert.Equal(2f, CameraAdaptable.cam_zoom);
		// A zoom of 2 shrinks the camera scale to 1 / 2 = 0.5.
		Assert.Equal(0.5f, CameraAdaptable.cam_t.localScale.x, 3);
	}

	[Fact] // 16. HUD: timer, points, health bar, combo counter, flash
	public void TheHudShowsTimePointsHealthAndCombo()
	{
		GameObject hero = LevelScene.Start();
		Transform ui = CameraAdaptable.cam_t.FindChild("GameUI");
		LevelManager.level_points += 70;
		// 100 − 25 = 75 health, shown as a bar scale of 75 / 100 = 0.75.
		hero.GetComponent<ActionDamage>().ApplyModelHealth(25f);
		// Plain objects are enough to count kills. Three kills in a row give a combo of 3.
		for (int i = 0; i < 3; i++) LevelManager.EnemyKilled(new GameObject("z"));
		Host.Step();
		Assert.Equal(59, ui.FindChild("time_pnl/time_counter").GetComponent<mUICounter>().number_display);
		Assert.Equal(70, ui.FindChild("pts_pnl/pts_counter").GetComponent<mUICounter>().number_display);
		Assert.Equal(0.75f, ui.FindChild("health_bar/sprites/b_health_sprite").localScale.x, 3);
		Assert.True(ui.FindChild("combochain_counter").gameObject.activeSelf);
		Assert.Equal(3, ui.FindChild("combochain_counter/combochain_num").GetComponent<mUICounter>().number_display);
		// A 0.2 s flash is on after one frame and off again by 0.3 s.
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
		// The first timer runs on the game clock and the second on the real clock, both over 1 s.
		TimeManager.Timer game = new TimeManager.Timer(false, 1f), real = new TimeManager.Timer(true, 1f);
		LevelManager.PauseGamePlay();
		Host.RunSeconds(1.5f);
		// 1.5 s paused have not moved the game timer.
		Assert.False(game.HasElapsed());
		Assert.True(real.HasElapsed());
		LevelManager.UnpauseGamePlay();
		Host.RunSeconds(0.5f);
		// 1 s − 0.5 s unpaused = about 0.5 s left.
		Assert.InRange(game.Remaining(), 0.45f, 0.55f);
		game.Pause(); Host.RunSeconds(1f); game.Resume();
		// A timer paused on its own keeps its remaining time while the game runs.
		Assert.InRange(game.Remaining(), 0.45f, 0.55f);
	}

	[Fact] // 4. Weapons: boost weapon, equip_bt, launch_bt, throwEvent -> HeroWeapon.ThrowWeapon -> Projectile
	public void TheBoostWeaponIsEquippedThrownAndHitsTheZombie()
	{
		World.Reset();
		// A wide collision zone leaves room for the projectile's flight.
		LevelScene.Boot(l => { l.collisionZone = new Rect(0, 0, 40f, 4f);
			l.weaponOffers = new[] { new GameManager.GameLevelData.WeaponOffer { waeponPath = "Weapons/stone", weaponThumb = new Sprite() } }; });
		// A single use, so the weapon leaves the hand once it is thrown.
		Host.RegisterPrefab("Weapons/stone", () => { GameObject w = LevelScene.Weapon("stone", WeaponType.Throw, 10f); w.GetComponent<HeroWeapon>().weaponUses = 1; return w; });
		// Set after Boot, which resets it to -1. It picks weaponOffers[0] as the boost weapon.
		MainMenu.boostWeapon = 0;
		GameObject hero = LevelScene.Load();
		ModelInfo mi = hero.GetComponent<ModelInfo>();
		// The boost weapon waits in the inventory until equip_bt is pressed.
		GameObject stone = mi.GetGameObject("weapon_inventory");
		Assert.True(CameraAdaptable.cam_t.FindChild("GameUI/equip_bt").gameObject.activeSelf);
		Input.SetButton("equip_bt", true); Host.Step(); Input.SetButton("equip_bt", false); Host.Step();
		Assert.Same(stone, mi.GetGameObject("weapon"));
		Assert.Equal("weapon", stone.transform.parent.name);
		Assert.Equal((float)WeaponType.Throw, LevelScene.Anim(hero).GetFloat("weapon_type"));
		Assert.Equal(1, LevelManager.weapon_count);
		LevelScene.Press("launch_bt");
		Assert.True(LevelScene.Anim(hero).GetBool("throw_attack"));
		GameObject z = Zombie(hero.transform.position + new Vector3(1.5f, 0, 0));
		hero.GetComponent<SetupCharacter>().GetSkeletal().SendMessage("throwEvent", new AnimationEvent());
		Host.Step();
		// The projectile that flies is a different object from the stone that was held. The held
		// stone goes inactive.
		Projectile proj = System.Array.Find((Projectile[])Object.FindObjectsOfType(typeof(Projectile)), p => p.gameObject != stone && p.gameObject.activeSelf);
		Assert.Null(mi.GetGameObject("weapon"));
		Assert.False(stone.activeSelf);
		Host.RunSeconds(0.4f);
		// 30 − 10 = 20.
		Assert.Equal(20f, Health(z));
		Assert.True(proj.GetComponentInChildren<Animator>().GetBool("impact"));
		proj.SendMessage("destroyEvent", new AnimationEvent());
		Host.Step();
		Assert.False(proj.gameObject.activeSelf);
		string cfg = System.IO.Path.Combine(Application.persistentDataPath, "stone_99");
		// A config file given after "|" in the spawn path overrides prefab fields, here the
		// damage, set to 99.
		System.IO.File.WriteAllText(cfg + ".json", "{\"HeroWeapon\":{\"attackInfo\":{\"damageAmmount\":99}}}");
		HeroWeapon big = PoolManager.GetPoolFX(new SpawnInfo("Weapons/stone|" + cfg, null)).GetComponent<HeroWeapon>();
		Assert.Equal(99f, big.attackInfo.damageAmmount);
		big.GetComponent<Projectile>().Throw(hero, hero.transform.position, Vector2.right);
		big.SendMessage("destroyEvent", new AnimationEvent());
		Host.Step();
		Assert.False(big.gameObject.activeSelf);
		// Once recycled, the pooled weapon is back to the prefab's damage of 10.
		Assert.Equal(10f, big.attackInfo.damageAmmount);
	}

	[Fact] // 5. Special attacks: UIChargeButton charges, special_*_bt starts it, SkelSpecialProj spawns its blasts
	public void TheChargedSpecialButtonStartsTheExplosionRing()
	{
		World.Reset();
		LevelScene.Boot(l => { l.collisionZone = new Rect(0, 0, 40f, 4f);
			// Using one special attack completes objective 0.
			l.levelWinConditions[0] = new GameManager.GameLevelData.LevelWinCondition { winCondition = GameManager.GameLevelData.WinConditionType.UseSpecialAttack, winValue = 1 }; });
		Host.RegisterPrefab("FX/special_explosion", () => { GameObject b = new GameObject("blast"); b.AddComponent<Animator>(); return b; });
		GameManager.game_user.user_perks["perk_specialexplosion_jesus"] = 0;
		GameObject hero = LevelScene.Load();
		ModelInfo mi = hero.GetComponent<ModelInfo>();
		// A ring of 4 blasts placed 1 unit out. The test expects 4 blasts, the first at hero x +
		// 1.
		mi.SetFloat("special_explosion_ring_0", 4f); mi.SetFloat("special_explosion_dist_0", 1f);
		mUIButton bt = CameraAdaptable.cam_t.FindChild("GameUI/special_explosion_bt").GetComponent<mUIButton>();
		// The explosion button is named special_breads_bt, so that is the button the presses below
		// use.
		Assert.Equal("special_breads_bt", bt.but_name);
		LevelScene.Press("special_breads_bt");
		// An uncharged button starts nothing.
		Assert.False(LevelScene.Anim(hero).GetBool("special_attack"));
		Host.RunSeconds(0.5f);
		// About half charged after 0.5 s, and full after 1.1 s.
		Assert.InRange(mi.GetFloat("special_explosion_charge"), 0.4f, 0.6f);
		Assert.False(bt.IsActive());
		Host.RunSeconds(0.6f);
		Assert.Equal(1f, mi.GetFloat("special_explosion_charge"));
		Assert.True(bt.IsActive());
		LevelScene.Press("special_breads_bt");
		Assert.True(LevelScene.Anim(hero).GetBool("special_attack"));
		Assert.Equal(2f, LevelScene.Anim(hero).GetFloat("attack_idx"));
		// Starting the attack spends the charge.
		Assert.True(mi.GetFloat("special_explosion_charge") < 0.1f);
		Assert.True(LevelManager.IsObjectiveCompleted(0));
		hero.GetComponent<SetupCharacter>().GetSkeletal().SendMessage("SkelSpecialProj", new AnimationEvent { stringParameter = "FX/special_explosion", intParameter = 0 });
		Host.Step();
		Animator[] blasts = System.Array.FindAll((Animator[])Object.FindObjectsOfType(typeof(Animator)), a => a.name == "FX/special_explosion" && a.gameObject.activeSelf);
		Assert.Equal(4, blasts.Length);
		Assert.Equal(hero.transform.position.x + 1f, blasts[0].transform.position.x, 3);
	}

	[Fact] // 6. Fatality: a stunned zombie in range, attack_bt -> StateHit.TryFatality -> GoFatalityGo
	public void AttackingAStunnedZombieInRangeDoesTheFatality()
	{
		World.Reset();
		LevelScene.Boot();
		// The prefab carries a fatality gauge, which the hit state places under gauge_socket.
		Host.RegisterPrefab("Zombies/zombie", () => { GameObject zp = LevelScene.Zombie(); zp.GetComponent<StateHit>().fatality_ui = LevelScene.Go(null, "fatality_gauge", typeof(Animator)); return zp; });
		GameManager.game_user.user_perks["perk_divine01"] = 0;
		GameObject hero = LevelScene.Load();
		GameObject z = Zombie(hero.transform.position + new Vector3(0.6f, 0, 0));
		// stun_type 1 makes the hit a stun, which leaves the zombie open to a fatality.
		LevelScene.Anim(z).SetFloat("stun_type", 1f);
		LevelScene.Play(z, "hit", "hit");
		Assert.NotNull(z.GetComponentInChildren<SkeletalSprite>().GetSocketBone("gauge_socket").socket_t.FindChild("fatality_gauge"));
		// A few frames let the fatality sensor pick this zombie as the target.
		Host.Run(10);
		Assert.Same(z.GetComponent<StateHit>(), StateHit.fatality_target);
		LevelScene.Press("attack_bt");
		Assert.True(TimeManager.pause_game && LevelManager.IsDoingFatality());
		Assert.Equal(1f, LevelScene.Anim(hero).GetFloat("fatality_kill"));
		Assert.Equal(-1f, LevelScene.Anim(z).GetFloat("deadType"));
		Assert.Equal(1, LevelManager.fatality_count);
		// The zombie is pulled to 0.7 in front of the hero for the kill.
		Assert.Equal(hero.transform.position.x + 0.7f, z.transform.position.x, 3);
		Assert.True(CameraAdaptable.cam_t.FindChild("GameUI/fatality_backdrop").gameObject.activeSelf);
		LevelScene.Play(hero, "fatality", "fatality");
		LevelScene.Play(hero, "idle", "idle");
		Host.Step();
		Assert.False(TimeManager.pause_game || LevelManager.IsDoingFatality());
		Assert.Equal(0f, Health(z));
		Assert.False(CameraAdaptable.cam_t.FindChild("GameUI/fatality_backdrop").gameObject.activeSelf);
	}

	// A zombie killed: its death clip ends, it blinks and goes back to the pool.
	static void Kill(GameObject z, GameObject hero)
	{
		// 100 damage is well over the zombie's 30 health.
		z.GetComponent<ActionDamage>().ApplyDamage(new DamageData { damage = 100f, attackType = "normal_attack_01", damageOrigin = hero.transform, damageModel = hero.GetComponent<ModelInfo>() });
		Assert.True(LevelScene.Anim(z).GetBool("die"));
		LevelScene.Play(z, "dead", "dead", 1f);
		// Each 1.1 s wait covers a 1 s dead_time or respawn_time.
		Host.RunSeconds(1.1f);
		Assert.True(LevelScene.Anim(z).GetBool("go_blink"));
		LevelScene.Play(z, "blink", "blink");
		Host.RunSeconds(1.1f);
	}

	[Fact] // 8. Spawning, enemy AI and recycling: Spawner -> PoolManager -> StateIAMove; StateDead -> StateBlink -> pool
	public void TheSpawnerSendsZombiesThatSurroundTheHeroDieAndAreRecycled()
	{
		GameObject hero = LevelScene.Start(l => l.levelWinConditions[0] = new GameManager.GameLevelData.LevelWinCondition { winCondition = GameManager.GameLevelData.WinConditionType.NoMoreEnemies, winTag = "zombies" },
			() => { Spawner sp = LevelScene.Add<Spawner>(null, "Spawners/zombies");
				// Two spawns in sequence, one at each point, after 0.5 s. None exist at 0.4 s and
				// both exist at 0.6 s.
				sp.spawnList.Add(new Spawner.Spawn { spawnPath = "Zombies/zombie" }); sp.spawnCount = 2; sp.spawnType = Spawner.SpawnType.Sequential;
				sp.spawnPoints.Add(new Vector3(3f, 0, 0)); sp.spawnPoints.Add(new Vector3(-3f, 0, 0));
				sp.spawnConditions = new[] { new Spawner.SpawnCondition { condType = Spawner.SpawnConditionType.Time, condValue = 0.5f } }; });
		Host.RunSeconds(0.4f);
		Assert.Equal(0, LayerManager.GetChildCount("Zombies"));
		Host.RunSeconds(0.2f);
		Assert.Equal(2, LayerManager.GetChildCount("Zombies"));
		// Children are indexed in spawn order, so index 0 came from the +3 point.
		GameObject right = LayerManager.GetChildByIdx(0, "Zombies").gameObject, left = LayerManager.GetChildByIdx(1, "Zombies").gameObject;
		Assert.True(right.transform.position.x > 2.5f && left.transform.position.x < -2.5f);
		Host.RunSeconds(3f);
		// Each zombie stops 0.5–0.7 from the hero and attacks.
		Assert.InRange(right.transform.position.x - hero.transform.position.x, 0.5f, 0.7f);
		Assert.InRange(hero.transform.position.x - left.transform.position.x, 0.5f, 0.7f);
		Assert.True(LevelScene.Anim(right).GetBool("do_attack"));
		Kill(right, hero);
		Assert.False(right.activeSelf);
		// killPoints of the one zombie killed so far.
		Assert.Equal(100, LevelManager.level_points);
		Assert.False(LevelManager.IsObjectiveCompleted(0));
		Kill(left, hero);
		Assert.True(LevelManager.IsObjectiveCompleted(0));
		GameObject again = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Zombies/zombie" });
		Assert.True(again == right || again == left);
		// A recycled zombie comes back at its full 30 health.
		Assert.Equal(30f, Health(again));
	}

	[Fact] // 8. Enemy AI: StateIAIdle attacks the hero in reach, StateIADash dashes through the hero and hands over to StateIAMove; StateCenturion throws its knife fans
	public void AnIdleZombieDashesAndTheCenturionThrowsItsKnifeFans()
	{
		World.Reset();
		LevelScene.Boot(l => l.collisionZone = new Rect(0, 0, 40f, 10f));
		Host.RegisterPrefab("Zombies/lazarus", () => {
			GameObject zp = LevelScene.Zombie(); zp.GetComponent<StateIAMove>().forceBeginAtStart = false;
			LevelScene.State<StateIAIdle>(zp, "idle");
			StateIADash d = LevelScene.State<StateIADash>(zp, "ai_dash", "attack");
			// The dash runs between limits at x = -3 and x = +3.
			d.dashLimitLeft = new Vector2(-3f, 0f); d.dashLimitRight = new Vector2(3f, 0f); d.dashLimitLeftSize = d.dashLimitRightSize = 2f;
			AttackParameters dash = LevelScene.Attack("lazarus_dash", 15f); dash.attackDuration = 5f;
			zp.GetComponent<ActionAttack>().attackList.Add(dash);
			return zp; });
		Host.RegisterPrefab("Weapons/knife", () => LevelScene.Weapon("knife", WeaponType.Throw, 10f));
		Host.RegisterPrefab("Zombies/centurion", () => {
			GameObject cp = LevelScene.Zombie<ActionDamageCenturion>("centurion"); cp.GetComponent<StateIAMove>().forceBeginAtStart = false;
			// Armour absorbs 20 damage before the centurion's health is touched.
			cp.GetComponent<ModelInfo>().default_floats_k.Add("armor_health"); cp.GetComponent<ModelInfo>().default_floats_v.Add(20f);
			ActionThrow th = cp.AddComponent<ActionThrow>(); th.throw_socket = "throw_socket"; th.sensorLayers = 1 << LevelScene.HeroLayer;
			StateCenturion c = LevelScene.State<StateCenturion>(cp); c.forceBeginAtStart = true;
			c.weaponPathList = new[] { "Weapons/knife" }; c.weaponConfigList = new string[0];
			// While armoured: throw 3 knives over 60° after 1 s, then spawn a zombie after another
			// 1 s. Without armour: 5 knives over 90° every 0.5 s.
			c.amoredSteps = new[] { Step(1f, StateCenturion.CenturionActionType.ThrowKnives, 3, 60f), Step(1f, StateCenturion.CenturionActionType.SpawnZombie, 0, 0f) };
			c.nakedSteps = new[] { Step(0.5f, StateCenturion.CenturionActionType.ThrowKnives, 5, 90f) };
			return cp; });
		GameObject hero = LevelScene.Load();
		GameObject z = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Zombies/lazarus" });
		z.transform.position = new Vector3(0.5f, 0f, 0f);
		LevelScene.Play(z, "idle", "idle");
		// The hero at x = 0 is within reach of the idle zombie at x = 0.5.
		Assert.True(LevelScene.Anim(z).GetBool("do_attack"));
		LevelScene.Anim(z).ResetTrigger("do_attack");
		LevelScene.Play(z, "dash", "ai_dash");
		Assert.Equal(-1f, LevelScene.Anim(z).GetFloat("weapon_type"));
		Host.RunSeconds(2.2f);
		// 100 − 15 from lazarus_dash = 85.
		Assert.Equal(85f, Health(hero));
		Assert.InRange(z.transform.position.x, -3.05f, -3f);
		Assert.False(z.GetComponent<SetupCharacter>().GetSkeletal().isMirror);
		// A blow lands while the zombie is dashing, and the damage is refused.
		Assert.False(z.GetComponent<ActionDamage>().ApplyDamage(Blow(hero, 20f)));
		for (int i = 0; i < 120 && !LevelScene.Anim(z).GetBool("do_attack"); i++) Host.Step();
		// After the dash the zombie is vulnerable, and the same blow is accepted below.
		Assert.Equal(1f, LevelScene.Anim(z).GetFloat("is_vulnerable"));
		LevelScene.Play(z, "dash_attack", "attack");
		LevelScene.Play(z, "dash", "ai_dash");
		Assert.True(z.GetComponent<ActionDamage>().ApplyDamage(Blow(hero, 20f)));
		Host.Step();
		LevelScene.Play(z, "hit", "hit");
		Assert.Equal(0f, LevelScene.Anim(z).GetFloat("weapon_type"));
		LevelScene.Play(z, "move", "move");
		Host.RunSeconds(3f);
		// The zombie walks back to 0.5–0.7 left of the hero and attacks again.
		Assert.InRange(z.transform.position.x, -0.7f, -0.5f);
		Assert.True(LevelScene.Anim(z).GetBool("do_attack"));
		GameObject c = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Zombies/centurion" });
		c.transform.position = new Vector3(-3f, 0f, 0f);
		LevelScene.Play(c, "idle", "idle");
		// The first step fires at 1 s. It is not due at 0.9 s and is due by 1.1 s.
		Host.RunSeconds(0.9f);
		Assert.False(LevelScene.Anim(c).GetBool("do_throw"));
		Host.RunSeconds(0.2f);
		Assert.True(LevelScene.Anim(c).GetBool("do_throw"));
		ModelInfo cm = c.GetComponent<ModelInfo>();
		Assert.Equal("Weapons/knife", cm.GetGameObject("weapon").name);
		Assert.Equal(3, cm.GetInt("Weapons/knife.num_proj"));
		Fan(c, 3, 60f);
		Host.RunSeconds(0.4f);
		// 85 − 10 = 75. Exactly one knife of the fan hits.
		Assert.Equal(75f, Health(hero));
		Assert.Single(Knives(c), k => k.GetComponentInChildren<Animator>().GetBool("impact"));
		Host.RunSeconds(0.5f);
		Assert.False(LevelScene.Anim(c).GetBool("do_throw"));
		c.GetComponent<ActionDamage>().ApplyDamage(Blow(hero, 20f));
		// The 20 damage only breaks the armour, so health stays 30.
		Assert.Equal(30f, Health(c));
		Assert.True(LevelScene.Anim(c).GetBool("destroy_armor"));
		Host.RunSeconds(0.4f);
		Assert.False(LevelScene.Anim(c).GetBool("do_throw"));
		// The unarmoured step is 0.5 s. It is not due at 0.4 s and is due by 0.55 s.
		Host.RunSeconds(0.15f);
		Assert.True(LevelScene.Anim(c).GetBool("do_throw"));
		Fan(c, 5, 90f);
	}

	// The centurion's throw clip sends throwEvent: "<knife>.num_proj" knives fly from its hand, spread evenly over "<knife>.arc" degrees.
	static void Fan(GameObject c, int num, float arc)
	{
		LevelScene.Play(c, "throw", "throw");
		LevelScene.Anim(c).ResetTrigger("do_throw");
		System.Collections.Generic.List<Projectile> before = new System.Collections.Generic.List<Projectile>(Knives(c));
		c.GetComponent<SetupCharacter>().GetSkeletal().SendMessage("throwEvent", new AnimationEvent());
		Host.Step();
		Projectile[] knives = System.Array.FindAll(Knives(c), k => !before.Contains(k));
		Assert.Equal(num, knives.Length);
		// The throw_socket offset from Skeleton, (0.4, 0.5).
		Vector3 from = c.transform.position + new Vector3(0.4f, 0.5f, 0f);
		Host.RunSeconds(0.2f);
		// Sorting by height maps the i-th knife to the i-th angle, from lowest to highest.
		System.Array.Sort(knives, (a, b) => a.transform.position.y.CompareTo(b.transform.position.y));
		for (int i = 0; i < num; i++)
		{
			Vector3 d = knives[i].transform.position - from;
			// Needs num ≥ 2. For 3 knives over 60° the angles are -30°, 0° and 30°.
			Assert.Equal(arc * ((float)i / (num - 1) - 0.5f), (float)System.Math.Atan2(d.y, d.x) * Mathf.Rad2Deg, 1);
		}
		LevelScene.Play(c, "idle", "idle");
	}

	static DamageData Blow(GameObject hero, float damage) { return new DamageData { damage = damage, attackType = "normal_attack_01", damageOrigin = hero.transform, damageModel = hero.GetComponent<ModelInfo>() }; }
	static Projectile[] Knives(GameObject thrower)
	{
		// Leaves out the knife still held under the thrower.
		return System.Array.FindAll((Projectile[])Object.FindObjectsOfType(typeof(Projectile)), p => p.name == "Weapons/knife" && p.gameObject.activeSelf && p.transform.parent != thrower.transform);
	}
	static StateCenturion.CenturionActionStepInfo Step(float time, StateCenturion.CenturionActionType type, int num, float arc)
	{
		return new StateCenturion.CenturionActionStepInfo { stepTime = time, stepType = type, stepProjNum = num, stepProjArc = arc };
	}

	[Fact] // 10. Breakable props: ObjectDestroyable broken by the hero's blows, recycled once its clip ends
	public void AJarHitUntilBrokenIsRecycledAndCountsForItsAchievement()
	{
		GameObject hero = LevelScene.Start();
		Host.RegisterPrefab("Props/break_jar", () => {
			GameObject j = new GameObject("jar") { tag = "Item" };
			// 20 health, so two 10-damage blows break the jar.
			LevelScene.Model(j, new System.Collections.Generic.Dictionary<string, float> { { "health", 20f } });
			j.AddComponent<Animator>(); LevelScene.Add<SkeletalSprite>(j, "skel");
			GameObject hit = LevelScene.Go(j, "collisions/HitBox", typeof(BoxCollider2D), typeof(DamageBox));
			// On ZombieLayer, so the hero's attack sensor reaches it.
			hit.layer = LevelScene.ZombieLayer; hit.transform.localPosition = new Vector3(0, 0.5f, 0);
			LevelScene.Damage<ActionDamageObject>(j); j.AddComponent<ObjectDestroyable>(); j.AddComponent<GameElement>();
			return j; });
		GameObject jar = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Props/break_jar" });
		jar.transform.position = hero.transform.position + new Vector3(0.6f, 0, 0);
		Hit(hero, "normal_attack_01");
		// The animator's health is a fraction: 10 / 20 = 0.5.
		Assert.Equal(0.5f, jar.GetComponent<Animator>().GetFloat("health"));
		Hit(hero, "normal_attack_01");
		Assert.True(jar.GetComponent<Animator>().GetBool("die"));
		// Once broken the jar takes no more hits, but it stays active until its clip ends.
		Assert.False(jar.transform.FindChild("collisions/HitBox").gameObject.activeSelf);
		Assert.True(jar.activeSelf);
		// Ending the broken clip is what sends the jar back to the pool.
		jar.GetComponent<Animator>().SetState(0, "base.broken", "", 1f);
		Host.Step();
		Assert.False(jar.activeSelf);
		Assert.Equal(1f, GameManager.game_user.UserAchievement("com.veldezo.fistofjesus.ach.jardestroy00").currentValue);
	}


	[Fact] // 14. Duel bonus level: GameUI.ShowDuelCountdown, the hero's and StateDuel's shots, ScoreDuel, three wins end it
	public void TheDuelIsWonByShootingFirstThreeTimes()
	{
		World.Reset();
		GameObject z = null;
		// Level -2 is the duel. The scene callback places the armed zombie and keeps it for the
		// test.
		LevelScene.Boot(null, () => z = LevelScene.DuelZombie(), -2);
		// After Boot, so the armed hero replaces the one RegisterPrefabs set.
		LevelScene.ArmHero();
		GameObject hero = LevelScene.Load();
		Transform ui = CameraAdaptable.cam_t.FindChild("GameUI");
		Assert.True(ui.FindChild("duel_score").gameObject.activeSelf && !ui.FindChild("time_pnl").gameObject.activeSelf);
		LevelScene.Play(hero, "duel_idle", "duel_idle"); LevelScene.Play(z, "duel_idle", "duel_idle");
		Assert.True(LevelScene.Anim(hero).GetBool("go_duel_idle"));
		Assert.False(z.GetComponent<ModelInfo>().GetGameObject("weapon").activeSelf);
		Host.RunSeconds(1.5f);
		// Shooting before the duel opens is a fail for the hero.
		LevelScene.Press("attack_bt");
		Assert.True(LevelScene.Anim(hero).GetBool("go_duel_fail"));
		LevelScene.UntilDuelOpens();
		LevelScene.Press("attack_bt");
		Assert.Equal(1, LevelManager.duel_score_player);
		Assert.True(LevelScene.Anim(z).GetBool("go_duel_dead") && hero.GetComponent<ModelInfo>().GetGameObject("weapon").activeSelf);
		Assert.True(ui.FindChild("duel_score/duel_score_player/point_0").gameObject.activeSelf);
		LevelScene.UntilDuelOpens();
		// The zombie fires 0.5 s after the duel opens and scores this round.
		Host.RunSeconds(0.6f);
		Assert.Equal(1, LevelManager.duel_score_zombie);
		Assert.True(LevelScene.Anim(hero).GetBool("go_duel_dead"));
		for (int r = 0; r < 2; r++) { LevelScene.UntilDuelOpens(); LevelScene.Press("attack_bt"); }
		Assert.Equal(3, LevelManager.duel_score_player);
		Host.RunSeconds(4f);
		Assert.True(LevelManager.IsLevelCompleted());
		Assert.True(MainMenu.IsMenuOpen("Menu.BonusEndPrize"));
	}

	[Fact] // 18. Skeleton sprites, overrides, layers and ordering
	public void RigsPlaceTheirSpritesAndTheLayersOrderThemByHeight()
	{
		GameObject hero = LevelScene.Start(l => l.secureZone = new Rect(0, 0, 40f, 3.6f));
		SkeletalSprite sk = hero.GetComponent<SetupCharacter>().GetSkeletal();
		SpriteRenderer body = sk.transform.FindChild("sprites/b_root_sprite").GetComponent<SpriteRenderer>();
		Assert.Same(sk.spriteList[0].sprite, body.sprite);
		Assert.Equal("GamePlane", body.sortingLayerName);
		// The root bone is moved 0.2 forward, which the mirrored positions below are based on.
		sk.GetComponentInChildren<BoneTip>().bone_pos = new Vector2(0.2f, 0);
		sk.isMirror = true;
		Host.Step();
		Assert.Equal(hero.transform.position.x - 0.2f, body.transform.position.x, 3);
		Assert.Equal(-1f, body.transform.localScale.x);
		// Mirrored: -(0.2 + 0.4) = -0.6 from the hero.
		Assert.Equal(hero.transform.position.x - 0.6f, sk.GetSocketBone("attack_socket").socket_t.position.x, 3);
		GameObject low = Zombie(new Vector3(0, -1f, 0)), high = Zombie(new Vector3(0, 1f, 0));
		Host.Step();
		Assert.True(low.GetComponentInChildren<SpriteRenderer>().sortingOrder > high.GetComponentInChildren<SpriteRenderer>().sortingOrder);
		// 200 × 100 px at 100 px per unit is a tile 2 units wide.
		Sprite head = new Sprite { name = "head" }, gold = new Sprite { name = "head_gold" }, tile = Sprite.Create(null, new Rect(0, 0, 200, 100), new Vector2(0.5f, 0.5f), 100f);
		GameObject statue = null, deco = null; ScrollSprite scroll = null; Animator skin = null;
		RuntimeAnimatorController ctrl = new RuntimeAnimatorController(); AnimationClip walk = new AnimationClip(), walk_gold = new AnimationClip();
		Host.Build(() => {
			skin = LevelScene.Add<Animator>(null, "skin"); skin.runtimeAnimatorController = ctrl;
			// clipOverrides is private, so it is filled by reflection.
			typeof(AnimationSetOverride).GetField("clipOverrides", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(skin.gameObject.AddComponent<AnimationSetOverride>(),
				new[] { new AnimationSetOverride.AnimationClipOverride { originalClip = walk, overrideWith = walk_gold } });
			GameObject rig = new GameObject("rig");
			rig.AddComponent<SkeletalSprite>().spriteList.Add(new SkeletalSprite.SpriteInfo { sprite = head });
			LevelScene.Add<BoneTip>(rig, "bones/b_head").spriteIdx = 0;
			statue = new GameObject("statue"); rig.transform.parent = statue.transform;
			SkeletalSpriteOverride ov = statue.AddComponent<SkeletalSpriteOverride>(); ov.packagesDefaults = new System.Collections.Generic.List<string> { "gold" };
			ov.spritePackages = new[] { new SkeletalSpriteOverride.SpriteOverridePackage { packageName = "gold", spriteOverrides = new[] {
				new SkeletalSpriteOverride.SkeletalSpriteOverrideInfo { originalSprite = "head", overrideWithSprite = gold } } } };
			deco = new GameObject("deco"); deco.AddComponent<SpriteOrderer>().onlyOnce = true;
			LevelScene.Add<SpriteRenderer>(deco, "far").transform.position = new Vector3(0, 1f, 0);
			LevelScene.Add<SpriteRenderer>(deco, "near").transform.position = new Vector3(0, -1f, 0);
			scroll = LevelScene.Add<ScrollSprite>(null, "sky"); scroll.tiledSprite = tile; scroll.nSpritesOnY = 1; scroll.useCamLimX = true; });
		AnimatorOverrideController aoc = (AnimatorOverrideController)skin.runtimeAnimatorController;
		Assert.Same(walk_gold, aoc[walk]);
		Assert.Same(ctrl, aoc.runtimeAnimatorController);
		SpriteRenderer headR = statue.transform.FindChild("rig/sprites/b_head_sprite").GetComponent<SpriteRenderer>();
		Assert.Same(gold, headR.sprite);
		statue.SetActive(false);
		// Deactivating the override puts the original sprite back.
		Assert.Same(head, headR.sprite);
		Host.Run(2);
		// The lower sprite is drawn in front. onlyOnce turns the orderer off after one pass.
		Assert.Equal(1, deco.transform.FindChild("near").GetComponent<SpriteRenderer>().sortingOrder);
		Assert.Equal(0, deco.transform.FindChild("far").GetComponent<SpriteRenderer>().sortingOrder);
		Assert.False(deco.GetComponent<SpriteOrderer>().enabled);
		Assert.Equal(5, scroll.transform.childCount);
		hero.transform.position += new Vector3(3f, 0, 0);
		Host.Run(4);
		float[] xs = new float[5];
		for (int k = 0; k < 5; k++) xs[k] = scroll.transform.GetChild(k).position.x;
		// Five 2-unit tiles span from -1.2 to 6.8 (four steps of 2 = 8) after the hero moves 3.
		Assert.Equal(6.8f, System.Linq.Enumerable.Max(xs), 3);
		Assert.Equal(-1.2f, System.Linq.Enumerable.Min(xs), 3);
	}

	[Fact] // 19. Special event level building: SpecialLvlLoader from special_data.json
	public void TheSpecialLevelIsBuiltFromTheEventData()
	{
		// wave makes 2 spawns after 1 s, and wave2 is linked to it as its parent.
		GameObject hero = SpecialLevel("[{\"name\": \"wave\", \"position\": {\"x\": 3, \"y\": 0, \"z\": 0}, \"loopCount\": 1, \"spawnCount\": 2, \"spawnType\": \"Sequential\", \"spawnList\": [{\"spawnPath\": \"Zombies/zombie\", \"probability\": 1}], \"spawnConditions\": [{\"condType\": \"Time\", \"condValue\": 1}]}, {\"name\": \"wave2\", \"parentSpawner\": \"wave\", \"loopCount\": 1, \"spawnCount\": 1}]");
		Assert.True(LevelManager.IsSpecialLevel());
		Assert.Equal("Judas", hero.name);
		Assert.True(hero.activeSelf);
		Assert.Equal(new Vector3(-3f, -1f, 0), hero.transform.localPosition);
		Assert.Equal(3f, hero.GetComponent<ModelInfo>().GetFloat("fish_count"));
		Transform palm = GameObject.Find("Deco").transform.FindChild("palm");
		Assert.Equal(new Vector3(1f, 2f, 0), palm.localPosition);
		// orderInLayer 7 and pos (1, 2) come from the decoration entry SpecialLevel writes.
		Assert.Equal(7, palm.GetComponent<SpriteRenderer>().sortingOrder);
		Spawner wave = GameObject.Find("Spawners/wave").GetComponent<Spawner>();
		Assert.Same(wave, GameObject.Find("Spawners/wave2").GetComponent<Spawner>().parentSpawner);
		Assert.Equal(2, wave.spawnCount);
		Host.RunSeconds(1.2f);
		Assert.Equal(2, LayerManager.GetChildCount("Zombies"));
	}

	static Spawner Wave(string path, float after)
	{
		// The tag "wave" is what the no-more-enemies goal matches.
		Spawner sp = LevelScene.Add<Spawner>(null, path); sp.tag = "wave";
		sp.spawnList.Add(new Spawner.Spawn { spawnPath = "Zombies/zombie" }); sp.spawnPoints.Add(new Vector3(3f, 0, 0));
		sp.spawnConditions = new[] { new Spawner.SpawnCondition { condType = Spawner.SpawnConditionType.Time, condValue = after } };
		return sp;
	}

	[Fact] // 8. A no-more-enemies goal waits for every spawner of its tag, whichever is listed last
	public void TheNoMoreEnemiesGoalWaitsForEverySpawnerOfItsTag()
	{
		GameObject hero = LevelScene.Start(l => l.levelWinConditions[0] = new GameManager.GameLevelData.LevelWinCondition { winCondition = GameManager.GameLevelData.WinConditionType.NoMoreEnemies, winTag = "wave" },
			() => { Wave("Spawners/late", 50f); Wave("Spawners/early", 0.2f); });
		Host.RunSeconds(0.4f);
		Kill(LayerManager.GetChildByIdx(0, "Zombies").gameObject, hero);
		Assert.True(GameObject.Find("Spawners/early").GetComponent<Spawner>().IsCompleted());
		// The early wave is done, but the goal still waits for the late spawner with the same tag.
		Assert.False(LevelManager.IsObjectiveCompleted(0) || LevelManager.IsLevelEnded());
	}

	[Fact] // 8. A spawner's health condition adds to its other conditions
	public void ASpawnerWithAHealthConditionStillWaitsForItsTime()
	{
		LevelScene.Start(null, () => { Spawner sp = Wave("Spawners/guard", 50f);
			// Health 10 is below the condition's 20. The 50 s time condition still keeps the
			// spawner waiting.
			LevelScene.Model(sp.gameObject, new System.Collections.Generic.Dictionary<string, float> { { "health", 10f } });
			sp.spawnConditions = new[] { sp.spawnConditions[0], new Spawner.SpawnCondition { condType = Spawner.SpawnConditionType.Health, condValue = 20f } }; });
		Host.RunSeconds(0.5f);
		Assert.Equal(0, LayerManager.GetChildCount("Zombies"));
	}

	[Fact] // 9. An FX with no Animator still ends and goes back to the pool
	public void AnFXWithoutAnimatorEndsAndIsRecycled()
	{
		LevelScene.Start();
		// With no Animator the FX ends on its 0.5 s duration alone.
		Host.RegisterPrefab("FX/glow", () => { GameObject g = new GameObject("glow"); g.AddComponent<FX>().fx_duration = 0.5f; return g; });
		GameObject fx = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "FX/glow" });
		Host.RunSeconds(0.6f);
		Assert.False(fx.activeSelf);
	}

	[Fact] // 9. A pooled effect sizes each particle system from that system's own texture
	public void AnEffectsParticlesTakeTheSizeOfTheirOwnTexture()
	{
		LevelScene.Start();
		Host.RegisterPrefab("FX/sparks", () => { GameObject s = new GameObject("sparks");
			Renderer r = LevelScene.Go(s, "ps", typeof(ParticleSystem)).AddComponent<Renderer>();
			r.sharedMaterial = new Material((Shader)null) { mainTexture = new Texture2D(64, 64, TextureFormat.RGBA32, false, false) };
			return s; });
		ParticleSystem ps = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "FX/sparks" }).GetComponentInChildren<ParticleSystem>();
		// A 64-pixel texture gives a start size of 64 / the pixel ratio.
		Assert.Equal(64f / CameraAdaptable.GetPixelRatio, ps.startSize);
		Assert.True(ps.isPlaying);
	}

	[Fact] // 16. An objective completed while another waits for the panel is announced once
	public void AnObjectiveCompletedBehindAnotherIsAnnouncedOnce()
	{
		LevelScene.Start(l => l.levelWinConditions = new System.Collections.Generic.List<GameManager.GameLevelData.LevelWinCondition> {
			new GameManager.GameLevelData.LevelWinCondition { winCondition = GameManager.GameLevelData.WinConditionType.GetPoints, winValue = 100, notifyPercentage = 0.5f },
			new GameManager.GameLevelData.LevelWinCondition { winCondition = GameManager.GameLevelData.WinConditionType.GetCoins, winValue = 10, notifyPercentage = 0.5f } });
		LevelManager.level_points += 50; LevelManager.level_coins += 10;
		Host.RunSeconds(10f);
		Assert.False(CameraAdaptable.cam_t.FindChild("GameUI/panel_objective").gameObject.activeSelf);
	}

	// The special event level built by SpecialLvlLoader from special_data.json with these spawners.
	static GameObject SpecialLevel(string spawners)
	{
		World.Reset();
		var ev = System.Text.Json.Nodes.JsonNode.Parse(ConfigManager.ReadConfigFile("specialEvent/special_data.json")).AsObject();
		ev["decorationList"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"resourcePath\": \"Deco/palm\", \"tag\": \"Deco\", \"pos\": {\"x\": 1, \"y\": 2, \"z\": 0}, \"rot\": {\"x\": 0, \"y\": 0, \"z\": 0, \"w\": 1}, \"scale\": {\"x\": 2, \"y\": 2, \"z\": 1}, \"sortingLayer\": 0, \"orderInLayer\": 7}]");
		ev["spawnersList"] = System.Text.Json.Nodes.JsonNode.Parse(spawners);
		// Saved under persistentDataPath/Configs before LoadSpecialLevelData runs, so the loader
		// reads these lists.
		ConfigManager.SaveEncryptedConfig(Application.persistentDataPath + "/Configs/specialEvent/special_data.json", ev.ToJsonString());
		LevelScene.Boot(null, () => {
			// The root groups that SpecialLvlLoader fills.
			foreach (string n in new[] { "Background", "Deco", "Projectiles", "Spawners" }) new GameObject(n);
			// Both heroes are placed under LevelLayers/Heros, which LevelSceneBuild has already
			// made.
			foreach (string h in new[] { "Jesus", "Judas" }) { GameObject p = (GameObject)Object.Instantiate(Resources.Load("Players/" + h + "Player")); p.name = h; p.transform.parent = GameObject.Find("LevelLayers/Heros").transform; }
			new GameObject("SpecialEvent").AddComponent<SpecialLvlLoader>(); }, 10000);
		Host.RegisterPrefab("Deco/palm", () => { GameObject d = new GameObject("palm"); d.AddComponent<SpriteRenderer>(); return d; });
		GameManager.game_spLvlInfo.LoadSpecialLevelData();
		return LevelScene.Load();
	}

	[Fact] // 19. Special level spawners of one name are renamed apart, each linked to its own parent
	public void SpecialLevelSpawnersOfOneNameKeepTheirOwnParents()
	{
		SpecialLevel("[{\"name\": \"p\"}, {\"name\": \"q\"}, {\"name\": \"a\", \"parentSpawner\": \"p\"}, {\"name\": \"a\", \"parentSpawner\": \"q\"}]");
		Assert.Same(GameObject.Find("Spawners/p").GetComponent<Spawner>(), GameObject.Find("Spawners/a").GetComponent<Spawner>().parentSpawner);
		// The second spawner named "a" is renamed "a0" and keeps q as its parent.
		Assert.Same(GameObject.Find("Spawners/q").GetComponent<Spawner>(), GameObject.Find("Spawners/a0").GetComponent<Spawner>().parentSpawner);
	}

	[Fact] // 9. An item's active time: a new one restarts its timer, and an item regenerated after its time ran out gets it again
	public void AnItemsActiveTimeRestartsWhenSetAndWhenItRegenerates()
	{
		GameObject hero = LevelScene.Start();
		// The gem stays active for 3 s.
		Host.RegisterPrefab("Items/gem", () => { GameObject g = LevelScene.Item("UpdateCoinsScore", "coins", 5); g.GetComponent<ItemCapturable>().timeItemActive = 3f; return g; });
		GameObject kept = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Items/gem" }), regen = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Items/gem" });
		kept.transform.position = hero.transform.position + new Vector3(3f, 0, 0); regen.transform.position = hero.transform.position - new Vector3(3f, 0, 0);
		regen.GetComponent<ItemCapturable>().regenerate_timer = 1f;
		Host.RunSeconds(1f);
		// Reset at 1 s to 10 s, so the kept gem is still active at 5 s.
		kept.GetComponent<ItemCapturable>().SetTimeItemActive(10f);
		Host.RunSeconds(1.5f);
		// Moved onto the hero at 2.5 s. It is captured once, for 5 coins, and is active again
		// after regenerating.
		regen.transform.position = hero.transform.position;
		Host.RunSeconds(2.5f);
		Assert.Equal(5, LevelManager.level_coins);
		Assert.True(kept.activeSelf && regen.activeSelf);
	}

	[Fact] // 1. A level with no data of its own loads as the generated default level, which lists no pools
	public void ALevelWithoutDataLoadsAsTheDefaultLevel()
	{
		World.Reset();
		// Level 777 has no data of its own and loads as the default level.
		LevelScene.Boot(null, null, 777);
		Assert.NotNull(LevelScene.Load());
		Assert.True(LevelManager.level_loaded);
	}

	[Fact] // 7. Switching characters while an FX that waits for its clip plays on the hero
	public void TheSwitchGoesOnWhileAClipTimedFXPlaysOnTheHero()
	{
		GameObject jesus = LevelScene.Start();
		Host.RegisterPrefab("FX/hit", () => { GameObject h = new GameObject("hit"); h.AddComponent<Animator>(); h.AddComponent<FX>(); return h; });
		// Spawned under Jesus, so the FX is still playing on him when he switches out.
		PoolManager.GetPoolFX(new SpawnInfo("FX/hit", jesus.transform) { spawnLocally = true });
		LevelManager.SwitchCharacter();
		LevelScene.Play(jesus, "switch_out", "switch_out", 1f);
		Assert.False(jesus.activeSelf);
		Assert.Equal("Judas", LevelManager.game_player.name);
	}
}

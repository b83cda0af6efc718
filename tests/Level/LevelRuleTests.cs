using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class LevelRuleTests : System.IDisposable
{
	/// <summary>
	/// xUnit calls Dispose after every test, so each test starts with no level left over from the
	/// last one.
	/// </summary>
	public void Dispose() { LevelScene.End(); }

	[Fact] // 9. Pickups and power-ups: OnTriggerEnter2D -> capture callback, FX begin/end notifications
	public void ACoinTouchedByTheHerosFootIsCapturedAndItsPowerUpEnds()
	{
		GameObject hero = LevelScene.Start();
		GameObject coin = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Items/coin" });
		coin.transform.position = hero.transform.position;
		Assert.Equal("Items", coin.transform.parent.name);
		// The coin is still uncounted at 0.3 s and counted by 0.7 s, so capture waits somewhere in
		// between.
		Host.RunSeconds(0.3f);
		Assert.Equal(0, LevelManager.level_coins);
		Host.RunSeconds(0.4f);
		// One coin is worth 5, and its power-up makes the hero invincible.
		Assert.Equal(5, LevelManager.level_coins);
		Assert.True(hero.GetComponent<ModelInfo>().GetFlag("is_invencible"));
		// The coin is deactivated only once its captured state plays.
		coin.GetComponent<Animator>().SetState(0, "base.captured", "", 1f);
		Host.Run(3);
		Assert.False(coin.activeSelf);
		Animator fx = ((FX)Object.FindObjectOfType(typeof(FX))).GetComponent<Animator>();
		Host.RunSeconds(1f);
		// After about a second the power-up FX asks to be destroyed; invincibility ends only when
		// destroy_FX runs.
		Assert.True(fx.GetBool("destroy"));
		fx.SetState(0, "base.destroy_FX", "", 1f);
		Host.Run(3);
		Assert.False(hero.GetComponent<ModelInfo>().GetFlag("is_invencible"));
		Assert.False(fx.gameObject.activeSelf);
	}

	[Fact] // 11. Scoring: points multiplier item, combo chain multiplier, its timeout
	public void PointsAreMultipliedByTheMultiplierAndTheOpenComboChain()
	{
		GameObject hero = LevelScene.Start(l => l.levelWinConditions[0].winValue = 10);
		LevelManager.level_points += 100;
		Assert.Equal(100, LevelManager.level_points);
		GameObject x2 = new GameObject("x2");
		x2.AddComponent<ModelInfo>().SetInt("multiplyBy", 2); x2.GetComponent<ModelInfo>().SetFloat("duration", 5f);
		hero.SendMessage("ActivateMultiXPoints", x2);
		LevelManager.level_points += 100;
		// With the x2 item, +100 adds 200: 100 + 200 = 300.
		Assert.Equal(300, LevelManager.level_points);
		for (int i = 0; i < 3; i++) LevelManager.EnemyKilled(new GameObject("z"));
		Assert.Equal(3, LevelManager.combochainValue);
		LevelManager.level_points += 100;
		// A combo chain of 3 on top of x2 makes +100 add 250, a factor of 2.5.
		Assert.Equal(550, LevelManager.level_points);
		// After 5.2 s the 5 s multiplier and the chain have both run out; the chain length goes to
		// 0 but its maximum is kept.
		Host.RunSeconds(5.2f);
		Assert.Equal(0, LevelManager.combochainValue);
		Assert.Equal(3, LevelManager.max_combochain_len);
		LevelManager.level_points += 100;
		Assert.Equal(650, LevelManager.level_points);
	}

	[Fact] // Points multipliers: a knockout blow, a fatality and its perk multiplier, a weapon in hand and its multiplier (never below 1)
	public void KnockoutsFatalitiesAndWeaponsMultiplyThePoints()
	{
		GameObject hero = LevelScene.Start();
		ModelInfo mi = hero.GetComponent<ModelInfo>();
		mi.SetInt("attack_open", 1);
		// Pushing up during attack_03 makes a knockout blow (attack_idx -1), worth x1.2: +100 adds
		// 20 more, giving 120.
		Input.SetAxis("joystick_move.y", 1f);
		LevelScene.Play(hero, "attack_03", "attack");
		Input.SetAxis("joystick_move.y", 0f);
		Assert.Equal(-1f, LevelScene.Anim(hero).GetFloat("attack_idx"));
		LevelManager.level_points += 100;
		Assert.Equal(120, LevelManager.level_points);
		LevelScene.Play(hero, "idle", "idle");
		// A fatality doubles the points: +100 adds 200.
		hero.GetComponent<ActionAttack>().DoFatality(1);
		LevelManager.level_points += 100;
		Assert.Equal(320, LevelManager.level_points);
		// The fatality perk multiplies on top: 2 × 1.5 = 3, so +100 adds 300.
		mi.SetFloat("fatality.pts_mult", 1.5f);
		LevelManager.level_points += 100;
		Assert.Equal(620, LevelManager.level_points);
		// Once the fatality state has played and the hero is idle again, its multiplier is gone.
		LevelScene.Play(hero, "fatality", "fatality");
		LevelScene.Play(hero, "idle", "idle");
		LevelManager.level_points += 100;
		Assert.Equal(720, LevelManager.level_points);
		LevelScene.Weapon("stick", WeaponType.Throw, 5f).GetComponent<HeroWeapon>().EquipWeapon(mi, null);
		// A weapon multiplier below 1 is raised to 1, so +100 still adds 100.
		mi.SetFloat("weapon.pts_mult", 0.5f);
		LevelManager.level_points += 100;
		Assert.Equal(820, LevelManager.level_points);
		// A weapon multiplier of 2 makes +100 add 200.
		mi.SetFloat("weapon.pts_mult", 2f);
		LevelManager.level_points += 100;
		Assert.Equal(1020, LevelManager.level_points);
	}

	[Fact] // 17. Pooling and JSON component configs
	public void PooledObjectsTakeTheirConfigAndAreReusedOnceRecovered()
	{
		LevelScene.Start();
		string cfg = Path.Combine(Application.persistentDataPath, "coin_big");
		// The config is named without its extension, and each top-level key holds the settings for
		// the component of that name.
		File.WriteAllText(cfg + ".json", "{\"ModelInfo\":{\"int\":{\"coins\":7}},\"ItemCapturable\":{\"mercy_time\":0.1}}");
		GameObject coin = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Items/coin", spawnConfigs = new List<string> { cfg } });
		Assert.Equal(7, coin.GetComponent<ModelInfo>().GetInt("coins"));
		Assert.Equal(0.1f, coin.GetComponent<ItemCapturable>().mercy_time);
		GameObject other = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Items/coin" });
		// A pooled object still in use is not handed out again.
		Assert.NotSame(coin, other);
		PoolManager.RecoverObject(coin);
		Assert.False(coin.activeSelf);
		// A recovered object is deactivated and moved back under the PoolManager object, then
		// handed out on the next request.
		Assert.Equal("PoolManager", coin.transform.parent.name);
		Assert.Same(coin, PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Items/coin" }));
		PoolManager.PrecachePool(new PoolManager.CachePoolData { spawnPath = "FX/powup", cacheSize = 2, cacheType = CacheTypeEnum.Reuse });
		// Precaching creates inactive copies, so the search includes inactive children.
		Assert.Equal(2, GameObject.Find("PoolManager").GetComponentsInChildren<FX>(true).Length);
	}

	/// <summary>
	/// Counts the active objects a given spawner created.
	/// </summary>
	static int Spawned(string spawner) { return System.Array.FindAll((ModelInfo[])Object.FindObjectsOfType(typeof(ModelInfo)), m => m.GetString("spawner_creator_name") == spawner && m.gameObject.activeSelf).Length; }

	[Fact] // Spawner conditions: player health above / below a value, points reached
	public void SpawnersWaitForTheirHealthAndPointsConditions()
	{
		GameObject root = null;
		System.Action<string, Spawner.SpawnConditionType, float> spawner = (n, c, v) => {
			Spawner sp = LevelScene.Add<Spawner>(root, n); sp.spawnList.Add(new Spawner.Spawn { spawnPath = "Items/coin" });
			sp.spawnConditions = new[] { new Spawner.SpawnCondition { condType = c, condValue = v } }; };
		GameObject hero = LevelScene.Start(null, () => {
			// The spawners stay inactive until the hero's health is set, so none can check its
			// condition earlier.
			root = new GameObject("Spawners"); root.SetActive(false);
			spawner("healthy", Spawner.SpawnConditionType.PlayerHealth, 50f);
			// A negative value asks for health below 30; a positive one asks for health above 50.
			spawner("weak", Spawner.SpawnConditionType.PlayerHealth, -30f);
			spawner("score", Spawner.SpawnConditionType.Points, 200f); });
		ModelInfo mi = hero.GetComponent<ModelInfo>();
		mi.SetFloat("health", 20f);
		root.SetActive(true);
		// 150 points is short of the 200 the score spawner waits for; the later +50 reaches it.
		LevelManager.level_points += 150;
		Host.Run(2);
		Assert.Equal(0, Spawned("healthy"));
		Assert.Equal(1, Spawned("weak"));
		Assert.Equal(0, Spawned("score"));
		mi.SetFloat("health", 100f);
		LevelManager.level_points += 50;
		Host.Run(2);
		Assert.Equal(1, Spawned("healthy"));
		Assert.Equal(1, Spawned("score"));
	}

	static DamageData Blow(GameObject from, string type, float damage) { return new DamageData { damage = damage, attackType = type, damageOrigin = from.transform, damageModel = from.GetComponent<ModelInfo>() }; }
	static GameObject Brute(System.Action<GameObject> setup, string path = "Zombies/brute")
	{
		// The prefab runs setup each time it is built, so every call gives a zombie with its own
		// filters.
		Host.RegisterPrefab(path, () => { GameObject b = LevelScene.Zombie(); setup(b); return b; });
		GameObject z = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = path });
		z.transform.position = new Vector3(0.6f, 0, 0);
		return z;
	}

	[Fact] // Damage filters: per-attack multiplier and dead type, a zero multiplier blocks, projectile shield, attacker's power
	public void DamageFiltersMultiplyAndBlockBlows()
	{
		GameObject hero = LevelScene.Start();
		GameObject z = Brute(b => { ActionDamage d = b.GetComponent<ActionDamage>();
			d.damageFilterList.Add(new DamageFilter { attackType = "normal_attack_03", damageMultiplier = 2f, deadType = 2f, fxSpawnInfo = new SpawnInfo() });
			d.damageFilterList.Add(new DamageFilter { attackType = "zombie_bite", damageMultiplier = 0f, fxSpawnInfo = new SpawnInfo() });
			LevelScene.Model(b, new System.Collections.Generic.Dictionary<string, float> { { "throw.shield_mult", 0.5f } }); });
		ModelInfo zm = z.GetComponent<ModelInfo>();
		hero.GetComponent<ModelInfo>().SetFloat("power.damage_mult", 1.5f);
		DamageBox box = z.GetComponentInChildren<DamageBox>();
		Assert.True(box.SetDamageData(Blow(hero, "normal_attack_01", 10f)));
		// Full health is 30: 10 × 1.5 (the hero's power) = 15 taken.
		Assert.Equal(15f, zm.GetFloat("health"));
		Assert.True(box.SetDamageData(Blow(hero, "proj_stone", 10f)));
		// The projectile shield halves the blow: 10 × 1.5 × 0.5 = 7.5.
		Assert.Equal(7.5f, zm.GetFloat("health"));
		// A zero multiplier refuses the blow, leaves health unchanged and plays the blocked
		// reaction.
		Assert.False(box.SetDamageData(Blow(hero, "zombie_bite", 10f)));
		Assert.Equal(7.5f, zm.GetFloat("health"));
		Assert.True(LevelScene.Anim(z).GetBool("punch_blocked"));
		Assert.True(box.SetDamageData(Blow(hero, "normal_attack_03", 10f)));
		// 10 × 1.5 × 2 = 30 is more than the 7.5 left, so health stops at 0 and the filter's dead
		// type is passed to the animator.
		Assert.Equal(0f, zm.GetFloat("health"));
		Assert.Equal(2f, LevelScene.Anim(z).GetFloat("deadType"));
		Assert.True(LevelScene.Anim(z).GetBool("die"));
		// A dead zombie refuses further blows.
		Assert.False(box.SetDamageData(Blow(hero, "normal_attack_01", 10f)));
	}

	[Fact] // Shields and stun: invincible, shield weapon, back-only damage, armor, stun probability and its duration
	public void ShieldsTurnBlowsAsideAndStunHolds()
	{
		GameObject hero = LevelScene.Start();
		hero.transform.position = Vector3.zero;
		GameObject z = Brute(b => { b.GetComponent<ActionDamage>().genericDamageFilter.stunProb = 1f; b.GetComponent<StateIAMove>().forceBeginAtStart = false; });
		ModelInfo zm = z.GetComponent<ModelInfo>();
		DamageBox box = z.GetComponentInChildren<DamageBox>();
		zm.SetFlag("is_invencible", true);
		// An invincible zombie refuses the blow and shows it as blocked.
		Assert.False(box.SetDamageData(Blow(hero, "normal_attack_01", 10f)));
		Assert.True(LevelScene.Anim(z).GetBool("punch_blocked"));
		zm.SetGameObject("weapon", new GameObject("wooden_shield"));
		// A weapon named wooden_shield refuses the blow and shows it as shielded.
		Assert.False(box.SetDamageData(Blow(hero, "normal_attack_01", 10f)));
		Assert.True(LevelScene.Anim(z).GetBool("punch_shielded"));
		zm.SetFlag("is_invencible", false); zm.SetGameObject("weapon", null);
		z.GetComponent<ActionDamage>().onlyBackDamage = true;
		z.GetComponentInChildren<SkeletalSprite>().isMirror = true;
		// With back-only damage, which way the zombie faces decides whether the blow is taken.
		Assert.False(box.SetDamageData(Blow(hero, "normal_attack_01", 10f)));
		z.GetComponentInChildren<SkeletalSprite>().isMirror = false;
		Assert.True(box.SetDamageData(Blow(hero, "normal_attack_01", 10f)));
		// With stunProb 1 every blow that lands stuns: 30 - 10 = 20.
		Assert.Equal(20f, zm.GetFloat("health"));
		Assert.Equal(1f, LevelScene.Anim(z).GetFloat("stun_type"));
		LevelScene.Play(z, "hit", "hit");
		Assert.True(z.GetComponent<StateHit>().CanDoFatality());
		// The stun holds for more than 1 s and ends before 1.6 s.
		Host.RunSeconds(1f);
		Assert.False(LevelScene.Anim(z).GetBool("go_idle"));
		Host.RunSeconds(0.6f);
		Assert.True(LevelScene.Anim(z).GetBool("go_idle"));
		LevelScene.Play(z, "idle", "idle");
		Assert.Equal(0f, LevelScene.Anim(z).GetFloat("stun_type"));
		GameObject c = Brute(b => { Object.DestroyImmediate(b.GetComponent<ActionDamageEnemy>()); LevelScene.Damage<ActionDamageCenturion>(b);
			LevelScene.Model(b, new System.Collections.Generic.Dictionary<string, float> { { "armor_health", 20f } }); }, "Zombies/centurion");
		// The centurion's armor takes the whole blow: health stays at 30 and armor drops from 20
		// to 10.
		Assert.True(c.GetComponentInChildren<DamageBox>().SetDamageData(Blow(hero, "normal_attack_01", 10f)));
		Assert.Equal(30f, c.GetComponent<ModelInfo>().GetFloat("health"));
		Assert.Equal(10f, c.GetComponent<ModelInfo>().GetFloat("armor_health"));
		Assert.Equal(3f, LevelScene.Anim(c).GetFloat("armor_state"));
		Assert.True(LevelScene.Anim(c).GetBool("destroy_armor"));
	}

	[Fact] // Win conditions: each WinConditionType, with tags; a hit fails NoHit and ends the level
	public void EachWinConditionCountsOnlyItsOwnEvents()
	{
		System.Func<GameManager.GameLevelData.WinConditionType, int, string, GameManager.GameLevelData.LevelWinCondition> W = (t, v, tag) => new GameManager.GameLevelData.LevelWinCondition { winCondition = t, winValue = v, winTag = tag };
		GameObject hero = LevelScene.Start(l => l.levelWinConditions = new System.Collections.Generic.List<GameManager.GameLevelData.LevelWinCondition> {
			W(GameManager.GameLevelData.WinConditionType.JustSurvive, 0, null), W(GameManager.GameLevelData.WinConditionType.GetPoints, 100, null),
			W(GameManager.GameLevelData.WinConditionType.GetCoins, 5, null), W(GameManager.GameLevelData.WinConditionType.PickItems, 1, "relic"),
			W(GameManager.GameLevelData.WinConditionType.DoFatality, 1, "Heart Attack"), W(GameManager.GameLevelData.WinConditionType.UseSpecialAttack, 1, "special_ki"),
			W(GameManager.GameLevelData.WinConditionType.KillEnemiesType, 1, "Boss"), W(GameManager.GameLevelData.WinConditionType.NoHit, 0, null) });
		System.Func<int, bool> done = LevelManager.IsObjectiveCompleted;
		// Index 0 is JustSurvive and index 7 is NoHit; each condition counts only events that
		// match its own tag.
		LevelManager.level_points += 99; Assert.False(done(1)); LevelManager.level_points += 1; Assert.True(done(1));
		LevelManager.level_coins += 4; Assert.False(done(2)); LevelManager.level_coins += 1; Assert.True(done(2));
		// PickItems goes by the object's name, while KillEnemiesType goes by its tag.
		LevelManager.ItemPicked(new GameObject("coin")); Assert.False(done(3)); LevelManager.ItemPicked(new GameObject("relic")); Assert.True(done(3));
		LevelManager.DoneFatality("Zombie Pruning"); Assert.False(done(4)); LevelManager.DoneFatality("Heart Attack"); Assert.True(done(4));
		LevelManager.DoneSpecialAttack("special_kame"); Assert.False(done(5)); LevelManager.DoneSpecialAttack("special_ki"); Assert.True(done(5));
		LevelManager.EnemyKilled(new GameObject("z") { tag = "Zombie" }); Assert.False(done(6)); LevelManager.EnemyKilled(new GameObject("b") { tag = "Boss" }); Assert.True(done(6));
		Assert.True(done(7));
		Assert.False(done(0));
		// Every condition but JustSurvive is met, and yet the level does not end.
		Host.Step();
		Assert.False(LevelManager.IsLevelEnded());
		// Any health loss fails NoHit, and the next step ends the level as not completed.
		hero.GetComponent<ActionDamage>().ApplyModelHealth(5f);
		Assert.False(done(7));
		Host.Step();
		Assert.True(LevelManager.IsLevelEnded());
		Assert.False(LevelManager.IsLevelCompleted());
		// JustSurvive is met only when the time runs out.
		LevelManager.level_time_remaining = 0f;
		Assert.True(done(0));
	}

	[Fact] // An endless attack (negative duration) runs until it is cancelled, then ends
	public void AnEndlessAttackEndsOnceCancelled()
	{
		GameObject hero = LevelScene.Start();
		ActionAttack aa = hero.GetComponent<ActionAttack>();
		aa.SetAttackDuration("normal_attack_01", -1f);
		aa.RequestAttack("normal_attack_01");
		Host.Run(3);
		aa.CancelAttack();
		// Run on a task with a time limit, so an attack that never ends fails the test instead of
		// hanging it.
		Assert.True(System.Threading.Tasks.Task.Run(() => Host.Run(3)).Wait(5000));
	}

	[Fact] // StateHandler disabled: its states end (the hit one gives the body back to physics); enabled again in the state it left, they begin again; an empty query tag is skipped
	public void ADisabledHeroEndsItsStatesAndBeginsThemAgainWhenEnabled()
	{
		GameObject hero = LevelScene.Start();
		Rigidbody2D rb = hero.GetComponent<Rigidbody2D>();
		StateHandler sh = hero.GetComponent<StateHandler>();
		// The empty tag must be skipped rather than matched.
		sh.stateQueries[0] = new StateHandler.StateQuery { query_name = "CanMove", state_tags = new[] { "", "idle", "move" } };
		LevelScene.Play(hero, "hit", "hit");
		Assert.True(rb.isKinematic);
		hero.SetActive(false);
		// The hit state makes the body kinematic; disabling the hero ends that state and hands the
		// body back to physics.
		Assert.False(rb.isKinematic);
		hero.SetActive(true);
		LevelScene.Play(hero, "idle", "idle");
		Assert.True(sh.QueryAction("CanMove"));
		hero.SetActive(false);
		hero.SetActive(true);
		LevelScene.Play(hero, "idle", "idle");
		float x = hero.transform.position.x;
		Input.SetAxis("joystick_move.x", 1f);
		Host.RunSeconds(0.5f);
		// Half a second of full input moves the hero between 0.8 and 1.1, so moving works again
		// after the second enable.
		Assert.InRange(hero.transform.position.x - x, 0.8f, 1.1f);
	}

	[Fact] // StateControlInput on a hero without ActionMove: no error each frame
	public void AHeroWithoutAMoveComponentRunsWithoutErrors()
	{
		World.Reset();
		LevelScene.Boot();
		Host.RegisterPrefab("Players/JesusPlayer", () => { GameObject h = LevelScene.Hero("JesusPlayer"); Object.DestroyImmediate(h.GetComponent<ActionMove>()); return h; });
		LevelScene.Load();
		Host.Run(3);
		// StateControlInput runs every frame and must cope without ActionMove.
		Assert.Empty(Host.exceptions);
	}

	[Fact] // A blow with no damage model (no attacker) still hits
	public void ABlowWithNoDamageModelHits()
	{
		GameObject hero = LevelScene.Start();
		GameObject z = Brute(b => { });
		Assert.True(z.GetComponentInChildren<DamageBox>().SetDamageData(new DamageData { damage = 10f, attackType = "trap", damageOrigin = hero.transform }));
		// Without an attacker model no power multiplier applies, so the full 10 is taken: 30 - 10
		// = 20.
		Assert.Equal(20f, z.GetComponent<ModelInfo>().GetFloat("health"));
		Assert.True(LevelScene.Anim(z).GetBool("hit"));
	}

	[Fact] // A pooled centurion used again gives back the weapons of its last use
	public void APooledCenturionUsedAgainHoldsOnlyItsNewWeapons()
	{
		LevelScene.Start();
		Host.RegisterPrefab("Weapons/knife", () => LevelScene.Weapon("knife", WeaponType.Throw, 5f));
		GameObject c = Brute(b => LevelScene.State<StateCenturion>(b, "centurion").weaponPathList = new[] { "Weapons/knife" }, "Zombies/centurion");
		Assert.Single(c.GetComponentsInChildren<HeroWeapon>(true));
		PoolManager.RecoverObject(c);
		Assert.Same(c, PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Zombies/centurion" }));
		// A reused centurion holds just one knife, not the one from its last use as well.
		Assert.Single(c.GetComponentsInChildren<HeroWeapon>(true));
	}

	class Exits : MonoBehaviour { public List<GameObject> left = new List<GameObject>(); void Left(GameObject go) { left.Add(go); } }

	[Fact] // A continuous sensor calls its exit callback once a sensed object leaves its area
	public void TheFatalitySensorCallsItsExitCallbackWhenAZombieLeaves()
	{
		GameObject hero = LevelScene.Start();
		hero.transform.position = Vector3.zero;
		Exits exits = new GameObject("exits").AddComponent<Exits>();
		SensorObject.GetSensorByName(hero, "FatalityRangeSensor").exitCB = new CallbackSimple { methodTarget = exits.gameObject, methodName = "Left" };
		GameObject z = Brute(b => b.GetComponent<StateIAMove>().forceBeginAtStart = false);
		Host.Run(30);
		// While the zombie stays in range, the exit callback is not called.
		Assert.Empty(exits.left);
		z.transform.position = new Vector3(5f, 0, 0);
		Host.Run(30);
		// The exit callback gets the DamageBox child the sensor saw, not the zombie root.
		Assert.Equal(new[] { z.GetComponentInChildren<DamageBox>().gameObject }, exits.left);
	}

	[Fact] // Special breads: items drawn by their configured odds, any weapon of the list
	public void TheBreadsSpecialDrawsItemsByTheirOddsAndAnyListedWeapon()
	{
		GameObject hero = LevelScene.Start();
		foreach (string p in new[] { "FX/itemfeedback_yellow", "Items/fish_03", "Items/axe", "Items/bat" })
			Host.RegisterPrefab(p, () => { GameObject i = new GameObject("item"); i.AddComponent<Animator>(); return i; });
		ModelInfo mi = hero.GetComponent<ModelInfo>();
		// With the fish odds tiny and the weapon odds at 1, every drawn item should be a weapon.
		mi.SetFloat("special_breads_prob_fish", 0.000001f); mi.SetFloat("special_breads_prob_weapon", 1f);
		mi.SetString("special_breads_weapon_list", "axe,bat"); mi.SetFloat("special_breads_num_items", 20f);
		hero.GetComponent<SetupCharacter>().GetSkeletal().SendMessage("SkelSpecialProj", new AnimationEvent { stringParameter = "FX/items" });
		Host.RunSeconds(2.5f);
		System.Func<string, int> count = n => System.Array.FindAll((Animator[])Object.FindObjectsOfType(typeof(Animator)), a => a.name == n && a.gameObject.activeSelf).Length;
		Assert.Equal(0, count("Items/fish_03"));
		// Spawned items are named by their spawn path, so all 20 must be axes or bats.
		Assert.Equal(20, count("Items/axe") + count("Items/bat"));
		Assert.NotEqual(0, count("Items/bat"));
	}
}

// The level as its scene and prefabs held it: the heroes' and a zombie's prefabs (SetupCharacter with
// its skeleton prefab, StateHandler with its queries, the states, ModelInfo, the Action modules), the
// loading screen, and the level scene (LevelLayers with its groups, a camera holding GameUI) under its levelFile.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LevelScene
{
	/// <summary>
	/// Hit boxes go on HeroLayer or ZombieLayer, and foot colliders on FootLayer. Every
	/// sensorLayers mask here is built as 1 &lt;&lt; one of these values.
	/// </summary>
	public const int HeroLayer = 8, ZombieLayer = 9, FootLayer = 10;
	public static GameManager.GameLevelData Level;

	/// <summary>
	/// Walks the path one segment at a time and reuses a child that already has that name, so later
	/// calls can hang more children off an existing branch. The components are added only to the
	/// last object. With a null parent the first segment always makes a new root, because nothing
	/// is searched, so two calls with the same root name give two roots.
	/// </summary>
	public static GameObject Go(GameObject parent, string path, params Type[] comps)
	{
		Transform t = parent ? parent.transform : null;
		foreach (string n in path.Split('/'))
		{
			Transform c = t ? t.FindChild(n) : null;
			if (!c) { c = new GameObject(n).transform; c.parent = t; }
			t = c;
		}
		foreach (Type ty in comps) t.gameObject.AddComponent(ty);
		return t.gameObject;
	}
	public static T Add<T>(GameObject parent, string path) where T : Component { return Go(parent, path, typeof(T)).GetComponent<T>(); }

	static List<K> L<K>(params K[] items) { return new List<K>(items); }
	static StateHandler.StateQuery Q(string name, params string[] tags) { return new StateHandler.StateQuery { query_name = name, state_tags = tags }; }
	/// <summary>
	/// Tags are assigned after AddComponent returns. With no tags the state gets an empty array.
	/// </summary>
	public static T State<T>(GameObject go, params string[] tags) where T : ControllerState { T s = go.AddComponent<T>(); s.state_tags = tags; return s; }

	public static ModelInfo Model(GameObject go, Dictionary<string, float> floats, params string[] flags)
	{
		// Reuses an existing ModelInfo, so a prefab can go through Model more than once. Keys and
		// values are appended to parallel lists and must stay index-aligned. A key given twice is
		// appended twice.
		ModelInfo mi = go.GetComponent<ModelInfo>() ?? go.AddComponent<ModelInfo>();
		foreach (KeyValuePair<string, float> f in floats) { mi.default_floats_k.Add(f.Key); mi.default_floats_v.Add(f.Value); }
		// Flags are only ever stored as true.
		foreach (string f in flags) { mi.default_bools_k.Add(f); mi.default_bools_v.Add(true); }
		return mi;
	}

	public static AttackParameters Attack(string type, float damage, string socket = "attack_socket")
	{
		// A zero duration and a 0.8 x 0.8 box around the socket. The hero tests place targets 0.6
		// in front so they fall inside this box.
		return new AttackParameters {
			atttackType = type, attackSocket = socket, damageAmmount = damage, attackDuration = 0f,
			attackZone = new SensorInfo { sensorType = SensorType.Box, sensorSize = new Vector2(0.8f, 0.8f) },
		};
	}

	// The skeleton prefab: Animator, SkeletalSprite, bones (sockets) and the hit/foot colliders.
	public static GameObject Skeleton(int hitLayer)
	{
		GameObject skel = new GameObject("skel");
		skel.AddComponent<Animator>();
		SkeletalSprite sk = skel.AddComponent<SkeletalSprite>();
		sk.spriteList.Add(new SkeletalSprite.SpriteInfo { sprite = new Sprite() });
		BoneTip root = Add<BoneTip>(skel, "bones/b_root");
		// The root bone draws sprite 0, the only sprite in spriteList.
		root.spriteIdx = 0;
		foreach (string s in new[] { "weapon", "attack_socket", "throw_socket", "ki_socket", "fx_hit_common", "gauge_socket", "damage_socket" })
		{
			BoneTip b = Add<BoneTip>(root.gameObject, s);
			b.parentBone = root; root.children_bone.Add(b);
			// Only attack_socket and throw_socket sit 0.4 forward, and every socket is 0.5 up. The
			// knife fan test measures its angles from the thrower's position + (0.4, 0.5).
			b.bone_pos = new Vector2(s == "attack_socket" || s == "throw_socket" ? 0.4f : 0f, 0.5f);
		}
		GameObject hit = Go(skel, "collisions/HitBox", typeof(BoxCollider2D), typeof(DamageBox));
		// The hit box is lifted to the sockets' height, on the layer the opposing side's sensors
		// scan.
		hit.layer = hitLayer; hit.transform.localPosition = new Vector3(0, 0.5f, 0);
		GameObject foot = Go(skel, "collisions/FootCollider", typeof(BoxCollider2D));
		foot.layer = FootLayer; foot.GetComponent<BoxCollider2D>().size = new Vector2(0.4f, 0.2f);
		return skel;
	}

	static SetupCharacter Character(GameObject go, GameObject skel)
	{
		SetupCharacter sc = go.AddComponent<SetupCharacter>();
		sc.prefabSkel = skel; sc.controller = new RuntimeAnimatorController();
		// Zero gravity, so the 2D bodies stay on the ground plane instead of falling.
		go.AddComponent<Rigidbody2D>().gravityScale = 0f;
		return sc;
	}

	public static ActionDamage Damage<T>(GameObject go) where T : ActionDamage
	{
		T d = go.AddComponent<T>();
		// Filled in so none of these fields is left null when damage is applied.
		d.genericDamageFilter = new DamageFilter { fxSpawnInfo = new SpawnInfo() };
		d.hardDamageRumble = new FollowTarget.RumbleData(); d.softDamageRumble = new FollowTarget.RumbleData();
		return d;
	}

	public static GameObject Hero(string name)
	{
		GameObject skel = Skeleton(HeroLayer);
		SensorObject fat = Add<SensorObject>(skel, "FatalityRangeSensor");
		// Detects only zombies, within a radius of 1.
		fat.sensorName = "FatalityRangeSensor"; fat.enterCB = new CallbackSimple(); fat.sensorLayers = 1 << ZombieLayer;
		fat.sensorInfo = new SensorInfo { sensorType = SensorType.Circle, sensorRadius = 1f };
		GameObject go = new GameObject(name) { tag = "Player" };
		Model(go, new Dictionary<string, float> { { "health", 100f } }, "isPlayer");
		// attack_open starts at -1. The melee test expects 0 once the first attack has begun.
		go.GetComponent<ModelInfo>().default_ints_k.Add("attack_open"); go.GetComponent<ModelInfo>().default_ints_v.Add(-1);
		Character(go, skel);
		go.AddComponent<StateHandler>().stateQueries = new[] {
			Q("CanMove", "idle", "move"), Q("CanStartAttack", "idle", "move"), Q("CanStartThrow", "idle", "move"),
			Q("IsSpecialAttack", "special"), Q("IsWeaponAttack", "weapon_attack"), Q("CanCharge", "attack"),
			Q("CanReleaseCharge", "charging"), Q("CanNotBeHit", "dead", "fatality", "special"), Q("IsDead", "dead"),
			Q("IsSwitchingOut", "switch_out"), Q("IsSwitchingDeath", "switch_death"), Q("IsSwitchingIn", "switch_in"),
			Q("DuelIdle", "duel_idle"), Q("IsAttacking", "attack") };
		// Two units per second sideways and one vertically. A full joystick for 0.5 s moves the
		// hero about 1 unit.
		State<StateControlInput>(go).moveSpeed = new Vector2(2f, 1f);
		StateAttack at = State<StateAttack>(go, "attack", "weapon_attack", "special", "charging"); at.maxChain = 3;
		State<StateHit>(go, "hit"); State<StateDead>(go, "dead"); State<StateFatalityKill>(go, "fatality"); State<StateDuel>(go, "duel_idle");
		go.AddComponent<ActionMove>();
		ActionAttack aa = go.AddComponent<ActionAttack>();
		// A chain of up to three hits, dealing 10, 10 and then 20. A zombie's 30 health drops to
		// 20 after the first hit.
		aa.attackList = L(Attack("normal_attack_01", 10f), Attack("normal_attack_02", 10f), Attack("normal_attack_03", 20f));
		aa.sensorLayers = 1 << ZombieLayer;
		ActionThrow th = go.AddComponent<ActionThrow>(); th.throw_socket = "throw_socket"; th.sensorLayers = 1 << ZombieLayer;
		Damage<ActionDamagePlayer>(go);
		go.AddComponent<GameElement>();
		return go;
	}

	// A zombie prefab: moves to the hero with StateIAMove, attacks, is hit, dies and is recycled.
	public static GameObject Zombie() { return Zombie<ActionDamageEnemy>("zombie"); }
	public static GameObject Zombie<D>(string name) where D : ActionDamage
	{
		GameObject go = new GameObject(name) { tag = "Zombie" };
		Model(go, new Dictionary<string, float> { { "health", 30f } });
		// A kill is worth 100 points, and the spawner test expects exactly that after one kill.
		go.GetComponent<ModelInfo>().default_ints_k.Add("killPoints"); go.GetComponent<ModelInfo>().default_ints_v.Add(100);
		Character(go, Skeleton(ZombieLayer));
		go.AddComponent<StateHandler>().stateQueries = new[] { Q("IsDead", "dead"), Q("IsAttacking", "attack"), Q("CanNotBeHit", "dead") };
		// Makes the zombie start walking to the hero without being told to. The duel and AI
		// prefabs turn this off.
		State<StateIAMove>(go).forceBeginAtStart = true;
		State<StateAttack>(go, "attack").maxChain = 1;
		// Death lasts 1 s and the blink before recycling lasts 1 s. Kill waits 1.1 s for each.
		State<StateHit>(go, "hit"); State<StateDead>(go, "dead").dead_time = 1f; State<StateBlink>(go, "blink").respawn_time = 1f;
		go.AddComponent<ActionMove>();
		ActionAttack aa = go.AddComponent<ActionAttack>();
		aa.attackList = L(Attack("zombie_bite", 10f)); aa.sensorLayers = 1 << HeroLayer;
		Damage<D>(go);
		go.AddComponent<GameElement>();
		return go;
	}

	// A weapon prefab: held in the weapon socket, or thrown as a Projectile whose rig carries the damage socket.
	public static GameObject Weapon(string name, WeaponType type, float damage)
	{
		GameObject go = new GameObject(name);
		// The thrown weapon hits with its own attack, named "proj_" + name, from the damage_socket
		// of its own rig.
		HeroWeapon hw = go.AddComponent<HeroWeapon>(); hw.weaponType = type; hw.attackInfo = Attack("proj_" + name, damage, "damage_socket");
		// At speed 4 a projectile covers 1.6 units in 0.4 s, enough to reach a zombie 1.5 away.
		Projectile p = go.AddComponent<Projectile>(); p.speed = 4f; p.destroyOnHit = true;
		Add<BoneTip>(Go(go, "skel", typeof(Animator), typeof(SkeletalSprite)), "bones/damage_socket");
		return go;
	}

	// The duel bonus level's zombie as its scene holds it: armed, still until the duel, shooting half a second after it opens.
	public static GameObject DuelZombie()
	{
		GameObject z = Armed(Zombie()); z.name = "ZombieDuel"; z.transform.position = new Vector3(2f, 0, 0);
		// The duel zombie stands still until the duel instead of walking to the hero.
		z.GetComponent<StateIAMove>().forceBeginAtStart = false;
		// Both ends are 0.5, so the zombie always fires exactly 0.5 s after the duel opens.
		State<StateDuel>(z, "duel_idle").duelTimeRange = new Vector2(0.5f, 0.5f);
		return z;
	}
	// The hero armed with the pistol the duel's zombie draws too.
	public static void ArmHero()
	{
		// Registered under the same path RegisterPrefabs uses, and called after Boot, so this
		// armed hero is the one the level loads.
		Host.RegisterPrefab("Players/JesusPlayer", () => Armed(Hero("JesusPlayer")));
		Host.RegisterPrefab("Weapons/pistol", () => Weapon("pistol", WeaponType.Shoot1Hand, 0f));
	}
	static GameObject Armed(GameObject character) { character.GetComponent<ModelInfo>().default_strings_k.Add("weapon.path"); character.GetComponent<ModelInfo>().default_strings_v.Add("Weapons/pistol"); return character; }
	/// <summary>
	/// Gives up after 900 frames and then asserts, so a duel that never opens fails the test
	/// instead of hanging it.
	/// </summary>
	public static void UntilDuelOpens() { for (int i = 0; i < 900 && !LevelManager.IsDuelOpen(); i++) Host.Step(); Xunit.Assert.True(LevelManager.IsDuelOpen()); }

	// A pickup prefab: ItemCapturable calling captureCallback on the hero whose FootCollider touches it, with a power-up FX.
	public static GameObject Item(string callback, string key, int value)
	{
		GameObject go = new GameObject("item") { tag = "Item" };
		go.AddComponent<ModelInfo>().default_ints_k.Add(key); go.GetComponent<ModelInfo>().default_ints_v.Add(value);
		go.AddComponent<BoxCollider2D>().isTrigger = true;
		go.AddComponent<Animator>(); go.AddComponent<GameElement>();
		ItemCapturable ic = go.AddComponent<ItemCapturable>();
		// The FX path matches the "FX/powup" prefab registered in RegisterPrefabs.
		ic.captureCallback = callback; ic.fxSpawnInfo = new SpawnInfo { spawnPath = "FX/powup" };
		return go;
	}

	static GameObject PowerUpFX()
	{
		GameObject go = new GameObject("powup");
		go.AddComponent<Animator>();
		// Invencible and NoInvencible are the names notified when the 1 s effect begins and ends.
		FX fx = go.AddComponent<FX>(); fx.notifyBeginFx = "Invencible"; fx.notifyEndFx = "NoInvencible"; fx.fx_duration = 1f;
		return go;
	}

	static GameObject LoadingScreenPrefab()
	{
		GameObject go = new GameObject("loading_screen");
		go.AddComponent<Animator>();
		go.AddComponent<LoadingScreen>();
		Add<TextMesh>(go, "loading_text").text = "loading";
		Add<mUILayout>(go, "curtain/curtain_drops");
		return go;
	}

	static mUIButton Button(GameObject ui, string path, string name)
	{
		mUIButton b = Go(ui, path, typeof(mUILayout)).AddComponent<mUIButton>();
		b.but_name = name; b.screenZones = new List<Rect>();
		return b;
	}

	public static GameUI GameUIObject(GameObject parent)
	{
		GameObject ui = Go(parent, "GameUI");
		foreach (string p in new[] { "time_pnl/time_counter", "pts_pnl/pts_counter", "combochain_counter/combochain_num", "launch_bt/n_projectiles" })
			Add<mUICounter>(ui, p);
		Add<Animator>(ui, "pts_pnl"); Add<SpriteRenderer>(ui, "atack_bt");
		Add<SpriteRenderer>(ui, "equip_bt/sockets/icon_socket/equip_bt_sprite");
		foreach (string p in new[] { "combochain_counter", "launch_bt", "panel_relic", "panel_objective", "panel_objective/panel_objective_lbl" }) Add<mUILayout>(ui, p);
		Add<SpriteRenderer>(ui, "combochain_counter/combochain_grade_lbl");
		Add<SpriteRenderer>(ui, "panel_relic/panel_relic_icon"); Add<SpriteRenderer>(ui, "panel_relic/panel_bg");
		Add<Animator>(ui, "panel_objective"); Add<TextMesh>(ui, "panel_objective/panel_objective_lbl");
		foreach (string s in new[] { "kame", "ki", "rain", "breads", "explosion", "fire" })
		{
			// Each special button reads the charge float named after it from the hero's model.
			Button(ui, "special_" + s + "_bt", "special_" + s + "_bt").gameObject.AddComponent<UIChargeButton>().chargeValueName = "special_" + s + "_charge";
			Add<SpriteRenderer>(ui, "special_" + s + "_bt/sprites/b_charge_sprite");
		}
		foreach (string bar in new[] { "health_bar", "health_boss_bar" })
		{
			Add<HealthUIBar>(ui, bar);
			foreach (string s in new[] { "b_health_sprite", "b_name_sprite", "b_icon_sprite" }) Add<SpriteRenderer>(ui, bar + "/sprites/" + s);
		}
		Add<Animator>(ui, "health_bar/panel_icons_cont");
		Add<SpriteRenderer>(ui, "flash_screen");
		Add<Animator>(ui, "duel_countdown_anim");
		Add<Animator>(ui, "msg_end_lvl"); Go(ui, "msg_end_lvl/msg_end_lvl_txt", typeof(TextMesh), typeof(LocalizeText));
		// Starts hidden. The game over test expects it to be shown when the last hero dies.
		Go(ui, "game_over_background").SetActive(false);
		Go(ui, "multiX_lbl", typeof(SpriteRenderer), typeof(Animator));
		Button(ui, "pause_bt", "pause_bt");
		foreach (string side in new[] { "duel_score_player", "duel_score_enemy" })
			for (int i = 0; i < 3; i++) Go(ui, "duel_score/" + side + "/point_" + i);
		Add<SpriteRenderer>(ui, "duel_fade"); Go(ui, "duel_bt"); Go(ui, "fatality_backdrop/fatality_focus");
		mUIJoystick joy = Add<mUIJoystick>(ui, "joystick"); joy.joystickName = "joystick_move"; joy.screenZones = new List<Rect>();
		GameUI gui = ui.AddComponent<GameUI>();
		gui.characters = L(new GameUI.charHealthBarUI()); gui.multiX_sprites_list = L(new Sprite(), new Sprite());
		gui.combochainGradeStamps = new Sprite[0]; gui.relicBackgrounds = new[] { new Sprite(), new Sprite() };
		// These panels start hidden once their children are built. The duel test expects the level
		// to show duel_score again.
		foreach (string p in new[] { "duel_score", "duel_fade", "duel_bt", "fatality_backdrop", "panel_relic", "panel_objective", "multiX_lbl", "msg_end_lvl" })
			ui.transform.FindChild(p).gameObject.SetActive(false);
		return gui;
	}

	// The menus the level opens (empty panels), in the menu scene that stays, hidden, under the level.
	static void Menus()
	{
		GameObject menu = new GameObject("MainMenu");
		foreach (string m in new[] { "Menu.PostGame", "Menu.GameOver", "Menu.Continue", "Menu.GamePause", "Menu.BonusEndPrize",
			"Menu.DimLayer", "Menu.CoinCounter", "Menu.StarCounter", "Menu.SettingsButton", "Menu.SoulsBar", "Menu.MapGalilea" })
			Go(menu, m).SetActive(false);
		Add<MapSpotLevel>(menu, "Menu.MapGalilea/map_container/map_spots/map_spot_lvl_spevent");
		menu.AddComponent<MainMenu>();
	}

	// LevelLayers with the groups the elements' tags enter, and a camera holding GameUI (CameraAdaptable gives GameUI to the main camera).
	static void LevelSceneBuild()
	{
		LayerManager lm = new GameObject("LevelLayers").AddComponent<LayerManager>();
		lm.layerGroups = new List<LayerManager.LayerGroupInfo>();
		foreach (string[] g in new[] { new[] { "Heros", "Player" }, new[] { "Zombies", "Zombie" }, new[] { "Items", "Item" }, new[] { "Bosses", "Boss" } })
		{
			Go(lm.gameObject, g[0]);
			// An element goes into the group whose tag it carries, on the GamePlane sorting layer
			// and ordered by height. The rig test expects a lower zombie to get a higher
			// sortingOrder.
			lm.layerGroups.Add(new LayerManager.LayerGroupInfo { _type = g[0], _tags = new[] { g[1] }, _layer = "GamePlane", _orderByHeight = true });
		}
		GameObject cam = Go(null, "Main Camera", typeof(Camera));
		// GameUI is built under the camera before CameraAdaptable is added.
		GameUIObject(cam);
		cam.AddComponent<CameraAdaptable>();
	}

	/// <summary>
	/// The shared level objects are built before the test's own scene callback, so that callback
	/// can already find LevelLayers/Heros and its groups.
	/// </summary>
	public static void RegisterLevelScene(string file, Action scene) { Host.RegisterScene(file, () => { LevelSceneBuild(); if (scene != null) scene(); }); }

	// The prefabs the level loads by their Resources paths.
	public static void RegisterPrefabs()
	{
		Host.RegisterPrefab("UI/loading_screen", LoadingScreenPrefab);
		Host.RegisterPrefab("Players/JesusPlayer", () => Hero("JesusPlayer"));
		Host.RegisterPrefab("Players/JudasPlayer", () => Hero("JudasPlayer"));
		Host.RegisterPrefab("Zombies/zombie", Zombie);
		// A coin adds 5 through UpdateCoinsScore.
		Host.RegisterPrefab("Items/coin", () => Item("UpdateCoinsScore", "coins", 5));
		Host.RegisterPrefab("FX/powup", PowerUpFX);
	}

	// Registers the prefabs and boots the game as the player does, then takes the game's level id (level changes
	// what a test is about) and registers its scene under the level's file.
	public static void Boot(Action<GameManager.GameLevelData> level = null, Action scene = null, int id = 1)
	{
		// These statics outlive a World.Reset, so they are put back before every boot. Tests that
		// want a boost weapon set boostWeapon after Boot.
		MainMenu.boostWeapon = -1;
		LevelManager.isDoingSwitchChar = false; LevelManager.level_loaded = false;
		RegisterPrefabs();
		GameManager.current_level_data = null;
		Host.StartScene("MainMenuScene", () => {
			GameObject cam = Go(null, "Main Camera", typeof(Camera)); cam.tag = "MainCamera";
			// Only the menu camera carries the MainCamera tag. The level camera built in
			// LevelSceneBuild has none.
			cam.AddComponent<CameraAdaptable>().safeZone = new Vector2(6.4f, 3.6f);
			Menus();
		});
		// One frame lets the menu scene start before the level data is read.
		Host.Step();
		UseLevel(id, level, scene);
	}

	public static void UseLevel(int id, Action<GameManager.GameLevelData> level, Action scene)
	{
		Level = GameManager.GetLevelData(id);
		// The test edits the level data before its scene is registered, so a changed levelFile is
		// the one used.
		if (level != null) level(Level);
		RegisterLevelScene(Level.levelFile, scene);
	}

	// GameManager.LoadLevel as the map does, the loading curtain playing its destroy clip once asked, until the level runs.
	public static GameObject Load()
	{
		// Runs the load on the camera's CameraAdaptable, since LevelScene is static and cannot
		// start a coroutine itself.
		CameraAdaptable.cam_t.GetComponent<CameraAdaptable>().StartCoroutine(GameManager.LoadLevel(Level.levelID));
		// At most 300 frames. After that the hero may be null and the test's own assertions fail.
		for (int i = 0; i < 300 && !LevelManager.level_loaded; i++)
		{
			GameObject ls = GameManager.current_loading_screen;
			// Holds the curtain at the end of its idle clip until "destroy" is set, then at the
			// end of its destroy clip, so the loading screen can finish without real animation
			// clips.
			if (ls) ls.GetComponent<Animator>().SetState(0, ls.GetComponent<Animator>().GetBool("destroy") ? "base.destroy_FX" : "base.idle_FX", "", 1f);
			Host.Step();
		}
		GameObject hero = LevelManager.game_player;
		// The hero is put in idle so the StateHandler queries for idle, such as CanMove and
		// CanStartAttack, hold from the first frame.
		if (hero) Play(hero, "idle", "idle");
		return hero;
	}

	public static GameObject Start(Action<GameManager.GameLevelData> level = null, Action scene = null)
	{
		World.Reset();
		Boot(level, scene);
		return Load();
	}

	// After each test: no script raised, and the level's statics that outlive the world are left as the menus find them.
	public static void End()
	{
		// Clears the statics that would make the next test start paused or mid-level. It then
		// fails the test if any script raised an exception recorded by Host.
		TimeManager.pause_game = false; GameManager.current_level_data = null; LevelManager.level_loaded = false;
		Xunit.Assert.Empty(System.Linq.Enumerable.Select(Host.exceptions, e => e.GetType().Name + ": " + e.Message + e.StackTrace));
	}

	public static Animator Anim(GameObject character) { return character.GetComponent<SetupCharacter>().GetAnimator(); }
	// Puts the character's controller in a state (what a transition would do), then runs a frame.
	public static void Play(GameObject character, string state, string tag, float time = 0f)
	{
		// States are addressed as "base.<state>". A time of 1 puts the clip at its end, so its
		// end-of-clip logic runs on the next frame.
		Anim(character).SetState(0, "base." + state, tag, time);
		Host.Step();
	}
	/// <summary>
	/// The button is held for one frame and released for another, so both the press and the release
	/// are seen, in separate frames.
	/// </summary>
	public static void Press(string button) { Input.SetButton(button, true); Host.Step(); Input.SetButton(button, false); Host.Step(); }
}

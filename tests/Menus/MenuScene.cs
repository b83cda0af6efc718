// The menu scene and the loading screen as the project's assets held them, built for the menu tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Menus {

/// <summary>
/// Builds and reads the menu scene. Every lookup path is relative to the main camera's "MainMenu"
/// child.
/// </summary>
public static class MenuScene
{
	public static GameObject Menu { get { return Camera.main.transform.FindChild("MainMenu").gameObject; } }
	public static GameObject Panel(string name) { return Camera.main.transform.FindChild("MainMenu/" + name).gameObject; }
	public static Transform Find(string path) { return Camera.main.transform.FindChild("MainMenu/" + path); }
	public static string Text(string path) { return Find(path).GetComponent<TextMesh>().text; }
	public static bool Open(string name) { return MainMenu.IsMenuOpen(name); }
	public static void Click(string panel, string handler, object arg = null) { Panel(panel).SendMessage(handler, arg); }
	// No script failed (the engine logs a script's exception and goes on).
	public static void NoErrors() { Xunit.Assert.Empty(Host.exceptions.Select(e => e.GetType().Name + ": " + e.Message + e.StackTrace)); }

	// Boots as the player does (the menu scene with the camera → GameManager, MainMenu), with the menus given
	// (name → children "path:codes"; see Kid) besides the map, counters and dim layers every menu scene holds;
	// managers changes what a test is about in the managers GameManager made.
	public static void Boot(Action<GameManager> managers = null, Action<Transform> menus = null)
	{
		// Statics outlive a test, so they are reset before anything wakes.
		ResetStatics();
		// The loading screen's controller needs its Animator, a text and the curtain's layout.
		Host.RegisterPrefab("UI/loading_screen", () => {
			GameObject l = new GameObject("loading_screen");
			l.AddComponent<Animator>();
			l.AddComponent<LoadingScreen>();
			Kid(l.transform, "loading_text:T", "curtain/curtain_drops:Y");
			return l;
		});
		// The scene is built inside Host.Build, after the camera exists.
		Action scene = () => {
			Transform map = Map();
			GameObject mm = new GameObject("MainMenu");
			mm.AddComponent<MainMenu>().menuMusic = new AudioClip { name = "menu_music" };
			Transform t = mm.transform;
			map.parent = t;
			foreach (string dim in new[] { "Menu.DimLayer", "Menu.DimLayerBonus", "Menu.DimLayerTutorial", "Menu.DimLayerSpecial" })
				Kid(t, "-" + dim);
			Kid(t, "-Menu.CoinCounter/coin_counter_panel/coin_counter:C", "Menu.CoinCounter/coin_counter_panel/coin_icon:S",
				"Menu.CoinCounter/-coin_offer_discount/coin_offer_discount_lbl_0:T", "Menu.CoinCounter/coin_buy_bt:B",
				"-Menu.StarCounter/star_counter_panel/star_counter:C", "-Menu.SettingsButton", "-Menu.ProfileButton/profile_bt:B", "Menu.ProfileButton/profile_bt/button_text:T",
				"-Menu.SoulsBar/souls_saved_panel/souls_bar_fill:S", "Menu.SoulsBar/souls_saved_panel/souls_bar_day:S");
			Find(t, "Menu.ProfileButton").gameObject.AddComponent<MenuPanelProfileButton>();
			Kid(t, "-Menu.SplashScreen/fb_button");
			Find(t, "Menu.SplashScreen").gameObject.AddComponent<MenuPanelSplashScreen>();
			MenuPanel<MenuPanelUserProfile>(t, "Menu.UserProfile", null).defaultUserImages = new[] { new Sprite { name = "user_fb" }, new Sprite { name = "user_0" }, new Sprite { name = "user_1" } };
			MenuPanel<MenuPanelDailyKills>(t, "Menu.DailyKills", "souls_saved_panel/souls_bar_fill:S souls_saved_panel/souls_bar_day:S souls_saved_panel_lbl:T souls_saved_timebar_lbl:T "
				+ string.Join(" ", Enumerable.Range(1, 5).Select(d => string.Format("panel_day{0}_perk/day_perk_icon:S panel_day{0}_perk/panel_info_text:T panel_day{0}_perk/panel_perk/piece:S panel_day{0}_perk/panel_info_bg/bg:S panel_day{0}_perk/day_tittle:T panel_day{0}_perk/day_perk_done", d))),
				p => p.soulsDayIcons = Enumerable.Range(1, 5).Select(d => new Sprite { name = "day_" + d }).ToArray());
			Panels(t);
			if (menus != null) menus(t);
		};
		// The first scene is the menu scene itself, with the camera (its name is the loaded level's as it wakes).
		Host.RegisterScene("MainMenuScene", scene);
		// The menu scene is built by Build below, so starting it runs nothing.
		Host.StartScene("MainMenuScene", () => { });
		Host.Build(() => {
			GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
			cam.AddComponent<Camera>();
			// The safe zone is the map piece's size in units: 1152x648 pixels at 180 per unit.
			cam.AddComponent<CameraAdaptable>().safeZone = new Vector2(6.4f, 3.6f);
			scene();
		});
		// managers runs after GameManager exists and before the first step.
		if (managers != null) managers(GameManager.GetManagerObject().GetComponent<GameManager>());
		// Each pair is [object, former parent]. The list is static and must be cleared, or the
		// next Boot would reparent objects from this one.
		foreach (Transform[] l in loose) l[0].parent = l[1];
		loose.Clear();
		Host.Step();
	}

	// A level of the game played from this menu scene with LevelScene's prefabs and level scene, then GameManager.LoadLevel
	// as the pre-game's play. Answers the hero.
	public static GameObject InLevel(Action<GameManager.GameLevelData> level = null, Action scene = null)
	{
		BootLevel(level, scene);
		return LevelScene.Load();
	}
	/// <summary>
	/// id defaults to level 1.
	/// </summary>
	public static void BootLevel(Action<GameManager.GameLevelData> level = null, Action scene = null, int id = 1)
	{
		World.Reset();
		LevelScene.RegisterPrefabs();
		Boot();
		LevelScene.UseLevel(id, level, scene);
	}

	// The loading screen's curtain as its controller plays it: closed (idle), then, once asked to go, gone.
	public static void PassLoading()
	{
		for (int i = 0; i < 10 && !GameManager.current_loading_screen; i++) Host.Step();
		Animator a = GameManager.current_loading_screen.GetComponent<Animator>();
		// Idle lets the controller go on until it sets "destroy".
		a.SetState(0, "base.idle_FX", "", 0f);
		// Each wait is capped at 10 steps.
		for (int i = 0; i < 10 && !a.GetBool("destroy"); i++) Host.Step();
		a.SetState(0, "base.destroy_FX", "", 1f);
		Host.Run(3);
	}

	// The statics the game keeps between scenes, as a fresh start of the program has them.
	static void ResetStatics()
	{
		MainMenu.showReminderReview = MainMenu.showEndGameScreen = MainMenu.blockInput = false;
		MainMenu.last_level_completed = MainMenu.openedNextLevel = false;
		// -1 means no level selected and no weapon bought; the pre-game closes on it.
		MainMenu.last_selected_level = MainMenu.boostWeapon = -1;
		// pending_menu is private. If it is renamed, GetField answers null and SetValue throws.
		typeof(MainMenu).GetField("pending_menu", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
		GameManager.load_menu_panel = GameManager.selected_tab = string.Empty;
		GameManager.last_relic_collection_award = GameManager.last_training_unlocked = -1;
		GameManager.current_level_data = null;
		GameManager.current_loading_screen = null;
		GameManager.showAds = true;
		LevelManager.is_level_ended = false;
	}

	// The map of Galilea: the scroll zone, its layout, the spots of levels 0, 1, the miracle 5, the tutorial and the special event.
	// It is awake when the scene loads (the splash then hides it): its mini character wakes before it.
	static Transform Map()
	{
		GameObject mini = new GameObject("map_char_selected");
		// The mini character is coded before it has a parent, so 'O' leaves it out of loose. It is
		// parented below, after it has woken.
		Code(mini, 'O');
		Transform map = new GameObject("Menu.MapGalilea").transform;
		// The lvl_num and boss_num counters hang straight off the map, not off map_container.
		Kid(map, "map_container/map_layout/map_piece:S", "map_container/map_newstage:A", "map_container/-map_specialstage", "spot_lvl_num:C", "spot_boss_num:C");
		mini.transform.parent = Find(map, "map_container");
		// No texture is needed: only the rect and the 180 pixels per unit set the size, 6.4x3.6
		// units.
		Find(map, "map_container/map_layout/map_piece").GetComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 1152, 648), new Vector2(0.5f, 0.5f), 180);
		MapZoomScroll zoom = map.gameObject.AddComponent<MapZoomScroll>();
		// 25 thumbs, thumb_0 to thumb_24.
		zoom.spotTypeThumbs = Enumerable.Range(0, 25).Select(i => new Sprite { name = "thumb_" + i }).ToArray();
		zoom.normalSpot = new Sprite { name = "normal" }; zoom.blockedSpot = new Sprite { name = "blocked" };
		zoom.miracleSpot = new Sprite { name = "miracle" };
		// The key is the object's name and the value its levelID. -1001 is the tutorial and 10000
		// the special event, opened by "level.10000".
		foreach (KeyValuePair<string, int> spot in new Dictionary<string, int> { { "map_spot_lvl_0", 0 }, { "map_spot_lvl_1", 1 },
			{ "map_spot_lvl_5", 5 }, { "map_spot_tut_01", -1001 }, { "map_spot_lvl_spevent", 10000 } })
		{
			GameObject s = Kid(map, "map_container/map_spots/" + spot.Key + ":SB");
			// Stars start hidden.
			Kid(s.transform, "map_spot_thumb:S", "-map_spot_star_0", "-map_spot_star_1", "-map_spot_star_2");
			s.AddComponent<MapSpotLevel>().levelID = spot.Value;
		}
		return map;
	}

	/// <summary>
	/// Shared by the pre-game, game-over and pause panels. It ends in a space so more specs can
	/// follow.
	/// </summary>
	const string Objective = "panel_objective_list/panel_objective_info:Y panel_objective_list/panel_objective_info/mission_description:T panel_objective_list/panel_objective_info/mission_bg:S "
		+ "panel_objective_list/panel_objective_info/mission_bg_corner_ul:S panel_objective_list/panel_objective_info/mission_bg_corner_dl:S panel_objective_list/panel_objective_info/mission_bg_corner_ur:S "
		+ "panel_objective_list/panel_objective_info/mission_bg_corner_dr:S panel_objective_list/panel_objective_info/mission_done panel_objective_list/panel_objective_info/mission_fail ";
	/// <summary>
	/// Each("a_{0}", 3) gives "a_0 a_1 a_2 ", with a trailing space for the next spec.
	/// </summary>
	static string Each(string format, int n) { return string.Join(" ", Enumerable.Range(0, n).Select(i => string.Format(format, i))) + " "; }
	/// <summary>
	/// Sprites("grade_", 5) gives grade_0 to grade_4.
	/// </summary>
	static Sprite[] Sprites(string name, int n) { return Enumerable.Range(0, n).Select(i => new Sprite { name = name + i }).ToArray(); }

	// The menu scene's panels with the children their code looks up.
	static void Panels(Transform m)
	{
		// Three offer slots are built; a level may fill fewer.
		MenuPanel<MenuPanelPreGame>(m, "Menu.PreGame", "panel_title:L panel_stars/star_0 panel_stars/star_1 panel_stars/star_2 " + Objective
			+ Each("panel_weapon_offer/panel_weapon_{0}:BA panel_weapon_offer/panel_weapon_{0}/weapon_select_icon:S panel_weapon_offer/panel_weapon_{0}/weapon_price:TY panel_weapon_offer/panel_weapon_{0}/weapon_locked_icon panel_weapon_offer/panel_weapon_{0}/weapon_price_coin", 3)
			+ "panel_bonus_objective/bonus_coins/bonus_coin_num:L panel_bonus_objective/bonus_coins/bounus_coin_icon panel_bonus_objective/bonus_coins/bonus_coin_info "
			+ "panel_bonus_prices/panel_bonusprices_0/perk_icon:S panel_bonus_prices/panel_bonusprices_0/bonus_price_lbl:T");
		GameObject strip = MenuPanel<MenuPanelRecordStrip>(m, "Menu.RecordStrip", "record_strip:YX record_strip/panel_social_fb_bt:OY record_strip/panel_social_gc_bt:O "
			+ "record_strip/friend_records/record_panel_tmpl:Y record_strip/friend_records/record_panel_tmpl/menu_records_pos:T record_strip/friend_records/record_panel_tmpl/menu_records_pts:T "
			+ "record_strip/friend_records/record_panel_tmpl/menu_records_name:T record_strip/friend_records/record_panel_tmpl/menu_records_thumb:S record_strip/menu_records_inside "
			+ "record_strip/own_record_panel/menu_records_own_thumb:SY record_strip/own_record_panel/menu_records_own_name:T record_strip/own_record_panel/menu_records_own_pts:T record_strip/own_record_panel/menu_records_own_pos:T").gameObject;
		// The strip panel also gets its own Animator. Its social buttons are 'O' and wait in loose
		// until Boot reattaches them.
		Code(strip, 'A');
		MenuPanel<MenuPanelMiracleInfo>(m, "Menu.MiracleInfo", "miracle_img:S miracle_info_panel/miracle_bt_work:B miracle_info_panel/miracle_buy_panel/miracle_bt_buy:B "
			+ "miracle_info_panel/star_counter_panel/star_target_counter:C miracle_info_panel/star_counter_panel/star_user_counter:C miracle_info_panel/miracle_info_lbl:T",
			p => p.miracleThumbs = new[] { new MenuPanelMiracleInfo.MiracleThumbInfo { levelID = 5, buyCoins = 500, labelID = "miracle_water", pendingThumb = new Sprite(), workedThumb = new Sprite { name = "worked" } } });
		MenuPanel<MenuPanelCoinShop>(m, "Menu.CoinShop", "advice_ads_lbl processing_bar:S processing_bar/processing_txt:T processing_bar/coin_icon_lt processing_bar/coin_icon_rt panel_title -panel_offer/offer_timebar_lbl:T "
			+ Each("-coin_offer_{0}_discount/coin_offer_{0}_discount_lbl_0:T panel_coin_offer_{0}/coin_offer_lbl:T panel_coin_offer_{0}/buy_coins_0{0}:B panel_coin_offer_{0}/buy_coins_0{0}/button_text:T", 4),
			p => p.productPerkList = Enumerable.Range(0, 4).Select(i => new MenuPanelCoinShop.ProductPerk { productName = "buy_coins_0" + i, productID = "buy_coins_0" + i, productPerk = "buy_coins_0" + i }).ToList());
		MenuPanel<MenuPanelSettings>(m, "Menu.SettingsPanel", "panel_soundfx_bg/set_volume_slider:Y panel_soundmusic_bg/set_volume_slider:Y panel_soundfx_bg/settings_soundfx_scroll:Z panel_soundmusic_bg/settings_soundmusic_scroll:Z other_buttons/panel_user_profile_bt/sockets/button_socket/button_img:S "
			+ "panel_pushnot_bg/panel_pushnot_bt:O social_buttons/panel_social_fb_bt:O social_buttons/panel_social_gc_bt:O panel_promo_code/code_number:C panel_promo_code/code_redeemed_lbl");
		MenuPanel<MenuPanelSpecialEvent>(m, "Menu.SpecialEvent", "panel_relic/panel_relic_name_lbl:T panel_relic/panel_relic_icon:S panel_special_event/panel_rank_lbl:T "
			+ "panel_special_event/panel_reward_1_lbl:T panel_special_event/panel_reward_2_lbl:T panel_special_event/panel_reward_3_lbl:T panel_special_event/panel_end_event_lbl panel_special_event/panel_time/timebar_lbl:T "
			+ "panel_accept_bt panel_special_event/panel_game_price/panel_price_lbl:L panel_special_event/panel_game_price/panel_price_coin panel_special_event/panel_game_price/panel_price_game_lbl panel_play_bt");
		MenuPanel<MenuPanelNotifSpecialEvent>(m, "Menu.NotifSpecialEvent", "panel_sp_title_1:L panel_sp_wanna_play/panel_lbl_sp_time/sp_timebar_lbl:T panel_sp_winners/wn_star:Y "
			+ Each("panel_sp_winners/winner_{0}/wn_info_box/wn_pts:T panel_sp_winners/winner_{0}/wn_info_box/wn_name:T panel_sp_winners/winner_{0}/wn_info_box/wn_thumb:S panel_sp_winners/winner_{0}/wn_reward_lbl:T", 4)
			+ "panel_sp panel_sp_msg:L menu_panel/panel_player_rank_lbl:T menu_panel/panel_player_rank_bg panel_bt_accept");
		MenuPanel<MenuPanelEndGameScreen>(m, "Menu.EndGameScreen", "own_record_panel/menu_records_own_thumb:SY own_record_panel/menu_records_own_name:T own_record_panel/menu_records_own_pts:TY end_phrase_lbl:T",
			p => p.phraseCodes = new[] { "end_phrase_0", "end_phrase_1" });
		MenuPanel<MenuPanelNotifDaily>(m, "Menu.NotifDailyKills", "panel_dailyperk/perk_icon:S panel_dailyperk/daily_perk_lbl:T");
		MenuPanel<MenuPanelNotifRelic>(m, "Menu.NotifRelicCollection", "panel_relicperk/perk_icon:S panel_relicperk/relic_perk_lbl:T");
		MenuPanel<MenuPanelNotifReview>(m, "Menu.NotifReview", "panel_bt_ok:B");
		MenuPanel<MenuPanelNotifTrainig>(m, "Menu.NotifTrainingUnlock", "panel_training/training_icon:S", p => p.trainigIcons = Sprites("training_", 9));
		MenuPanel<MenuPanelNotifUpdateGame>(m, "Menu.NotifUpdateGame", "panel_bt_later:B");
		MenuPanel<MenuPanelLevelUp>(m, "Menu.LevelUp", "panel_lbl:T panel_bt_accept -PanelLvlUp_tutorial_step1 -PanelLvlUp_tutorial_step2 "
			+ Each("panel_lvlup_option_{0}:BA panel_lvlup_option_{0}/weapon_select_icon:S panel_lvlup_option_{0}/panel_info_text:T", 2));
		MenuPanel<MenuPanelJudasProfile>(m, "Menu.JudasProfile", "panel_bt_tabs/panel_bt_tabjesus:Y panel_bt_tabs/panel_bt_tabjesus/sockets/button_socket/mini_jesus:V "
			+ "panel_bt_tabs/panel_bt_tabjudas:Y panel_bt_tabs/panel_bt_tabjudas/sockets/button_socket/mini_judas:V panel_bt_tabs/panel_bt_tabrelics:Y panel_bt_tabs/panel_bt_tabxp:Y "
			+ Perk("jesus", "perk_power_jesus") + Perk("jesus", "perk_health_jesus") + Perk("judas", "perk_power_judas") + Perk("judas", "perk_health_judas")
			+ "profile_tab_relics/relics_page_lbl:T profile_tab_relics/relics_bt_prevpage profile_tab_relics/relics_bt_nextpage "
			+ string.Join(" ", Enumerable.Range(0, 6).Select(i => string.Format("profile_tab_relics/relic_colection_{0}_relic_{1}:Y {2}/relic_buy_lbl:T {2}/relic_buy_bt:B {2}/relic_icon:SB {2}/relic_done", i / 3, i % 3, string.Format("profile_tab_relics/relic_colection_{0}_relic_{1}", i / 3, i % 3)))) + " "
			+ Each("profile_tab_relics/relic_perk_collection_{0}:Y profile_tab_relics/relic_perk_collection_{0}/perk_icon:SB profile_tab_relics/relic_perk_collection_{0}/judas_buy_lbl:T profile_tab_relics/panel_relic_collection_{0}/bg:S", 2)
			+ "profile_tab_xp/panel_score_xp/score_num:TY profile_tab_xp/panel_score_xp/score_lvl_info:T "
			+ Each("profile_tab_xp/panel_xp_perk_list/xp_{0}:Y profile_tab_xp/panel_xp_perk_list/xp_{0}/perk_icon:SB profile_tab_xp/panel_xp_perk_list/xp_{0}/judas_buy_lbl:T", 2)
			+ "profile_perk_tooltip:Y profile_perk_tooltip/profile_tooltip_panel/panel_tip:Y profile_perk_tooltip/profile_tooltip_lbl:T menu_panel/panel_lateral:S",
			p => p.gradeIcons = Sprites("grade_", 5).ToList());
		MenuPanel<MenuPanelBonusEndPrize>(m, "Menu.BonusEndPrize", "panel_bt_accept:O panel_stars/star_0 panel_stars/star_1 panel_stars/star_2 panel_lbl:T panel_info_txt:L panel_bonusprice/perk_icon:S panel_bonusprice/bonus_price_lbl:T");
		// Game over and pause use the same panel type and children.
		foreach (string over in new[] { "Menu.GameOver", "Menu.GamePause" })
			MenuPanel<MenuPanelGameOver>(m, over, "panel_title:L panel_lbl:L panel_score/score_num:T panel_bt_retry panel_bt_exit:Y panel_bt_settings:Y " + Objective);
		MenuPanel<MenuPanelContinue>(m, "Menu.Continue", "panel_ilust_judas:A panel_ilust_jesus:A panel_time_lbl:T panel_continue_bt:B");
		MenuPanel<MenuPanelPostGame>(m, "Menu.PostGame", "panel_bt_continue:Y panel_bt_info:Y panel_bt_retry panel_final_score/score_final_info panel_final_score/score_num:TY "
			+ "panel_score_coins/score_num:TY panel_score_coins/score_num/score_coin panel_score_xp/score_lvl_info:T panel_score_xp/score_num:TY panel_score_relics/score_relic_info panel_score_relics/score_num:TY "
			+ "panel_stars/star_0 panel_stars/star_1 panel_stars/star_2 panel_score_excellent:SY panel_title:T "
			+ string.Join(" ", new[] { "score", "souls", "combo", "health", "time", "weapons", "punishments" }.Select(i => "panel_info_" + i + "/score_num:TY")));
	}
	static string Perk(string who, string perk)
	{
		string p = "profile_tab_" + who + "/" + perk;
		// Perk("jesus", "perk_power_jesus") roots at profile_tab_jesus/perk_power_jesus, and its
		// buy label is jesus_buy_lbl, named after who and not the perk. The trailing space lets
		// the calls be joined.
		return string.Format("{0}:Y {0}/perk_icon:SB {0}/{1}_buy_lbl:T {0}/{1}_buy_bt:B {0}/{1}_buy_bt/button_text:T {0}/buy_lvl_icon:S {0}/perk_icon/buy_upgrade_bar/upgrade_bggrd_0/upgrade_fullgrd_0 {0}/perk_icon/buy_upgrade_bar/upgrade_bggrd_1/upgrade_fullgrd_0 {0}/buy_lvllocked/buy_lvlnum:T ", p, who);
	}

	// A menu panel of type T named name, inactive as the scene held it, with the children given.
	public static T MenuPanel<T>(Transform menu, string name, string kids, Action<T> setup = null) where T : Component
	{
		// Built inactive, so it wakes only when first shown, with its children and setup already
		// in place.
		GameObject p = Kid(menu, "-" + name);
		// Empty entries are dropped, so trailing or doubled spaces from Each, Objective and Perk
		// are harmless. Null kids adds no children.
		if (kids != null) Kid(p.transform, kids.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
		T panel = p.AddComponent<T>();
		if (setup != null) setup(panel);
		return panel;
	}
	public static MenuPanel MenuPanel(Transform menu, string name, string kids) { return MenuPanel<MenuPanel>(menu, name, kids); }

	// Makes the objects along each "a/b/-c:codes" path (a leading '-' makes that object inactive) and gives the last one
	// the components of its codes: T TextMesh, L LocalizeText, S SpriteRenderer, Y mUILayout, B mUIButton, A Animator,
	// O a skeletal sprite with its override, C mUICounter, X Box2D, V AnimationSetOverride, F mUIFontOverride, Z mUIScrollZone.
	public static GameObject Kid(Transform root, params string[] specs)
	{
		GameObject last = null;
		foreach (string spec in specs)
		{
			// Anything after ':' is a code list, applied only to the path's last object.
			string[] parts = spec.Split(':');
			Transform at = root;
			foreach (string seg in parts[0].Split('/'))
			{
				string name = seg.TrimStart('-');
				// Existing objects are reused, so a later spec can add to a path an earlier one
				// made. For example, the coin_icon spec lands in the Menu.CoinCounter made
				// inactive by the spec before it.
				Transform next = Find(at, name);
				if (next == null)
				{
					next = new GameObject(name).transform;
					next.parent = at;
					// '-' only takes effect on creation; a reused object keeps its state.
					if (seg.StartsWith("-")) next.gameObject.SetActive(false);
				}
				at = next;
			}
			// Answers the last spec's object, or null when no specs are given.
			last = at.gameObject;
			// Codes are applied left to right.
			foreach (char c in parts.Length > 1 ? parts[1] : "") Code(last, c);
		}
		return last;
	}

	/// <summary>
	/// Walks direct children one segment at a time and takes the first name match. It answers null
	/// as soon as a segment is missing.
	/// </summary>
	static Transform Find(Transform t, string path)
	{
		foreach (string name in path.Split('/'))
		{
			Transform found = null;
			foreach (Transform c in t) if (c.name == name) { found = c; break; }
			if ((t = found) == null) return null;
		}
		return t;
	}

	// Sprite overrides are awake before the panels that reset them first show: they wake apart, then take their place.
	static readonly List<Transform[]> loose = new List<Transform[]>();

	static void Code(GameObject go, char c)
	{
		// Unknown codes add nothing.
		switch (c)
		{
			case 'T': Need<TextMesh>(go); break;
			case 'L': Need<TextMesh>(go); go.AddComponent<LocalizeText>(); break;
			case 'S': Need<SpriteRenderer>(go); break;
			case 'Y': Need<mUILayout>(go); break;
			// The button answers to the object's own name.
			case 'B': go.AddComponent<mUIButton>().but_name = go.name; break;
			case 'A': Need<Animator>(go); break;
			case 'O':
				go.AddComponent<SkeletalSprite>(); go.AddComponent<SkeletalSpriteOverride>();
				// An override with a parent is detached and recorded so it wakes apart. Boot puts
				// it back after the scene is built; one with no parent is left as it is.
				if (go.transform.parent != null) { loose.Add(new[] { go.transform, go.transform.parent }); go.transform.parent = null; }
				break;
			case 'C': go.AddComponent<mUICounter>(); break;
			case 'X': go.AddComponent<Box2D>(); break;
			case 'V': Need<Animator>(go); go.AddComponent<AnimationSetOverride>(); break;
			case 'Z': go.AddComponent<mUIScrollZone>().scrollZoneName = go.name; break;
			case 'F': Need<SpriteRenderer>(go); go.AddComponent<mUIFontOverride>(); break;
		}
	}
	/// <summary>
	/// Reuses a component already there, so overlapping codes such as 'T' then 'L' give one
	/// TextMesh.
	/// </summary>
	static T Need<T>(GameObject go) where T : Component { return go.GetComponent<T>() ?? go.AddComponent<T>(); }

}
}

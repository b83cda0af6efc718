using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Services.ServiceScene;
using Accum = GameManager.PlayerPerk.PerkGrade.PerkEffectAccumType;

namespace Services {

public class ProgressionTests
{
	static GameManager.UserData.LevelRecord Rec(int id, int points, int stars) { return new GameManager.UserData.LevelRecord { level_id = id, points = points, stars = stars }; }

	[Fact] // Job 1: records keep the best, stars add up, the next level opens, coins and miracles are saved with the profile.
	public void RecordsStarsCoinsAndMiraclesOpenLevelsAndAreSaved()
	{
		World.Reset();
		Boot();
		Assert.True(GameManager.IsLevelOpen(0));
		Assert.False(GameManager.IsLevelOpen(1));
		User.SetLevelRecord(Rec(0, 900, 2));
		// Points and stars each keep their best, so the record holds 900 points and 3 stars.
		User.SetLevelRecord(Rec(0, 400, 3));
		Assert.Equal(900, User.GetLevelRecord(0).points);
		Assert.Equal(3, User.stars);
		Assert.True(GameManager.IsLevelOpen(1));
		Assert.False(GameManager.IsLevelOpen(2));
		Assert.Equal(0, User.LastLevelOpen());
		User.level = 3;
		Assert.Equal(156, User.PointsForNextLevel());
		User.WorkMiracle(5);
		// No save is called; the profile file already holds the new coins when it is read.
		User.user_coins += 250;
		GameManager.UserData saved = new GameManager.UserData();
		saved.LoadUserFile();
		Assert.Equal(250, saved.coins);
		Assert.Equal(3, saved.GetLevelRecord(0).stars);
		Assert.True(saved.IsMiracleWorked(5) && !saved.IsMiracleWorked(4));
		NoErrors();
	}

	[Fact] // Level open rules: bonus, tutorial, special event levels; coins never below zero; an emptied profile is not saved.
	public void OpenRulesForBonusTutorialAndSpecialLevels()
	{
		World.Reset();
		Boot();
		Assert.False(GameManager.IsLevelOpen(-3));
		User.SetLevelRecord(Rec(3, 100, 1));
		// Bonus level -3 opens once level 3 has a record.
		Assert.True(GameManager.IsLevelOpen(-3));
		Assert.False(GameManager.IsLevelOpen(-1001));
		User.level = 2;
		Assert.True(User.GivePerk("perk_chargeattack"));
		Assert.True(GameManager.IsLevelOpen(-1001));
		Assert.False(GameManager.IsLevelOpen(10000));
		User.special_event_unlocked = true;
		// Stars of a special event level count in special_stars, not stars.
		User.SetLevelRecord(Rec(10000, 700, 2));
		Assert.True(GameManager.IsLevelOpen(10000));
		Assert.Equal(1, User.stars);
		Assert.Equal(2, User.special_stars);
		User.user_coins = 40;
		// 40 - 100 stops at 0 coins.
		User.user_coins -= 100;
		Assert.Equal(0, User.coins);
		User.user_perks.Clear();
		User.coins = 999;
		// With no perks the profile is not saved, so the file keeps 0 coins, not 999.
		User.SaveUser();
		GameManager.UserData saved = new GameManager.UserData();
		saved.LoadUserFile();
		Assert.Equal(0, saved.coins);
		NoErrors();
	}

	[Fact] // Job 2: perks bought with coins and level, their effects on the heroes' models; relics bought; a full collection gives its perk.
	public void PerksAndRelicsReachTheHeroes()
	{
		World.Reset();
		Boot();
		User.level = 2;
		User.coins = 1300;
		Assert.True(User.GivePerk("perk_power_jesus"));
		Assert.False(User.GivePerk("perk_power_jesus"));
		Assert.Equal(1, User.UserPerkGrade("perk_power_jesus"));
		// The first grade costs 500 (1300 to 800); the second is refused and the grade stays 1.
		Assert.Equal(800, User.coins);
		Heroes();
		User.ApplyUserPerks(LevelManager.jesus_model, LevelManager.judas_model);
		Assert.Equal(1.25f, LevelManager.jesus_model.GetFloat("power.damage_mult"));
		Assert.Equal(1f, LevelManager.judas_model.GetFloat("power.damage_mult"));
		Assert.Equal(100f, LevelManager.jesus_model.GetFloat("maxHealth"));
		Assert.True(User.BuyRelic("relic_0") && User.BuyRelic("relic_1") && User.BuyRelic("relic_2"));
		Assert.False(User.BuyRelic("relic_1") || User.BuyRelic("relic_3"));
		// Three relics at 200 each: 800 - 600 = 200.
		Assert.Equal(200, User.coins);
		GameManager.TryNotifRelic();
		Assert.Equal(0, GameManager.last_relic_collection_award);
		Assert.True(User.HasPerkGrade("perk_relic_more_health") && !User.HasPerkGrade("perk_relic_more_power"));
		NoErrors();
	}

	[Fact] // Perk rules: gifts give coins at once and are not kept; grades add up; the gift list offers the free next grades.
	public void GiftsGradesAndGiftImprovements()
	{
		World.Reset();
		Boot();
		Assert.True(User.GivePerk("gift_coins") && User.GivePerk("gift_coins"));
		// Two gifts of 250 coins each make 500; no grade is kept.
		Assert.Equal(500, User.coins);
		User.level = 20;
		User.coins = 100000;
		Assert.True(User.GivePerk("perk_health_jesus") && User.GivePerk("perk_health_jesus"));
		User.GivePerk("perk_health_jesus", 4);
		Heroes();
		User.ApplyUserPerks(LevelManager.jesus_model, LevelManager.judas_model);
		Assert.Equal(180f, LevelManager.jesus_model.GetFloat("health"));
		string[] gifts = GameManager.GetGiftImprovement(3);
		Assert.Equal(3, gifts.Length);
		foreach (string g in gifts)
			Assert.True(GameManager.GetPerkGrade(g, User.UserPerkGrade(g) + 1).price == 0 && g != "perk_throw_jesus", g);
		NoErrors();
	}

	// Puts a perk in the game's perk list: one grade a value, for player levels 1, 2, ...
	static void Perk(string name, Accum type, string effect, params float[] values)
	{
		GameManager.PlayerPerk perk = new GameManager.PlayerPerk { name = name };
		for (int i = 0; i < values.Length; i++)
		{
			perk.perk_grades.Add(new GameManager.PlayerPerk.PerkGrade { level = i + 1, effectAccumType = type });
			perk.perk_grades[i].effects[effect] = values[i];
		}
		((Dictionary<string, GameManager.PlayerPerk>)typeof(GameManager).GetField("perks_dict", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager))[name] = perk;
	}

	[Fact] // Perk grades: a tooltip adds each grade's effect, an unknown perk has its key; multiplied effects start from the first grade;
	// a levelled gift whose levels the player passed is offered at its last grade.
	public void TooltipsMultipliedEffectsAndLevelledGifts()
	{
		World.Reset();
		Boot();
		User.level = 5;
		Perk("perk_speedup", Accum.Additive, "speed_up", 0.05f, 0.1f);
		// Additive grades add up: 0.05 + 0.1 = 0.15, shown as "+15%".
		Assert.Equal("+15% speed.", GameManager.GetPerkTooltip("perk_speedup", 1));
		Assert.Equal("tooltip.perk_none", GameManager.GetPerkTooltip("perk_none"));
		Perk("perk_fast", Accum.Multiply, "fast_mult", 1.5f, 2f);
		Assert.True(User.GivePerk("perk_fast") && User.GivePerk("perk_fast"));
		Heroes();
		User.ApplyUserPerks(LevelManager.jesus_model, LevelManager.judas_model);
		// Multiplied grades start from the first one: 1.5 × 2 = 3.
		Assert.Equal(3f, LevelManager.jesus_model.GetFloat("fast_mult"));
		Perk("gift_levels", Accum.Gift, "coins", 10, 20);
		// At level 50 both grade levels are passed, so the gift is offered at its last grade, and
		// it is never kept.
		Assert.Contains("gift_levels", GameManager.GetGiftImprovement(50));
		Assert.Equal(0, User.UserPerkGrade("gift_levels"));
		NoErrors();
	}

	[Fact] // Job 3: souls count to the day's target, which gives the day's gift; the next day has the next target.
	public void DailyKillsGiveTheDaysGiftAndMoveOn()
	{
		World.Reset();
		Boot();
		Assert.Equal(1, User.SoulsCurrentDay());
		Assert.Equal(10, User.SoulsTargetForToday());
		User.saved_souls += 3;
		Assert.Equal(3, User.saved_souls);
		Assert.Matches(@"^\d+h \d+m \d+s$", User.SoulsTimeString());
		// 3 + 8 = 11 goes over the target of 10; the count stops at 10, souls becomes -1 and the
		// day's gift adds 100 coins.
		User.saved_souls += 8;
		Assert.Equal(-1, User.souls);
		Assert.Equal(10, User.saved_souls);
		Assert.Equal(100, User.coins);
		User.next_souls_date = DateTime.Now.AddSeconds(-1);
		Assert.Equal(2, User.SoulsCurrentDay());
		Assert.Equal(20, User.SoulsTargetForToday());
		Assert.Equal(0, User.saved_souls);
		NoErrors();
	}

	[Fact] // The five-day cycle: after day five it starts again; a missed day starts again at day one.
	public void DailyKillsCycleAndMissedDay()
	{
		World.Reset();
		Boot();
		User.SoulsCurrentDay();
		User.souls_current_day = 5;
		// Day five's target of 50 gives one free weapon; the day after it the cycle wraps to day
		// one.
		User.saved_souls += 50;
		Assert.Equal(1, User.free_weapon);
		User.next_souls_date = DateTime.Now.AddSeconds(-1);
		Assert.Equal(1, User.SoulsCurrentDay());
		User.saved_souls += 10;
		User.next_souls_date = DateTime.Now.AddSeconds(-1);
		Assert.Equal(2, User.SoulsCurrentDay());
		// Day two's target is 20, so 19 misses it and the next day starts again at day one.
		User.saved_souls += 19;
		User.next_souls_date = DateTime.Now.AddSeconds(-1);
		Assert.Equal(1, User.SoulsCurrentDay());
		Assert.True(User.next_souls_date > DateTime.Now);
		NoErrors();
	}
}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;
using Xunit;
using static Services.ServiceScene;

namespace Services {

public class ServerTests
{
	/// <summary>
	/// The version is printed with the invariant culture so 2.5 stays "2.5" in the JSON on any
	/// machine locale.
	/// </summary>
	static string Event(string start, float version = 2)
	{
		return "{\"spLvlVersion\":" + version.ToString(CultureInfo.InvariantCulture) + ",\"dateTimeStart_str\":\"" + start + "\",\"duration\":24,\"levelID\":10001,\"levelTime\":90,"
			+ "\"continuePrice\":300,\"specialPrice\":150,\"coinsReward\":[900,500],\"weaponOffers\":[],\"weaponIcons\":[],\"levelWinConditions\":[{\"winCondition\":\"GetPoints\",\"winValue\":3000}]}";
	}
	/// <summary>
	/// Start times have minute precision, so a start one hour ago can be up to a minute further
	/// back than DateTime.Now minus one hour.
	/// </summary>
	static string Start(DateTime at) { return at.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture); }
	static SpecialLvlInfo Special { get { return GameManager.game_spLvlInfo; } }

	[Fact] // Job 10: analytics events are mirrored to the server, the user apart, numbers as numbers and texts as texts.
	public void EventsAreMirroredToTheServer()
	{
		World.Reset();
		Boot();
		Dictionary<string, string> init = GameServer.Events.Find(e => e["eventID"] == "session_init");
		Assert.Equal(User._id, init["userID"]);
		Assert.Equal("android", init["platform"]);
		Assert.Equal("{\"session_num\":1}", init["parameters"]);
		User.coins = 500;
		Assert.True(User.BuyRelic("relic_1"));
		FlurryAgent.Instance.fLogEvent("level_ended", new Dictionary<string, string> { { "result", "win" }, { "time", "12.5" } });
		Host.Step();
		// The purchase and the level end are the last two events sent, in that order.
		Dictionary<string, string> buy = GameServer.Events[GameServer.Events.Count - 2], ended = GameServer.Events[GameServer.Events.Count - 1];
		Assert.Equal("buy_done", buy["eventID"]);
		JsonElement p = JsonDocument.Parse(buy["parameters"]).RootElement;
		// The price arrives as a JSON number, and the user id is absent from the parameters.
		Assert.Equal(200, p.GetProperty("price").GetInt32());
		Assert.Equal("relic_1", p.GetProperty("buy_code").GetString());
		Assert.False(p.TryGetProperty("userID", out _));
		// "12.5" was passed as a string but arrives as a number, while "win" stays text.
		Assert.Equal("{\"result\":\"win\",\"time\":12.5}", ended["parameters"]);
		Assert.False(ended.ContainsKey("userID"));
		NoErrors();
	}

	[Fact] // Job 11: the profile reaches the server at boot and on pause; a published config is saved encrypted and used at the next start;
	// the published special event is fetched, saved, and opens.
	public void ProfileSyncsAndTheSpecialEventArrives()
	{
		World.Reset();
		GameServer.PublishSpecialEvent(Event(Start(DateTime.Now.AddHours(-1))));
		GameServer.PublishConfig("offers/current_offers.json", "{\"offers\":[" + OfferTests.Offer("server_offer", 3f) + "]}");
		Boot();
		string offers = Application.persistentDataPath + "/Configs/offers/current_offers.json";
		// The saved file is encrypted: the raw text lacks the offer id and the decrypted text has
		// it.
		Assert.DoesNotContain("server_offer", File.ReadAllText(offers));
		Assert.Contains("server_offer", ConfigManager.LoadEncryptedConfig(offers));
		// A second start with the same data folder must pick up the saved config, giving the offer
		// its 3f value.
		Host.Reset();
		Boot();
		MarketPlace.UpdateActiveOffer();
		Assert.Equal(3f, MarketPlace.GetActiveUIOfferByProduct("buy_coins_01"));
		Assert.Equal("Judas", JsonDocument.Parse(GameServer.Profile(User._id)).RootElement.GetProperty("user_name").GetString());
		User.coins = 321;
		Manager.SendMessage("OnApplicationPause", true);
		Host.Step();
		Assert.Equal(321, JsonDocument.Parse(GameServer.Profile(User._id)).RootElement.GetProperty("coins").GetInt32());
		// The event is published but not open until a sync fetches it.
		Assert.False(Special.IsOpen());
		Run(Special.SyncSpecialEventData());
		Assert.True(Special.IsOpen());
		// With a 24 hour duration and a start one hour ago, about 23h remain. Minute truncation of
		// the start gives either 22h 59m or 23h 0m.
		Assert.Matches(@"^0d (22h 59m|23h 0m) ", Special.GetTimeRemaining());
		GameManager.GameLevelData level = GameManager.GetLevelDataByName("Level-Special");
		Assert.True(level.levelID == 10001 && level.levelTime == 90 && level.continuePrice == 300 && level.bonusPrice == 150);
		Assert.Equal(3000, level.levelWinConditions[0].winValue);
		Assert.True(File.Exists(Application.persistentDataPath + "/Configs/specialEvent/special_data.json"));
		NoErrors();
	}

	[Fact] // Special event rules: no newer version leaves it as it is; the saved one is read at the next start, the shipped one before any; not open before its start.
	public void SpecialEventVersionsSavedDataAndOpening()
	{
		World.Reset();
		Boot();
		Special.LoadSpecialLevelData();
		// Before any fetch, the shipped data holds level 10000.
		Assert.Equal(10000, Special.levelID);
		Assert.False(Special.IsOpen());
		// This event starts tomorrow, so it is taken but not open.
		GameServer.PublishSpecialEvent(Event(Start(DateTime.Now.AddDays(1))));
		Run(Special.SyncSpecialEventData());
		Assert.Equal(10001, Special.levelID);
		Assert.False(Special.IsOpen());
		// A local change survives a sync when the server has no newer version.
		Special.levelTime = 5;
		Run(Special.SyncSpecialEventData());
		Assert.Equal(5, Special.levelTime);
		// Version 2.5 is newer than 2 and started two hours ago, so it replaces the data and
		// opens.
		GameServer.PublishSpecialEvent(Event(Start(DateTime.Now.AddHours(-2)), 2.5f));
		Run(Special.SyncSpecialEventData());
		Assert.True(Special.IsOpen());
		Host.Reset();
		// After a restart the saved 2.5 event is read, not the shipped one.
		Boot();
		Special.LoadSpecialLevelData();
		Assert.True(Special.IsOpen() && Special.spLvlVersion == 2.5f);
		Assert.Equal(new List<int> { 900, 500 }, Special.coinsReward);
		NoErrors();
	}
}
}

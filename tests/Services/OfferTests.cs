using System;
using UnityEngine;
using Xunit;
using static Services.ServiceScene;

namespace Services {

public class OfferTests
{
	internal static string Offer(string id, float max, string conditions = "", int cooldown = -1, string end = null)
	{
		// -1 for x and y leaves a range open; conditions are appended after the defaults, so the
		// JSON holds the same key twice and the test relies on the later one counting.
		return "{\"id\":\"" + id + "\",\"duration\":2,\"cooldown\":" + cooldown + (end == null ? "" : ",\"end_date\":\"" + end + "\"")
			+ ",\"time_played\":{\"x\":-1,\"y\":-1},\"money_spent\":{\"x\":-1,\"y\":-1},\"level\":{\"x\":-1,\"y\":-1},\"total_coins\":{\"x\":-1,\"y\":-1},\"time_without_buy\":{\"x\":-1,\"y\":-1}"
			+ conditions + ",\"offerPerProductDict\":{\"buy_coins_00\":1.5,\"buy_coins_01\":" + max + "}}";
	}

	// The offers the server sent, kept encrypted where MarketPlace looks first.
	static void ServerOffers(params string[] offers)
	{
		ConfigManager.SaveEncryptedConfig(Application.persistentDataPath + "/Configs/offers/current_offers.json", "{\"offers\":[" + string.Join(",", offers) + "]}");
		NoErrors();
	}

	[Fact] // Job 4: the menu's minute check starts the offer that fits, shows its label; it is saved and found again after a restart.
	public void OfferStartsShowsItsLabelAndSurvivesARestart()
	{
		World.Reset();
		ServerOffers(Offer("welcome", 2f));
		GameObject cam = Boot();
		Host.Build(() => Make("MainMenu/Menu.CoinCounter/coin_offer_discount/coin_offer_discount_lbl_0", cam.transform).AddComponent<TextMesh>());
		Transform badge = cam.transform.FindChild("MainMenu/Menu.CoinCounter/coin_offer_discount");
		badge.gameObject.SetActive(false);
		Assert.False(MarketPlace.IsOfferActive());
		// With one-second frames, 62 frames pass the menu's minute check.
		Host.frameDelta = 1f;
		Host.Run(62);
		Assert.True(MarketPlace.IsOfferActive() && badge.gameObject.activeSelf && MarketPlace.ShowCoinShop());
		// A multiplier of 2 shows as "100%", (2 - 1) × 100; 1.5 on buy_coins_00 shows as "50%".
		Assert.Equal("100%", badge.FindChild("coin_offer_discount_lbl_0").GetComponent<TextMesh>().text);
		Assert.Equal("50%", MarketPlace.GetActiveOfferLabelByProduct("buy_coins_00"));
		Assert.Equal(2f, MarketPlace.GetActiveUIOfferByProduct("buy_coins_01"));
		// A product the offer does not list has a multiplier of 1.
		Assert.Equal(1f, MarketPlace.GetActiveOfferByProduct("buy_coins_03"));
		// A duration of 2 reads as two hours here: "1h 59m" is left a minute in.
		Assert.StartsWith("1h 59m", MarketPlace.GetActiveOfferTimeString());
		MarketPlace.SaveOffers();
		Host.Reset();
		Boot();
		Assert.False(MarketPlace.IsOfferActive());
		MarketPlace.UpdateActiveOffer();
		Assert.True(MarketPlace.IsOfferActive());
		Assert.StartsWith("1h 5", MarketPlace.GetActiveOfferTimeString());
		NoErrors();
	}

	[Fact] // Which offer: the biggest of those whose conditions the player meets, not one in cooldown or used; none while the clock was set back.
	public void TheBiggestFittingOfferIsChosen()
	{
		World.Reset();
		string ago = DateTime.Now.AddMinutes(-10).ToString("o");
		ServerOffers(Offer("basic", 1.5f), Offer("veteran", 3f, ",\"level\":{\"x\":4,\"y\":-1}"),
			Offer("rich", 4f, ",\"total_coins\":{\"x\":1000,\"y\":5000}"), Offer("spender", 4.5f, ",\"money_spent\":{\"x\":5,\"y\":-1}"),
			Offer("cooling", 5f, "", 60, ago), Offer("used", 6f, "", -1, ago));
		Boot();
		User.level = 6;
		User.coins = 100;
		// A last play date a day ahead counts as the clock set back, so no offer starts.
		User.last_date_played = DateTime.Now.AddDays(1);
		MarketPlace.UpdateActiveOffer();
		Assert.False(MarketPlace.IsOfferActive());
		User.last_date_played = DateTime.Now;
		MarketPlace.UpdateActiveOffer();
		// veteran (3) is the biggest that fits: rich needs 1000 to 5000 coins, and cooling and
		// used are left out although bigger; 3 shows as "200%".
		Assert.Equal("200%", MarketPlace.GetActiveOfferMaxOfferLabel());
		NoErrors();
	}
}
}

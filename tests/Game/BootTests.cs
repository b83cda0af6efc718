using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
	// What the player does: the first scene's camera boots GameManager, then the menu is asked for.
	static void Boot()
	{
		Host.StartScene("MainMenuScene", () => {
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<CameraAdaptable>();
		});
		MainMenu.Initialize();
		Host.Run(10);
	}

	[Fact]
	public void FirstRunWritesTheEncryptedUserFileAndTheNextRunReadsItBack()
	{
		// World.Reset gives the folder the user file is written to, so each run starts with no
		// saved user.
		string data = World.Reset();
		Boot();
		Assert.Equal(1, GameManager.game_user.num_sessions);
		// the managers' settings of mutant_managers.json: levels, relics and daily targets
		Assert.Equal(50, GameManager.full_level_list.FindAll(l => l.levelID >= 0 && l.levelID < 10000).Count);
		Assert.Equal("Credits", GameManager.GetLevelData(-2000).levelFile);
		Assert.Equal(6, GameManager.relic_list.Count);
		Assert.Equal(new[] { "perk_relic_more_health", "perk_relic_more_power" }, GameManager.relic_collection_list);
		Assert.Equal(10, GameManager.game_user.SoulsTargetForToday());
		GameManager.game_user.coins = 1234;
		GameManager.game_user.user_perks["perk_power_jesus"] = 2;
		Host.Shutdown();
		string file = File.ReadAllText(Path.Combine(data, "FoJ_user.json"));
		// The user file is stored encrypted, so a plain field name such as coins must not show in
		// it.
		Assert.DoesNotContain("coins", file);

		// Host.Reset between the two boots stands for quitting and starting the game again;
		// num_sessions counts each boot.
		Host.Reset();
		Boot();
		Assert.Equal(2, GameManager.game_user.num_sessions);
		Assert.Equal(1234, GameManager.game_user.coins);
		Assert.Equal(2, GameManager.game_user.user_perks["perk_power_jesus"]);
		Assert.NotNull(Object.FindObjectOfType(typeof(MarketPlace)));
		Assert.True(AudioManager.GetAudioCategoryValue("Music") > 0f);
		Assert.Empty(Host.exceptions);
	}
}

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
		string data = World.Reset();
		Boot();
		Assert.Equal(1, GameManager.game_user.num_sessions);
		GameManager.game_user.coins = 1234;
		GameManager.game_user.user_perks["perk_power_jesus"] = 2;
		Host.Shutdown();
		string file = File.ReadAllText(Path.Combine(data, "FoJ_user.json"));
		Assert.DoesNotContain("coins", file);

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

using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class LevelRuleTests : System.IDisposable
{
	public void Dispose() { LevelScene.End(); }

	[Fact] // 9. Pickups and power-ups: OnTriggerEnter2D -> capture callback, FX begin/end notifications
	public void ACoinTouchedByTheHerosFootIsCapturedAndItsPowerUpEnds()
	{
		GameObject hero = LevelScene.Start();
		GameObject coin = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Items/coin" });
		coin.transform.position = hero.transform.position;
		Assert.Equal("Items", coin.transform.parent.name);
		Host.RunSeconds(0.3f);
		Assert.Equal(0, LevelManager.level_coins);
		Host.RunSeconds(0.4f);
		Assert.Equal(5, LevelManager.level_coins);
		Assert.True(hero.GetComponent<ModelInfo>().GetFlag("is_invencible"));
		coin.GetComponent<Animator>().SetState(0, "base.captured", "", 1f);
		Host.Run(3);
		Assert.False(coin.activeSelf);
		Animator fx = ((FX)Object.FindObjectOfType(typeof(FX))).GetComponent<Animator>();
		Host.RunSeconds(1f);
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
		Assert.Equal(300, LevelManager.level_points);
		for (int i = 0; i < 3; i++) LevelManager.EnemyKilled(new GameObject("z"));
		Assert.Equal(3, LevelManager.combochainValue);
		LevelManager.level_points += 100;
		Assert.Equal(550, LevelManager.level_points);
		Host.RunSeconds(5.2f);
		Assert.Equal(0, LevelManager.combochainValue);
		Assert.Equal(3, LevelManager.max_combochain_len);
		LevelManager.level_points += 100;
		Assert.Equal(650, LevelManager.level_points);
	}

	[Fact] // 17. Pooling and JSON component configs
	public void PooledObjectsTakeTheirConfigAndAreReusedOnceRecovered()
	{
		LevelScene.Start();
		string cfg = Path.Combine(Application.persistentDataPath, "coin_big");
		File.WriteAllText(cfg + ".json", "{\"ModelInfo\":{\"int\":{\"coins\":7}},\"ItemCapturable\":{\"mercy_time\":0.1}}");
		GameObject coin = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Items/coin", spawnConfigs = new List<string> { cfg } });
		Assert.Equal(7, coin.GetComponent<ModelInfo>().GetInt("coins"));
		Assert.Equal(0.1f, coin.GetComponent<ItemCapturable>().mercy_time);
		GameObject other = PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Items/coin" });
		Assert.NotSame(coin, other);
		PoolManager.RecoverObject(coin);
		Assert.False(coin.activeSelf);
		Assert.Equal("PoolManager", coin.transform.parent.name);
		Assert.Same(coin, PoolManager.GetPoolFX(new SpawnInfo { spawnPath = "Items/coin" }));
		PoolManager.PrecachePool(new PoolManager.CachePoolData { spawnPath = "FX/powup", cacheSize = 2, cacheType = CacheTypeEnum.Reuse });
		Assert.Equal(2, GameObject.Find("PoolManager").GetComponentsInChildren<FX>(true).Length);
	}
}

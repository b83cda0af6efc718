/*
 * Data classes describing a special event level, plus SpecialLvlInfo, which loads that data from
 * JSON, pushes it into GameManager's "Level-Special" level data and tracks when the event is open.
 * Loading prefers an encrypted copy in persistent data and falls back to the bundled config file.
 * SyncSpecialEventData posts the current version to the server. When the reply carries a version,
 * it saves the reply encrypted to the same path, then calls Clear and then Load on the shared
 * instance. SaveSpecialLevelData writes this object back to that path, and IsOpen and
 * GetTimeRemaining compare local time against the derived start and end.
 */
using UnityEngine;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using WeldaTor;
using SystemIO = System.IO;

/// <summary>
/// Serialized form of a Spawner's settings; the parent spawner is given by name.
/// </summary>
[System.Serializable]
public class SpawnerInfo{
	public string name;
	public Vector3 position;
	public int loopCount;
	public string parentSpawner;
    public bool dontWaitParentLoop;
	public int spawnCount;
	public Spawner.SpawnType spawnType;
	public List<Spawner.Spawn> spawnList = new List<Spawner.Spawn>();
	public List<Vector3> spawnPoints = new List<Vector3>();
	public Spawner.SpawnCondition[] spawnConditions = new Spawner.SpawnCondition[0];
}
	
[System.Serializable]
public class gmObInfo{
    public string resourcePath;
    public string tag;
    public Vector3 pos;
    public Quaternion rot;
    public Vector3 scale;
    public int sortingLayer;
    public int orderInLayer;
}
	
[System.Serializable]
public class gmObScrollInfo{
    public string resourcePath;
    public string tag;
    public Vector3 pos;
    public Quaternion rot;
    public Vector3 scale;
    public int nSpritesOnX;
    public int nSpritesOnY;
    public bool useCamLimX;
    public bool useCamLimY;
    public bool useInitSpritePos;

}

[System.Serializable]
public class ItemCapturableInfo{
	public float regenerateTimer;
    public float mercyTime;
    public float timeItemActive;
    public float speed;
}

[System.Serializable]
public class itemInfo{
    public string resourcePath;
    public Vector3 pos;
    public Quaternion rot;
    public Vector3 scale;
    public SpawnerInfo spawner;
    public ItemCapturableInfo itemCapturable;
    public ModelInfo modelInfo;
}
[System.Serializable]
public class jesusInfo{
    public float fish_damage_mult;
    public float fish_count;
    public float health;
    public float power_damage_mult;
    public float special_breads_charge;
    public float special_breads_charge_time;
    public float special_breads_num_items;
    public float special_breads_prob_bread;
    public float special_breads_prob_coin;
    public float special_breads_prob_fish;
    public float special_breads_prob_globe;
    public float special_breads_prob_shield;
    public float special_breads_prob_weapon;
    public float special_breads_prob_wait_btw_items;
    public string special_breads_weapon_list;
    public float special_explosion_charge;
    public float special_explosion_charge_time;
    public float special_explosion_dist_0;
    public float special_explosion_dist_1;
    public float special_explosion_ring_0;
    public float special_explosion_ring_1;
    public float special_explosion_type;
    public float special_fire_charge;
    public float special_fire_charge_time;
    public float special_fire_dist_0;
    public float special_fire_dist_1;
    public float special_fire_dist_2;
    public float special_fire_dist_btw_fires;
    public float special_fire_duration;
    public float special_fire_type;
    public float special_fire_wait_btw_fires;
}

[System.Serializable]
public class judasInfo{
    public float fish_damage_mult;
    public float fish_count;
    public float fx_special_ki_duration;
    public float fx_special_ki_recover_health;
    public float fx_special_rain_proj_interval;
    public float fx_special_rain_proj_num;
    public float health;
    public float power_damage_mult;
    public float special_kame_damage_mult;
    public float special_kame_level;
    public float special_kame_charge;
    public float special_kame_charge_time;
    public float special_ki_charge;
    public float special_ki_charge_time;
    public float special_rain_charge;
    public float special_rain_charge_time;
    public float special_ray_attack_size_mult;
    public float special_ray_damage_mult;
    public float special_star_damage_mult;
}

[System.Serializable]
public class SpecialLvlInfo
{
    /// <summary>
    /// Sent to the server by SyncSpecialEventData.
    /// </summary>
    public float spLvlVersion;
    public int gameVersion;
    /// <summary>
    /// Parsed with invariant culture in LoadSpecialLevelData to produce both dateTimeStart and
    /// dateTimeEnd.
    /// </summary>
    public string dateTimeStart_str = "mm/dd/yyyy 00:00";

    public string fileName;

    //Level Config
    public int levelID;
    public System.DateTime dateTimeStart;
    public System.DateTime dateTimeEnd;
    public bool notifySpEvOpen = true;//requires confirmation
    public bool notifyWinners = true;
    public Vector3 initPosJesus;
    public Vector3 initPosJudas;
    public bool specialKameActive;
    public bool specialKiActive;
    public bool specialRainActive;
    public bool specialBreadsActive;
    public bool specialExplosionActive;
    public bool specialFireActive;
    /// <summary>
    /// dateTimeEnd is the start plus this many hours, e.g. 48 gives an end two days after the
    /// start.
    /// </summary>
    public float duration; //in hours
    public string relicReward;
    public bool firstPlayFree = true;
    public int continuePrice;
    public List<int> coinsReward = new List<int>();
    public float levelTime;
    public List<GameManager.GameLevelData.LevelWinCondition> levelWinConditions = new List<GameManager.GameLevelData.LevelWinCondition>();
    public GameManager.GameLevelData.WeaponOffer[] weaponOffers = new GameManager.GameLevelData.WeaponOffer[0];
    public int specialPrice;
    public string[] specialPerksGifts = new string[0]; //Perks Ids
    public List<string> weaponIcons;
    public Rect camSecureZone;
    public Rect camCollisionZone;
	//Levels elements
	public List<SpawnerInfo> spawnersList = new List<SpawnerInfo>();
    public List<gmObInfo> decorationList = new List<gmObInfo>();
    public List<gmObScrollInfo> scrollsList = new List<gmObScrollInfo>();
	public List<itemInfo> itemsList = new List<itemInfo>();
    public List<gmObInfo> projectileList = new List<gmObInfo>();
    public jesusInfo jesus;
    public judasInfo judas;

    /// <summary>
    /// Loads the config into this object, then copies level settings into the shared
    /// "Level-Special" level data and loads its scores.
    /// </summary>
    public void LoadSpecialLevelData(){
		//Read the file
		string specialLvlData_json = null;
        string data_path = Application.persistentDataPath + "/Configs/specialEvent/special_data.json";
        if(SystemIO.File.Exists(data_path))
            specialLvlData_json = ConfigManager.LoadEncryptedConfig(data_path);
        else
		    specialLvlData_json = ConfigManager.ReadConfigFile("specialEvent/special_data.json");

		JSON specialLvlData = new JSON();
        specialLvlData.serialized = specialLvlData_json;
		JSON.LoadFromJSON(this, specialLvlData);
        // Both bounds come from the same start string; the end only adds duration hours,
        // overwriting any loaded values.
        dateTimeStart = System.DateTime.Parse(
            dateTimeStart_str, System.Globalization.CultureInfo.InvariantCulture
        );
        dateTimeEnd = System.DateTime.Parse(
            dateTimeStart_str, System.Globalization.CultureInfo.InvariantCulture
        ).AddHours(duration);
        // The level data is looked up by name and changed in place, so other readers of it see
        // these values.
        GameManager.GameLevelData special_level_data = GameManager.GetLevelDataByName("Level-Special");
        special_level_data.levelID = levelID;
        // A stored last level above 10000 that differs from the new ID is replaced by the event's
        // level ID.
        if(GameManager.game_user.last_level_played > 10000 && 
            GameManager.game_user.last_level_played != special_level_data.levelID)
            GameManager.game_user.last_level_played = special_level_data.levelID;        
        special_level_data.levelTime = levelTime;
        special_level_data.levelWinConditions = levelWinConditions;
        // weaponIcons is indexed in parallel with the offers, so it needs at least as many entries
        // as weaponOffers.
        special_level_data.weaponOffers = weaponOffers; int idx = 0;
        foreach(GameManager.GameLevelData.WeaponOffer wo in special_level_data.weaponOffers){
            wo.weaponThumb = GameManager.GetWeaponIcon(weaponIcons[idx]);
            idx++;
        }
        special_level_data.continuePrice = continuePrice;
        special_level_data.bonusPrice = specialPrice;
        special_level_data.bonusPerksGifts = specialPerksGifts;
        special_level_data.secureZone = camSecureZone;
        special_level_data.collisionZone = camCollisionZone;
        SocialManager.LoadScores(special_level_data.levelID);
    }

    /// <summary>
    /// Empties only these lists; other fields are overwritten on the next load.
    /// </summary>
    public void ClearSpecialLevelData(){
        coinsReward.Clear();
        levelWinConditions.Clear();
        spawnersList.Clear();
        decorationList.Clear();
        scrollsList.Clear();
        itemsList.Clear();
    }

    /// <summary>
    /// Synchronizes the special event data.
    /// </summary>
    /// <returns>The special event data.</returns>
    public IEnumerator SyncSpecialEventData()
    {
        WWWForm form = new WWWForm();
        form.AddField("cmd", "requestspecialevent");
        // Reads the version from the shared GameManager instance rather than from this object.
        form.AddField("spEvVersion", GameManager.game_spLvlInfo.spLvlVersion.ToString());
        WWW _sync = new WWW("https://dataserver.example/", form);
        yield return _sync;
        if(!string.IsNullOrEmpty(_sync.error)){
            DebugConsole.Log(":SYNC: Error -> SyncSpecialEventData" + _sync.error);
            // On a request error, yields false as the last value and stops without touching stored
            // data.
            yield return false;
            yield break;
        }
        JSON _sync_result = new JSON();
        _sync_result.serialized = _sync.text; 
        // The reply must hold a "special_event_version" object.
        JSON spEv = (JSON) _sync_result["special_event_version"];

        // Nothing is saved or reloaded unless the reply includes spLvlVersion.
        if(spEv.ContainsKey("spLvlVersion"))
        {
            string data_path = Application.persistentDataPath + "/Configs/specialEvent/special_data.json";
            ConfigManager.SaveEncryptedConfig(data_path, spEv.serialized);
            // Lists are emptied before reloading, so the reload starts from empty lists.
            GameManager.game_spLvlInfo.ClearSpecialLevelData();
            GameManager.game_spLvlInfo.LoadSpecialLevelData();
        }
    }

    public void SaveSpecialLevelData(){
        string data_path = Application.persistentDataPath + "/Configs/specialEvent/special_data.json";
        // Writes to the same encrypted path that LoadSpecialLevelData checks first.
        ConfigManager.SaveEncryptedConfig(data_path, WeldaTor.JSON.DumpToJSON(this).serialized);
    }

    /// <summary>
    /// Open when start is at or before local now and now is strictly before end.
    /// </summary>
    public bool IsOpen(){
        int result1 = System.DateTime.Compare(dateTimeStart, System.DateTime.Now);
        int result2 = System.DateTime.Compare(System.DateTime.Now, dateTimeEnd);
        return (result1 <= 0 && result2 < 0)? true : false;
    }

    public string GetTimeRemaining(){
        System.TimeSpan temp = dateTimeEnd - System.DateTime.Now;
        // Formats the span's components, e.g. 1 day 2 hours 3 minutes 4 seconds gives "1d 2h 3m
        // 4s"; past the end the components are negative.
        return temp.Days + "d " + temp.Hours + "h " + temp.Minutes + "m " + temp.Seconds + "s";
    }
}

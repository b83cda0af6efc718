using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WeldaTor;

public class GameManager : MonoBehaviour
{
    [System.Serializable]
    public class GameLevelData
    {
        public enum MapSpotType { none, vila, market, cave, forest,
            miracle, duel, tut_charge,tut_throw,tut_fatality,tut_kame,
            tut_ki, tut_starsrain, roman_fence, roman_banner, roman_cross, roman_tent,
            west_cactus, west_coffin, west_saloon, water_octopus, tut_bread,
            tut_fire, tut_explosion,
            special_event};

        public enum WinConditionType { JustSurvive, NoMoreEnemies, NoHit,
            KillEnemiesType, PickItems, GetPoints, GetCoins, UseSpecialAttack,
            DoFatality };

        public string levelName;
        public string levelFile;
        public int levelID;
        public CharactersAvailableType charactersAvailable;
        public AudioClip levelMusic;
        public List<AudioClip> ambientSoundsList;
        [MinMaxAttribute(0.0f, 10.0f)]
        public Vector2 SoundDelayRange;
        public MapSpotType levelType;
        public bool isBoss = false;
        public int levelStarFull = 10000; 
        public float levelStarMargin = 1.5f;
        public int miracleStars = 0;
        public float levelTime;
        public List<LevelWinCondition> levelWinConditions;
        public Rect secureZone;
        public Rect collisionZone;
        public int continuePrice;
        [SerializeField]
        public WeaponOffer[] weaponOffers;

        public List<DialogueBox> beginLvlDialogue;
        public List<DialogueBox> endLvlDialogue;
        public int bonusPrice = 0;
        public string[] bonusPerksGifts;
        public List<PoolManager.CachePoolData> gameObjectPoolList;

        [System.Serializable]
        public class LevelWinCondition
        {
            public WinConditionType winCondition;
            public int winValue;
            public string winTag;
            public float notifyPercentage = 0.0f;
            private float last_percentage;
            private int win_count;

            public float lastPercentage
            {
                get { return this.last_percentage; }
                set { this.last_percentage = value; }
            }

            public int winCount
            {
                get { return this.win_count; }
                set { this.win_count = value; }
            }

            public override string ToString()
            {
                string ptype;

                switch (winCondition)
                {
                    case WinConditionType.JustSurvive:
                        return LocalizationManager.GetText("SURVIVE");

                    case WinConditionType.NoMoreEnemies:
                        return LocalizationManager.GetText("KILL ALL");

                    case WinConditionType.NoHit:
                        return LocalizationManager.GetText("NO HIT");

                    case WinConditionType.KillEnemiesType:
                        if (string.IsNullOrEmpty(winTag))
                            ptype = (winValue > 1) ? "Enemy_plural" : "Enemy";
                        else ptype = (winValue > 1) ? winTag + "_plural" : winTag;

                        if (winCount >= winValue)
                            return LocalizationManager.GetText("objective_kill_type").Replace("__0__", LocalizationManager.GetText(ptype)).Replace("__1__/", string.Empty).Replace("__2__", winValue.ToString());
                        else return LocalizationManager.GetText("objective_kill_type").Replace("__0__", LocalizationManager.GetText(ptype)).Replace("__1__", winCount.ToString()).Replace("__2__", winValue.ToString());

                    case WinConditionType.PickItems:
                        ptype = winTag;

                        if (winCount >= winValue)
                            return LocalizationManager.GetText("objective_item_type").Replace("__0__", LocalizationManager.GetText(ptype)).Replace("__1__/", string.Empty).Replace("__2__", winValue.ToString());
                        else return LocalizationManager.GetText("objective_item_type").Replace("__0__", LocalizationManager.GetText(ptype)).Replace("__1__", winCount.ToString()).Replace("__2__", winValue.ToString());

                    case WinConditionType.GetPoints:
                        if (LevelManager.level_points >= winValue)
                            return LocalizationManager.GetText("objective_points").Replace("__0__/", string.Empty).Replace("__1__", winValue.ToString());
                        else return LocalizationManager.GetText("objective_points").Replace("__0__", LevelManager.level_points.ToString()).Replace("__1__", winValue.ToString());

                    case WinConditionType.GetCoins:
                        if (LevelManager.level_coins >= winValue)
                            return LocalizationManager.GetText("objective_coins").Replace("__0__/", string.Empty).Replace("__1__", winValue.ToString());
                        else return LocalizationManager.GetText("objective_coins").Replace("__0__", LevelManager.level_coins.ToString()).Replace("__1__", winValue.ToString());

                    case WinConditionType.UseSpecialAttack:
                        if (string.IsNullOrEmpty(winTag)) ptype = "any_special_attack";
                        else ptype = (winValue > 1) ? winTag + "_plural" : winTag;

                        if (winCount >= winValue)
                            return LocalizationManager.GetText("objective_special_attack").Replace("__0__", LocalizationManager.GetText(ptype)).Replace("__1__/", string.Empty).Replace("__2__", winValue.ToString());
                        else return LocalizationManager.GetText("objective_special_attack").Replace("__0__", LocalizationManager.GetText(ptype)).Replace("__1__", winCount.ToString()).Replace("__2__", winValue.ToString());

                    case WinConditionType.DoFatality:

                        ptype = (winValue > 1) ? "divine_punishment_plural" : "divine_punishment";

                        if (winCount >= winValue)
                            return LocalizationManager.GetText("objective_fatality").Replace("__0__/", string.Empty).Replace("__1__", winValue.ToString());
                        else return LocalizationManager.GetText("objective_fatality").Replace("__0__", winCount.ToString()).Replace("__1__", winValue.ToString());
                        
                }
                return "DONT KNOW??!?!"; 

            }

            public string ToStringFormat2()
            {
                string stype;
                switch (winCondition)
                {
                    case WinConditionType.JustSurvive:
                        return LocalizationManager.GetText("SURVIVE");

                    case WinConditionType.NoMoreEnemies:
                        return LocalizationManager.GetText("KILL ALL");

                    case WinConditionType.NoHit:
                        return LocalizationManager.GetText("NO HIT");

                    case WinConditionType.KillEnemiesType:
                        if (string.IsNullOrEmpty(winTag))
                        {
                            stype = (winValue > 1) ? "Enemy_plural" : "Enemy";
                            return LocalizationManager.GetText("objective_kill_type_f2").Replace("__0__", winValue.ToString()).Replace("__1__", LocalizationManager.GetText(stype));
                        }
                        else
                        {
                            stype = (winValue > 1) ? winTag + "_plural" : winTag;
                            return LocalizationManager.GetText("objective_kill_type_f2").Replace("__0__", winValue.ToString()).Replace("__1__", LocalizationManager.GetText(stype));
                        }

                    case WinConditionType.PickItems:
                        stype = winTag;
                        return LocalizationManager.GetText("objective_item_type_f2").Replace("__0__", winValue.ToString()).Replace("__1__", LocalizationManager.GetText(stype));

                    case WinConditionType.GetPoints:
                        return LocalizationManager.GetText("objective_points_f2").Replace("__0__", winValue.ToString());

                    case WinConditionType.GetCoins:
                        return LocalizationManager.GetText("objective_coins_f2").Replace("__0__", winValue.ToString());

                    case WinConditionType.UseSpecialAttack:
                        stype = (winValue > 1) ? "special_attack_plural" : "special_attack";
                        return LocalizationManager.GetText("objective_special_attack_f2").Replace("__0__", winValue.ToString()).Replace("__1__", LocalizationManager.GetText(stype)).Replace("__2__", LocalizationManager.GetText(winTag));

                    case WinConditionType.DoFatality:
                        {
                            stype = (winValue > 1) ? "divine_punishment_plural" : "divine_punishment";
                            return LocalizationManager.GetText("objective_fatality_f2").Replace("__0__", winValue.ToString()).Replace("__1__", LocalizationManager.GetText(stype));
                        }

                }
                return "ToStringFormat2 :: DONT KNOW??!?!";
            }
        }

        [System.Serializable]
        public class WeaponOffer
        {
            public string waeponPath;
            public string weaponConfig;
            public int weaponPrice;
            public Sprite weaponThumb;
        }

        [System.Serializable]
        public class DialogueBox
        {
            public Sprite image;
            public string charName;
            public bool showOnTheRight;
            public string message;
        }


        public enum CharactersAvailableType { BothCharacters, OnlyJesus, OnlyJudas};

        public bool isBonus
        {
            get { return levelID < -1 && levelID > -1000; }
        }
        public bool isTutorial
        {
            get { return levelID <= -1000; }
        }
        public bool isSpecialEvent
        {
            get { return levelID >= 10000; }
        }
        public bool isMiracle
        {
            get { return miracleStars > 0; }
        }
    }

    public GameLevelData.CharactersAvailableType CharactersAvailablePC_MAC_LINUX;
    public GameLevelData.CharactersAvailableType CharactersAvailable_IPHONE;
    public GameLevelData.CharactersAvailableType CharactersAvailable_ANDROID;
    public static GameLevelData.CharactersAvailableType CharsAvailableCurrPlatform;

    public static bool showAds = true;

    public List<RelicInfo> relicList = new List<RelicInfo>();
    [System.Serializable]
    public class RelicInfo
    {
        public string name;
        public Sprite icon;
        [HideInInspector]
        public int list_idx;
        public int collection;
        public int price;

        public static int orderRelicCollectionFunc(RelicInfo a, RelicInfo b)
        {
            if (a.collection == b.collection)
                return a.list_idx - b.list_idx;
            return (a.collection - b.collection);
        }
    }

    [SerializeField]
    public List<PerkIcon> perkIcons;
    [System.Serializable]
    public class PerkIcon
    {
        public string name;
        public Sprite icon;
    }

    [SerializeField]
    public List<Sprite> weaponIcons;

    public List<string> relicCollectionPerksList = new List<string>();

    [System.Serializable]
    public class PlayerPerk
    {
        public string name;
        [System.Serializable]
        public class PerkGrade
        {
            public string name;
            public int price;
            public int level;
            public enum PerkEffectAccumType { Override, Additive, Multiply, Gift, Unlock}
            public PerkEffectAccumType effectAccumType = PerkEffectAccumType.Additive;
            public Dictionary<string, float> effects = new Dictionary<string,float>();
            public Dictionary<string, string> info = new Dictionary<string, string>();

            public bool isUnlock
            {
                get { return this.effectAccumType == PerkEffectAccumType.Unlock; }
            }
            public bool isImmediate
            {
                get { return this.effectAccumType == PerkEffectAccumType.Gift; }
            }
            public bool isAccum
            {
                get { return this.effectAccumType == PerkEffectAccumType.Additive ||
                        this.effectAccumType == PerkEffectAccumType.Multiply; }
            }

            public static int orderPerkGradeFunc(PerkGrade a, PerkGrade b)
            {
                return a.level - b.level;
            }
        }
        [SerializeField]
        public List<PerkGrade> perk_grades = new List<PerkGrade>();

    }

    private Dictionary<string, PlayerPerk> perks_dict = new Dictionary<string, PlayerPerk>();

    private class __gift
    {
        public int price;
        public string name;
    }

    public List<string> perks_json_list;
    [SerializeField]
    private UserData _user = new UserData();
    [System.Serializable]
    public class UserData
    {
        public int char_selected = 0; // char_selected { 0 = jesus_model, 1 = judas_model }
        public string _id = "0";
        public int game_version;
        public string user_name = "Judas";
        public int user_image = 1;
        public int num_sessions;
        public float time_played;
        private float last_time_added;
        public bool money_buy_done = false;
        public bool app_reviewed = false;
        public bool special_event_unlocked = false;
        public int coins = 0;
        public float money_spent = 0.0f;
        public spEvNotifType spEvNotiToShow;
        public int spEvVersion = 0;
        [HideInInspector]
        public int gift_stars = 0;

        public int souls = 0;
        const int souls_hour_reset = 15;
        public System.DateTime next_souls_date;
        public int souls_current_day = 1;
        public float timeLastBuyWithMoney = 0.0f;
        public System.DateTime last_date_played;

        public int free_weapon = 0;
        public int xp = 0;

        public string config_version = "0";
        public string promo_code = string.Empty;
        [SerializeField]
        public List<SocialUserInfo> social_logins = new List<SocialUserInfo>();
        [SerializeField]
        public List<SocialUserInfo> social_friends = new List<SocialUserInfo>();

        public int last_level_played = -1;
        public bool push_notif_active = true;
        public bool lvlUpTutorialFirstVisit = true;
        public bool upgradesTutorialFirstVisit = true;
        public bool reliquaeTutorialFirstVisit = true;
        public bool firstTime = true;

        public float sfxVol = 0.5f;
        public float musicVol = 0.5f;

        [System.Serializable]
        public class SocialUserInfo
        {
            public string service;
            public string id;
        }

        public int level = 1;
        [SerializeField]
        public Dictionary<string, int> user_perks = new Dictionary<string,int>();
        // {CODE, GRADE}

        private Dictionary<string, float> perk_effects = new Dictionary<string, float>();
        private Dictionary<string, string> perk_info = new Dictionary<string, string>();
        public List<string> relicList = new List<string>();
        public List<int> miracles_worked = new List<int>();
        [System.Serializable]
        public class LevelRecord
        {
            public int level_id;
            public int points;
            public int stars;
            public int times_played;
        }
        public List<LevelRecord> levelRecords = new List<LevelRecord>();

        public List<SocialManager.MutantAchievement> achievementList = new List<SocialManager.MutantAchievement>();

        public string user_language = string.Empty;

        public string SerializeToJson()
        {
            JSON serialized = JSON.DumpToJSON(this);
            return serialized.serialized;
        }

        public void DeserializeFromJson(string user_json)
        {
            JSON parser = new JSON();
            parser.serialized = user_json;
            JSON.LoadFromJSON(this, parser);
        }

        public void SaveUser()
        {
            float time_report = game_time;
            string userPath = Application.persistentDataPath + "/FoJ_user.json";

            // PROTECT FROM SAVE A WRONG GAME_USER
            if (user_perks.Count <= 0) {
                Debug.Log(":USER: dont save, user cleaned!");
                return;
            }
            ConfigManager.SaveEncryptedConfig(userPath, SerializeToJson());
        }

        public void LoadUserFile()
        {
            string jsonString = null;
            string userPath = Application.persistentDataPath + "/FoJ_user.json";

            if (System.IO.File.Exists(userPath)) {
                jsonString = ConfigManager.LoadEncryptedConfig(userPath);
            }

            if (string.IsNullOrEmpty(jsonString)) {
                jsonString = "{\"end\" : \"KO\"}";
            }
            DeserializeFromJson(jsonString);
            num_sessions++;
        }
        
        public void CleanSocialFriends(string _platform)
        {
            for (int i = social_friends.Count - 1; i >= 0; i--)
            {
                if (social_friends[i].service == _platform)
                {
                    social_friends.RemoveAt(i);
                }
            }
        }

        public void AddSocialFriend(string _platform, string _id)
        {
            bool already_in = false;
            for (int i = social_friends.Count - 1; i >= 0; i--)
            {
                if (social_friends[i].service == _platform && social_friends[i].id == _id)
                {
                    // ALREADY IN!!
                    already_in = true;
                    break;
                }
            }

            if (already_in == false)
            {
                Debug.Log(":SOCIAL: new friend " + _platform + " : " + _id);
                SocialUserInfo new_fri = new SocialUserInfo();
                new_fri.service = _platform;
                new_fri.id = _id;
                social_friends.Add(new_fri);
            }
        }

        public float game_time
        {
            get {
                time_played += TimeManager.time - last_time_added;
                last_time_added = TimeManager.time;
                return time_played; 
            }
        }

        public int user_coins
        { 
            get {
                return coins;
            }
            set {
                int diff = coins - value;
                if ((coins - diff) > 0)
                {
                    coins = value;
                }
                else
                {
                    coins = 0;
                }

                if (diff < 0)
                {
                    FX.SpawnNewFX("FX/buysomething_fx", MainMenu.GetMenuCoinIcon());
                }

                if (diff != 0)
                    SaveUser();
            }
        }


        public float GetProductPrice(string product_name)
        {
            switch (product_name)
            {
                case "buy_coins_00":
                    return 0.99f;
                case "buy_coins_01":
                    return 2.99f;
                case "buy_coins_02":
                    return 4.99f;
                case "buy_coins_03":
                    return 24.99f;
                default:
                    return 0.0f;
            }
        }
        public int stars
        {
            get
            {
                if (levelRecords == null) return 0;
                int sum_stars = gift_stars;
                foreach (LevelRecord lrec in levelRecords)
                    if (lrec.level_id < 9999)
                        sum_stars += lrec.stars;
                return sum_stars;
            }
        }

        public int special_stars
        {
            get
            {
                if (levelRecords == null) return 0;
                int sum_stars = 0;
                foreach (LevelRecord lrec in levelRecords)
                    if (lrec.level_id > 9999)
                        sum_stars += lrec.stars;
                return sum_stars;
            }
        }

        private void CheckSoulsDate()
        {
            if (souls >= SoulsTargetForToday())
            {
                souls = -1;
                string next_daily_perk = "perk_daily_day" + souls_current_day.ToString("0");
                GivePerk(next_daily_perk);
            }

            if ((next_souls_date - System.DateTime.Now).TotalSeconds < 0)
            {
                if (souls < 0)
                {
                    souls_current_day++;
                    if (souls_current_day > 5)
                    {
                        if (HasRelic("No8Ball")) user_perks["perk_daily_day5"] = 0;
                        souls_current_day = 1;
                    }
                }
                else souls_current_day = 1;

                souls = 0;
                next_souls_date = System.DateTime.Today.Date.AddDays(1).AddHours(souls_hour_reset);

            }
        }

        public int SoulsCurrentDay()
        {
            CheckSoulsDate();
            return souls_current_day;
        }

        public string SoulsTimeString()
        {
            var ns = (next_souls_date - System.DateTime.Now);
            return ns.Hours + "h " + ns.Minutes + "m " + ns.Seconds + "s";
        }

        public int SoulsTargetForToday()
        {
            if (souls_current_day > daily_kills_count_list.Count)
                return 9999;
            else
                return daily_kills_count_list[souls_current_day - 1];
        }

        public int saved_souls
        {
            get { 
                CheckSoulsDate();
                return (souls < 0) ? SoulsTargetForToday() : souls;
            }
            set { 
                if (souls >= 0) souls = value; 
                CheckSoulsDate();
            }
        }

        public void UpdateTimeLastBuyWithMoney()
        {
            timeLastBuyWithMoney = TimeManager.game_time;
        }

        public float GetTimeWithoutBuy()
        {
            return (TimeManager.game_time - timeLastBuyWithMoney) / 60.0f;
        }

        public void SetLastDatePlayed()
        {
            if (System.DateTime.Now > last_date_played)
                last_date_played = System.DateTime.Now;
        }


        public int PointsForNextLevel()
        {
            return 13 * level * (level + 1);
        }

        public void ApplyUserPerks(ModelInfo _model_jesus, ModelInfo _model_judas)
        {

            foreach (string perk_key in perk_effects.Keys)
            {

                int js_pos = perk_key.IndexOf("_js");
                int jd_pos = perk_key.IndexOf("_jd");

                if (js_pos > -1 && LevelManager.jesus_model)
                {
                    DebugConsole.Log("Jesus "+perk_key+" "+perk_effects[perk_key]);
                    _model_jesus.SetFloat(perk_key.Remove(js_pos), perk_effects[perk_key]);
                }
                else if (jd_pos > -1 && LevelManager.judas_model)
                {
                    DebugConsole.Log("Judas "+ perk_key +" " + perk_effects[perk_key]);
                    _model_judas.SetFloat(perk_key.Remove(jd_pos), perk_effects[perk_key]);
                }
                else
                {
                    if (LevelManager.jesus_model)
                        _model_jesus.SetFloat(perk_key, perk_effects[perk_key]);
                    if (LevelManager.judas_model)
                        _model_judas.SetFloat(perk_key, perk_effects[perk_key]);
                }
            }

            foreach (string info_key in perk_info.Keys)
            {
                _model_jesus.SetString(info_key, perk_info[info_key]);
            }
        }

        public void ApplyUserPerksSpecialLevel(ModelInfo _model_jesus, ModelInfo _model_judas)
        {
            if (GameManager.game_user.HasPerkGrade("perk_relic_more_health"))
            {
                if (LevelManager.jesus_model)
                    _model_jesus.SetFloat("health", _model_jesus.GetFloat("health") * 1.25f);
                if (LevelManager.judas_model)
                    _model_judas.SetFloat("health", _model_judas.GetFloat("health") * 1.25f);
            }

            if (GameManager.game_user.HasPerkGrade("perk_relic_more_power"))
            {
                if (LevelManager.jesus_model)
                    _model_jesus.SetFloat("power.damage_mult", _model_jesus.GetFloat("power.damage_mult") * 1.25f);
                if (LevelManager.judas_model)
                    _model_judas.SetFloat("power.damage_mult", _model_judas.GetFloat("power.damage_mult") * 1.25f);
            }
        }

        public void CachePerksEffects()
        {
            perk_effects.Clear();
            perk_info.Clear();

            foreach (string perk_name in user_perks.Keys)
            {
                for (int level = 0; level <= user_perks[perk_name]; level++)
                {
                    PlayerPerk.PerkGrade p = GameManager.GetPerkGrade(perk_name, level);

                    if (p == null) continue;

                    if (p.isImmediate)
                        continue;

                    foreach (string effect_key in p.effects.Keys)
                    {
                        float current_val = 0;
                        perk_effects.TryGetValue(effect_key, out current_val);
                        switch (p.effectAccumType)
                        {
                            case PlayerPerk.PerkGrade.PerkEffectAccumType.Override:
                                perk_effects[effect_key] = p.effects[effect_key];
                                break;
                            case PlayerPerk.PerkGrade.PerkEffectAccumType.Multiply:
                                perk_effects[effect_key] = (current_val == 0) ? p.effects[effect_key] : current_val * p.effects[effect_key];
                                break;
                            default: // additive
                                perk_effects[effect_key] = current_val + p.effects[effect_key];
                                break;

                        }
                    }

                    foreach (string info_key in p.info.Keys)
                    {
                        perk_info[info_key] = p.info[info_key];
                    }
                }
            }
        }

        public void DoImmediatePerk(string perk_name)
        {
            PlayerPerk.PerkGrade p = GameManager.GetPerkGrade(perk_name, user_perks[perk_name]);
            if (p == null) return;

            if (p.isImmediate)
            {

                foreach (string effect_key in p.effects.Keys)
                {
                    switch (effect_key)
                    {
                        case "coins":
                            user_coins += (int)(p.effects[effect_key] * MarketPlace.GetActiveOfferByProduct(perk_name));
                            money_spent += GetProductPrice(perk_name);
                            break;
                        case "stars":
                            gift_stars += (int)p.effects[effect_key];
                            SocialManager.ReportScore(game_user.stars, "com.veldezo.fistofjesus.board.totalstars");
                            break;
                        case "free_weapon":
                            free_weapon += (int)p.effects[effect_key];
                            break;
                        case "relic":
                            GiveRelic(GameManager.relic_list[(int)p.effects[effect_key]].name);
                            break;
                    }
                }

                if (p.level > this.level)
                    this.user_perks[perk_name]--;
            }
        }

        public bool HasPerkGrade(string _perk_name, int _grade = 0)
        {
            return (UserPerkGrade(_perk_name) >= _grade);
        }

        public int UserPerkGrade(string _perk_name)
        {
            return (this.user_perks.ContainsKey(_perk_name)) ?
                this.user_perks[_perk_name] : -1;
        }

        public bool GivePerk(string _perk_name, int _grade = -1)
        {
            int grade_val = _grade;
            if (grade_val < 0)
                grade_val = (this.user_perks.ContainsKey(_perk_name)) ? this.user_perks[_perk_name] + 1 : 0;

            PlayerPerk.PerkGrade p = GameManager.GetPerkGrade(_perk_name, grade_val);

            if (p != null)
            {
                if (this.level >= p.level || p.isImmediate)
                {
                    if (this.user_coins >= p.price)
                    {
                        if (p.price > 0)
                        {
                            Dictionary<string, string> fparams = new Dictionary<string, string>();
                            fparams["userID"] = GameManager.game_user._id;
                            fparams["buy_code"] = _perk_name;
                            fparams["game_time"] = GameManager.game_user.game_time.ToString();
                            fparams["coins_earned"] = GameManager.game_user.user_coins.ToString();
                            fparams["price"] = p.price.ToString();
                            FlurryAgent.Instance.fLogEvent("buy_done", fparams);
                            this.user_coins -= p.price;
                        }
                        this.user_perks[_perk_name] = grade_val;
                        this.CachePerksEffects();
                        this.DoImmediatePerk(_perk_name);
                        if (this.user_perks[_perk_name] < 0) this.user_perks.Remove(_perk_name);
                        SaveUser();
                        return true;
                    }
                    else MainMenu.GoToMenu("Menu.CoinShop");
                }
            }
            return false;
        }

        public bool HasRelic(string relic_name)
        {
            return this.relicList.Contains(relic_name);
        }
        public bool HasRelicCollection(int _collection)
        {
            if (GameManager.relic_list == null || GameManager.relic_list.Count <= 0)
                return false;
            foreach (RelicInfo r in GameManager.relic_list)
                if (r.collection == _collection && HasRelic(r.name) == false)
                    return false;
            return true;
        }

        public bool GiveRelic(string relic_name)
        {
            if (HasRelic(relic_name) == false)
            {
                this.relicList.Add(relic_name);
                int reports = this.relicList.Count;
                SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.relic00", reports);
                SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.relic01", reports);
                SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.relic02", reports);
                SaveUser();
                return true;
            }
            return false;
        }

        public bool BuyRelic(string relic_name)
        {
            if (HasRelic(relic_name) == false)
            {
                RelicInfo ri = null;
                foreach (RelicInfo r in GameManager.relic_list)
                {
                    if (relic_name == r.name)
                    {
                        ri = r;
                        break;
                    }
                }
                if (ri == null) return false;

                if (this.user_coins >= ri.price)
                {
                    Dictionary<string, string> fparams = new Dictionary<string, string>();
                    fparams["userID"] = GameManager.game_user._id;
                    fparams["buy_code"] = relic_name;
                    fparams["game_time"] = GameManager.game_user.game_time.ToString();
                    fparams["coins_earned"] = GameManager.game_user.user_coins.ToString();
                    fparams["price"] = ri.price.ToString();
                    FlurryAgent.Instance.fLogEvent("buy_done", fparams);
                    this.user_coins -= ri.price;
                    this.GiveRelic(relic_name);
                    return true;
                }
                else MainMenu.GoToMenu("Menu.CoinShop");
            }
            return false;
        }


        public bool IsMiracleWorked(int _level)
        {
            return this.miracles_worked.Contains(_level);
        }
        public void WorkMiracle(int _level)
        {
            if (IsMiracleWorked(_level) == false)
            {
                this.miracles_worked.Add(_level);
                SaveUser();
            }
        }

        public LevelRecord GetLevelRecord(int _id)
        {
            foreach (LevelRecord lRec in this.levelRecords)
            {
                if (lRec.level_id == _id) return lRec;
            }
            LevelRecord newRec = new LevelRecord { level_id = _id, points = 0, stars = -1 };
            return newRec;
        }

        public void SetLevelRecord(LevelRecord _new_record)
        {
            bool must_add = false;
            LevelRecord lRec = GetLevelRecord(_new_record.level_id);
            if (lRec.stars < 0)
                must_add = true;

            lRec.level_id = _new_record.level_id;
            lRec.points = Mathf.Max(lRec.points, _new_record.points);
            lRec.stars = Mathf.Max(lRec.stars, _new_record.stars);

            if (lRec.points > 0)
                SocialManager.UpdateOwnScoreNew(lRec.level_id, lRec.points);

            if (must_add) this.levelRecords.Add(lRec);

            if (must_add) Debug.Log("RECORD!!!! new record for level " + lRec.level_id);

            string board_id;
            if (_new_record.level_id > 9999)
            {
                board_id = "com.veldezo.fistofjesus.board.totalspecialstars";
                SocialManager.ReportScore(this.special_stars, board_id);
            }
            else
            {
                if (_new_record.stars > 0)
                {
                    board_id = "com.veldezo.fistofjesus.board.ptslvl" + (_new_record.level_id + 1).ToString("00");
                    SocialManager.ReportScore(_new_record.points, board_id);

                    int sum_scores = 0;
                    foreach (LevelRecord lrec in this.levelRecords)
                        if (lrec.stars > 0 && lrec.level_id < 9999)
                            sum_scores += lrec.points;
                    board_id = "com.veldezo.fistofjesus.board.totalscore";
                    SocialManager.ReportScore(sum_scores, board_id);

                    int num_3stars = 0;
                    foreach (LevelRecord lrec in this.levelRecords)
                        if (lrec.stars >= 3 && lrec.level_id < 9999)
                            num_3stars++;
                    SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.3starslvl00", num_3stars);
                    SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.3starslvl01", num_3stars);
                    SocialManager.ReportProgress("com.veldezo.fistofjesus.ach.3starslvl02", num_3stars);

                    board_id = "com.veldezo.fistofjesus.board.totalstars";
                    SocialManager.ReportScore(this.stars, board_id);
                }
            }
            SaveUser();
        }

        public int LastLevelOpen()
        {
            int largest_level = -1;
            foreach (LevelRecord lrec in this.levelRecords)
            {
                if (lrec.stars > 0 && lrec.level_id > largest_level)
                {
                    largest_level = lrec.level_id;
                }
            }
            return largest_level;
        }

        /*      ACHIEVEMENT        */
        public SocialManager.MutantAchievement UserAchievement(string achievement_id)
        {
            for (int i = 0; i < this.achievementList.Count; i++)
            {
                if (this.achievementList[i].id == achievement_id)
                    return this.achievementList[i];
            }
            return null;
        }

    }

    public enum spEvNotifType { nothingToShow, unlocked, eventWithTimer, winners}

    public bool openAllLevels;
    public List<PoolManager.CachePoolData> gameObjectPoolGenericList;
    //  GAME DATA
    public static UserData game_user
    {
        get { if (_instance) return _instance._user; Initialize(); return _instance._user; }
    }

    [SerializeField]
    public List<GameLevelData> levelsList = new List<GameLevelData>();

    public static List<GameLevelData> full_level_list
    {
        get
        {
            if (_instance) return _instance.levelsList;
            return null;
        }
    }

    public static GameLevelData GetLevelDataByName(string _level)
    {
        if (_level == "MainMenuScene")
            return null;

        if (!_instance) Initialize();

        for (int i = 0; i <_instance.levelsList.Count; i++) 
        { 
            if (_instance.levelsList[i].levelFile == _level)
                return _instance.levelsList[i];
        }

        // create default level
        GameLevelData nlevel = new GameLevelData();
        nlevel.levelID = 0;
        nlevel.levelFile = _level;
        nlevel.levelTime = 100.0f;
        nlevel.levelWinConditions = new List<GameLevelData.LevelWinCondition>(1);
        nlevel.levelWinConditions.Add(new GameLevelData.LevelWinCondition());
        return nlevel;
    }

    public static GameLevelData GetLevelData(int _level)
    {
        if (!_instance) Initialize();

        for (int i = 0; i < _instance.levelsList.Count; i++)
        {
            if (_instance.levelsList[i].levelID == _level)
                return _instance.levelsList[i];
        }

        // create default level
        GameLevelData nlevel = new GameLevelData();
        nlevel.levelID = _level;
        nlevel.levelFile = "iap_scene";
        nlevel.levelTime = 100.0f;
        nlevel.levelWinConditions = new List<GameLevelData.LevelWinCondition>(1);
        nlevel.levelWinConditions.Add(new GameLevelData.LevelWinCondition());
        return nlevel;
    }

    public static bool IsLevelOpen(int _level)
    {
        if (_instance && _instance.openAllLevels)
            return true;

        if (_level == 0)
            return true;

        if (_level >= 10000)
            return game_user.special_event_unlocked;
        else if (_level <= -1000)
        {
            GameLevelData lvl = GetLevelData(_level);
            switch (lvl.levelType)
            {
                case GameLevelData.MapSpotType.tut_charge:
                    return game_user.HasPerkGrade("perk_chargeattack");
                case GameLevelData.MapSpotType.tut_throw:
                    return game_user.HasPerkGrade("perk_throw_judas");
                case GameLevelData.MapSpotType.tut_fatality:
                    return game_user.HasPerkGrade("perk_divine01") ||
                           game_user.HasPerkGrade("perk_divine02") ||
                           game_user.HasPerkGrade("perk_divine03") ||
                           game_user.HasPerkGrade("perk_divine04");
                case GameLevelData.MapSpotType.tut_kame:
                    return game_user.HasPerkGrade("perk_specialkame_judas"); 
                case GameLevelData.MapSpotType.tut_ki:
                    return game_user.HasPerkGrade("perk_specialki_judas");
                case GameLevelData.MapSpotType.tut_starsrain:
                    return game_user.HasPerkGrade("perk_specialrain_judas");
                case GameLevelData.MapSpotType.tut_bread:
                    return game_user.HasPerkGrade("perk_specialbreads_jesus");
                case GameLevelData.MapSpotType.tut_explosion:
                    return game_user.HasPerkGrade("perk_specialexplosion_jesus");
                case GameLevelData.MapSpotType.tut_fire:
                    return game_user.HasPerkGrade("perk_specialfire_jesus");
                default:
                    return false;
            }
        }
        else if (_level < 0)
        {
            return game_user.GetLevelRecord(Mathf.Abs(_level)).stars > 0;

        }
        else
        {
            return game_user.GetLevelRecord(_level - 1).stars > 0;
        }
    }
    public static GameLevelData game_level_data
    {
        get { if (!_instance) Initialize(); return current_level_data; }
    }

    public static int game_level_id
    {
        get { if (!_instance) Initialize(); return (current_level_data != null)? current_level_data.levelID : 0; }
    }


    public static GameLevelData current_level_data;
    public static GameObject current_loading_screen;

    //
    // LEVEL SPECIAL EVENT
    //
    private SpecialLvlInfo _spLvlInfo = new SpecialLvlInfo();
    public static SpecialLvlInfo game_spLvlInfo
    {
        get { if (!_instance) Initialize(); return _instance._spLvlInfo; }
    }


    public static bool IsInGame()
    {
        return (current_level_data != null);
    }
    public static void LoadMenu(bool with_profile = false)
    {
        if (!_instance) return;
        _instance.StartCoroutine(_instance.DoLoadMenu(with_profile));
    }
    public IEnumerator DoLoadMenu(bool with_profile = false)
    {
        AudioManager.PlayMusic(MainMenu.GetMainMenuMusic());
        GameObject new_loading = (GameObject)Instantiate(Resources.Load("UI/loading_screen"));
        DontDestroyOnLoad(new_loading);
        new_loading.name = "loading_screen";
        current_loading_screen = new_loading;
        LoadingScreen load = new_loading.GetComponent<LoadingScreen>();
        while (!load.CanLoad()) yield return null;
        current_level_data = null;
        if (_instance)
        {
            Destroy(_instance.GetComponent<LevelManager>());
            _instance.StartCoroutine(CleanLevel());
        }
        // restart input block layers
        InputTouchManager.ResetLayerBlock();
        MainMenu.LeaveMenus();
        MainMenu.GoToMenu("Menu.MapGalilea", true);
        MainMenu.GoToMenu("Menu.CoinCounter");
        MainMenu.GoToMenu("Menu.StarCounter");
        MainMenu.GoToMenu("Menu.ProfileButton");
        MainMenu.GoToMenu("Menu.SettingsButton");
        MainMenu.GoToMenu("Menu.SoulsBar");

        load_menu_panel = (with_profile) ? "Menu.JudasProfile" : string.Empty;

        load.Disappear();
        while (load)
            yield return null;
        Resources.UnloadUnusedAssets();
        TryNotifSpecialEvent();
        Time.timeScale = 1.0f;
    }


    public void UpdateVisualOffer(bool active)
    {
        Camera.main.transform.FindChild("MainMenu/Menu.CoinCounter/coin_offer_discount").gameObject.SetActive(active);
        if (active)
        {
            Camera.main.transform.FindChild("MainMenu/Menu.CoinCounter/coin_offer_discount/coin_offer_discount_lbl_0").GetComponent<TextMesh>().text =
                    MarketPlace.GetActiveOfferMaxOfferLabel();
        }
    }

    /*
     * PRINCIPAL TRIGGER FOR VARIOUS NOTIFICATIONS            
     */

    public static string load_menu_panel = string.Empty;
    public static int last_relic_collection_award = -1;
    public static string selected_tab = string.Empty;
    public static int last_training_unlocked = -1;

    public static void ShowUserProfile()
    {
        if (game_user.firstTime)
            MainMenu.GoToMenu("Menu.UserProfile");
        else TryNotifSpecialEvent();
    }

    public static void TryNotifSpecialEvent()
    {
        bool event_open_notified = false;
        if (spEvNotifType.unlocked == game_user.spEvNotiToShow || spEvNotifType.nothingToShow == game_user.spEvNotiToShow)
        {
            if (game_spLvlInfo.notifySpEvOpen && game_spLvlInfo.IsOpen())
            {
                game_spLvlInfo.notifySpEvOpen = false;
                game_user.spEvNotiToShow = spEvNotifType.eventWithTimer;
                event_open_notified = true;
            }
        }

        if (!event_open_notified && !game_spLvlInfo.IsOpen() && game_spLvlInfo.notifyWinners && game_user.spEvNotiToShow != spEvNotifType.unlocked)
        {
            game_spLvlInfo.notifyWinners = false;
            game_user.spEvNotiToShow = spEvNotifType.winners;
        }
        if (game_user.special_event_unlocked && game_user.spEvNotiToShow != spEvNotifType.nothingToShow)
        {
            MainMenu.GoToMenu("Menu.NotifSpecialEvent");
        }
        else TryNotifOffers();
    }

    public static void TryNotifOffers()
    {
        if (MarketPlace.IsOfferActive() == false)
            MarketPlace.UpdateActiveOffer();

        _instance.offerActive = MarketPlace.IsOfferActive();
        _instance.UpdateVisualOffer(_instance.offerActive);

        if (MarketPlace.ShowCoinShop() && load_menu_panel == "Menu.JudasProfile")
        {
            MainMenu.GoToMenu("Menu.CoinShop");
        }
        else TryNotifReview();
    }

    public static void TryNotifReview()
    {
        if (MainMenu.showReminderReview)
        {
            MainMenu.showReminderReview = false;
            MainMenu.GoToMenu("Menu.NotifReview");
        }
        else TryNotifEndGame();
    }

    public static void TryNotifEndGame()
    {
        if (MainMenu.showEndGameScreen)
        {
            MainMenu.blockInput = true;
            MainMenu.showEndGameScreen = false;
            MainMenu.GoToMenu("Menu.EndGameScreen");
        }
        else TryNotifRelic();
    }

    public static void TryNotifRelic()
    {
        last_relic_collection_award = -1;
        for (int c = 0; c < relic_collection_list.Count; c++)
        {
            if (game_user.HasRelicCollection(c) &&
                game_user.UserPerkGrade(relic_collection_list[c]) < 0)
            {
                game_user.GivePerk(relic_collection_list[c]);
                last_relic_collection_award = c;
            }
        }

        if (last_relic_collection_award >= 0)
        {
            // new perk for relic collection
            MainMenu.GoToMenu("Menu.NotifRelicCollection");
        }
        else TryNotifDaily();
    }
    public static void TryNotifDaily()
    {
        if (game_user.souls == -1)
        {
            game_user.souls = -100;
            load_menu_panel = "Menu.DailyKills";
            MainMenu.GoToMenu("Menu.NotifDailyKills");
        }
        else TryNotifTraining();
    }

    public static void TryNotifTraining()
    {
        if (last_training_unlocked < -1000)
        {
            MainMenu.GoToMenu("Menu.NotifTrainingUnlock");
        }
        else _instance.StartCoroutine(EndTryNotifications());
    }

    public static IEnumerator EndTryNotifications()
    {
        if (!string.IsNullOrEmpty(load_menu_panel))
        {
            yield return null;
            MainMenu.GoToMenu(load_menu_panel);
        }

        load_menu_panel = string.Empty;
    }

    public static IEnumerator LoadLevel(int _level)
    {
        if (_instance == null)
        {
            GameManager.Initialize();
        }
        GameManager.current_level_data = GameManager.GetLevelData(_level);

        if (Application.CanStreamedLevelBeLoaded(current_level_data.levelFile))
        {
            LevelManager.is_level_ended = true;
            game_user.last_level_played = current_level_data.levelID;
            GameObject new_loading = (GameObject)Instantiate(Resources.Load("UI/loading_screen"));
            DontDestroyOnLoad(new_loading);
            new_loading.name = "loading_screen";
            current_loading_screen = new_loading;
            LoadingScreen load = new_loading.GetComponent<LoadingScreen>();
            while (!load.CanLoad()) yield return null;

            MainMenu.LeaveMenus(false);

            //need to unload the old level first
            yield return _instance.StartCoroutine(CleanLevel());
            AsyncOperation async_load = Application.LoadLevelAdditiveAsync(current_level_data.levelFile);
            yield return async_load;

            _instance.OnLevelWasLoaded(GameManager.current_level_data.levelID);
        }
    }

    public static IEnumerator CleanLevel()
    {
        if (!_instance)
            Initialize();
        yield return _instance.StartCoroutine(_instance.DoCleanLevel());
    }

    private IEnumerator DoCleanLevel()
    {
        LevelManager.level_loaded = false;
        GameObject guiobj = GameObject.Find("GameUI");
        if (guiobj != null)
            Destroy(guiobj);
        Destroy(GameObject.Find("LevelLoader"));
        Destroy(GameObject.Find("SpecialEvent"));

        Destroy(GameObject.Find("LevelCollisionDown"));
        Destroy(GameObject.Find("LevelCollisionLeft"));
        Destroy(GameObject.Find("LevelCollisionUp"));
        Destroy(GameObject.Find("LevelCollisionRight"));

        PoolManager.FreePoolManager();
        Destroy(GameObject.Find("PoolManager"));
        Destroy(GameObject.Find("LevelLayers"));

        yield return Resources.UnloadUnusedAssets();

    }


    /// <summary>
    /// SINGLETON METHODS
    /// </summary>
    private static GameManager _instance;
    public static void Initialize()
    {
        if (Application.isPlaying && _instance == null)
        {
            GameObject MainThing = (GameObject)Resources.Load("_MutantManagers");
            if (MainThing == null)
            {
                MainThing = new GameObject("_MutantManagers");
                MainThing.SetActive(false);
                _instance = MainThing.AddComponent<GameManager>();
                MainThing.AddComponent<MarketPlace>();
                MainThing.AddComponent<SocialManager>();
                MainThing.AddComponent<AudioManager>();
                MainThing.AddComponent<ZendaRen>();
                ConfigLoader.LoadFromJSON(MainThing, "mutant_managers");
                MainThing.SetActive(true);
            }
            else
            {
                MainThing = (GameObject)Instantiate(MainThing);
                MainThing.name = "_MutantManagers";
            }
            _instance = MainThing.GetComponent<GameManager>();
            DontDestroyOnLoad(MainThing);
        }
    }
    public static GameObject GetManagerObject()
    {
        if (_instance == null)
            Initialize();
        return _instance.gameObject;
    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        name = "_MutantManagers";
        AdManager.Initialize();

        CharsAvailableCurrPlatform = _instance.CharactersAvailable_ANDROID;

        FlurryAgent.Instance.fOnStartSession(FLURRY_API);
        FlurryAgent.Instance.fSetLogEnabled(true);
        FlurryAgent.SendEventFunction = SendEvent;

        TapjoyStart();

        _user.LoadUserFile();

        if (_user._id != "0")
        {
            Dictionary<string, string> session_results = new Dictionary<string, string>();
            session_results["userID"] = _user._id;
            session_results["session_num"] = _user.num_sessions.ToString();
            FlurryAgent.Instance.fLogEvent("session_init", session_results);
        }

        if (_user.user_perks.ContainsKey("perk_power_jesus") == false)
            _user.user_perks["perk_power_jesus"] = 0;
        if (_user.user_perks.ContainsKey("perk_health_jesus") == false)
            _user.user_perks["perk_health_jesus"] = 0;

        if (_user.user_perks.ContainsKey("perk_power_judas") == false)
            _user.user_perks["perk_power_judas"] = 0;
        if (_user.user_perks.ContainsKey("perk_health_judas") == false)
            _user.user_perks["perk_health_judas"] = 0;

        switch (CharsAvailableCurrPlatform)
        {
            case GameLevelData.CharactersAvailableType.OnlyJudas:
                _user.char_selected = 1;
                break;
            case GameLevelData.CharactersAvailableType.OnlyJesus:
                _user.char_selected = 0;
                break;
        }

        StartCoroutine(SyncPlayer());

        // load language
        if (string.IsNullOrEmpty(_user.user_language))
        {
            _user.user_language = Application.systemLanguage.ToString().ToLower();
            DebugConsole.Log("LANGUAGE " + _user.user_language);
        }
        LocalizationManager.LoadLanguage(_user.user_language, false);

        // REQUEST CONFIGURATION VALUES
        ConfigManager.RequestServerConfigs();

        // Read Configure files
        ReadPerks();
    }

    void OnDestroy()
    {
        FlurryAgent.Instance.onEndSession();
        TapjoyDestroy();
    }

    const string ENABLE_LOGGING_IOS = "TJC_OPTION_ENABLE_LOGGING";
    const string ENABLE_LOGGING_ANDROID = "enable_logging";
    private void TapjoyStart()
    {
        AndroidJNI.AttachCurrentThread();
        Dictionary<string, object> connectFlags = new Dictionary<string, object>();
        if (Application.platform == RuntimePlatform.Android)
        {
            connectFlags.Add(ENABLE_LOGGING_ANDROID, true);
            TapjoyPlugin.RequestTapjoyConnect("YOUR_TAPJOY_ANDROID_APP_ID", "YOUR_TAPJOY_ANDROID_SECRET_KEY", connectFlags);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            connectFlags.Add(ENABLE_LOGGING_IOS, true);
            connectFlags.Add("TJC_OPTION_COLLECT_MAC_ADDRESS", "1");
            TapjoyPlugin.RequestTapjoyConnect("YOUR_TAPJOY_IOS_APP_ID", "YOUR_TAPJOY_IOS_SECRET_KEY", connectFlags);
        }

        TapjoyPlugin.getTapPointsSucceeded += HandleGetTapPointsSucceeded;
        TapjoyPlugin.getTapPointsFailed += HandleGetTapPointsFailed;
        TapjoyPlugin.spendTapPointsSucceeded += HandleSpendTapPointsSucceeded;
        TapjoyPlugin.spendTapPointsFailed += HandleSpendTapPointsFailed;
        TapjoyPlugin.tapPointsEarned += HandleTapPointsEarned;
        TapjoyPlugin.viewOpened += HandleViewOpened;
        TapjoyPlugin.viewClosed += HandleViewClosed;
        TapjoyPlugin.showOffersFailed += HandleShowOffersFailed;
    }
    private void TapjoyDestroy()
    {
        TapjoyPlugin.getTapPointsSucceeded -= HandleGetTapPointsSucceeded;
        TapjoyPlugin.getTapPointsFailed -= HandleGetTapPointsFailed;
        TapjoyPlugin.spendTapPointsSucceeded -= HandleSpendTapPointsSucceeded;
        TapjoyPlugin.spendTapPointsFailed -= HandleSpendTapPointsFailed;
        TapjoyPlugin.tapPointsEarned -= HandleTapPointsEarned;
        TapjoyPlugin.viewOpened -= HandleViewOpened;
        TapjoyPlugin.viewClosed -= HandleViewClosed;
        TapjoyPlugin.showOffersFailed -= HandleShowOffersFailed;
    }

    static bool tapjoyTransition = false;
    public static void TapjoyShowOffers()
    {
        tapjoyTransition = true;
        TapjoyPlugin.ShowOffers();
    }

    public void HandleViewOpened(TapjoyViewType viewType)
    {
        Debug.Log("C#: HandleViewOpened");
    }
    public void HandleViewClosed(TapjoyViewType viewType)
    {
        Debug.Log("C#: HandleViewClosed");
    }
    public void HandleShowOffersFailed()
    {
        Debug.Log("C#: HandleShowOffersFailed");
    }
    
    public void HandleTapPointsEarned(int _points)
    {
        Debug.Log("C#: CurrencyEarned: " + _points);
        game_user.user_coins += _points;
    }
    public void HandleGetTapPointsSucceeded(int _points)
    {
        Debug.Log("C#: Get TapPoints Succeeded: " + _points);
        if (_points > 0)
        {
            TapjoyPlugin.SpendTapPoints(_points);
        }
    }
    public void HandleGetTapPointsFailed()
    {
        Debug.Log("C#: Get TapPoints Failed: ");
    }
    public void HandleSpendTapPointsSucceeded(int _points)
    {
        Debug.Log("C#: Spend TapPoints Succeeded: " + _points);
        if (_points > 0)
        {
            HandleTapPointsEarned(_points);
        }
    }
    public void HandleSpendTapPointsFailed()
    {
        Debug.Log("C#: Spend TapPoints Failed: ");
    }

    public static void UpdateServerUserInfo()
    {
        if (_instance)
            _instance.StartCoroutine(_instance.SyncPlayer());
    }

    IEnumerator SyncPlayer()
    {
        WWWForm form = new WWWForm();
        form.AddField("cmd", "SyncProfile");
        form.AddField("user_profile", _user.SerializeToJson());
        WWW _sync = new WWW(ConfigManager.data_server, form);
        DebugConsole.Log(":SYNC: to url = " + _sync.url);
        yield return _sync;
        if (!string.IsNullOrEmpty(_sync.error))
        {
            print(":SYNC: Error -> " + _sync.error);
            yield return false;
        }
        else
        {
            JSON parsed_json = new JSON();
            parsed_json.serialized = _sync.text;
            UserData _us = new UserData();
            _us.DeserializeFromJson(_sync.text);

            string sync_id = parsed_json.ToJSON("_id").ToString("$oid");
            if (sync_id != game_user._id)
            {
                game_user._id = sync_id;
                Dictionary<string, string> session_results = new Dictionary<string, string>();
                session_results["userID"] = game_user._id;
                session_results["session_num"] = game_user.num_sessions.ToString();
                FlurryAgent.Instance.fLogEvent("session_init", session_results);
                foreach (UserData.SocialUserInfo _login_plat in GameManager.game_user.social_logins)
                {
                    if (_login_plat.service == "local")
                        _login_plat.id = game_user._id;
                }
            }

            int coins_bd = parsed_json.ToInt("coins");

            if (game_user.coins < coins_bd)
            {
                game_user.coins = coins_bd;
            }

            game_user.promo_code = _us.promo_code;

            switch (CharsAvailableCurrPlatform)
            {
                case GameLevelData.CharactersAvailableType.OnlyJudas:
                    _user.char_selected = 1;
                    break;
                case GameLevelData.CharactersAvailableType.OnlyJesus:
                    _user.char_selected = 0;
                    break;
            }

            UpdateMusicAndSFXConfiguration();

            yield return true;
        }
    }

    public static void UpdateMusicAndSFXConfiguration()
    {
        AudioManager.SetAudioCategoryValue( "SFX", game_user.sfxVol);
        AudioManager.SetAudioCategoryValue("Music", game_user.musicVol);
    }


   const string FLURRY_API = "YOUR_FLURRY_API_KEY";

    const string TEST_URI = "http://dataserver.gamebackend.example/";

    void SendEvent(string eventId, System.Collections.Generic.Dictionary<string, string> parameters)
    {
        StartCoroutine(SendEventRoutine(eventId, parameters));
    }

    private IEnumerator SendEventRoutine(string eventId, System.Collections.Generic.Dictionary<string, string> parameters)
    {
        WWWForm form = new WWWForm();
        form.AddField("cmd", "LogEvent");
        form.AddField("eventID", eventId);

        if (parameters != null && parameters.ContainsKey("userID"))
        {
            Debug.Log(":LOGENT: _id = " + parameters["userID"]);
            form.AddField("userID", parameters["userID"]);
        }

        
#if UNITY_IPHONE
                    string device_platform = "ios";
#else
                    string device_platform = "android";
#endif
        form.AddField("platform", device_platform);

        string _parms = "{";
        if (parameters != null)
        {
            bool is_first = true;
            foreach (KeyValuePair<string, string> kvp in parameters)
            {
                if (kvp.Key == "userID") continue;
                
                if (!is_first)
                    _parms += ",";
                _parms += "\"" + kvp.Key + "\":";
                
                int _ii = 0;
                float _ff = 0.0f;
                bool is_num = int.TryParse(kvp.Value, out _ii) || float.TryParse(kvp.Value, out _ff);
                if (is_num)
                    _parms += kvp.Value;
                else _parms += "\"" + kvp.Value + "\"";
                is_first = false;
            }
            _parms += "}";
        }
        form.AddField("parameters", _parms);

        Debug.Log(":LOGENT: " + eventId + " => " + _parms);

        WWW _sync = new WWW(TEST_URI, form);
        yield return _sync;
        if (!string.IsNullOrEmpty(_sync.error))
        {
            Debug.Log("Error LOGEVNT: " + _sync.error);
            yield return false;
        }
    }

    /// <summary>
    /// CONFIGURATION MANAGEMENT
    /// </summary>

    public static void ReloadConfigs()
    {
        if (_instance)
        {
            _instance.perks_dict.Clear();
            _instance.ReadPerks();
        }
    }

    public static PlayerPerk.PerkGrade GetPerkGrade(string _perk_name, int _grade)
    {
        if (!_instance || string.IsNullOrEmpty(_perk_name))
            return null;

        PlayerPerk p = null;

        _instance.perks_dict.TryGetValue(_perk_name, out p);
        if (p != null && p.perk_grades != null && p.perk_grades.Count > 0)
        {
            _grade = Mathf.Clamp(_grade, 0, p.perk_grades.Count-1);
            return p.perk_grades[_grade];
        }

        return null;
    }

    public static string GetPerkTooltip(string _perk_name, int _grade = 0)
    {
        if (!_instance || string.IsNullOrEmpty(_perk_name))
            return null;

        PlayerPerk.PerkGrade p = GetPerkGrade(_perk_name, _grade);
        
        string desc = LocalizationManager.GetText("tooltip." + _perk_name + ".lvl" + _grade);
        if (desc == "tooltip." + _perk_name + ".lvl" + _grade)
        {
            desc = LocalizationManager.GetText("tooltip." + _perk_name);
        }

        float total = 0;
        for (int i = 0; i <= _grade && p != null; i++)
        {
            p = GetPerkGrade(_perk_name, i);
            foreach (string effect_key in p.effects.Keys)
            {
                switch (p.effectAccumType)
                {
                    case PlayerPerk.PerkGrade.PerkEffectAccumType.Override:
                        total = p.effects[effect_key];
                        break;
                    case PlayerPerk.PerkGrade.PerkEffectAccumType.Multiply:
                        total = (total == 0) ? p.effects[effect_key] : total * p.effects[effect_key];
                        break;
                    default: // additive
                        total += p.effects[effect_key];
                        break;

                }
            }
        }

        return desc.Replace("__0__", ((int)(total * 100)).ToString("0"));
    }

    public static string[] GetGiftImprovement(int num_of_gifts)
    {
        List<string> gifts = new List<string>(num_of_gifts);
        if (!_instance)
            return gifts.ToArray();

        List<__gift> candidates = new List<__gift>();
        foreach (PlayerPerk perk in _instance.perks_dict.Values)
        {
            int next_grade = game_user.UserPerkGrade(perk.name) + 1;
            PlayerPerk.PerkGrade grade = GetPerkGrade(perk.name, next_grade);
            if (grade == null) continue;
            int price = grade.price;
            int grade_level = grade.level;
            if (price > 0) continue;

            if ((grade_level >= 0 && grade_level <= game_user.level) || (grade.isImmediate && grade_level >= 0))
            {
                if (grade.effects.Count > 0 || next_grade == 0)
                {
                    while (grade.isImmediate && grade.level > 0 && grade.level < game_user.level && next_grade + 1 < perk.perk_grades.Count)
                    {
                        game_user.user_perks[perk.name] = next_grade;
                        next_grade++;
                        grade = GetPerkGrade(perk.name, next_grade);
                    }

                    __gift candidate = new __gift();
                    candidate.name = perk.name;
                    candidate.price = price;
                    switch (CharsAvailableCurrPlatform)
                    {
                        case GameLevelData.CharactersAvailableType.OnlyJudas:
                            if (candidate.name != "perk_throw_jesus" && candidate.name != "perk_specialbreads_jesus" &&
                                candidate.name != "perk_specialfire_jesus" && candidate.name != "perk_specialexplosion_jesus")
                                candidates.Add(candidate);
                            break;
                        case GameLevelData.CharactersAvailableType.OnlyJesus:
                            if (candidate.name != "perk_throw_jesus" && candidate.name != "perk_specialkame_judas" &&
                                candidate.name != "perk_specialrain_judas" && candidate.name != "perk_specialki_judas")
                                candidates.Add(candidate);
                            break;
                        default:
                            if (candidate.name != "perk_throw_jesus")
                                candidates.Add(candidate);
                            break;
                    }
                }
            }
        }

        int lowest_price = 9999;
        List<__gift> cheapest = new List<__gift>();
        while (gifts.Count < num_of_gifts && candidates.Count > 0)
        {
            foreach (__gift g in candidates)
            {
                if (cheapest.Count == 0 || g.price <= lowest_price)
                {
                    if (g.price < lowest_price)
                        cheapest.Clear();
                    lowest_price = g.price;
                    cheapest.Add(g);
                }
            }

            foreach (__gift g in cheapest)
                candidates.Remove(g);

            for (int n = 0; n < num_of_gifts && cheapest.Count > 0; n++)
            {
                int pick = Random.Range(0, cheapest.Count);
                gifts.Add(cheapest[pick].name);
                cheapest.RemoveAt(pick);
            }
        }
        return gifts.ToArray();
    }

    public static List<RelicInfo> relic_list
    {
        get
        {
            if (_instance)
                return _instance.relicList;
            else return new List<RelicInfo>();
        }
    }

    public static Sprite GetRelicSprite(string relicName)
    {
        foreach (GameManager.RelicInfo r in GameManager._instance.relicList)
        {
            if (r.name == relicName)
            {
                return r.icon;
            }
        }
        
        return null;
    }

    public static List<string> relic_collection_list
    {
        get
        {
            if (_instance)
                return _instance.relicCollectionPerksList;
            else return new List<string>();
        }
    }

    public List<int> dailyKillsCountList = new List<int>();
    public static List<int> daily_kills_count_list
    {
        get
        {
            if (_instance)
                return _instance.dailyKillsCountList;
            else return new List<int>();
        }
    }


    public static Sprite GetPerkIcon(string perk_name)
    {
        if (_instance.perkIcons == null || string.IsNullOrEmpty(perk_name))
            return null;

        int user_grade = 1 + (game_user.user_perks.ContainsKey(perk_name) ? game_user.user_perks[perk_name] : 999);
        Sprite s = null;
        for (int i = 0; i < _instance.perkIcons.Count; i++)
        {
            if (_instance.perkIcons[i].name == perk_name && s == null)
            {
                s = _instance.perkIcons[i].icon;
            }

            if (_instance.perkIcons[i].name == perk_name + ".lvl" + user_grade)
            {
                s = _instance.perkIcons[i].icon;
            }
        }

        return s;
    }

    public static Sprite GetWeaponIcon(string weapon_name)
    {
        if (_instance.weaponIcons == null || string.IsNullOrEmpty(weapon_name))
            return null;

        Sprite s = null;
        for (int i = 0; i < _instance.weaponIcons.Count; i++)
        {
            if (_instance.weaponIcons[i].name == weapon_name && s == null)
            {
                s = _instance.weaponIcons[i];
            }
            
        }

        return s;
    }


    // CACHE PERKS
    private void ReadPerks()
    {
        foreach (string perks_file in ConfigManager.ListConfigsOnDir("perks"))
        {
            JSON perks_json = JSON.ReadFromFile(perks_file);
            if (perks_json.ContainsKey("perks_array"))
            {
                foreach (JSON perk_json in perks_json.ToArray<JSON>("perks_array"))
                {
                    PlayerPerk perk = new PlayerPerk();
                    JSON.LoadFromJSON(perk, perk_json);
                    perk.perk_grades.Sort(PlayerPerk.PerkGrade.orderPerkGradeFunc);
                    if (!string.IsNullOrEmpty(perk.name))
                    {
                        this.perks_dict[perk.name] = perk;
                    }
                }
            }
            else
            {
                PlayerPerk perk = new PlayerPerk();
                JSON.LoadFromJSON(perk, perks_json);
                perk.perk_grades.Sort(PlayerPerk.PerkGrade.orderPerkGradeFunc);
                if (!string.IsNullOrEmpty(perk.name))
                {
                    this.perks_dict[perk.name] = perk;
                }
            }
        }
        _user.CachePerksEffects();

        for (int i = 0; i < relicList.Count; i++)
            relicList[i].list_idx = i;

        relicList.Sort(RelicInfo.orderRelicCollectionFunc);
        
    }

    // Use this for initialization
    void Start()
    {
        if (Application.loadedLevelName == "MainMenuScene")
        {
            return;
        }

        // PRECACHE POOLS FOR LEVELS
        foreach (PoolManager.CachePoolData cpool in this.gameObjectPoolGenericList)
        {
            PoolManager.PrecachePool(cpool);
        }
        if (current_level_data != null)
        {
            if (current_level_data.gameObjectPoolList != null)
            {
                foreach (PoolManager.CachePoolData cpool in current_level_data.gameObjectPoolList)
                {
                    PoolManager.PrecachePool(cpool);
                }
            }
        }

        LevelManager.BeginNewLevel();
    }

    bool offerActive = false;
    Transform offer_discount;
    Transform offer_discount_lbl;
    float last_time_checked = 0.0f;

    // Update is called once per frame
    void Update()
    {
        if (current_level_data == null)
        {
            if (offerActive)
            {
                offerActive = MarketPlace.IsOfferActive();
                if (offerActive == false)
                {
                    MarketPlace.UpdateActiveOffer();
                    offerActive = MarketPlace.IsOfferActive();
                    UpdateVisualOffer(offerActive);
                    last_time_checked = TimeManager.game_time;
                }
            }
            else
            {
                if (TimeManager.game_time - last_time_checked >= 60.0f)
                {
                    last_time_checked = TimeManager.game_time;
                    MarketPlace.UpdateActiveOffer();
                    offerActive = MarketPlace.IsOfferActive();
                    UpdateVisualOffer(offerActive);
                }
            }
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            this._spLvlInfo.SaveSpecialLevelData();
            MarketPlace.SaveOffers();
            this._user.SetLastDatePlayed();
            this._user.SaveUser();
            StartCoroutine(SyncPlayer());
            MenuPanelSettings.SchedulePushNotifications();
        }

        if (tapjoyTransition)
        {
            if (pause)
            {
                TapjoyPlugin.AppPause();
                DebugConsole.Log(":TAPJOY: app pause : " + tapjoyTransition);
            }
            else
            {
                TapjoyPlugin.AppResume();
                TapjoyPlugin.GetTapPoints();
                tapjoyTransition = false;
                DebugConsole.Log(":TAPJOY: app resume : " + tapjoyTransition);
            }
        }
    }

    void OnApplicationQuit()
    {
        this._spLvlInfo.SaveSpecialLevelData();
        MarketPlace.SaveOffers();
        this._user.SetLastDatePlayed();
        this._user.SaveUser();
        StartCoroutine(SyncPlayer());
        MenuPanelSettings.SchedulePushNotifications();
    }

    
    void OnLevelWasLoaded(int levelID)
    {
        Debug.Log("===== LEVEL WAS LOADED ======= " + levelID);
        // PRECACHE POOLS FOR LEVELS
        foreach (PoolManager.CachePoolData cpool in this.gameObjectPoolGenericList)
        {
            PoolManager.PrecachePool(cpool);
        }
        if (current_level_data.gameObjectPoolList != null)
        {
            foreach (PoolManager.CachePoolData cpool in current_level_data.gameObjectPoolList)
            {
                PoolManager.PrecachePool(cpool);
            }
        }

        game_user.GetLevelRecord(levelID).times_played += 1;

        LevelManager.BeginNewLevel();
    }

}

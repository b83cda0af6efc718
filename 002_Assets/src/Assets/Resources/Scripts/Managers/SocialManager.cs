/*
 * Keeps one scene-wide SocialManager that registers ISocialPlatform back ends under the keys
 * "local", "facebook" and "googleplay". Its static methods route authentication, score and
 * achievement reports, UI calls and user lookups to those platforms. Awake builds the platform
 * list and dictionary, starts authentication, registers Google Play Games id mappings, and starts
 * a coroutine that pulls per-level record lists from a web endpoint into score_boards_Dict.
 * Authentication callbacks rebuild the user's social logins, load achievements and friends, and
 * then refresh map and record-strip objects in the scene. Most static members read _instance,
 * which Awake sets, so they need Awake to have run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using WeldaTor;
using WeldaTor.Social;

public class SocialManager : MonoBehaviour
{
	/// <summary>
	/// Single live instance. Awake overwrites it with the newest SocialManager to wake, and the
	/// static accessors read through it.
	/// </summary>
	private static SocialManager 	_instance;

    /// <summary>
    /// Ordered list used for broadcasts such as score reports, achievement progress and UIs. It
    /// holds the same objects as social_dict's values, in the order local, facebook, googleplay.
    /// </summary>
    private List<ISocialPlatform> social_platforms;
    /// <summary>
    /// Key-to-platform lookup used by GetPlatform, AuthenticatedService, LoadUser and
    /// GetSocialFriend.
    /// </summary>
    private Dictionary<string, ISocialPlatform> social_dict;
    public SocialManager()
    {

    }
    /// <summary>
    /// Returns null both when no instance exists and when the key is unknown, so callers can't tell
    /// the two cases apart. Keys are the exact lowercase strings added in Awake.
    /// </summary>
    public static ISocialPlatform GetPlatform(string _platform)
    {
        if (!_instance)
            return null;
        if (!_instance.social_dict.ContainsKey(_platform))
            return null;
        return _instance.social_dict[_platform];
    }

    /// <summary>
    /// Local IAchievement whose state lives in serialized fields. targetValue and currentValue are
    /// extra fields that the static ReportProgress uses to turn a raw score into a percentage.
    /// </summary>
    [System.Serializable]
    public class MutantAchievement : IAchievement
    {
        public string _id;
        public bool _completed;
        public bool _hidden;
        public DateTime _lastReportedDate;
        public double _percentCompleted;
        public float targetValue;
        public float currentValue;
        public MutantAchievement()
        {

        }
        public bool completed{
            get{
                return _completed;
            }
            set{
                _completed = value;
            }
        }
        public bool hidden{
            get{
                return _hidden;
            }
            set{
                _hidden = value;
            }
        }
        public string id{
            get{
                return _id;
            }
            set{
                _id = value;
            }
        }
        public DateTime lastReportedDate{
            get{
                return _lastReportedDate;
            }
            set{
                _lastReportedDate = value;
            }
        }
        public double percentCompleted{
            get{
                return _percentCompleted;
            }
            set{
                _percentCompleted = value;
            }
        }
        /// <summary>
        /// Touches no platform. It stamps the report time and sets completed once percentCompleted
        /// reaches 100 (99.9 stays false, 100.0 becomes true), then reports success to any given
        /// callback.
        /// </summary>
        public void ReportProgress(Action<bool> callback){
            _lastReportedDate = DateTime.Now;
            _completed = _percentCompleted >= 100.0;
            if(callback != null)
                callback(true);
        }
    }

    /// <summary>
    /// Inspector row pairing a game-side achievement id with its Google Play id; Awake passes each
    /// pair to AddIdMapping.
    /// </summary>
    [System.Serializable]
    public class AchievementInfo
    {
        public string id;
        public string idGooglePlay;
        public float  completeValue;
        public AchievementInfo()
        {

        }
    }

    /// <summary>
    /// Inspector row pairing a leaderboard's iOS id with its Google Play id. The iOS id is also the
    /// board name Awake passes to LoadScores.
    /// </summary>
    [System.Serializable]
    public class LeaderBoardInfo
    {
        public string id_iOS;
        public string id_GooglePlay;
        public LeaderBoardInfo()
        {

        }
    }

    public List<AchievementInfo> achievement_ids;

    public List<LeaderBoardInfo> leaderboard_ids;

    /// <summary>
    /// These static accessors dereference _instance without a check, so they throw before any
    /// SocialManager has woken.
    /// </summary>
    public static List<AchievementInfo> achievementsIDs{
        get{
            return _instance.achievement_ids;
        }
    }

    public static List<LeaderBoardInfo> leaderboardsIDs{
        get{
            return _instance.leaderboard_ids;
        }
    }
    /// <summary>
    /// Per-level boards indexed by level number and padded with empty boards up to the highest
    /// level seen. UpdateOwnScore and DoLoadScores write here.
    /// </summary>
    public List<MutantLeaderboard> score_boards;
    /// <summary>
    /// Per-level boards keyed by level id, filled by DoLoadScoresNEW and UpdateOwnScoreNew. Awake
    /// creates the dictionary if it wasn't serialized.
    /// </summary>
    public Dictionary<int, MutantLeaderboard> score_boards_Dict;

    public static List<MutantLeaderboard> scoreBoards{
        get{
            return _instance.score_boards;
        }
    }
    public static Dictionary<int, MutantLeaderboard> scoreBoards_Dict{
        get{
            return _instance.score_boards_Dict;
        }
    }

    /// <summary>
    /// Lazy lookup: it reuses _instance, else searches the scene, else adds a new component to the
    /// manager object, but only in play mode. In edit mode it can return null.
    /// </summary>
    private static SocialManager Instance()
    {
        if( !_instance )
        {
            _instance = FindObjectOfType(typeof(SocialManager)) as SocialManager;
            if( !_instance && Application.isPlaying )
                _instance = GameManager.GetManagerObject().AddComponent<SocialManager>();
        }
        return _instance;
    }

    
    /// <summary>
    /// Order matters here. The dictionary must hold a platform before AuthenticatedService can find
    /// it, and the id mappings are registered before the score loops below run.
    /// </summary>
    void Awake()
    {
        _instance = this;

        // The null checks keep serialized or earlier collections. Both platform collections are
        // then cleared, so a repeated Awake starts from an empty set.
        if(social_platforms == null)
            social_platforms = new List<ISocialPlatform>();
        if(social_dict == null)
            social_dict = new Dictionary<string, ISocialPlatform>();
        if(score_boards_Dict == null)
            score_boards_Dict = new Dictionary<int, MutantLeaderboard>();

        social_platforms.Clear();
        social_dict.Clear();

        social_dict["local"] = new LocalSocialPlatform();
        social_platforms.Add(social_dict["local"]);

        // Only "local" and "googleplay" are authenticated here. "facebook" is registered but waits
        // for an explicit AuthenticatedService call.
        AuthenticatedService("local");

        social_dict["facebook"] = new FacebookSocialPlatform();
        social_platforms.Add(social_dict["facebook"]);

        ISocialPlatform play_games = PlayGamesPlatform.Instance;
        social_dict["googleplay"] = play_games;
        social_platforms.Add(play_games);

        AuthenticatedService("googleplay");

        // Maps each game-side id to its Google Play id, so ReportProgressPercent and ReportScore
        // can pass one id string to every platform.
        for(int i = 0; i < achievementsIDs.Count; i++){
            PlayGamesPlatform.Instance.AddIdMapping(achievementsIDs[i].id, achievementsIDs[i].idGooglePlay);
        }
        for(int i = 0; i < leaderboardsIDs.Count; i++){
            PlayGamesPlatform.Instance.AddIdMapping(leaderboardsIDs[i].id_iOS, leaderboardsIDs[i].id_GooglePlay);
        }

        PlayGamesPlatform.DebugLogEnabled = false;
        // The coroutine reads from the web endpoint rather than from a platform, so it doesn't
        // wait for any authentication result.
        _instance.StartCoroutine(LoadAllScores());

        //cargar scores

        for(int p = 0; p < _instance.social_platforms.Count; p++){
            // Requests every leaderboard on every platform by its iOS id; the callback does
            // nothing with the returned array.
            for(int i = 0; i < leaderboardsIDs.Count; i++){
                _instance.social_platforms[p].LoadScores(leaderboardsIDs[i].id_iOS, (IScore[] success) =>
                {
                    
                });
            }
        }

    }

    /// <summary>
    /// Unknown names and a missing instance are ignored. Each successful callback runs
    /// ProcessAuthentication, so that method can run once per platform.
    /// </summary>
    public static void AuthenticatedService(string _service)
    {
        if(_instance && _instance.social_dict.ContainsKey(_service))
        {
            _instance.social_dict[_service].localUser.Authenticate(_instance.ProcessAuthentication);
        }
    }

    /// <summary>
    /// On each success it rebuilds the user's login list from all currently authenticated
    /// platforms, not only the one that called back. It then requests achievements and friends from
    /// each of them, so later successes repeat those requests.
    /// </summary>
    void ProcessAuthentication(bool success)
    {
        if (success)
        {
            DebugConsole.Log(":SOCIAL: Authenticated, checking achievements");
            // Cleared first, so a second successful callback doesn't leave duplicate entries for
            // platforms already recorded.
            GameManager.game_user.social_logins.Clear();
            foreach(KeyValuePair<string, ISocialPlatform> sp in social_dict){
                // Copied into locals so the friends callback, which runs later, logs and stores
                // under the right platform.
                string _plat_name = sp.Key;
                ISocialPlatform plat = sp.Value;
                
                if(plat.localUser != null && plat.localUser.authenticated){
                    GameManager.UserData.SocialUserInfo _socInfo = new GameManager.UserData.SocialUserInfo();
                    _socInfo.id = plat.localUser.id;
                    _socInfo.service = _plat_name;
                    GameManager.game_user.social_logins.Add(_socInfo);

                    DebugConsole.Log(":SOCIAL: (" + _plat_name + ") load achievements: " + plat);
                    plat.LoadAchievements(ProcessLoadedAchievements);

                    plat.localUser.LoadFriends((bool friends_success) => 
                    {
                        Debug.Log( friends_success ? ":SOCIAL: (" + _plat_name + ") friends loaded : " + plat.localUser.friends.Length + " friends" : "Loading friends failed"); 

                        // Old friends for this platform are dropped before the new ones are added.
                        // This also happens when the load failed.
                        GameManager.game_user.CleanSocialFriends(_plat_name);

                        foreach(IUserProfile iu in plat.localUser.friends)
                        {
                            Debug.Log(":SOCIAL: received friend " + _plat_name + " : " + iu.id);
                            GameManager.game_user.AddSocialFriend(_plat_name, iu.id);
                        }
                            

                        // inform score list
                        GameObject level_select = GameObject.Find("map_spots");
                        // Every MapSpotLevel under "map_spots" refreshes its record thumbnail; if
                        // that object isn't in the scene, nothing happens.
                        if(level_select)
                        {
                            MapSpotLevel[] lsl = level_select.GetComponentsInChildren<MapSpotLevel>();
                            foreach(MapSpotLevel l in lsl)
                            {
                                l.UpdateRecordThumb();
                            }
                        }

                        GameObject record_strip = GameObject.Find("Menu.RecordStrip");
                        // The strip is told to redraw only when it exists and is active.
                        if(record_strip && record_strip.activeSelf)
                        {
                            record_strip.SendMessage("UpdateRecordStrip");
                        } 

                    });
                }
            }
            
        }
        else
        {
            Debug.Log(":SOCIAL: Failed to authenticate");
        }
    }

    /// <summary>
    /// Uses the returned array only for its length in the log. It re-sends the locally stored
    /// percentage of every achievement the user holds to all platforms.
    /// </summary>
    void ProcessLoadedAchievements(IAchievement[] achievements)
    {
        for (int i = 0; i < GameManager.game_user.achievementList.Count; i++)
        {
            MutantAchievement a = GameManager.game_user.achievementList[i];
            ReportProgressPercent(a.id, a.percentCompleted);
        }

        if (achievements.Length == 0)
        {
            DebugConsole.Log("Error: no achievements found");
        }
        else
        {
            DebugConsole.Log("Got " + achievements.Length + " achievements");
        }
    }

    /// <summary>
    /// Reports only to authenticated platforms. board is the game-side id, which Play Games
    /// resolves through the mappings made in Awake.
    /// </summary>
    public static void ReportScore(long score,string board)
    {
        if(!_instance) return;

        for(int i = 0; i < _instance.social_platforms.Count; i++)
        {
            if(_instance.social_platforms[i].localUser.authenticated)
            {
                // Copy of the loop index so each callback logs its own platform. A for-loop
                // variable is shared across iterations, so capturing i directly would print its
                // final value.
                int platform = i;
                _instance.social_platforms[i].ReportScore(score, board, (bool success) => {
                    DebugConsole.Log("" + platform + ": " + (success ? "Reported score successfully" : "Failed to report score") );
                });
            }
        }
    }

    /// <summary>
    /// Wraps the single id in a one-element array. Unknown services and a missing instance return
    /// without ever invoking callback.
    /// </summary>
    public static void LoadUser(string userId, string service, System.Action<IUserProfile[]> callback)
    {
        if(!_instance) return;
        if(_instance && _instance.social_dict.ContainsKey(service))
        {
            string[] ids = new string[1];
            ids[0] = userId;
            _instance.social_dict[service].LoadUsers(ids, callback);
        }
    }

    void UserProfile(IUserProfile[] profiles)
    {
        
    }


    /* scores */
    IEnumerator LoadAllScores()
    {
        // yield return waits for each level's first page, but further pages that page starts run
        // alongside the next level. Negative level ids are skipped, and 15 is the page size.
        int l = 0;
        while(l < GameManager.full_level_list.Count)
        {
            if(_instance && GameManager.full_level_list[l].levelID >= 0)
            {
                yield return StartCoroutine(DoLoadScoresNEW(GameManager.full_level_list[l].levelID, 0, 15));
            }
            l++;
        }
    }
    /// <summary>
    /// Refreshes one level's first page of 15 records. Negative level ids and a missing instance
    /// are ignored.
    /// </summary>
    public static void LoadScores(int _level)
    {
        if(_instance && _level >= 0)
            _instance.StartCoroutine(_instance.DoLoadScoresNEW(_level, 0, 15));
    }
  
    /// <summary>
    /// List-indexed loader that writes into score_boards instead of score_boards_Dict. It pages and
    /// merges records the same way DoLoadScoresNEW does.
    /// </summary>
    IEnumerator DoLoadScores(int _level, int _start, int _count)
    {
        WWWForm form = new WWWForm();
        form.AddField( "cmd", "RecordList" );
        form.AddField( "user_id", GameManager.game_user._id );
        form.AddField( "level_id", _level.ToString());
        form.AddField( "start", _start.ToString());
        form.AddField( "count", _count.ToString());
        
        WWW _sync = new WWW( "http://dataserver.example/", form);
        yield return _sync;
        
        if( !String.IsNullOrEmpty(_sync.error) )
        {
            print( ":SYNC: Error friend -> "+_sync.error );
            yield break;
        }
        
        JSON level_records = new JSON();
        level_records.serialized = _sync.text;
        
        int record_count = 0;
        // Pads score_boards so index _level exists; for example, Count 2 and _level 4 inserts
        // boards at 2, 3 and 4.
        int l = score_boards.Count;
        while(l <= _level)
        {
            score_boards.Insert(l, new MutantLeaderboard());
            l++;
        }

        foreach(JSON _rr in level_records.ToList<JSON>("scores"))
        {
            int _rank = _start + record_count;
            int ls = score_boards[_level].scores.Count;
            while(ls <= _rank)
            {
                score_boards[_level].scores.Insert(ls, new MutantScore());
                ls++;
            }

            MutantScore this_score = new MutantScore();
            JSON j_record = _rr.ToArray<JSON>("levelRecords")[0];
            this_score.rank = _rank + 1;
            this_score.points = j_record.ToInt("points");
            foreach(JSON _login in _rr.ToArray<JSON>("social_logins"))
            {
                GameManager.UserData.SocialUserInfo _log_info = new GameManager.UserData.SocialUserInfo();
                _log_info.service = _login.ToString("service");
                _log_info.id = _login.ToString("id");
                this_score.logins.Add(_log_info);
            }

            // check if we already have this score for a user
            bool add_this_score = true;
            int i = 0;
            while(i < score_boards[_level].scores.Count)
            {
                foreach(GameManager.UserData.SocialUserInfo login in score_boards[_level].scores[i].logins)
                {
                    foreach(GameManager.UserData.SocialUserInfo this_login in this_score.logins)
                    {
                        if(login.id == this_login.id && login.service == this_login.service)
                        {
                            if(score_boards[_level].scores[i].points < this_score.points)
                                score_boards[_level].scores[i].points = this_score.points;
                            add_this_score = false;
                        }
                    }
                }

                i++;
            }

            if(add_this_score){
                score_boards[_level].scores[_rank] = this_score;
                record_count++;
            }

        }

        score_boards[_level].scores.Sort(delegate(MutantScore _a, MutantScore _b) {
            return _b.points - _a.points;
        } );

        if(record_count >= _count)
        {
            StartCoroutine(_instance.DoLoadScores(_level, _start + _count, _count));
        }

    }
    /// <summary>
    /// Posts a form for one page of a level's records, merges them into score_boards_Dict[_level],
    /// and sorts by points. When the page was full, it starts itself again for the next page. On a
    /// request error it logs and stops, leaving the board unchanged.
    /// </summary>
    IEnumerator DoLoadScoresNEW(int _level, int _start, int _count)
    {
        WWWForm form = new WWWForm();
        form.AddField( "cmd", "RecordList" );
        // Levels numbered 10000 and above send user_id -1 instead of the user's id, and their
        // levelRecords field is read as one object rather than an array.
        if(_level < 10000)
            form.AddField( "user_id", GameManager.game_user._id);
        else
            form.AddField( "user_id", -1);

        form.AddField( "level_id", _level.ToString());
        form.AddField( "start", _start.ToString());
        form.AddField( "count", _count.ToString());
        
        WWW _sync = new WWW( "http://dataserver.example/", form);
        yield return _sync;
        
        if( !String.IsNullOrEmpty(_sync.error) )
        {
            print( ":SYNC: Error friend -> "+_sync.error );
            yield break;
        }
        
        JSON level_records = new JSON();
        level_records.serialized = _sync.text;
        
        int record_count = 0;
        if(!score_boards_Dict.ContainsKey(_level))
            score_boards_Dict.Add(_level, new MutantLeaderboard());

        foreach(JSON _rr in level_records.ToList<JSON>("scores"))
        {
            // The slot is the page offset plus the records accepted so far. A record skipped as a
            // duplicate doesn't advance record_count, so the next record targets the same slot.
            int _rank = _start + record_count;
            int ls = score_boards_Dict[_level].scores.Count;

            // Pads the list with blank scores so index _rank exists; for example, Count 3 and
            // _rank 5 inserts blanks at 3, 4 and 5.
            while(ls <= _rank)
            {
                score_boards_Dict[_level].scores.Insert(ls, new MutantScore());
                ls++;
            }

            MutantScore this_score = new MutantScore();

            JSON j_record;
            if(_level < 10000)
                j_record = _rr.ToArray<JSON>("levelRecords")[0];
            else
                j_record = _rr.ToJSON("levelRecords");
            // rank is one-based: the first record of the page at _start 0 gets rank 1.
            this_score.rank = _rank + 1;
            this_score.points = j_record.ToInt("points");
            foreach(JSON _login in _rr.ToArray<JSON>("social_logins"))
            {
                GameManager.UserData.SocialUserInfo _log_info = new GameManager.UserData.SocialUserInfo();
                _log_info.service = _login.ToString("service");
                _log_info.id = _login.ToString("id");
                this_score.logins.Add(_log_info);
            }

            // check if we already have this score for a user
            bool add_this_score = true;
            // A record sharing any service and id with an existing entry is merged instead of
            // added, and the entry keeps the higher points (90 is raised to 120; 120 stays over
            // 90). Blank padding entries have no logins, so they never match.
            int i = 0;
            while(i < score_boards_Dict[_level].scores.Count)
            {
                foreach(GameManager.UserData.SocialUserInfo login in score_boards_Dict[_level].scores[i].logins)
                {
                    foreach(GameManager.UserData.SocialUserInfo this_login in this_score.logins)
                    {
                        if(login.id == this_login.id && login.service == this_login.service)
                        {
                            if(score_boards_Dict[_level].scores[i].points < this_score.points)
                                score_boards_Dict[_level].scores[i].points = this_score.points;
                            add_this_score = false;
                        }
                    }
                }

                i++;
            }

            if(add_this_score){
                score_boards_Dict[_level].scores[_rank] = this_score;
                record_count++;
            }

        }

        // Sorts highest points first, so blank zero-point entries fall below positive scores. The
        // stored rank fields keep the values assigned when each entry was inserted.
        score_boards_Dict[_level].scores.Sort(delegate(MutantScore _a, MutantScore _b) {
            return _b.points - _a.points;
        } );

        // A full page (15 accepted of 15 asked) leads to a request for the page starting at _start
        // + 15. Merged duplicates lower record_count and can end paging early.
        if(record_count >= _count)
        {
            StartCoroutine(_instance.DoLoadScoresNEW(_level, _start + _count, _count));
        }

    }
            

    // update own score with latest points
    public static void UpdateOwnScore(int _level, int _points)
    {
        if(!_instance) return;

        // Pads score_boards up to _level before the negative-level check. For a negative level the
        // loop doesn't run, because Count is never below zero.
        int l = _instance.score_boards.Count;
        while(l <= _level)
        {
            _instance.score_boards.Insert(l, new MutantLeaderboard());
            l++;
        }

        bool found = false;

        if(_level < 0) return;

        // Each entry with a "local" login matching the user's id is set to _points, not to the
        // larger value, so a lower score replaces a higher one.
        for(int ss = 0; ss < _instance.score_boards[_level].scores.Count; ss++)
        {
            foreach(GameManager.UserData.SocialUserInfo login in _instance.score_boards[_level].scores[ss].logins)
            {
                if(login.service == "local" && login.id == GameManager.game_user._id)
                {
                    _instance.score_boards[_level].scores[ss].points = _points;
                    found = true;
                }
            }
        }

        // With no matching entry, one is appended with rank 1. Its logins field points to the
        // user's own social_logins list object, so later changes to that list show here too.
        if(!found)
        {
             MutantScore this_score = new MutantScore();
            this_score.rank = 1;
            this_score.points = _points;
            this_score.logins = GameManager.game_user.social_logins;

            _instance.score_boards[_level].scores.Add(this_score);
        }

        // Re-sorts descending by points so the changed or new entry moves into place; rank fields
        // aren't recomputed.
        _instance.score_boards[_level].scores.Sort(delegate(MutantScore _a, MutantScore _b) {
            return _b.points - _a.points;
        } );

        GameObject record_strip = GameObject.Find("Menu.RecordStrip");
        if(record_strip && record_strip.activeSelf)
        {
            record_strip.SendMessage("UpdateRecordStrip");
        } 
        
    }
    /// <summary>
    /// Dictionary counterpart of UpdateOwnScore. It creates the level's board on first use and
    /// signals the strip with UpdateRecordByLevel.
    /// </summary>
    public static void UpdateOwnScoreNew(int _level, int _points)
    {
        if(!_instance) return;

        if(_instance.score_boards_Dict == null || !_instance.score_boards_Dict.ContainsKey(_level))
            _instance.score_boards_Dict.Add(_level, new MutantLeaderboard());

        bool found = false;

        // For a negative level, the board has already been added to the dictionary before this
        // return.
        if(_level < 0) return;

        for(int ss = 0; ss < _instance.score_boards_Dict[_level].scores.Count; ss++)
        {
            foreach(GameManager.UserData.SocialUserInfo login in _instance.score_boards_Dict[_level].scores[ss].logins)
            {
                if(login.service == "local" && login.id == GameManager.game_user._id)
                {
                    _instance.score_boards_Dict[_level].scores[ss].points = _points;
                    found = true;
                }
            }
        }

        if(!found)
        {
             MutantScore this_score = new MutantScore();
            this_score.rank = 1;
            this_score.points = _points;
            this_score.logins = GameManager.game_user.social_logins;

            _instance.score_boards_Dict[_level].scores.Add(this_score);
        }

        _instance.score_boards_Dict[_level].scores.Sort(delegate(MutantScore _a, MutantScore _b) {
            return _b.points - _a.points;
        } );

        GameObject record_strip = GameObject.Find("Menu.RecordStrip");
        if(record_strip && record_strip.activeSelf)
        {
            record_strip.SendMessage("UpdateRecordByLevel");
        } 
        
    }

    /// <summary>
    /// Checks the signed-in user first, then that user's loaded friends. It returns null for an
    /// unknown or unauthenticated service, a missing friend list, or no match.
    /// </summary>
    public static IUserProfile GetSocialFriend(string service, string _id)
    {
        if(!_instance) return null;
        if(_instance.social_dict.ContainsKey(service) && _instance.social_dict[service].localUser != null && _instance.social_dict[service].localUser.authenticated)
        {
            if(_instance.social_dict[service].localUser.id == _id)
                return _instance.social_dict[service].localUser;

            if(_instance.social_dict[service].localUser.friends != null)
            {
                foreach(IUserProfile iup in _instance.social_dict[service].localUser.friends)
                {
                    if(iup != null && iup.id == _id)
                        return iup;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Turns a raw value into a percentage of targetValue, clamped to 0..100, and reports it only
    /// when it beats the stored percentage. For example, target 40 and score 30 give 75; with 50
    /// stored it reports 75, and a later score of 20 (50%) is ignored. Unknown ids do nothing.
    /// </summary>
    public static void ReportProgress(string achievementID, float _score)
    {
        MutantAchievement _achi = GameManager.game_user.UserAchievement(achievementID);
        if(_achi != null)
        {
            double new_prog = 100.0f * Mathf.Clamp01(_score / _achi.targetValue);

            if(new_prog > _achi.percentCompleted){

                _achi.currentValue = _score;
                _achi.percentCompleted = new_prog;
                // The local copy is updated first (timestamp and completed flag); then the same
                // percentage goes to every platform.
                _achi.ReportProgress(null);
                ReportProgressPercent(achievementID, new_prog);
            }
        }
    }

	/* achievements */
    public static void ReportProgressPercent(string achievementID,double progress)
	{
        // Sends the percentage to every registered platform, whether authenticated or not, and
        // ignores each result.
        if(!_instance) return;

        for(int i = 0; i < _instance.social_platforms.Count; i++)
        {
            _instance.social_platforms[i].ReportProgress(achievementID, progress, (bool success) => {});
        }

	}

    public static double GetProgress(string achievementID)
    {
        if(!_instance) return 0.0;
        for(int i = 0; i < _instance.social_platforms.Count; i++)
        {
        }
        return 0.0;
    }

    /// <summary>
    /// Opens the achievements UI on each platform in list order.
    /// </summary>
    public static void ShowAchievementsUI()
    {
        if(!_instance) return;

        for(int i = 0; i < _instance.social_platforms.Count; i++)
        {
            _instance.social_platforms[i].ShowAchievementsUI();
        }
    }

    public static void ShowLeaderboardUI()
    {
        if(!_instance) return;

        for(int i = 0; i < _instance.social_platforms.Count; i++)
        {
            _instance.social_platforms[i].ShowLeaderboardUI();
        }
    }

    /// <summary>
    /// One leaderboard row. Its logins identify the same player across pages and services when
    /// merging.
    /// </summary>
    [System.Serializable]
    public class MutantScore
    {
        public int rank;
        public int points;
        public List<GameManager.UserData.SocialUserInfo> logins = new List<GameManager.UserData.SocialUserInfo>();
    }

    /// <summary>
    /// scores is the list the loaders and UpdateOwnScore methods fill; SocialManager's methods
    /// don't write level, update_time or loading.
    /// </summary>
    [System.Serializable]
    public class MutantLeaderboard
    {
        public int level;
        public DateTime update_time;
        public bool loading = false;
        public List<MutantScore> scores = new List<MutantScore>();
    }
}

/*
 * Connects Unity's social-platform interfaces to Steamworks. SteamSocialUser starts the Steam API
 * on Authenticate, records the local Steam ID and wraps it in a profile that supplies id, name,
 * state and image. SteamSocialPlatform owns one such user and forwards Authenticate and
 * LoadFriends to it; most other calls return early until that user is authenticated. Leaderboard
 * handles arrive asynchronously after LoadScores and are cached by name for ReportScore, so a
 * score is uploaded only for a board whose lookup has already completed. Achievements merge
 * SocialManager's configured IDs into GameManager.game_user's list and push progress into Steam
 * stats.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SocialPlatforms;

using Steamworks;

namespace WeldaTor.Social {
	/// <summary>
	/// The profile properties forward to intern_user, which stays null until Authenticate succeeds,
	/// so reading id, userName, state or image earlier throws NullReferenceException.
	/// </summary>
	public class SteamSocialUser : ILocalUser, IUserProfile {
				
		/// <summary>
		/// Set only by Authenticate from SteamAPI.Init's result; it stays false when init fails or
		/// was never attempted.
		/// </summary>
		private bool intern_authenticated;
		/// <summary>
		/// Null until LoadFriends runs, then replaced by a new array on each call.
		/// </summary>
		private IUserProfile[] intern_friends;
        private bool intern_underage;

        private IUserProfile intern_user;
		
        /// <summary>
        /// Steam ID of the logged-in user, taken from SteamUser.GetSteamID after a successful init.
        /// </summary>
        private CSteamID intern_profile;

        public SteamSocialUser() {			
			
		}

		public bool authenticated { get { return intern_authenticated; } }
		public IUserProfile[] friends { get { return intern_friends; } }
		public bool underage { get { return intern_underage; } }
		
		public CSteamID profile { get { return intern_profile; } }
		public string id { get { return intern_user.id; } }
		public string userName { get { return intern_user.userName; } }
		public bool isFriend { get { return intern_user.isFriend; } }
		public UserState state { get { return intern_user.state; } }
		public Texture2D image { get { return intern_user.image; } }
           	    
		/// <summary>
		/// SteamAPI.Init runs only while not yet authenticated, so repeat calls skip it but still
		/// re-request stats. The callback fires only on success; a failed init calls nothing, and a
		/// missing native library quits the application.
		/// </summary>
		public void Authenticate(Action<bool> callback) {
			if (!intern_authenticated) {
                try {
                    intern_authenticated = SteamAPI.Init();
                } catch (DllNotFoundException e) { // We catch this exception here, as it will be the first occurence of it.
                    Debug.LogError("[Steamworks] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e);
                    Application.Quit();
                    // Application.Quit does not stop execution at once, so this return keeps the
                    // code below from using an API that never started.
                    return;
                }

                Debug.Log("Steam Authenticate: " + intern_authenticated);

                if (intern_authenticated)
                {
                    intern_profile = SteamUser.GetSteamID();
                    intern_user = new SteamSocialUserProfile(intern_profile, false);
                }
			}
            if (intern_authenticated) {

                // The stats result arrives later through OnUserStatsReceived, which only logs it.
                SteamAPICall_t api = SteamUserStats.RequestUserStats(intern_profile);
                CallResult<UserStatsReceived_t> callResult = new CallResult<UserStatsReceived_t>();
                callResult.Set(api, OnUserStatsReceived);

                bool success = SteamUserStats.RequestCurrentStats();
                Debug.Log("RequestCurrentStats: " + success);

                // Reports true before either stats request above has completed.
                callback(intern_authenticated);
            }
		}

        private void OnUserStatsReceived(UserStatsReceived_t pCallback, bool bIOFailure) {
            Debug.Log("[" + 1102 + " - UserStatsReceived] - " + pCallback.m_nGameID + " -- " + pCallback.m_eResult + " -- " + pCallback.m_steamIDUser);
                       
        }
		
		/// <summary>
		/// Rebuilds the friends array from Steam's immediate-friend list, using the same flag for
		/// the count and the lookup so indices 0 to count-1 stay valid. An unauthenticated user
		/// gets callback(false) and keeps the previous array.
		/// </summary>
		public void LoadFriends(Action<bool> callback) {
			if (intern_authenticated) {
				int friendCount = SteamFriends.GetFriendCount( EFriendFlags.k_EFriendFlagImmediate );
				intern_friends = new IUserProfile[ friendCount ];
				
				for ( int i = 0; i < friendCount; ++i ) {
					CSteamID steamIDFriend = SteamFriends.GetFriendByIndex( i, EFriendFlags.k_EFriendFlagImmediate );
					SteamSocialUserProfile friend = new SteamSocialUserProfile(steamIDFriend, true);
					intern_friends[i] = friend;
				}
				
				callback(true);
			}
			else {
				callback(false);
			}
		}
	}
	
	public class SteamSocialPlatform : ISocialPlatform {
		
		private SteamSocialUser _localUser;
		
		//Map SteamLeaderboards.
        private Dictionary<string, SteamLeaderboard_t> m_SteamLeaderboards;
		
		/// <summary>
		/// A new instance always has a null field here, so a fresh local user is created every
		/// time.
		/// </summary>
		public SteamSocialPlatform() {
			if (_localUser == null) {
				_localUser = new SteamSocialUser();
			}

            // Empty until OnLeaderboardFindResult adds entries, keyed by the name Steam reports
            // for each board.
            m_SteamLeaderboards = new Dictionary<string, SteamLeaderboard_t>();
		}
		
		public ILocalUser localUser { get { return _localUser; } }
		
		public void Authenticate(ILocalUser log_user, Action<bool> callback) {
			log_user.Authenticate(callback);
		}
		
		public void LoadFriends(ILocalUser log_user, Action<bool> callback) {
			log_user.LoadFriends(callback);
		}
		
		public bool GetLoading(ILeaderboard leaderboard) {
			return false;
		}
		
		public IAchievement CreateAchievement() {
			// LoadAchievements casts this result back to SocialManager.MutantAchievement, so
			// returning another type would break that cast.
			return new SocialManager.MutantAchievement();
		}

        public ILeaderboard CreateLeaderboard()
        {
            return new UnityEngine.SocialPlatforms.Impl.Leaderboard();
        }
		
		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) {
			// Passes null rather than an array, so callers must handle null.
			callback(null);
		}
		
		/// <summary>
		/// Merges configured achievements into the game user's list: a configured ID the user lacks
		/// gets a new achievement with the configured target, and an existing one has its
		/// targetValue refreshed. For example, configured A and B with the user holding only A
		/// updates A and appends B. The callback receives the whole user list as an array.
		/// </summary>
		public void LoadAchievements(Action<IAchievement[]> callback) {
			if (!localUser.authenticated) {
				return;
			}

            for (int i = 0; i < SocialManager.achievementsIDs.Count; i++)
            {
                var my_achievement = GameManager.game_user.UserAchievement(SocialManager.achievementsIDs[i].id);
                if (my_achievement == null) {
                    var new_ach = (SocialManager.MutantAchievement)CreateAchievement();
                    new_ach.id = SocialManager.achievementsIDs[i].id;                    
                    new_ach.targetValue = SocialManager.achievementsIDs[i].completeValue;
                    GameManager.game_user.achievementList.Add(new_ach);
                }
                else
                {
                    my_achievement.targetValue = SocialManager.achievementsIDs[i].completeValue;
                }
            }

            callback(GameManager.game_user.achievementList.ToArray());
        }
		
		/// <summary>
		/// Finds or creates the named board asynchronously, sorted ascending with numeric display;
		/// when Steam answers, OnLeaderboardFindResult caches the handle ReportScore needs.
		/// </summary>
		public void LoadScores(string leaderboardID, Action<IScore[]> callback) {
			if (!localUser.authenticated) {
				return;
			}

            SteamAPICall_t find_lb = SteamUserStats.FindOrCreateLeaderboard(
                leaderboardID,
                ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending,
                ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
            CallResult<LeaderboardFindResult_t> findLBResult = new CallResult<LeaderboardFindResult_t>();
            findLBResult.Set(find_lb, OnLeaderboardFindResult);

            // Pumps pending Steam callbacks once; the find result may still arrive on a later
            // pump.
            SteamAPI.RunCallbacks();
        }

        /// <summary>
        /// Not-found results are ignored, and the ContainsKey check keeps a repeated lookup of the
        /// same board from throwing in Dictionary.Add.
        /// </summary>
        private void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure) {
            if (pCallback.m_bLeaderboardFound != 0) {
                string leaderboardName = SteamUserStats.GetLeaderboardName(pCallback.m_hSteamLeaderboard);

                if (!m_SteamLeaderboards.ContainsKey(leaderboardName))
                    m_SteamLeaderboards.Add(leaderboardName, pCallback.m_hSteamLeaderboard);


            }

        }
		
		public void LoadScores(ILeaderboard board, Action<bool> callback) {
			LoadScores(board.id, null);
		}
		
		/// <summary>
		/// Only the first ID is used and it must be a decimal 64-bit Steam ID string, since
		/// Convert.ToUInt64 throws on other text. The callback is stored and invoked when the stats
		/// request completes.
		/// </summary>
		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) {
			if (!localUser.authenticated) {
				return;
			}

            user_callback = callback;
            CSteamID friend;            
			friend = new CSteamID(System.Convert.ToUInt64(userIDs[0]));    

            SteamAPICall_t api = SteamUserStats.RequestUserStats(friend);
            CallResult<UserStatsReceived_t> callResult = new CallResult<UserStatsReceived_t>();
            callResult.Set(api, OnOtherUserStatsReceived);
		}

        /// <summary>
        /// Holds the latest LoadUsers callback; a second LoadUsers before the first completes
        /// overwrites it, so both results go to the newer callback.
        /// </summary>
        private Action<IUserProfile[]> user_callback;
        /// <summary>
        /// Wraps the Steam ID from the result in a one-element array whatever bIOFailure or the
        /// result code says.
        /// </summary>
        private void OnOtherUserStatsReceived(UserStatsReceived_t pCallback, bool bIOFailure) {
            var user = new SteamSocialUserProfile(pCallback.m_steamIDUser, true);
            IUserProfile[] result = new IUserProfile[1];
            result[0] = user;
            user_callback(result);

        }
		
		/// <summary>
		/// The Steam achievement name is the ID plus ".ach" and the stat name is the bare ID. While
		/// the achievement is incomplete, the stat is raised to the local currentValue if Steam's
		/// is lower, never lowered, and progress of 100 or more unlocks it before StoreStats
		/// commits. Example: Steam stat 3, local 5, progress 100 sets the stat to 5 and unlocks.
		/// The callback gets true whenever the local achievement exists, false otherwise.
		/// </summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			if (!localUser.authenticated) {
				return;
			}

            var my_achievement = GameManager.game_user.UserAchievement(achievementID);
            if (my_achievement != null)
            {
                bool is_complete;
                bool success = SteamUserStats.GetAchievement(achievementID + ".ach", out is_complete);
                if (success && !is_complete)
                {
                    int curr_value;
                    bool success_stat = SteamUserStats.GetStat(achievementID, out curr_value);
                    if ( success_stat && curr_value < my_achievement.currentValue) {
                        // The cast truncates a fractional currentValue, so 4.9 is stored as 4.
                        SteamUserStats.SetStat(achievementID,(int)my_achievement.currentValue);
                    }

                    if (progress >= 100f)
                    {
                        SteamUserStats.SetAchievement(achievementID + ".ach");                        
                    }
                    SteamUserStats.StoreStats();
                }

                if (callback != null)
                    callback(true);
            }
            else
            {
                if (callback != null)
                    callback(false);
            }
        }

        /// <summary>
        /// Uploads only when an earlier LoadScores cached the board's handle; KeepBest leaves Steam
        /// holding the player's best score, and the score is truncated to int. callback(true) is
        /// sent either way, so callback must not be null.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!localUser.authenticated)
            {
                return;
            }

            // One detail slot is allocated, but the count of 0 passed below sends no details.
            int[] scoreDetails = new int[1];
            if (m_SteamLeaderboards.ContainsKey(board))
            {

                SteamUserStats.UploadLeaderboardScore(m_SteamLeaderboards[board],
                    ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest,
                    (int)score,
                    scoreDetails, 0);
            }



            callback(true);
        }

        public void ShowAchievementsUI() {
			if (!localUser.authenticated) {
				return;
			}
			
			SteamFriends.ActivateGameOverlay("Achievements");
		}

		public void ShowLeaderboardUI() {
			if (!localUser.authenticated) {
				return;
			}
			
			SteamFriends.ActivateGameOverlay("Stats");
		}

        public void ShowWindowsPost() {
            // id reads intern_user, so this needs an authenticated local user.
            SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/profiles/" + _localUser.id + "/home/");
        }

    }

}

// Stands in for the Google Play Games plugin (GooglePlayGames.PlayGamesPlatform), a sign-in service that never signs in:
// authentication and friend loading answer false, loads answer empty, reports answer false.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform _instance;
		public static PlayGamesPlatform Instance { get { return _instance ?? (_instance = new PlayGamesPlatform()); } }

		public static bool DebugLogEnabled = false;

		readonly PlayGamesLocalUser local_user;
		readonly Dictionary<string, string> id_map = new Dictionary<string, string>();

		PlayGamesPlatform() { local_user = new PlayGamesLocalUser(this); }

		/// <summary>Lets the game use its own achievement/leaderboard ids for the Play Games ones.</summary>
		public void AddIdMapping(string fromId, string toId) { id_map[fromId] = toId; }

		public ILocalUser localUser { get { return local_user; } }

		/// <summary>
		/// The callback is invoked with false synchronously, before this method returns, and the
		/// message is logged only when DebugLogEnabled is set. The real plugin starts a Google
		/// sign-in and answers later, with true once signed in.
		/// </summary>
		public void Authenticate(ILocalUser user, Action<bool> callback)
		{
			Log("sign-in failed: no Google Play Games account");
			if (callback != null) callback(false);
		}

		public void LoadFriends(ILocalUser user, Action<bool> callback) { NotSignedIn("LoadFriends", callback); }
		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { if (callback != null) callback(new IUserProfile[0]); }
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { NotSignedIn("ReportProgress " + MapId(achievementID), callback); }
		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { if (callback != null) callback(new IAchievementDescription[0]); }
		public void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
		public IAchievement CreateAchievement() { return new Achievement(); }
		public void ReportScore(long score, string board, Action<bool> callback) { NotSignedIn("ReportScore " + MapId(board), callback); }
		public void LoadScores(string leaderboardID, Action<IScore[]> callback) { if (callback != null) callback(new IScore[0]); }
		public ILeaderboard CreateLeaderboard() { return new Leaderboard(); }
		public void ShowAchievementsUI() { Log("ShowAchievementsUI: not signed in"); }
		public void ShowLeaderboardUI() { Log("ShowLeaderboardUI: not signed in"); }
		public void LoadScores(ILeaderboard board, Action<bool> callback) { NotSignedIn("LoadScores " + MapId(board.id), callback); }
		public bool GetLoading(ILeaderboard board) { return false; }

		string MapId(string id)
		{
			string mapped;
			return id != null && id_map.TryGetValue(id, out mapped) ? mapped : id;
		}

		void NotSignedIn(string what, Action<bool> callback)
		{
			Log(what + ": not signed in");
			if (callback != null) callback(false);
		}

		static void Log(string msg) { if (DebugLogEnabled) Debug.Log("[Play Games] " + msg); }
	}

	public class PlayGamesLocalUser : ILocalUser
	{
		readonly PlayGamesPlatform platform;
		internal PlayGamesLocalUser(PlayGamesPlatform plat) { platform = plat; }

		public void Authenticate(Action<bool> callback) { platform.Authenticate(this, callback); }
		public void LoadFriends(Action<bool> callback) { platform.LoadFriends(this, callback); }
		public IUserProfile[] friends { get { return new IUserProfile[0]; } }
		public bool authenticated { get { return false; } }
		public bool underage { get { return false; } }
		public string userName { get { return string.Empty; } }
		public string id { get { return string.Empty; } }
		public bool isFriend { get { return false; } }
		public UserState state { get { return UserState.Offline; } }
		public Texture2D image { get { return null; } }
	}
}

/*
 * Forwards Unity's social-platform calls to one GameCenterPlatform kept in a static field, so
 * every wrapper instance shares the same Game Center connection and local user. Each forwarding
 * method returns quietly, without calling the callback, when that instance is missing.
 */
using System;

using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.SocialPlatforms.Impl;

using Integer = System.Int32;


namespace WeldaTor.Social
{
	public class GameCenterSocialPlatform : ISocialPlatform
	{
		/// <summary>
		/// Created by the first constructor call and reused by all later instances.
		/// </summary>
		private static GameCenterPlatform _gc_instance;

		public GameCenterSocialPlatform()
		{
			if (_gc_instance == null) {
				_gc_instance = new GameCenterPlatform();
			}
		}
		
		/// <summary>
		/// Returns null only when no instance has been created.
		/// </summary>
		public ILocalUser localUser { get { if(_gc_instance != null){return _gc_instance.localUser;} else{return null;} }}
		
		public void Authenticate (ILocalUser log_user, System.Action<bool> callback)
		{
			log_user.Authenticate(callback);
		}
		
		public void LoadFriends (ILocalUser log_user, System.Action<bool> callback)
		{
			log_user.LoadFriends(callback);
		}

		/// <summary>
		/// Always returns false, whether or not the instance exists.
		/// </summary>
		public bool GetLoading(ILeaderboard leaderboard)
		{
			if (_gc_instance == null) { return false; }
			
			return false;
		}
		
		/// <summary>
		/// Uses Unity's built-in achievement and leaderboard types rather than the game's own.
		/// </summary>
		public IAchievement CreateAchievement()
		{
			return new Achievement();
		}
		
		public ILeaderboard CreateLeaderboard()
		{
			return new Leaderboard();
		}
		
		public void LoadAchievementDescriptions (Action<IAchievementDescription[]> callback)
		{
			if (_gc_instance == null) { return; }
			_gc_instance.LoadAchievementDescriptions(callback);
		}
		
		public void LoadAchievements (Action<IAchievement[]> callback)
		{
			if (_gc_instance == null) { return; }
			_gc_instance.LoadAchievements(callback);
		}
		
		public void LoadScores (string leaderboardID, Action<IScore[]> callback)
		{
			if (_gc_instance == null) { return; }
			_gc_instance.LoadScores(leaderboardID, callback);
		}
		
		public void LoadScores (ILeaderboard board, Action<bool> callback)
		{
			if (_gc_instance == null) { return; }
			_gc_instance.LoadScores(board, callback);
		}
		
		public void LoadUsers (string[] userIDs, Action<IUserProfile[]> callback)
		{
			if (_gc_instance == null) { return; }
			_gc_instance.LoadUsers(userIDs, callback);
		}
		
		public void ReportProgress (string achievementID, double progress, Action<bool> callback)
		{
			// Progress is also dropped when the local user is not authenticated, and the callback
			// is not called in that case.
			if (_gc_instance == null || !_gc_instance.localUser.authenticated) { return; }
			_gc_instance.ReportProgress(achievementID, progress, callback);
		}
		
		public void ReportScore (long score, string board, Action<bool> callback)
		{
			if (_gc_instance == null) { return; }
			_gc_instance.ReportScore(score, board, callback);
		}
		
		public void ShowAchievementsUI ()
		{
			if (_gc_instance == null) { return; }
			_gc_instance.ShowAchievementsUI();
		}

		public void ShowLeaderboardUI ()
		{
			if (_gc_instance == null) { return; }
			_gc_instance.ShowLeaderboardUI();
		}
	}
}

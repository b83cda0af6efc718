// Stand-in for Unity 4's social platform API (UnityEngine.SocialPlatforms): the interfaces in their Unity 4
// shapes, the Impl achievement/leaderboard, and GameCenterPlatform, a sign-in service that is never signed in.
using System;

namespace UnityEngine.SocialPlatforms
{
	public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		bool isFriend { get; }
		UserState state { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
		IUserProfile[] friends { get; }
		bool authenticated { get; }
		bool underage { get; }
	}

	public interface IAchievement
	{
		void ReportProgress(Action<bool> callback);
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
		bool hidden { get; }
		DateTime lastReportedDate { get; }
	}

	public interface IAchievementDescription { }

	public interface IScore { }

	public interface ILeaderboard
	{
		string id { get; set; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		IAchievement CreateAchievement();
		void ReportScore(long score, string board, Action<bool> callback);
		void LoadScores(string leaderboardID, Action<IScore[]> callback);
		ILeaderboard CreateLeaderboard();
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
		void Authenticate(ILocalUser user, Action<bool> callback);
		void LoadFriends(ILocalUser user, Action<bool> callback);
		void LoadScores(ILeaderboard board, Action<bool> callback);
		bool GetLoading(ILeaderboard board);
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	// An achievement of a platform nobody is signed in to: reporting it fails.
	public class Achievement : IAchievement
	{
		public string id { get; set; }
		public double percentCompleted { get; set; }
		public bool completed { get { return percentCompleted >= 100.0; } }
		public bool hidden { get { return false; } }
		public DateTime lastReportedDate { get; private set; }
		public void ReportProgress(Action<bool> callback) { if (callback != null) callback(false); }
	}

	public class Leaderboard : ILeaderboard
	{
		public string id { get; set; }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	using UnityEngine.SocialPlatforms.Impl;

	// Game Center, a sign-in service: the local user is never authenticated, loads answer empty, reports fail.
	public class GameCenterPlatform : ISocialPlatform
	{
		class LocalUser : ILocalUser
		{
			public string userName { get { return ""; } }
			public string id { get { return ""; } }
			public bool isFriend { get { return false; } }
			public UserState state { get { return UserState.Offline; } }
			public Texture2D image { get { return null; } }
			public IUserProfile[] friends { get { return new IUserProfile[0]; } }
			public bool authenticated { get { return false; } }
			public bool underage { get { return false; } }
			/// <summary>
			/// Authenticate reports false at once and signs nobody in in this stub, unlike Game
			/// Center, which runs its sign-in and reports the outcome.
			/// </summary>
			public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
			public void LoadFriends(Action<bool> callback) { if (callback != null) callback(false); }
		}

		readonly LocalUser local_user = new LocalUser();

		public ILocalUser localUser { get { return local_user; } }
		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { if (callback != null) callback(new IUserProfile[0]); }
		/// <summary>
		/// Progress is never sent and the callback always gets false here, unlike Game Center,
		/// which submits it to the service.
		/// </summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { if (callback != null) callback(new IAchievementDescription[0]); }
		public void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
		public IAchievement CreateAchievement() { return new Achievement(); }
		public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
		public void LoadScores(string leaderboardID, Action<IScore[]> callback) { if (callback != null) callback(new IScore[0]); }
		public ILeaderboard CreateLeaderboard() { return new Leaderboard(); }
		/// <summary>
		/// Both UI calls are empty in this stub, whereas Game Center opens its achievements or
		/// leaderboard view.
		/// </summary>
		public void ShowAchievementsUI() { }
		public void ShowLeaderboardUI() { }
		public void Authenticate(ILocalUser user, Action<bool> callback) { user.Authenticate(callback); }
		public void LoadFriends(ILocalUser user, Action<bool> callback) { user.LoadFriends(callback); }
		public void LoadScores(ILeaderboard board, Action<bool> callback) { if (callback != null) callback(false); }
		public bool GetLoading(ILeaderboard board) { return false; }
	}
}

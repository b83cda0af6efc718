/*
 * Provides an offline social platform: a local user that authenticates at once, a settable profile
 * type, and a platform that keeps achievements in GameManager.game_user. Other users are looked up
 * through a game server. Most callbacks run synchronously. User lookup runs as a coroutine on the
 * GameManager object and may hand off to SocialManager.LoadUser for a Facebook picture. Score
 * calls report success without storing anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace WeldaTor.Social
{
	// No authentication, all users are local
	public class	LocalSocialUser : ILocalUser
	{
		private bool intern_authenticated = false;
		private IUserProfile[] intern_friends = null;
		private bool intern_underage = false;

		private UserState intern_state = UserState.Offline;
		private bool intern_isFriend = false;
		
		private Texture2D intern_image = null;

		public LocalSocialUser()
		{
		}
		

		public bool authenticated
		{
			get { return intern_authenticated; }
		}
		
		public IUserProfile[] friends
		{
			get { return intern_friends; }
		}
		
		public bool underage
		{
			get { return intern_underage; }
		}
		
		/// <summary>
		/// Id and name come from the game's own user record, so they follow changes to
		/// GameManager.game_user.
		/// </summary>
		public string id
		{
			get { return GameManager.game_user._id; }
		}
		
		public string userName
		{
			get { return GameManager.game_user.user_name; }
		}
		
		public bool isFriend
		{
			get { return intern_isFriend; }
		}
		
		public UserState state
		{
			get { return intern_state; }
		}

		public UnityEngine.Texture2D image {
			get { return intern_image;}
		}

		/// <summary>
		/// Always succeeds synchronously, and the callback must be non-null.
		/// </summary>
		public void Authenticate (Action<bool> callback)
		{
			intern_authenticated = true;

			callback(true);
		}
		
		/// <summary>
		/// Always yields an empty friend list.
		/// </summary>
		public void LoadFriends (Action<bool> callback)
		{
			intern_friends = new IUserProfile[0];

			callback(true);
		}
	}

	/// <summary>
	/// This is our own implementation of the IUserProfile interface.
	/// </summary>
	public class UserProfile : IUserProfile
	{
		private string intern_id;
		private string intern_userName;
		private bool intern_isFriend;
		private UserState intern_state;
		private Texture2D intern_image;
		
		public string id {
			get { return intern_id; }
			set { intern_id = value; }
		}
		
		public string userName {
			get { return intern_userName; }
			set { intern_userName = value; }
		}

		public bool isFriend {
			get { return intern_isFriend; }
			set { intern_isFriend = value; }
		}

		public UserState state {
			get { return intern_state; }
			set { intern_state = value; }
		}

		public Texture2D image {
			get { return intern_image; }
			set { intern_image = value; }
		}


	}

	public class LocalSocialPlatform : ISocialPlatform
	{
		private LocalSocialUser _localUser;

		private string userId;

		public LocalSocialPlatform()
		{
			if (_localUser == null) {
				_localUser = new LocalSocialUser();
			}
		}
		
		public ILocalUser localUser { get { return _localUser; } }
		
		public void Authenticate (ILocalUser log_user, System.Action<bool> callback)
		{
			log_user.Authenticate(callback);
		}
		
		public void LoadFriends (ILocalUser log_user, System.Action<bool> callback)
		{
			log_user.LoadFriends(callback);
		}
		
		public bool GetLoading(ILeaderboard leaderboard)
		{
			return false;
		}
		
		public IAchievement CreateAchievement()
		{
			return new SocialManager.MutantAchievement();
		}
		
		public ILeaderboard CreateLeaderboard()
		{
			return null;
		}
		
		/// <summary>
		/// Passes null, so callers get no descriptions on this platform.
		/// </summary>
		public void LoadAchievementDescriptions (Action<IAchievementDescription[]> callback)
		{
			callback(null);
		}
		
		/// <summary>
		/// Brings the stored achievement list in line with SocialManager.achievementsIDs. Missing
		/// entries are created with their target value, and existing ones have it refreshed. The
		/// callback receives the whole stored list, including any entries not in the ID list.
		/// </summary>
		public void LoadAchievements (Action<IAchievement[]> callback)
		{
			for(int i = 0; i < SocialManager.achievementsIDs.Count; i++)
			{
				SocialManager.MutantAchievement _ach = GameManager.game_user.UserAchievement( SocialManager.achievementsIDs[i].id );

				if(_ach == null)
				{
					SocialManager.MutantAchievement one = (SocialManager.MutantAchievement)CreateAchievement();

					one.id = SocialManager.achievementsIDs[i].id;
					one.targetValue = SocialManager.achievementsIDs[i].completeValue;
					
					GameManager.game_user.achievementList.Add(one);
				}
				else
				{
					_ach.targetValue = SocialManager.achievementsIDs[i].completeValue;
				}
			}

			callback(GameManager.game_user.achievementList.ToArray());		
		}
		
		public void LoadScores (string leaderboardID, Action<IScore[]> callback)
		{
			callback(null);
		}
		
		public void LoadScores (ILeaderboard board, Action<bool> callback)
		{
			callback(true);
		}
		
		/// <summary>
		/// Only userIDs[0] is used, and the id and callback reach the coroutine through fields.
		/// </summary>
		public void LoadUsers (string[] userIDs, Action<IUserProfile[]> callback)
		{
			userId = userIDs[0];

			user_callback = callback;

			GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine(
				this.LoadUserLocal()
			);
		}

		private Action<IUserProfile[]> user_callback;

		private System.Collections.IEnumerator LoadUserLocal()
		{
			// StartCoroutine runs this body up to the first yield before LoadUsers returns. These
			// copies are therefore taken before another LoadUsers call can overwrite the fields.
			string coroutineUserId = userId;
			Action<IUserProfile[]> coroutineCallback = user_callback;
			
			WWWForm form = new WWWForm();
			
			form.AddField("cmd", "userlocalinfo");
			form.AddField("user_id", userId);
			
			WWW _sync = new WWW("http://game-server.example/", form);
			yield return _sync;
			
			// A failed request answers with an empty array instead of a one-element one.
			if (!string.IsNullOrEmpty(_sync.error))
			{
				DebugConsole.Log(":SYNC: Error load user local -> " + _sync.error );
				coroutineCallback(new IUserProfile[0]);
				yield break;
			}
			
			JSON userProfileDB = new JSON();
			userProfileDB.serialized = _sync.text;

			IUserProfile[] userProfiles = new IUserProfile[1];
			UserProfile _userProfile = new UserProfile();
			_userProfile.id = coroutineUserId; 
			
			// A response without an image key is treated as an unknown user, which gets a fixed
			// fallback name and no picture.
			if(userProfileDB.ContainsKey("image"))
			{
				_userProfile.userName = userProfileDB.ToString("name");
				
				int imageSelected = userProfileDB.ToInt("image");
				
				// Image 0 means the Facebook picture is used. Other values pick one of the default
				// images by that index.
				if(imageSelected == 0)
				{
					GameManager.UserData.SocialUserInfo login = new GameManager.UserData.SocialUserInfo();
					
					// If several Facebook logins are listed, the last one wins.
					foreach(JSON _login in userProfileDB.ToArray<JSON>("logins" ) )
					{
						if(_login.ToString("service") == "facebook" )
						{
							login.id = _login.ToString("id");
							login.service = _login.ToString("service");
						}
					}
					
					if(login.service == "facebook")
					{
						SocialManager.LoadUser(login.id, login.service,
						                       delegate (IUserProfile[] users) {
							
							// The callback fires only when exactly one profile comes back;
							// otherwise this lookup never answers.
							if(users.Length == 1)
							{
								_userProfile.image = users[0].image;
								
								userProfiles[0] = _userProfile;
								
								coroutineCallback(userProfiles);
							}
						});
					}
					else
					{
						// Without a Facebook login the profile gets no picture.
						_userProfile.isFriend = false;
						_userProfile.image = null;
						
						userProfiles[0] = _userProfile;
						
						coroutineCallback(userProfiles);
					}
				}
				else
				{
					_userProfile.image = MainMenu.GetDefaultUserImage(userProfileDB.ToInt("image")).texture;
					
					userProfiles[0] =	_userProfile;
					
					coroutineCallback(userProfiles);
				}
			}
			else
			{
				_userProfile.userName = "Judas";
				_userProfile.isFriend = false;
				_userProfile.image = null;
				
				userProfiles[0] = _userProfile;
				
				coroutineCallback(userProfiles);		
			}
		}
		
		/// <summary>
		/// Progress only moves upward. With 40 stored, 60 is saved, reported and answered true,
		/// while 30 leaves it unchanged and answers false. Unknown ids also answer false, and a
		/// null callback is allowed.
		/// </summary>
		public void ReportProgress (string achievementID, double progress, Action<bool> callback)
		{
			IAchievement _achiev = GameManager.game_user.UserAchievement(achievementID);
			
			if(_achiev != null)
			{
				if(progress > _achiev.percentCompleted)
				{
					_achiev.percentCompleted = progress;
					
					_achiev.ReportProgress(delegate(bool success) {});
					
					if(callback != null)
					{
						callback(true);
					}
				}
				else if(callback != null)
				{
					callback(false);
				}
			}
			else if(callback != null)
			{
				callback(false);
			}
		}
		
		/// <summary>
		/// Reports success without recording the score.
		/// </summary>
		public void ReportScore (long score, string board, Action<bool> callback)
		{
			callback(true);
		}
		
		public void ShowAchievementsUI ()
		{
		}
		
		public void ShowLeaderboardUI ()
		{
		}
	}
}

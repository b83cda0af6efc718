/*
 * Adapts Facebook Graph requests to Unity's social-platform interface. The only real work is user
 * lookup; the achievement, score and UI calls are empty or return fixed values. A lookup runs as a
 * chain: LoadUsers clones the platform and asks for the name, then LoadedNameProfile asks for the
 * picture. LoadedPictureProfile then either finishes or hands off to a download coroutine hosted
 * on the GameManager object. Each clone's profile, result array and callback belong to that one
 * chain, and every path ends with a single call to the caller's callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SocialPlatforms;

using Integer = System.Int32;


namespace WeldaTor.Social
{
	public class FacebookSocialPlatform : ISocialPlatform
	{
		private FacebookSocialUser _localUser;
		private string userId;
		private System.Action<IUserProfile[]> user_callback;
		private IUserProfile[] usersProfile;
		private FacebookSocialUserProfile user_profile;
		
		
		/// <summary>
		/// Building the platform builds its local user, whose constructor starts Facebook
		/// initialisation.
		/// </summary>
		public FacebookSocialPlatform()
		{
			if (_localUser == null)
			{
				_localUser = new FacebookSocialUser();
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

		/// <summary>
		/// Always reports that no leaderboard is loading.
		/// </summary>
		public bool GetLoading(ILeaderboard leaderboard)
		{
			return false;
		}
		
		public IAchievement CreateAchievement()
		{
			return new SocialManager.MutantAchievement();
		}
		
		/// <summary>
		/// Returns null, so this platform offers no leaderboard object.
		/// </summary>
		public ILeaderboard CreateLeaderboard()
		{
			return null;
		}

		public void LoadAchievementDescriptions (Action<IAchievementDescription[]> callback)
		{
		}
		
		public void LoadAchievements (Action<IAchievement[]> callback)
		{
		}
		
		public void LoadScores (string leaderboardID, Action<IScore[]> callback)
		{
		}
		
		public void LoadScores (ILeaderboard board, Action<bool> callback)
		{
		}
		
		/// <summary>
		/// Expects at least one id, and only userIDs[0] is looked up, so the callback receives a
		/// one-element array. An empty array throws before any request is sent.
		/// </summary>
		public void LoadUsers (string[] userIDs, Action<IUserProfile[]> callback)
		{
			FacebookSocialPlatform load = (FacebookSocialPlatform)MemberwiseClone();	// each load keeps its own user, profile and callback
			load.user_callback = callback;
			load.user_profile = new FacebookSocialUserProfile();
			load.usersProfile = new IUserProfile[1];
			
			load.userId = userIDs[0];

			FB.API("/" + load.userId + "?fields=name", Facebook.HttpMethod.GET, load.LoadedNameProfile);
		}

		/// <summary>
		/// A failed name request still goes on to the picture request, with a fixed fallback name
		/// in place of the real one.
		/// </summary>
		public void LoadedNameProfile(FBResult result)
		{
			if (result.Error != null)
			{
				user_profile.SetNameProfile("Judas");
				usersProfile[0] = user_profile;
			}
			else
			{
				JSON tmp = new JSON();
				tmp.serialized = result.Text;

				user_profile.SetNameProfile(tmp["name"].ToString());
				usersProfile[0] = user_profile;
			}

			FB.API("/" + userId + "/picture?redirect=0&type=normal&height=64&width=64", Facebook.HttpMethod.GET, LoadedPictureProfile);
		}

		/// <summary>
		/// On error the picture is cleared and the callback fires at once. On success the picture
		/// URL is read from data.url.
		/// </summary>
		public void LoadedPictureProfile(FBResult result)
		{
			if (result.Error != null)
			{
				Texture2D image = null;
				
				user_profile.SetPictureProfile(image);
				user_callback(usersProfile);
			}
			else
			{
				Dictionary<string, object> data = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(result.Text);
				Dictionary<string, object> profile = (Dictionary<string, object>)(data["data"]);
				
				object obj_image_url = null;
				string image_url = string.Empty;
				
				if(profile.TryGetValue("url", out obj_image_url))
				{
					image_url = (string) obj_image_url;

					// This class is not a component, so the download coroutine runs on the
					// GameManager object.
					GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine(
						this.SetPictureProfileByUrl(image_url)
						);
				}
				else
					user_callback(usersProfile);
			}
		}

		/// <summary>
		/// A failed download leaves the picture unset, but the callback is still invoked with the
		/// name already filled in.
		/// </summary>
		public System.Collections.IEnumerator SetPictureProfileByUrl(string url_pic)
		{
			WWW www = new WWW(url_pic);

			yield return www;

			if (string.IsNullOrEmpty(www.error))
				user_profile.SetPictureProfile(www.texture);
			usersProfile[0] = user_profile;

			user_callback(usersProfile);
		}

		public void ReportProgress (string achievementID, double progress, Action<bool> callback)
		{
		}
		
		public void ReportScore (long score, string board, Action<bool> callback)
		{
		}
		
		public void ShowAchievementsUI ()
		{
		}

		public void ShowLeaderboardUI ()
		{
		}
	}
}

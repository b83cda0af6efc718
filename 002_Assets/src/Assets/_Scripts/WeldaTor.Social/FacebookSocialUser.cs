/*
 * Wraps the Facebook SDK as Unity's local user. It initialises the SDK, logs in, fills its id,
 * name and thumbnail from Graph requests, and loads the friend list. Authentication runs
 * Authenticate, then OnInitComplete, then CallFBLogin when not logged in, then LoginCallback and
 * GetPlayerInfo. The pending authenticated_callback is carried across these steps and cleared
 * after its single call. A picture request runs alongside GetPlayerInfo and, once downloaded, asks
 * map spots and the record strip to redraw. LoadFriends keeps friends_callback for
 * GetListOfFriends in the same way.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace WeldaTor.Social
{
	public class FacebookSocialUser : ILocalUser
	{
		private bool intern_authenticated = false;
		private IUserProfile[] intern_friends = null;
		private bool intern_underage = false;
		private string intern_id = "local";
		private string intern_userName = "Judas";
		private UserState intern_state = UserState.Offline;
		private bool intern_isFriend = false;
		private Texture2D intern_image = null;

		/// <summary>
		/// Set once initialisation completes, so later Authenticate calls skip FB.Init.
		/// </summary>
		private bool FB_init = false;
		/// <summary>
		/// Holds the last status text and is only used for logging.
		/// </summary>
		private string FB_lastResponse = null;


		/// <summary>
		/// FB_init is still false for a new instance, so construction starts initialisation. With
		/// no pending callback, this only fetches the profile when a session already exists.
		/// </summary>
		public FacebookSocialUser ()
		{
			if(!FB_init)
			{
				FB.Init(OnInitComplete, OnHideUnity);
			}
			else
			{
				OnInitComplete();
			}
		}

		/// <summary>
		/// Reads the SDK's login state directly rather than any stored flag.
		/// </summary>
		public bool authenticated {
			get { return FB.IsLoggedIn; }
		}

		public IUserProfile[] friends {
			get { return intern_friends; }
		}

		public bool underage {
			get { return intern_underage; }
		}

		public string id {
			get { return intern_id; }
		}

		public string userName {
			get { return intern_userName; }
		}

		public bool isFriend {
			get { return intern_isFriend; }
		}

		public UserState state {
			get { return intern_state; }
		}

		public Texture2D image {
			get { return intern_image;}
		}

		/// <summary>
		/// Parses data.url from the picture response and starts the download on the GameManager
		/// object. When no url is present the thumbnail stays unchanged.
		/// </summary>
		void GetOwnThumb(FBResult result)
		{
			if (result.Error != null)
			{
				FB_lastResponse = "Error Response:\n" + result.Error;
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

					GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine(
						this.LoadPictureEnumerator(image_url)
					);
				}

				FB_lastResponse = "Pic url OK: " + image_url;
			}
			Debug.Log(":FB: PIC ." + userName + ". => " + FB_lastResponse);
		}

		/// <summary>
		/// On a download error it stops before touching the image, so the previous thumbnail is
		/// kept.
		/// </summary>
		private IEnumerator LoadPictureEnumerator(string url)
		{
			WWW www = new WWW(url);

			yield return www;
			if (!string.IsNullOrEmpty(www.error))
				yield break;

			intern_image = www.texture;

			GameObject map_spots = GameObject.Find("map_spots");

			if(map_spots)
			{
				foreach(MapSpotLevel _spot in map_spots.GetComponentsInChildren<MapSpotLevel>() )
				{
					_spot.UpdateRecordThumb();
				}
			}
			GameObject record_strip = GameObject.Find("Menu.RecordStrip");
				
			if(record_strip && record_strip.activeSelf)
			{
				record_strip.SendMessage("UpdateRecordByLevel");
			}
		}


		/// <summary>
		/// The callback is kept until the chain reports: false from LoginCallback on error or
		/// cancel, otherwise the result of GetPlayerInfo.
		/// </summary>
		public void Authenticate (System.Action<bool> callback)
		{
			authenticated_callback = callback;
			

			if(!FB_init)
			{
				FB.Init(OnInitComplete, OnHideUnity);
			}
			else
			{
				OnInitComplete();
			}
		}

		#region Facebook Connect
		private System.Action<bool> authenticated_callback = null;

		private void OnInitComplete()
		{
			DebugConsole.Log(":FB:Init completed: Is user logged in? " + FB.IsLoggedIn);

			FB_init = true;

			// When not logged in and nothing has asked to authenticate, as during construction, no
			// login dialog is shown.
			if(!FB.IsLoggedIn)
			{
				if(authenticated_callback != null)
				{
					CallFBLogin();
				}
			}
			else
			{
				// LoginCallback treats a null result as success and then fetches the profile of
				// the existing session.
				LoginCallback(null);
			}
		}

		private void OnHideUnity(bool isGameShown)
		{
			Debug.Log("Is game showing? " + isGameShown);
		}


		private void CallFBLogin()
		{
			FB.Login("email,public_profile,user_friends", LoginCallback);
		}

		void LoginCallback(FBResult result)
		{
			bool log_stat = false;

			if(result != null && result.Error != null)
			{
				log_stat = false;
				FB_lastResponse = "Error Response:\n" + result.Error;
			}
			else if (!FB.IsLoggedIn)
			{
				log_stat = false;

				FB_lastResponse = "Login cancelled by Player";
			}
			else
			{
				log_stat = true;
				FB_lastResponse = "Login was successful!";

				string query2 = "/me?fields=id,name";

				FB.API(query2, Facebook.HttpMethod.GET, GetPlayerInfo);
				FB.API("/me/picture?redirect=0&type=normal&height=64&width=64", Facebook.HttpMethod.GET, GetOwnThumb);
			}

			// Only failures report here. On success the callback is left for GetPlayerInfo, so it
			// fires after the id and name are known.
			if(!log_stat && authenticated_callback != null)
			{
				authenticated_callback(log_stat);
				authenticated_callback = null;
			}

			DebugConsole.Log(":FB: PROF " + FB_lastResponse);
		}

		void GetPlayerInfo(FBResult result)
		{
			bool log_stat = false;

			if (result.Error != null)
			{
				FB_lastResponse = "Error Response:\n" + result.Error;
			}
			else
			{
				FB_lastResponse = "User Info OK: " + result.Text;

				// The response is parsed once for id and once for name. Both keys are expected,
				// and a missing one throws.
				intern_id = 	(string)((Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(result.Text))["id"];
				intern_userName =  (string)((Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(result.Text))["name"];

				log_stat = true;

				GameObject record_strip = GameObject.Find("Menu.RecordStrip");
				
				if(record_strip && record_strip.activeSelf)
				{
					record_strip.SendMessage("UpdateRecordStrip");
				}
			}

			// Cleared after calling, so a later LoginCallback, such as one from a repeated init,
			// cannot report twice.
			if(authenticated_callback != null)
			{
				authenticated_callback(log_stat);
				authenticated_callback = null;
			}

			Debug.Log(":FB:" + FB_lastResponse + " . ");
		}
		#endregion


		public void UnAuthenticate ()
		{
			CallFBLogout();
		}

		#region MENU Logout FB
		private void CallFBLogout()
		{
			FB.Logout();
		}
		#endregion

		#region Loading Friends
		/// <summary>
		/// Clears the list before the request, so friends is empty rather than stale until the
		/// response arrives.
		/// </summary>
		public void LoadFriends (System.Action<bool> callback)
		{
			friends_callback = callback;

			intern_friends = new IUserProfile[0];

			DebugConsole.Log(":FB: asking for friends ...");

			string query = "/me/friends";

			FB.API(query, Facebook.HttpMethod.GET, GetListOfFriends);
		}

		private System.Action<bool> friends_callback = null;

		private void GetListOfFriends(FBResult result)
		{
			bool log_stat;

			bool ok_io = false;

			if (result.Error != null)
			{
				log_stat = false;
				FB_lastResponse = "Error Response:\n" + result.Error;
			}
			else
			{
				log_stat = true;
				FB_lastResponse = "Friend List OK: " + result.Text;

				DebugConsole.Log(":FB:" + FB_lastResponse + " . ");

				JSON tmp = new JSON();
				tmp.serialized = result.Text;

				// Each friend is appended by rebuilding the array, and its picture is requested
				// separately. Pictures may therefore arrive after friends_callback has run.
				foreach(JSON node_fr in tmp.ToList<JSON>("data") )
				{
					DebugConsole.Log(":FB: friend :" +
						node_fr["id"] + ":" + " = " + node_fr["name"]
					);
					
					FacebookSocialUserProfile all_profiles_info = new FacebookSocialUserProfile();
					
					all_profiles_info.SetFriendProfile(
						node_fr.ToString("id"), 
						node_fr.ToString("name")
						);
					
					List<IUserProfile> tmp_list = new List<IUserProfile>(intern_friends);
					tmp_list.Add(all_profiles_info);
					
					intern_friends = tmp_list.ToArray();
					
					FB.API("/" + all_profiles_info.id + "/picture?redirect=0&type=normal&height=64&width=64", Facebook.HttpMethod.GET, all_profiles_info.LoadedPictureProfile);
				}

				// The next-page link is only logged, so friends beyond the first page are not
				// collected.
				if(tmp.ContainsKey("paging"))
				{
					JSON paging_node = tmp.ToJSON("paging");

					if( paging_node.ContainsKey("next") )
					{
						DebugConsole.Log(":FB: next friend in URL "+ paging_node["next"] );
					}
				}
			}

			// friends_callback must have been set by LoadFriends. It receives false only when the
			// request itself failed.
			if(!ok_io)
			friends_callback(log_stat);

			DebugConsole.Log(":FB:" + FB_lastResponse + " . ");
		}
		#endregion
	}
}

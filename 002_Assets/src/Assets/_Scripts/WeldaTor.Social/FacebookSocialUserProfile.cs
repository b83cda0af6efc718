/*
 * Holds one Facebook user's id, name and picture as a Unity social-platform user profile, with
 * state left Offline. LoadedPictureProfile reads a picture URL from a Facebook result, and
 * GameManager runs the download coroutine. Once the texture is stored, map level spots and an
 * active record strip are told to refresh their thumbnails.
 */
using System.Collections;
using System.Collections.Generic;

using Facebook.MiniJSON;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace WeldaTor.Social
{
	public class FacebookSocialUserProfile : IUserProfile	{
		private string intern_id = string.Empty;
		private Texture2D intern_image;
		private bool intern_isFriend;
		private UserState intern_state = UserState.Offline;
		private string intern_userName = string.Empty;

		public FacebookSocialUserProfile()
		{ }

		public void SetFriendProfile(string _id, string _name)
		{
			intern_id 			= _id;
			intern_userName 	= _name;
			intern_isFriend 	= true;
		}

		/// <summary>
		/// On a download error the coroutine stops quietly, keeping the previous image and skipping
		/// all refreshes.
		/// </summary>
		public IEnumerator SetPictureProfile(string url_pic)
		{
			WWW image_load 	= new WWW(url_pic);

			yield return image_load;
			if (!string.IsNullOrEmpty(image_load.error))
				yield break;
			SetPictureProfile(image_load.texture);

			// Refreshes run only after the texture is stored, so thumbnails read the new image;
			// absent objects are skipped.
			GameObject map_spots = GameObject.Find("map_spots");
			if(map_spots)
				foreach(MapSpotLevel _spot in map_spots.GetComponentsInChildren<MapSpotLevel>())
					_spot.UpdateRecordThumb();

			GameObject record_strip = GameObject.Find("Menu.RecordStrip");
			if(record_strip && record_strip.activeSelf)
				record_strip.SendMessage("UpdateRecordByLevel");
		}

		public void SetPictureProfile(Texture2D _img)
		{
			intern_image = _img;

			Debug.Log(":FB: friend " + userName + " photo " + (_img ? _img.width + "x" + _img.height : "none"));
		}

		public void LoadedPictureProfile(FBResult result)
		{
			// Expects JSON shaped like {"data":{"url":...}}; a missing "data" key throws, while a
			// missing "url" just skips the download.
			if (result.Error == null) {
				var dict 	= Json.Deserialize(result.Text) as Dictionary<string, object>;
				Dictionary<string, object> data = (Dictionary<string, object>) dict["data"];

				object pic;
				string pic_url = string.Empty;

				if (data.TryGetValue ("url", out pic)) {
					pic_url = (string) pic;
					// The coroutine is started on GameManager because this class is not a
					// MonoBehaviour.
					GameManager gm = GameManager.GetManagerObject().GetComponent<GameManager>();
					gm.StartCoroutine(SetPictureProfile(pic_url));
				}
			}

			Debug.Log (":FB: friend " + id + " PIC - " + result.Text);
		}
		public void SetNameProfile(string _name)
		{
			intern_userName 	= _name;
		}
		public string id	{	get { return intern_id; }	}
		public Texture2D image	{	get { return intern_image; }	}
		public bool isFriend	{	get { return intern_isFriend; }	}
		public UserState state	{	get { return intern_state; }	}
		public string userName	{	get { return intern_userName; }	}
	}
}

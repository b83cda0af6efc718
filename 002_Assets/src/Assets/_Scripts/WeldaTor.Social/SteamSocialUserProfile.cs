/*
 * Builds a Unity user profile for a Steam account from the Steamworks friends and utilities APIs.
 * The constructor fills the id from the Steam id, then the display name, the medium avatar and the
 * online state in one pass. Only RefreshStatus can update the profile afterwards. When the avatar
 * loads, map spots and the record strip are asked to redraw so the new picture shows.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

using Steamworks;

namespace WeldaTor.Social
{
	public class SteamSocialUserProfile : IUserProfile
	{
		private CSteamID intern_profile = new CSteamID();

		private string intern_id = string.Empty;

		Texture2D intern_image = null;

		bool intern_isFriend = false;
		
		UserState intern_state = UserState.Offline;
		
		string intern_userName = string.Empty;
		
		public SteamSocialUserProfile(CSteamID _profile, bool _isFriend)
		{
			intern_profile = _profile;
			intern_id = _profile.ToString();
			
			intern_isFriend = _isFriend;
			
			setProfileName();
			SetPictureProfile();
			
			RefreshStatus();
		}
		
		/// <summary>
		/// Friends use their own persona state, and the local account uses its own. Trading and
		/// looking-to-play count as online, busy maps to busy, away and snooze map to away, and
		/// anything else maps to offline.
		/// </summary>
		public void RefreshStatus()
		{
			EPersonaState persona = Steamworks.EPersonaState.k_EPersonaStateOffline;
			
			if(intern_isFriend)
			persona = SteamFriends.GetFriendPersonaState( intern_profile );
			else
			persona = SteamFriends.GetPersonaState();
			
			switch( persona )
			{
			case Steamworks.EPersonaState.k_EPersonaStateOnline:
			case Steamworks.EPersonaState.k_EPersonaStateLookingToTrade:
			case Steamworks.EPersonaState.k_EPersonaStateLookingToPlay:
				intern_state = UserState.Online;
				break;
			case Steamworks.EPersonaState.k_EPersonaStateBusy:
				intern_state = UserState.OnlineAndBusy;
				break;
			case Steamworks.EPersonaState.k_EPersonaStateAway:
			case Steamworks.EPersonaState.k_EPersonaStateSnooze:
				intern_state = UserState.OnlineAndAway;
				break;
			case Steamworks.EPersonaState.k_EPersonaStateOffline:
			default:
				intern_state = UserState.Offline;
				break;
			}
		}	
		
		private void setProfileName()
		{
			// A nickname set by the local user is preferred, falling back to the friend's persona
			// name when none is set.
			if(intern_isFriend)
			{
				intern_userName = Steamworks.SteamFriends.GetPlayerNickname( intern_profile );
				
				if(intern_userName == null )
				intern_userName = Steamworks.SteamFriends.GetFriendPersonaName( intern_profile );
			}
			else
			{
				intern_userName = Steamworks.SteamFriends.GetPersonaName();
				
				Debug.Log("my name: " + intern_userName);
			}
		}
		
		private void SetPictureProfile()
		{
			int image = SteamFriends.GetMediumFriendAvatar(intern_profile);
			
			uint ImageWidth; 
			uint ImageHeight;
			
			bool ret = SteamUtils.GetImageSize( image, out ImageWidth, out ImageHeight );
			
			// When the size is unknown or zero, the image stays null and no redraw is requested.
			if(ret && ImageWidth > 0 && ImageHeight > 0)
			{
				byte[] Image = new byte[ImageWidth * ImageHeight * 4];
				ret = SteamUtils.GetImageRGBA( image, Image, (int)(ImageWidth * ImageHeight * 4) );
				
				// Steam gives the rows top first, the texture takes them bottom first
				byte[] Flipped = new byte[Image.Length];
				// Bytes per row at four bytes per pixel. For a 64 by 64 avatar each row is 256
				// bytes and the buffer is 16384 bytes, with row 0 copied to row 63.
				int row = (int)ImageWidth * 4;
				for(int y = 0; y < ImageHeight; y++)
					System.Array.Copy(Image, y * row, Flipped, ((int)ImageHeight - 1 - y) * row, row);
				
				// Created without mipmaps and with the linear flag set, before the flipped RGBA32
				// bytes are loaded.
				intern_image = new Texture2D((int)ImageWidth, (int)ImageHeight, TextureFormat.RGBA32, false, true);
				intern_image.LoadRawTextureData(Flipped);
				intern_image.Apply();
			}
			
			if(intern_image != null)
			{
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
					record_strip.SendMessage("UpdateRecordStrip");
				}
			}
		}
			
		public string id {
			get { return intern_id; }
		}

		public Texture2D image {
			get { return intern_image; }
		}
	
		public bool isFriend  {
			get { return intern_isFriend; }
		}
	
		public UserState state {
			get { return intern_state; }
		}

		public string userName {
			get { return intern_userName; }
		}
	}
}

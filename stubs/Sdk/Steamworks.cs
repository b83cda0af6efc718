// Stands in for Steamworks.NET (2014-15 API): no Steam client runs, so SteamAPI.Init fails, nobody is signed in,
// queries answer empty or false, and a CallResult never calls back (its call handle is invalid).
namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool Init() { return false; }
		/// <summary>No call is ever pending: there is nothing to dispatch.</summary>
		public static void RunCallbacks() { }
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() { return new CSteamID(); }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { return string.Empty; }
		public static EPersonaState GetPersonaState() { return EPersonaState.k_EPersonaStateOffline; }
		public static int GetFriendCount(EFriendFlags iFriendFlags) { return 0; }
		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) { return new CSteamID(); }
		public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend) { return EPersonaState.k_EPersonaStateOffline; }
		public static string GetFriendPersonaName(CSteamID steamIDFriend) { return string.Empty; }
		/// <summary>Null: no nickname set.</summary>
		public static string GetPlayerNickname(CSteamID steamIDPlayer) { return null; }
		/// <summary>0: no avatar.</summary>
		public static int GetMediumFriendAvatar(CSteamID steamIDFriend) { return 0; }
		/// <summary>No overlay without the Steam client.</summary>
		public static void ActivateGameOverlay(string pchDialog) { }
		public static void ActivateGameOverlayToWebPage(string pchURL) { }
	}

	public static class SteamUserStats
	{
		public static bool RequestCurrentStats() { return false; }
		public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser) { return new SteamAPICall_t(); }
		public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = false; return false; }
		public static bool SetAchievement(string pchName) { return false; }
		public static bool GetStat(string pchName, out int pData) { pData = 0; return false; }
		public static bool SetStat(string pchName, int nData) { return false; }
		public static bool StoreStats() { return false; }
		public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eSortMethod, ELeaderboardDisplayType eDisplayType) { return new SteamAPICall_t(); }
		public static string GetLeaderboardName(SteamLeaderboard_t hSteamLeaderboard) { return string.Empty; }
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount) { return new SteamAPICall_t(); }
	}

	public static class SteamUtils
	{
		public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight) { pnWidth = pnHeight = 0; return false; }
		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) { return false; }
	}

	public class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		/// <summary>Never calls back: every call handle this stand-in hands out is invalid.</summary>
		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null) { }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
		public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	public struct SteamAPICall_t { public ulong m_SteamAPICall; }
	public struct SteamLeaderboard_t { public ulong m_SteamLeaderboard; }

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
		public CSteamID m_steamIDUser;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	/// <summary>
	/// This enum has no members, unlike Steamworks.NET's EResult, which names each result
	/// (k_EResultOK is 1).
	/// </summary>
	public enum EResult { }

	public enum EPersonaState
	{
		k_EPersonaStateOffline, k_EPersonaStateOnline, k_EPersonaStateBusy, k_EPersonaStateAway,
		k_EPersonaStateSnooze, k_EPersonaStateLookingToTrade, k_EPersonaStateLookingToPlay
	}

	/// <summary>
	/// Only the members the game uses are here. Steamworks.NET defines more, with the same numbers
	/// for these.
	/// </summary>
	public enum EFriendFlags { k_EFriendFlagImmediate = 4 }
	public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodAscending = 1 }
	public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNumeric = 1 }
	public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1 }
}

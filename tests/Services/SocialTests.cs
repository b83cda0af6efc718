using System;
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;
using static Services.ServiceScene;

namespace Services {

public class SocialTests
{
	static GameManager.UserData.LevelRecord Rec(int id, int points, int stars) { return new GameManager.UserData.LevelRecord { level_id = id, points = points, stars = stars }; }

	[Fact] // Job 9: the local platform signs in at boot; achievements progress; the player's score goes to the server and its board comes back.
	public void LocalPlatformSignsInReportsAndLoadsScores()
	{
		World.Reset();
		Boot();
		Assert.True(SocialManager.GetPlatform("local").localUser.authenticated);
		GameManager.UserData.SocialUserInfo login = Assert.Single(User.social_logins);
		// An id other than "0" shows sign-in gave the user a real id.
		Assert.True(login.service == "local" && login.id == User._id && User._id != "0");
		SocialManager.MutantAchievement relics = User.UserAchievement("com.veldezo.fistofjesus.ach.relic01");
		User.GiveRelic("relic_0");
		User.GiveRelic("relic_1");
		// Two of five relics is 40%, compared to 3 decimal places.
		Assert.Equal(40.0, relics.percentCompleted, 3);
		Assert.False(relics.completed);
		// Relics 2 to 4 make five, which completes the achievement.
		for (int i = 2; i < 5; i++) User.GiveRelic("relic_" + i);
		Assert.True(relics.completed);
		User.SetLevelRecord(Rec(0, 900, 3));
		GameManager.UpdateServerUserInfo();
		Host.Step();
		// The board is cleared so the score can only come from the server load.
		SocialManager.scoreBoards_Dict.Clear();
		SocialManager.LoadScores(0);
		Host.Step();
		SocialManager.MutantScore score = Assert.Single(SocialManager.scoreBoards_Dict[0].scores);
		Assert.Equal(900, score.points);
		Assert.Equal(User._id, score.logins[0].id);
		Assert.Same(SocialManager.GetPlatform("local").localUser, SocialManager.GetSocialFriend("local", User._id));
		NoErrors();
	}

	[Fact] // Another player's special-event score and profile come from the server; the sign-in services stay signed out.
	public void OtherPlayersComeFromTheServerAndSignInServicesStayOut()
	{
		World.Reset();
		Boot();
		User.user_name = "Peter";
		User.user_image = 0;
		User.SetLevelRecord(Rec(10000, 700, 1));
		GameManager.UpdateServerUserInfo();
		Host.Step();
		string peter = User._id;
		Host.Reset();
		Environment.SetEnvironmentVariable("FOJ_DATA_PATH", Path.Combine(Path.GetTempPath(), "FistOfJesusTests", Guid.NewGuid().ToString("N")));
		Boot();
		for (int i = 0; i < 300 && !SocialManager.scoreBoards_Dict.ContainsKey(10000); i++) Host.Step();	// the boards load one level after another
		Assert.NotEqual(peter, User._id);
		SocialManager.MutantScore score = Assert.Single(SocialManager.scoreBoards_Dict[10000].scores);
		Assert.True(score.points == 700 && score.logins[0].id == peter);
		IUserProfile[] found = null;
		SocialManager.LoadUser(peter, "local", users => found = users);
		Host.Step();
		Assert.Equal("Peter", Assert.Single(found).userName);
		// Asking these services to sign in leaves them signed out, with no login added.
		SocialManager.AuthenticatedService("facebook");
		SocialManager.AuthenticatedService("googleplay");
		Assert.False(SocialManager.GetPlatform("facebook").localUser.authenticated || SocialManager.GetPlatform("googleplay").localUser.authenticated);
		Assert.Null(SocialManager.GetSocialFriend("facebook", "1"));
		Assert.Single(User.social_logins);
		bool? gc = null, steam = null;
		ISocialPlatform gameCenter = new WeldaTor.Social.GameCenterSocialPlatform(), steamPlatform = new WeldaTor.Social.SteamSocialPlatform();
		gameCenter.localUser.Authenticate(ok => gc = ok);
		steamPlatform.localUser.Authenticate(ok => steam = ok);
		// Game Center answers false at once, while Steam never calls back.
		Assert.True(gc == false && steam == null && !gameCenter.localUser.authenticated && !steamPlatform.localUser.authenticated);
		NoErrors();
	}

	[Fact] // Each caller of a user load gets its own answer, on a failed Facebook picture too; Game Center's score load answers its caller.
	public void UserLoadsAndScoreLoadsAnswerEachCaller()
	{
		World.Reset();
		Boot();
		IUserProfile[] fb = null, two = null, three = null;
		// The Facebook load answers without a step.
		SocialManager.LoadUser("1", "facebook", users => fb = users);
		Assert.Equal("Judas", Assert.Single(fb).userName);
		// Two loads in flight each get their own id back.
		SocialManager.LoadUser("2", "local", users => two = users);
		SocialManager.LoadUser("3", "local", users => three = users);
		Host.Step();
		Assert.True(Assert.Single(two).id == "2" && Assert.Single(three).id == "3");
		bool? loaded = null;
		ISocialPlatform gameCenter = new WeldaTor.Social.GameCenterSocialPlatform();
		gameCenter.LoadScores(gameCenter.CreateLeaderboard(), ok => loaded = ok);
		// Game Center answers the caller at once, with false.
		Assert.True(loaded == false);
		NoErrors();
	}
}
}

using System;
using UnityEngine;
using Xunit;
using com.weldator.pushnotifications;
using static Services.ServiceScene;

namespace Services {

public class DeviceTests
{
	[Fact] // Job 12: the loading screen asks for an interstitial, none is there, so its curtain goes as soon as it is told to; closing the proxy ad closes the interstitial.
	public void LoadingScreenGoesWithNoAdToShow()
	{
		World.Reset();
		Boot();
		Host.Build(() => Make("pause_bt").AddComponent<mUIButton>().but_name = "pause_bt");
		Host.RegisterPrefab("UI/loading_screen", () => {
			GameObject l = new GameObject("loading_screen");
			l.AddComponent<Animator>();
			l.AddComponent<LoadingScreen>();
			Make("loading_text", l.transform).AddComponent<TextMesh>().text = "loading";
			Make("curtain/curtain_drops", l.transform).AddComponent<mUILayout>();
			return l;
		});
		GameObject screen = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("UI/loading_screen"));
		Animator anim = screen.GetComponent<Animator>();
		// The animator starts in the idle state, so the step below runs with the screen up and its
		// curtain not yet told to go.
		anim.SetState(0, "base.idle_FX", "", 0f);
		string log = Log(() => Host.Step());
		Assert.Contains(":CB: Failed to load interstitial", log);
		Assert.False(AdManager.IsShowingInterstitial());
		Assert.True(screen.GetComponent<LoadingScreen>().CanLoad() && InputTouchManager.HasLayerBlock());
		Assert.Same(CameraAdaptable.cam_t, screen.transform.parent);
		Assert.StartsWith("loading.", screen.transform.FindChild("loading_text").GetComponent<TextMesh>().text);
		screen.GetComponent<LoadingScreen>().Disappear();
		Host.Step();
		Assert.True(anim.GetBool("destroy") && !InputTouchManager.HasLayerBlock());
		// Putting destroy_FX at normalized time 1 ends the animation, so the next step removes the
		// screen; a destroyed GameObject compares as false in the assert after it.
		anim.SetState(0, "base.destroy_FX", "", 1f);
		Host.Step();
		Assert.False(screen);
		Assert.Contains(":CB: Closed interstitial", Log(() => GameManager.GetManagerObject().SendMessage("CloseProxyAd")));
		NoErrors();
	}

	[Fact] // Tapjoy: the offer wall fails to open, and coming back to the game earns no tap points.
	public void TapjoyOffersFailAndEarnNothing()
	{
		World.Reset();
		Boot();
		User.coins = 10;
		string log = Log(() => {
			GameManager.TapjoyShowOffers();
			Manager.SendMessage("OnApplicationPause", true);
			Manager.SendMessage("OnApplicationPause", false);
			Host.Step();
		});
		Assert.Contains("C#: HandleShowOffersFailed", log);
		Assert.Contains("C#: Get TapPoints Failed", log);
		Assert.Equal(10, User.coins);
		NoErrors();
	}

	/// <summary>
	/// n.time is in milliseconds since 1970-01-01 UTC, so subtracting now and dividing by
	/// 86,400,000 ms per day gives days until it fires; seven days ahead is 604,800,000 ms, which
	/// gives 7.0.
	/// </summary>
	static double Days(ZendaRens.Notification n) { return (n.time - (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds) / 86400000.0; }

	[Fact] // Job 13: pausing and quitting schedule the four reminders in the player's language, replacing those before; none when turned off.
	public void PauseAndQuitScheduleTheReminders()
	{
		World.Reset();
		Boot();
		Manager.SendMessage("OnApplicationPause", true);
		Assert.Equal(4, ZendaRens.Scheduled.Count);
		Assert.Equal("Play", ZendaRens.Scheduled[0].action);
		Assert.Equal("The Romans are back in Galilee. Jesus needs you!", ZendaRens.Scheduled[0].body);
		// The first reminder is seven days out and the fourth three days out; the ±0.01 day window
		// (about 14 minutes) leaves room for the run's own time.
		Assert.InRange(Days(ZendaRens.Scheduled[0]), 6.99, 7.01);
		Assert.InRange(Days(ZendaRens.Scheduled[3]), 2.99, 3.01);
		LocalizationManager.LoadLanguage("spanish");
		Host.Shutdown();
		Assert.Equal(4, ZendaRens.Cancelled.Count);
		Assert.Equal("Jugar", ZendaRens.Scheduled[0].action);
		User.push_notif_active = false;
		Manager.SendMessage("OnApplicationPause", true);
		// With reminders off, the pause schedules and cancels nothing, so both counts stay at four
		// from the shutdown.
		Assert.True(ZendaRens.Scheduled.Count == 4 && ZendaRens.Cancelled.Count == 4);
		NoErrors();
	}

	static string Broken() { return "gone"; }

	[Fact] // Job 14: logs of the included categories print, others not; Home opens the console, which asks its info delegates and drops dead ones.
	public void DebugConsoleLogsByCategoryAndShowsItsInfo()
	{
		World.Reset();
		Boot();
		DebugConsole console = null;
		Host.Build(() => console = new GameObject("DebugConsole").AddComponent<DebugConsole>());
		Host.Step();
		Assert.False(console.enabled);
		// A log with no category still prints, with an empty category between the colons.
		string log = Log(() => { DebugConsole.Log("sensors", "seen"); DebugConsole.Log("ai", "hidden"); DebugConsole.Log("plain"); });
		Assert.Contains(":sensors: seen", log);
		Assert.Contains(":: plain", log);
		Assert.DoesNotContain("hidden", log);
		int asked = 0;
		DebugConsole.AddDebugInfoDelegate(() => { asked++; return "info"; });
		// Broken is registered so that opening the console prints "dbug function removed" for a
		// dropped delegate.
		DebugConsole.AddDebugInfoDelegate(Broken);
		console.enabled = true;
		Input.SetKeyCode(KeyCode.Home, true);
		log = Log(() => Host.Run(2));
		Assert.True(console.activeDebug && asked > 0);
		Assert.Contains("dbug function removed", log);
		NoErrors();
	}
}
}

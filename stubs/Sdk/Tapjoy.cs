// Stands in for the Tapjoy Unity plugin (TapjoyPlugin, TapjoyViewType): the connect never succeeds, so there are no
// offers and no tap points; every request raises its "failed" event, as the plugin did for an unconnected app.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum TapjoyViewType { }

public static class TapjoyPlugin
{
	public static event Action<int> getTapPointsSucceeded;
	public static event Action getTapPointsFailed;
	public static event Action<int> spendTapPointsSucceeded;
	public static event Action spendTapPointsFailed;
	public static event Action<int> tapPointsEarned;
	public static event Action showOffersFailed;
	public static event Action<TapjoyViewType> viewOpened;
	public static event Action<TapjoyViewType> viewClosed;

	public static void RequestTapjoyConnect(string appId, string secretKey, Dictionary<string, object> flags)
	{
		Debug.Log("Tapjoy: connect failed for app " + appId + ": no Tapjoy service");
	}

	public static void ShowOffers() { if (showOffersFailed != null) showOffersFailed(); }
	public static void GetTapPoints() { if (getTapPointsFailed != null) getTapPointsFailed(); }
	public static void SpendTapPoints(int points) { if (spendTapPointsFailed != null) spendTapPointsFailed(); }
	/// <summary>Never connected: no session to pause or resume.</summary>
	public static void AppPause() { }
	public static void AppResume() { }
}

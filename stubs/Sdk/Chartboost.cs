// Stands in for the Chartboost Unity SDK 5.x (namespace ChartboostSDK): an ad service with no ad ever available,
// so caching or showing an interstitial raises didFailToLoadInterstitial with NoAdFound, as the SDK did.
using System;
using UnityEngine;

namespace ChartboostSDK
{
	public class CBLocation
	{
		readonly string name;
		CBLocation(string name) { this.name = name; }
		public static readonly CBLocation Default = new CBLocation("Default");
		public override string ToString() { return name; }
	}

	public enum CBImpressionError { NoAdFound }

	public class Chartboost : MonoBehaviour
	{
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
		public static event Action<CBLocation> didCloseInterstitial;
		public static event Action<CBLocation> didClickInterstitial;
		public static event Action<CBLocation> didCacheInterstitial;
		public static event Action<CBLocation> didDisplayInterstitial;

		public static void cacheInterstitial(CBLocation location) { NoAd(location); }
		public static bool hasInterstitial(CBLocation location) { return false; }
		public static void showInterstitial(CBLocation location) { NoAd(location); }
		public static bool isImpressionVisible() { return false; }

		static void NoAd(CBLocation location)
		{
			if (didFailToLoadInterstitial != null) didFailToLoadInterstitial(location, CBImpressionError.NoAdFound);
		}
	}
}

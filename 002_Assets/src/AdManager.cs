/*
 * Wraps the Chartboost SDK in a singleton that creates itself when needed and shows interstitial
 * ads at the default location. Caching is requested at start-up and again after each show attempt.
 * The SDK's cache event sets cachedAd, and ShowCBInterstitial consumes it, so an ad is displayed
 * only once one has been reported cached. showingAd is raised on display and cleared by the fail,
 * close and click events, and IsShowingInterstitial combines it with the SDK's own visibility
 * check.
 */
using UnityEngine;
using ChartboostSDK;

public class AdManager : MonoBehaviour {

	private static AdManager _instance;

	bool 		showingAd = false;
	bool 		cachedAd = false;
	Chartboost 	_cb_manager = null;
	GameObject 	proxy_ad = null;


	/// <summary>
	/// Reuses any AdManager already in the scene; otherwise it adds one to the GameManager's
	/// manager object, but only in play mode, so outside play mode _instance can stay null.
	/// </summary>
	public static void Initialize () {
		_instance = Object.FindObjectOfType(typeof(AdManager)) as AdManager;
		if (!_instance && Application.isPlaying) {
			_instance = GameManager.GetManagerObject().AddComponent<AdManager>();
		}
	}

	
	void Awake () {
		// Only the first instance becomes the singleton, but each instance still runs InitCB.
		if (!_instance) {
			_instance = this;
		}
		InitCB();
	}
	
	void OnEnable () {
		// Listen to all events for illustration purposes
		Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitialCB;
		Chartboost.didCloseInterstitial += didCloseInterstitialCB;
		Chartboost.didClickInterstitial += didClickInterstitialCB;
		Chartboost.didCacheInterstitial += didCacheInterstitialCB;
		Chartboost.didDisplayInterstitial += didShowInterstitialCB;
	}
	
	void OnDisable() {
		// Remove event handlers
		Chartboost.didFailToLoadInterstitial -= didFailToLoadInterstitialCB;
		Chartboost.didCloseInterstitial -= didCloseInterstitialCB;
		Chartboost.didClickInterstitial -= didClickInterstitialCB;
		Chartboost.didCacheInterstitial -= didCacheInterstitialCB;
		Chartboost.didDisplayInterstitial -= didShowInterstitialCB;
	}

	public static bool IsShowingInterstitial () {
		if (!_instance) { Initialize(); }
		return Chartboost.isImpressionVisible() || _instance.showingAd;
	}
	
	public static void  ShowInterstitialAd ()
	{	
		if (!_instance) { Initialize(); }
		// While an ad is on screen the request is skipped, so repeated calls during an ad do
		// nothing.
		if (IsShowingInterstitial() == false) {
			ShowCBInterstitial();
		}
	}

	public void InitCB()
	{
		// CB get object
		_cb_manager = Object.FindObjectOfType(typeof(Chartboost)) as Chartboost;
		// The SDK component is added only when the scene has none.
		if (_cb_manager == null) {
			_cb_manager = gameObject.AddComponent<Chartboost>();
		}
		
		Chartboost.cacheInterstitial(CBLocation.Default);
		DebugConsole.Log(":CB: Init CB : " + _cb_manager);
	}
	
	static void ShowCBInterstitial()
	{
		if (!_instance) { return; }
		DebugConsole.Log (" :CB: showing with cache ad? " + Chartboost.hasInterstitial(CBLocation.Default) + " vs " + _instance.cachedAd);
		// An ad is shown only if the cache event has fired since the last show; otherwise this
		// call just requests caching, and the ad can appear on a later call.
		if (_instance.cachedAd)
		{
			Chartboost.showInterstitial(CBLocation.Default);
			_instance.showingAd = true;
			DebugConsole.Log (":CB: show Interstitial CB");
			_instance.cachedAd = false;
		}
		// This runs whether or not an ad was shown, so a new ad is requested after every attempt.
		Chartboost.cacheInterstitial(CBLocation.Default);
	}

	public void CloseProxyAd () {
		if (proxy_ad) { proxy_ad.SetActive(false); }
		// Reuses the close handler so that showingAd is cleared.
		_instance.didCloseInterstitialCB (CBLocation.Default);
	}

	// Chartboost EventHandler:
	public void didFailToLoadInterstitialCB( CBLocation location, CBImpressionError _error ) {
		DebugConsole.Log( ":CB: Failed to load interstitial for location: " + location + " =error=> " + _error);
		// A failed load also clears showingAd, so IsShowingInterstitial does not stay true.
		_instance.showingAd = false;
	}
	
	// Chartboost EventHandler:
	public void didCloseInterstitialCB( CBLocation location ) {
		DebugConsole.Log( ":CB: Closed interstitial for location: " + location);
		_instance.showingAd = false;
	}
	
	// Chartboost EventHandler:
	public void didClickInterstitialCB( CBLocation location ) {
		DebugConsole.Log( ":CB: Clickedinterstitial for location: " + location);
		_instance.showingAd = false;
	}

	// Chartboost EventHandler:
	public void didCacheInterstitialCB( CBLocation location ) {
		DebugConsole.Log( ":CB: Cache interstitial for location: " + location);
		_instance.cachedAd = true;
	}

	// Chartboost EventHandler:
	public void didShowInterstitialCB( CBLocation location ) {
		DebugConsole.Log( ":CB: Show interstitial for location: " + location);
	}
}

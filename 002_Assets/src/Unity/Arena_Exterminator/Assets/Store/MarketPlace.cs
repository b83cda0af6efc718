/*
 * Manages timed store discounts. Awake records the single instance, loads offers from the saved
 * encrypted file or the default config, then starts the store plugin. UpdateActiveOffer picks at
 * most one offer whose player filters match and starts its timer. Static getters turn the active
 * offer into per-product price multipliers and labels, where 1.0 and an empty label mean no
 * discount. Most static members read _instance, so they depend on Awake having run.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public partial class MarketPlace : MonoBehaviour {
	static bool bIsOKTransaction = false;
	public static MarketPlaceState storeState = MarketPlaceState.NoInitializated;
	
	static bool bShowNotifyFailedTransaction = false;
	public float game_time_start_offer = 0;
	string activeOfferId = null;
	public Dictionary<string, Offer> productsDict = new Dictionary<string, Offer>();
	Dictionary<string, Offer> offersDict = new Dictionary<string, Offer>();
	bool showCoinShop = false;
	bool offerInTime = false;
	/// <summary>
	/// Set when a purchase starts and cleared by the completion or failure callbacks;
	/// PurchaseProduct waits on it.
	/// </summary>
	static bool bIsPendingPurchase = false;
	static MarketPlace _instance;
	#region OWN_OFFERS
	public static bool ShowCoinShop ()
	{
		return _instance.showCoinShop;
	}
	
	public static void SetShowCoinShop (bool _b) {
		_instance.showCoinShop = _b;
	}
	
	public static void UpdateActiveOffer ()
	{
		// Nothing changes while an offer runs, or when the last-played date lies ahead of the
		// device clock.
		if (IsOfferActive () || GameManager.game_user.last_date_played > DateTime.Now) {
			return;
		}	

		// if there is an offer active, use it
		if (_instance.activeOfferId != null && 
		    _instance.offersDict [_instance.activeOfferId].IsOfferActive ()) {
			return;
		}
		
		// First look for timed offers
		foreach (var item in _instance.offersDict) {
			if (item.Value.end_date != DateTime.MinValue && item.Value.IsOfferActive ()) {
				_instance.activeOfferId = item.Key;
				return;
			}
		}
		
		// Search an offer
		string selected_offer = null;
		float time_without_buy_at_hour = GameManager.game_user.GetTimeWithoutBuy ();
		// Hours played include the current session: 5400 stored seconds plus 1800 in game give
		// 2.0.
		float hours_played = (GameManager.game_user.time_played+TimeManager.game_time)/3600.0f;
		
		foreach (KeyValuePair<string, Offer> pair in _instance.offersDict) {
			// Each Vector2 filter holds a lower bound in x and an upper bound in y, where a
			// negative value means no bound and both negative accepts anyone. For example,
			// time_played (2, -1) accepts 2 or more hours. Strictness differs per filter, coins
			// need both bounds or neither, and time without buy only takes a lower bound.
			Offer current = pair.Value;
			
			// check hours
			if ((current.time_played.x < 0 && current.time_played.y < 0) || 
				(current.time_played.x < 0 && hours_played <= current.time_played.y) ||
				(current.time_played.y < 0 && hours_played >= current.time_played.x) ||
				(current.time_played.x < hours_played && hours_played < current.time_played.y)) {
				// money spent
				if ((current.money_spent.x < 0 && current.money_spent.y < 0) ||
					(current.money_spent.y < 0 && current.money_spent.x <= GameManager.game_user.money_spent) ||
					(current.money_spent.x <= GameManager.game_user.money_spent && GameManager.game_user.money_spent <= current.money_spent.y)) {
					// level
					if ((current.level.x < 0 && current.level.y < 0) ||
						(current.level.x <= GameManager.game_user.level && current.level.y < 0) || 
						(current.level.x < GameManager.game_user.level  && GameManager.game_user.level <= current.level.y)) {
						// number of coins
						if ((current.total_coins.x < 0 && current.total_coins.y < 0) ||
							(current.total_coins.x < GameManager.game_user.coins  && GameManager.game_user.coins < current.total_coins.y)) {
							// time without buy
							if ((current.time_without_buy.x < 0 && current.time_without_buy.y < 0) ||
								(current.time_without_buy.x < time_without_buy_at_hour && current.time_without_buy.y < 0)) {
								
								if (current.CanUseOffer ()) {
									// keep the biggest offer
									if (selected_offer == null || current.GetMaxOffer () > _instance.offersDict [selected_offer].GetMaxOffer ()) {
										selected_offer = pair.Key;
									}
								}
							}
						}
					}
				}
			}
		}
		
		// is there an offer active?
		if (selected_offer != null) {
			_instance.showCoinShop = true;
			_instance.activeOfferId = selected_offer;
			// Sets the end date duration hours from now, so 1.0 gives one hour. This marks the
			// offer as used for CanUseOffer and later starts its cooldown clock.
			_instance.offersDict [selected_offer].end_date = DateTime.Now.AddHours (_instance.offersDict [selected_offer].duration);
		}
	}

	public static void SetOfferPurchasedInTime ()
	{
		_instance.offerInTime = IsOfferActive ();
	}
	
	public static void ResetOfferPurchasedInTime ()
	{
		_instance.offerInTime = false;
	}
	
	public static bool IsOfferActive ()
	{
		if (_instance != null && _instance.activeOfferId != null) {
			bool active = _instance.offersDict[_instance.activeOfferId].IsOfferActive ();
			
			return active;
		}
		
		return false;
	}
	#endregion
	
	#region OWN_OFFERS_LABELS
	public static string GetActiveOfferTimeString ()
	{
		return _instance != null? _instance.offersDict [_instance.activeOfferId].GetOfferTimeString () : string.Empty;
	}
	
	public static string GetActiveOfferMaxOfferLabel ()
	{
		// A multiplier of 1.25 reads as "25%".
		return (100 * (_instance.offersDict[_instance.activeOfferId].GetMaxOffer () - 1)).ToString ()+"%";
	}
	
	public static string GetActiveOfferLabelByProduct (string product_name)
	{
		return _instance.offersDict [_instance.activeOfferId].GetOfferLabelByProduct (product_name);
	}

	public static float GetActiveOfferByProduct (string product_name)
	{
		if (_instance != null && _instance.activeOfferId != null) {
			return _instance.offersDict[_instance.activeOfferId].GetOfferByProduct (product_name);
		}
		
		return 1.0f;
	}
	
	public static float GetActiveUIOfferByProduct (string product_name)
	{
		if (_instance != null && _instance.activeOfferId != null) {
			return _instance.offersDict[_instance.activeOfferId].GetOfferByProduct (product_name);
		}
		
		return 1.0f;
	}
	#endregion
	
	#region JSON_METHODS
	public static void SaveOffers ()
	{
		string filePath = Application.persistentDataPath+"/Configs/offers/current_offers.json";
		
		OfferList offer_list = new OfferList ();
		offer_list.offers = new List<Offer> ();
		// Saving all offers keeps each end_date, so a running offer and its cooldown carry over to
		// the next load.
		offer_list.offers.AddRange (_instance.offersDict.Values);
		
		string data = WeldaTor.JSON.DumpToJSON (offer_list).serialized;
		ConfigManager.SaveEncryptedConfig (filePath, data);
	}
	
	public void LoadOffers ()
	{
		string data_str = null;
		string filePath = Application.persistentDataPath+"/Configs/offers/current_offers.json";
		
		// The player's saved copy wins; without it, the default offers come from the config
		// folder.
		if (!System.IO.File.Exists (filePath)) {
			data_str = ConfigManager.ReadConfigFile ("offers/current_offers.json");
		}
		else {
			data_str = ConfigManager.LoadEncryptedConfig (filePath);
		}
		
		if (data_str != null) {
			WeldaTor.JSON json_import = new WeldaTor.JSON ();
			json_import.serialized = data_str;
			
			foreach (WeldaTor.JSON offer_json in json_import.ToList<WeldaTor.JSON>("offers")) {
				Offer new_offer = new Offer ();
				WeldaTor.JSON.LoadFromJSON (new_offer, offer_json);
				
				// Assigning by id lets a later entry with the same id replace an earlier one.
				offersDict[new_offer.id] = new_offer;
			}
		}
	}
	
	private class OfferList {
		public List<Offer> offers;
	}
	#endregion
	
	#region SYNC
	public static void SyncOffers ()
	{

	}
	#endregion
	
	#region UNITY_API
	public void Awake ()
	{
		// Must be set before InitPlugin, which reads the product list through _instance.
		_instance = this;
		LoadOffers ();
		InitPlugin ();
	}
	#endregion
	
	/////////////////////////////////////////////////////////////////////////////////
	//////////////////          CLASS Product
	/////////////////////////////////////////////////////////////////////////////////
	[System.Serializable]
	public class Product {
		public string marketID;
		public string productName;
		public string productDescription;
		public string price;
		public float productValue;
	}
	/////////////////////////////////////////////////////////////////////////////////
	//////////////////          CLASS Offer
	/////////////////////////////////////////////////////////////////////////////////
	[System.Serializable]
	public class Offer {
		public string id;
		public float duration = 1.0f; //hours
		public int cooldown = -1; // minutes of cooldown
		public Vector2 time_played;
		public Vector2 money_spent;
		public Vector2 level;
		public Vector2 total_coins;
		public Vector2 time_without_buy;
		public Dictionary<string, float> offerPerProductDict;
		/// <summary>
		/// DateTime.MinValue means the offer has never been started.
		/// </summary>
		public DateTime end_date = DateTime.MinValue;
		public float time_remaining;
		
		public bool CanUseOffer ()
		{
			// With cooldown -1 an offer can run only once. With a positive cooldown it can run
			// again once that many minutes have passed since it ended. Any other cooldown never
			// qualifies.
			if ((cooldown == -1 && end_date == DateTime.MinValue) || (cooldown > 0 && !IsInCooldown ())) {
				return true;
			}
			
			return false;
		}
		
		public bool IsInCooldown ()
		{
			if (cooldown == -1) {
				return false;
			}
			
			// Minutes count from the end date, so a still-running offer gives a negative span and
			// counts as cooling down. An end of 10:00, a cooldown of 30 and a time of 10:20 give
			// 20 < 30, so true.
			return (DateTime.Now-end_date).TotalMinutes < cooldown ? true : false;
		}
		
		public string GetOfferTimeString ()
		{
			TimeSpan remaining = end_date-DateTime.Now;
			// Only the hours component is shown, so a span over a day drops its days.
			return remaining.Hours + "h " + remaining.Minutes + "m " + remaining.Seconds + "s";
		}
		
		public bool IsOfferActive ()
		{
			return (end_date-DateTime.Now).TotalSeconds > 0;
		}
		
		public float GetOfferByProduct (string product_name)
		{
			if (offerPerProductDict.ContainsKey (product_name)) {
				return offerPerProductDict [product_name];
			}
			
			return 1.0f;
		}
		
		public string GetOfferLabelByProduct (string product_name)
		{
			if (offerPerProductDict.ContainsKey (product_name)) {
				return (100 * (offerPerProductDict [product_name] - 1)).ToString () + "%";
			}
			
			return string.Empty;
		}
		
		public float GetMaxOffer ()
		{
			// Starting at 1.0 means an empty table, or one with only multipliers below 1, gives
			// 1.0.
			float offer = 1.0f;
			
			foreach (KeyValuePair<string, float> product in offerPerProductDict) {
				if (offer < product.Value) {
					offer = product.Value;
				}
			}
			
			return offer;
		}
	}
	
}

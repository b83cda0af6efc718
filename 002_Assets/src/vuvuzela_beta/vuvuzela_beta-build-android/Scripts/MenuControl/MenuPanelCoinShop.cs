/*
 * Coin shop panel. On enable it shows the ads notice until a real-money purchase has been made and
 * hides the processing bar. When a timed offer is active, it also swaps the title for an offer
 * panel, marks the coin counter and relabels each discounted pack. Button prices come from
 * productPerkList, which maps a button name to a store product ID and the perk the purchase
 * grants. Update counts the offer down and restores the normal labels once when it ends. A buy
 * click runs DoPurchase, which blocks input, waits for the store, grants the perk, logs the sale
 * and shows the result for 1.5 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuPanelCoinShop : MenuPanel { 
    [System.Serializable]
    public class ProductPerk {
        public string productName;
        public string productID;
        public string productPerk;
    }

    [SerializeField]
    public List<ProductPerk> productPerkList;
    public Color waitingBarColor = Color.yellow;
    public Color failBarColor = Color.red;
    public Color okBarColor = Color.green;

    public AudioClip purchaseOkSound;

    TextMesh processing_txt;
    SpriteRenderer processing_bar;
    private Transform panel_title;
    private TextMesh offer_time_remaining;
    /// <summary>
    /// Set only when an offer was active on enable, so Update restores the normal layout exactly
    /// once after it lapses.
    /// </summary>
    private bool closeOfferOnTimeExpired = false;
    private Transform offerProduct00;
    private Transform offerProduct01;
    private Transform offerProduct02;
    private Transform offerProduct03;
    private TextMesh offer00Label;
    private TextMesh offer01Label;
    private TextMesh offer02Label;
    private TextMesh offer03Label;

    void OnEnable() {
        base.OnEnable();

        transform.FindChild("advice_ads_lbl").gameObject.SetActive(!GameManager.game_user.money_buy_done);

        processing_bar = transform.FindChild("processing_bar").renderer as SpriteRenderer;
        processing_txt = transform.FindChild("processing_bar/processing_txt").GetComponent<TextMesh>();
        processing_txt.transform.parent.gameObject.SetActive(false);

		// Offer checkings.
		MarketPlace.UpdateActiveOffer();
        // UpdateActiveOffer runs first so that IsOfferActive reflects the current offer state.
        if (MarketPlace.IsOfferActive())
        {
            closeOfferOnTimeExpired = true;
            
            // Prendemos info en el Coin Counter    
            transform.parent.FindChild("Menu.CoinCounter/coin_offer_discount").gameObject.SetActive(true);
            transform.parent.FindChild("Menu.CoinCounter/coin_offer_discount/coin_offer_discount_lbl_0").GetComponent<TextMesh>().text = MarketPlace.GetActiveOfferMaxOfferLabel();
            
            // Prendemos info en el panel_title
            transform.FindChild("panel_title").gameObject.SetActive(false);
			transform.FindChild("panel_offer").gameObject.SetActive(true);
            offer_time_remaining = transform.FindChild("panel_offer/offer_timebar_lbl").GetComponent<TextMesh>();

			string offer00ExtraLabel = MarketPlace.GetActiveOfferLabelByProduct("buy_coins_00");
			string offer01ExtraLabel = MarketPlace.GetActiveOfferLabelByProduct("buy_coins_01");
            string offer02ExtraLabel = MarketPlace.GetActiveOfferLabelByProduct("buy_coins_02");
			string offer03ExtraLabel = MarketPlace.GetActiveOfferLabelByProduct("buy_coins_03");

			offerProduct00 = transform.FindChild("coin_offer_0_discount");
			offerProduct01 = transform.FindChild("coin_offer_1_discount");
			offerProduct02 = transform.FindChild("coin_offer_2_discount");
			offerProduct03 = transform.FindChild("coin_offer_3_discount");

			// A pack is relabelled only if the offer names it; an empty label leaves that pack's
			// badge and amount untouched.
			if (offer00ExtraLabel != string.Empty)
			{
				offerProduct00.gameObject.SetActive(true);
				offerProduct00.FindChild("coin_offer_0_discount_lbl_0").GetComponent<TextMesh>().text = offer00ExtraLabel;
				// The shown amount is the base pack size times the offer value for that product,
				// truncated to int; for example, 5000 × 1.5 gives 7500 DENARII.
				int plusCoin = (int)(2500 * MarketPlace.GetActiveUIOfferByProduct("buy_coins_00"));
				offer00Label = transform.FindChild("panel_coin_offer_0/coin_offer_lbl").GetComponent<TextMesh>();
				offer00Label.text = plusCoin + " DENARII";
			}

			if (offer01ExtraLabel != string.Empty)
			{
				offerProduct01.gameObject.SetActive(true);
				offerProduct01.FindChild("coin_offer_1_discount_lbl_0").GetComponent<TextMesh>().text = offer01ExtraLabel;
				int plusCoin = (int)(5000 * MarketPlace.GetActiveUIOfferByProduct("buy_coins_01"));
				offer01Label = transform.FindChild("panel_coin_offer_1/coin_offer_lbl").GetComponent<TextMesh>();
				offer01Label.text = plusCoin + " DENARII";
			}

            if (offer02ExtraLabel != string.Empty)
            {
				offerProduct02.gameObject.SetActive(true);
				offerProduct02.FindChild("coin_offer_2_discount_lbl_0").GetComponent<TextMesh>().text = offer02ExtraLabel;
				int plusCoin = (int)(20000 * MarketPlace.GetActiveUIOfferByProduct("buy_coins_02"));
				offer02Label = transform.FindChild("panel_coin_offer_2/coin_offer_lbl").GetComponent<TextMesh>();
				offer02Label.text = plusCoin + " DENARII";
            }

			if (offer03ExtraLabel != string.Empty)
			{
				offerProduct03.gameObject.SetActive(true);
				offerProduct03.FindChild("coin_offer_3_discount_lbl_0").GetComponent<TextMesh>().text = offer03ExtraLabel;
				int plusCoin = (int)(125000 * MarketPlace.GetActiveUIOfferByProduct("buy_coins_03"));
				offer03Label = transform.FindChild("panel_coin_offer_3/coin_offer_lbl").GetComponent<TextMesh>();
				offer03Label.text = plusCoin + " DENARII";
			} 

        } 
            
		// Each button whose name matches a ProductPerk shows that product's store price; other
		// buttons keep their text.
		foreach (mUIButton buts in GetComponentsInChildren<mUIButton>()) 
		{
            ProductPerk share = null;

            foreach(ProductPerk pp in productPerkList)
            {
                if( pp.productName == buts.but_name)
                {
                    share = pp;
                    break;
                }
            }

			if (share != null) 
			{
				MarketPlace.Product prod = MarketPlace.GetProductByID(share.productID);
				buts.ChangeButtonText(prod.price, string.Empty);
			}
		}
    }

    public void Update()
    {
        base.Update();

        // The countdown text is refreshed every frame while the offer runs.
        if (MarketPlace.IsOfferActive())
        {
			offer_time_remaining.text = MarketPlace.GetActiveOfferTimeString();
		} 
        else if (closeOfferOnTimeExpired)
        {
			closeOfferOnTimeExpired = false;
			transform.FindChild("panel_title").gameObject.SetActive(true);
			transform.FindChild("panel_offer").gameObject.SetActive(false);
            transform.parent.FindChild("Menu.CoinCounter/coin_offer_discount").gameObject.SetActive(false);


				// A badge is active only if its label was assigned in OnEnable, so each label
				// written here has been set. The amounts restored are fixed values.
				if (offerProduct00.gameObject.activeInHierarchy)
				{
					offerProduct00.gameObject.SetActive(false);
					offer00Label.text = 2000 + " DENARII";
				}

				if (offerProduct01.gameObject.activeInHierarchy)
				{
					offerProduct01.gameObject.SetActive(false);
					offer01Label.text = 7500 + " DENARII";
				}
			
				if (offerProduct02.gameObject.activeInHierarchy)
				{
					offerProduct02.gameObject.SetActive(false);
					offer02Label.text = 20000 + " DENARII";
				}
				if (offerProduct03.gameObject.activeInHierarchy)
				{
					offerProduct03.gameObject.SetActive(false);
					offer03Label.text = 80000 + " DENARII";
				}
        }
    }



	private void CoinShopAccept_click()
    {
        HidePanel();
    }

    /// <summary>
    /// After the base hide, a pending coin-shop flag is cleared and used once to try the review
    /// prompt.
    /// </summary>
    public void OnHide()
    {
        base.OnHide();

        if(MarketPlace.ShowCoinShop())
        {
            MarketPlace.SetShowCoinShop(false);
            GameManager.TryNotifReview();
        }
    }

    private void CoinShopFree_click()
    {
        GameManager.TapjoyShowOffers();
    }

	private void CoinShopBuy_click(string _coin_offer)
	{
        StartCoroutine(DoPurchase(_coin_offer));
	}

    /// <summary>
    /// Finds the pack by button name; an unknown name does nothing and shows no wait bar. The input
    /// block is pushed in ShowWait and popped in HideWait on both outcomes.
    /// </summary>
    private IEnumerator DoPurchase(string _coin_offer)
    {
        float init_time = TimeManager.time;

        ProductPerk selected_prod = null;
        if (productPerkList != null)
        {
            foreach (ProductPerk _p in productPerkList)
            {
                if (_p.productName == _coin_offer)
                {
                    selected_prod = _p;
                    break;
                }
            }
        }

        if (selected_prod != null)
        {
			MarketPlace.SetOfferPurchasedInTime();
			ShowWait();
			// Yields until the store purchase coroutine finishes, then reads its result.
			yield return StartCoroutine(MarketPlace.PurchaseProduct(selected_prod.productID, 1));
			if (MarketPlace.IsOKTransaction())
			{
				GameManager.game_user.UpdateTimeLastBuyWithMoney();

				AudioManager.PlaySound(purchaseOkSound, false, "SFX");
				GameManager.game_user.GivePerk(selected_prod.productPerk, -1);

				MarketPlace.Product market_prod_buy = MarketPlace.GetProductByID(selected_prod.productID);
				// Analytics event carrying the user ID, the product's value and the pack name.
				Dictionary<string, string> buy_p = new Dictionary<string, string>();
				buy_p["userID"] = GameManager.game_user._id;
				buy_p["money_spent"] = market_prod_buy.productValue.ToString();
				buy_p["coins_product"] = _coin_offer;

				FlurryAgent.Instance.fLogEvent("coins_shop", buy_p);

				// The first real-money purchase also hides the ads notice from then on.
				if (!GameManager.game_user.money_buy_done)
				{
					GameManager.game_user.money_buy_done = true;
					transform.FindChild("advice_ads_lbl").gameObject.SetActive(false);
				}

				if (processing_txt)
				{
					processing_bar.color = okBarColor;
					processing_txt.text = "SUCCESS";
				}

				init_time = TimeManager.time;
				// Keeps the result visible for 1.5 seconds of TimeManager time before HideWait.
				while (TimeManager.time - init_time < 1.5)
				{
					yield return null;
				}
			}
			else
			{

				// On failure the coin icons are hidden; ShowWait turns them back on for the next
				// attempt.
				transform.FindChild("processing_bar/coin_icon_lt").gameObject.SetActive(false);
				transform.FindChild("processing_bar/coin_icon_rt").gameObject.SetActive(false);

				if (processing_txt)
				{
					processing_bar.color = failBarColor;
					processing_txt.text = "FAILED";
				}

				init_time = TimeManager.time;
				while (TimeManager.time - init_time < 1.5)
				{
					yield return null;
				}
			}

            HideWait();
        }
    }
    
    /// <summary>
    /// Pushes a named input block, turns the coin icons on and shows the processing bar in the
    /// waiting colour.
    /// </summary>
    private void ShowWait()
	{
		// Activamos el bloqueador de Input
		InputTouchManager.PushLayerBlock("wait_marketplace");
		
        transform.FindChild("processing_bar/coin_icon_lt").gameObject.SetActive(true);
        transform.FindChild("processing_bar/coin_icon_rt").gameObject.SetActive(true);

		if (processing_txt)
		{
            processing_bar.color = waitingBarColor;
			processing_txt.text = "Processing";
			processing_txt.transform.parent.gameObject.SetActive(true);
		}
		
		
	}
	
	/// <summary>
	/// Pops the input block pushed by ShowWait, then clears and hides the processing bar.
	/// </summary>
	private void HideWait()
	{
		// Desactivamos el bloqueador de Input
		InputTouchManager.PopLayerBlock();
		
		if (processing_txt)
		{
			processing_txt.text = string.Empty;
			processing_txt.transform.parent.gameObject.SetActive(false);
		}
	}
}

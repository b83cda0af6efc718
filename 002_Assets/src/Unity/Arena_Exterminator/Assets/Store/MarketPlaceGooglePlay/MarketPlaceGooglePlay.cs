using UnityEngine;
using System.Collections;

public partial class MarketPlace : MonoBehaviour {
	public delegate void RestoreTransactionDelegate (string productIdentifier, string purchase_date);
	public static RestoreTransactionDelegate RestoreTransactionCallback;
	public delegate void UpdateShopDelegate ();
	public static UpdateShopDelegate UpdateShop;
	#if UNITY_ANDROID
	static AndroidJavaObject joMarketPlace;
	#endif
	
	public enum MarketPlaceState {
		NoInitializated = 0,
		Initializing,
		Initializated
	}

	[SerializeField]
	public System.Collections.Generic.List<Product> productList = new System.Collections.Generic.List<Product>();
	/////////////////////////////////////////////////////////////////////////////////
	//////////////////          PUBLIC METHODS          /////////////////////////////
	/////////////////////////////////////////////////////////////////////////////////
	public static Product GetProductByID (string _id)
	{
		foreach (Product p in _instance.productList) {
			if (p.marketID == _id) {
				return p;
			}
		}

		Product p2 = new Product();
		p2.marketID = _id;
		p2.price = "?0.00?";
		p2.productValue = 0.0f;
		p2.productName = "????????";
		p2.productDescription = "????????";
		return p2;
	}

	public static void InitPlugin ()
	{
		#if UNITY_ANDROID
		joMarketPlace = new AndroidJavaObject("com.weldator.marketplace.MarketPlaceGooglePlay");
		
		if (joMarketPlace != null) {
			// Set product list
			foreach (Product p in _instance.productList) {
				joMarketPlace.Call("AddProductID", p.marketID);
			}

			joMarketPlace.Call("InitPlugin");
		}
		#endif
	}
	
	public static bool IsInitialized ()
	{
		return storeState == MarketPlaceState.Initializated;
	}
	
	public static bool CanMakePayments()
	{	
		#if UNITY_ANDROID
		if (joMarketPlace != null)	{
			return joMarketPlace.Call<bool>("CanMakePayments");
		}
		#endif
		return false;
	}

	public static bool IsOKTransaction ()
	{
		return bIsOKTransaction;
	}

	public static IEnumerator PurchaseProduct (string productIdentifier, int quantity)
	{
		if (CanMakePayments()) {
			bIsPendingPurchase = true;
			bIsOKTransaction = false;
			
			#if UNITY_ANDROID
			if (joMarketPlace != null) {
				joMarketPlace.Call("PurchaseProduct", productIdentifier, quantity);
			}
			else {
				MarketPlace.FailedTransaction (1);			
			}
			#endif
		}

		while (bIsPendingPurchase) {
			yield return null;
		}

		DebugConsole.Log (":ANDROID:MARKETPLACE: purchase -"+productIdentifier+"- ==OK==> "+bIsOKTransaction);
	}
	
	public static void FinishPendingTransaction ()
	{
		#if UNITY_ANDROID
		if (joMarketPlace != null) {
			joMarketPlace.Call("FinishPendingTransaction");
		}
		#endif
	}
	
	public static void RestoreCompletedTransactions()
	{
		#if UNITY_ANDROID
		if (joMarketPlace != null)	{
			joMarketPlace.Call("RestoreCompletedTransactions");
		}
		#endif
	}

	public static bool ShowFailedTransaction ()
	{
		return bShowNotifyFailedTransaction;
	}

	public static void ValidateReceipt (string transactionReceipt, bool isTest)
	{
	}

	public static bool WaitingForPurchase ()
	{
		return bIsPendingPurchase;
	}
	
	///////////////////////////////////////////////////////////////////////////////////////
	//// CALLBACK METHODS WHEN PURCHASE RESPONSE ARE RECEIVED FROM STORE ///////////////////
	///////////////////////////////////////////////////////////////////////////////////////
	public void CompleteTransactionCall ()
	{
		CompleteTransaction ();
	}
	
	public static void CompleteTransaction ()
	{
		bIsPendingPurchase = false;
		bIsOKTransaction = true;
	}

	public static void nativeFailedTransaction (string state)
	{
		FailedTransaction (int.Parse (state));
	}
	
	public void FailedTransactionCall (string state)
	{
		FailedTransaction (int.Parse (state));
	}
	
	public static void FailedTransaction (int state)
	{
		bIsPendingPurchase = false;
		bIsOKTransaction = false;
		bShowNotifyFailedTransaction = state == 1;
		
		if (state == 2) {
			storeState = MarketPlaceState.NoInitializated;
		}
	}
	
	public static void RestoreTransaction (string productsId, string purchase_date)
	{
		if (RestoreTransactionCallback != null) {
			RestoreTransactionCallback (productsId, purchase_date);
		}
	}
	
	public void ParseProductListCall (string productsIdAndPrice)
	{
		ParseProductList (productsIdAndPrice);
	}
	
	public static void ParseProductList (string productsIdAndPrice)
	{
		if (string.IsNullOrEmpty (productsIdAndPrice)) {
			string productsFake = string.Empty;
			
			if (_instance) {
				foreach (Product p in _instance.productList) {
					productsFake += p.marketID + ":";
					productsFake += p.price + ":";
					productsFake += p.productValue + ":";
					productsFake += p.productName + ":";
					productsFake += p.productDescription + ";";
				}
			}
			
			productsIdAndPrice = productsFake;
		}
		
		string[] productsList = productsIdAndPrice.Split(new string[] {";"}, System.StringSplitOptions.RemoveEmptyEntries);
		foreach (string product in productsList) {
			bool isNew = false;
			string[] productArray = product.Split(new string[] {":"}, System.StringSplitOptions.RemoveEmptyEntries);		

			Product productInCurrentList = MarketPlace.GetProductByID(productArray[0]);
			if (productInCurrentList == null || productInCurrentList.productValue == 0) {
				isNew = true;
			}
			
			productInCurrentList.marketID = productArray[0];
			productInCurrentList.price = productArray[1];
			productInCurrentList.productValue = System.Convert.ToSingle(productArray[2]);
			productInCurrentList.productName = productArray[3];
			productInCurrentList.productDescription = productArray[4];
				
			if (isNew) {
				_instance.productList.Add(productInCurrentList);
			}
		}
		
		if (UpdateShop != null) {
			UpdateShop ();
		}
		
		storeState = MarketPlaceState.Initializated;
	}
}	// class MarketPlace

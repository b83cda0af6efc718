// Stands in for the studio's Google Play billing Java plugin (com.weldator.marketplace.MarketPlaceGooglePlay), reached
// through AndroidJavaObject. It answers as the plugin did, by UnitySendMessage to the MarketPlace object. Nothing is ever
// paid: a purchase fails unless a test has called ApproveNextPurchase().
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.weldator.marketplace
{
	public class MarketPlaceGooglePlay
	{
		static bool approve_next;

		/// <summary>Test-only: the next purchase is paid. The game and the player never call it.</summary>
		public static void ApproveNextPurchase() { approve_next = true; }

		readonly List<string> product_ids = new List<string>();
		bool connected;
		string unconsumed;

		public void AddProductID(string productId) { product_ids.Add(productId); }

		public void InitPlugin()
		{
			connected = true;
			// The store holds no details for the listed products: an empty list makes MarketPlace keep its own.
			UnitySendMessage("ParseProductListCall", string.Empty);
		}

		public bool CanMakePayments() { return connected; }

		public void PurchaseProduct(string productId, int quantity)
		{
			bool paid = approve_next && product_ids.Contains(productId);
			approve_next = false;
			if (paid)
			{
				unconsumed = productId;
				UnitySendMessage("CompleteTransactionCall", null);
			}
			else UnitySendMessage("FailedTransactionCall", "1");
		}

		public void FinishPendingTransaction() { unconsumed = null; }

		// A paid purchase not yet finished is delivered again.
		public void RestoreCompletedTransactions()
		{
			if (unconsumed != null) UnitySendMessage("CompleteTransactionCall", null);
		}

		// As UnityPlayer.UnitySendMessage: the receiver's exceptions are logged by the player, not thrown back into the plugin.
		static void UnitySendMessage(string method, string arg)
		{
			// The receiver is found by the MarketPlace type, not by GameObject name as
			// UnitySendMessage does.
			Type t = Type.GetType("MarketPlace, Assembly-CSharp");
			Component market = t == null ? null : UnityEngine.Object.FindObjectOfType(t) as Component;
			if (market == null) { Debug.LogWarning("MarketPlaceGooglePlay: no MarketPlace object to receive " + method); return; }
			try { market.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver); }
			catch (Exception e) { Debug.LogError(method + ": " + (e.InnerException ?? e)); }
		}
	}
}

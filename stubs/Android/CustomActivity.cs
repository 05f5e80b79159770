// Stand-in for the game's Android activity (com.dalsavex.flappyrings.CustomActivity) and Google Play billing.
// It prints what the phone would do and answers by UnitySendMessage to the GameObject "Game".
// The store answers unpaid: only a test sets paid.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using com.unity3d.player;
using UnityEngine;

namespace com.dalsavex.flappyrings
{
	public static class CustomActivity
	{
		const string GAME_OBJECT = "Game";

		// the store's price of every product
		public static string price = "US$0.99";
		// whether the payment goes through; only a test sets it
		public static bool paid = false;
		// whether another app plays music on the phone
		public static bool otherMusicPlaying = false;

		static List<string> products = new List<string>();
		static Dictionary<string, string> purchases = new Dictionary<string, string>();
		static int orderCount;

		//---------------------------
		public static void rateThisApp(string appId)
		{
			Debug.Log("ANDROID - opens the store page: market://details?id=" + appId);
		}

		public static void openURL(string url)
		{
			Debug.Log("ANDROID - opens " + url);
		}

		public static void share(string message, string imagePath)
		{
			Debug.Log("ANDROID - shares \"" + message + "\" with the image '" + imagePath + "'");
		}

		public static bool isMusicActive()
		{
			return otherMusicPlaying;
		}

		// write storage (1) and get accounts (2)
		public static void checkPermissions()
		{
			UnityPlayer.UnitySendMessage(GAME_OBJECT, "OnPermissionRequestResult", "1:true");
			UnityPlayer.UnitySendMessage(GAME_OBJECT, "OnPermissionRequestResult", "2:true");
		}

		//---------------------------
		public static void registerSortedInAppPurchase(string productId)
		{
			if(!products.Contains(productId))
				products.Add(productId);
		}

		// the prices, in registration order
		public static void initInAppBilling()
		{
			foreach(string productId in products)
				UnityPlayer.UnitySendMessage(GAME_OBJECT, "OnProductPrice", price);
		}

		public static void requestPayment(string productId)
		{
			Debug.Log("ANDROID - Google Play asks to pay " + price + " for " + productId);
			if(!paid)
			{
				SendStatus("FAILED", "PURCHASE", productId, string.Empty, string.Empty);
				return;
			}
			++orderCount;
			string orderId = "GPA.1234-5678-" + orderCount;
			string receipt = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + productId + "\",\"purchaseState\":0}";
			purchases[productId] = receipt;
			SendStatus("OK", "PURCHASE", productId, orderId, receipt);
		}

		public static void restoreTransactions()
		{
			foreach(KeyValuePair<string, string> purchase in purchases)
				SendStatus("OK", "RESTORE", purchase.Key, OrderId(purchase.Value), purchase.Value);
		}

		public static void consumePurchase(string receipt)
		{
			foreach(KeyValuePair<string, string> purchase in new List<KeyValuePair<string, string>>(purchases))
			{
				if(purchase.Value == receipt)
					purchases.Remove(purchase.Key);
			}
		}

		public static void consumeAllPurchases()
		{
			purchases.Clear();
		}

		//---------------------------
		// STATUS|TYPE|productId|orderId|receipt|signature
		static void SendStatus(string status, string type, string productId, string orderId, string receipt)
		{
			string signature = receipt.Length == 0 ? string.Empty : Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(receipt)));
			UnityPlayer.UnitySendMessage(GAME_OBJECT, "OnPurchaseStatusChanged", string.Join("|", status, type, productId, orderId, receipt, signature));
		}

		static string OrderId(string receipt)
		{
			int start = receipt.IndexOf("GPA.");
			return receipt.Substring(start, receipt.IndexOf('"', start) - start);
		}
	}
}

// Stand-in for Prime31's store plug-ins (IAP, GoogleIAB, GoogleIABManager): lists the products asked
// for and answers every purchase unpaid. Only a test's own call (OwnedBeforeForTest) may mark a
// product as bought earlier, which the store then reports as already owned.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Prime31
{
	public class IAPProduct
	{
		public string productId, price;
	}

	public static class Json
	{
		public static bool useSimpleJson;
	}

	public static class Utils
	{
		public static void logObject(object obj)
		{
			if (obj is System.Collections.IEnumerable list) foreach (object o in list) Debug.Log(Newtonsoft.Json.JsonConvert.SerializeObject(o));
			else Debug.Log(Newtonsoft.Json.JsonConvert.SerializeObject(obj));
		}
	}

	public static class IAP
	{
		static readonly Dictionary<string, string> prices = new Dictionary<string, string>
		{
			{ "remove_ads", "$0.99" }, { "purse_of_gold", "$0.99" }, { "sack_of_gold", "$2.99" }, { "chest_of_gold", "$4.99" }, { "pile_of_gold", "$9.99" }
		};
		internal static HashSet<string> owned = new HashSet<string>();

		public static void init(string androidPublicKey)
		{
			Debug.Log("IAP: billing set up");
			GoogleIABManager.billingSupportedEvent?.Invoke();
		}

		public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
		{
			completionHandler(androidSkus.Where(prices.ContainsKey).Select(s => new IAPProduct { productId = s, price = prices[s] }).ToList());
		}

		public static void purchaseConsumableProduct(string productId, Action<bool> completionHandler) { Unpaid(productId, completionHandler); }
		public static void purchaseNonconsumableProduct(string productId, Action<bool> completionHandler) { Unpaid(productId, completionHandler); }

		static void Unpaid(string productId, Action<bool> completionHandler)
		{
			GoogleIABManager.purchaseFailedEvent?.Invoke(owned.Contains(productId) ? "Item Already Owned" : "Payment declined: no payment was made");
			completionHandler(false);
		}

		/// <summary>Tests only: the product was bought on this account before.</summary>
		public static void OwnedBeforeForTest(string productId) { owned.Add(productId); }
	}
}

public class GooglePurchase
{
	public string productId;
}

public class GoogleSkuInfo
{
	public string productId, price;
}

public static class GoogleIAB
{
	/// <summary>Answers with the products owned: none bought through this stand-in.</summary>
	public static void queryInventory(string[] skus)
	{
		List<GooglePurchase> purchases = skus.Where(Prime31.IAP.owned.Contains).Select(s => new GooglePurchase { productId = s }).ToList();
		GoogleIABManager.queryInventorySucceededEvent?.Invoke(purchases, new List<GoogleSkuInfo>());
	}
}

public static class GoogleIABManager
{
	public static Action billingSupportedEvent;
	public static Action<string> billingNotSupportedEvent;
	public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static Action<string> purchaseFailedEvent;
}

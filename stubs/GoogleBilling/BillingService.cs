// Stand-in for Google Play billing (GooglePlayBilling): knows the game's four products and their prices and answers
// every purchase as not paid, restoring nothing. Only a test's own SetPaying(true) makes purchases succeed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GooglePlayBilling
{
	public class BillingProduct
	{
		public string price;
	}

	public static class BillingService
	{
		static readonly Dictionary<string, string> prices = new Dictionary<string, string>
		{
			{ "coin_doubler", "$1.99" }, { "golden_mo", "$4.99" }, { "remove_ads", "$0.99" }, { "unlock_all_mos", "$2.99" }
		};
		static readonly Dictionary<string, BillingProduct> products = new Dictionary<string, BillingProduct>();
		static bool paying;

		public static void Connect(string[] productIds, Action<bool> onConnected)
		{
			products.Clear();
			foreach (var id in productIds.Where(prices.ContainsKey)) products[id] = new BillingProduct { price = prices[id] };
			Debug.Log("[billing] connected: " + string.Join(", ", products.Select(p => p.Key + " " + p.Value.price)));
			onConnected(true);
		}

		public static BillingProduct GetProduct(string productId)
		{
			return productId != null && products.TryGetValue(productId, out var p) ? p : null;
		}

		public static void Purchase(string productId, Action<bool, string> onResult)
		{
			string error = GetProduct(productId) == null ? "Unknown product" : paying ? null : "Payment declined";
			Debug.Log("[billing] purchase " + productId + ": " + (error ?? "paid"));
			onResult(error == null, error);
		}

		public static void Restore(Action<bool, string[]> onResult)
		{
			Debug.Log("[billing] restore: nothing to restore");
			onResult(true, new string[0]);
		}

		/// <summary>Only tests call this: purchases then succeed.</summary>
		public static void SetPaying(bool paying) { BillingService.paying = paying; }
	}
}

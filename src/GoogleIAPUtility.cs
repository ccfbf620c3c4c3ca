/*
 * Wraps Google Play billing for IAPUtility: it connects with the product ids, checks for and buys
 * a product, and restores purchases. Results come back through the callbacks passed in, not
 * through return values.
 */
using System.Globalization;
using GooglePlayBilling;

/// <summary>
/// In-app purchases through Google Play billing.
/// </summary>
public static class GoogleIAPUtility
{
	public static void InitializeIAP()
	{
		BillingService.Connect(IAPUtility.PRODUCT_IDS, (bool connected) =>
		{
			ApplicationUtil.Log("Google Play billing " + (connected ? "connected" : "not connected"));
		});
	}

	public static bool HasProduct(string productID)
	{
		return BillingService.GetProduct(productID) != null;
	}

	public static void PurchaseProduct(string productID, IAPUtility.Purchase_Failed purchase_Failed, IAPUtility.Purchase_Successful purchase_Successful, IAPUtility.Purchase_AwaitingConfirmation purchase_AwaitingConfirmation)
	{
		BillingProduct product = BillingService.GetProduct(productID);
		if (product == null)
		{
			ApplicationUtil.LogError("Product not available: " + productID);
			// A product the billing service has not loaded fails at once, without the
			// awaiting-confirmation callback.
			purchase_Failed();
			return;
		}
		purchase_AwaitingConfirmation();
		BillingService.Purchase(productID, (bool paid, string error) =>
		{
			if (!paid)
			{
				ApplicationUtil.LogError("Purchase of " + productID + " failed: " + error);
				purchase_Failed();
				return;
			}
			decimal price;
			// The price text is parsed after a leading dollar sign is stripped. When it does not
			// parse, price stays 0 and the transaction is still logged.
			decimal.TryParse(product.price.TrimStart('$'), NumberStyles.Number, CultureInfo.InvariantCulture, out price);
			AnalyticsUtility.LogTransaction(productID, price, "USD", null, null);
			purchase_Successful();
		});
	}

	public static void RestorePurchases(IAPUtility.Transactions_Restored success, IAPUtility.Transactions_Restored_Failed failed)
	{
		BillingService.Restore((bool ok, string[] productIDs) =>
		{
			if (!ok)
			{
				failed();
				return;
			}
			for (int i = 0; i < productIDs.Length; i++)
			{
				// Each restored product id is applied through IAPUtility.PurchaseItem before
				// success is reported.
				IAPUtility.PurchaseItem(productIDs[i]);
			}
			success();
		});
	}
}

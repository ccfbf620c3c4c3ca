// Stand-in for Unity Analytics (UnityEngine.Analytics): events are printed instead of sent, and answer Ok.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	/// <summary>
	/// Only Ok exists here; Unity's enum also holds errors such as NotInitialized.
	/// </summary>
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Debug.Log("[Unity Analytics] event " + customEventName + (eventData == null ? "" : " {" + string.Join(", ", eventData.Select(p => p.Key + ": " + p.Value)) + "}"));
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
			Debug.Log("[Unity Analytics] transaction " + productId + " " + amount + " " + currency + " receipt: " + receiptPurchaseData);
			return AnalyticsResult.Ok;
		}
	}
}

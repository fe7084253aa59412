// Stand-in for the store's billing service: answers unpaid unless a test sets answerPaid.
using UnityEngine;

public static class Billing
{
	public static bool answerPaid = false;

	public static void Purchase(string productId, System.Action<bool> onResult) {
		bool paid = answerPaid;
		Engine.Report("billing", productId + (paid ? " paid" : " unpaid"));
		if (onResult != null) onResult(paid);
	}
}

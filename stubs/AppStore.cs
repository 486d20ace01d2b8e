// Stand-in for the app store's billing service. There is no store here: every purchase is
// answered unpaid. Only a test's own call may make it pay.
public static class AppStore
{
	static bool pays;

	/// For tests only: whether the next purchases are paid.
	public static void PayForTest(bool pay) { pays = pay; }

	/// The store's price of a product, as it shows it.
	public static string Price(string productId) { return "$0.99"; }

	/// Asks the store to buy a product; true when it was paid.
	public static bool Purchase(string productId)
	{
		UnityEngine.Debug.Log("AppStore: purchase of " + productId + (pays ? " paid" : " not paid"));
		return pays;
	}
}

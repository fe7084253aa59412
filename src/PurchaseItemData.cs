/// <summary>
/// One in-app pack, set in the Inspector of InAppPurchaseManager.
/// </summary>
[System.Serializable]
public class PurchaseItemData {
	public string iOSProductId;
	public int attackLvUpNum;
	public int moneyRateLvUpNum;
	public int feverTimeLvUpNum;
	public bool isFeverMax;
	public int itemGachaTimes;
	public string priceText;
}

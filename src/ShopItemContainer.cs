/*
 * Shows one purchasable status in the shop. ShopManager calls UpdateStatusData to refresh the
 * row's level, value-change and price texts. A click is passed back to
 * ShopManager.OnPurchaseButtonClick along with this object. The cached statusData is read again
 * from StatusManager on each refresh, and UpdateIsCanBuyStatus needs that cache to be filled
 * first.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItemContainer : MonoBehaviour {

	public string statusId;
	public Text lvText;
	public Text subText;
	public Button purchaseButton;
	public Text purchaseButtonText;

	public GameObject lvUpEffectPrefab;
	public GameObject lvUpEffectPosObj;

	private StatusData statusData;
	private StatusManager statusManager;

	void Awake() {
		statusManager = GameObject.FindObjectOfType<StatusManager>();
	}

	// ShopManager.UpdateItemsTextAndButton時呼び出すので
	//  Startは不要
	public void UpdateStatusData () {
		// Read again on every refresh because a purchase changes the level; UpdateIsCanBuyStatus,
		// here and in later calls, reads this cached copy.
		statusData = statusManager.GetStatusData (statusId);
		
		lvText.text = StringManager.Instance.Get ("SYSTEM_UI_STATUS_LV",statusData.currentLv.ToString());
		string subText_str = "";
		// Below max the text shows the current value then the next-level value, each with the
		// unit; at max it shows the current value followed by the max label.
		if (statusData.isNextLvAbailable) {
			subText_str = NumStringConverter.NumConvertToDispString(statusData.lvParam) + statusData.lvParamUnitName
									+ "→" 
									+ NumStringConverter.NumConvertToDispString(statusData.lvParamForNextLv) + statusData.lvParamUnitName;
		} else {
			subText_str = NumStringConverter.NumConvertToDispString(statusData.lvParam) + statusData.lvParamUnitName
									+ StringManager.Instance.Get ("SYSTEM_UI_STATUS_MAX");
		}
		subText.text = subText_str;

		if (statusData.isNextLvAbailable) {
			purchaseButtonText.text = NumStringConverter.NumConvertToDispString(statusData.requireMoneyForNextLv);
		} else {
			// MAX
			purchaseButtonText.text = "-";
		}

		UpdateIsCanBuyStatus();
	}

	public void OnButtonClick() {
		GameObject.FindObjectOfType<ShopManager>().OnPurchaseButtonClick(this.gameObject);
	}

	public StatusData GetStatusData() {
		statusData = statusManager.GetStatusData(statusId);
		return statusData;
	}

	public void PlayLvUpEffect() {
		GameObject explosion = Instantiate(lvUpEffectPrefab, lvUpEffectPosObj.transform.position, lvUpEffectPosObj.transform.rotation);	
		// Parented to the anchor so the effect moves with it.
		explosion.transform.parent = lvUpEffectPosObj.transform;
	}

	public void UpdateIsCanBuyStatus() {
		// Needs statusData from UpdateStatusData or GetStatusData; the button is enabled only
		// below max level and when the balance covers the next level's price.
		if (statusData.isNextLvAbailable
			&& GameMoney.Get () >= statusData.requireMoneyForNextLv	) {
			purchaseButton.interactable = true;
		} else {
			purchaseButton.interactable = false;
		}
	}
}

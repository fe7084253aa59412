/*
 * Shows one in-app purchase pack in the shop: which status levels it raises, whether it can still
 * be bought, and a level-up effect after purchase. The pack data comes from SetPurchaseItemData
 * and must be set before UpdateStatusData, PlayLvUpEffect or the button are used. A click hands
 * the pack to InAppPurchaseManager.PurchaseStart.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


public class ShopPurchaseItemContainer : MonoBehaviour {

	public List<Text> subTextList;
	public Button purchaseButton;

	public GameObject lvUpEffectPrefab;
	public GameObject lvUpEffectPosObj;
	
	public Text priceText;

	private PurchaseItemData purchaseItemData;
	private StatusManager statusManager;
	private ItemGachaManager itemGachaManager;


	void Awake() {
		statusManager = GameObject.FindObjectOfType<StatusManager>();
		itemGachaManager = GameObject.FindObjectOfType<ItemGachaManager>();
	}

	public void SetPurchaseItemData(PurchaseItemData data) {
		purchaseItemData = data;
	}
	
	// ShopManager.UpdateItemsTextAndButton時呼び出すので
	//  Startは不要
	public void UpdateStatusData () {
		// Lines are built in the fixed order attack, money rate, fever time, skipping stats the
		// pack does not raise. A line with no matching label is dropped, and unused labels keep
		// their previous text.
		List<string> subTextStringList = new List<string>();
		if (purchaseItemData.attackLvUpNum > 0) {
			subTextStringList.Add(GetSubText("attack", purchaseItemData.attackLvUpNum));
		}
		if (purchaseItemData.moneyRateLvUpNum > 0) {
			subTextStringList.Add(GetSubText("moneyRate", purchaseItemData.moneyRateLvUpNum));
		}
		if (purchaseItemData.feverTimeLvUpNum > 0) {
			subTextStringList.Add(GetSubText("feverTime", purchaseItemData.feverTimeLvUpNum));
		}
		for (int i = 0; i < subTextStringList.Count; i++) {
			if (subTextList.Count > i) {
				subTextList[i].text = subTextStringList[i];
			}
		}

		UpdateIsCanBuyStatus();
	}

	public void OnButtonClick() {
		GameObject.FindObjectOfType<InAppPurchaseManager>().PurchaseStart(purchaseItemData);
	}

	public void PlayLvUpEffect() {
		int playTime = 0;
		// If all three raises are equal, the effect plays that many times; otherwise it plays once
		// per level in total. For example, 3/3/3 plays 3 times, 2/0/1 plays 3 times and 0/0/0
		// plays none.
		if (purchaseItemData.attackLvUpNum == purchaseItemData.moneyRateLvUpNum
			&& purchaseItemData.attackLvUpNum == purchaseItemData.feverTimeLvUpNum) {
			playTime = purchaseItemData.attackLvUpNum;
		} else {
			playTime += purchaseItemData.attackLvUpNum;
			playTime += purchaseItemData.moneyRateLvUpNum;
			playTime += purchaseItemData.feverTimeLvUpNum;
		}
		StartCoroutine(PlayLvUpEffectManyTimes(playTime));
	}

	private IEnumerator PlayLvUpEffectManyTimes(int playTimes) {
		// Effects are spawned half a second apart at the anchor and are not parented to it.
		while (playTimes > 0) {
			GameObject explosion = Instantiate(lvUpEffectPrefab, lvUpEffectPosObj.transform.position, lvUpEffectPosObj.transform.rotation);	
			yield return new WaitForSeconds(0.5f);
			playTimes--;
		}
	}


	public void UpdateIsCanBuyStatus() {
		bool isCanBuy = GetIsCanBuy();
		purchaseButton.interactable = isCanBuy;
		// The price is replaced by "-" only here; SetPriceText is the way to put a price back.
		if (!isCanBuy) priceText.text = "-";
	}

	private bool GetIsCanBuy() {
		// Buyable if any raised status is below max, if it is a fever-max pack with no status
		// raises, or if the gacha can run the pack's count; a pack raising only maxed statuses is
		// not buyable.
		if (purchaseItemData.attackLvUpNum > 0
			&& statusManager.IsStatusMaxLv("attack") == false) {
			return true;
		}
		if (purchaseItemData.moneyRateLvUpNum > 0
			&& statusManager.IsStatusMaxLv("moneyRate") == false) {
			return true;
		}
		if (purchaseItemData.feverTimeLvUpNum > 0
			&& statusManager.IsStatusMaxLv("feverTime") == false) {
			return true;
		}
		if (purchaseItemData.isFeverMax
			&& purchaseItemData.attackLvUpNum == 0 
			&& purchaseItemData.moneyRateLvUpNum == 0
			&& purchaseItemData.feverTimeLvUpNum == 0 ) {
			return true;
		}
		if (purchaseItemData.itemGachaTimes > 0 
			&& itemGachaManager.IsCanExecGacah(purchaseItemData.itemGachaTimes)) {
			return true;
		}

		return false;
	}
	
	public void SetPriceText(string text) {
		priceText.text = text;
	}

	private string GetSubText(string statusId, int upLvNum) {
		StatusData statusData = statusManager.GetStatusData (statusId);

		string subText_str = "";
		if (statusData.isNextLvAbailable) {
			subText_str = NumStringConverter.NumConvertToDispString(statusData.lvParam) + statusData.lvParamUnitName
									+ "→" 
									+ NumStringConverter.NumConvertToDispString(statusManager.GetLvParamForSpecifiedUpLv(statusId, upLvNum)) 
									+ statusData.lvParamUnitName;
		} else {
			subText_str = NumStringConverter.NumConvertToDispString(statusData.lvParam) + statusData.lvParamUnitName
									+ StringManager.Instance.Get ("SYSTEM_UI_STATUS_MAX");
		}
		
		return subText_str;
	}
}

/*
 * Pairs each pack with the shop row at the same index and hands the pack to that row in Awake. A
 * purchase goes through Billing.Purchase, and only a callback reporting payment leads on to
 * PurchaseDone. PurchaseDone looks the pack up by product id, grants its level-ups, fever and
 * gacha draws, plays the row effect and refreshes the shop.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// In-app packs: each PurchaseItemData goes with the shop row of the same index.
/// </summary>
public class InAppPurchaseManager : MonoBehaviour {

	public List<PurchaseItemData> purchaseItemDataList;
	public List<ShopPurchaseItemContainer> shopPurchaseItemContainerList;

	void Awake() {
		// ShopManager.Startで表示更新されるのでAwakeで渡しておく
		for (int i = 0; i < this.shopPurchaseItemContainerList.Count && i < this.purchaseItemDataList.Count; i++) {
			// Both loops stop at the shorter list, so extra rows or extra packs are left without a
			// partner.
			this.shopPurchaseItemContainerList[i].SetPurchaseItemData(this.purchaseItemDataList[i]);
		}
	}

	public void UpdateShopPurchaseItemContainerStatus() {
		for (int i = 0; i < this.shopPurchaseItemContainerList.Count && i < this.purchaseItemDataList.Count; i++) {
			ShopPurchaseItemContainer container = this.shopPurchaseItemContainerList[i];
			// The price is written first so that UpdateStatusData, which runs last, has the final
			// say on the text.
			container.SetPriceText(this.purchaseItemDataList[i].priceText);
			// 買えない時は価格が"-"に上書きされる
			container.UpdateStatusData();
		}
	}

	public void PurchaseStart(PurchaseItemData data) {
		// The id is kept in a local so the callback grants by the same product id it bought.
		string productId = data.iOSProductId;
		Billing.Purchase(productId, (bool paid) => {
			// 支払われた時だけ付与する
			if (paid) {
				this.PurchaseDone(productId);
			}
		});
	}

	public void PurchaseDone(string productId) {
		// The found index also picks the shop row for the effect below; with duplicate ids the
		// first pack wins.
		int index = this.purchaseItemDataList.FindIndex(x => x.iOSProductId == productId);
		PurchaseItemData data = this.purchaseItemDataList[index];

		StatusManager statusManager = FindObjectOfType<StatusManager>();
		// AddStatusLv clamps to each status's max level, so level-ups past the cap are dropped.
		if (data.attackLvUpNum > 0) statusManager.AddStatusLv("attack", data.attackLvUpNum);
		if (data.moneyRateLvUpNum > 0) statusManager.AddStatusLv("moneyRate", data.moneyRateLvUpNum);
		if (data.feverTimeLvUpNum > 0) statusManager.AddStatusLv("feverTime", data.feverTimeLvUpNum);

		if (data.isFeverMax) {
			FindObjectOfType<FeverManager>().SetFeverGaugeMaxWithoutDialog();
		}
		if (data.itemGachaTimes > 0) {
			FindObjectOfType<ItemGachaManager>().ExecGacha(data.itemGachaTimes);
		}

		// エフェクトはコルーチンなので行が表示されている時だけ
		if (index < this.shopPurchaseItemContainerList.Count
			&& this.shopPurchaseItemContainerList[index].gameObject.activeInHierarchy) {
			this.shopPurchaseItemContainerList[index].PlayLvUpEffect();
		}
		// The shop is refreshed last so its texts and buttons reflect every grant above.
		FindObjectOfType<ShopManager>().UpdateItemsTextAndButton();
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One cell of the item panel: the item's image, how many are owned and the NEW mark.
/// </summary>
public class ItemContainer : MonoBehaviour {

	public Image itemImage;
	public Text haveNumText;
	public GameObject newImage;
	public Button button;

	private ItemMaster itemMasterData;
	private int haveNum = 0;

	public void SetItemMasetrData(ItemMaster data) {
		this.itemMasterData = data;
		this.itemImage.sprite = Resources.Load<Sprite>("Sprite/item/" + data.image);

		// セルごとにクリック時の処理を登録
		this.button.onClick.RemoveAllListeners();
		this.button.onClick.AddListener(this.OnButtonClick);
	}

	public int GetItemId() {
		return this.itemMasterData.id;
	}

	public void UpdateItemHaveNum(int haveNum) {
		this.haveNum = haveNum;
		this.haveNumText.text = "×" + haveNum.ToString();
		// 持っていないアイテムは画像を出さない
		this.itemImage.gameObject.SetActive(haveNum > 0);
	}

	public void UpdateNewImageStatus(bool isNew) {
		this.newImage.SetActive(isNew);
	}

	private void OnButtonClick() {
		FindObjectOfType<ItemPanelManager>().OnItemContainerClick(this.itemMasterData, this.haveNum);
	}
}

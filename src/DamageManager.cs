using UnityEngine;

/// <summary>
/// The boss (chara) and the cat on the stage, and the damage one ball deals.
/// </summary>
public class DamageManager : MonoBehaviour {

	public GameObject charaObj;
	public GameObject catObj;

	private StatusManager statusManager;
	private ItemManager itemManager;
	private LevelDesignManager levelDesignManager;

	void Awake () {
		this.statusManager = FindObjectOfType<StatusManager>();
		this.itemManager = FindObjectOfType<ItemManager>();
		this.levelDesignManager = FindObjectOfType<LevelDesignManager>();
	}

	void Start () {
		// ステージのボス画像を設定
		this.charaObj.GetComponent<SpriteRenderer>().sprite = this.levelDesignManager.GetCharaSprite();
	}

	/// <summary>
	/// (attack status + item attack sum) x num.
	/// </summary>
	public decimal GetGamageNum(int num) {
		return (this.statusManager.GetLvParam("attack") + this.itemManager.GetItemAttackNum()) * num;
	}

	public void HideChara() {
		this.charaObj.SetActive(false);
	}

	public void HideCatObj() {
		this.catObj.SetActive(false);
	}

	public void ShowCatObj() {
		this.catObj.SetActive(true);
	}

	public void SetCatObjLayerName(string layerName) {
		this.catObj.layer = LayerMask.NameToLayer(layerName);
	}
}

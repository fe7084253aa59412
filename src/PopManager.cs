using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// While the stage is in NORMAL play, pops one thing every popInterval, chosen by weight (the fever's
/// own weights during a fever): a coin (money), an item (a tappable drop) or a ball (damage to the
/// boss). Counts are per stage: they start again with the scene.
/// </summary>
public class PopManager : MonoBehaviour {

	public PopWeightData normalPopWeightData;
	public PopWeightData feverPopWeightData;
	public float popInterval = 1f;
	public GameObject itemPrefab;

	private const float POP_MIN_CHECK_SEC = 60f;

	private float popTimer = 0f;
	private float popMinTimer = 0f;

	private int alreadyPopCoinNum = 0;
	private int alreadyPopBallNum = 0;
	private Dictionary<int, int> alreadyPopItemNumDict = new Dictionary<int, int>();

	// 全アイテム所持中はアイテムをポップさせない
	private bool isItemComp = false;

	private StageManager stageManager;
	private ItemManager itemManager;
	private StatusManager statusManager;
	private DamageManager damageManager;
	private HpManager hpManager;
	private FeverManager feverManager;
	private SpecialDialogManager specialDialogManager;

	void Awake () {
		this.stageManager = FindObjectOfType<StageManager>();
		this.itemManager = FindObjectOfType<ItemManager>();
		this.statusManager = FindObjectOfType<StatusManager>();
		this.damageManager = FindObjectOfType<DamageManager>();
		this.hpManager = FindObjectOfType<HpManager>();
		this.feverManager = FindObjectOfType<FeverManager>();
		this.specialDialogManager = FindObjectOfType<SpecialDialogManager>();
	}

	void Start () {
		this.UpdateIsItemCompState();
	}

	void Update () {
		if (this.stageManager.state != StageManager.STATE.NORMAL) return;

		this.popTimer += Time.deltaTime;
		this.popMinTimer += Time.deltaTime;

		// A ball can end the stage, so the state is checked before each pop.
		while (this.popTimer >= this.popInterval && this.stageManager.state == StageManager.STATE.NORMAL) {
			this.popTimer -= this.popInterval;
			this.Pop();
		}

		// ポップ1分ごとに特別ダイアログをチェック
		if (this.popMinTimer >= POP_MIN_CHECK_SEC) {
			this.popMinTimer -= POP_MIN_CHECK_SEC;
			this.specialDialogManager.CheckPopMinTiming();
		}
	}

	/// <summary>
	/// Weighted pick: with weights 6, 1, 3 a roll in 0-5 gives a coin, 6 an item, 7-9 a ball.
	/// </summary>
	private void Pop() {
		PopWeightData weightData = this.feverManager.isFeverMode() ? this.feverPopWeightData : this.normalPopWeightData;
		int weightSum = weightData.coinPopWeight + weightData.itemPopWeight + weightData.ballPopWeight;
		if (weightSum <= 0) return;

		int randomWeight = UnityEngine.Random.Range(0, weightSum);
		if (randomWeight < weightData.coinPopWeight) {
			this.PopCoin();
		} else if (randomWeight < weightData.coinPopWeight + weightData.itemPopWeight) {
			this.PopItem();
		} else {
			this.PopBall();
		}
	}

	private void PopCoin() {
		GameMoney.Add(this.statusManager.GetLvParam("moneyRate"));
		this.alreadyPopCoinNum++;
	}

	private void PopBall() {
		this.alreadyPopBallNum++;
		this.hpManager.minusCurrentHp(this.damageManager.GetGamageNum(1));
	}

	private void PopItem() {
		if (this.isItemComp) return;

		int itemId = this.itemManager.GetPopItemId();
		// 0: 落とすアイテムなし
		if (itemId == 0) return;

		Vector3 position = new Vector3(UnityEngine.Random.Range(-2.4f, 2.4f), UnityEngine.Random.Range(-3.5f, 1.5f), 0f);
		GameObject itemObj = Instantiate(this.itemPrefab, position, Quaternion.identity);
		itemObj.GetComponent<Item>().itemId = itemId;
		itemObj.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprite/item/" + this.itemManager.GetItemImageName(itemId));

		int popNum;
		this.alreadyPopItemNumDict.TryGetValue(itemId, out popNum);
		this.alreadyPopItemNumDict[itemId] = popNum + 1;
	}

	public int GetAlreadyPopCoinNum() {
		return this.alreadyPopCoinNum;
	}

	public int GetAlreadyPopBallNum() {
		return this.alreadyPopBallNum;
	}

	// ポップしてまだ取得されていない数
	public int GetAlreadyPopItemNumFromItemId(int itemId) {
		int popNum;
		this.alreadyPopItemNumDict.TryGetValue(itemId, out popNum);
		return popNum;
	}

	public void minusAlreadyPopItemNumFromItemId(int itemId) {
		int popNum = this.GetAlreadyPopItemNumFromItemId(itemId);
		if (popNum > 0) {
			this.alreadyPopItemNumDict[itemId] = popNum - 1;
		}
	}

	public void UpdateIsItemCompState() {
		this.isItemComp = this.itemManager.IsItemComp();
	}

	// 復帰直後にまとめてポップしないようにタイマーを戻す
	public void SetResumed() {
		this.popTimer = 0f;
	}
}

/*
 * Tracks how many of each item the player owns in PlayerPrefs, and picks which item drops on the
 * stage or comes from the gacha. Awake loads the master table and fixes the normal and special
 * stage drop lists for the current stage and loop. GetPopItemId draws by weight from the normal
 * list plus the special items whose condition currently holds. GetGachaPopItemId draws by weight
 * from every gacha item that has stock. Stage, gacha, video and debug grants all go through
 * AddItemHaveNum, which saves the count, flags first copies as new and recomputes the cached
 * attack total. Stock for both draws comes from GetRemainExistNum, which subtracts owned and
 * already-dropped counts from 999.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using uTools;
using UnityEngine.UI;
using System;

public class ItemManager : MonoBehaviour
{

    public GameObject moveObjPrefab;
    public GameObject goalPosObj;

    public GameObject attackAddTextContainer;
    public Text attackAddText;

    private ItemMasterTable itemMasterTable;
    /// <summary>
    /// Keys are the prefix plus "_" plus the id, such as "itemHaveNum_12".
    /// </summary>
    private string itemHaveNumSaveKey = "itemHaveNum";
    private string itemNewStateSaveKey = "itemNewState";

    /// <summary>
    /// Per-item owned cap. It is also the base that GetRemainExistNum subtracts from.
    /// </summary>
    private int MAX_HAVE_NUM = 999;

    //アイテムがドロップするとき【ドロップ上限とか参照するときはこのプロパティを使う！！】
    private List<ItemMaster> currentStageNormalPopItemMasterList = new List<ItemMaster>();

    //アイテムがドロップするとき【ドロップ上限とか参照するときはこのプロパティを使う！！】
    private List<ItemMaster> currentStageSpecialPopItemMasterList = new List<ItemMaster>();


    private int maxItemId;

    /// <summary>
    /// Cached sum of owned count × attack_num over all items. UpdateItemAttackNum refreshes it
    /// after each grant.
    /// </summary>
    private decimal itemAttackNum;

    private uTweenScale attackAddTextUtScale;
    /// <summary>
    /// Bumped by each start of the attack-text animation, so an older coroutine can tell that a
    /// newer one has taken over.
    /// </summary>
    private int attackAddTextAnimationCounter = 0;

    private StageManager stageManager;
    private ShopManager shopManager;
    private SpecialDialogManager specialDialogManager;
    private LevelManager levelManager;
    private PopManager popManager;
    private ItemPanelManager itemPanelManager;
    private FeverManager feverManager;
    private StatusManager statusManager;
    private HpManager hpManager;

    void Awake()
    {
        itemMasterTable = new ItemMasterTable();
        itemMasterTable.Load();
        stageManager = FindObjectOfType<StageManager>();
        shopManager = FindObjectOfType<ShopManager>();
        specialDialogManager = FindObjectOfType<SpecialDialogManager>();
        levelManager = FindObjectOfType<LevelManager>();
        popManager = FindObjectOfType<PopManager>();
        itemPanelManager = FindObjectOfType<ItemPanelManager>();
        feverManager = FindObjectOfType<FeverManager>();
        statusManager = FindObjectOfType<StatusManager>();
        hpManager = FindObjectOfType<HpManager>();

        maxItemId = itemMasterTable.GetMaxItemId();

        // The stage value passed to the filters is getCurrentLevelStage() + 1. These lists are
        // assigned only here, so they stay fixed for this component's lifetime.
        int currentStage = levelManager.getCurrentLevelStage() + 1;
        int currentLoopCount = levelManager.getLoopCount();
        currentStageNormalPopItemMasterList = itemMasterTable.GetStageNormalAvailableDataList(currentStage, currentLoopCount);
        currentStageSpecialPopItemMasterList = itemMasterTable.GetStageSpecialAvailableDataList(currentStage, currentLoopCount);

        UpdateItemAttackNum();

        attackAddTextUtScale = attackAddTextContainer.GetComponent<uTweenScale>();
        attackAddTextContainer.gameObject.SetActive(false);
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Taps are ignored while the stage says it cannot be tapped.
        if (!stageManager.IsCanTapStageObj())
        {
            return;
        }

        // GetMouseButton is true on every frame the button is held, so holding the pointer still
        // checks for an item each frame.
        if (Input.GetMouseButton(0))
        {
            _touch();
        }
    }

    private void _touch()
    {
        // A zero-length ray at the pointer's world position, limited to the "item" layer, works as
        // a point hit test.
        int layerMask = 1 << LayerMask.NameToLayer("item");
        RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, 0, layerMask);
        if (hit.collider != null)
        {

            GameObject touchObj = hit.collider.gameObject;
            if (isAvailableObject(touchObj))
            {

                AudioManager.Instance.PlaySe("decision21");

                int itemId = touchObj.GetComponent<Item>().itemId;
                Sprite sprite = touchObj.GetComponent<SpriteRenderer>().sprite;
                // A copy flies toward goalPosObj. The touched object is destroyed at once, so it
                // is not hit again next frame.
                GameObject moveObj = Instantiate(moveObjPrefab, touchObj.transform.position, touchObj.transform.rotation);
                moveObj.GetComponent<ItemMoveObj>().StartMove(itemId, sprite, goalPosObj);
                Destroy(touchObj);
            }
        }
    }

    private bool isAvailableObject(GameObject obj)
    {
        // Any tag beginning with "item" counts.
        return obj.tag.StartsWith("item");
    }

    #region get_item_info
    /// <summary>
    /// Percentage of master entries owned at least once. Owning 30 of 120 gives 25.
    /// </summary>
    public float GetItemCompPercent()
    {
        int getCount = 0;
        foreach (ItemMaster itemMaster in itemMasterTable.All)
        {
            if (GetItemHaveNum(itemMaster.id) > 0)
            {
                getCount++;
            }
        }

        return (float)getCount / itemMasterTable.All.Count * 100f;
    }

    public bool IsItemComp()
    {
        // The exact float compare works because a count equal to the total divides to exactly 1,
        // which times 100 is exactly 100.
        return GetItemCompPercent() == 100f;
    }

    public int GetItemHaveNum(int itemId)
    {
        return PlayerPrefs.GetInt(GetItemHaveNumSaveKey(itemId), 0);
    }

    private void AddItemHaveNum(int itemId)
    {
        // The count is saved immediately. A haveCount of 1 marks the first copy, and only then is
        // the item flagged new and completion refreshed. The attack total and the gacha rarity
        // image update on every grant.
        int haveCount = GetItemHaveNum(itemId) + 1;
        PlayerPrefs.SetInt(GetItemHaveNumSaveKey(itemId), haveCount);
        PlayerPrefs.Save();

        if (haveCount == 1)
        {
            SetItemNewState(itemId, true);
            itemPanelManager.UpdateCompPerText();

			//ポップ制限に関わるので、ここからコールする
            popManager.UpdateIsItemCompState();
        }

		UpdateItemAttackNum();

        itemPanelManager.UpdateGachaForceRarityImageState();
    }

	public bool IsMaxHaveNum(int itemId)
	{
		return GetItemHaveNum(itemId) >= MAX_HAVE_NUM;
	}

    private string GetItemHaveNumSaveKey(int itemId)
    {
        return itemHaveNumSaveKey + "_" + itemId.ToString();
    }

    public int GetMaxItemId()
    {
        return maxItemId;
    }
    #endregion

    #region pop_item
    public void AddStagePopItem(int itemId)
    {
        // Lowers popManager's dropped count for this id before adding it to owned, so owned plus
        // dropped stays consistent for GetRemainExistNum. Then it shows the "+attack" text.
        popManager.minusAlreadyPopItemNumFromItemId(itemId);
        AddItemHaveNum(itemId);

        attackAddText.text = "+" + NumStringConverter.NumConvertToDispString(GetItemMasterData(itemId).attack_num);
        attackAddTextContainer.gameObject.SetActive(true);
        StartCoroutine(PlayAttackAddTextAnimation());
    }

    private IEnumerator PlayAttackAddTextAnimation()
    {
        // Scales in over 0.2 s, holds 1.5 s, scales out over 0.2 s, then hides. If another pickup
        // starts meanwhile, the counters differ and this run leaves the text alone. A second
        // pickup at 1 s restarts the scale-in, and the first run skips its fade-out.
        attackAddTextAnimationCounter++;
        int tempCounter = attackAddTextAnimationCounter;

        attackAddTextUtScale.Reset();
        attackAddTextUtScale.from = Vector3.zero;
        attackAddTextUtScale.to = Vector3.one;
        attackAddTextUtScale.easeType = EaseType.easeOutBack;
        attackAddTextUtScale.duration = 0.2f;
        attackAddTextUtScale.Play(PlayDirection.Forward);
        yield return new WaitForSeconds(1.5f);

        if (tempCounter == attackAddTextAnimationCounter)
        {
            attackAddTextUtScale.Reset();
            attackAddTextUtScale.from = Vector3.one;
            attackAddTextUtScale.to = Vector3.zero;
            attackAddTextUtScale.easeType = EaseType.linear;
            attackAddTextUtScale.duration = 0.2f;
            attackAddTextUtScale.Play(PlayDirection.Forward);
            yield return new WaitForSeconds(0.2f);

            if (tempCounter == attackAddTextAnimationCounter)
            {
                attackAddText.text = string.Empty;
                attackAddTextContainer.gameObject.SetActive(false);
            }
        }
    }

    public void AddGachaPopItem(int itemId)
    {
        AddItemHaveNum(itemId);
    }

    public void AddVideoRewardItem(int itemId)
    {
        AddItemHaveNum(itemId);
    }

    public void AddDebugItem(int itemId)
    {
        AddItemHaveNum(itemId);
    }
    #endregion


    #region get_pop_item_id
    /// <summary>
    /// アイテムポップ出現用
    /// </summary>
    public int GetPopItemId()
    {
        // Weighted draw: take r in [0, sum) and return the first item whose running sum exceeds r.
        // Weights 5, 3, 2 with r = 6 give running sums 5 and then 8, so the second item is picked.
        List<ItemMaster> availableItemMasterList = new List<ItemMaster>();
        availableItemMasterList.AddRange(currentStageNormalPopItemMasterList);
        availableItemMasterList.AddRange(GetNowAvailableSpecialPopItemList());

        //アイテムDBから合計を取得
        int weightSum = 0;
        foreach (ItemMaster itemMaster in availableItemMasterList)
        {
            weightSum += itemMaster.pop_stage_weight;
        }

        //ドロップすべきアイテムが無い場合は何も出現させない！！
        if (weightSum == 0)
        {
            return 0;
        }

        int randomWight = UnityEngine.Random.Range(0, weightSum);
        weightSum = 0;
        foreach (ItemMaster itemMaster in availableItemMasterList)
        {
            weightSum += itemMaster.pop_stage_weight;
            if (weightSum > randomWight)
            {
                // If the picked item has no stock, 0 is returned without a re-roll. An item
                // without stock still takes its share of the weight, and that share yields 0.
                if (GetRemainExistNum(itemMaster.id) > 0)
                {
                    return itemMaster.id;
                }
                else
                {
                    return 0;
                }
            }
        }

        return 0;
    }

    private List<ItemMaster> GetNowAvailableSpecialPopItemList()
    {
        // Evaluated against live game state on each call, so the result follows coin and ball
        // counts, levels and the clock. Unknown condition types are logged and left out.
        List<ItemMaster> tempList = new List<ItemMaster>();
        foreach (ItemMaster itemMaster in currentStageSpecialPopItemMasterList)
        {
            switch (itemMaster.pop_condition_type)
            {
                case "stage_coin":
                    {
                        if (itemMaster.pop_condition_num <= popManager.GetAlreadyPopCoinNum())
                        {
                            tempList.Add(itemMaster);
                        }
                    }
                    break;
                case "stage_ball":
                    {
                        if (itemMaster.pop_condition_num <= popManager.GetAlreadyPopBallNum())
                        {
                            tempList.Add(itemMaster);
                        }
                    }
                    break;
                case "item_comp_per":
                    {
                        // The percentage is truncated, so 49.9 does not meet a threshold of 50.
                        if (itemMaster.pop_condition_num <= (int)GetItemCompPercent())
                        {
                            tempList.Add(itemMaster);
                        }
                    }
                    break;
                case "fever_max":
                    {
                        if (feverManager.isFeverGaugeMax())
                        {
                            tempList.Add(itemMaster);
                        }
                    }
                    break;
                case "attack_lv":
                    {
                        if (itemMaster.pop_condition_num <= statusManager.GetStatusLv("attack"))
                        {
                            tempList.Add(itemMaster);
                        }
                    }
                    break;
                case "money_lv":
                    {
                        if (itemMaster.pop_condition_num <= statusManager.GetStatusLv("moneyRate"))
                        {
                            tempList.Add(itemMaster);
                        }
                    }
                    break;
                case "fever_lv":
                    {
                        if (itemMaster.pop_condition_num <= statusManager.GetStatusLv("feverTime"))
                        {
                            tempList.Add(itemMaster);
                        }
                    }
                    break;
                case "max_damage":
                    {
                        if (HighScore.Get() >= itemMaster.pop_condition_num)
                        {
                            tempList.Add(itemMaster);
                        }
                    }
                    break;
                case "hour":
                    {
                        // Uses local time and matches for the whole hour. A value of 15 matches
                        // from 15:00 to 15:59.
                        if (DateTime.Now.Hour == itemMaster.pop_condition_num)
                        {
                            tempList.Add(itemMaster);
                        }
                    }
                    break;
                case "day_of_week":
                    {
                        // DayOfWeek runs from Sunday as 0 to Saturday as 6.
                        if ((int)DateTime.Now.DayOfWeek == itemMaster.pop_condition_num)
                        {
                            tempList.Add(itemMaster);
                        }
                    }
                    break;
                case "hp_zorome":
                    Debug.Log("IsZorome:" + NumStringConverter.NumConvertToDispString(hpManager.GetCurrentHp()));
                    if (NumStringConverter.IsZorome(hpManager.GetCurrentHp()))
                    {
                        Debug.Log("zorome!!");
                        tempList.Add(itemMaster);
                    }
                    break;
                case "money_num_sum":
                    if (NumStringConverter.IsNumSumEqual(GameMoney.Get(), (int)itemMaster.pop_condition_num))
                    {
                        tempList.Add(itemMaster);
                    }
                    break;
                case "saturday_night_fever":
                    // Admits the item only on Saturday, at local hour 21, while fever mode is
                    // active.
                    if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday)
                    {
                        int hour = DateTime.Now.Hour;
                        if (hour >= 21 && hour <= 21 && feverManager.isFeverMode())
                        {
                            tempList.Add(itemMaster);
                        }
                    }

                    break;
                case "lunch_time":
                    // Admits the item Monday (1) through Friday (5), from 12:45 through 12:59
                    // local time.
                    int dayOfWeek = (int)DateTime.Now.DayOfWeek;
                    if (dayOfWeek >= 1 && dayOfWeek <= 5)
                    {
                        int hour = DateTime.Now.Hour;
                        if (hour == 12)
                        {
                            int min = DateTime.Now.Minute;
                            if (min >= 45 && min <= 59)
                            {
                                tempList.Add(itemMaster);
                            }
                        }
                    }
                    break;
                default:
                    Debug.Log(itemMaster.pop_condition_type + " is non-defined condition type");
                    break;
            }
        }

        return tempList;
    }

	public int GetGachaPopItemId(int forceRarity = 0)
    {
		// A forceRarity of 0 accepts any rarity. Items without stock are removed before weighting,
		// so any pick has stock, and 0 comes back only when nothing qualifies.
		List<ItemMaster> gachaAvailableItemMasterList = new List<ItemMaster> ();
		foreach (ItemMaster itemMaster in itemMasterTable.All) {
			if (itemMaster.pop_gacha_weight > 0 && GetRemainExistNum (itemMaster.id) > 0) {
				if (forceRarity == 0 || forceRarity == itemMaster.rarity) {

					gachaAvailableItemMasterList.Add (itemMaster);
				}
			}
		}

		Debug.Log("ポップアイテム候補：" + gachaAvailableItemMasterList.Count);

        //アイテムDBから合計を取得
        int weightSum = 0;
		foreach (ItemMaster itemMaster in gachaAvailableItemMasterList) {
			weightSum += itemMaster.pop_gacha_weight;
        }

        //ドロップすべきアイテムが無い場合は何も出現させない！！
        if (weightSum == 0)
        {
            return 0;
        }

        int randomWight = UnityEngine.Random.Range(0, weightSum);
        weightSum = 0;
		foreach (ItemMaster itemMaster in gachaAvailableItemMasterList) {
			weightSum += itemMaster.pop_gacha_weight;
			if (weightSum > randomWight) {
                return itemMaster.id;
			}
        }
        return 0;
    }

	private int GetRemainExistNum(int itemId)
	{
		// Stock is 999 minus owned minus dropped, floored at 0. Owning 990 with 5 dropped leaves
		// 4.
		int remainNum = Mathf.Max(0, MAX_HAVE_NUM - GetItemHaveNum(itemId) - popManager.GetAlreadyPopItemNumFromItemId(itemId));
		return remainNum;
	}

    //ガチャに出現するもの最大数
    public int GetGachaRemainItemHaveNum()
    {
        // Sum of stock over every item with a positive gacha weight. ItemGachaManager compares it
        // to the draw count.
        int remainNum = 0;
        foreach (ItemMaster itemMaster in itemMasterTable.All)
        {
			if (itemMaster.pop_gacha_weight > 0) 
			{
				remainNum += GetRemainExistNum(itemMaster.id);
			}
        }

        return remainNum;
    }

	public bool IsRemainGachaItemForceRarity(int rarity)
	{
        // Applies the same eligibility test as GetGachaPopItemId(rarity), so true means a draw
        // forced to that rarity can find an item.
        foreach (ItemMaster itemMaster in itemMasterTable.All)
        {
			if (itemMaster.rarity == rarity && itemMaster.pop_gacha_weight > 0 && GetRemainExistNum(itemMaster.id) > 0)
			{
				return true;
			}
        }

		return false;
	}
    #endregion

    #region get_item_master
    private void UpdateItemAttackNum()
    {
        // Rebuilt from scratch over every item rather than incremented, then pushed to the panel's
        // total text.
        itemAttackNum = 0;
        foreach (ItemMaster itemMaster in itemMasterTable.All)
        {
			itemAttackNum += GetItemHaveNum (itemMaster.id) * itemMaster.attack_num;
        }

		itemPanelManager.UpdateAttackSumText ();
    }

    public decimal GetItemAttackNum()
    {
        return itemAttackNum;
    }

    public List<ItemMaster> GetItemMasterListFromRarity(int rarity)
    {
        List<ItemMaster> tempList = new List<ItemMaster>();
        foreach (ItemMaster itemMaster in itemMasterTable.All)
        {
            if (itemMaster.rarity == rarity)
            {
                tempList.Add(itemMaster);
            }
        }
        return tempList;
    }

    public ItemMaster GetItemMasterData(int itemId)
    {
        // An unknown id falls back to the table's first row.
        return itemMasterTable.Get(itemId);
    }

    public string GetItemImageName(int itemId)
    {
        return itemMasterTable.Get(itemId).image;
    }


    //ガチャ画面のヒントなのでポップするアイテム以外も入れる
    public List<ItemMaster> GetAllItemMasterData()
    {
        return itemMasterTable.All;
    }
    #endregion

    #region item_new_state
    public bool GetItemNewState(int itemId)
    {
        // Stored as 1 or 0, and a missing key reads as not new.
        return PlayerPrefs.GetInt(GetItemNewStateSaveKey(itemId), 0) == 1;
    }

    public void SetItemNewState(int itemId, bool flag)
    {
        int saveNumber = (flag ? 1 : 0);
        // Each change is saved immediately and refreshes the panel's new-item badges.
        PlayerPrefs.SetInt(GetItemNewStateSaveKey(itemId), saveNumber);
        PlayerPrefs.Save();

        itemPanelManager.UpdateNewImageStatus();
    }

    public bool IsExistNewItem()
    {
        foreach (ItemMaster itemMaster in itemMasterTable.All)
        {
            if (GetItemNewState(itemMaster.id))
            {
                return true;
            }
        }

        return false;
    }

    private string GetItemNewStateSaveKey(int itemId)
    {
        return itemNewStateSaveKey + "_" + itemId.ToString();
    }
    #endregion
}

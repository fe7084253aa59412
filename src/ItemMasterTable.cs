/*
 * Loads item rows from the "Master/ItemMaster" path through MasterTableBase and filters them. The
 * stage filters split drop candidates by pop_condition_type: an empty type makes a normal drop and
 * any other value a special drop, whose condition ItemManager checks against game state later.
 */
using UnityEngine;
using System.Collections.Generic;

[System.SerializableAttribute]
public class ItemMasterTable : MasterTableBase<ItemMaster>
{
    private static readonly string FilePath = "Master/ItemMaster";

    public void Load()
    {
        base.Load(FilePath);
    }

    public ItemMaster Get(int id)
    {
        // Linear search. An unmatched id returns the first row rather than null.
        foreach (ItemMaster data in this.All)
        {
            if (data.id == id)
            {
                return data;
            }
        }

        return this.All[0];
    }

    public List<ItemMaster> GetStageNormalAvailableDataList(int currentStage, int currentLoopCount)
    {
        List<ItemMaster> pops = new List<ItemMaster>();
        foreach (ItemMaster data in this.All)
        {
            // Requires a positive stage weight. With a loop count above 0 the stage range is
            // skipped, but pop_loop_min still applies, so a pop_loop_min of 2 keeps an item out on
            // loop 1 at any stage.
            if (data.pop_stage_weight > 0 && data.pop_condition_type == string.Empty)
            {
                //周回数が１以上だったらそもそも全アイテムポップ条件満たしているので余裕で出現できる
                if (currentLoopCount > 0 || (currentStage >= data.pop_stage_min && currentStage <= data.pop_stage_max))
                {
                    if (currentLoopCount >= data.pop_loop_min)
                    {
                        pops.Add(data);
                    }
                }
            }
        }

        return pops;
    }

    public List<ItemMaster> GetStageSpecialAvailableDataList(int currentStage, int currentLoopCount)
    {
        List<ItemMaster> pops = new List<ItemMaster>();
        foreach (ItemMaster data in this.All)
        {
            // Same filter as the normal list with the condition-type test inverted.
            if (data.pop_stage_weight > 0 && data.pop_condition_type != string.Empty)
            {
                //周回数が１以上だったらそもそも全アイテムポップ条件満たしているので余裕で出現できる
                if (currentLoopCount > 0 || (currentStage >= data.pop_stage_min && currentStage <= data.pop_stage_max))
                {
                    if (currentLoopCount >= data.pop_loop_min)
                    {
                        pops.Add(data);
                    }
                }
            }
        }

        return pops;
    }

    public List<ItemMaster> GetGachaAvailableDataList()
    {
		List<ItemMaster> pops = new List<ItemMaster>();
		foreach (ItemMaster data in this.All)
		{
			if (data.pop_gacha_weight > 0)
			{
					pops.Add(data);
			}
		}

        return pops;
    }

	public int GetMaxItemId()
	{
		// An empty table gives 0.
		int maxId = 0;
		foreach(ItemMaster itemMaster in All){
			if(itemMaster.id > maxId){
				maxId = itemMaster.id;
			}
		}
		return maxId;
	}
}

/// <summary>
/// Loads stage rows from the "Master/StageMaster" resource through the base table and looks them up
/// by stage number; StageMaster holds one row's per-stage settings as read-only properties. Get
/// returns the first matching row, or the first loaded row when no row matches.
/// </summary>
public class StageMasterTable : MasterTableBase<StageMaster> {

	private static readonly string FilePath = "Master/StageMaster";

	public void Load()
	{
		this.Load(FilePath);
	}

	public StageMaster Get(int stage)
	{
		// A linear scan, so when stage numbers repeat, the earliest row wins.
		foreach (var data in this.All)
		{
			if(data.stage == stage)
			{
				return data;
			}
		}

		return this.All[0];
	}
}

public class StageMaster : MasterBase {

	public int stage { get; private set; }
	public string chara_prefab { get; private set; }
	public string appear_sprite { get; private set; }
	public string hit_animation_prefab { get; private set; }
	public string damage_animation_prefab { get; private set; }
	public string dead_animation_prefab { get; private set; }
	public string reward_animation_prefab { get; private set; }
	public string name_sprite { get; private set; }
	public string name { get; private set; }
	public int disp_stage { get; private set; }
	public string disp_name_head_text { get; private set; }
	public string bg_prefab { get; private set; }
	public string bgm { get; private set; }
	public int is_disable_sp_dialog { get; private set; }
	public decimal hp { get; private set; }
	public decimal money { get; private set; }
	public decimal attack_relative_hp { get; private set; }
}

using UnityEngine;

/// <summary>
/// Gives the StageMaster row of the stage this scene was loaded for. The row is taken in Awake, so it
/// stays the cleared stage's row after the clear has already saved the next stage.
/// </summary>
public class LevelDesignManager : MonoBehaviour {

	public SpriteRenderer charaNameImage;

	private StageMaster stageMaster;

	void Awake () {
		StageMasterTable stageMasterTable = new StageMasterTable();
		stageMasterTable.Load();

		int stage = FindObjectOfType<LevelManager>().getCurrentLevelStage();
		// マスタのステージ番号は1始まり。真ボス(9999)はそのまま9999の行
		int masterStage = (stage == LevelManager.TRUE_BOSS_STAGE) ? stage : stage + 1;
		this.stageMaster = stageMasterTable.Get(masterStage);
	}

	void Start () {
		this.charaNameImage.sprite = this.GetCharaNameSprite();
	}

	public bool IsDisableSpDialog() {
		return this.stageMaster.is_disable_sp_dialog != 0;
	}

	public decimal GetStageHp() {
		return this.stageMaster.hp;
	}

	public GameObject GetDeadAnimationPrefab() {
		return this.LoadStagePrefab(this.stageMaster.dead_animation_prefab);
	}

	// 空ならnull：ご褒美演出なし
	public GameObject GetDeadRewardAnimationPrefab() {
		return this.LoadStagePrefab(this.stageMaster.reward_animation_prefab);
	}

	public decimal GetClearBonusMoney() {
		return this.stageMaster.money;
	}

	public Sprite GetCharaSprite() {
		return Resources.Load<Sprite>("Sprite/chara/" + this.stageMaster.appear_sprite);
	}

	public Sprite GetCharaNameSprite() {
		return Resources.Load<Sprite>("Sprite/charaName/" + this.stageMaster.name_sprite);
	}

	public string GetStageBgmName() {
		return this.stageMaster.bgm;
	}

	/// <summary>
	/// [p1] is the boss name, [p2] the stage number shown to the player.
	/// </summary>
	public string ReplaceStageShareText(string text) {
		text = text.Replace("[p1]", this.stageMaster.name);
		text = text.Replace("[p2]", this.stageMaster.disp_stage.ToString());
		return text;
	}

	public void HideCharaNameImage() {
		this.charaNameImage.gameObject.SetActive(false);
	}

	public void ShowCharaNameImage() {
		this.charaNameImage.gameObject.SetActive(true);
	}

	private GameObject LoadStagePrefab(string prefabName) {
		if (prefabName == string.Empty) {
			return null;
		}
		return Resources.Load<GameObject>("Prefab/stage/" + prefabName);
	}
}

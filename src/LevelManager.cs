using UnityEngine;

/// <summary>
/// Stage index (0-based), story index and loop count. Every getter reads PlayerPrefs, so the values
/// are right whatever the Awake order of the scene.
/// </summary>
public class LevelManager : MonoBehaviour {

	public const int TRUE_BOSS_STAGE = 9999;

	private const string STAGE_SAVE_KEY = "levelStage";
	private const string STORY_SAVE_KEY = "levelStory";
	private const string LOOP_COUNT_SAVE_KEY = "loopCount";

	// StageMasterの最終ステージ番号（真ボス9999は除く）。初回参照時に読む
	private int lastStageNum = -1;

	public int getCurrentLevelStage() {
		return PlayerPrefs.GetInt(STAGE_SAVE_KEY, 0);
	}

	public int getLoopCount() {
		return PlayerPrefs.GetInt(LOOP_COUNT_SAVE_KEY, 0);
	}

	/// <summary>
	/// Past the last stage of StageMaster, and after the true boss, the next loop starts at stage 0.
	/// </summary>
	public void incrementCurrentLevelStage() {
		int stage = this.getCurrentLevelStage();
		// Index n is master stage n + 1, so the last index is lastStageNum - 1.
		if (stage == TRUE_BOSS_STAGE || stage + 1 >= this.GetLastStageNum()) {
			this.SaveInt(LOOP_COUNT_SAVE_KEY, this.getLoopCount() + 1);
			this.SaveInt(STAGE_SAVE_KEY, 0);
		} else {
			this.SaveInt(STAGE_SAVE_KEY, stage + 1);
		}
	}

	public void incrementCurrentLevelStory() {
		this.SaveInt(STORY_SAVE_KEY, PlayerPrefs.GetInt(STORY_SAVE_KEY, 0) + 1);
	}

	//真ボスステージへ
	public void SetLevelToTrueBossEventState() {
		this.SaveInt(STAGE_SAVE_KEY, TRUE_BOSS_STAGE);
	}

	public void SetDebugLv(int lv) {
		this.SaveInt(STAGE_SAVE_KEY, lv);
	}

	public void SetDebugLoopCount(int loopCount) {
		this.SaveInt(LOOP_COUNT_SAVE_KEY, loopCount);
	}

	private int GetLastStageNum() {
		if (this.lastStageNum < 0) {
			StageMasterTable stageMasterTable = new StageMasterTable();
			stageMasterTable.Load();
			this.lastStageNum = 0;
			foreach (StageMaster data in stageMasterTable.All) {
				if (data.stage < TRUE_BOSS_STAGE && data.stage > this.lastStageNum) {
					this.lastStageNum = data.stage;
				}
			}
		}
		return this.lastStageNum;
	}

	private void SaveInt(string key, int value) {
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Save();
	}
}

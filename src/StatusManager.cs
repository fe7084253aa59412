/*
 * Saves each status level in PlayerPrefs under the prefix plus the id, with 1 as the default, and
 * derives the param and the price from the level through small switch tables. Every write is
 * clamped between 1 and the status's max level. GetStatusDataList builds one StatusData per id, in
 * the order attack, moneyRate, feverTime.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Levels of the shop statuses "attack", "moneyRate" and "feverTime", saved from lv 1.
/// Param and price come from the small table below.
/// </summary>
public class StatusManager : MonoBehaviour {

	private const string STATUS_LV_SAVE_KEY = "statusLv_";
	private static readonly string[] STATUS_ID_LIST = { "attack", "moneyRate", "feverTime" };

	public int GetStatusLv(string statusId) {
		return PlayerPrefs.GetInt(STATUS_LV_SAVE_KEY + statusId, 1);
	}

	public void SetStatusLv(string statusId, int lv) {
		// The clamp also covers negative adds and grants past the cap: attack at 998 plus 5 saves
		// 999.
		lv = Mathf.Clamp(lv, 1, this.GetMaxLv(statusId));
		PlayerPrefs.SetInt(STATUS_LV_SAVE_KEY + statusId, lv);
		PlayerPrefs.Save();
	}

	public void AddStatusLv(string statusId, int addLv) {
		this.SetStatusLv(statusId, this.GetStatusLv(statusId) + addLv);
	}

	public bool IsStatusMaxLv(string statusId) {
		return this.GetStatusLv(statusId) >= this.GetMaxLv(statusId);
	}

	public decimal GetLvParam(string statusId) {
		return this.GetParam(statusId, this.GetStatusLv(statusId));
	}

	// upLvNum上げた時のパラメータ(最大レベルで止まる)
	public decimal GetLvParamForSpecifiedUpLv(string statusId, int upLvNum) {
		int lv = Mathf.Min(this.GetStatusLv(statusId) + upLvNum, this.GetMaxLv(statusId));
		return this.GetParam(statusId, lv);
	}

	public StatusData GetStatusData(string statusId) {
		int lv = this.GetStatusLv(statusId);
		int maxLv = this.GetMaxLv(statusId);
		StatusData statusData = new StatusData();
		statusData.id = statusId;
		statusData.currentLv = lv;
		statusData.isNextLvAbailable = lv < maxLv;
		statusData.lvParam = this.GetParam(statusId, lv);
		// At max level the next-level param repeats the current one, and isNextLvAbailable is
		// false.
		statusData.lvParamForNextLv = this.GetParam(statusId, Mathf.Min(lv + 1, maxLv));
		statusData.lvParamUnitName = this.GetUnitName(statusId);
		// This is the price of going from lv to lv + 1: attack at lv 3 costs 10 * 3 * 3 = 90.
		statusData.requireMoneyForNextLv = this.GetPrice(statusId, lv);
		return statusData;
	}

	public List<StatusData> GetStatusDataList() {
		List<StatusData> statusDataList = new List<StatusData>();
		foreach (string statusId in STATUS_ID_LIST) {
			statusDataList.Add(this.GetStatusData(statusId));
		}
		return statusDataList;
	}

	/* *****************************************************************
	 * ステータスごとのテーブル
	 * *****************************************************************/
	private int GetMaxLv(string statusId) {
		switch (statusId) {
			case "attack": return 999;
			case "moneyRate": return 150;
			case "feverTime": return 99;
		}
		// An unknown id gets max level 1, so its level stays at 1.
		return 1;
	}

	private string GetUnitName(string statusId) {
		switch (statusId) {
			case "moneyRate": return "倍";
			case "feverTime": return "秒";
		}
		return "";
	}

	// 攻撃力 = lv、お金倍率 = lv倍、フィーバー時間 = 10 + lv秒
	private decimal GetParam(string statusId, int lv) {
		if (statusId == "feverTime") {
			// feverTime at lv 5 gives 15; attack and moneyRate return the level itself.
			return 10 + lv;
		}
		return lv;
	}

	// lvから次のレベルへ上げる値段: base * lv * lv
	private decimal GetPrice(string statusId, int lv) {
		decimal basePrice = 10;
		switch (statusId) {
			case "moneyRate": basePrice = 30; break;
			case "feverTime": basePrice = 50; break;
		}
		// moneyRate at lv 10 costs 30 * 10 * 10 = 3000, so prices grow with the square of the
		// level.
		return basePrice * lv * lv;
	}
}

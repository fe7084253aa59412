using UnityEngine;
using UnityEngine.UI;
using System;
using System.Globalization;

/// <summary>
/// The fever gauge charges over Define.FEVER_CHARGE_SEC seconds of clock time from a saved start time,
/// so it also fills while the game is closed (or at once by SetFeverGaugeMax). When it is full and the
/// stage is free for play the fever runs for GetLvParam("feverTime") seconds; the charge starts again from 0.
/// </summary>
public class FeverManager : MonoBehaviour {

	public Image feverGauge;

	private const string FEVER_CHARGE_START_TIME_SAVE_KEY = "feverChargeStartTime";

	private float chargeSec = 0f;
	private DateTime chargeStartTime;
	private bool feverMode = false;
	private float feverTime = 0f;
	private float feverRemainSec = 0f;

	private StageManager stageManager;
	private StatusManager statusManager;
	private SpecialDialogManager specialDialogManager;

	void Awake () {
		this.stageManager = FindObjectOfType<StageManager>();
		this.statusManager = FindObjectOfType<StatusManager>();
		this.specialDialogManager = FindObjectOfType<SpecialDialogManager>();

		long startTicks;
		if (long.TryParse(PlayerPrefs.GetString(FEVER_CHARGE_START_TIME_SAVE_KEY, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out startTicks)) {
			this.chargeStartTime = new DateTime(startTicks, DateTimeKind.Utc);
		} else {
			this.SetChargeSec(0f);
		}
	}

	void Update () {
		if (this.feverMode) {
			this.feverRemainSec -= Time.deltaTime;
			if (this.feverRemainSec <= 0f) {
				this.EndFever();
			}
		} else {
			this.chargeSec = Mathf.Clamp((float)(DateTime.UtcNow - this.chargeStartTime).TotalSeconds, 0f, Define.FEVER_CHARGE_SEC);
			// 溜まっても、ステージが操作できる状態（パネル・ダイアログなし）になるまで待つ
			if (this.isFeverGaugeMax() && this.stageManager.IsCanTapStageObj()) {
				this.StartFever();
			}
		}

		this.UpdateFeverGauge();
	}

	// フィーバー中はチャージしない：開始時刻を今のチャージ量に合わせ直す
	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			this.SetChargeSec(this.chargeSec);
		}
	}

	private void StartFever() {
		this.feverMode = true;
		this.feverTime = (float)this.statusManager.GetLvParam("feverTime");
		this.feverRemainSec = this.feverTime;
		// The charge is used up at the start, so a full gauge got during the fever (a purchase,
		// a reward) starts the next fever when this one ends.
		this.SetChargeSec(0f);
		AudioManager.Instance.PlayBgmCrossFade("fever");
	}

	private void EndFever() {
		this.feverMode = false;
		this.SetChargeSec(this.chargeSec);
		AudioManager.Instance.PlayBgmCrossFade(this.stageManager.GetMainBgmName());
		this.specialDialogManager.CheckFeverEndTiming();
	}

	// ステージクリア時：BGMはクリア側で止めるので何もしない
	public void ForceFeverEnd() {
		this.feverMode = false;
		this.feverRemainSec = 0f;
		this.SetChargeSec(this.chargeSec);
		this.UpdateFeverGauge();
	}

	public bool isFeverMode() {
		return this.feverMode;
	}

	// 溜まっていて、まだフィーバーが始まっていない
	public bool isFeverGaugeMax() {
		return !this.feverMode && this.chargeSec >= Define.FEVER_CHARGE_SEC;
	}

	public void SetFeverGaugeMax() {
		this.SetFeverGaugeMaxWithoutDialog();
		Dialog.ShowTitleDialog(StringManager.Instance.Get("SYSTEM_DIALOG_FEVER_MAX"));
	}

	public void SetFeverGaugeMaxWithoutDialog() {
		this.SetChargeSec(Define.FEVER_CHARGE_SEC);
		this.UpdateFeverGauge();
	}

	/// <summary>
	/// Seconds until the gauge is full; 0 when it is full or the fever is on.
	/// </summary>
	public double GetFeverNoticeSec() {
		if (this.feverMode || this.isFeverGaugeMax()) {
			return 0;
		}
		return Define.FEVER_CHARGE_SEC - this.chargeSec;
	}

	// チャージ量から開始時刻を決めて保存する
	private void SetChargeSec(float sec) {
		this.chargeSec = sec;
		this.chargeStartTime = DateTime.UtcNow.AddSeconds(-sec);
		PlayerPrefs.SetString(FEVER_CHARGE_START_TIME_SAVE_KEY, this.chargeStartTime.Ticks.ToString(CultureInfo.InvariantCulture));
		PlayerPrefs.Save();
	}

	// フィーバー中は残り時間、それ以外はチャージ量
	private void UpdateFeverGauge() {
		if (this.feverMode) {
			this.feverGauge.fillAmount = (this.feverTime > 0f) ? this.feverRemainSec / this.feverTime : 0f;
		} else {
			this.feverGauge.fillAmount = this.chargeSec / Define.FEVER_CHARGE_SEC;
		}
	}
}

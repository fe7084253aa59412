using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

/// <summary>
/// The fever gauge charges over Define.FEVER_CHARGE_SEC seconds of play (or at once by
/// SetFeverGaugeMax). When it is full in NORMAL play the fever runs for GetLvParam("feverTime")
/// seconds; the charge starts again from 0.
/// </summary>
public class FeverManager : MonoBehaviour {

	public Image feverGauge;

	private const string FEVER_CHARGE_SEC_SAVE_KEY = "feverChargeSec";

	private float chargeSec = 0f;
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

		if (!float.TryParse(PlayerPrefs.GetString(FEVER_CHARGE_SEC_SAVE_KEY, "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out this.chargeSec)) {
			this.chargeSec = 0f;
		}
	}

	void Update () {
		if (this.feverMode) {
			this.feverRemainSec -= Time.deltaTime;
			if (this.feverRemainSec <= 0f) {
				this.EndFever();
			}
		} else {
			// フィーバー中はチャージしない
			this.chargeSec = Mathf.Min(this.chargeSec + Time.deltaTime, Define.FEVER_CHARGE_SEC);
			if (this.isFeverGaugeMax() && this.stageManager.state == StageManager.STATE.NORMAL) {
				this.StartFever();
			}
		}

		PlayerPrefs.SetString(FEVER_CHARGE_SEC_SAVE_KEY, this.chargeSec.ToString("R", CultureInfo.InvariantCulture));
		this.UpdateFeverGauge();
	}

	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			PlayerPrefs.SetString(FEVER_CHARGE_SEC_SAVE_KEY, this.chargeSec.ToString("R", CultureInfo.InvariantCulture));
			PlayerPrefs.Save();
		}
	}

	private void StartFever() {
		this.feverMode = true;
		this.feverTime = (float)this.statusManager.GetLvParam("feverTime");
		this.feverRemainSec = this.feverTime;
		// The charge is used up at the start, so a full gauge got during the fever (a purchase,
		// a reward) starts the next fever when this one ends.
		this.chargeSec = 0f;
		AudioManager.Instance.PlayBgmCrossFade("fever");
	}

	private void EndFever() {
		this.feverMode = false;
		AudioManager.Instance.PlayBgmCrossFade(this.stageManager.GetMainBgmName());
		this.specialDialogManager.CheckFeverEndTiming();
	}

	// ステージクリア時：BGMはクリア側で止めるので何もしない
	public void ForceFeverEnd() {
		this.feverMode = false;
		this.feverRemainSec = 0f;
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
		this.chargeSec = Define.FEVER_CHARGE_SEC;
		PlayerPrefs.SetString(FEVER_CHARGE_SEC_SAVE_KEY, this.chargeSec.ToString("R", CultureInfo.InvariantCulture));
		PlayerPrefs.Save();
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

	// フィーバー中は残り時間、それ以外はチャージ量
	private void UpdateFeverGauge() {
		if (this.feverMode) {
			this.feverGauge.fillAmount = (this.feverTime > 0f) ? this.feverRemainSec / this.feverTime : 0f;
		} else {
			this.feverGauge.fillAmount = this.chargeSec / Define.FEVER_CHARGE_SEC;
		}
	}
}

using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Globalization;

/// <summary>
/// The boss HP of the current stage: saved in PlayerPrefs as a string (decimal) beside the stage it was
/// saved on, shown on a gauge and a text. Reaching 0 in play moves the stage to HP_ZERO.
/// </summary>
public class HpManager : MonoBehaviour {

	public Image hpGauge;
	public Text hpText;

	private const string CURRENT_HP_SAVE_KEY = "currentHp";
	private const string CURRENT_HP_STAGE_SAVE_KEY = "currentHpStage";
	private const float GAUGE_ANIMATION_TIME = 1f;

	private decimal maxHp;
	private decimal currentHp;

	private StageManager stageManager;
	private LevelDesignManager levelDesignManager;
	private LevelManager levelManager;

	void Awake () {
		this.stageManager = FindObjectOfType<StageManager>();
		this.levelDesignManager = FindObjectOfType<LevelDesignManager>();
		this.levelManager = FindObjectOfType<LevelManager>();
	}

	/// <summary>
	/// isSetHpMax: a fresh entry refills; a reload keeps the HP saved on this stage (full when none is saved).
	/// </summary>
	public void InitHpData(bool isSetHpMax) {
		this.maxHp = this.levelDesignManager.GetStageHp();
		this.currentHp = this.maxHp;
		if (!isSetHpMax && PlayerPrefs.HasKey(CURRENT_HP_SAVE_KEY)
			&& PlayerPrefs.GetInt(CURRENT_HP_STAGE_SAVE_KEY, -1) == this.levelManager.getCurrentLevelStage()) {
			decimal savedHp;
			if (decimal.TryParse(PlayerPrefs.GetString(CURRENT_HP_SAVE_KEY, "0"), NumberStyles.Number, CultureInfo.InvariantCulture, out savedHp)
				&& savedHp < this.maxHp) {
				this.currentHp = savedHp;
			}
		}
		this.SaveCurrentHp();
		this.UpdateHpView();
	}

	public decimal GetCurrentHp() {
		return this.currentHp;
	}

	/// <summary>
	/// Only NORMAL play deals damage, so HP_ZERO is set once.
	/// </summary>
	public void minusCurrentHp(decimal damage) {
		if (this.stageManager.state != StageManager.STATE.NORMAL) return;

		// 0のまま保存された状態から再開した場合（撃破演出中の終了）もクリア処理へ進める
		if (this.currentHp <= 0) {
			this.stageManager.state = StageManager.STATE.HP_ZERO;
			return;
		}

		this.currentHp -= damage;
		if (this.currentHp < 0) {
			this.currentHp = 0;
		}
		this.SaveCurrentHp();
		this.UpdateHpView();

		HighScore.Save(damage);

		if (this.currentHp == 0) {
			this.stageManager.state = StageManager.STATE.HP_ZERO;
		}
	}

	public void DebugSetHpMax() {
		this.maxHp = this.levelDesignManager.GetStageHp();
		this.currentHp = this.maxHp;
		this.SaveCurrentHp();
		this.UpdateHpView();
	}

	public void DebugKill() {
		this.minusCurrentHp(this.currentHp);
	}

	public void SetHpGaugeMin() {
		this.StopAllCoroutines();
		this.hpGauge.fillAmount = 0f;
	}

	// ゲージを0から現在のHP割合まで約1秒で伸ばす
	public void PlayHpGaugeMinMaxAnimaiton() {
		this.StopAllCoroutines();
		this.StartCoroutine(this.HpGaugeMinMaxAnimation());
	}

	private IEnumerator HpGaugeMinMaxAnimation() {
		float timer = 0f;
		while (timer < GAUGE_ANIMATION_TIME) {
			this.hpGauge.fillAmount = this.GetHpRate() * (timer / GAUGE_ANIMATION_TIME);
			yield return null;
			timer += Time.deltaTime;
		}
		this.hpGauge.fillAmount = this.GetHpRate();
	}

	// Before InitHpData (the stage intro) the HP is about to be refilled, so the share is full.
	private float GetHpRate() {
		if (this.maxHp <= 0) {
			return 1f;
		}
		return (float)(this.currentHp / this.maxHp);
	}

	private void UpdateHpView() {
		this.hpGauge.fillAmount = this.GetHpRate();
		this.hpText.text = NumStringConverter.NumConvertToDispString(this.currentHp);
	}

	private void SaveCurrentHp() {
		PlayerPrefs.SetString(CURRENT_HP_SAVE_KEY, this.currentHp.ToString(CultureInfo.InvariantCulture));
		PlayerPrefs.SetInt(CURRENT_HP_STAGE_SAVE_KEY, this.levelManager.getCurrentLevelStage());
		PlayerPrefs.Save();
	}
}

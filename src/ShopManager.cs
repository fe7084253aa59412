/*
 * Runs the shop panel: opening and closing it with a position tween, switching the BGM, buying
 * status level-ups and offering a rewarded video with a roulette reward. After any change, every
 * row in itemContainerList and the in-app purchase rows are refreshed together through
 * UpdateItemsTextAndButton. A separate badge, canPurchaseImage, is shown when some status is
 * affordable with the cached lastMoney, which Update refreshes by polling GameMoney. isShopShowing
 * tracks whether the panel is open, and the delayed deactivation in hideShop reads it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ShopManager : MonoBehaviour {

	public Image shopPanel;
	public GameObject canPurchaseImage;
	public List<GameObject> itemContainerList;

	public bool isShopShowing;
	private bool isAdShowed = false;

	private float timer = 0f;
	/// <summary>
	/// Balance seen at the last poll; the badge check compares against this value, not a fresh
	/// read.
	/// </summary>
	private decimal lastMoney;

	private StatusManager statusManager;
	private FeverManager feverManager;
	private LevelManager levelManager;
	private StageManager stageManager;

	public GameObject videoAdButtonObj;
	public Text videoAdButtonText;
	public GameObject videoRewardCanvasPrefab;

	private const string VIDEO_SHOW_COUNT_SAVE_KEY = "VIDEO_SHOW_COUNT_SAVE_KEY";

	void Awake () {
		statusManager = GameObject.FindObjectOfType<StatusManager>();
		feverManager = GameObject.FindObjectOfType<FeverManager>();
		levelManager = GameObject.FindObjectOfType<LevelManager>();
		stageManager = GameObject.FindObjectOfType<StageManager>();
	}

	// Use this for initialization
	void Start () {
		// Seeded before the badge check, which reads lastMoney.
		lastMoney = GameMoney.Get();
		UpdateCanPurchaseImageStatus();
		UpdateItemsTextAndButton();
		shopPanel.gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
		// Polls every half second and recomputes the badge only when the balance has changed.
		timer += Time.deltaTime;
		if (timer > 0.5f) {
			timer = 0f;
			decimal tempMoney = GameMoney.Get();
			if (lastMoney != tempMoney) {
				lastMoney = tempMoney;
				UpdateCanPurchaseImageStatus();
			}
		}
	}

	/** ************************************************************************
	 * クリック時のアクションを書く
	 * ************************************************************************/
	public void OnPurchaseButtonClick(GameObject shopItemContainer) {
		StatusData statusData = shopItemContainer.GetComponent<ShopItemContainer>().GetStatusData();
		// Checked again here because the button state was set at the last refresh and the balance
		// may have changed since.
		if (GameMoney.Get() >= statusData.requireMoneyForNextLv ) {
			AudioManager.Instance.PlaySe("money", 0.8f);
			// The level is raised before the money is spent, and all rows are refreshed afterwards
			// so every button reflects the new balance.
			statusManager.AddStatusLv(statusData.id, 1);
			GameMoney.Use(statusData.requireMoneyForNextLv);
			shopItemContainer.GetComponent<ShopItemContainer>().PlayLvUpEffect();
			UpdateItemsTextAndButton();
			if (GoogleAnalytics.instance) {
				// statusData was read before AddStatusLv, so one is added to its level for the
				// reported path.
				GoogleAnalytics.instance.SendScreenTitle("/Status/" + statusData.id + "/" + (statusData.currentLv + 1).ToString());
			}
		} else {
			AudioManager.Instance.PlaySe("incorrect1");
		}
	}

	public void showShop() {
		// Activated before the tween toggles so the panel is visible while it slides in; its texts
		// are refreshed on each open.
		shopPanel.gameObject.SetActive(true);
		AudioManager.Instance.PlaySe("menu2");
		UpdateItemsTextAndButton();

		shopPanel.GetComponent<uTools.uTweenPosition>().Toggle();
		string mainBgmName = stageManager.GetMainBgmName();
		// The shop BGM replaces the music only outside fever and only when the stage's main BGM is
		// "main"; hideShop uses the same test to switch back.
		if (feverManager.isFeverMode() == false
		&& mainBgmName == "main") {
			StartCoroutine(DelayChangeBgm("shop"));
		}

		isShopShowing = true;
	}

	public void hideShop() {
		AudioManager.Instance.PlaySe("menu1");
		shopPanel.GetComponent<uTools.uTweenPosition>().Toggle();
		string mainBgmName = stageManager.GetMainBgmName();
		if (feverManager.isFeverMode() == false
		&& mainBgmName == "main") {
			StartCoroutine(DelayChangeBgm (mainBgmName));
		}

		isShopShowing = false;

		if (feverManager.isFeverMode()==false) {
			// An interstitial is requested on close only outside fever, after a 0.4 s wait.
			StartCoroutine(ShowAd());
		}
		
		// Deactivation waits half a second so the close tween can play; reopening within that
		// window sets isShopShowing again and keeps the panel active.
		StartCoroutine(Delay(0.5f, ()=>{
			// ここまでにshopPanelが開いていたらdeactiveを呼ばない
			if (!isShopShowing) shopPanel.gameObject.SetActive(false);
		} ));
	}

	// 強制的に閉じる(floid返却ボタン用)
	// 呼出し元：DamageManager.OnUpdate()
	public void forceHideShop() {
		// Only slides the panel out: unlike hideShop it plays no sound, leaves the BGM alone,
		// shows no ad and does not deactivate the panel.
		if (!isShopShowing) {
			return;
		}
		shopPanel.GetComponent<uTools.uTweenPosition>().Toggle();

		isShopShowing = false;
	}

	private IEnumerator ShowAd() {
		yield return new WaitForSeconds(0.4f);
		GameObject.FindObjectOfType<AdManager>().ShowInterstitial();
	}

	private IEnumerator DelayChangeBgm(string fileName) {
		AudioManager.Instance.StopBgm();
		yield return new WaitForSeconds(0.3f);
		// Fever is checked again after the 0.3 s pause, so fever music wins if fever began in
		// between.
		AudioManager.Instance.PlayBgm(feverManager.isFeverMode() ? "fever" : fileName);
	}

	/**************************************************************************
	 * TextやButtonの表示制御をする
	 **************************************************************************/
	public void UpdateCanPurchaseImageStatus() {
		bool canPurchaseStatus = false;
		List<StatusData> statusDataList = statusManager.GetStatusDataList();
		for (int i = 0; i < statusDataList.Count; i++ ) {
			// Uses lastMoney, so the badge follows the real balance only once Update sees a
			// change; maxed statuses never count.
			if (statusDataList[i].isNextLvAbailable && lastMoney >= statusDataList[i].requireMoneyForNextLv) {
				canPurchaseStatus = true;
				break;
			}
		}
		canPurchaseImage.SetActive(canPurchaseStatus);
	}

	public void UpdateItemsTextAndButton() {
		foreach(GameObject itemContainer in itemContainerList) {
			itemContainer.GetComponent<ShopItemContainer>().UpdateStatusData();
			itemContainer.GetComponent<ShopItemContainer>().UpdateIsCanBuyStatus();
		}

		// Also refreshes the in-app purchase rows and the video button, making this the one
		// refresh call used after purchases, rewards and ads.
		GameObject.FindObjectOfType<InAppPurchaseManager>().UpdateShopPurchaseItemContainerStatus();

		UpdateVideoAdButtonStatus();
	}

	private IEnumerator Delay (float time, System.Action callback) {
		yield return new WaitForSeconds(time);
		callback.Invoke();
	}

	/* *****************************************************************
	 * 動画広告
	 * *****************************************************************/
	 private void UpdateVideoAdButtonStatus() {
		// The button is shown only while an ad is ready; its label is recomputed on every refresh.
		videoAdButtonObj.SetActive(UnityAds.IsReady());

		// 最小値と最大値作る
		decimal min = 0;
		decimal max = 0;
		foreach (VideoRewardMaster master in VideoRewardMasterManager.Instance.GetAll()) {
			// Zero marks min and max as unset, so the first coin value sets both. For example,
			// coins 100, 500 and 300 give 100 and 500, and with a moneyRate of 2 the label shows
			// 200 and 1000.
			if (min == 0 || master.coin < min) min = master.coin;
			if (max == 0 || master.coin > max) max = master.coin;
		}

		min *= GameObject.FindObjectOfType<StatusManager>().GetLvParam("moneyRate");
		max *= GameObject.FindObjectOfType<StatusManager>().GetLvParam("moneyRate");

		string text = StringManager.Instance.Get("UI_BUTTON_SHOP_VIDEO",
			NumStringConverter.NumConvertToDispString(min), NumStringConverter.NumConvertToDispString(max));
		videoAdButtonText.text = text;
	 }

	 /* *****************************************************************
	 * OnVideo広告クリック時
	 * *****************************************************************/
	 public void OnVideoAdButtonClick() {
		UnityAds.Show((result)=>{
			if (result) {
				// The saved count is raised before the draw, so the first completed video draws
				// with count 1.
				IncrementVideoShowCount();

				VideoRewardMaster rewardMaster =
					VideoRewardMasterManager.Instance.GetRandomResult(GetVideoShowCount());

				// 抽選開始処理。リワード付与処理はアニメ終了時に指定しているのでここではしない。
				Sprite itemSprite = null;
				string itemName = string.Empty;
				ItemMaster itemMaster = null;
				int popItemId = GameObject.FindObjectOfType<ItemManager>().GetPopItemId();
				// A pop item id of zero means there is no item, and the fever text is shown
				// instead; an artifact freebie is granted now rather than when the animation ends.
				if (popItemId != 0) {
					itemMaster = GameObject.FindObjectOfType<ItemManager>().GetItemMasterData(popItemId);
					itemName = itemMaster.name;
					itemSprite = Resources.Load<Sprite>("Sprite/item/" + itemMaster.image);
					// アーティファクトだったら、同時に付与しとく
					if (rewardMaster.freebie == "artifact") {
						GameObject.FindObjectOfType<ItemManager>().AddVideoRewardItem(popItemId);
					}
				} else {
					// 重複してたら\nフィーバー回数をmaxにするに変更
					itemName = StringManager.Instance.Get("UI_ROULETTE_REWARD_FEVER");
				}

				var vrCanvas =
					GameObject.Instantiate(videoRewardCanvasPrefab).GetComponent<VideoRewardCanvas>();
				vrCanvas.SetData(VideoRewardMasterManager.Instance.GetAll(), itemSprite, itemName);
				// Money is credited only when the roulette animation finishes: moneyRate times the
				// drawn coin, e.g. 2 × 500 = 1000.
				vrCanvas.StartAnimation(rewardMaster.id, ()=>{
					// 報酬付与
					decimal money = GameObject.FindObjectOfType<StatusManager>().GetLvParam("moneyRate")
						* rewardMaster.coin;
					GameMoney.Add(money);

					string message = StringManager.Instance.Get("DIALOG_ROULETTE_GET",
						NumStringConverter.NumConvertToDispString(money));

					// もしアイテムを拾っていたら追加表示
					if (rewardMaster.freebie != string.Empty) {
						// With no item, the freebie is a full fever gauge, set without its own
						// dialog.
						if (itemMaster != null) {
							message = message + "\n" + StringManager.Instance.Get("UI_ROULETTE_REWARD_ITEM", itemMaster.name);
						} else {
							message = message + "\n" + StringManager.Instance.Get("SYSTEM_DIALOG_FEVER_MAX");
							GameObject.FindObjectOfType<FeverManager>().SetFeverGaugeMaxWithoutDialog();
						}
					}

					Dialog.ShowTitleDialog(message);
					UpdateItemsTextAndButton();
				});

				if (GoogleAnalytics.instance) {
					string analyticsText = "/videoAd/Shop/" + "count/" + GetVideoShowCount().ToString();
					analyticsText = analyticsText + "/stage/" + GameObject.FindObjectOfType<LevelManager>().getCurrentLevelStage().ToString();
					analyticsText = analyticsText + "/loop/" + GameObject.FindObjectOfType<LevelManager>().getLoopCount().ToString();
					GoogleAnalytics.instance.SendScreenTitle(analyticsText);
				}
			} else {
				// 動画押したらボタン押せなくする
				UpdateItemsTextAndButton();
			}
		});
	 }

	 private int GetVideoShowCount ( ) {
		// Kept in PlayerPrefs, so the count lasts between sessions and starts at zero.
		return PlayerPrefs.GetInt( VIDEO_SHOW_COUNT_SAVE_KEY, 0 );
	 }
	 private void IncrementVideoShowCount() {
		int newValue = GetVideoShowCount() +1;
		PlayerPrefs.SetInt( VIDEO_SHOW_COUNT_SAVE_KEY, newValue);
		PlayerPrefs.Save();
	 }
}

/*
 * Runs one stage scene as a state machine. Start uses a saved PlayerPrefs flag to decide whether
 * to play the character intro and refill HP or to resume directly, and StageCommonInit then sets
 * NORMAL. When the state becomes HP_ZERO, Update starts the clear coroutine, which closes open
 * panels, plays the death and reward animations, pays the clear bonus, saves progress and shows
 * share, next and video buttons. The next button, or a stage without a reward animation, sets
 * PLAY_STORY, which Update turns into loading scene_manager. OnApplicationPause schedules local
 * notifications on pause and clears them on resume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NendUnityPlugin.AD;
using uTools;
using UnityEngine.Events;

public class StageManager : UnityEngine.MonoBehaviour {
  
    public Text deadRewardText;
    public GameObject charaPopEffectPrefab;
    public GameObject displayNamePopEffectPrefab;
    public GameObject moneyUiCanvas;
    public GameObject moneyText;

    public GameObject stageClearButtonBox;
    public GameObject stageClearLineButton;
    public GameObject stageClearTwitterButton;
    public GameObject stageClearNextButton;
    public GameObject stageClearVideoButton;

    public GameObject tapCoverCanvas;
    public GameObject loopTextContainer;
    public Text loopText;

    /// <summary>
    /// Cached in Awake; Unity runs every Awake in the scene before any Start, so Start and the
    /// coroutines can use these references.
    /// </summary>
    private HpManager hpManager;
    private FeverManager feverManager;
    private PopManager popManager;
    private SpecialDialogManager specialDialogManager;
    private LevelManager levelManager;
    private LevelDesignManager levelDesignManager;
    private DamageManager damageManager;
    private ShopManager shopManager;
    private ItemPanelManager itemPanelManager;
    private ConfigPanelManager configPanelManager;

	/// <summary>
	/// The same PlayerPrefs key the debug panel clears. A value of 1 means this stage was already
	/// initialized.
	/// </summary>
	private string stageInitFlagSaveKey = "stageInitFlag";

	public enum STATE { 
		NONE,
		START_EFFECT_WAITING,
		NORMAL,
		FEVER_START_WAITING,
		HP_ZERO, 
		HP_ZERO_WAITING, 
		PLAY_STORY, 
		LOOP_EFFECT_WAITING
	};

	/// <summary>
	/// Update dispatches on this value, and IsCanTapStageObj allows taps only in NORMAL.
	/// </summary>
	public STATE state { get; set; } 

	private void Awake()
	{ 
		this.hpManager = FindObjectOfType<HpManager>();
		this.feverManager = FindObjectOfType<FeverManager>();
		this.popManager = FindObjectOfType<PopManager>();
		this.specialDialogManager = FindObjectOfType<SpecialDialogManager>();
		this.levelManager = FindObjectOfType<LevelManager>();
        this.levelDesignManager = FindObjectOfType<LevelDesignManager>();
		this.damageManager = FindObjectOfType<DamageManager>();
		this.shopManager = FindObjectOfType<ShopManager>();
		this.itemPanelManager = FindObjectOfType<ItemPanelManager>();
		this.configPanelManager = FindObjectOfType<ConfigPanelManager>();
	}

	void Start () {

		this.tapCoverCanvas.SetActive(false);
		this.loopTextContainer.SetActive(false);

		// Stays false on the resume branch, so InitHpData is told not to refill HP there.
		bool isSetHpMax = false;

		//ステージ初期化フラグの確認
		if (!GetStageInitFlag())
		{
			//初期化フラグが無い場合初期化
			isSetHpMax = true;
			// The flag is saved before the intro runs, so a restart during the intro resumes
			// without replaying it, and without refilling HP when it was saved on this stage.
			SetStageInitFlag(true);
			//ステージ番号が０番以上の場合はエフェクト開始
			if (this.levelManager.getCurrentLevelStage() >= 0)
			{
				// Common init and the stage-start dialog check are deferred until the intro
				// finishes. Meanwhile the state is START_EFFECT_WAITING, so stage taps are
				// refused.
				StartCoroutine(PlayStageStartEffect(() => {
					StageCommonInit(isSetHpMax);

					this.specialDialogManager.CheckStageStartTiming();
				}));
			}
			else
			{
				// A negative stage index skips the intro but runs the same init and dialog check.
				StageCommonInit(isSetHpMax);

				this.specialDialogManager.CheckStageStartTiming();
			}
		}
		else
		{
			//初期化フラグがある場合、エフェクトを飛ばして、通常処理を実行
			StageCommonInit(isSetHpMax);

			//ようこそ（お知らせ）チェック
			this.specialDialogManager.CheckServerNotice();
		}
	}

	private void StageCommonInit(bool isSetHpMax)
	{
		this.hpManager.InitHpData(isSetHpMax);
		AudioManager.Instance.PlayBgm(GetMainBgmName ());

		int loopCount = levelManager.getLoopCount();
		// Loop count 0 leaves the text hidden. The text shows the count plus one, so a loop count
		// of 1 displays 2.
		if (loopCount > 0)
		{ 
			//周回数になったら、周回表示
			this.loopText.text = StringManager.Instance.Get("SYSTEM_UI_LOOP_TEXT", (loopCount + 1).ToString());
			this.loopTextContainer.SetActive(true);
		}

		//プレイ状態に移行する
		this.state = STATE.NORMAL;
	}

	void Update()
	{
		switch (this.state)
		{
		case STATE.NORMAL:
			
			break;

		case STATE.HP_ZERO:
			
			// The state changes in the same frame, so the coroutine is started only once.
			StartCoroutine(PlayStageClearEffect());
			this.state = STATE.HP_ZERO_WAITING;
			break;

		case STATE.HP_ZERO_WAITING:

			//エフェクト終了イベント検知中
			break;

		// The state stays PLAY_STORY while the banner is hidden, the BGM stopped and scene_manager
		// loaded.
		case STATE.PLAY_STORY:

			//各種設定
			FindObjectOfType<AdManager>().HideBanner();

			AudioManager.Instance.StopBgm();
			Application.LoadLevel("scene_manager");
			break;

		default:
			break;
		}

	}

    IEnumerator PlayStageClearEffect()
    {
        // Closes fever, dialogs, shop, item panel and config before the death animation, so none
        // of them stays over it.
        this.feverManager.ForceFeverEnd();
        this.specialDialogManager.ForceEndSpecialDialog();
        this.shopManager.forceHideShop();
        this.itemPanelManager.forceHide();
        this.configPanelManager.forceHide();

		AudioManager.Instance.StopBgm();
		NendAdInterstitial.Instance.Dismiss();

		// Filled later by the screenshot callback after its 6-second delay. The Twitter listener
		// reads this captured variable at click time and gets whatever value it holds then.
		string shareImagePath = null;
        TakeBossRectScreenShot((path) => {
            shareImagePath = path;
        });

		//キャラクター非表示
        this.damageManager.HideChara();
        GameObject deadEffectObj = Instantiate(levelDesignManager.GetDeadAnimationPrefab());
        Animation deadEffectAnimation = deadEffectObj.GetComponent<Animation>();

        // Polls once per frame until the death animation reports its end.
        while (!deadEffectAnimation.IsAnimationEnd()) {
            yield return null;
        }

		GameObject deadRewardEffectPrefab = levelDesignManager.GetDeadRewardAnimationPrefab();

		// Without a reward animation the stage is saved and left at once, with no bonus and no
		// buttons.
		if(deadRewardEffectPrefab == null)
		{
			ExecStageClearSave();
			this.state = STATE.PLAY_STORY;
		}
		else
		{
			//ご褒美エフェクト発生
			GameObject deadRewardEffectObj = Instantiate(deadRewardEffectPrefab);
			Animation animation = deadRewardEffectObj.GetComponent<Animation>();
			while(!animation.IsAnimationEnd())
			{
				yield return null;
			}

			//所持金０より上のレイヤーにする為、ソーティングレイヤーを更新
			this.moneyUiCanvas.GetComponent<Canvas>().sortingLayerName = "money_ui";

			//所持金増加イベント発動

			this.moneyText.GetComponent<GameMoneyText>().SetDuration(1);

			//獲得金
			decimal addMoney = levelDesignManager.GetClearBonusMoney();
			this.deadRewardText.gameObject.SetActive(true);
			NumTextUpdater textUpdater = this.deadRewardText.GetComponent<NumTextUpdater>();
			textUpdater.UpdateNum(addMoney, 1);
			GameMoney.Add(addMoney);

			// Progress is saved after the bonus is added, and before the buttons appear.
			ExecStageClearSave();

			//お金を増やしている間はSEをならす
			float timer = 0.0f;
			// Plays the coin sound every 0.05 seconds until the timer reaches 1 second, about 20
			// times.
			while (true)
			{
				AudioManager.Instance.PlaySe("se_coinget_1",1f);
				yield return new WaitForSeconds(0.05f);
				timer += 0.05f;

				if (timer >= 1.0f)
				{
					break;
				}
			}

			//所持金がアップした後に、ボタンを表示させたい
			this.stageClearButtonBox.SetActive(true);
			//ボタンのスケールアニメーション
			uTweenScale uTS = this.stageClearButtonBox.GetComponent<uTweenScale>();
			uTS.Play(PlayDirection.Forward);
			//Lineボタンイベント登録
			this.stageClearLineButton.GetComponent<Button>().onClick.AddListener( () => {
				
				string shareText = StringManager.Instance.Get("SYSTEM_SHARE_KILLED") + ShareTextManager.GetShareAfterText();
				shareText = levelDesignManager.ReplaceStageShareText(shareText);
				Share.Line(shareText);

				if(GoogleAnalytics.instance != null)
				{
					GoogleAnalytics.instance.SendScreenTitle("/Share/StageClear/line");
				}
			});

			//Twitterボタンイベント登録
			this.stageClearTwitterButton.GetComponent<Button>().onClick.AddListener( () => {
				
				string shareText = StringManager.Instance.Get("SYSTEM_SHARE_KILLED") + ShareTextManager.GetShareAfterText();
				shareText = levelDesignManager.ReplaceStageShareText(shareText);
				Share.TwitterWithImage(shareText, shareImagePath);

				if(GoogleAnalytics.instance != null)
				{
					GoogleAnalytics.instance.SendScreenTitle("/Share/StageClear/twitter");
				}
			});

			//次へボタンイベント登録
			this.stageClearNextButton.GetComponent<Button>().onClick.AddListener( () => {

				//次ステージに移行
				this.state = STATE.PLAY_STORY;
			});

			//動画ボタンイベント登録
			this.stageClearVideoButton.GetComponent<Button>().onClick.AddListener( () => {

				UnityAds.Show((isSuccessDone) => {
					if(isSuccessDone)
					{
						//1.5倍で表示
						var videoAddMoney = (addMoney) * 5 / 10;
						textUpdater.UpdateNum(addMoney + videoAddMoney, 1);

						GameMoney.Add(videoAddMoney);

						//ダイアログ表示
						string title = StringManager.Instance.Get("DIALOG_TITLE_STAGE_CLEAR_VIDEO");
						string body = StringManager.Instance.Get("DIALOG_BODY_STAGE_CLEAR_VIDEO");
						Dialog.ShowNormalDialog(title, body);

						AudioManager.Instance.PlaySe("money");

						if(GoogleAnalytics.instance != null)
						{
							string screenId = "/videoAd/StageClear";
							screenId += "/stage/" + FindObjectOfType<LevelManager>().getCurrentLevelStage().ToString();
							screenId += "/loop/" + FindObjectOfType<LevelManager>().getLoopCount().ToString();

							GoogleAnalytics.instance.SendScreenTitle(screenId);
						}
					}

					//ボタン非表示
					stageClearVideoButton.gameObject.SetActive(false);
				});
			});

			//ビデオの準備が出来ていない場合ボタンを非表示
			if(UnityAds.IsReady() == false)
			{
				//ボタン非表示
				this.stageClearVideoButton.gameObject.SetActive(false);
			}
		}

    }

	private void TakeBossRectScreenShot(System.Action<string> callback)
	{
		//ボスの位置にエフェクトを出した直後にやるとエフェクトがエフェクトが表示されない可能性が高いので、真ん中のタイミングを狙っている
		StartCoroutine( DelayCallback( 6, () => {

			//カメラのサイズ視差が縦方向・横方向にあるので、カメラのサイズからスクリーンショットの大きさを取得する
			var cameraViewRect = FindObjectOfType<AspectCamera>().GetCameraRect();
			// The camera rect is normalized, so multiplying by the screen size gives pixels.
			var cameraWidth = Screen.width * cameraViewRect.width;
			var cameraHeight = Screen.height * cameraViewRect.height;

			//シェアするボスキャラ画像で使用する割合
			var viewRatioH = 640.0f;
			var viewRatioV = 348.0f;
			var viewRatioDispScaleH = 640f;
			var viewRatioDispScaleV = 1136f;

			// Example: a full-screen camera on 1080x1920 gives a width of 640*(1080/640)=1080 and
			// a height of 348*(1920/1136)≈588.2, so viewY ≈ 1920-588.2 = 1331.8.
			var shareImageW = viewRatioH * (cameraWidth / viewRatioDispScaleH); 
			var shareImageH = viewRatioV * (cameraHeight / viewRatioDispScaleV);

			var viewX = Screen.width * cameraViewRect.x;
			// Screen Y starts at the bottom, so this offset puts the band at the top of the
			// camera's area, above its bar below.
			var viewY = Screen.height * cameraViewRect.y + cameraHeight - shareImageH;
			var imageRect = new Rect(viewX, viewY, shareImageW, shareImageH);
			ScreenShot.Instance.TakeRect(imageRect, (string imagePath) => {
				Debug.Log("imagePath:" + imagePath); 
				callback(imagePath);
			});
		}));
	}

	private IEnumerator DelayCallback(float time, System.Action callback)
	{
		Debug.Log("startDelay");
		yield return new WaitForSeconds(time);
		Debug.Log("endDelay");

		callback();
	}

	//初期化フラグ取得
	private bool GetStageInitFlag()
	{
		// A missing key reads as 0, which counts as not initialized.
		return (PlayerPrefs.GetInt(this.stageInitFlagSaveKey, 0) == 1);
	}

	//初期化フラグ設定
	private void SetStageInitFlag(bool flag)
	{
		PlayerPrefs.SetInt(this.stageInitFlagSaveKey, flag ? 1 : 0);
		// Writes to disk at once, so the flag persists even if the app is closed right after.
		PlayerPrefs.Save ();
	}

	//ステージをクリアした際の保存処理
	private void ExecStageClearSave()
	{
		//ステージレベルを進める
		FindObjectOfType<LevelManager>().incrementCurrentLevelStage();

		//フラグを初期化に戻す
		SetStageInitFlag (false);

		if (GoogleAnalytics.instance != null) {
			// Read after the increment, so the title carries the new stage index.
			string screenTitle = "/StageClear/" + FindObjectOfType<LevelManager> ().getCurrentLevelStage ().ToString();
			screenTitle += "/loop" + FindObjectOfType<LevelManager>().getLoopCount().ToString();

			GoogleAnalytics.instance.SendScreenTitle (screenTitle);
		}
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus) {
			Notification.ResetAllLocalNotifications ();

			int index = 0;

			// Only before stage 12: five tips at 2 minutes and at 1, 3, 6 and 12 hours. index
			// continues through all later registrations so ids don't repeat.
			if(levelManager.getCurrentLevelStage() < 12)
			{
				Notification.RegisterLocalNotification (index++, 120, StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS01"));
				Notification.RegisterLocalNotification (index++, 3600, StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS02"));
				Notification.RegisterLocalNotification (index++, 10800, StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS03"));
				Notification.RegisterLocalNotification (index++, 21600, StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS04"));
				Notification.RegisterLocalNotification (index++, 43200, StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS11"));
			}

			double feverNoticeSec = feverManager.GetFeverNoticeSec ();
			// The fever reminder is registered only when the fever manager reports a positive
			// delay.
			if (feverNoticeSec > 0) {
				Notification.RegisterLocalNotification (index++, feverNoticeSec, StringManager.Instance.Get ("SYSTEM_NOTICE_FEVER"));
			}

			string[] notificationTextArray = {
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS01"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS02"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS03"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS04"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS05"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS06"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS07"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS08"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS09"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS10"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS11"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS12"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS13"),
				StringManager.Instance.Get ("SYSTEM_NOTICE_TIPS14")
			};

			//Shuffle
			for (int i = 0; i < notificationTextArray.Length; i++) {
				string temp = notificationTextArray [i];
				int randomIndex = UnityEngine.Random.Range (0, notificationTextArray.Length);
				notificationTextArray [i] = notificationTextArray [randomIndex];
				notificationTextArray [randomIndex] = temp;
			}

			for (int i = 0; i < notificationTextArray.Length; i++) {
				// One tip per day: i=0 gives 86400 seconds and i=13 gives 14 days. With all
				// branches taken, ids run from 0 to 19.
				int intervalSec = (i + 1) * 24 * 60 * 60;
				Notification.RegisterLocalNotification (index++, intervalSec, notificationTextArray[i]);
			}

		} else {
			// On resume, the pop and ad managers are told first, then every pending notification
			// is cleared.
			popManager.SetResumed ();

			FindObjectOfType<AdManager>().OnResumed();

			Notification.ResetAllLocalNotifications ();
		}
	}


	private IEnumerator PlayStageStartEffect(System.Action callback)
	{
		// Set first so that taps stay blocked for the whole intro.
		this.state = STATE.START_EFFECT_WAITING;

		//タップエフェクト等は有効のままにしておきたい
		this.levelDesignManager.HideCharaNameImage();
		this.damageManager.HideCatObj();

		// The gauge starts empty, waits 1 second, then animates up to full.
		this.hpManager.SetHpGaugeMin();

		yield return new WaitForSeconds(1f);

		this.hpManager.PlayHpGaugeMinMaxAnimaiton();

		GameObject charaPopEffect = Instantiate(this.charaPopEffectPrefab);
		GameObject displayNamePopEffect = Instantiate(this.displayNamePopEffectPrefab);

		//キャラクターを設定
		charaPopEffect.transform.Find ("mainChara").GetComponent<UnityEngine.SpriteRenderer> ().sprite = levelDesignManager.GetCharaSprite ();
		displayNamePopEffect.transform.Find ("displayName").GetComponent<UnityEngine.SpriteRenderer> ().sprite = levelDesignManager.GetCharaNameSprite ();

		Animation charaPopEffectAnimation = charaPopEffect.GetComponent<Animation>();
		Animation displayNamePopEffectAniamtion = displayNamePopEffect.GetComponent<Animation>();

		var displayNameEffectFlag = false;
		// With the flag false, the name effect is deactivated at once and the wait below ends when
		// the character animation ends.
		if(!displayNameEffectFlag)
		{
			displayNamePopEffect.SetActive(false);
		}

		while (true)
		{
			if(charaPopEffectAnimation.IsAnimationEnd() && (!displayNameEffectFlag || displayNamePopEffectAniamtion.IsAnimationEnd()))
			{
				break;
			}

			yield return null;
		}

		this.levelDesignManager.ShowCharaNameImage();
		this.damageManager.ShowCatObj();
		// Both effect objects are destroyed before the callback runs the common init.
		Destroy(charaPopEffect);
		Destroy(displayNamePopEffect);

		callback();
	}

	public string GetMainBgmName()
	{
		return this.levelDesignManager.GetStageBgmName();
	}

	public void DelayDispTitleDialog(string title, float delayTime = 1f, string seName = "")
	{
		StartCoroutine(DelayCallback(delayTime, () => {
			
			// The default empty name skips the sound effect.
			if(seName != string.Empty)
			{
				AudioManager.Instance.PlaySe(seName);
			}

			Dialog.ShowTitleDialog(title);
		}));
	}

	public bool IsCanTapStageObj()
	{
		// True only in NORMAL with no shop, special dialog, item panel or config panel open.
		return (	this.state == STATE.NORMAL &&
			!shopManager.isShopShowing && 
			!specialDialogManager.isDialogShowing &&
			!itemPanelManager.isShowing &&
			!configPanelManager.isShowing );
	}

	public void SetTapCanvasState(bool state)
	{
		this.tapCoverCanvas.SetActive (state);
	}
}

/*
 * Runs the item collection panel. Show and Hide slide it in and out; tabs 0–3 list items of
 * rarities 1–4 in lazily built grids of containers, tab 4 hands refreshing to
 * InAppPurchaseManager, and container clicks open the detail or hint window. It also keeps the
 * new-item badge, completion percentage, attack total, gacha indicator and, while looping, a true
 * boss button in step with ItemManager, and it shares the totals on LINE or Twitter. Start must
 * run before Show because it creates the per-tab container lists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using uTools;
using UnityEngine.UI;


public class ItemPanelManager : MonoBehaviour {

	/// <summary>
	/// Values double as indexes into the three tab lists and tabItemContainerList; TAB0–TAB3 show
	/// rarities 1–4, TAB4 shows purchasable items, and NONE means no tab has been shown yet.
	/// </summary>
	public enum TAB {
		NONE = -1,
		TAB0 = 0,
		TAB1,
		TAB2,
		TAB3,
		TAB4,
	}

	public GameObject itemButton;
	public GameObject itemPanel;
	public GameObject iconNewImage;
	public Text compPerText;
	public Text attackSumText;
	public GameObject itemContainerPrefab;
	public ItemPanelDetailWindow itemPanelDetailWindow;
	public ItemPanelHintWindow itemPanelHintWindow;
	public GameObject gachaForceRarityImageObj;
	public GameObject trueBossButtonParent;

	public List<GameObject> tabButtonList;
	public List<GameObject> tabImageList;
	public List<GameObject> tabScrollWindowList;

	/// <summary>
	/// Show and Hide return early on this flag, so repeated calls never toggle the slide tween
	/// twice in a row.
	/// </summary>
	public bool isShowing;

	private ItemManager itemManager;
	private FeverManager feverManager;
	private LevelManager levelManager;
	private TrueBossButton trueBossButton;

	/// <summary>
	/// Holds one list per scroll window, created in Start so index i matches tabScrollWindowList
	/// and filled lazily by InitTabItemContainer.
	/// </summary>
	private List<List<GameObject>> tabItemContainerList = new List<List<GameObject>>();
	private TAB currentTab = TAB.NONE;



	void Awake () {
		this.itemManager = FindObjectOfType<ItemManager> ();
		this.feverManager = FindObjectOfType<FeverManager> ();
		this.levelManager = FindObjectOfType<LevelManager>();

	}
	// Use this for initialization
	void Start () {
		this.UpdateNewImageStatus ();
		this.UpdateCompPerText ();
		this.UpdateGachaForceRarityImageState ();

		this.SetTabButtonTween ();

		this.itemPanel.gameObject.SetActive (false);
		foreach (GameObject scrollWindow in this.tabScrollWindowList) {
			scrollWindow.SetActive (false);
			this.tabItemContainerList.Add( new List<GameObject> ());
		}

		//周回中じゃない場合はステージ12をクリアしてない時にアイテムボタンを非表示にする
		if (this.levelManager.getLoopCount () == 0 && this.levelManager.getCurrentLevelStage () < 12) {
			this.itemButton.SetActive (false);
		}
			
		//周回中は表示
		if (this.levelManager.getLoopCount () > 0 && this.levelManager.getCurrentLevelStage () != 9999) {
			GameObject prefab = Instantiate( Resources.Load<GameObject>("Prefab/ui/TrueBossButton") );
			prefab.transform.position = new Vector3( -42f, 0f, 0f);
			// With worldPositionStays false, the (-42, 0, 0) set while unparented becomes the
			// button's local position under trueBossButtonParent.
			prefab.transform.SetParent(trueBossButtonParent.transform, false);

			this.trueBossButton = prefab.GetComponent<TrueBossButton>();
			trueBossButton.UpdateCompPer(this.itemManager.GetItemCompPercent());
		}
	}

	public void Show( TAB showTab = TAB.NONE) {
		if( this.isShowing)return;
		// When no tab is requested, the last shown tab reopens, or TAB0 the first time.
		if (showTab == TAB.NONE) {
			if (this.currentTab == TAB.NONE) {
				showTab = TAB.TAB0;
			} else {
				showTab = this.currentTab;
			}
		}
		this.itemPanel.gameObject.SetActive (true);
		AudioManager.Instance.PlaySe ("menu2");
		this.itemPanel.GetComponent<uTweenPosition> ().Toggle ();
		// A new tab needs DispTab to swap the tab visuals and build containers; the same tab
		// already has them, so only counts and new flags are refreshed.
		if (this.currentTab != showTab) {
			this.DispTab (showTab);
		} else {
			this.UpdateTabItemContainer (showTab);
		}
		this.isShowing = true;
	}


	public void Hide() {
		if( !this.isShowing)return;
		AudioManager.Instance.PlaySe ("menu1");
		this.itemPanel.GetComponent<uTweenPosition> ().Toggle ();
		this.isShowing = false;
		// Interstitial ads are skipped during fever mode and otherwise wait 0.4 s.
		if (!this.feverManager.isFeverMode ()) {
			StartCoroutine (this.ShowAd ());
		}

		StartCoroutine (this.Delay (0.5f, ()=> {
			// Checked after the 0.5 s delay so that a panel reopened by Show in the meantime is
			// not deactivated.
			if (!this.isShowing){
				this.itemPanel.gameObject.SetActive (false);
			}
		}));

	}


	/// <summary>
	/// Unlike Hide, this plays no sound, shows no ad and leaves the panel object active.
	/// </summary>
	public void forceHide() {
		if( !this.isShowing) return;
		this.itemPanel.GetComponent<uTweenPosition> ().Toggle ();
		this.isShowing = false;
	}


	public void OnTabButtonClick(int tabIndex) {
		AudioManager.Instance.PlaySe ("cursor10");
		// tabIndex is cast straight to TAB and used as a list index, so it must match a position
		// in the tab lists.
		TAB tab = (TAB) tabIndex;
		this.DispTab (tab);
	}

	IEnumerator ShowAd() {
		yield return new WaitForSeconds (0.4f);  
		FindObjectOfType<AdManager> ().ShowInterstitial ();
	}


	IEnumerator DelayChangeBgm( string fileName) {
		AudioManager.Instance.StopBgm ();
		yield return new WaitForSeconds (0.3f);
		AudioManager.Instance.PlayBgm (fileName);
	}


	//New画像の更新
	public void UpdateNewImageStatus() {
		bool isExistNew = this.itemManager.IsExistNewItem();
		this.iconNewImage.SetActive(isExistNew);
	} 


	//コンプ度の表示更新
	public void UpdateCompPerText(){
		float itemCompPercent = this.itemManager.GetItemCompPercent();
		// "F1" keeps one decimal, e.g. 42.857 shows as "42.9%".
		this.compPerText.text = itemCompPercent.ToString("F1") + "%";

		//周回中だったら、真ボスボタンの表示も更新する
		if (this.levelManager.getLoopCount () > 0 && this.levelManager.getCurrentLevelStage () != 9999 && this.trueBossButton != null) {
			this.trueBossButton.UpdateCompPer (itemCompPercent);
		}
	}

	//アイテム攻撃力合計の表示更新
	public void UpdateAttackSumText(){
		this.attackSumText.text = NumStringConverter.NumConvertToDispString( this.itemManager.GetItemAttackNum());
	}
	public void UpdateGachaForceRarityImageState() {
		this.gachaForceRarityImageObj.SetActive (this.itemManager.IsRemainGachaItemForceRarity (3));
	}

	private IEnumerator Delay(float time, System.Action callback) {
		yield return new WaitForSeconds(time);  
		callback();
	}

	public void OnShareButtonClick( string buttonName) {
		StageManager stageManager = FindObjectOfType<StageManager> ();
		// Sharing is ignored unless the stage is in its NORMAL state and no special dialog is
		// open.
		if (stageManager.state != StageManager.STATE.NORMAL) {
			return;
		}
		SpecialDialogManager specialDialogManager = FindObjectOfType<SpecialDialogManager> ();
		if( specialDialogManager.isDialogShowing ){ return ;}

		// Any name other than "line" takes the Twitter path with a full screenshot.
		if (buttonName == "line") {
			string shareText = StringManager.Instance.Get ("SYSTEM_SHARE_ARTIFACT_SUM") + ShareTextManager.GetShareAfterText ();

			// [p1] gets the formatted attack total and [p2] the completion percentage with one
			// decimal.
			shareText = shareText.Replace ("[p1]", NumStringConverter.NumConvertToDispString (this.itemManager.GetItemAttackNum ()));
			shareText = shareText.Replace ("[p2]", this.itemManager.GetItemCompPercent ().ToString("F1"));

			Share.Line ( shareText);
			if( GoogleAnalytics.instance ) { GoogleAnalytics.instance.SendScreenTitle("/Share/ItemPanel/line"); }
		} else {
			string shareText = StringManager.Instance.Get ("SYSTEM_SHARE_ARTIFACT_SUM") + ShareTextManager.GetShareAfterText ();
			shareText = shareText.Replace ("[p1]", NumStringConverter.NumConvertToDispString (this.itemManager.GetItemAttackNum ()));
			shareText = shareText.Replace ("[p2]", this.itemManager.GetItemCompPercent ().ToString("F1"));


			ScreenShot.Instance.Take( (string imagePath) => { 
				Share.TwitterWithImage (shareText, imagePath);
			});
			if( GoogleAnalytics.instance ) { GoogleAnalytics.instance.SendScreenTitle("/Share/ItemPanel/twitter"); }
		}
	}

	private void DispTab( TAB tab) {

		int currentTabIndex = 0;
		// The previous tab, if any, has its button and image tweens reversed and its scroll window
		// hidden before the new one is selected.
		if (this.currentTab != TAB.NONE) {
			currentTabIndex = (int)this.currentTab;
			this.tabButtonList [currentTabIndex].GetComponent<uTweenPosition> ().Toggle ();
			this.tabImageList [currentTabIndex].GetComponent<uTweenColor> ().Toggle ();
			this.tabScrollWindowList [currentTabIndex].SetActive (false);
		}

		this.currentTab = tab;
		currentTabIndex = (int)this.currentTab;
		this.tabButtonList [currentTabIndex].GetComponent<uTweenPosition> ().Toggle ();
		this.tabImageList [currentTabIndex].GetComponent<uTweenColor> ().Toggle ();
		this.tabScrollWindowList [currentTabIndex].SetActive (true);

		// Init builds a tab's containers only once; Update then refreshes owned counts and new
		// flags every time the tab is shown.
		this.InitTabItemContainer (this.currentTab);
		this.UpdateTabItemContainer (this.currentTab);
	}


	private void SetTabButtonTween() {
		for (int i = 0; i < this.tabButtonList.Count; i++) {
			GameObject tabButton = this.tabButtonList [i];
			uTweenPosition tweenPosition = tabButton.GetComponent<uTweenPosition> ();
			tweenPosition.easeType = EaseType.easeInOutBack;
			tweenPosition.duration = 0.15f;
			// Buttons sit 115 apart from x = -230 (-230, -115, 0, 115, 230 for five tabs) at y 374
			// and rise 30 when selected.
			float x = -230 + 115 * i;
			float y = 374;
			tweenPosition.from = new Vector3 (x, y, 0);
			tweenPosition.to = new Vector3 (x, y + 30, 0);
			tabButton.GetComponent<RectTransform>().localPosition = tweenPosition.from;
		}

		for (int i = 0; i < this.tabImageList.Count; i++) {
			GameObject tabImage = this.tabImageList [i];
			uTweenColor tweenColor = tabImage.GetComponent<uTweenColor> ();
			tweenColor.easeType = EaseType.easeInOutBack;
			tweenColor.duration = 0.15f;
			tweenColor.from = new Color( 0.6f, 0.6f, 0.6f, 0.6f);
			tweenColor.to = new Color( 1f, 1f, 1f, 1f);
			// Setting the start values directly shows every tab as unselected, dimmed to 0.6,
			// before any tween runs.
			tabImage.GetComponent<Image>().color = tweenColor.from;
		}
	}

	//初期生成
	private void InitTabItemContainer(TAB tab){
		//TABが有料部門の場合
		if (tab == TAB.TAB4) {
			this.UpdateTabItemContainer(tab);
			return;
		}
		int tabIndex = (int)tab;
		if (this.tabItemContainerList [tabIndex].Count != 0) {
			return;
		}
		GameObject scrollArea = this.tabScrollWindowList [tabIndex].transform.Find ("scrollArea").gameObject;

		int rarityId = tabIndex + 1;
		List<ItemMaster> itemMasterList = this.itemManager.GetItemMasterListFromRarity (rarityId);
		int itemNum = itemMasterList.Count;
		RectTransform scrollAreaRect = scrollArea.GetComponent<RectTransform> ();
		// Each row holds three items and is 175 high, plus 5 in all. For example, 7 items give
		// (6/3)+1 = 3 rows and a height of 530. With 0 items there is still one row (180), because
		// -1/3 truncates to 0.
		scrollAreaRect.sizeDelta = new Vector2 (610, (((itemNum - 1) / 3) + 1) * 175 + 5);
		for (int i = 0; i < itemNum; i++) {
			GameObject itemContainer = Instantiate (this.itemContainerPrefab);
			// Column i%3 lands at x -195, -6 or 183, and row i/3 steps down 172 from y -18; e.g. i
			// = 4 gives (-6, -190).
			float x = -195 + (i % 3) * 189;
			float y = -18 - (i / 3) * 172;
			itemContainer.transform.position = new Vector3 (x, y, 0);
			itemContainer.transform.SetParent (scrollArea.transform, false);
			itemContainer.GetComponent<ItemContainer> ().SetItemMasetrData (itemMasterList [i]);
			this.tabItemContainerList [tabIndex].Add (itemContainer);
		}
	}

	//ItemContainerの表示更新
	private void UpdateTabItemContainer(TAB tab) {
		//TABが有料部門の場合
		if (tab == TAB.TAB4) {
			FindObjectOfType<InAppPurchaseManager> ().UpdateShopPurchaseItemContainerStatus ();
			return;
		}
		int tabIndex = (int)tab;
		int rarityId = tabIndex + 1;
		List<ItemMaster> itemMasterList = this.itemManager.GetItemMasterListFromRarity (rarityId);
		int itemNum = itemMasterList.Count;
		// Containers are indexed by position, so they must have been built by InitTabItemContainer
		// from the same ItemManager list in the same order.
		for (int i = 0; i < itemNum; i++) {
			GameObject itemContainer = this.tabItemContainerList [tabIndex][i];
			ItemContainer container = itemContainer.GetComponent<ItemContainer> ();
			int haveNum = this.itemManager.GetItemHaveNum (container.GetItemId());
			container.UpdateItemHaveNum (haveNum);
			container.UpdateNewImageStatus( this.itemManager.GetItemNewState(container.GetItemId()));
		}
	}



	public void OnItemContainerClick( ItemMaster itemMasterData, int haveNum ) {
		// Owned items open the detail window and clear their new flag. Unowned items open the hint
		// window only when a hint image exists; otherwise the click does nothing.
		if (haveNum > 0) {
			AudioManager.Instance.PlaySe ("cursor7");
			this.itemPanelDetailWindow.SetItemData (itemMasterData, haveNum);
			this.itemPanelDetailWindow.Show ();
			this.itemManager.SetItemNewState (itemMasterData.id, false);
		} else if (itemMasterData.hint_image != string.Empty) {
			AudioManager.Instance.PlaySe ("cursor7");
			this.itemPanelHintWindow.SetItemData (itemMasterData, haveNum);
			this.itemPanelHintWindow.Show ();
		}
	}

}

/*
 * Decides when to open special dialogs and remembers their answers. CheckStageStartTiming,
 * CheckFeverEndTiming and CheckPopMinTiming scan specialDialogMasterList in order for the first
 * entry marked for that moment whose conditions pass, and DispSpecialDialog instantiates its
 * prefab. CheckServerNotice fetches notices as JSON and shows the first one not yet answered yes.
 * Answers and display counts are saved in PlayerPrefs under keys made from a prefix and the dialog
 * id. Only one dialog is open at a time: isDialogShowing is set on display and cleared by
 * EndSpecialDialog, which SpecialDialog calls as it hides.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class SpecialDialogManager : MonoBehaviour {

	public GameObject serverNoticeSpecialDialogPrefab;	// サーバお知らせ用特別ダイアログ

	public List<SpecialDialogMaster> specialDialogMasterList = new List<SpecialDialogMaster>();

	public bool isDialogShowing {get; private set;}

	// 表示先のダイアログ
	private GameObject dialog;

	// 結果保存用キー
	private string specialDialogResultSaveKey = "specialDialogResult";
	private string specialDialogCountSaveKey = "specialDialogCount";

	// ServerNotice取得URL
	private string serverNoticeUrl = Define.SERVER_NOTICE_ROOT_URL + Define.SERVER_DEFAULT_PARAM;

	private StageManager stageManager;
	private LevelManager levelManager;
	private LevelDesignManager levelDesignManager;
	
	void Awake () {
		stageManager = GameObject.FindObjectOfType<StageManager>();
		levelManager = GameObject.FindObjectOfType<LevelManager>();
		levelDesignManager = GameObject.FindObjectOfType<LevelDesignManager>();
	}
	
	void Start () {
		isDialogShowing = false;
	}

	public void CheckStageStartTiming() {
		if (levelDesignManager.IsDisableSpDialog()) return; // 非表示中はチェックしない
		
		// The scan stops at the first passing entry even if DispSpecialDialog then refuses, so
		// each call opens at most one dialog.
		foreach (SpecialDialogMaster masterData in specialDialogMasterList) {
			if (masterData.stageStartTiming
				&& CheckSpecialDialogCondition(masterData)) {
				DispSpecialDialog(masterData);
				break;
			}
		}
	}

	public void CheckFeverEndTiming() {
		if (levelDesignManager.IsDisableSpDialog()) return;	// 非表示中はチェックしない
		
		foreach (SpecialDialogMaster masterData in specialDialogMasterList) {
			if (masterData.feverEndTiming
				&& CheckSpecialDialogCondition(masterData)) {
				DispSpecialDialog(masterData);
				break;
			}
		}
	}

	public void CheckPopMinTiming() {
		if (levelDesignManager.IsDisableSpDialog()) return;	// 非表示中はチェックしない
		
		foreach (SpecialDialogMaster masterData in specialDialogMasterList) {
			if (masterData.popMinTiming
				&& CheckSpecialDialogCondition(masterData)) {
				DispSpecialDialog(masterData);
				break;
			}
		}
	}

	// return true: 表示していいよ。
	private bool CheckSpecialDialogCondition(SpecialDialogMaster masterData) {
		// A missing saved result reads as STATE_NONE, so an onlyOnce dialog passes until it has
		// been answered once.
		if (masterData.onlyOnce
			&& GetSpecialDialogResult(masterData.id) != SpecialDialogResult.STATE_NONE)  {
			return false;
		}

		if (masterData.ios == false && Define.OS_NAME == "ios") {
			return false;
		}

		if (masterData.android == false && Define.OS_NAME == "android") {
			return false;
		}

		// Stage limits are inclusive: min 3 and max 5 accept stages 3, 4 and 5. A loopCountMin of
		// zero turns the loop check off.
		int nowLvStage = levelManager.getCurrentLevelStage();
		if (nowLvStage < masterData.stageLvMin ||
			nowLvStage > masterData.stageLvMax) {
			return false;
		};

		if (masterData.loopCountMin > 0
			&& levelManager.getLoopCount() < masterData.loopCountMin) {
			return false;
		}

		// Every listed prerequisite dialog must have exactly the saved result given.
		foreach (SpecialDialogResultData data in masterData.otherSpecialDialogResultList) {
			if (GetSpecialDialogResult(data.id) != data.result) {
				return false;
			}
		}

		if (masterData.reuqireUnityAdsReady
			&& UnityAds.IsReady() == false) {
			return false;
		}

		// Runs last so only calls that passed every other test are counted: with dispPerCount 3,
		// the first two such calls fail and the third resets the count and passes. The reset
		// happens even if the dialog is then refused because another is showing or the stage is
		// not NORMAL.
		if (masterData.dispPerCount > 0) {
			IncrementSpecialDialogCount(masterData.id);
			if (GetSpecialDialogCount(masterData.id) < masterData.dispPerCount) {
				return false;
			}
			
			// 表示する時にリセット
			ResetSpecialDialogCount(masterData.id);
		}

		return true;
	}

	// どうあれ表示したいなら(Prefabに設定必須)
	private void DispSpecialDialog(SpecialDialogMaster masterData) {
		if (isDialogShowing) return;
		// Nothing is shown outside the NORMAL stage state or while another dialog is open.
		if (stageManager.state != StageManager.STATE.NORMAL) return;
		
		dialog = Instantiate(masterData.dispDialogPrefab);
		dialog.GetComponent<SpecialDialog>().SetId(masterData.id);

		isDialogShowing = true;
		// Moves the cat object to the dialog layer; EndSpecialDialog puts it back on "stage".
		GameObject.FindObjectOfType<DamageManager>().SetCatObjLayerName("special_dialog");
	}

	private void DispServerNoticeSpecialDialog(serverNoticeData data) {
		if (isDialogShowing) return;
		if (stageManager.state != StageManager.STATE.NORMAL) return;
		
		dialog = Instantiate(serverNoticeSpecialDialogPrefab);
		dialog.GetComponent<ServerNoticeSpecialDialog>().SetData(data);
		// The saved id carries the server-notice prefix, which SpecialDialog uses to route its
		// buttons.
		dialog.GetComponent<SpecialDialog>().SetId( GetServerNoticeDataId(data) );

		isDialogShowing = true;
		GameObject.FindObjectOfType<DamageManager>().SetCatObjLayerName("special_dialog");
	}

	public void EndSpecialDialog() {
		isDialogShowing = false;
		GameObject.FindObjectOfType<DamageManager>().SetCatObjLayerName("stage");
	}

	public void ForceEndSpecialDialog() {
		if (isDialogShowing) {
			// Only the last instantiated dialog is tracked, which is the open one since display is
			// refused while a dialog is showing.
			Destroy(dialog);
			EndSpecialDialog();
		}
	}

	public void ForceShowVideoAdDialog() {
		Debug.Log("ForceShowVideoAdDialog");
		// Skips the timing and condition checks; it needs only a ready ad and a master entry with
		// id "videoAd".
		if (!UnityAds.IsReady()) {
			Debug.Log("!UnityAds.IsReady");
			return;
		}
		
		foreach (SpecialDialogMaster masterData in specialDialogMasterList) {
			if (masterData.id == "videoAd") {
				DispSpecialDialog(masterData);
				break;
			}
		}
	}

	private SpecialDialogResult GetSpecialDialogResult( string id ) {
		int iResult = PlayerPrefs.GetInt(GetSpecialDialogResultSaveKey(id), 0);
		// Saved ints follow enum order, so STATE_NONE, SELECT_YES and SELECT_NO are 0, 1 and 2;
		// reordering the enum changes what saved data means.
		return (SpecialDialogResult)System.Enum.ToObject(typeof(SpecialDialogResult), iResult);
	}
	public void SetSpecialDialogResult(string id, SpecialDialogResult specialDialogResult) {
		PlayerPrefs.SetInt(GetSpecialDialogResultSaveKey(id), (int)specialDialogResult);
		PlayerPrefs.Save();
	}
	private string GetSpecialDialogResultSaveKey(string id) {
		return specialDialogResultSaveKey + "_" + id;
	}

	private int GetSpecialDialogCount(string id) {
		return PlayerPrefs.GetInt(GetSpecialDialogCountSaveKey(id), 0);
	}
	public void IncrementSpecialDialogCount(string id) {
		PlayerPrefs.SetInt(GetSpecialDialogCountSaveKey(id), GetSpecialDialogCount(id)+1);
		PlayerPrefs.Save();
	}
	public void ResetSpecialDialogCount(string id) {
		PlayerPrefs.SetInt(GetSpecialDialogCountSaveKey(id), 0);
		PlayerPrefs.Save();
	}
	private string GetSpecialDialogCountSaveKey(string id) {
		return specialDialogCountSaveKey + "_" + id;
	}


	public void CheckServerNotice() {
		if (levelDesignManager.IsDisableSpDialog()) return; // 開発者モードでは表示させない

		StartCoroutine(GetJson((dataList)=>{
			foreach (serverNoticeData data in dataList) {
				// A notice answered no can appear again; only SELECT_YES hides it for good.
				if (data.id != null
					&& GetSpecialDialogResult(GetServerNoticeDataId(data)) != SpecialDialogResult.SELECT_YES) {

					// idがnullだと検索に掛かるので表示させない。
					DispServerNoticeSpecialDialog(data);
					break;
				}
			}
		}));
	}

	private IEnumerator GetJson(System.Action<serverNoticeData[]> callback) {
		WWW www = new WWW( serverNoticeUrl );
		yield return www;

		// A network error or a body that does not look like JSON yields an empty array, so nothing
		// is shown.
		if (www.error == null && IsJson(www.text)) {
			serverNoticeData[] data = JsonMapper.ToObject<serverNoticeData[]>(www.text);
			callback(data);
		} else {
			Debug.Log(www.error);
			serverNoticeData[] data = new serverNoticeData[0];
			callback(data);
		}
	}

	private string GetServerNoticeDataId(serverNoticeData data) {
		return Define.SERVER_NOTICE_ID_PREFIX + data.id;
	}

	private bool IsJson(string input) {
		// Only checks that the trimmed text starts and ends with matching braces or brackets, not
		// that it parses.
		input = input.Trim();
		return ((input.StartsWith("{") && input.EndsWith("}"))
			|| input.StartsWith("[") && input.EndsWith("]"));
	}
}

public enum SpecialDialogResult
{
	STATE_NONE,				// 未実行
	SELECT_YES,				// DialogでYESを押した
	SELECT_NO,				// DialogでNOを押した
}

[System.Serializable]
public class SpecialDialogResultData
{
	public string id;
	[SerializeField]
	public SpecialDialogResult result;
}

/// <summary>
/// One dialog's display rules, set in the inspector; the three timing checks read the timing flags
/// and CheckSpecialDialogCondition reads the rest.
/// </summary>
[System.Serializable]
public class SpecialDialogMaster
{
	public string id;
	public bool onlyOnce = true;
	public bool ios = true;
	public bool android = true;
	public GameObject dispDialogPrefab;
	public int stageLvMin;
	public int stageLvMax;
	public int loopCountMin;
	public int dispPerCount;
	public bool reuqireUnityAdsReady;
	public bool feverEndTiming;
	public bool stageStartTiming;
	public bool popMinTiming;
	public List<SpecialDialogResultData> otherSpecialDialogResultList;
}

/// <summary>
/// Field names match the keys of the notice JSON that JsonMapper reads.
/// </summary>
[System.Serializable]
public class serverNoticeData
{
	public string id;
	public string text;
	public string link_url;
	public string image_url;
}

/*
 * Handles the buttons of one special dialog instance, whose id SpecialDialogManager sets right
 * after creating it. Each press is logged and a yes or no answer is saved through the manager. The
 * id then decides the action: server notice, video ad, review request, tutorial or share prompt.
 * Most branches end with Hide, which tells the manager the dialog is over before destroying this
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SpecialDialog : MonoBehaviour {

	SpecialDialogManager specialDialogManager;

	private string id = string.Empty;
	/// <summary>
	/// Share networks already rewarded in this instance, so each network pays at most once per
	/// dialog.
	/// </summary>
	private List<string> resultList = new List<string>();
	
	void Awake () {
		specialDialogManager = GameObject.FindObjectOfType<SpecialDialogManager>();
	}
	
	void Start () {
	}

	public void OnButtonClick(string buttonName) {
		AudioManager.Instance.PlaySe("cursor7");

		if (GoogleAnalytics.instance) {
			GoogleAnalytics.instance.SendScreenTitle("/SpecialDialog/" + id + "/" + buttonName);
		}
		// Only "yes" and "no" are saved here; share buttons such as "line" and "close" save their
		// result below.
		switch(buttonName) {
			case "yes":
				specialDialogManager.SetSpecialDialogResult(id, SpecialDialogResult.SELECT_YES);
				break;
			case "no":
				specialDialogManager.SetSpecialDialogResult(id, SpecialDialogResult.SELECT_NO);
				break;
		}

		// Any server notice is saved as SELECT_YES whatever was pressed, replacing a "no" saved
		// above, so the manager skips that notice on later checks.
		if (id.StartsWith(Define.SERVER_NOTICE_ID_PREFIX)) {
			if (buttonName == "yes") {
				GetComponent<ServerNoticeSpecialDialog>().OnButtonClick();
			}
			specialDialogManager.SetSpecialDialogResult(id, SpecialDialogResult.SELECT_YES);
			Hide();
			return;
		}

		switch(id) {
			// 動画広告
			case "videoAd":
				if (buttonName == "yes") {
					// The fever gauge is filled only if the video completed.
					UnityAds.Show((isSuccessDone)=>{
						if (isSuccessDone) {
							GameObject.FindObjectOfType<FeverManager>().SetFeverGaugeMax();
						}
					});
				}
				Hide();
				break;
				
			// レビュー依頼
			case "review1":
			case "review2":
			case "review_android1":
			case "review_android2":
				if (buttonName == "yes") {
					Application.OpenURL(Define.REVIEW_URL);
				}
				Hide();
				break;
				
			// チュートリアル用フィーバー
			case "tutorial_fever":
				GameObject.FindObjectOfType<FeverManager>().SetFeverGaugeMax();
				Hide();
				break;
			case "share1":
			case "share2":
			case "share3":
				if (buttonName == "line") {
					// share1 uses the first text and share2 and share3 use the second, each
					// followed by the common share suffix.
					string LINE_text = (id == "share1") ?
						StringManager.Instance.Get("SYSTEM_SHARE_DONT_DL1") + ShareTextManager.GetShareAfterText() :
						StringManager.Instance.Get("SYSTEM_SHARE_DONT_DL2") + ShareTextManager.GetShareAfterText();
					Share.Line(LINE_text);
					// LINE pays as soon as the share is opened, while Twitter pays only when its
					// callback reports it done.
					if (!resultList.Contains(buttonName)) {
						resultList.Add(buttonName);
						ExecRewardMoneyAdd();
					}
				}
				if (buttonName == "twitter") {
					string TW_text = (id == "share1") ?
						StringManager.Instance.Get("SYSTEM_SHARE_DONT_DL1") + ShareTextManager.GetShareAfterText() :
						StringManager.Instance.Get("SYSTEM_SHARE_DONT_DL2") + ShareTextManager.GetShareAfterText();
					Share.Twitter(TW_text, (isDone)=>{
						if (isDone && !resultList.Contains(buttonName)) {
							resultList.Add(buttonName);
							ExecRewardMoneyAdd();
						}
					});
				}
				if (buttonName == "close") {
					// Closing saves YES if at least one network was rewarded, otherwise NO; the
					// share buttons leave the dialog open.
					if (resultList.Count > 0) {
						specialDialogManager.SetSpecialDialogResult(id, SpecialDialogResult.SELECT_YES);
					} else {
						specialDialogManager.SetSpecialDialogResult(id, SpecialDialogResult.SELECT_NO);
					}
					Hide();
				}
				break;
			case "tutorial_gacha":
				if (buttonName == "yes") {
					GameObject.FindObjectOfType<ItemPanelManager>().Show(ItemPanelManager.TAB.TAB4);
				}
				Hide();
				break;
			case "tutorial_loop":
				if (buttonName == "yes") {
					GameObject.FindObjectOfType<ItemPanelManager>().Show(ItemPanelManager.TAB.NONE);
				}
				Hide();
				break;
			case "tutorial_houchi":
				// Hide二回呼ばれるけど、SpecialDialogResultをSTATE.PLAYINGにせず  再度セットしているのでOK。
				Hide();
				GameObject.FindObjectOfType<SpecialDialogManager>().ForceShowVideoAdDialog();
				break;
			case "tutorial_shopVideoAd":
				if (buttonName == "yes") {
					GameObject.FindObjectOfType<ShopManager>().showShop();
				}
				Hide();
				break;
				
			default:
				Hide();
				break;
		}		
	}

	public void SetId( string setId) {
		id = setId;
	}
	
	private void SetResult(SpecialDialogResult result) {
		GameObject.FindObjectOfType<SpecialDialogManager>().SetSpecialDialogResult(id, result);
	}

	private void Hide() {
		// The manager is told first so its flag and layer are reset before this object is
		// destroyed.
		specialDialogManager.EndSpecialDialog();
		Destroy(this.gameObject);
	}

	private void ExecRewardMoneyAdd() {
		// The reward is moneyRate times the fixed share reward, shown in a dialog one second
		// later.
		decimal rewardMoney = GameObject.FindObjectOfType<StatusManager>().GetLvParam("moneyRate") * Define.SNS_SHARE_COMPLETE_REWARD_MONEY;
		GameMoney.Add(rewardMoney);

		string message = StringManager.Instance.Get("SYSTEM_DIALOG_REWARD_COIN",
						NumStringConverter.NumConvertToDispString(rewardMoney));
		GameObject.FindObjectOfType<StageManager>().DelayDispTitleDialog(message, 1f, "money");
	}

	private IEnumerator DispRewardDialog(string message) {
		yield return new WaitForSeconds(1f);
		Dialog.ShowTitleDialog(message);
	}
}

/*
 * Hint window for an item the player does not own. SetItemData loads the item's hint image, and
 * Show and Hide fade and scale the window in and out. The buttons close the window or share a
 * fixed localized text, with a full screenshot on LINE or a cropped one on Twitter. The item id
 * from SetItemData appears only in the analytics path, yet it must still be set before sharing.
 */
using UnityEngine;
using System.Collections;
using uTools;
using UnityEngine.UI;

public class ItemPanelHintWindow : MonoBehaviour {

	public GameObject baseObj;
	public GameObject window;
	public Image hintImage;
	public uTweenAlpha baseTweenAlpha;
	public uTweenAlpha winTweenAlpha;
	public uTweenScale winTweenScale;

	private ItemMaster itemMasterData;
	private int haveNum;


	// Use this for initialization
	void Start () {
		this.baseObj.SetActive (false);
		this.window.SetActive (false);
	}


	public void OnButtonClick(string buttonName) {
		string text = string.Empty;
		switch (buttonName) {
		case "close": //選択を解除して詳細を閉じる
			AudioManager.Instance.PlaySe ("cursor7");
			this.Hide ();
			break;
		case "line":
			//LINE
			text = StringManager.Instance.Get("SYSTEM_SHARE_MYSTERY") + ShareTextManager.GetShareAfterText ();
			ScreenShot.Instance.Take( (string imagePath) => { 
				Share.LineImage( text, imagePath);
			});
			if( GoogleAnalytics.instance ) { GoogleAnalytics.instance.SendScreenTitle("/Share/ItemHint/" + this.itemMasterData.id + "/line"); }
			break;
		case "twitter":
			text = StringManager.Instance.Get("SYSTEM_SHARE_MYSTERY") + ShareTextManager.GetShareAfterText ();
			// The crop is computed at click time, so it follows the current screen size.
			ScreenShot.Instance.TakeRect( this.GetHintCaptureRect(), (string imagePath) => { 
				Share.TwitterWithImage (text, imagePath);
			});
			if( GoogleAnalytics.instance ) { GoogleAnalytics.instance.SendScreenTitle("/Share/ItemHint/" + this.itemMasterData.id + "/twitter"); }
			break;
		}
	}

	public void Hide() {
		this.baseTweenAlpha.Toggle ();
		this.winTweenAlpha.Toggle ();
		this.winTweenScale.Toggle ();
		// Deactivation waits 0.1 s so the reversed tweens can play first.
		StartCoroutine (Delay (0.1f, ()=> {
			this.baseObj.SetActive (false);
			this.window.SetActive (false);
		}));
	}

	public void Show() {
			this.baseObj.SetActive (true);
			this.window.SetActive (true);
			this.baseTweenAlpha.Toggle ();
			this.winTweenAlpha.Toggle ();
			this.winTweenScale.Toggle ();
	}

	public void SetItemData( ItemMaster _masterData, int _haveNum) {
		this.itemMasterData = _masterData;
		this.haveNum = _haveNum;
		this.hintImage.sprite = Resources.Load<Sprite> ("Sprite/itemHint/" + this.itemMasterData.hint_image);
	}

	IEnumerator Delay(float time, System.Action callback)
	{
		yield return new WaitForSeconds(time);  
		callback();
	}

	/// <summary>
	/// Uses the same crop as the detail window's Twitter share: a 600x600 area of the 640x1136
	/// layout, 25 in from the left with its top 250 below the viewport top, scaled to the viewport.
	/// A 1080x1920 viewport at the origin gives x 42.2, y 483.4 and size 1012.5 by 1014.1.
	/// </summary>
	private Rect GetHintCaptureRect() {
		AspectCamera aspectCamera = FindObjectOfType<AspectCamera> ();
		Rect aspectRect = aspectCamera.GetCameraRect();
		float x = Screen.width * aspectRect.width;
		float y = Screen.height * aspectRect.height;

		float captureSizeX = 600f * (x / 640);
		float captureSizeY = 600f * (y / 1136);
		float captureBaseGapX = 25f * (x / 640);
		float captureBaseGapY = -250f * (y / 1136);

		return new Rect (Screen.width * aspectRect.x + captureBaseGapX, Screen.height * aspectRect.y + y - captureSizeY + captureBaseGapY, captureSizeX, captureSizeY);
	}
}

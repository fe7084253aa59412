/*
 * Detail window for one item. SetItemData fills the image, rarity badge, texts, attack values and
 * URL button from an ItemMaster and the owned count. Show and Hide fade and scale the window in
 * and out. OnButtonClick handles closing, LINE and Twitter sharing with a screenshot, and opening
 * the platform's item URL. Every one of these actions reads the itemMasterData stored by
 * SetItemData, so it must be set before any button is used.
 */
using UnityEngine;
using System.Collections;
using uTools;
using UnityEngine.UI;

public class ItemPanelDetailWindow : MonoBehaviour {

	public GameObject baseObj;
	public GameObject window;
	public Text noText;
	public Image itemImage;
	public Image rarityImage;
	public Text haveNumText;
	public Text titleText;
	public Text descriptionText;
	public Text paramText;
	public Text paramSumText;
	public Button urlButton;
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
			text = StringManager.Instance.Get("SYSTEM_SHARE_ARTIFACT_GET") + ShareTextManager.GetShareAfterText ();
			// [p1] gets the item name and [p2] the description with its escaped line breaks
			// restored.
			text = text.Replace ("[p1]", this.itemMasterData.name);
			text = text.Replace ("[p2]", GetReplacedDescription(this.itemMasterData.description));
			// Take passes the saved image path to the callback, which shares the text built above.
			ScreenShot.Instance.Take( (string imagePath) => { 
				Share.LineImage (text, imagePath);
			});
			if( GoogleAnalytics.instance ) { GoogleAnalytics.instance.SendScreenTitle("/Share/Item/" + this.itemMasterData.id + "/line"); }
			break;
		case "twitter":
			//twitter
			text = StringManager.Instance.Get("SYSTEM_SHARE_ARTIFACT_GET") + ShareTextManager.GetShareAfterText ();
			text = text.Replace ("[p1]", this.itemMasterData.name);
			text = text.Replace ("[p2]", GetReplacedDescription(this.itemMasterData.description));


			AspectCamera aspectCamera = FindObjectOfType<AspectCamera> ();
			Rect aspectRect = aspectCamera.GetCameraRect();
			float x = Screen.width * aspectRect.width;
			float y = Screen.height * aspectRect.height;

			// Capture size and offsets are given in a 640x1136 layout and scaled by the viewport's
			// pixel size; a 1280x2272 viewport doubles them to a 1200x1200 capture 50 px in from
			// its left edge.
			float captureSizeX = 600f * (x / 640);
			float captureSizeY = 600f * (y / 1136);
			float captureBaseGapX = 25f * (x / 640);
			float captureBaseGapY = -250f * (y / 1136);

			// Screen-space origin is bottom-left, so y is measured up from the viewport's top
			// minus the capture height, then moved down 250 layout units.
			Rect captureRect = new Rect (Screen.width * aspectRect.x + captureBaseGapX, Screen.height * aspectRect.y + y - captureSizeY + captureBaseGapY, captureSizeX, captureSizeY);
			ScreenShot.Instance.TakeRect (captureRect, (string imagePath) => { 
				Share.TwitterWithImage (text, imagePath);
			});
			if( GoogleAnalytics.instance ) { GoogleAnalytics.instance.SendScreenTitle("/Share/Item/" + this.itemMasterData.id + "/twitter"); }
			break;
		case "url":
			string url = (Define.OS_NAME == "ios") ? this.itemMasterData.ios_url : this.itemMasterData.an_url;
			// An empty URL for the current platform makes the button do nothing.
			if( url == string.Empty){ break; }
			if( GoogleAnalytics.instance ) { GoogleAnalytics.instance.SendScreenTitle("/ItemOpenUrl/" + this.itemMasterData.id ); }
			Application.OpenURL (url);
			break;
		}
	}

	/// <summary>
	/// Hide reverses the three tweens and deactivates the objects 0.1 s later so the fade-out can
	/// play; Show and Hide toggle the same tweens, so their calls must alternate.
	/// </summary>
	public void Hide() {
		this.baseTweenAlpha.Toggle ();
		this.winTweenAlpha.Toggle ();
		this.winTweenScale.Toggle ();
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
		this.itemImage.sprite = Resources.Load<Sprite> ("Sprite/item/" + this.itemMasterData.image);
		// For example, rarity 3 loads "Sprite/ui/garakutaRarity3".
		string resName = "garakutaRarity" + this.itemMasterData.rarity;
		this.rarityImage.sprite = Resources.Load<Sprite> ("Sprite/ui/" + resName);
		this.titleText.text = this.itemMasterData.name;
		this.haveNumText.text = this.haveNum.ToString();
		this.descriptionText.text = this.GetReplacedDescription(this.itemMasterData.description);
		this.noText.text = "No." + this.itemMasterData.id;
		this.paramText.text = "+" + NumStringConverter.NumConvertToDispString( this.itemMasterData.attack_num);
		// The total is the per-item attack times the owned count, e.g. 50 × 4 = 200, formatted and
		// inserted into the localized sum text.
		this.paramSumText.text = StringManager.Instance.Get("SYSTEM_UI_ARTIFACT_ATTACK_SUM", NumStringConverter.NumConvertToDispString(this.itemMasterData.attack_num * this.haveNum));

		string url = (Define.OS_NAME == "ios") ? this.itemMasterData.ios_url : this.itemMasterData.an_url;
		// The URL button is shown only when the current platform's URL is non-empty, matching the
		// check in the "url" case.
		this.urlButton.gameObject.SetActive (url != string.Empty);
	}

	IEnumerator Delay(float time, System.Action callback)
	{
		yield return new WaitForSeconds(time);  
		callback();
	}

	/// <summary>
	/// Master-data text stores line breaks as a backslash followed by n; this turns them into real
	/// newlines.
	/// </summary>
	private string GetReplacedDescription( string text ) {
		return text.Replace ("\\n", "\n");
	} 
}

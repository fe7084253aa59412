/*
 * Runs a gacha draw and plays its reveal. ExecGacha gets weighted random item ids from
 * ItemManager, grants each one right away, and saves the drawn ItemMaster list in
 * saveResultItemList before it starts the PlayGachaAnimation coroutine. The coroutine spawns
 * effect, sprite and text objects and tracks each of them in saveDestroyObjList, then scales in
 * the button container. OnButtonClick reads saveResultItemList to build share text. On "close" it
 * destroys the tracked objects, clears both lists and restores the BGM, the banner and the hidden
 * containers. IsCanExecGacah tells whether the remaining gacha stock covers a requested number of
 * draws.
 */
using UnityEngine;
using uTools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ItemGachaManager : MonoBehaviour {

	/// <summary>
	/// Parent for the per-item attack text objects. It is hidden in Awake and on "close", and shown
	/// by ExecGacha.
	/// </summary>
	public GameObject gachaResultCanvas;
	public GameObject gachaResultButtonContainer;

	private ItemManager itemManager;
	private uTweenScale buttonContainerUtScale;
	/// <summary>
	/// Results of the latest draw, kept after the animation so that the share and close handlers
	/// can read them. ExecGacha replaces it and "close" clears it.
	/// </summary>
	private List<ItemMaster> saveResultItemList = new List<ItemMaster>();
	/// <summary>
	/// Holds every object spawned for the reveal, UI text included. "close" destroys exactly what
	/// is listed here, so an object spawned for the result but not added here stays in the scene.
	/// </summary>
	private List<GameObject> saveDestroyObjList = new List<GameObject>();
	private string shareText = string.Empty;

	void Awake ()
	{
		// Takes the first ItemManager found in the scene. Both containers then start hidden until
		// ExecGacha runs.
		itemManager = FindObjectOfType<ItemManager> ();
		buttonContainerUtScale = gachaResultButtonContainer.GetComponent<uTweenScale> ();
		gachaResultCanvas.SetActive (false);
		gachaResultButtonContainer.SetActive (false);
	}

	public bool IsCanExecGacah (int gachaTimes)
	{
		// Compares against the summed remaining stock of all gacha-eligible items. With 2 left in
		// stock, a request for 3 returns false.
		return itemManager.GetGachaRemainItemHaveNum () >= gachaTimes;
	}

	public void ExecGacha (int gachaTimes)
	{
		gachaResultCanvas.SetActive (true);
		List<ItemMaster> tempGachaResultItemMasterList = new List<ItemMaster> ();
		for (int i = 0; i < gachaTimes; i++) {
			int getItemId = 0;
			// In a three-item draw, the first slot tries rarity 3 only. GetGachaPopItemId returns
			// 0 when no rarity-3 item has stock, and the fallback then draws from every rarity.
			if (gachaTimes == 3 && i == 0) {
				getItemId = itemManager.GetGachaPopItemId (3);
				if (getItemId == 0) {
					getItemId = itemManager.GetGachaPopItemId ();
				}
			} else {
				getItemId = itemManager.GetGachaPopItemId ();
			}

			Debug.Log ("getItemId:" + getItemId);

			// Stock is granted inside the loop, before the animation. Each later draw's stock
			// check therefore already counts the items drawn earlier in this loop.
			itemManager.AddGachaPopItem (getItemId);
			tempGachaResultItemMasterList.Add (itemManager.GetItemMasterData (getItemId));
		}

		// Sends one analytics screen title per drawn item, such as "/Gacha/GetItem/12".
		if (GoogleAnalytics.instance) {
			foreach (ItemMaster itemMaster in tempGachaResultItemMasterList) {
				GoogleAnalytics.instance.SendScreenTitle ("/Gacha/GetItem/" + itemMaster.id.ToString ());
			}
		}

		saveResultItemList = new List<ItemMaster> ();
		foreach (ItemMaster itemMaster in tempGachaResultItemMasterList) {
			saveResultItemList.Add (itemMaster);
		}

		// The coroutine stops the BGM and hides the banner, then shows the filter and start
		// effect. After 1.5 s it starts the gacha BGM and waits for the start effect. It places
		// the result sprites, waits 1 s, and reveals each item one second apart. It then waits for
		// the last rarity effect and shows the buttons.
		StartCoroutine (PlayGachaAnimation (saveResultItemList));
	}

	private IEnumerator PlayGachaAnimation (List<ItemMaster> resultItemMasterList)
	{
		AudioManager.Instance.StopBgm ();
		FindObjectOfType<AdManager> ().HideBanner ();

		saveDestroyObjList = new List<GameObject> ();
		GameObject blackFilter = Instantiate (Resources.Load ("Prefab/gacha/blackFilter")) as GameObject;
		saveDestroyObjList.Add (blackFilter);

		AudioManager.Instance.LoadBgm ("gacha");
		GameObject gachaStartEffectObj = Instantiate (Resources.Load ("Prefab/gacha/Gacha")) as GameObject;
		Animation gachaStartEffectAnimation = gachaStartEffectObj.GetComponent<Animation> ();
		yield return new WaitForSeconds (1.5f);
		AudioManager.Instance.PlayBgm ("gacha");

		while (!gachaStartEffectAnimation.IsCanPlayNextAnimaiton()) {
			yield return null;
		}
		List<Vector2> posList = new List<Vector2> ();
		// One result sits at the origin. Otherwise three slots form a triangle: top centre, lower
		// left, lower right. A two-item draw uses the first two slots.
		if (resultItemMasterList.Count == 1) {
			posList.Add (new Vector2 (0, 0f));
		} else {
			posList.Add (new Vector2 (0f, 2f));
			posList.Add (new Vector2 (-1.8f, -1.5f));
			posList.Add (new Vector2 (1.8f, -1.5f));
		}

		for (int i = 0; i < resultItemMasterList.Count; i++) {
			ItemMaster itemMaster = resultItemMasterList [i];
			GameObject gachaResUltObj = Instantiate (Resources.Load ("Prefab/gacha/GachaResult")) as GameObject;
			gachaResUltObj.transform.position = posList [i];
			gachaResUltObj.transform.Find ("garakuta").GetComponent<SpriteRenderer> ().sprite = Resources.Load<Sprite> ("Sprite/item/" + itemMaster.image);
			// Only rarity 3 keeps the fever light child active.
			if (itemMaster.rarity != 3) {
				gachaResUltObj.transform.Find ("gachaEffectFeverLight").gameObject.SetActive (false);
			}
			saveDestroyObjList.Add (gachaResUltObj);
		}
		yield return new WaitForSeconds (1f);

		List<Animation> waitAnimationList = new List<Animation> ();
		for (int i = 0; i < resultItemMasterList.Count; i++) {
			yield return new WaitForSeconds (1f);
			ItemMaster itemMaster = resultItemMasterList [i];
			Debug.Log (itemMaster.name);
			// Rarity 2 plays one sound. Every other rarity plays two sounds together.
			if (itemMaster.rarity == 2) {
				AudioManager.Instance.PlaySe ("decision4");
			} else {
				AudioManager.Instance.PlaySe ("decision24");
				AudioManager.Instance.PlaySe ("decision25");
			}

			// The prefab name is built from the rarity, so rarity 3 loads
			// "Prefab/gacha/GachaRarity3".
			GameObject gachaRarityEffectObj = Instantiate (Resources.Load ("Prefab/gacha/GachaRarity" + itemMaster.rarity.ToString ())) as GameObject;
			// Shifts the slot down 0.5 in place, and the text below is aimed relative to the
			// shifted point. For the top slot (0, 2), the effect lands at (0, 1.5) and the text at
			// (0, 1.15).
			posList [i] += new Vector2 (0f, -0.5f);
			gachaRarityEffectObj.transform.position = posList [i];
			waitAnimationList.Add (gachaRarityEffectObj.GetComponent<Animation> ());
			saveDestroyObjList.Add (gachaRarityEffectObj);

			GameObject attackNumTextObj = Instantiate (Resources.Load ("Prefab/gacha/GachaAttackNumTextObj")) as GameObject;
			attackNumTextObj.transform.SetParent (gachaResultCanvas.transform, false);
			// Goes from world point to screen point to canvas-local point, so the UI text lines up
			// under the world-space effect.
			Vector3 screenPos = Camera.main.WorldToScreenPoint (posList [i] + new Vector2 (0f, -0.35f));
			Vector2 localPos = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle (gachaResultCanvas.GetComponent<RectTransform> (), screenPos, Camera.main, out localPos);
			attackNumTextObj.GetComponent<RectTransform> ().localPosition = localPos;
			NumTextUpdater numTextUpdater = attackNumTextObj.GetComponentInChildren<NumTextUpdater> ();
			numTextUpdater.UpdateNum (itemMaster.attack_num, 0.7f);
			attackNumTextObj.transform.Find ("NameText").GetComponent<Text> ().text = itemMaster.name;

			// Counts how often this item appears in this draw. If the owned total equals that
			// count, none were owned before the draw and NEW shows. Drawing item 5 twice with 2
			// owned shows NEW; with 3 owned it does not.
			int count = 0;
			foreach (ItemMaster tempItemMaster in resultItemMasterList) {
				if (itemMaster.id == tempItemMaster.id) {
					count++;
				}
			}
			if (itemManager.GetItemHaveNum (resultItemMasterList [i].id) == count) {
				attackNumTextObj.transform.Find ("NewImage").gameObject.SetActive (true);
			} else {
				attackNumTextObj.transform.Find ("NewImage").gameObject.SetActive (false);
			}
			saveDestroyObjList.Add (attackNumTextObj);
		}

		// Only the last rarity effect is awaited, because it was started last.
		int lastIndex = waitAnimationList.Count - 1;
		while (!waitAnimationList [lastIndex].IsAnimationEnd()) {
			yield return null;
		}

		UpdateShareText (resultItemMasterList);

		// The buttons appear only after the reveal. The tween is reset, then scales from zero
		// width to full size over 0.3 s with an overshoot ease.
		gachaResultButtonContainer.SetActive (true);
		buttonContainerUtScale.Reset ();
		buttonContainerUtScale.from = new Vector3 (0f, 1f, 1);
		buttonContainerUtScale.to = Vector3.one;
		buttonContainerUtScale.duration = 0.3f;
		buttonContainerUtScale.easeType = EaseType.easeOutBack;
		buttonContainerUtScale.Play (PlayDirection.Forward);
	}

	private void UpdateShareText (List<ItemMaster> resultItemMasterList)
	{
	}

	public void OnButtonClick(string buttonName)
	{
		string text = string.Empty;
		// Dispatches on the button's name string. Any other name does nothing.
		switch (buttonName) {
		case "line":
			text = GetShareReplaceText (StringManager.Instance.Get("SYSTEM_SHARE_GACHA")) + ShareTextManager.GetShareAfterText();
			Share.Line(text);
			if(GoogleAnalytics.instance){ GoogleAnalytics.instance.SendScreenTitle("/Share/Gacha" + saveResultItemList.Count.ToString () + "/line"); }
			break;
		case "twitter":
			text = GetShareReplaceText (StringManager.Instance.Get("SYSTEM_SHARE_GACHA")) + ShareTextManager.GetShareAfterText();
			var aspectCamera = FindObjectOfType<AspectCamera>();
			Rect cameraAbsoluteRect = aspectCamera.GetCameraRect();
			float cameraWidth = Screen.width * cameraAbsoluteRect.width;
			float cameraHeight = Screen.height * cameraAbsoluteRect.height;
			// The cut region is laid out on a 640x1136 reference: the full camera width, 915/1136
			// of its height, and 100 reference units below the top. For a 1080x1920 camera this
			// gives a rect 1080 wide and about 1546.5 tall, starting about 204.5 above the
			// camera's bottom edge, so its top sits about 169 below the camera's top.
			float cutImageWidth =  640f * (cameraWidth / 640f);
			float cutImageHeight =  915f * (cameraHeight / 1136f);
			float cutImageOffsetPosX_world =  0f * (cameraWidth / 640f);
			float cutImageOffsetPosY_world =  -100f * (cameraHeight / 1136f);
			Rect rect = new Rect(Screen.width * cameraAbsoluteRect.x + cutImageOffsetPosX_world, Screen.height * cameraAbsoluteRect.y + cameraHeight - cutImageHeight + cutImageOffsetPosY_world, cutImageWidth, cutImageHeight);
			// Hides the buttons so they are not captured. The callback shows them again once the
			// capture is done.
			gachaResultButtonContainer.SetActive(false);
			ScreenShot.Instance.TakeRect(rect, (string imagePath) =>
				{
					gachaResultButtonContainer.SetActive(true);
					Share.TwitterWithImage (text, imagePath);
				});

			// The title includes the draw count, such as "/Share/Gacha3/twitter".
			if(GoogleAnalytics.instance){ GoogleAnalytics.instance.SendScreenTitle("/Share/Gacha" + saveResultItemList.Count.ToString () + "/twitter"); }
			break;
		case "close":
			AudioManager.Instance.PlaySe("cursor7");

			// After this clear, a share would list no items until the next ExecGacha.
			foreach (GameObject destroyObj in saveDestroyObjList) {
				Destroy (destroyObj);
			}
			saveDestroyObjList.Clear ();
			saveResultItemList.Clear ();
			// Returns to the fever BGM while fever mode is active, otherwise to the stage's main
			// BGM.
			string mainBgmName = FindObjectOfType<FeverManager>().isFeverMode() ? "fever" : FindObjectOfType<StageManager>().GetMainBgmName();
			AudioManager.Instance.PlayBgmCrossFade(mainBgmName);
			FindObjectOfType<AdManager> ().ShowBanner ();
			gachaResultButtonContainer.SetActive(false);
			gachaResultCanvas.SetActive(false);
			break;
		}
	}

	/// <summary>
	/// Replaces [p1] with each result as 『name(★rarity)』 and [p2] with the display string of the
	/// summed attack_num. For example, attacks 100 and 250 give the display string of 350.
	/// </summary>
	private string GetShareReplaceText(string text){
	    string getList = string.Empty;
	    decimal totalAttack = 0;
	    for (int i = 0; i < saveResultItemList.Count; i++)
	    {
	        getList += "『" + saveResultItemList[i].name + "(★" + saveResultItemList[i].rarity + ")』";
	        totalAttack += saveResultItemList[i].attack_num;
	    }

	    text = text.Replace("[p1]", getList);
	    text = text.Replace("[p2]", NumStringConverter.NumConvertToDispString(totalAttack));

	    return text;
    }
}

/*
 * SetData fills each slot with its row's coin times the current moneyRate param, adds the item
 * name when the row has a freebie, and hides slots past the rows. StartAnimation finds the drawn
 * row by id and runs a coroutine that moves the highlight one slot every STEP_INTERVAL until it
 * lands on that row. The coroutine then calls onEnd and destroys the canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Roulette shown after the shop video: one slot per VideoRewardMaster row, a highlight runs
/// through them and stops on the drawn row.
/// </summary>
public class VideoRewardCanvas : MonoBehaviour {

	public List<Text> slotTextList;
	public List<GameObject> slotHighlightList;
	public Image itemImage;
	public Text itemNameText;

	private const float ROLL_TIME = 2f;
	private const float STEP_INTERVAL = 0.1f;

	private List<VideoRewardMaster> masterList = new List<VideoRewardMaster>();

	public void SetData(List<VideoRewardMaster> masters, Sprite itemSprite, string itemName) {
		this.masterList = masters;

		// 表示するコインはお金倍率をかけた額(もらえる額)
		decimal moneyRate = FindObjectOfType<StatusManager>().GetLvParam("moneyRate");

		for (int i = 0; i < this.slotTextList.Count; i++) {
			if (i >= masters.Count) {
				this.slotTextList[i].gameObject.SetActive(false);
				continue;
			}
			// A coin of 500 at moneyRate 3 shows 1500.
			string text = NumStringConverter.NumConvertToDispString(masters[i].coin * moneyRate);
			if (masters[i].freebie != string.Empty) {
				text = text + "\n" + itemName;
			}
			this.slotTextList[i].text = text;
		}
		// Index -1 turns every highlight off before the roll.
		this.ShowHighlight(-1);

		this.itemImage.sprite = itemSprite;
		this.itemImage.gameObject.SetActive(itemSprite != null);
		this.itemNameText.text = itemName;
	}

	public void StartAnimation(int resultId, System.Action onEnd) {
		// An unknown id gives -1, which skips the roll but still runs onEnd.
		int resultIndex = this.masterList.FindIndex(x => x.id == resultId);
		StartCoroutine(this.PlayAnimation(resultIndex, onEnd));
	}

	private IEnumerator PlayAnimation(int resultIndex, System.Action onEnd) {
		int slotNum = Mathf.Min(this.masterList.Count, this.slotTextList.Count);
		if (resultIndex >= 0 && resultIndex < slotNum) {
			// ROLL_TIME前後で当たりの枠に止まる回数だけ進める
			int stepNum = Mathf.RoundToInt(ROLL_TIME / STEP_INTERVAL);
			// This adds 0 to slotNum - 1 steps so that the last step % slotNum equals resultIndex.
			// The double modulo keeps the value non-negative, because C# % takes the sign of the
			// dividend. With 20 base steps, 6 slots and result 3, (3 - 20) % 6 = -5, and (-5 + 6)
			// % 6 = 1, giving 21 steps; 21 % 6 = 3.
			stepNum += ((resultIndex - stepNum) % slotNum + slotNum) % slotNum;
			for (int step = 0; step <= stepNum; step++) {
				this.ShowHighlight(step % slotNum);
				// Skipping the wait after the final step leaves the highlight on the result for
				// the 0.5 s pause.
				if (step < stepNum) yield return new WaitForSeconds(STEP_INTERVAL);
			}
			yield return new WaitForSeconds(0.5f);
		}

		if (onEnd != null) onEnd();
		// The canvas removes itself after onEnd, so each roulette plays once.
		Destroy(this.gameObject);
	}

	private void ShowHighlight(int index) {
		for (int i = 0; i < this.slotHighlightList.Count; i++) {
			this.slotHighlightList[i].SetActive(i == index);
		}
	}
}
